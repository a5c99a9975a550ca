/*
 * Wraps a mesh with an identifier, a role, a material ID and a face sub-entity list built from
 * that mesh. The copy constructor gives the copy a fresh GUID but reuses the source's mesh and
 * sub-entity list. CreateUpdate rebuilds the object from new triangles and edges while keeping the
 * original UID, role and material.
 */
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace BlockEngineGeometry
{
    /// <summary>
    /// Can be used to wrap rock geometry, excavation geometry, and joint sets.
    /// </summary>
    public class GeometryObject : IMeshGeometryObject, IFaceSubEntityMesh
    {
        public enum eRole
        {
            ROLE_INVALID = -1,
            ROLE_GEOLOGY = 0,
            ROLE_EXCAVATION = 1,
            ROLE_JOINT = 2,
            ROLE_INFILL_GEOLOGY = 3
        }

        /// <summary>
        /// The copy gets its own GUID but holds the same Sub instance as the source, so the face
        /// grouping is not recomputed.
        /// </summary>
        public GeometryObject(GeometryObject gn)
        {
            UID = Guid.NewGuid().ToString();
            this.Mesh = gn.Mesh;
            this.Role = gn.Role;
            this.MaterialID = gn.MaterialID;
            this.Sub = gn.Sub;
        }

        public GeometryObject(string uid, Mesh mesh, eRole role, string materialID,
            KeyedHashset<int, int> components = null, UserDefinedEdges udes = null) {
            UID = uid;
            this.Mesh = mesh;
            this.Role = role;
            this.MaterialID = materialID;
            this.Sub = new MeshFaceSubEntityList(this.Mesh, components, udes);
        }
        #region Geometry Object
        public string UID { get; protected set; }
        public Mesh Mesh { get; protected set; }

        public MeshFaceSubEntityList Sub { get; protected set; }
        #endregion

        #region Material Properties
        public eRole Role { get; protected set; }
        public string MaterialID { get; protected set; }
        #endregion

        public GeometryObject CreateUpdate(MeshWithUserDefinedEdges m)
        {
            // Null or empty triangles or vertices yield null rather than an object with no faces.
            if (m?.Triangles == null || m.Triangles.Count == 0
                || m.Vertices == null || m.Vertices.Count == 0)
                return null;
            // The orientation step runs on m.Triangles before that same list is passed to the new
            // Mesh.
            MeshUtility.OrientTriangles(m.Triangles);
            // Only PatchEdges is filled, so the rebuilt face list has no contour points and no
            // components to split on.
            var udes = new UserDefinedEdges() { PatchEdges = m.Edges };
            // Keeping this.UID lets the result stand in for the object it updates.
            return new GeometryObject(this.UID,
                new Mesh(m.Vertices, m.Triangles),
                this.Role, this.MaterialID, null, udes);
        }
    }

}
