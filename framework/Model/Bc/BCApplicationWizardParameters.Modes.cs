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

        /// <summary>Writes the mode, the host node IDs, the search direction, the shape's settings and points, and the flat entity (a mesh's vertices and triangles; none for other entities).</summary>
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
            // The shape as the wizards edit it: its modes, plane, placement, sizes and points with their values.
            sh.WriteEnum(bc_application_mode);
            sh.WriteEnum(bc_spacing_mode);
            sh.WriteEnum(view);
            sh.WriteEnum(rotation_vec.DirectionType);
            sh.Write(spill);
            sh.Write(is_custom_anchor);
            sh.Write(projection_plane_direction != null);
            Vector3D p3 = projection_plane_direction ?? new Vector3D(0, 0, 0);
            foreach (double v in new[] { translation.X, translation.Y, translation.Z, rotation.X, rotation.Y, rotation.Z, rotation_vec.DegTrend, rotation_vec.DegPlunge,
                rotation_vec.X, rotation_vec.Y, rotation_vec.Z, p3.X, p3.Y, p3.Z, rectangular.width, rectangular.height, circle.radius, anchor_x, anchor_y })
                sh.Write(v);
            sh.Write(points.Count);
            foreach (BCPoint p in points)
                foreach (double v in new[] { p.X, p.Y, p.Z, p.CommonValue })
                    sh.Write(v);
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
            bc_application_mode = sh.ReadEnum<BCGeometryProjectionMode>();
            bc_spacing_mode = sh.ReadEnum<BCGeometrySpacingMode>();
            view = sh.ReadEnum<BCGeometryApplicationDirection>();
            rotation_vec = new LinearDirection { DirectionType = sh.ReadEnum<LinearDirectionType>() };
            spill = sh.ReadBoolean();
            is_custom_anchor = sh.ReadBoolean();
            bool hasProjection = sh.ReadBoolean();
            translation = new Point3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble());
            rotation = new Point3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble());
            rotation_vec.DegTrend = sh.ReadDouble();
            rotation_vec.DegPlunge = sh.ReadDouble();
            rotation_vec.X = sh.ReadDouble();
            rotation_vec.Y = sh.ReadDouble();
            rotation_vec.Z = sh.ReadDouble();
            var projection = new Vector3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble());
            projection_plane_direction = hasProjection ? projection : null;
            rectangular.width = sh.ReadDouble();
            rectangular.height = sh.ReadDouble();
            circle.radius = sh.ReadDouble();
            anchor_x = sh.ReadDouble();
            anchor_y = sh.ReadDouble();
            points.Clear();
            for (int i = sh.ReadInt32(); i > 0; i--)
                points.Add(new BCPoint(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble()));
            BlankEntity = null;
            if (!sh.ReadBoolean())
                return;
            var vertices = Enumerable.Range(0, sh.ReadInt32()).Select(_ => new Point3D(sh.ReadDouble(), sh.ReadDouble(), sh.ReadDouble())).ToList();
            var triangles = Enumerable.Range(0, sh.ReadInt32()).Select(_ => new IndexTriangle(sh.ReadInt32(), sh.ReadInt32(), sh.ReadInt32())).ToList();
            BlankEntity = new Mesh(vertices, triangles);
        }
    }
}
