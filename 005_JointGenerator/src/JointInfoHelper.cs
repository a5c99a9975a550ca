using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using BlockEngineGeometry;

namespace JointGenerator
{
  /// <summary>
  /// Class of Methods to work with Joint Info
  /// </summary>
  public class JointInfoHelper
  {
    /// <summary>
    /// Stays false until InitializeJointGeometryOperations runs. The measured and synthetic
    /// collection methods return null until then.
    /// </summary>
    private bool m_joint_geom_ops_initialized;

    public JointInfoHelper()
    {
      m_joint_geom_ops_initialized = false;
    }

    public JointMesher JointMesher { get; private set; }

    /// <summary>
    /// Initializes the <see cref="JointMesher"/> cross-section to be used when generating joint geometry meshes.
    /// </summary>
    /// <param name="numCircleDiscretizations"></param>
    /// <param name="startAngle"></param>
    public void InitializeJointGeometryOperations(int numCircleDiscretizations, double startAngle) {
        JointMesher = new JointMesher(numCircleDiscretizations, startAngle);
        m_joint_geom_ops_initialized = true;
    }

    /// <summary>
    /// Gets the <see cref="JointInfo"/> collection from the specified <paramref name="jointDefsMeasured"/>, defining measured joint surfaces. The result collection includes center mesh nodes mapping and plane equations information.
    /// </summary>
    /// <param name="jointDefsMeasured">List of defs for measured joint meshes.</param>
    /// <returns>The joint info collection. Returns <code>null</code> if the input parameter <paramref name="jointDefsMeasured"/> is <code>null</code> or empty.</returns>
    public List<JointInfo> GetMeasuredJointCollection(List<JointDefinition> jointDefsMeasured)
    {
      // Returns null both when not initialized and when the input is empty, so callers cannot tell
      // these cases apart by the result.
      if (!m_joint_geom_ops_initialized || JointMesher == null)
      {
        return null;
      }

      if (jointDefsMeasured == null || !jointDefsMeasured.Any())
      {
        return null;
      }

      List<JointInfo> jointInfos;
      JointMesher.GetMeasuredJointInfoCollection(jointDefsMeasured, out jointInfos);
      return jointInfos;
    }

    /// <summary>
    /// Gets a mapping of <paramref name="jointSetDefs"/> model Id and the corresponding <see cref="List{JointInfo}"/> collection from the specified <paramref name="jointSetDefs"/>, defining synthetic joint surfaces. 
    /// </summary>
    /// <param name="jointSetDefs">List of defs for synthetic joint meshes.</param>
    /// <param name="settings"><see cref="SyntheticJointStatisticsSettings"/> object for settings.</param>
    /// <returns>The Joint Info collection dictionary. Returns <code>null</code> if the input parameter <paramref name="jointSetDefs"/> is <code>null</code> or empty.</returns>
    public Dictionary<string, List<JointInfo>> GetSyntheticJointCollection(IEnumerable<JointSetDefinition> jointSetDefs, SyntheticJointStatisticsSettings settings)
    {
      if (!m_joint_geom_ops_initialized || JointMesher == null)
      {
        return null;
      }

      if (jointSetDefs == null || !jointSetDefs.Any())
      {
        return null;
      }

      ConcurrentDictionary<string, List<JointInfo>> modelerSetId2JointInfosSynthetic =
        new ConcurrentDictionary<string, List<JointInfo>>();

      // Sets are sampled and meshed concurrently, which is why a ConcurrentDictionary is used. A
      // set whose sampling yields null is left out of the result. If two sets share a SetID, the
      // indexer overwrites silently, and which one survives depends on thread timing.
      Parallel.ForEach(jointSetDefs, jointSetDef =>
      {
        List<JointInfo> jointInfos = GetSyntheticJointInfos(jointSetDef, settings);
        if (jointInfos != null)
        {
          modelerSetId2JointInfosSynthetic[jointSetDef.SetID] = jointInfos;
        }
      });

      // Copies into a plain Dictionary so callers get an ordinary, non-concurrent collection.
      return modelerSetId2JointInfosSynthetic.ToDictionary(t => t.Key, t => t.Value);
    }

    /// <summary>
    /// Gets the list of <see cref="JointInfo"/> collection for synthetic joint surfaces based on the <paramref name="jointSetDef"/> definition.
    /// </summary>
    /// <param name="jointSetDef">Joint set definition.</param>
    /// <param name="settings"><see cref="SyntheticJointStatisticsSettings"/> object for settings.</param>
    /// <returns><see cref="List{JointInfo}"/> collection.</returns>
    public List<JointInfo> GetSyntheticJointInfos(JointSetDefinition jointSetDef,
      SyntheticJointStatisticsSettings settings)
    {
      // Unlike the collection methods, this checks only JointMesher, not the initialized flag.
      if (JointMesher == null || jointSetDef == null)
      {
        return null;
      }

      List<JointInfo> jointInfos;
      JointMesher.GetSyntheticJointInfoCollection(jointSetDef, out jointInfos, settings);

      return jointInfos;
    }

