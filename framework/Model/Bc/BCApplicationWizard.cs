using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>The geometry behind the load/support wizard: the solid its shape sweeps, and point-on-outline tests.</summary>
    public static class BCApplicationWizard
    {
        /// <summary>
        /// The wizard's outline extruded along the projection direction through the whole model's box (a little
        /// beyond it), as a closed mesh primitive node (with its faces) of the construction role; added to the graph when addToGraph.
        /// Null when the outline has no area.
        /// </summary>
        public static GeometryNode CreatePrimitiveForWizard(CAD3DProject proj, BCApplicationWizardParameters parameters, bool addToGraph)
        {
            var outline = parameters.getOuterPolyline().OfType<Entity>().FirstOrDefault()?.Vertices.ToList();
            if (outline == null || outline.Count < 4)
                return null;
            outline.RemoveAt(outline.Count - 1);
            parameters.getAxes(out _, out _, out var normal);
            var d = parameters.projection_plane_direction ?? normal;
            d = new Vector3D(d.X, d.Y, d.Z);
            if (d.Length == 0 || Math.Abs(Vector3D.Dot(d, normal)) < 1e-9 * d.Length)
                return null;
            d.Normalize();
            var plane = new Plane(outline[0], normal);
            var cap = new Region(new List<ICurve> { new LinearPath(outline.Concat(new[] { outline[0] }).ToList()) }, plane).ConvertToMesh(0, Mesh.natureType.Plain);
            if (cap == null || cap.Triangles.Length == 0)
                return null;

            // The sweep's extent: the model's box (and the shape) measured along d, with a margin.
            var corners = new List<Point3D>(outline);
            foreach (var e in proj.GeomGraph.GeometryNodes.SelectMany(g => g.CleanEntities).Where(e => e != null))
            {
                e.UpdateBoundingBox(null);
                if (e.BoxMin != null)
                    for (int i = 0; i < 8; i++)
                        corners.Add(new Point3D((i & 1) == 0 ? e.BoxMin.X : e.BoxMax.X, (i & 2) == 0 ? e.BoxMin.Y : e.BoxMax.Y, (i & 4) == 0 ? e.BoxMin.Z : e.BoxMax.Z));
            }
            var along = corners.Select(c => Vector3D.Dot(c - outline[0], d)).ToList();
            double margin = 0.05 * (along.Max() - along.Min()) + 1e-3;
            double t0 = along.Min() - margin, t1 = along.Max() + margin;

            // Shift the cap's points along d (they sit in the plane; the outline may be slanted to d).
            var capPts = cap.Vertices.Select(p => p - d * (Vector3D.Dot(p - outline[0], normal) / Vector3D.Dot(d, normal))).ToList();
            int n = capPts.Count;
            var pts = capPts.Select(p => p + d * t0).Concat(capPts.Select(p => p + d * t1)).ToList();
            var tris = new List<IndexTriangle>();
            foreach (var t in cap.Triangles)
            {
                tris.Add(new IndexTriangle(t.V1, t.V3, t.V2));
                tris.Add(new IndexTriangle(t.V1 + n, t.V2 + n, t.V3 + n));
            }
            // Sides along the cap's boundary edges (edges used once).
            var edges = cap.Triangles.SelectMany(t => new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) }).ToList();
            var keys = new HashSet<(int, int)>(edges);
            foreach (var (a, b) in edges.Where(e => !keys.Contains((e.Item2, e.Item1))))
            {
                tris.Add(new IndexTriangle(a, b, b + n));
                tris.Add(new IndexTriangle(a, b + n, a + n));
            }
            var mesh = new Mesh(pts, tris);
            Point3D centroid = null;
            if (mesh.GetVolume(ref centroid) < 0)
                mesh = new Mesh(pts, tris.Select(t => new IndexTriangle(t.V1, t.V3, t.V2)).ToList());
            mesh.UpdateBoundingBox(null);

            var node = new PrimitiveGeomNode(Guid.NewGuid().ToString(), "Wizard Shape", null, mesh, proj.GeomGraph, true, false) { Role = CAD3DGraph.CONSTRUCTION_ROLE };
            // Its faces: the two caps (the cap triangles alternate between them), then each side.
            int m = cap.Triangles.Length;
            node.Sub.Faces.Add(Enumerable.Range(0, m).Select(i => 2 * i).ToList());
            node.Sub.Faces.Add(Enumerable.Range(0, m).Select(i => 2 * i + 1).ToList());
            for (int i = 2 * m; i < tris.Count; i += 2)
                node.Sub.Faces.Add(new List<int> { i, i + 1 });
            if (addToGraph)
                proj.GeomGraph.addExistingNode(node);
            return node;
        }

        /// <summary>True when the point lies within tol of a segment of the curves.</summary>
        public static bool is_on_side(List<ICurve> curves, Point3D point, double tol = 1e-3)
        {
            foreach (var c in curves.OfType<Entity>())
            {
                var v = c is Line l ? new[] { l.StartPoint, l.EndPoint } : c.Vertices;
                for (int i = 0; i + 1 < v.Length; i++)
                {
                    var ab = v[i + 1] - v[i];
                    double l2 = Vector3D.Dot(ab, ab);
                    double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector3D.Dot(point - v[i], ab) / l2));
                    if ((v[i] + ab * t).DistanceTo(point) <= tol)
                        return true;
                }
            }
            return false;
        }
    }
}

namespace RFC
{
    /// <summary>Where the wizard's shape is put in the model.</summary>
    public class ObjectTransformations
    {
        /// <summary>The centre of the model's box moved to the box's side that the view's plane faces (its normal), so the shape starts above the model.</summary>
        public Point3D getCenter(CAD3DProject proj, BCGeometryApplicationDirection view)
        {
            var pts = proj.GeomGraph.GeometryNodes.SelectMany(g => g.CleanEntities).Where(e => e != null).SelectMany(e =>
            {
                e.UpdateBoundingBox(null);
                return e.BoxMin == null ? new Point3D[0] : new[] { e.BoxMin, e.BoxMax };
            }).ToList();
            if (pts.Count == 0)
                return new Point3D(0, 0, 0);
            Utility.BoundingBox(pts, out var min, out var max);
            var c = new Point3D((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
            new BCApplicationWizardParameters { view = view }.getAxes(out _, out _, out var n);
            var half = new Vector3D((max.X - min.X) / 2, (max.Y - min.Y) / 2, (max.Z - min.Z) / 2);
            double reach = Math.Abs(n.X) * half.X + Math.Abs(n.Y) * half.Y + Math.Abs(n.Z) * half.Z;
            return c + n * reach;
        }
    }
}
