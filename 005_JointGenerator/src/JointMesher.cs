using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace JointGenerator
{
  public class JointMesher
  {
    /// <summary>
    /// Template disc of radius about 1 centred at the origin in the XY plane. CreateJointMesh only
    /// copies it, never modifies it.
    /// </summary>
    private Mesh m_unitMesh;
    private readonly int NumDiscretizations;
    private readonly double m_startAngle;

    #region <constructor>

    public JointMesher(int numDiscretizations, double startAngle)
    {
      NumDiscretizations = numDiscretizations;
      m_startAngle = startAngle;

      //create a unit joint centered at (0,0,0)
      CreateUnitJoint();
    }

    public void Dispose()
    {
      m_unitMesh?.Dispose();
    }
    #endregion

    #region <methods>
    /// <summary>
    /// Vertices sit at radius 1/cos(step/2), so every edge midpoint lies at distance 1 and the
    /// polygon encloses the unit circle. Example: 4 divisions give a 90° step and vertices at
    /// radius 1.414, a square around the unit circle. startAngle, in degrees, rotates the first
    /// vertex counter-clockwise from +Y.
    /// </summary>
    public bool CreateUnitJoint()
    {     
      double stepAngle = 2 * Math.PI / NumDiscretizations;
      double off_set = 1.0 / Math.Cos(0.5 * stepAngle);
     
      Point3D centerCircleNode = new Point3D(0, off_set, 0);

      //closed polygon, the last node repeats the first one
      IList<Point3D> polyNodes = new Point3D[NumDiscretizations + 1];
     
      //get rotated points
      for (int i = 0; i < NumDiscretizations; i++)
      {
        double rotAngle = (m_startAngle * (Math.PI / 180)) + (stepAngle * i);
       
        Point3D rotatedCircleNode = new Point3D();
        rotatedCircleNode.X = (centerCircleNode.X) * Math.Cos(rotAngle) - (centerCircleNode.Y) * Math.Sin(rotAngle);
        rotatedCircleNode.Y = (centerCircleNode.X) * Math.Sin(rotAngle) + (centerCircleNode.Y) * Math.Cos(rotAngle);
        rotatedCircleNode.Z = 0;
        polyNodes[i] = rotatedCircleNode;
      }

      // Repeating the first node closes the polygon for Mesh.CreatePlanar, hence the array of
      // NumDiscretizations + 1.
      polyNodes[NumDiscretizations] = polyNodes[0];
             
     // If CreatePlanar fails, m_unitMesh is null and later CreateJointMesh calls would fail when
     // copying it.
     return CreatePlanarMesh(polyNodes, out m_unitMesh);
    }

    /// <summary>
    /// Creates a joint mesh of a disk centered at <paramref name="jointDef.CenterPt"/> with radius <paramref name="jointDef.Radius"/>.
    /// The disk is rotated to per Dip and DipDirection
    /// </summary>
    /// <param name="jointDef"></param>
    /// <returns></returns>
    public Mesh CreateJointMesh(JointDefinition jointDef)
    {
      //translate at joint center point
      Mesh jointMesh = new Mesh(m_unitMesh.Vertices.Select(v => new Point3D(v.X, v.Y, v.Z)).ToArray(),
        m_unitMesh.Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray());

      // Order matters. Tilt about X by dip, then turn about Z by dip direction, both about the
      // origin. Scaling by the radius is uniform about the origin. Translation must come last, or
      // the rotations and scale would move the centre.
      double transDipRad = -jointDef.Dip * (Math.PI / 180);
      jointMesh.Rotate(transDipRad, Vector3D.AxisX);

      double transDirRad = -jointDef.DipDirection * (Math.PI / 180);
      jointMesh.Rotate(transDirRad, Vector3D.AxisZ);

      jointMesh.Scale(jointDef.Radius);
      jointMesh.Translate(jointDef.CenterPt.X, jointDef.CenterPt.Y, jointDef.CenterPt.Z);

      return jointMesh;
    }

    /// <summary>
    /// Creates a planar mesh based on the input polygon definition. The polygon is first triangulated and the mesh is created using the triangles from the triangulation and a normal vector that is parallel to the local z vector of the CoordinatePlane
    /// </summary>
    /// <param name="poly">The poly.</param>
    /// <param name="mesh">The mesh.</param>
    /// <returns></returns>
    public static bool CreatePlanarMesh(IList<Point3D> poly, out Mesh mesh)
    {
      // Returns false when CreatePlanar gives no mesh. The out mesh is then null.
      mesh = Mesh.CreatePlanar(poly, Mesh.natureType.Smooth);
      if (mesh == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Gets the joint mesh collection from the specified joint measured definition.
    /// </summary>
    /// <param name="jointMeasuredDef">The joint measured definition.</param>
    /// <param name="jointMeshes">The joint meshes (output).</param>
    public void GetMeasuredJointMeshCollection(List<JointDefinition> jointMeasuredDef, out List<Mesh> jointMeshes)
    {
      jointMeshes = new List<Mesh>(jointMeasuredDef.Count);
      foreach (JointDefinition jointDef in jointMeasuredDef)
      {
          //mesh
          var jointMesh = CreateJointMesh(jointDef);
          jointMeshes.Add(jointMesh);
      }     
    }

    /// <summary>
    /// Gets the synthetic joint mesh collection from the specified joint set definition.
    /// </summary>
    /// <param name="jointSetDef">The statistics.</param>
    /// <param name="jointMeshes">The joint meshes (output).</param>
    public List<JointDefinition> GetSyntheticJointMeshCollection(JointSetDefinition jointSetDef, out List<Mesh> jointMeshes, SyntheticJointStatisticsSettings settings)
    {
      // jointMeshes stays null when the sampler returns null. The sampled definitions are returned
      // so callers can match them to the meshes by index.
      jointMeshes = null;
      var sampler = new SyntheticJointStatisticalSampler(settings);

      //generate random Samples
      var syntheticJointDefs = sampler.GenerateJointSamples(jointSetDef);
      if (syntheticJointDefs != null)
      {
        jointMeshes = new List<Mesh>(syntheticJointDefs.Count);
        foreach (JointDefinition jointDef in syntheticJointDefs)
        {
          //mesh        
          var jointMesh = CreateJointMesh(jointDef);
          jointMeshes.Add(jointMesh);
        }
      }
      return syntheticJointDefs;
    }

    #endregion

    #region <new joint_info/joint_def creation>

    /// <summary>
    /// Creates a joint mesh of a disk centered at <paramref name="jointDef.CenterPt"/> with radius <paramref name="jointDef.Radius"/>.
    /// The disk is rotated to per Dip and DipDirection and the orientation by <paramref name="jointDef.Normal"/>
    /// </summary>
    /// <param name="jointDef"></param>
    /// <returns></returns>
    private JointInfo CreateJointInfoFromJointDefinition(JointDefinition jointDef)
    {
      // The plane comes from dip and dip direction, not from the mesh, so it matches the
      // definition exactly.
      Mesh jointMesh = CreateJointMesh(jointDef);
      PlaneEquation planeEq = jointDef.ComputePlaneEquation();

      return new JointInfo(jointDef.JointID, jointDef.JointType, jointMesh, planeEq);
    }

    /// <summary>
    /// Gets the joint information collection from the specified joint measured definitions.
    /// </summary>
    /// <param name="jointMeasuredDefs">The joint measured definitions.</param>
    /// <param name="jointInfos">The joint information vectors (output).</param>
    public void GetMeasuredJointInfoCollection(IEnumerable<JointDefinition> jointMeasuredDefs, out List<JointInfo> jointInfos)
    {
      jointInfos = new List<JointInfo>(jointMeasuredDefs.Count());      
      foreach (JointDefinition jointDef in jointMeasuredDefs)
      {
        jointInfos.Add(CreateJointInfoFromJointDefinition(jointDef));
      }
    }

    /// <summary>
    /// Gets the joint information collection from the specified joint set definition.
    /// </summary>
    /// <param name="jointSetDef">The statistics.</param>
    /// <param name="settings">The settings.</param>
    /// <param name="jointInfos">The joint information (output).</param>
    public void GetSyntheticJointInfoCollection(JointSetDefinition jointSetDef, out List<JointInfo> jointInfos, SyntheticJointStatisticsSettings settings)
    {
      // jointInfos stays null when sampling yields nothing. GetSyntheticJointCollection then drops
      // that set.
      jointInfos = null;
      var sampler = new SyntheticJointStatisticalSampler(settings);

      //generate random Samples
      var syntheticJointDefs = sampler.GenerateJointSamples(jointSetDef);
      if (syntheticJointDefs != null)
      {
        jointInfos = new List<JointInfo>(syntheticJointDefs.Count);
        foreach (JointDefinition jointDef in syntheticJointDefs)
        {
          jointInfos.Add(CreateJointInfoFromJointDefinition(jointDef));
        }
      }
    }

    #endregion
  }
}
