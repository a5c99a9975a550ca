/*
 * Exercises the joint generator from single discs to whole sets. JointMesher builds a polygonal
 * disc for one joint and samples a JointSetDefinition, which carries the orientation, radius and
 * spacing distributions and the line the joints are placed along. JointInfoHelper turns a user
 * surface into planar joints. Helpers build fixed or spread distributions and a default set, so
 * each test changes only the parameter it checks. Sampling is seeded, so runs with one seed are
 * compared directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;
using static RFC.StatsDistribution;

namespace JointGenerator.Tests
{
    public class JointGeneratorTests
    {
        /// <summary>
        /// The same spread is passed as both the low and the high bound. With Normal(60, 10, 20),
        /// the assertions below expect values from 40 to 80.
        /// </summary>
        static StatsDistribution Dist(double mean, StatsDistributionType type = StatsDistributionType.Fixed, double sd = 0, double spread = 0)
        {
            var d = new StatsDistribution();
            d.set_all_values(mean, type, sd, spread, spread, true);
            return d;
        }

        /// <summary>
        /// Angle between two points used as vectors, converted from radians to degrees.
        /// </summary>
        static double AngleDeg(Point3D a, Point3D b) => Vector3D.AngleBetween(a.AsVector, b.AsVector) * 180 / Math.PI;

        /// <summary>A set located along the x axis from 0 to 10 (or along the line given), spread about dip 60 and dip direction 90.</summary>
        static JointSetDefinition Set(double spacing, eSpacingType type, StatsDistribution radius = null, bool fisher = false, double fisherK = 0, params Point3D[] line) =>
            new JointSetDefinition("set", Dist(60, StatsDistributionType.Normal, 10, 20), Dist(90, StatsDistributionType.Normal, 20, 40),
                radius ?? Dist(2), Dist(spacing), type, line.Length > 0 ? line.ToList() : new List<Point3D> { new Point3D(0, 0, 0), new Point3D(10, 0, 0) }, fisher, true, fisherK);

        /// <summary>
        /// Samples a set into joints and their meshes, seeded so that results repeat. Every joint
        /// must get exactly one mesh.
        /// </summary>
        static List<JointDefinition> Sample(JointSetDefinition set, int seed = 10116, eSamplingMethod method = eSamplingMethod.LatinHyperCube)
        {
            var joints = new JointMesher(8, 0).GetSyntheticJointMeshCollection(set, out var meshes, new SyntheticJointStatisticsSettings(method, pseudorandomSeed: seed));
            Assert.Equal(joints.Count, meshes.Count);
            return joints;
        }

        [Fact]
        public void CreateJointMeshGivesADiscOfTheOrientationCentreAndRadius()
        {
            var centre = new Point3D(5, -3, 2);
            var mesh = new JointMesher(12, 0).CreateJointMesh(new JointDefinition(35, 120, 4, centre));

            double dip = 35 * Math.PI / 180, dd = 120 * Math.PI / 180;
            // Unit normal from dip and dip direction: the horizontal part points along the dip
            // direction and the vertical part is cos dip. For dip 35 and dd 120 this gives about
            // (0.497, -0.287, 0.819).
            var normal = new Vector3D(Math.Sin(dd) * Math.Sin(dip), Math.Cos(dd) * Math.Sin(dip), Math.Cos(dip));
            mesh.UpdateNormals();
            Assert.All(mesh.Normals, n => Assert.Equal(0, AngleDeg(n, normal), 6));
            Assert.All(mesh.Vertices, v => Assert.Equal(0, Vector3D.Dot(v - centre, normal), 9));
            // The vertex average equals the centre, so the disc is not offset.
            Assert.Equal(0, centre.DistanceTo(mesh.Vertices.Aggregate(new Point3D(), (s, v) => s + v) / mesh.Vertices.Length), 9);
            // Twelve corners on a circle whose edges touch the circle of radius 4 at their midpoints.
            Assert.Equal(12, mesh.Vertices.Length);
            // Midpoint of each edge, wrapping the last vertex back to the first.
            var rim = mesh.Vertices.Select((v, i) => (v + mesh.Vertices[(i + 1) % 12]) / 2).ToList();
            // In a regular 12-gon whose edge midpoints lie at radius 4, the corners sit at 4 / cos
            // 15°, about 4.141.
            Assert.All(mesh.Vertices, v => Assert.Equal(4 / Math.Cos(Math.PI / 12), v.DistanceTo(centre), 9));
            Assert.All(rim, m => Assert.Equal(4, m.DistanceTo(centre), 9));
        }

        [Fact]
        public void SameSeedRepeatsAndLatinHypercubeRadiiCoverTheStrata()
        {
            // Uniform radius with mean 2 and spread 1 gives the range 1 to 3 used below.
            var set = Set(1, eSpacingType.Apparent, Dist(2, StatsDistributionType.Uniform, 0, 1));
            var a = Sample(set);
            var b = Sample(set);
            Assert.Equal(a.Select(j => (j.Dip, j.DipDirection, j.Radius, j.CenterPt)), b.Select(j => (j.Dip, j.DipDirection, j.Radius, j.CenterPt)));
            // A different seed must change the dips, which shows the seed really drives the
            // sampling.
            Assert.NotEqual(a.Select(j => j.Dip), Sample(set, 7).Select(j => j.Dip));

            // Radii uniform on 1 .. 3: one in each of the eleven equal strata.
            var radii = a.Select(j => j.Radius).OrderBy(r => r).ToList();
            // Spacing 1 along a line of length 10 gives 11 joints.
            Assert.Equal(11, radii.Count);
            // Each sorted radius is scaled to a position among 11 equal bins. For example, r = 1.5
            // maps to 2.75, and subtracting its rank 2 leaves 0.75, so the i-th smallest radius
            // falls in the i-th bin.
            Assert.All(radii.Select((r, i) => (r - 1) / 2 * 11 - i), s => Assert.InRange(s, 0, 1));
            Assert.All(a, j => { Assert.InRange(j.Dip, 40, 80); Assert.InRange(j.DipDirection, 50, 130); });
        }

        [Fact]
        public void SpacingAlongThePolylineGivesTheExpectedJoints()
        {
            // Apparent spacing is measured along the line: x = 0, 2, .. 10.
            var apparent = Sample(Set(2, eSpacingType.Apparent));
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8, 10 }, apparent.Select(j => j.CenterPt.X));
            // A one-point line gives one joint at the point; a repeated vertex adds no length.
            var p = new Point3D(1, 2, 3);
            // Assert.Single also checks that there is exactly one joint.
            Assert.Equal(p, Assert.Single(Sample(Set(2, eSpacingType.Apparent, line: p))).CenterPt);
            var repeated = Sample(Set(2, eSpacingType.Apparent, line: new[] { p, p, new Point3D(11, 2, 3) }));
            Assert.Equal(p, repeated[0].CenterPt);
            // The repeated point adds a zero-length segment, so placement starts at x = 1 and
            // continues every 2 up to x = 11.
            Assert.Equal(new[] { 1.0, 3, 5, 7, 9, 11 }, repeated.Select(j => j.CenterPt.X));

            // True spacing is measured along the mean normal (dip 60 towards x): x steps of 2 / sin 60 within 10.
            var trueSpacing = Sample(Set(2, eSpacingType.True), method: eSamplingMethod.MonteCarlo);
            // A step of 2 / sin 60 ≈ 2.309 fits four times within 10 (reaching x ≈ 9.24), so there
            // are five joints.
            Assert.Equal(5, trueSpacing.Count);
            Assert.All(trueSpacing.Select((j, i) => j.CenterPt.X - i * 2 / Math.Sin(Math.PI / 3)), d => Assert.Equal(0, d, 9));
        }

        [Fact]
        public void FisherOrientationsStayNearTheMeanForALargeK()
        {
            // Mean normal of the default set: dip 60 towards 90.
            var mean = JointPlaneEquation.GetNormal(60, 90);
            double Spread(double k) => Sample(Set(0.5, eSpacingType.Apparent, fisher: true, fisherK: k))
                .Max(j => AngleDeg(JointPlaneEquation.GetNormal(j.Dip, j.DipDirection), mean));
            // With k = 1000 the largest deviation stays under 10 degrees but is not zero, so the
            // orientations still vary.
            Assert.InRange(Spread(1000), 0.01, 10);
            // With k = 2 the orientations scatter beyond 30 degrees.
            Assert.True(Spread(2) > 30);
        }

        [Fact]
        public void AddedJointSurfaceOfTwoPatchesGivesTwoPlanarJoints()
        {
            // A flat unit square at z = 0, then a square rising at 45 degrees from x = 1.
            var pts = new[] { (0.0, 0.0), (1, 0), (2, 1) }.SelectMany(p => new[] { new Point3D(p.Item1, 0, p.Item2), new Point3D(p.Item1, 1, p.Item2) }).ToArray();
            // Two triangles per patch: patch i uses points 2i to 2i+3, split along the diagonal
            // from 2i to 2i+3.
            var tris = Enumerable.Range(0, 2).SelectMany(i => new[] { new IndexTriangle(2 * i, 2 * i + 2, 2 * i + 3), new IndexTriangle(2 * i, 2 * i + 3, 2 * i + 1) }).ToArray();

            var joints = JointInfoHelper.GetAddedJointCollection(new Dictionary<string, Mesh> { ["surface"] = new Mesh(pts, tris) })["surface"];

            Assert.Equal(2, joints.Count);
            // Sorting by the normal's X puts the sloped patch first, since its X is negative.
            var planes = joints.Select(j => j.PlaneEq).OrderBy(p => p.X).ToList();
            Assert.Equal(0, AngleDeg(planes[0], new Vector3D(-1, 0, 1)), 9);
            Assert.Equal(0, AngleDeg(planes[1], Vector3D.AxisZ), 9);
            // With a unit normal, D = √0.5 fits the form n·p + D = 0: at (1, 0, 0) this gives
            // −√0.5 + D = 0.
            Assert.Equal(Math.Sqrt(0.5), planes[0].D, 9);
            Assert.Equal(0, planes[1].D, 9);
            Assert.All(joints, j => Assert.Equal(JointDefinition.eJointType.JointTypeAddedJointSurface, j.JointType));
        }
    }
}
