using System;
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointGenerator;
using Xunit;
using static BlockEngineGeometry.GeometryObject;

namespace BlockGenerator.Tests
{
    /// <summary>
    /// A 9 m rock cube cut by three persistent orthogonal joint sets at 3 and 6 m into 27 blocks of
    /// 27 m³, run once through BlockEngine; the run is shared by the tests that read its blocks.
    /// </summary>
    public class EnclosedCubeRun
    {
        public readonly List<JointInfo> Joints = BlockGeneratorTests.OrthogonalJoints();
        public readonly BlockEngineResults Results;
        public readonly bool Ran;

        public EnclosedCubeRun() => Ran = BlockEngine.RunOnce(BlockGeneratorTests.CubeInCavity(), null, Joints, out Results, null);
    }

    public class BlockGeneratorTests : IClassFixture<EnclosedCubeRun>
    {
        readonly EnclosedCubeRun _run;
        public BlockGeneratorTests(EnclosedCubeRun run) => _run = run;

        static Mesh Box(double x, double y, double z, double sx, double sy, double sz)
        {
            var m = Mesh.CreateBox(sx, sy, sz, Mesh.natureType.Plain);
            m.Translate(x, y, z);
            return m;
        }

        static VolumeGeometryObject Volume(string uid, Mesh m, eRole role)
        {
            var c = new Point3D();
            var v = m.GetVolume(ref c);
            return new VolumeGeometryObject(uid, m, role, uid + "-material", v, c);
        }

        /// <summary>The cube [0, 9]³ as rock, wholly inside an excavated cavity of the box [-3, 12]³.</summary>
        public static List<VolumeGeometryObject> CubeInCavity()
        {
            var cube = Box(0, 0, 0, 9, 9, 9);
            var outer = Box(-3, -3, -3, 15, 15, 15);
            var cavity = cube.Triangles.Select(t => new IndexTriangle(t.V1 + 8, t.V3 + 8, t.V2 + 8));
            var shell = new Mesh(outer.Vertices.Concat(cube.Vertices.Select(p => (Point3D)p.Clone())).ToList(), outer.Triangles.Concat(cavity).ToList());
            return new List<VolumeGeometryObject> { Volume("rock", cube, eRole.ROLE_GEOLOGY), Volume("pit", shell, eRole.ROLE_EXCAVATION) };
        }

        static JointInfo Disc(double dip, double dipDirection, double radius, Point3D centre)
        {
            new JointMesher(8, 0).GetMeasuredJointInfoCollection(new[] { new JointDefinition(dip, dipDirection, radius, centre) }, out var joints);
            return joints[0];
        }

        /// <summary>Vertical joints at x = 3, 6 and y = 3, 6 and horizontal ones at z = 3, 6, of radius r (by default wider than the models).</summary>
        public static List<JointInfo> OrthogonalJoints(double r = 20) => new[] { 3.0, 6.0 }.SelectMany(s => new[]
        {
            Disc(90, 90, r, new Point3D(s, 4.5, 4.5)), Disc(90, 0, r, new Point3D(4.5, s, 4.5)), Disc(0, 0, r, new Point3D(4.5, 4.5, s))
        }).ToList();

        static double Area(Mesh m) => m.Triangles.Sum(t => Vector3D.Cross(m.Vertices[t.V2] - m.Vertices[t.V1], m.Vertices[t.V3] - m.Vertices[t.V1]).Length / 2);

        static double Volume(BlockDefinition b) => b.Subvolumes.Sum(s => s.Volume);

        static int Faces(BlockDefinition b) => b.JointFaceID2Meshes.Count;

        [Fact]
        public void RunOnceCutsTheCubeInto27BlocksWithJointAndExcavationFaces()
        {
            Assert.True(_run.Ran);
            var blocks = _run.Results.GetAllValidBlocks();
            Assert.Equal(27, blocks.Count);
            Assert.All(blocks, b => Assert.Equal(27, Volume(b), 6));
            Assert.Equal(729, blocks.Sum(Volume), 6);
            // Each block's faces: a joint face towards every neighbour, an excavation face on the cavity.
            var byNeighbours = blocks.GroupBy(Faces).ToDictionary(g => g.Key, g => g.ToList());
            Assert.Equal(new[] { 3, 4, 5, 6 }, byNeighbours.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 8, 12, 6, 1 }, new[] { 3, 4, 5, 6 }.Select(k => byNeighbours[k].Count));
            Assert.All(blocks, b => Assert.Equal((6 - Faces(b)) * 9.0,
                b.FreeFaceID2Meshes.TryGetValue(BlockDefinition.RESULTS_EXCAVATION_FACE, out var f) ? f.Sum(m => Area(m.Mesh)) : 0, 6));
            Assert.All(blocks, b => Assert.False(BlockHelper.IsDaylightingBlock(b)));
            Assert.Equal(26, _run.Results.GetValidExcavationBlocks().Count);
            Assert.All(blocks.SelectMany(b => b.JointFaceID2Meshes.Keys), id => Assert.Contains(_run.Joints, j => j.JointID == id));
        }

