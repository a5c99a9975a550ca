using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.Data;
using KinematicEngine.RTree;

namespace KinematicEngine.ExternalForces.Supports
{
    /// <summary>Active forces act before the block moves (they enter the sliding direction); passive ones are mobilised by its movement.</summary>
    public enum eForceApplication
    {
        Active,
        Passive
    }

    public static class SupportPressureCompute
    {
        /// <summary>A uniform pressure on meshes wound outward from the block: −p·Σ n·A, pushing into the block.</summary>
        public static Vector3D ComputeSupportPressureForceVector(double supportPressureMagnitude, IEnumerable<Mesh> meshes) =>
            -supportPressureMagnitude * JointFace.AreaVector(meshes);
    }

    /// <summary>A support pressure surface: pressures at its vertices push into the block faces that lie on it.</summary>
    public class SupportPressureSurfaceCompute : RTreeSurface3D
    {
        private readonly IList<double> _pressures;

        public SupportPressureSurfaceCompute(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<double> pressures, eForceApplication forceApplication)
        {
            BuildRTree(triangles, vertices);
            _pressures = pressures;
            ForceApplication = forceApplication;
        }

        public eForceApplication ForceApplication { get; }

        /// <summary>−∫ p·n dA over where the mesh (wound outward from the block) lies on the surface, pushing into the block.</summary>
        public Vector3D ComputeLoadForceVector(Mesh mesh) =>
            SumOverlap(mesh, (t, w1, w2, w3, a) => -(w1 * _pressures[t.V1] + w2 * _pressures[t.V2] + w3 * _pressures[t.V3]) * a);
    }

    /// <summary>
    /// A shotcrete layer on the free faces it covers: its weight γ·t·area, and its punching shear resistance τ·t·perimeter
    /// of the covered faces, acting into the block.
    /// </summary>
    public class ShotcreteSurfaceCompute : RTreeSurface3D
    {
        private readonly double _thickness, _shearStrength, _unitWeight;

        public ShotcreteSurfaceCompute(IList<IndexTriangle> triangles, IList<Point3D> vertices, double thickness, double shearStrength, double unitWeight)
        {
            BuildRTree(triangles, vertices);
            _thickness = thickness;
            _shearStrength = shearStrength;
            _unitWeight = unitWeight;
        }

        public double ComputeShotcreteWeight(IEnumerable<Mesh> meshes) =>
            _unitWeight * _thickness * JointFace.ComputeArea(Covered(meshes));

        public Vector3D ComputeShotcreteShearForceVector(IEnumerable<Mesh> meshes)
        {
            var covered = Covered(meshes);
            var inward = -JointFace.AreaVector(covered);
            double perimeter = JointFace.BoundaryEdges(covered).Sum(e => e.Item1.DistanceTo(e.Item2));
            if (inward.Length == 0)
                return new Vector3D(0, 0, 0);
            return _shearStrength * _thickness * perimeter / inward.Length * inward;
        }

        /// <summary>The triangles of the meshes whose centroids lie on the layer.</summary>
        private List<Mesh> Covered(IEnumerable<Mesh> meshes)
        {
            double tol = Tolerance();
            return meshes.Select(m => new Mesh(m.Vertices, m.Triangles.Where(t =>
                TryLocate((m.Vertices[t.V1] + m.Vertices[t.V2] + m.Vertices[t.V3]) / 3, tol, out _, out _, out _, out _)).ToList())).ToList();
        }
    }

    /// <summary>Length of a bolt segment embedded in the geology volumes (all of it when there are none).</summary>
    public class BoltMaterialIntersector
    {
        private readonly List<RTreeSurface3D> _volumes;

        public BoltMaterialIntersector(List<GeologyVolume> geologyVolumes)
        {
            _volumes = geologyVolumes.Select(g =>
            {
                var s = new RTreeSurface3D();
                s.BuildRTree(g.Mesh.Triangles, g.Mesh.Vertices);
                return s;
            }).ToList();
        }

        internal double EmbeddedLength(Point3D a, Point3D b)
        {
            double length = a.DistanceTo(b);
            if (_volumes.Count == 0 || length == 0)
                return length;
            var d = (b - a) / length;
            return Math.Min(length, _volumes.Sum(v => v.LengthInside(a, d, length, out _)));
        }
    }

