using System;
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using BlockGenerator;
using BlockKinematicEngine;
using devDept.Geometry;
using JointGenerator;
using KinematicEngine.Data;
using AlroRio.Model.Results;
using RFC.Bolts;
using RFC.UserDefSupport;
using Xunit;
using eRole = BlockEngineGeometry.GeometryObject.eRole;

namespace SolveTor.Tests
{
    public class StagedBlockAnalysisTests
    {
        const double GAMMA = 26;
        static readonly double Rad = Math.PI / 180, Tan30 = Math.Tan(30 * Rad), Tan35 = Math.Tan(35 * Rad);

        /// <summary>A stage of the 9 m rock cube "rock" in the box excavation "pit", friction 35° on every joint.</summary>
        internal static StagedBlockAnalysis.StageInput Stage(string id, IEnumerable<JointInfo> joints) => new StagedBlockAnalysis.StageInput
        {
            StageID = id,
            UID2MaterialInfos = { ["rock"] = new MaterialInfo("granite", eRole.ROLE_GEOLOGY), ["pit"] = new MaterialInfo("air", eRole.ROLE_EXCAVATION) },
            JointProperties = joints.ToDictionary(j => j.JointID, j => (MaterialDependentJointProperty)new MohrCoulombMaterialDependentJointStrength(j.JointID,
                new MohrCoulombStrength(0, 35, null), 0, new JointWaterPressure(KinematicEngine.eWaterPressureMethod.UserProvidedNormalForce, 0, null, null, 1), null, null)),
            Materials = { new GroundwaterMaterialProperty("granite", GAMMA, eGroundwaterMethod.Dry, 0, null, null, 1) },
        };

        static readonly JointMap NoJointMap = new JointMap(new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<string, (string, int)>());

        [Fact]
        public void StagesGiveTheBlocksAndABoltRaisesTheFactorOfSafety()
        {
            // A joint dipping 30° to +x through the cube's centre, a vertical one at x = 4.5 and a horizontal one at z = 1.
            new JointMesher(8, 0).GetMeasuredJointInfoCollection(new[] { (30, 90, 4.5), (90, 90, 4.5), (0, 0, 1) }
                .Select(j => new JointDefinition(j.Item1, j.Item2, 20, new Point3D(j.Item3, 4.5, j.Item1 == 0 ? 1 : 4.5))), out var joints);
            // Stage 2: a bolt imported from a table, from the top of the block above the dipping joint downslope of the vertical
            // one, square to the dipping joint, crossing it 5.65 m down and ending 0.85 m beyond, with a user-defined bolt property
            // whose support function holds 100 kN at any distance from the collar. A bolt whose property the stage lacks is not passed.
            Point3D head = new Point3D(8, 4.5, 9), end = head - 6.5 * new Vector3D(Math.Sin(30 * Rad), 0, Math.Cos(30 * Rad));
            var imported = new ImportedBoltGeometryNode("csv", "Imported", null, new[] { new ImportedBoltGeometryData(head.X, head.Y, head.Z, end.X, end.Y, end.Z) }, null);
            var function = new UserDefinedSupport { Points = { new UserDefSupportPoints { Displacement = 0, Force = 100 }, new UserDefSupportPoints { Displacement = 10, Force = 100 } } };
            var bolted = Stage("2", joints);
            bolted.BoltProperties.Add(StagedBlockAnalysis.GetBoltProperty("bolt", false, new JointBlock_Model.BlockJointUserDefinedBolt { UserDefSupportID = function.UUID }, new[] { function }));
            bolted.AddBolts("other", imported);
            bolted.AddBolts("bolt", imported);
            Assert.Single(bolted.Bolts);
            var analysis = new StagedBlockAnalysis { DesignFS = 1.5, SuccessiveFailure = true };

            var results = analysis.Run(BlockGenerator.Tests.BlockGeneratorTests.CubeInCavity(), joints, new[] { Stage("1", joints), bolted });
            var unit = new UnitBlocksComputedResults();
            var log = new KinematicEngineErrorLog();
            StagedBlockAnalysis.Store(results, new[] { ("1", "Stage 1"), ("2", "Stage 2") }, NoJointMap, true, unit, new CombinedBlocksComputedResults(unit), log, null);
            Assert.Equal("Kinematics Computation Log:\n\n\nStage: Stage 1\nSuccess\n\n\nStage: Stage 2\nSuccess\n\n\n", log.LogText);

            // Weight of the block: 9 m wide, 4.5 m long, 4.5 m high at the vertical joint and 4.5·tan 30° more at the wall.
            double weight = GAMMA * 9 * (4.5 * 4.5 + Tan30 * 4.5 * 4.5 / 2);
            BlockResults Block(string stage)
            {
                var r = unit.stagedResults[stage];
                Assert.True(r.BlockEngineResultsAvailable && r.KinematicEngineResultsAvailable);
                Assert.Equal(6, r.BlockDefs.Count);
                Assert.Equal(729, r.BlockDefs.Sum(b => r.ComputedBlocks[b.BlockID].KinematicBlockResults.Volume), 6);
                var id = r.BlockDefs.Single(b => b.Subvolumes[0].Centroid.X > 4.5 && b.Subvolumes[0].Centroid.Z > 4.5).BlockID;
                return r.ComputedBlocks[id].KinematicBlockResults;
            }
            var unbolted = Block("1");
            Assert.Equal(weight, unbolted.Weight, 6);
            Assert.Equal(Tan35 / Tan30, unbolted.FactorOfSafety, 6);
            var held = Block("2");
            Assert.Equal((weight * Math.Cos(30 * Rad) + 100) * Tan35 / (weight * Math.Sin(30 * Rad)), held.FactorOfSafety, 6);
            Assert.True(held.FactorOfSafety > unbolted.FactorOfSafety);
        }

