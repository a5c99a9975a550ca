using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    public partial class BoltGeometryNode
    {
        /// <summary>The direction of pattern bolt i: laid as the application properties say from the face its point lies on (pointIDs[i] indexes pieces).</summary>
        public static Vector3D GetDirection(int i, List<Point3D> locations, List<EntityPiece> pieces, List<int> pointIDs, BoltApplicationProperties appProps)
        {
            if (i < 0 || i >= locations.Count || i >= pointIDs.Count || pointIDs[i] < 0 || pointIDs[i] >= pieces.Count)
                return null;
            return appProps.Direction(locations[i], pieces[pointIDs[i]].GetNormal());
        }
    }

    /// <summary>The bolts laid at the points of a pattern.</summary>
    public static class PointCloudPatternGeometryNode
    {
        /// <summary>The direction of a bolt at location on the piece, as the application properties lay it.</summary>
        public static Vector3D GetDirection(BoltApplicationProperties appProps, EntityPiece piece, Point3D location) =>
            appProps.Direction(location, piece?.GetNormal());
    }

    public partial class Geometer
    {
        /// <summary>The point of the piece (faces, edges or a vertex of its entity) nearest to pt; null when the piece has no geometry.</summary>
        public static Point3D NearestPointOnSubEntity(EntityPiece piece, Point3D pt)
        {
            switch (piece?.Entity)
            {
                case Mesh mesh:
                    var tris = piece.Indices.Count > 0 ? piece.Indices.Select(i => mesh.Triangles[i]).ToList() : mesh.Triangles.ToList();
                    if (tris.Count == 0 || !IGLUtil.ClosestPointsUtility.FindClosestPoints(new Mesh(mesh.Vertices, tris), new[] { pt }, out IList<Point3D> closest))
                        return null;
                    return closest[0];
                case Point vertex:
                    return (Point3D)vertex.Position.Clone();
                case LinearPath path:
                    Point3D best = null;
                    for (int k = 1; k < path.Vertices.Length; k++)
                    {
                        Point3D a = path.Vertices[k - 1], b = path.Vertices[k];
                        Vector3D ab = b - a;
                        double l2 = Vector3D.Dot(ab, ab);
                        double t = l2 == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, Vector3D.Dot(pt - a, ab) / l2));
                        Point3D q = a + ab * t;
                        if (best == null || q.DistanceTo(pt) < best.DistanceTo(pt))
                            best = q;
                    }
                    return best;
                default:
                    return null;
            }
        }

        /// <summary>True when pt lies on the piece (within a millionth of the entity's size).</summary>
        public static bool IsPointOnSubEntity(EntityPiece piece, Point3D pt)
        {
            Point3D q = NearestPointOnSubEntity(piece, pt);
            if (q == null)
                return false;
            piece.Entity.Regen(0);
            double size = piece.Entity.BoxMin != null && piece.Entity.BoxMax != null ? piece.Entity.BoxMin.DistanceTo(piece.Entity.BoxMax) : 1;
            return q.DistanceTo(pt) <= 1e-6 * System.Math.Max(size, 1);
        }
    }

    /// <summary>How bolts are drawn.</summary>
    public static class BoltNodeView
    {
        /// <summary>A bolt as a line from its head at location along dir for the application's length, on the layer given.</summary>
        public static Entity construct_bolt_simple(BoltApplicationProperties appProps, Point3D location, Vector3D dir, BoltDataLE boltData, string layerName, bool preview)
        {
            if (appProps == null || location == null || dir == null)
                return null;
            return new Line(location, location + dir * appProps.Length) { LayerName = layerName };
        }
    }
}