        [Fact]
        public void JointsEndingInsideTheModelCutOnlyWhereTheyCutThrough()
        {
            // Discs of radius 7.2 cut the cube through and end inside the cavity; the two small ones end inside the rock.
            var joints = OrthogonalJoints(7.2);
            joints.Add(Disc(40, 30, 1, new Point3D(4.5, 4.5, 4.5)));
            joints.Add(Disc(60, 200, 2.5, new Point3D(2, 2, 2)));
            Assert.True(BlockEngine.RunOnce(CubeInCavity(), null, joints, out var results, null));
            Assert.Equal(27, results.GetAllValidBlocks().Count);
            Assert.Equal(729, results.GetAllValidBlocks().Sum(Volume), 6);
        }

        [Fact]
        public void ASearchLimitKeepsTheBlocksInsideIt()
        {
            // The limit holds the slab x < 3 of the cube; the joints trimmed to it end inside the rock and the cavity.
            var limit = new SearchLimit("slab", Box(-1, -1, -1, 5, 11, 11), SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside, false);
            Assert.True(BlockEngine.RunOnce(CubeInCavity(), new[] { limit }, OrthogonalJoints(), out var results, null));
            var blocks = results.GetAllValidBlocks();
            Assert.Equal(9, blocks.Count);
            Assert.All(blocks, b => Assert.Equal(27, Volume(b), 6));
            Assert.All(blocks.SelectMany(b => b.JointFaceID2Meshes.Values).SelectMany(l => l), m => Assert.True(m.Mesh.Vertices.Max(p => p.X) < 3 + 1e-6));
        }

        [Fact]
        public void OrientedBoundingBoxSearchLimitFitsARotatedPointSet()
        {
            // A 4 x 2 footprint turned 30 degrees, from z = 1 to 6.
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            var pts = new[] { (0.0, 0.0), (4, 0), (4, 2), (0, 2), (2, 1) }.SelectMany(p => new[] { 1.0, 6.0 }
                .Select(z => new Point3D(10 + p.Item1 * c - p.Item2 * s, 5 + p.Item1 * s + p.Item2 * c, z))).ToList();
            var limit = BlockEngine.GetOrientedBoundingBoxSearchLimit(pts);
            Assert.Equal(SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside, limit.Type);
            var centroid = new Point3D();
            Assert.Equal(4 * 2 * 5 * Math.Pow(1.01, 3), limit.SearchLimitMesh.GetVolume(ref centroid), 6);
            Assert.Equal(10 + 2 * c - s, centroid.X, 6);
            Assert.Equal(3.5, centroid.Z, 6);
            Assert.Null(BlockEngine.GetOrientedBoundingBoxSearchLimit(pts.Select(p => new Point3D(p.X, p.Y, 0))));
        }

        [Fact]
        public void AutoSearchLimitsBoxTheJointClustersThatDaylight()
        {
            var rock = new List<VolumeGeometryObject> { Volume("rock", Box(0, 0, 0, 9, 9, 9), eRole.ROLE_GEOLOGY) };
            // Two crossing discs through the top corner, and one disc deep inside that reaches no face.
            var corner = new[] { Disc(60, 45, 2, new Point3D(8, 8, 8)), Disc(60, 225, 2, new Point3D(8, 8, 8)) }.Select(j => j.Mesh).ToList();
            var limits = BlockEngine.GetAutoSearchLimits(rock, corner.Append(Disc(30, 0, 1, new Point3D(4, 4, 4)).Mesh), null);
            var limit = Assert.Single(limits);
            Assert.True(limit.UseNonTerrain);
            var box = limit.SearchLimitMesh.Vertices;
            Assert.True(box.Min(p => p.X) > 5 && box.Min(p => p.Y) > 5 && box.Max(p => p.X) > 9);
            Assert.InRange(box.Max(p => p.Z), 9, 9.1);
            Assert.Null(BlockEngine.GetAutoSearchLimits(rock, new[] { Disc(30, 0, 1, new Point3D(4, 4, 4)).Mesh }, null));
        }

