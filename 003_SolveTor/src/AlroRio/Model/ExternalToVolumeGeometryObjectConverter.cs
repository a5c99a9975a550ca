using BlockEngineGeometry;
using EntityOperators.Map;
using RFC;
using AlroRio;
using System.Linq;

namespace AlroRio.Model
{
    /// <summary>
    /// Helper class for converting between <see cref="RFC.GeometryNode"/> and <see cref="BlockEngineGeometry.VolumeGeometryObject"/>, as well as <see cref="RFC.PropertyData"/> and <see cref="BlockEngineGeometry.GeometryObject.eRole"/>.
    /// </summary>
    public static class ExternalToVolumeGeometryObjectConverter
    {
        /// <summary>
        /// Helper method to convert a given <see cref="PropertyData"/> into a <see cref="GeometryObject.eRole"/>.
        /// 
        /// This method ensures that the given <see cref="PropertyData"/> is not null, and if so, determines if the <see cref="PropertyData"/> is a<br/>
        /// - <see cref="MaterialProperty"/>: Ensures this is not null, then<br/>
        ///     - <see cref="ExcavationMaterial"/>: returns <see cref="GeometryObject.eRole.ROLE_EXCAVATION"/><br/>
        ///     - Every other <see cref="MaterialProperty"/>: returns <see cref="GeometryObject.eRole.ROLE_GEOLOGY"/>
        /// </summary>
        /// <param name="pd">The property data to convert.</param>
        /// <returns>
        /// <see cref="GeometryObject.eRole.ROLE_EXCAVATION"/>
        /// <see cref="GeometryObject.eRole.ROLE_GEOLOGY"/>
        /// <see cref="GeometryObject.eRole.ROLE_INVALID"/>
        /// </returns>
        public static GeometryObject.eRole ConvertPropertyDataToRole(PropertyData pd)
        {
            // A null property, or one that is not a MaterialProperty, gives UNKNOWN.
            if (pd != null)
            {
                {
                    if (pd is MaterialProperty material)
                    {
                        // Excavation materials are the only ones marked Excavation; every other
                        // material counts as Other.
                        if (material is ExcavationMaterial)
                        {
                            return GeometryObject.eRole.ROLE_EXCAVATION;
                        }
                        return GeometryObject.eRole.ROLE_GEOLOGY;
                    }
                }
            }
            return GeometryObject.eRole.ROLE_INVALID;
        }

        /// <summary>
        /// Helper method to convert a <see cref="GeometryNode"/> to a <see cref="VolumeGeometryObject"/>. If the conversion fails, then the returned <see cref="VolumeGeometryObject"/> (vo) will be null.
        /// 
        /// Returns: true if the conversion is successful, false otherwise.
        /// </summary>
        /// <param name="gn"><see cref="GeometryNode"/></param>
        /// <param name="vo"><see cref="VolumeGeometryObject"/></param>
        /// <returns>
        /// Returns: true if the conversion is successful, false otherwise.
        /// </returns>
        public static bool TryConvertNodeToVolumeGeometryObject(GeometryNode gn, out VolumeGeometryObject vo)
        {
            // Only nodes with the role "Geology" are converted; any other role returns false with
            // a null result.
            if (gn.Role == "Geology")
            {
                // The role comes from the first material entry, not from staged properties, and
                // there is no null check on it, so a geology node with no materials throws here.
                var role = ConvertPropertyDataToRole(gn.Materials.FirstOrDefault().Value);
                // The mesh is passed with an "as" cast, so a non-mesh entity gives a null mesh
                // instead of throwing.
                vo = new VolumeGeometryObject(gn.UID, gn.Entity as devDept.Eyeshot.Entities.Mesh, role, gn.Materials.FirstOrDefault().Value.ID, gn.Volume, null, null, null);
                return true;
            }

            vo = null;
            return false;
        }

        /// <summary>
        /// Helper method to convert a <see cref="GeometryNode"/> to a <see cref="VolumeGeometryObject"/>. If the conversion fails, then the returned <see cref="VolumeGeometryObject"/> (vo) will be null.
        /// 
        /// Returns: true if the conversion is successful, false otherwise.
        /// </summary>
        /// <param name="gn"><see cref="GeometryNode"/></param>
        /// <param name="vo"><see cref="VolumeGeometryObject"/></param>
        /// <returns>
        /// Returns: true if the conversion is successful, false otherwise.
        /// </returns>
        public static bool TryConvertNodeToGeologyVolumeGeometryObject(GeometryNode gn, out VolumeGeometryObject vo, Stage stage)
        {
            if (gn.Role == "Geology")
            {
                // The role comes from the property applied at this stage, so the same node can be
                // kept at one stage and dropped at another.
                var role = ConvertPropertyDataToRole(gn.AppliedProperties[stage]);
                // Excavation and unknown roles return false, so only non-excavated rock at this
                // stage becomes a volume.
                if (role == BlockEngineGeometry.GeometryObject.eRole.ROLE_GEOLOGY)
                {
                    // The material ID comes from the property applied at this stage.
                    vo = new VolumeGeometryObject(gn.UID, gn.Entity as devDept.Eyeshot.Entities.Mesh, role, ((MaterialProperty)gn.AppliedProperties[stage]).ID, gn.Volume, null, null, null);
                    return true;
                }
            }

            vo = null;
            return false;
        }
    }
}
