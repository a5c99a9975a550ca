using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using KinematicEngine.ExternalForces;
using Xunit;

namespace Tests.Framework
{
    public class SurfaceForcesTests
    {
        static Mesh Rectangle(double x0, double y0, double x1, double y1) => new Mesh(
            new[] { new Point3D(x0, y0, 0), new Point3D(x1, y0, 0), new Point3D(x1, y1, 0), new Point3D(x0, y1, 0) },
            new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });

        /// <summary>A 2 × 2 patch of 25 kPa downward on a 6 × 5 block face acts with 25 · 4 = 100 kN, the pressure over the area they share.</summary>
        [Fact]
        public void ALoadPatchActsOverTheAreaItSharesWithTheFace()
        {
            var patch = Rectangle(1, 1.5, 3, 3.5);
            var load = new NonUniformTractionSurfaceCompute(patch.Triangles, patch.Vertices, patch.Vertices.Select(v => new Vector3D(0, 0, -25)).ToList());
            Assert.Equal(-100, load.ComputeLoadForceVector(Rectangle(0, 0, 6, 5)).Z, 9);
        }
    }
}
