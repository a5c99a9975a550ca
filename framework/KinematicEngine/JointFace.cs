using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace KinematicEngine
{
    /// <summary>
    /// Geometry and strength of a block's face on one joint. Block face meshes are wound outward (their
    /// triangle normals point out of the block).
    /// </summary>
    public static class JointFace
    {
        /// <summary>The joint plane's unit normal, turned to point into the block (against the faces' winding).</summary>
        public static Vector3D GetInwardNormal(Vector3D planeEquation, IEnumerable<Mesh> jointFaces)
        {
            var n = new Vector3D(planeEquation.X, planeEquation.Y, planeEquation.Z);
            n.Normalize();
            return Vector3D.Dot(n, AreaVector(jointFaces)) > 0 ? -n : n;
        }

        public static double ComputeArea(IEnumerable<Mesh> meshes) =>
            meshes.Sum(m => m.Triangles.Sum(t => TriangleAreaVector(m.Vertices[t.V1], m.Vertices[t.V2], m.Vertices[t.V3]).Length));

        /// <summary>Area of the mesh, and out the shear force τ(σ)·area of its strength model.</summary>
        public static double ComputeShearStrength(double normalStress, Mesh mesh, IJointShearStrength strengthModel, IDesignStandards designStandards, out double shearForce)
        {
            double area = ComputeArea(new[] { mesh });
            double tau = normalStress > 0 ? strengthModel.ComputeShearStrength(normalStress) : 0;
            shearForce = tau * area;
            return area;
        }

        public static double ForcePerArea(double area, double force) => area > 0 ? force / area : 0;

        /// <summary>Mean water pressure of a water force on an area.</summary>
        public static double ComputeWaterPressure(double waterForce, double area) => ForcePerArea(area, waterForce);

        /// <summary>Length of the edges the joint faces share with the free faces (the joint's trace on them).</summary>
        public static double ComputeTraceLength(IEnumerable<Mesh> jointMeshes, IEnumerable<Mesh> freeFaceMeshes)
        {
            var free = new HashSet<(Point3D, Point3D)>(BoundaryEdges(freeFaceMeshes).Select(Key));
            return BoundaryEdges(jointMeshes).Where(e => free.Contains(Key(e))).Sum(e => e.Item1.DistanceTo(e.Item2));
        }

        /// <summary>The largest extent of the joint faces: the greatest distance between two of their boundary vertices.</summary>
        public static double ComputePersistence(IEnumerable<Mesh> jointMeshes)
        {
            var pts = BoundaryEdges(jointMeshes).Select(e => e.Item1).Distinct().ToList();
            double max = 0;
            for (int i = 0; i < pts.Count; i++)
                for (int j = i + 1; j < pts.Count; j++)
                    max = Math.Max(max, pts[i].DistanceTo(pts[j]));
            return max;
        }

        internal static Vector3D TriangleAreaVector(Point3D a, Point3D b, Point3D c) => 0.5 * Vector3D.Cross(b - a, c - a);

        /// <summary>Σ area·normal over the triangles, oriented by their winding.</summary>
        internal static Vector3D AreaVector(IEnumerable<Mesh> meshes)
        {
            var sum = new Vector3D(0, 0, 0);
            foreach (var m in meshes)
                foreach (var t in m.Triangles)
                    sum += TriangleAreaVector(m.Vertices[t.V1], m.Vertices[t.V2], m.Vertices[t.V3]);
            return sum;
        }

        /// <summary>Edges that border one triangle only, over all the meshes together (vertices matched by position).</summary>
        internal static IEnumerable<(Point3D, Point3D)> BoundaryEdges(IEnumerable<Mesh> meshes)
        {
            var count = new Dictionary<(Point3D, Point3D), int>();
            var edges = new List<(Point3D, Point3D)>();
            foreach (var m in meshes)
                foreach (var t in m.Triangles)
                    foreach (var e in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                    {
                        var edge = (m.Vertices[e.Item1], m.Vertices[e.Item2]);
                        var key = Key(edge);
                        count[key] = count.TryGetValue(key, out int c) ? c + 1 : 1;
                        edges.Add(edge);
                    }
            return edges.Where(e => count[Key(e)] == 1);
        }

        private static (Point3D, Point3D) Key((Point3D, Point3D) e) => Less(e.Item1, e.Item2) ? e : (e.Item2, e.Item1);

        private static bool Less(Point3D a, Point3D b) => a.X != b.X ? a.X < b.X : a.Y != b.Y ? a.Y < b.Y : a.Z < b.Z;
    }

    public static class ShearStrengthCompute
    {
        /// <summary>The strength a waviness angle i (degrees) adds at normal stress σ: σ·tan i.</summary>
        public static double ComputeWavinessStrength(double normalStress, double waviness, IDesignStandards designStandards)
        {
            if (normalStress <= 0)
                return 0;
            return normalStress * Math.Tan(waviness.ToRadians());
        }
    }

    public static class Block
    {
        public static double ComputeFreeFaceArea(List<Mesh> freeFaceMeshes) => JointFace.ComputeArea(freeFaceMeshes);
    }
}