    /// <summary>
    /// Generates the JointInfo List based on the jointsMeshes list
    /// used in layered, heterogeneousm and periodic pology generation.
    /// </summary>
    /// <param name="jointsMeshes">List of meshes.</param>
    /// <param name="jointDefinitions">Associated joint definitions.</param>
    /// <param name="jointType">The type of joint being converted.</param>
    /// <returns></returns>
    public IList<JointInfo> GetJointInfoFromMeshList(IList<Mesh> jointsMeshes, List<JointDefinition> jointDefinitions, JointDefinition.eJointType jointType)
    {
      if (jointsMeshes == null)
      {
        return null;
      }
      List<JointInfo> jointsExisting = new List<JointInfo>(jointsMeshes.Count());

      // Meshes and definitions are paired by position, so both lists must be in the same order.
      // Meshes past the end of jointDefinitions, or all of them when it is null, get a GUID id and
      // a plane averaged from their own normals.
      int i = 0;
      foreach (Mesh mesh in jointsMeshes)
      {
        //find associated PE and jointID     
        PlaneEquation planeEq = null;
        string id = null;
        if (jointDefinitions != null && i < jointDefinitions.Count)
        {
          planeEq = jointDefinitions[i].ComputePlaneEquation();
          id = jointDefinitions[i].JointID;
        }

        jointsExisting.Add(new JointInfo(mesh, id, planeEq, jointType));
        ++i;
      }

      return jointsExisting;
    }

    /// <summary>
    /// Splits one surface into patches whose faces agree within patchAngleTol. Each patch then
    /// becomes its own planar joint.
    /// </summary>
    public static IEnumerable<Mesh> GetFaceMeshesFromJointSurface(Mesh jointSurface, double patchAngleTol)
    {
      if (jointSurface == null)
      {
        return null;
      }
      //patches mesh
      FaceControlMesh fcm = new FaceControlMesh(jointSurface);
      IEnumerable<Mesh> patchedMeshes = fcm.MeshPatches(patchAngleTol);
      return patchedMeshes;
    }

    /// <summary>
    /// Gets the dictionary mapping the input <paramref name="addedJointSurfaceMeshes"/> model Id and its corresponding list of <see cref="JointInfo"/> collection
    /// </summary>
    /// <param name="addedJointSurfaceMeshes">Mesh dictionary in added joint surface meshes.</param>
    /// <param name="patchAngleTol">angle tolerance in patching mesh.</param>
    /// <returns>The Clumped Joint Info collection dictionary. Returns <code>null</code> if the input parameter <paramref name="addedJointSurfaceMeshes"/> is <code>null</code> or empty.</returns>
    public static Dictionary<string, List<JointInfo>> GetAddedJointCollection(Dictionary<string, Mesh> addedJointSurfaceMeshes, double patchAngleTol = 0.01)
    {
      if (addedJointSurfaceMeshes == null || addedJointSurfaceMeshes.Count == 0)
      {
        return null;
      }

      var clumpedJointInfos = new Dictionary<string, List<JointInfo>>(addedJointSurfaceMeshes.Count());

      // A plain Dictionary is not thread-safe, so every Add from the parallel loop goes through
      // this lock. Keys come from the input dictionary, so Add never meets a duplicate.
      object lockObj = new Object();
      Parallel.ForEach(addedJointSurfaceMeshes, m =>
      {
        var patchedMeshes = GetFaceMeshesFromJointSurface(m.Value, patchAngleTol);
        // A surface that yields no patches is left out of the result entirely, not stored as an
        // empty list.
        if (patchedMeshes == null)
        {
          return;
        }

        List<JointInfo> jointInfos = new List<JointInfo>(patchedMeshes.Count());
        foreach (Mesh mesh in patchedMeshes)
        {
          JointInfo jointInfo;

          // Normals are recomputed for each patch before the plane is averaged from them, since
          // the plane is derived only from those normals.
          mesh.UpdateNormals();
          if (GetJointInfoFromMesh(mesh, null, out jointInfo))
          {
            jointInfos.Add(jointInfo);
          }
        }

        lock (lockObj)
        {
          clumpedJointInfos.Add(m.Key, jointInfos);
        }
       });

      return clumpedJointInfos;
    }

    /// <summary>
    /// Always passes a null id here, so every patch gets its own new GUID.
    /// </summary>
    protected static bool GetJointInfoFromMesh(Mesh addedJointSurface, string id, out JointInfo jointSurfaceInfo)
    {
      jointSurfaceInfo = null;
      if (addedJointSurface == null)
      {
        return false;
      }
      jointSurfaceInfo = new JointInfo(addedJointSurface, id);
      return true;
    }

  }
}