        /// <summary>With stage factors, a stage between two factor rows takes the earlier row's coefficient, the one in force there.</summary>
        [Fact]
        public void ASeismicStageFactorHoldsUntilTheNextOne()
        {
            var project = new global::Tests.Framework.GraphProject("1", "2", "3");
            var stages = project.Stages.ToList();
            var factors = new RFC.StageFactors.StageDictionary<RFC.SeismicLoadingStageFactors>(project, new RFC.SeismicLoadingStageFactors())
            {
                [stages[0]] = new RFC.SeismicLoadingStageFactors { SeismicCoefficient = 0.1 },
                [stages[2]] = new RFC.SeismicLoadingStageFactors { SeismicCoefficient = 0.3 },
            };
            Assert.Equal(0.1, ((SeismicLoadDirectionUnknown)StagedBlockAnalysis.GetSeismicLoad(0.5, factors, stages[1], null)).Coefficient);
        }

        [Fact]
        public void HeldBlocksAreGluedIntoCombinedBlocks()
        {
            // Joints 2.25 m apart in three directions cut the cube into 4 × 4 × 4 blocks; the 8 inner ones are held by the outer ones.
            var joints = new List<JointInfo>();
            foreach (var s in new[] { 2.25, 4.5, 6.75 })
            {
                new JointMesher(8, 0).GetMeasuredJointInfoCollection(new[] { new JointDefinition(90, 90, 20, new Point3D(s, 4.5, 4.5)),
                    new JointDefinition(90, 0, 20, new Point3D(4.5, s, 4.5)), new JointDefinition(0, 0, 20, new Point3D(4.5, 4.5, s)) }, out var set);
                joints.AddRange(set);
            }
            var results = new StagedBlockAnalysis { CombinedBlocks = true }
                .Run(BlockGenerator.Tests.BlockGeneratorTests.CubeInCavity(), joints, new[] { Stage("1", joints) });
            var stage = results["1"];
            var inner = stage.Blocks.BlockDefs.Where(b => b.FreeFaceID2Meshes.Count == 0).Select(b => b.BlockID).OrderBy(id => id).ToList();
            Assert.Equal(8, inner.Count);
            var mega = Assert.Single(stage.Blocks.MegablockDefs);
            Assert.True(stage.Blocks.MegablocksComputed);
            Assert.Equal(inner, mega.BlockIDsMerged.OrderBy(id => id));
            Assert.Equal(8 * Math.Pow(2.25, 3), mega.Subvolumes.Sum(v => v.Volume), 6);

            // Stored, the combined block is numbered after the 64 unit blocks.
            var unit = new UnitBlocksComputedResults();
            var combined = new CombinedBlocksComputedResults(unit);
            StagedBlockAnalysis.Store(results, new[] { ("1", "Stage 1") }, NoJointMap, false, unit, combined, new KinematicEngineErrorLog(), new KinematicEngineErrorLog());
            Assert.Same(mega, Assert.Single(combined.stagedResults["1"].BlockDefs));
            Assert.Equal(65, combined.stagedResults["1"].ComputedBlocks[mega.BlockID].ModelerBlockID);
        }

        [Fact]
        public void NoJointsGiveNoBlockAndNoError()
        {
            // The cube stands whole, but the generator keeps only blocks with a joint face (ProcessBlocks).
            var results = new StagedBlockAnalysis { SuccessiveFailure = true, CombinedBlocks = true }
                .Run(BlockGenerator.Tests.BlockGeneratorTests.CubeInCavity(), new JointInfo[0], new[] { Stage("1", new JointInfo[0]) });
            Assert.True(results["1"].Blocks.BlocksComputed);
            var unit = new UnitBlocksComputedResults();
            var log = new KinematicEngineErrorLog();
            StagedBlockAnalysis.Store(results, new[] { ("1", "Stage 1") }, NoJointMap, true, unit, new CombinedBlocksComputedResults(unit), log, new KinematicEngineErrorLog());
            Assert.Empty(unit.stagedResults["1"].BlockDefs);
            Assert.Equal("Kinematics Computation Log:\n\n\nStage: Stage 1\nSuccess\n\n\n", log.LogText);
        }
    }
}
