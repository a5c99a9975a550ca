/*
 * Checks the block-theory engine's limit-equilibrium results against closed-form answers. Each
 * test builds convex rock blocks, either by hand through Block and OnPlane or from the block
 * generator, then runs the engine with Mohr–Coulomb joint strengths and compares factors of
 * safety, weights, sliding joints and failure flags with hand-derived values. Block fills _planes
 * as a side effect, and Run gives a strength to every key in _planes, so all blocks must be built
 * before Run is called. Deterministic and probabilistic results are also written to a memory
 * stream and read back, and the copy must match what was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlockEngineGeometry;
using BlockGenerator;
using BlockKinematicEngine.FileIO;
using BlockKinematicEngine.Statistics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using JointGenerator;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces.Supports;
using KinematicEngine.Statistics;
using RFC;
using Xunit;

namespace BlockKinematicEngine.Tests
{
    public class BlockTheoryEngineTests
    {
        /// <summary>
        /// Faces under this key are daylight faces: Block keeps them out of _planes, so they get no
        /// joint strength.
        /// </summary>
        const string FREE = BlockDefinition.RESULTS_DAYLIGHT_FACE;
        const string ROCK = "rock-material";
        /// <summary>
        /// Unit weight of the single dry rock material; the asserted block weights are GAMMA times
        /// volume, times any self-weight design factors.
        /// </summary>
        const double GAMMA = 26;
        /// <summary>
        /// The tests use a 30° dipping plane and a 35° friction angle, so a dry cohesionless block
        /// sliding on that plane has FS = Tan35 / Tan30 ≈ 0.7002 / 0.5774 ≈ 1.213.
        /// </summary>
        static readonly double Rad = Math.PI / 180, Tan30 = Math.Tan(30 * Rad), Tan35 = Math.Tan(35 * Rad);
        /// <summary>
        /// Gravity direction handed to the engine; the hand formulas below split weight into normal
        /// and down-dip parts along it.
        /// </summary>
        static readonly Vector3D Down = new Vector3D(0, 0, -1);

        /// <summary>The joints' planes, filled by Block from the faces it is given.</summary>
        readonly Dictionary<string, PlaneEquation> _planes = new Dictionary<string, PlaneEquation>();

        /// <summary>A convex block of rock from its corners and faces (corner indices, joint ID or FREE), faces wound outward.</summary>
        BlockDefinition Block(string id, Point3D[] v, params (string face, int[] corners)[] faces)
        {
            // The corner average lies inside a convex block, so it serves as the reference for
            // turning faces outward and is passed as the subvolume centroid.
            var c = new Point3D(v.Average(p => p.X), v.Average(p => p.Y), v.Average(p => p.Z));
            KeyedList<string, MaterialMesh> joints = new KeyedList<string, MaterialMesh>(), free = new KeyedList<string, MaterialMesh>();
            double volume = 0;
            foreach (var (face, corners) in faces)
            {
                var pts = corners.Select(i => v[i]).ToList();
                // The normal comes from the first three corners; if it points back toward c, the
                // corner order is reversed so the face mesh winds outward, but the plane stored
                // below keeps this unreversed normal.
                var normal = Vector3D.Cross(pts[1] - pts[0], pts[2] - pts[0]);
                if (Vector3D.Dot(normal, pts[0] - c) < 0)
                    pts.Reverse();
                // Fan triangulation from corner 0: a quad (0,1,2,3) becomes triangles (0,1,2) and
                // (0,2,3), which is correct only for convex faces.
                var tris = Enumerable.Range(1, pts.Count - 2).Select(i => new IndexTriangle(0, i, i + 1)).ToList();
                // Divergence-theorem volume: each outward-wound triangle adds the signed
                // tetrahedron p1·(p2×p3)/6 to the origin, and over a closed surface these sum to
                // the enclosed volume wherever the origin lies. For an OnPlane tetrahedron this
                // gives 8 · 2 / 3 = 16/3 m³.
                volume += tris.Sum(t => Vector3D.Dot(pts[t.V1], Vector3D.Cross(pts[t.V2], pts[t.V3])) / 6);
                (face == FREE ? free : joints).Add(face, new MaterialMesh(ROCK, new Mesh(pts, tris)));
                // Only joint faces define planes; when one joint ID appears on several faces, the
                // last face's plane wins.
                if (face != FREE)
                    _planes[face] = new PlaneEquation(pts[0], normal);
            }
            return new BlockDefinition(id, new List<Subvolume> { new Subvolume(ROCK, volume, c) }, joints, free, new KeyedHashset<Point3D, string>());
        }

        /// <summary>A tetrahedron with its base (4 × 4 m right triangle) on a plane dipping 30° to +x, its apex 2 m above (or below) it.</summary>
        BlockDefinition OnPlane(string id, string joint, double side = 1)
        {
            // down is the unit down-dip vector of a plane dipping 30° toward +x, and n is that
            // plane's upward unit normal.
            Vector3D down = new Vector3D(Math.Cos(30 * Rad), 0, -Math.Sin(30 * Rad)), n = new Vector3D(Math.Sin(30 * Rad), 0, Math.Cos(30 * Rad));
            // a, b = a + 4·down and c = a + 4·y form a right triangle with 4 m legs and area 8. d
            // sits over the triangle's centroid (a + b + c) / 3, offset by 2·side along n, so side
            // = −1 places the apex beneath the joint plane.
            Point3D a = new Point3D(), b = a + 4 * down, c = a + new Vector3D(0, 4, 0), d = new Point3D(4 / 3.0 * down.X, 4 / 3.0, 4 / 3.0 * down.Z) + 2 * side * n;
            // Only the base carries the joint; the three sloping faces are daylight faces.
            return Block(id, new[] { a, b, c, d }, (joint, new[] { 0, 1, 2 }), (FREE, new[] { 0, 1, 3 }), (FREE, new[] { 1, 2, 3 }), (FREE, new[] { 2, 0, 3 }));
        }

        /// <summary>
        /// A positive waterPressure selects the constant water-pressure normal-force method with
        /// that value; otherwise the user-provided method is used with the value passed in, which
        /// is zero. byMaterial supplies strengths that differ by face material.
        /// </summary>
        static MaterialDependentJointProperty MohrCoulomb(string id, double cohesion, double phi, StatsMapHandler stats = null, double waterPressure = 0,
            Dictionary<string, MohrCoulombStrength> byMaterial = null) =>
            new MohrCoulombMaterialDependentJointStrength(id, new MohrCoulombStrength(cohesion, phi, stats), 0, new JointWaterPressure(waterPressure > 0
                ? eWaterPressureMethod.ConstantWaterPressureNormalForce : eWaterPressureMethod.UserProvidedNormalForce, waterPressure, null, null, 1), byMaterial, null);

        /// <summary>
        /// Run sets the modeler info, then the block-engine info with _planes, then calls setup,
        /// then runs. setup comes after both set calls and before Run, so the probabilistic or
        /// successive-failure options it adds apply to this run.
        /// </summary>
        BlockTheoryEngine Run(List<BlockDefinition> blocks, Func<string, MaterialDependentJointProperty> property, double designFS = 1,
            IEnumerable<IIntersectableBolt> bolts = null, IEnumerable<IBoltProperty> boltProperties = null,
            IEnumerable<SupportPressure> pressures = null, Action<BlockTheoryEngine> setup = null, bool underground = false,
            Dictionary<eDesignFactor, double> designFactors = null)
        {
            var engine = new BlockTheoryEngine();
            // Every key in _planes gets its property from the callback, so a joint that is not in
            // _planes gets no strength.
            engine.SetModelerInfo(_planes.Keys.ToDictionary(j => j, property),
                new[] { new GroundwaterMaterialProperty(ROCK, GAMMA, eGroundwaterMethod.Dry, 0, null, null, 1) },
                designFactors, designFS, 0, true, blocks, new GeologyVolume[0], new WaterSurface[0],
                new IWaterPressureGrid2D[0], new IWaterPressureGrid3D[0], false, null, new Tuple<AreaLoad, eDesignFactor>[0],
                new Tuple<LineLoad, eDesignFactor>[0], new Tuple<PointLoad, eDesignFactor>[0], bolts ?? new IIntersectableBolt[0],
                boltProperties ?? new IBoltProperty[0], pressures ?? new SupportPressure[0], new ShotcreteLayer[0], new ShotcreteProperty[0], Down);
            engine.SetBlockEngineInfo(blocks, _planes, underground);
            setup?.Invoke(engine);
            engine.Run(new RFCBackgroundWorker());
            return engine;
        }

        /// <summary>
        /// Single throws unless exactly one result carries the ID.
        /// </summary>
        static BlockResults Result(BlockTheoryEngine engine, string id) => engine.KinematicBlockResults.Single(r => r.BlockID == id);

        /// <summary>
        /// Writes under the root name "ROOT" into a memory stream, rewinds it and reads with a new
        /// document. Without resetting Position, the load would start at the end of the written
        /// data.
        /// </summary>
        static T RoundTrip<T>(Action<SerialHierarchicalObjectElement> write, Func<SerialHierarchicalObjectElement, T> read)
        {
            var stream = new MemoryStream();
            var doc = new SerialHierarchicalDocumentWithMetadata();
            write(doc.beginSave(stream, "ROOT", out _));
            doc.endSave();
            stream.Position = 0;
            return read(new SerialHierarchicalDocumentWithMetadata().beginLoad(stream, "ROOT", out _));
        }

        /// <summary>
        /// One engine run covers six blocks: a dry plane block, a cohesive one, a wet one, a wedge,
        /// a block hanging under its joint and a block keyed in by its joints.
        /// </summary>
        [Fact]
        public void FactorsOfSafetyOfPlaneWedgeFallingAndKeyedBlocks()
        {
            // A symmetric wedge: the line of the two joints plunges 30° to +x, the joints 90° apart across it.
            Vector3D l = new Vector3D(Math.Cos(30 * Rad), 0, -Math.Sin(30 * Rad)), w = new Vector3D(Math.Sin(30 * Rad), 0, Math.Cos(30 * Rad)), u = Vector3D.AxisY;
            // wa at x = 20 keeps the wedge clear of the other blocks. wb lies 10 m up the plunge
            // line l, and the two other corners lie 6 m from wb along (w ± u)/√2, so both joint
            // faces contain l and meet at 90°.
            Point3D wa = new Point3D(20, 0, 0), wb = wa - 10 * l;
            var wedge = Block("wedge", new[] { wa, wb, wb + 6 * (w + u) / Math.Sqrt(2), wb + 6 * (w - u) / Math.Sqrt(2) },
                ("W1", new[] { 0, 1, 2 }), ("W2", new[] { 0, 1, 3 }), (FREE, new[] { 0, 2, 3 }), (FREE, new[] { 1, 2, 3 }));
            // A frustum wider at depth than at its free top face: its joints key it in.
            var keyed = Block("keyed", new[] { -2, 2 }.SelectMany(x => new[] { -2, 2 }.Select(y => new Point3D(x + 40, y, -4)))
                .Concat(new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.Select(y => new Point3D(x + 40, y, 0)))).ToArray(),
                ("K0", new[] { 0, 1, 3, 2 }), ("K1", new[] { 0, 1, 5, 4 }), ("K2", new[] { 2, 3, 7, 6 }), ("K3", new[] { 0, 2, 6, 4 }), ("K4", new[] { 1, 3, 7, 5 }), (FREE, new[] { 4, 5, 7, 6 }));
            // J2 has cohesion 5 and J4 has water pressure 10; the other joints are dry,
            // cohesionless and at 35°.
            var blocks = new List<BlockDefinition> { OnPlane("plane", "J1"), OnPlane("cohesive", "J2"), OnPlane("wet", "J4"), OnPlane("falling", "J3", -1), wedge, keyed };
            // With self-weight factor 1.2 and stabilising factor 1.1, the plane block's asserted
            // weight is 1.32 · 26 · 16/3 ≈ 183.0.
            var engine = Run(blocks, j => MohrCoulomb(j, j == "J2" ? 5 : 0, 35, waterPressure: j == "J4" ? 10 : 0),
                designFactors: new Dictionary<eDesignFactor, double> { [eDesignFactor.SELF_WEIGHT] = 1.2, [eDesignFactor.STABILIZING_UNIT_WEIGHT] = 1.1 });

            var plane = Result(engine, "plane");
            // Both the driving and resisting forces are proportional to the weight, so the factors
            // cancel and FS stays at tan35 / tan30.
            Assert.Equal(Tan35 / Tan30, plane.FactorOfSafety, 9);
            Assert.Equal(new[] { "J1" }, plane.SlidingJoints);
            Assert.Equal(1.2 * 1.1 * GAMMA * 16 / 3, plane.Weight, 9);
            var cohesive = Result(engine, "cohesive");
            // The cohesion 5 acts over the base area 8 (checked on the next line), adding 40 to
            // the frictional resistance W·cos30·tan35.
            Assert.Equal((5 * 8 + cohesive.Weight * Math.Cos(30 * Rad) * Tan35) / (cohesive.Weight * Math.Sin(30 * Rad)), cohesive.FactorOfSafety, 9);
            Assert.Equal(8, cohesive.BlockJoints.Single().Area, 9);
            var wet = Result(engine, "wet");
            // The water force 10 · 8 = 80 is subtracted from the normal force before friction is
            // applied.
            Assert.Equal((wet.Weight * Math.Cos(30 * Rad) - 10 * 8) * Tan35 / (wet.Weight * Math.Sin(30 * Rad)), wet.FactorOfSafety, 9);
            Assert.Equal(10, wet.BlockJoints.Single().WaterPressure, 9);
            // Classical wedge: FS = sin β / sin(ξ/2) · tan φ / tan ψi, β = 90°, ξ = 90°.
            var wedgeResult = Result(engine, "wedge");
            // With β = ξ = 90°, the wedge factor is sin90 / sin45 = √2, so FS ≈ 1.414 · 1.213 ≈
            // 1.715.
            Assert.Equal(Math.Sqrt(2) * Tan35 / Tan30, wedgeResult.FactorOfSafety, 9);
            Assert.Equal(new[] { "W1", "W2" }, wedgeResult.SlidingJoints.OrderBy(j => j));
            // A symmetric wedge slides along the line where its two joints meet.
            Assert.True(Vector3D.AreCoincident(l, wedgeResult.SlidingDirection, 1e-9));
            var falling = Result(engine, "falling");
            // The apex lies below the joint, so the block hangs from it and falls free: FS is 0
            // and no joint slides.
            Assert.Equal(0, falling.FactorOfSafety);
            Assert.Empty(falling.SlidingJoints);
            Assert.True(falling.IsFailing);
            var keyedResult = Result(engine, "keyed");
            // The keyed block is wider at depth than at its free top face, so it cannot be
            // removed, and its FS is reported as 100.
            Assert.True(plane.IsRemovable && wedgeResult.IsRemovable && !keyedResult.IsRemovable);
            Assert.Equal(100, keyedResult.FactorOfSafety);

            // The results file gives back what was written.
            foreach (var r in engine.KinematicBlockResults)
            {
                // Null lists are replaced by empty ones before the round trip, and the record read
                // back must then equal the result by Equals.
                r.SlidingJoints ??= new string[0];
                r.MergedSmallBlockIDs ??= new string[0];
                Assert.True(RoundTrip(sho => BlockResultsIO.WriteBlockResults(r, sho), BlockResultsIO.ReadBlockResults).Equals(r));
            }
        }

        [Fact]
        public void SupportPressureAndBoltsRaiseTheFactorOfSafety()
        {
            var block = OnPlane("plane", "J1");
            var blocks = new List<BlockDefinition> { block };
            // Design FS 1.5 is above the plane block's 1.213, so the block fails and needs a
            // positive support pressure.
            var unsupported = Result(Run(blocks, j => MohrCoulomb(j, 0, 35), designFS: 1.5), "plane");
            Assert.True(unsupported.IsFailing);
            double p = unsupported.RequiredSupportPressure;
            Assert.True(p > 0);

            // The pressure found, put on the free faces, brings the block to the design factor.
            var pressures = block.FreeFaceID2Meshes[FREE].Select(m => new SupportPressure(m.Mesh, Enumerable.Repeat(p, m.Mesh.Vertices.Length).ToList(), eForceApplication.Passive));
            // The pressure is applied at every vertex of each free-face mesh, and the rerun must
            // reach the design factor to six places.
            var supported = Result(Run(blocks, j => MohrCoulomb(j, 0, 35), 1.5, pressures: pressures), "plane");
            Assert.Equal(1.5, supported.FactorOfSafety, 6);
            Assert.False(supported.IsFailing);

            // A 100 kN bolt from the apex, square to the joint and anchored beyond it, presses the block on the joint.
            var n = new Vector3D(Math.Sin(30 * Rad), 0, Math.Cos(30 * Rad));
            // The apex is the free-face vertex lying farthest along the joint normal.
            var apex = block.FreeFaceID2Meshes[FREE].SelectMany(m => m.Mesh.Vertices).OrderByDescending(v => Vector3D.Dot(v, n)).First();
            // The bolt runs 6 m against n from the apex, which is 2 m above the base, so it
            // crosses the joint and ends 4 m inside the rock below.
            var bolted = Result(Run(blocks, j => MohrCoulomb(j, 0, 35), 1.5, new[] { new IntersectableBolt("b", apex, apex - 6 * n) },
                new[] { new SimpleForceBoltProperty("b", eForceApplication.Passive, 100) }), "plane");
            // Because the bolt is square to the joint, its whole 100 kN adds to the normal force
            // and none of it to the down-dip force.
            Assert.Equal((bolted.Weight * Math.Cos(30 * Rad) + 100) * Tan35 / (bolted.Weight * Math.Sin(30 * Rad)), bolted.FactorOfSafety, 9);
        }

        [Fact]
        public void ProbabilisticRunSamplesTheFrictionAngle()
        {
            // Samples the friction angle from a normal distribution centred on 35 and checks the
            // per-sample factors of safety and their summary statistics.
            const int N = 40;
            var phi = new StatsDistribution();
            phi.set_all_values(35, StatsDistribution.StatsDistributionType.Normal, 5, 15, 15, true);
            var stats = new StatsMapHandler { ["Phi"] = phi };
            var blocks = new List<BlockDefinition> { OnPlane("plane", "J1") };
            // Called twice: the second call must reproduce the first run's samples exactly, so
            // Latin hypercube sampling with these inputs is repeatable.
            BlockTheoryEngine RunSamples() =>
                Run(blocks, j => MohrCoulomb("mc", 0, 35, stats), setup: e => e.SetProbabilisticInfo(KinematicEngine.Statistics.eSamplingMethod.LatinHyperCube, N));

            var engine = RunSamples();
            var results = engine.GetStatsResults();
            var fs = results.GetSamples("plane", nameof(BlockResults.FactorOfSafety)).all_data;
            var phis = results.GetSamples("mc", nameof(MohrCoulombStrength.Phi)).all_data;
            Assert.Equal(N, fs.Count);
            // Sample i of FS pairs with sample i of Phi: with no cohesion, FS_i = tan(φ_i) /
            // tan30.
            Assert.All(Enumerable.Range(0, N), i => Assert.Equal(Math.Tan(phis[i] * Rad) / Tan30, fs[i], 9));
            int failing = results.GetNumFailing("plane");
            // Samples with φ below 30° give FS below 1, and the failure count must equal the
            // number of such samples.
            Assert.Equal(fs.Count(f => f < 1), failing);
            // With 40 samples around 35°, both failing and stable samples are expected.
            Assert.InRange(failing, 1, N - 1);
            // Probability of failure is the failing count over N, for example 7 failures give 7 /
            // 40 = 0.175.
            Assert.Equal((double)failing / N, Result(engine, "plane").ProbabilityOfFailure);
            Assert.Equal(fs.Min(), results.GetExtremeVal("plane", nameof(BlockResults.FactorOfSafety)));
            Assert.Equal(fs, RunSamples().GetStatsResults().GetSamples("plane", nameof(BlockResults.FactorOfSafety)).all_data);

            var read = RoundTrip(sho => StatisticalResults.IO.Write(results, sho), StatisticalResults.IO.Read);
            Assert.True(read.AreResultsReadIn);
            Assert.Equal(fs, read.GetSamples("plane", nameof(BlockResults.FactorOfSafety)).all_data);
            Assert.Equal(phis, read.GetSamples("mc", nameof(MohrCoulombStrength.Phi)).all_data);
            Assert.Equal(failing, read.GetNumFailing("plane"));
            // The plane block can be removed in every sample, so the removable count equals N.
            Assert.Equal(N, read.GetNumRemovable("plane"));
            Assert.Equal(fs.Min(), read.GetExtremeVal("plane", nameof(BlockResults.FactorOfSafety)));
            // Null statistical results are written and read back as null.
            Assert.Null(RoundTrip(sho => StatisticalResults.IO.Write(null, sho), StatisticalResults.IO.Read));
        }

        /// <summary>A megablock glued again keeps all its members, and a joint's faces on failed blocks give it no shear strength.</summary>
        [Fact]
        public void GluingOntoAMegaBlockAndFreeJointFaces()
        {
            // The block generator's enclosed-cube run supplies the blocks; adjacency maps each
            // block ID to its neighbours across joints.
            var blocks = new BlockGenerator.Tests.EnclosedCubeRun().Results.GetAllValidBlocks().ToList();
            Assert.True(BlockEngine.GetAdjacentBlocks(blocks, out var adjacency));
            // The only block with six distinct neighbours is taken as the centre, and Single fails
            // if there is none or more than one.
            var c = blocks.Single(b => adjacency[b.BlockID].Select(a => a.BlockID).Distinct().Count() == 6).BlockID;
            var n = adjacency[c].Select(a => a.BlockID).Distinct().Take(3).ToArray();
            var collection = new BlockCollection(blocks, new List<BlockResults>());
            // Merging c with its first neighbour is stored under c, so the next merge starts from
            // that megablock rather than from c alone.
            collection.AddMergedBlock(collection.GetMergedBlock(c, n[0]), c);
            var m2 = collection.GetMergedBlock(c, n[1]);
            Assert.Equal(new[] { c, n[0], n[1] }.OrderBy(i => i), m2.BlockIDsMerged.OrderBy(i => i));
            // After the second merge is stored, merging in a third neighbour must give four IDs,
            // so no earlier member is lost.
            collection.AddMergedBlock(m2, c);
            Assert.Equal(4, collection.GetMergedBlock(c, n[2]).BlockIDsMerged.Count);

            // Face "a" is soft (phi 10), face "b" hard (c 100, phi 40) but on a failed block: only "a" resists.
            BlockFace Face(string id, string material, double x) => new BlockFace(id, material, new Mesh(new[] { new Point3D(x, 0, 0), new Point3D(x + 1, 0, 0),
                new Point3D(x + 1, 1, 0), new Point3D(x, 1, 0) }, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) }));
            // Face "a" is rock and takes the default strength (no cohesion, φ 10). Face "b" is
            // "hard" and takes the byMaterial override (c 100, φ 40).
            var joint = new KinematicsJoint<IJointShearStrength>("J", Vector3D.AxisZ, new List<BlockFace> { Face("a", ROCK, 0), Face("b", "hard", 1) },
                MohrCoulomb("J", 0, 10, byMaterial: new Dictionary<string, MohrCoulombStrength> { ["hard"] = new MohrCoulombStrength(100, 40, null) }));
            // Face "b" is attached to block "failed", which is listed as failed.
            joint.SetupAdjacencies(out _, out _, false, new[] { new AdjacentBlockJointID(new BlockJointID("failed", "J", "f"), "b") }, new List<string> { "failed" });
            // Under normal force 10 the strength is 10·tan10 ≈ 1.76, only face "a"'s friction;
            // face "b"'s cohesion of 100 would add far more.
            Assert.Equal(10 * Math.Tan(10 * Rad), joint.ComputeShearStrength(10, new KinematicEngine.DesignStandards(null)), 9);
        }

        [Fact]
        public void BlocksFromTheGeneratorFailInTurn()
        {
            // The 9 m rock cube in its cavity cut by a joint dipping 30° to +x, a vertical joint at x = 4.5 and a horizontal one at z = 1.
            new JointMesher(8, 0).GetMeasuredJointInfoCollection(new[] { (30, 90, 4.5), (90, 90, 4.5), (0, 0, 1) }
                .Select(j => new JointDefinition(j.Item1, j.Item2, 20, new Point3D(j.Item3, 4.5, j.Item1 == 0 ? 1 : 4.5))), out var joints);
            // Generates blocks from the cube in its cavity cut by three joints given as (dip, dip
            // direction, position); six valid blocks must come out.
            Assert.True(BlockEngine.RunOnce(BlockGenerator.Tests.BlockGeneratorTests.CubeInCavity(), null, joints, out var generated, null));
            var blocks = generated.GetAllValidBlocks().ToList();
            Assert.Equal(6, blocks.Count);
            Assert.True(BlockEngine.GetAdjacentBlocks(blocks, out var adjacency));
            foreach (var j in joints)
                _planes[j.JointID] = j.PlaneEq;

            // _planes was filled just above from the generated joints' planes, because these
            // blocks do not pass through Block. Successive failure works from the adjacency map
            // found above.
            var engine = Run(blocks, j => MohrCoulomb(j, 0, 35), 1.5, setup: e => e.SetSuccessiveFailureInfo(adjacency), underground: true);
            // The blocks together fill the 9 m cube: 9³ = 729 m³.
            Assert.Equal(729, engine.KinematicBlockResults.Sum(r => r.Volume), 6);
            // Above the dipping joint: the block downslope of the vertical joint slides at once, the one upslope once it has gone.
            var upper = blocks.Where(b => b.Subvolumes[0].Centroid.Z > 4.5 + (4.5 - b.Subvolumes[0].Centroid.X) * Tan30)
                .OrderByDescending(b => b.Subvolumes[0].Centroid.X).Select(b => Result(engine, b.BlockID)).ToList();
            // Blocks above the dipping joint are ordered by centroid x, largest first; since the
            // joint dips toward +x, that is downslope first. They fail in iterations 1 and 2.
            Assert.Equal(new[] { 1, 2 }, upper.Select(r => r.FailureIteration));
            // Each block slides only on the dipping joint, so each has the plane factor tan35 /
            // tan30.
            Assert.All(upper, r => Assert.Equal(Tan35 / Tan30, r.FactorOfSafety, 6));
            Assert.All(upper, r => Assert.Equal(new[] { joints[0].JointID }, r.SlidingJoints));
        }
    }
}
