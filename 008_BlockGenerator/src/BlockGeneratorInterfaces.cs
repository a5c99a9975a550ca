using BlockEngineGeometry;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using System.Collections.Generic;

namespace BlockGenerator
{
    internal interface IProcessExternal : IBlockEngineProcess
    {
        /// <summary> Geometries of the excavation. </summary>
        IEnumerable<VolumeGeometryObject> ExternalVolumes
        { set; }
        /// <summary>
        /// Read after the stage runs; the joint stage takes this value through its ExternalShell
        /// setter.
        /// </summary>
        Shell ExternalShell { get; }
        Mesh NonTerrainSurface { get; }
    }


    /// <summary>
    /// Joint stage: takes raw joint surfaces plus the external and excavation shells, and exposes
    /// the processed joints for the next stage.
    /// </summary>
    internal interface IProcessJoints : IBlockEngineProcess
    {
        IList<GeometryObject> JointSurfaces { set; }
        IList<GeometryObject> ProcessedJointSurfaces { get; }
        Shell ExternalShell { set; }
        Shell ExcavationShell { set; }
    }


    internal interface IProcessDivide : IBlockEngineProcess
    {
        /// <summary> Interior and contour surfaces of blocks. </summary>
        IEnumerable<GeometryObject> JointSurfaces
        { set; }

        /// <summary> Geometries of the excavation. </summary>
        IEnumerable<VolumeGeometryObject> ExternalVolumes
        { set; }

        /// <summary> Length used to determine elements to combine into a single element.
        /// Used by excavation surface retriangulation. </summary>
        double MergeTolerance
        { set; }

        /// <summary> Geometries on which to preserve feature edges. Used by daylight and
        /// excavation surface retriangulation. </summary>
        RemeshSettings.FeaturePreservation FeaturePreservation
        { set; }

        /// <summary>
        /// Outputs read by the map stage through its matching setters.
        /// </summary>
        IEnumerable<GeometryObject> DividedJointSurfaces { get; }
        IEnumerable<VolumeGeometryObject> DividedExternalVolumes { get; }
    }


    internal interface IProcessMap : IBlockEngineProcess
    {
        IEnumerable<GeometryObject> DividedJointSurfaces
        { set; }
        IEnumerable<VolumeGeometryObject> DividedExternalVolumes
        { set; }
        /// <summary>
        /// Read after the map stage runs; the block stage receives these through its
        /// BlockDefinitions setter.
        /// </summary>
        IEnumerable<BlockDefinition> BlockDefinitions
        { get; }
    }


    internal interface IProcessBlocks : IBlockEngineProcess
    {
        IEnumerable<BlockDefinition> BlockDefinitions
        { set; }
    }


    internal interface IProcessSockets : IBlockEngineProcess
    {
        IEnumerable<MaterialMesh> SocketedDaylightSurfacePieces { get; }
        IEnumerable<MaterialMesh> SocketedExcavationSurfacePieces { get; }
    }


    public interface IVertexCollection
    {
        /// <summary>
        /// Keyed hash set of vertex positions, so a point appears once and is reached by its string
        /// key.
        /// </summary>
        KeyedHashset<Point3D, string> Vertices
        { get; }
    }


    /// <summary>
    /// Faces are split into joint faces and free faces, each keyed by face ID.
    /// </summary>
    public interface IMeshFaceCollection<F> where F : BlockEngineGeometry.IMeshFace
    {
        KeyedList<string, F> JointFaceID2Meshes
        { get; }
        KeyedList<string, F> FreeFaceID2Meshes
        { get; }
    }


    public interface IVolumeCollection<V> where V : BlockEngineGeometry.IVolume
    {
        List<V> Subvolumes
        { get; }
    }
}
