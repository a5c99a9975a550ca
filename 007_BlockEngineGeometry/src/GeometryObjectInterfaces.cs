/*
 * Declares small contracts for geometry objects that expose a mesh, a volume and centroid, or face
 * sub-entities plus a way to build an updated object from a mesh with user-defined edges.
 */
using devDept.Eyeshot.Entities;

namespace BlockEngineGeometry
{
    public interface IFaceSubEntityMesh
    {
        MeshFaceSubEntityList Sub { get; }
        GeometryObject CreateUpdate(MeshWithUserDefinedEdges m);
    }
    public interface IMeshFace
    {
        Mesh Mesh { get; }
    }
    public interface IVolume
    {
        double Volume { get; }
        devDept.Geometry.Point3D Centroid { get; }
    }
    public interface IMeshGeometryObject
    {
        Mesh Mesh { get; }
    }
}