        [Fact]
        public void ATunnelDrawnPastTheEndFacesLeavesThemAsTheModelsBoundary()
        {
            // Rock [0, 20]³ around a tunnel x, z in [8, 12], drawn from y = 0 to 20 or from -2 to 22, cut by joints at
            // x = 4, 9, 16, y = 4, 11, 16 and z = 4, 10.5, 16: blocks with a face on the walls, the end faces or the floor
            // are dropped either way, which leaves the 2 x 2 x 3 blocks off them.
            var joints = new[] { 4, 9, 16.0 }.Select(s => Disc(90, 90, 20, new Point3D(s, 10, 10)))
                .Concat(new[] { 4, 11, 16.0 }.Select(s => Disc(90, 0, 20, new Point3D(10, s, 10))))
                .Concat(new[] { 4, 10.5, 16 }.Select(s => Disc(0, 0, 20, new Point3D(10, 10, s)))).ToList();
            double[] at = { 0, 8, 12 }, size = { 8, 4, 8 };
            List<string> Blocks(double beyond)
            {
                // The rock is merged from the eight boxes around the tunnel, so it meets the tunnel in shared triangles.
                var rock = Enumerable.Range(0, 9).Where(i => i != 4).Select(i => Box(at[i % 3], 0, at[i / 3], size[i % 3], 20, size[i / 3]));
                var tunnel = new[] { Box(8, 0, 8, 4, 20, 4) }.Concat(beyond > 0 ? new[] { Box(8, -beyond, 8, 4, beyond, 4), Box(8, 20, 8, 4, beyond, 4) } : new Mesh[0]);
                var volumes = new List<VolumeGeometryObject> { Volume("rock", CM2Util.Boolean.Conformal.Merge(rock).Single(), eRole.ROLE_GEOLOGY),
                    Volume("tunnel", CM2Util.Boolean.Conformal.Merge(tunnel).Single(), eRole.ROLE_EXCAVATION) };
                Assert.True(BlockEngine.RunOnce(volumes, BlockEngine.GetAutoSearchLimits(volumes, joints.Select(j => j.Mesh), null), joints, out var results, null));
                return results.GetAllValidBlocks().Select(b => string.Join(" ", b.Subvolumes.Select(v => $"{v.Volume:F3} {v.Centroid.X:F3} {v.Centroid.Y:F3} {v.Centroid.Z:F3}")))
                    .OrderBy(b => b).ToList();
            }
            var drawnPast = Blocks(2);
            Assert.Equal(12, drawnPast.Count);
            Assert.Equal(Blocks(0), drawnPast);
        }

        [Fact]
        public void AdjacentBlocksShareJointFacesAndGlueIntoAMegaBlock()
        {
            var blocks = _run.Results.GetAllValidBlocks();
            Assert.True(BlockEngine.GetAdjacentBlocks(blocks, out var adjacency));
            Assert.All(blocks, b => Assert.Equal(Faces(b), adjacency[b.BlockID].Select(a => a.BlockID).Distinct().Count()));
            var centre = blocks.Single(b => Faces(b) == 6);
            var pair = new[] { centre, blocks.First(b => adjacency[centre.BlockID].Any(a => a.BlockID == b.BlockID)) };
            Assert.True(BlockEngine.ComputeMegaBlocks(pair, out var megas, out var rest));
            var mega = Assert.Single(megas);
            Assert.Empty(rest);
            Assert.Equal(pair.Select(b => b.BlockID).OrderBy(i => i), mega.BlockIDsMerged.OrderBy(i => i));
            Assert.Equal(54, Volume(mega), 6);
            var face = centre.JointFaceID2Meshes.First().Value[0].MeshID;
            Assert.True(Socket.IsMaterialMeshOnSocket(adjacency, new HashSet<string>(), centre.BlockID, face));
            Assert.False(Socket.IsMaterialMeshOnSocket(adjacency, new HashSet<string>(blocks.Select(b => b.BlockID)), centre.BlockID, face));
            Assert.False(BlockEngine.ComputeMegaBlocks(new[] { centre }, out _, out rest));
            Assert.Same(centre, Assert.Single(rest));
        }

        [Fact]
        public void StagesMapTheDivisionOntoEachStagesMaterials()
        {
            // Rock [0, 9]³ under a 3 m layer that is rock in the first stage and excavated in the second.
            var volumes = new List<VolumeGeometryObject> { Volume("rock", Box(0, 0, 0, 9, 9, 9), eRole.ROLE_GEOLOGY), Volume("layer", Box(0, 0, 9, 9, 9, 3), eRole.ROLE_GEOLOGY) };
            StageInfo Stage(string id, eRole layer) => new StageInfo(id, new Dictionary<string, MaterialInfo>
            {
                ["rock"] = new MaterialInfo("granite", eRole.ROLE_GEOLOGY), ["layer"] = new MaterialInfo("till", layer)
            });
            Assert.True(BlockEngine.RunStagesParallel(new[] { Stage("1", eRole.ROLE_GEOLOGY), Stage("2", eRole.ROLE_EXCAVATION) },
                volumes, null, OrthogonalJoints(), out var results, null));
            // Only blocks off the model's walls and floor stand: the centre block, and above it a block
            // that daylights through the layer in stage 1 and faces the excavation in stage 2.
            var first = results["1"].GetAllValidBlocks().OrderBy(Volume).ToList();
            Assert.Equal(new[] { 27.0, 54.0 }, first.Select(b => Math.Round(Volume(b), 6)));
            Assert.Equal(new[] { "granite", "till" }, first[1].Subvolumes.Select(v => v.MaterialID).OrderBy(m => m));
            Assert.True(BlockHelper.IsDaylightingBlock(first[1]));
            var second = results["2"].GetAllValidBlocks();
            Assert.Equal(2, second.Count);
            Assert.All(second, b => Assert.Equal(27, Volume(b), 6));
            Assert.Single(results["2"].GetValidExcavationBlocks());
            Assert.Equal(72, results["2"].GetSocketedExcavationMeshes().Sum(m => Area(m.Mesh)), 6);
        }
    }
}
