using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A place where results are read off the model (a plane, a polyline, a surface); resultMaterial picks the
    /// material whose results are read. Its read values are dropped (InvalidateValues) when the model changes.
    /// </summary>
    public abstract class QueryNode : GeometryNode
    {
        protected QueryNode(string uid, string name, Entity entity, LabelModel label, CAD3DGraph graph, int resultMaterial, bool derived, bool initializeLater)
            : base(uid, name, null, entity, graph, derived, initializeLater)
        {
            Label = label;
            ResultsMaterial = resultMaterial;
            Role = CAD3DGraph.QUERY_ROLE;
        }

        protected QueryNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, int resultMaterial, bool derived, bool initializeLater)
            : base(uid, name, original, clean, graph, derived, initializeLater)
        {
            ResultsMaterial = resultMaterial;
            Role = CAD3DGraph.QUERY_ROLE;
        }

        public int ResultsMaterial { get; set; }

        /// <summary>The values read at the query's points, by point index; empty until read.</summary>
        public Dictionary<int, double> Values { get; } = new Dictionary<int, double>();

        public void InvalidateValues()
        {
            Values.Clear();
            RaisePropertyChanged(nameof(Values));
        }

        /// <summary>Fits the query's geometry to the model's volumes.</summary>
        public abstract void IntersectWithMesh();
    }

    /// <summary>A query on a surface of the model.</summary>
    public abstract class SurfaceQueryNode : QueryNode
    {
        protected SurfaceQueryNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, original, clean, graph, resultMaterial, false, initializeLater) { }
    }

    /// <summary>A query on the model's outer surface.</summary>
    public abstract class ExteriorQueryNode : SurfaceQueryNode
    {
        protected ExteriorQueryNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, original, clean, graph, resultMaterial, initializeLater) { }
    }

    /// <summary>A query on a plane, drawn as the part of the plane inside the model's bounding box.</summary>
    public class PlaneQueryNode : QueryNode
    {
        public PlaneQueryNode(Plane plane, string uid, string name, LabelModel label, CAD3DGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, (Entity)null, label, graph, resultMaterial, false, initializeLater)
        {
            QueryPlane = plane;
        }

        public Plane QueryPlane { get; }

        public override void IntersectWithMesh() => IntersectWithBoundingVolume(true);

        /// <summary>
        /// The plane's section of the bounding box of the model's volumes becomes the node's mesh (a fan of
        /// triangles); nothing changes when the plane misses the box. notify tells listeners of the new entity.
        /// </summary>
        public void IntersectWithBoundingVolume(bool notify)
        {
            var meshes = GeomGraph.getExternalVolumeLeaves().SelectMany(g => g.CleanEntities.OfType<Mesh>()).Where(m => m.Vertices?.Length > 0).ToList();
            if (meshes.Count == 0)
                return;
            var pts = meshes.SelectMany(m => m.Vertices).ToList();
            double[] lo = { pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z) };
            double[] hi = { pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z) };
            Vector3D n = QueryPlane.AxisZ;
            Point3D o = QueryPlane.Origin;
            double Side(double[] c) => (c[0] - o.X) * n.X + (c[1] - o.Y) * n.Y + (c[2] - o.Z) * n.Z;

            var section = new List<Point3D>();
            for (int axis = 0; axis < 3; axis++)
                for (int a = 0; a < 2; a++)
                    for (int b = 0; b < 2; b++)
                    {
                        // The box edge along this axis at the other two coordinates' low/high ends.
                        double[] p0 = new double[3], p1 = new double[3];
                        int u = (axis + 1) % 3, v = (axis + 2) % 3;
                        p0[axis] = lo[axis]; p1[axis] = hi[axis];
                        p0[u] = p1[u] = a == 0 ? lo[u] : hi[u];
                        p0[v] = p1[v] = b == 0 ? lo[v] : hi[v];
                        double s0 = Side(p0), s1 = Side(p1);
                        if ((s0 <= 0 && s1 >= 0 || s0 >= 0 && s1 <= 0) && s0 != s1)
                        {
                            double t = s0 / (s0 - s1);
                            section.Add(new Point3D(p0[0] + t * (p1[0] - p0[0]), p0[1] + t * (p1[1] - p0[1]), p0[2] + t * (p1[2] - p0[2])));
                        }
                    }
            if (section.Count < 3)
                return;
            var centre = new Point3D(section.Average(p => p.X), section.Average(p => p.Y), section.Average(p => p.Z));
            Vector3D ax = QueryPlane.AxisX, ay = QueryPlane.AxisY;
            var ring = section.OrderBy(p => Math.Atan2((p - centre) * ay, (p - centre) * ax)).ToList();
            var vertices = new List<Point3D> { centre };
            vertices.AddRange(ring);
            var triangles = Enumerable.Range(0, ring.Count).Select(i => new IndexTriangle(0, i + 1, (i + 1) % ring.Count + 1)).ToList();
            setCleanEntityList(new[] { new Mesh(vertices, triangles) }, true, notify);
            updateOriginalEntityFromClean();
        }
    }

    /// <summary>A query along a polyline, read at NumSamples points placed by SampleGenerationLocation.</summary>
    public class PolylineQueryNode : QueryNode
    {
        /// <summary>Where the samples lie: spread evenly along the line, or at its vertices.</summary>
        public enum SampleType
        {
            Uniform,
            Vertices
        }

        public PolylineQueryNode(string uid, string name, List<Point3D> outline, SampleType sampleGenerationLocation, int numSamples, LabelModel label,
            CAD3DGraph graph, int resultMaterial, bool initializeLater)
            : base(uid, name, new LinearPath(outline), label, graph, resultMaterial, false, initializeLater)
        {
            Outline = outline;
            SampleGenerationLocation = sampleGenerationLocation;
            NumSamples = numSamples;
        }

        public List<Point3D> Outline { get; }
        public SampleType SampleGenerationLocation { get; set; }
        public int NumSamples { get; set; }

        /// <summary>A polyline query keeps its line as drawn.</summary>
        public override void IntersectWithMesh() { }
    }
}
