using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace KinematicEngine.ExternalForces
{
    public class ExternalForceComputeBase
    {
        /// <summary>Unit vector of gravity; a block's weight acts along it.</summary>
        public Vector3D GravityDirection { get; protected set; } = new Vector3D(0, 0, -1);

        public void SetGravityVector(Vector3D gravityDirection)
        {
            var g = (Vector3D)gravityDirection.Clone();
            g.Normalize();
            GravityDirection = g;
        }
    }

    /// <summary>Splits a triangle into n² equal triangles (each edge in n parts), n = ⌈longest edge / size⌉.</summary>
    public class EqualAreaTriangleDiscretizer
    {
        private readonly double _size;
        private readonly List<Point3D[]> _triangles = new List<Point3D[]>();

        public EqualAreaTriangleDiscretizer(double size)
        {
            _size = size;
        }

        public void ComputeTriangleDiscretizations(Point3D v1, Point3D v2, Point3D v3)
        {
            double longest = Math.Max(v1.DistanceTo(v2), Math.Max(v2.DistanceTo(v3), v3.DistanceTo(v1)));
            _triangles.Clear();
            _triangles.AddRange(Subdivide(v1, v2, v3, Math.Max(1, (int)Math.Ceiling(longest / _size))));
        }

        public int GetNumTriangles() => _triangles.Count;

        public void GetTriangleVertices(int i, ref Point3D v1, ref Point3D v2, ref Point3D v3)
        {
            v1 = _triangles[i][0];
            v2 = _triangles[i][1];
            v3 = _triangles[i][2];
        }

        /// <summary>The n² triangles of the grid a + (i·(b − a) + j·(c − a))/n, wound like a, b, c.</summary>
        internal static IEnumerable<Point3D[]> Subdivide(Point3D a, Point3D b, Point3D c, int n)
        {
            Point3D P(int i, int j) => a + ((double)i / n) * (b - a) + ((double)j / n) * (c - a);
            for (int i = 0; i < n; i++)
                for (int j = 0; i + j < n; j++)
                {
                    yield return new[] { P(i, j), P(i + 1, j), P(i, j + 1) };
                    if (i + j < n - 1)
                        yield return new[] { P(i + 1, j), P(i + 1, j + 1), P(i, j + 1) };
                }
        }
    }

    /// <summary>Sums a quantity over the pieces of a mesh's triangles, each piece given by its centroid and area vector.</summary>
    internal static class SurfaceIntegration
    {
        private const int PIECES_PER_EDGE = 4;

        public static Vector3D Sum(Mesh mesh, Func<Point3D, Vector3D, Vector3D> piece)
        {
            var sum = new Vector3D(0, 0, 0);
            foreach (var t in mesh.Triangles)
                foreach (var p in EqualAreaTriangleDiscretizer.Subdivide(mesh.Vertices[t.V1], mesh.Vertices[t.V2], mesh.Vertices[t.V3], PIECES_PER_EDGE))
                    sum += piece((p[0] + p[1] + p[2]) / 3, JointFace.TriangleAreaVector(p[0], p[1], p[2]));
            return sum;
        }

        /// <summary>Force of a pressure field on a mesh wound outward from the block: −∫ p·n dA, pushing into the block.</summary>
        public static Vector3D PressureForce(Mesh mesh, Func<Point3D, double> pressure) =>
            Sum(mesh, (c, a) => -pressure(c) * a);
    }

    public static class ConstantPressureCompute
    {
        public static Vector3D ComputeConstantPressureNormalForceVector(double pressure, Mesh mesh) =>
            -pressure * JointFace.AreaVector(new[] { mesh });
    }
}
