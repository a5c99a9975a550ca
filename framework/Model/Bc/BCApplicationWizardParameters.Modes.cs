using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// How a boundary condition was placed: by a shape drawn in a plane (rectangle, circle, coordinates, lasso),
    /// on the selection only, on a set of nodes, for a set of stages, or trimmed through the graph's ancestors
    /// (what the project files record for older applications).
    /// </summary>
    public enum BCGeometryApplicationMode
    {
        NONE,
        RECTANGLE,
        CIRCLE,
        COORDINATES,
        LASSO_INTERIOR,
        ONLY_SELECTION,
        SET_OF_NODES,
        SET_OF_STAGES,
        GEOMETRY_BC_APPLICATION_MODE__TRIM_THROUGH_GRAPH_ANCESTORS
    }

    public partial class BCApplicationWizardParameters
    {
        public BCGeometryApplicationMode mode { get; set; } = BCGeometryApplicationMode.NONE;

        /// <summary>Writes the mode, the host node IDs, the search direction and the flat entity (a mesh's vertices and triangles; none for other entities).</summary>
        public void Write(SerialHierarchicalObjectElement sh)
        {
            sh.WriteEnum(mode);
            sh.Write(geom_node_ids.Count);
            foreach (string id in geom_node_ids)
                sh.Write(id);
            Vector3D d = search_direction ?? new Vector3D(0, 0, -1);
            sh.Write(d.X);
            sh.Write(d.Y);
            sh.Write(d.Z);
            var mesh = BlankEntity as Mesh;
            sh.Write(mesh != null);
            if (mesh == null)
                return;
            sh.Write(mesh.Vertices.Length);
            foreach (Point3D p in mesh.Vertices)
            {
                sh.Write(p.X);
                sh.Write(p.Y);
                sh.Write(p.Z);
            }
            sh.Write(mesh.Triangles.Length);
            foreach (IndexTriangle t in mesh.Triangles)
            {
                sh.Write(t.V1);
                sh.Write(t.V2);
                sh.Write(t.V3);
            }
        }

        /// <summary>Reads what Write wrote, in the same order.</summary>
        public void Read(SerialHierarchicalObjectElement sh)
        {
            mode = sh.ReadEnum<BCGeometryApplicationMode>();
            geom_node_ids.Clear();
            int n = sh.ReadInt32();
            for (int i = 0; i < n; i++)
                geom_node_ids.Add(sh.ReadString());
            search_direction = new Vector3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble());
            BlankEntity = null;
            if (!sh.ReadBoolean())
                return;
            var vertices = Enumerable.Range(0, sh.ReadInt32()).Select(_ => new Point3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble())).ToList();
            var triangles = Enumerable.Range(0, sh.ReadInt32()).Select(_ => new IndexTriangle(sh.ReadInt32(), sh.ReadInt32(), sh.ReadInt32())).ToList();
            BlankEntity = new Mesh(vertices, triangles);
        }
    }
}
