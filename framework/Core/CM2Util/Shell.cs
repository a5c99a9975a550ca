using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>Closed meshes taken together, with the colours of their faces in a concatenation.</summary>
    public class Shell
    {
        List<Mesh> _meshes;

        /// <summary>All the meshes as one; setting it makes it the only mesh.</summary>
        public Mesh Mesh
        {
            get
            {
                if (_meshes == null || _meshes.Count == 0) return null;
                if (_meshes.Count == 1) return _meshes[0];
                Misc.Concat(_meshes, out var ts, out var ps);
                return new Mesh(ps, ts);
            }
            set => _meshes = value == null ? null : new List<Mesh> { value };
        }

        public List<Mesh> Meshes { get => _meshes; set => _meshes = value; }

        public HashSet<int> Colrs { get; set; }

        /// <summary>Replaces the meshes by copies moved by sign × offset; the meshes given are left as they are.</summary>
        public void Translate(Point3D offset, int sign)
        {
            if (offset == null || _meshes == null) return;
            _meshes = _meshes.Select(m => m == null ? null : new Mesh(Moved(m.Vertices, offset, sign).ToList(), m.Triangles)).ToList();
        }

        internal static IEnumerable<Point3D> Moved(IEnumerable<Point3D> pts, Point3D offset, int sign) =>
            offset == null ? pts : pts?.Select(p => new Point3D(p.X + sign * offset.X, p.Y + sign * offset.Y, p.Z + sign * offset.Z));
    }

    /// <summary>A mesh whose triangles carry colours (idx2colr), with a volume when it is closed.</summary>
    public class ColouredMesh : Mesh
    {
        public ColouredMesh(IList<Point3D> vertices, IList<IndexTriangle> triangles) : base(vertices, triangles) { }

        public KeyedHashset<int, int> Idx2Colr { get; private set; }

        public double Volume { get; private set; } = double.NaN;

        public void UpdateVolume(double volume) => Volume = volume;

        public static ColouredMesh Create(IList<IndexTriangle> ts, IList<Point3D> vs, KeyedHashset<int, int> idx2colr, double volume = double.NaN) =>
            ts == null || vs == null ? null : new ColouredMesh(vs, ts) { Idx2Colr = idx2colr, Volume = volume };
    }
}
