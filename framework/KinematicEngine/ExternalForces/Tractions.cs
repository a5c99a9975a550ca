using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.RTree;

namespace KinematicEngine.ExternalForces
{
    /// <summary>An area load: tractions (force per area) given at the vertices of a surface, acting on the block faces that lie on it.</summary>
    public class NonUniformTractionSurfaceCompute : RTreeSurface3D
    {
        private readonly IList<Vector3D> _tractions;

        public NonUniformTractionSurfaceCompute(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> tractions)
        {
            BuildRTree(triangles, vertices);
            _tractions = tractions;
        }

        /// <summary>∫ t dA over the part of the mesh that lies on the load surface.</summary>
        public Vector3D ComputeLoadForceVector(Mesh mesh) =>
            SumOverlap(mesh, (t, w1, w2, w3, a) => a.Length * (w1 * _tractions[t.V1] + w2 * _tractions[t.V2] + w3 * _tractions[t.V3]));
    }

    /// <summary>A line load on a block: tractions (force per length) at the points of a polyline, over the parts that lie on the block's surface.</summary>
    public class TractionLineCompute
    {
        private const int PIECES_PER_SEGMENT = 32;
        private readonly BlockSurface3D _blockSurface;

        public TractionLineCompute(BlockSurface3D blockSurface)
        {
            _blockSurface = blockSurface;
        }

        public Vector3D ComputeLineLoadForceVector(IList<Point3D> locations, IList<Vector3D> tractions)
        {
            var force = new Vector3D(0, 0, 0);
            double tol = _blockSurface.Tolerance();
            for (int i = 0; i + 1 < locations.Count; i++)
            {
                double length = locations[i].DistanceTo(locations[i + 1]) / PIECES_PER_SEGMENT;
                for (int k = 0; k < PIECES_PER_SEGMENT; k++)
                {
                    double f = (k + 0.5) / PIECES_PER_SEGMENT;
                    var p = locations[i] + f * (locations[i + 1] - locations[i]);
                    if (_blockSurface.TryLocate(p, tol, out _, out _, out _, out _))
                        force += length * ((1 - f) * tractions[i] + f * tractions[i + 1]);
                }
            }
            return force;
        }
    }

    /// <summary>A point load acts on a block when its point lies on the block's surface.</summary>
    public class TractionPointCompute
    {
        private readonly BlockSurface3D _blockSurface;

        public TractionPointCompute(BlockSurface3D blockSurface)
        {
            _blockSurface = blockSurface;
        }

        public Vector3D ComputePointLoadForceVector(Point3D location, Vector3D traction) =>
            _blockSurface.TryLocate(location, _blockSurface.Tolerance(), out _, out _, out _, out _) ? (Vector3D)traction.Clone() : new Vector3D(0, 0, 0);
    }
}
