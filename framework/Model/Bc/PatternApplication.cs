using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>How a bolt pattern is laid out along its path: spacings and offsets (surface distances), row limits.</summary>
    public class PatternSpecification
    {
        /// <summary>Ordinary1Dimension: one row along the path; Ordinary2Dimension: rows beside the path too, within the path's length; FillFace: rows and stations out to the faces' edges.</summary>
        public enum PatternType { Ordinary1Dimension, Ordinary2Dimension, FillFace }

        public PatternType Type { get; set; } = PatternType.Ordinary2Dimension;
        /// <summary>Between stations along the path.</summary>
        public double HorizontalSpacing { get; set; } = 1;
        /// <summary>Between rows across the path.</summary>
        public double VerticalSpacing { get; set; } = 1;
        /// <summary>Of the first station from the path's start.</summary>
        public double HorizontalOffset { get; set; }
        /// <summary>Of the first row from the path (towards the secondary path or the left of the path).</summary>
        public double VerticalOffset { get; set; }
        /// <summary>Most stations along the path.</summary>
        public int HorizontalRows { get; set; } = int.MaxValue;
        /// <summary>Most rows on each side of the path (the first row counted on both).</summary>
        public int VerticalRows { get; set; } = int.MaxValue;
        /// <summary>Rows run along the secondary path's direction instead of square to the primary path.</summary>
        public bool UseSecondary { get; set; }
    }

    /// <summary>A line element (bolt) laid singly or as a pattern along paths over faces.</summary>
    public class PatternedLineElementProperty : LineElementProperty
    {
        public PatternedLineElementProperty() { }

        public PatternedLineElementProperty(PatternedLineElementProperty other) : base(other)
        {
            if (other == null)
                return;
            IsPattern = other.IsPattern;
            UseSecondary = other.UseSecondary;
            AutoRemoveInExcavated = other.AutoRemoveInExcavated;
            HorizontalSpacing = other.HorizontalSpacing;
            VerticalSpacing = other.VerticalSpacing;
            HorizontalOffset = other.HorizontalOffset;
            VerticalOffset = other.VerticalOffset;
            HorizontalRows = other.HorizontalRows;
            VerticalRows = other.VerticalRows;
            PrimaryPath = (LinearPath)other.PrimaryPath?.Clone();
            SecondaryPath = (LinearPath)other.SecondaryPath?.Clone();
        }

        public bool IsPattern { get; set; }
        public bool UseSecondary { get; set; }
        /// <summary>Bolts whose head falls in excavated material are dropped.</summary>
        public bool AutoRemoveInExcavated { get; set; } = true;
        public double HorizontalSpacing { get; set; } = 1;
        public double VerticalSpacing { get; set; } = 1;
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public int HorizontalRows { get; set; } = int.MaxValue;
        public int VerticalRows { get; set; } = int.MaxValue;
        public LinearPath PrimaryPath { get; set; }
        public LinearPath SecondaryPath { get; set; }

        public PatternSpecification ConvertToPatternSpecification() => new PatternSpecification
        {
            Type = PatternSpecification.PatternType.Ordinary2Dimension,
            HorizontalSpacing = HorizontalSpacing,
            VerticalSpacing = VerticalSpacing,
            HorizontalOffset = HorizontalOffset,
            VerticalOffset = VerticalOffset,
            HorizontalRows = HorizontalRows,
            VerticalRows = VerticalRows,
            UseSecondary = UseSecondary && SecondaryPath != null,
        };
    }

    /// <summary>
    /// Lays a grid of points over flat face pieces: stations along a primary path (drawn onto the faces),
    /// and rows walked across the faces from each station, all spacings measured on the faces (a walk
    /// that crosses from one face to the next bends with them). Each point keeps the index of its face.
    /// </summary>
    public class PatternApplication
    {
        private readonly List<Mesh> _faces = new List<Mesh>();
        private readonly List<Vector3D> _normals = new List<Vector3D>();
        private readonly double _step;

        public PatternApplication(IList<EntityPiece> pieces)
        {
            Pieces = new List<EntityPiece>();
            foreach (EntityPiece piece in pieces ?? new List<EntityPiece>())
            {
                // Bolts go on face pieces only (an edge or vertex piece has a normal too, but no face).
                Vector3D n = piece?.GetNormal();
                if (n == null || !(piece.Entity is Mesh mesh))
                    continue;
                var tris = piece.Indices.Count > 0 ? piece.Indices.Select(i => mesh.Triangles[i]).ToList() : mesh.Triangles.ToList();
                Pieces.Add(piece);
                _faces.Add(new Mesh(mesh.Vertices, tris));
                _normals.Add(n);
            }
            Nodes = Pieces.Select(p => p.Node).Where(n => n != null).Distinct().ToList();
            if (_faces.Count > 0)
                Surface = EntityOperators.MeshUtility.CombineMesh(_faces);
            var pts = _faces.SelectMany(f => f.Triangles.SelectMany(t => new[] { f.Vertices[t.V1], f.Vertices[t.V2], f.Vertices[t.V3] })).ToList();
            double diag = pts.Count == 0 ? 0 : Point3D.Distance(new Point3D(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)),
                new Point3D(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)));
            _step = diag / 200;
        }

        /// <summary>The face pieces the pattern is laid on (those given that are flat faces of meshes).</summary>
        public List<EntityPiece> Pieces { get; }
        public List<GeometryNode> Nodes { get; }
        /// <summary>The area of the faces.</summary>
        public double Area => _faces.Sum(f => f.Triangles.Sum(t => Vector3D.Cross(f.Vertices[t.V2] - f.Vertices[t.V1], f.Vertices[t.V3] - f.Vertices[t.V1]).Length / 2));
        /// <summary>True once a primary path lies on the faces (a pattern can be laid).</summary>
        public bool IsParameterized => PrimaryPath != null;
        /// <summary>The faces as one mesh (null when there are none).</summary>
        public Mesh Surface { get; }
        public LinearPath PrimaryPath { get; private set; }
        public LinearPath SecondaryPath { get; private set; }
        /// <summary>The points of the last pattern made; null when it has none.</summary>
        public PointCloud Pattern { get; private set; }
        /// <summary>Index of a pattern point to the index of its face in Pieces.</summary>
        public Dictionary<int, int> PointIndexToPieceIndex { get; private set; } = new Dictionary<int, int>();

        /// <summary>The path drawn onto the faces (each point taken to the nearest point of the faces); null, with a message, when it can't be.</summary>
        public LinearPath ConfigurePrimary(LinearPath path, out string errorMessage) => PrimaryPath = OntoFaces(path, out errorMessage);

        public LinearPath ConfigureSecondary(LinearPath path, out string errorMessage) => SecondaryPath = OntoFaces(path, out errorMessage);

        public void CreatePattern(PatternSpecification spec)
        {
            Pattern = null;
            PointIndexToPieceIndex = new Dictionary<int, int>();
            if (spec == null || PrimaryPath == null || spec.HorizontalSpacing <= 0 || spec.VerticalSpacing <= 0)
                return;
            var points = new List<Point3D>();
            Point3D[] path = PrimaryPath.Vertices;
            double length = 0;
            for (int i = 1; i < path.Length; i++)
                length += Point3D.Distance(path[i - 1], path[i]);
            bool fill = spec.Type == PatternSpecification.PatternType.FillFace;
            // Stations from the offset on along the path; a filled face also gets them before the offset and past the path's ends.
            for (int dir = 1; dir >= (fill ? -1 : 1); dir -= 2)
            {
                for (int j = dir > 0 ? 0 : -1; Math.Abs(j) < spec.HorizontalRows; j += dir)
                {
                    double s = spec.HorizontalOffset + j * spec.HorizontalSpacing;
                    if (!fill && s > length + 1e-9)
                        break;
                    var station = Station(path, length, s);
                    if (station == null)
                        break;
                    AddRows(points, station.Item1, station.Item2, station.Item3, spec);
                }
            }
            if (points.Count > 0)
                Pattern = new PointCloud(points);
        }

        /// <summary>The point at arc length s along the path (walked on along the end tangents beyond it), its face and the path's direction there.</summary>
        private Tuple<Point3D, int, Vector3D> Station(Point3D[] path, double length, double s)
        {
            if (s < 0 || s > length)
            {
                bool after = s > length;
                Point3D end = after ? path[path.Length - 1] : path[0];
                Vector3D tangent = Tangent(path, after);
                var w = Walk(end, Nearest(end).Item2, after ? tangent : -tangent, after ? s - length : -s);
                return w == null ? null : Tuple.Create(w.Item1, w.Item2, after ? w.Item3 : -w.Item3);
            }
            double done = 0;
            for (int i = 1; i < path.Length; i++)
            {
                double l = Point3D.Distance(path[i - 1], path[i]);
                if (l > 0 && done + l >= s - 1e-12)
                {
                    Point3D p = path[i - 1] + (path[i] - path[i - 1]) * Math.Min(1, Math.Max(0, (s - done) / l));
                    var near = Nearest(p);
                    var t = path[i] - path[i - 1];
                    t.Normalize();
                    return Tuple.Create(near.Item1, near.Item2, t);
                }
                done += l;
            }
            return null;
        }

        /// <summary>The direction of the path's last (atEnd) or first segment of non-zero length.</summary>
        private static Vector3D Tangent(Point3D[] path, bool atEnd)
        {
            for (int k = 1; k < path.Length; k++)
            {
                int i = atEnd ? path.Length - k : k;
                var t = path[i] - path[i - 1];
                if (t.Length > 0)
                {
                    t.Normalize();
                    return t;
                }
            }
            return new Vector3D(1, 0, 0);
        }

        /// <summary>The rows through one station: walked across the faces both ways, VerticalOffset + k * VerticalSpacing from it.</summary>
        private void AddRows(List<Point3D> points, Point3D p, int face, Vector3D tangent, PatternSpecification spec)
        {
            Vector3D across = spec.UseSecondary && SecondaryPath != null
                ? SecondaryPath.Vertices[SecondaryPath.Vertices.Length - 1] - SecondaryPath.Vertices[0]
                : Vector3D.Cross(_normals[face], tangent);
            bool oneRow = spec.Type == PatternSpecification.PatternType.Ordinary1Dimension;
            for (int dir = 1; dir >= -1; dir -= 2)
            {
                for (int k = dir > 0 ? 0 : -1; Math.Abs(k) < (oneRow ? 1 : spec.VerticalRows); k += dir)
                {
                    double d = spec.VerticalOffset + k * spec.VerticalSpacing;
                    var w = Walk(p, face, d < 0 ? -across : across, Math.Abs(d));
                    if (w == null)
                        break;
                    PointIndexToPieceIndex[points.Count] = w.Item2;
                    points.Add(w.Item1);
                }
            }
        }

        /// <summary>
        /// Walks distance on the faces from p (on face) heading along direction (kept in the plane of the face
        /// walked on); null when the walk leaves the faces. Returns the point, its face and the heading there.
        /// </summary>
        private Tuple<Point3D, int, Vector3D> Walk(Point3D p, int face, Vector3D direction, double distance)
        {
            Vector3D heading = InPlane(direction, face);
            if (heading == null)
                return null;
            double left = distance;
            for (int guard = 0; left > 1e-9 && guard < 100000; guard++)
            {
                double h = Math.Min(_step, left);
                var next = Nearest(p + heading * h);
                double moved = Point3D.Distance(p, next.Item1);
                if (moved < 0.1 * h)
                {
                    // At a fold between faces: go on in the plane of a neighbouring face that lets the walk advance.
                    next = null;
                    for (int f = 0; f < _faces.Count && next == null; f++)
                    {
                        Vector3D hf = f == face ? null : InPlane(heading, f);
                        if (hf == null)
                            continue;
                        var n = Nearest(p + hf * h);
                        if (Point3D.Distance(p, n.Item1) >= 0.5 * h)
                        {
                            next = n;
                            heading = hf;
                        }
                    }
                    if (next == null)
                        return null;
                    moved = Point3D.Distance(p, next.Item1);
                }
                p = next.Item1;
                face = next.Item2;
                heading = InPlane(heading, face) ?? heading;
                left -= moved;
            }
            return Tuple.Create(p, face, heading);
        }

        /// <summary>The unit direction of v in the plane of the face; null when v is square to it.</summary>
        private Vector3D InPlane(Vector3D v, int face)
        {
            Vector3D n = _normals[face];
            var d = v - n * Vector3D.Dot(v, n);
            if (d.Length < 1e-12)
                return null;
            d.Normalize();
            return d;
        }

        /// <summary>The nearest point of the faces to p and the index of its face.</summary>
        private Tuple<Point3D, int> Nearest(Point3D p)
        {
            Point3D best = null;
            int bestFace = -1;
            for (int f = 0; f < _faces.Count; f++)
            {
                IGLUtil.ClosestPointsUtility.FindClosestPoints(_faces[f], new[] { p }, out IList<Point3D> c);
                if (best == null || Point3D.Distance(c[0], p) < Point3D.Distance(best, p) - 1e-12)
                {
                    best = c[0];
                    bestFace = f;
                }
            }
            return Tuple.Create(best, bestFace);
        }

        private LinearPath OntoFaces(LinearPath path, out string errorMessage)
        {
            errorMessage = null;
            if (path == null || path.Vertices == null || path.Vertices.Length < 2)
            {
                errorMessage = "The path needs a start and an end point.";
                return null;
            }
            if (_faces.Count == 0)
            {
                errorMessage = "No faces are selected to lay the pattern on.";
                return null;
            }
            var pts = new List<Point3D> { Nearest(path.Vertices[0]).Item1 };
            for (int i = 1; i < path.Vertices.Length; i++)
            {
                Point3D a = path.Vertices[i - 1], b = path.Vertices[i];
                int n = Math.Max(1, (int)Math.Ceiling(Point3D.Distance(a, b) / _step));
                for (int k = 1; k <= n; k++)
                {
                    Point3D q = Nearest(a + (b - a) * ((double)k / n)).Item1;
                    if (Point3D.Distance(q, pts[pts.Count - 1]) > 1e-12)
                        pts.Add(q);
                }
            }
            if (pts.Count < 2)
            {
                errorMessage = "The path does not run over the selected faces.";
                return null;
            }
            return new LinearPath(pts);
        }
    }
}
