/*
 * Extends GeometryObject with a volume and a centroid. The three constructors copy an existing
 * volume object with a new material and role, attach a given volume to an existing object, or
 * build everything from a mesh. A null centroid is replaced by the origin in the last two
 * constructors.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;

namespace BlockEngineGeometry
{
    /// <summary>
    /// Can be used to wrap rock geometry, excavation geometry, and joint sets.
    /// </summary>
    public class VolumeGeometryObject : GeometryObject, IVolume
    {
        /// <summary>
        /// The base copy gives a new UID and a shared Sub, then the material and role are
        /// overridden; the centroid is copied as it is.
        /// </summary>
        public VolumeGeometryObject(VolumeGeometryObject gn, string materialID, eRole role)
            : base(gn)
        {
            Volume = gn.Volume;
            Centroid = gn.Centroid;
            MaterialID = materialID;
            Role = role;
        }

        public VolumeGeometryObject(GeometryObject gn, double volume, Point3D centroid) 
            : base(gn) {
            this.Volume = volume;
            // Substituting the origin for a null centroid means Centroid is non-null.
            this.Centroid = centroid ?? Point3D.Origin;
        }

        public VolumeGeometryObject(string uid, Mesh mesh, eRole role, string materialID,
            double volume, Point3D centroid,
            KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
         : base(uid, mesh, role, materialID, components, udes) {
            this.Volume = volume;
            this.Centroid = centroid ?? Point3D.Origin;
        }

        #region Spatial Properties
        public double Volume { get; }
        public Point3D Centroid { get; }

        #endregion
    }

}
