/*
 * Bundles a joint mesh with its ID, its type and a plane equation, which is either given or fitted
 * from the mesh itself. The mesh-based constructors replace a null or empty id with a new GUID and
 * leave Mesh and PlaneEq null when no mesh is passed.
 */
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace JointGenerator
{
  /// <summary>
  /// Joint mesh together with its identifier, type and plane equation.
  /// </summary>
  public class JointInfo
  {
    public string JointID;
    public JointDefinition.eJointType JointType;
    public Mesh Mesh;
    public PlaneEquation PlaneEq;

    public JointInfo()
    { }

    public JointInfo(string jointID, JointDefinition.eJointType jointType, Mesh mesh, PlaneEquation planeEquation)
    {
      JointID = jointID;
      JointType = jointType;
      Mesh = mesh;
      PlaneEq = planeEquation;
    }

    public JointInfo(Mesh mesh, string id)
    {
      JointID = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
      JointType = JointDefinition.eJointType.JointTypeAddedJointSurface;
      if (mesh != null)
      {
        Mesh = mesh;
        PlaneEq = ComputePlaneEquationFromMesh();
      }
    }

    public JointInfo(Mesh mesh, string id, PlaneEquation planeEquation, JointDefinition.eJointType jointType)
    {
      JointID = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
      JointType = jointType;
      if (mesh != null)
      {
        Mesh = mesh;
        if (planeEquation != null)
        {
          PlaneEq = planeEquation;
          // A supplied plane equation wins; the mesh-based fit only runs when none is given.
          return;
        }
        PlaneEq = ComputePlaneEquationFromMesh();
      }
    }

    private PlaneEquation ComputePlaneEquationFromMesh()
    {
      //average of the mesh normals, pointing upwards
      Vector3D normal = new Vector3D(0, 0, 0);
      if (Mesh.Normals == null)
      {
        Mesh.UpdateNormals();
      }

      foreach (Vector3D meshNormal in Mesh.Normals)
      {
        normal += meshNormal;
      }

      normal.Normalize();
      // Flipping to Z ≥ 0 makes the plane orientation independent of triangle winding, e.g. two
      // normals (0,0,-1) sum to (0,0,-2) and end as (0,0,1).
      if (normal.Z < 0)
      {
        normal.Negate();
      }

      // The first vertex anchors the plane, so the mesh must have at least one vertex.
      Point3D planePoint = Mesh.Vertices[0];
      return new PlaneEquation(planePoint, normal);
    }
  }
}