    /// <summary>
    /// A bolt's capacity once it crosses out of a block: lengthInBlock runs from the collar to the crossing
    /// point (exit), the rest of the bolt anchors beyond it.
    /// </summary>
    public abstract class BoltCompute
    {
        protected BoltCompute(IIntersectableBolt bolt, IBoltProperty property)
        {
            Bolt = bolt;
            ForceApplication = property.ForceApplication;
        }

        public IIntersectableBolt Bolt { get; }
        public eForceApplication ForceApplication { get; }

        protected double Length => Bolt.Start.DistanceTo(Bolt.End);

        internal abstract double ComputeCapacity(Point3D exit, double lengthInBlock);
    }

    public class EndAnchoredBoltCompute : BoltCompute
    {
        private readonly EndAnchoredBoltProperty _p;

        public EndAnchoredBoltCompute(IIntersectableBolt bolt, EndAnchoredBoltProperty property) : base(bolt, property)
        {
            _p = property;
        }

        internal override double ComputeCapacity(Point3D exit, double lengthInBlock) =>
            Math.Min(_p.TensileCapacity, Math.Min(_p.PlateCapacity, _p.AnchorCapacity));
    }

    /// <summary>Least of: tensile capacity, bond over the embedded anchor length, plate plus bond over the length in the block.</summary>
    public class FrictionBoltCompute : BoltCompute
    {
        private readonly FrictionBoltProperty _p;
        private readonly BoltMaterialIntersector _intersector;

        public FrictionBoltCompute(IIntersectableBolt bolt, FrictionBoltProperty property, BoltMaterialIntersector intersector) : base(bolt, property)
        {
            _p = property;
            _intersector = intersector;
        }

        internal override double ComputeCapacity(Point3D exit, double lengthInBlock) =>
            Math.Min(_p.TensileCapacity, Math.Min(_p.BondStrength * _intersector.EmbeddedLength(exit, Bolt.End),
                _p.PlateCapacity + _p.BondStrength * lengthInBlock));
    }

    /// <summary>Least of: tensile capacity, bond over the length in the block, bond over the embedded anchor length.</summary>
    public class GroutedBoltCompute : BoltCompute
    {
        private readonly GroutedBoltProperty _p;
        private readonly BoltMaterialIntersector _intersector;

        public GroutedBoltCompute(IIntersectableBolt bolt, GroutedBoltProperty property, BoltMaterialIntersector intersector) : base(bolt, property)
        {
            _p = property;
            _intersector = intersector;
        }

        internal override double ComputeCapacity(Point3D exit, double lengthInBlock) =>
            Math.Min(_p.TensileCapacity, _p.BondStrength * Math.Min(lengthInBlock, _intersector.EmbeddedLength(exit, Bolt.End)));
    }

    public class SimpleForceBoltCompute : BoltCompute
    {
        private readonly SimpleForceBoltProperty _p;

        public SimpleForceBoltCompute(IIntersectableBolt bolt, SimpleForceBoltProperty property) : base(bolt, property)
        {
            _p = property;
        }

        internal override double ComputeCapacity(Point3D exit, double lengthInBlock) => _p.Force;
    }

    /// <summary>The capacity interpolated from the table at the distance where the bolt leaves the block (held constant past its ends).</summary>
    public class UserDefinedBoltCompute : BoltCompute
    {
        private readonly UserDefinedBoltProperty _p;

        public UserDefinedBoltCompute(IIntersectableBolt bolt, UserDefinedBoltProperty property) : base(bolt, property)
        {
            _p = property;
        }

        internal override double ComputeCapacity(Point3D exit, double lengthInBlock)
        {
            var x = _p.Distances;
            var f = _p.Forces;
            if (x.Count == 0)
                return 0;
            if (lengthInBlock <= x[0])
                return f[0];
            for (int i = 0; i + 1 < x.Count; i++)
                if (lengthInBlock <= x[i + 1])
                    return f[i] + (f[i + 1] - f[i]) * (lengthInBlock - x[i]) / (x[i + 1] - x[i]);
            return f[x.Count - 1];
        }
    }
}
