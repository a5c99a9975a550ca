/*
 * Tests of SolveTor's result handling: a sample set's probability of failure and reliability
 * index, the error log text written for a failed probabilistic run, the factor-of-safety samples
 * charted across several blocks, and reading a new project's settings from the defaults file. Each
 * test builds its inputs by hand and checks the computed value or text.
 */
using System.Collections.Generic;
using AlroRio.Model.Results;
using BlockKinematicEngine;
using KinematicEngine;
using SolveTor;
using Xunit;

namespace Tests.SolveTor
{
    public class SolveTorResultsTests
    {
        /// <summary>
        /// Factors of safety 0.8, 1.2, 1.5, 2.0 and one empty surface (−1): PF = 1 of 4 valid = 25 %;
        /// mean 1.375, s = 0.5058: RI (normal) = 0.375 / s = 0.7414, RI (lognormal) = 0.7158.
        /// </summary>
        [Fact]
        public void ProbabilityOfFailureAndReliabilityIndexSkipEmptySurfaces()
        {
            var samples = new SolveTorStatsSamples(true, "FOS", "Factor of Safety");
            foreach (double fos in new[] { 0.8, 1.2, -1, 1.5, 2.0 })
                samples.all_data.Add(fos);

            // get_prob_failure fills these counters by reference, so they start at zero and are
            // checked after the call.
            long failed = 0, valid = 0, invalid = 0;
            // With threshold 1 only 0.8 fails; the −1 entry counts as invalid and is left out of
            // the denominator, giving 1 of 4.
            Assert.Equal(25.0, samples.get_prob_failure(1, ref failed, ref valid, ref invalid), 9);
            Assert.Equal((1L, 4L, 1L), (failed, valid, invalid));
            // Passing false gives the normal index and true the lognormal one, matching the values
            // in the summary.
            Assert.Equal(0.7414002, samples.get_reliability_index(false), 6);
            Assert.Equal(0.7157900, samples.get_reliability_index(true), 6);
        }

        /// <summary>A probabilistic run's log names each failed sample, its failure iteration and its blocks by modeler ID.</summary>
        [Fact]
        public void ProbabilisticErrorLogNamesTheSampleAndTheBlocks()
        {
            // The block error carries the id "b7" and wraps an inner engine error whose message
            // the log prints indented below it.
            var blockError = new BlockKinematicEngineException("No sliding direction", new KinematicEngineException("degenerate joint"), "b7");
            var iteration = new AggregateSuccessiveFailureBlockKinematicEngineException("Failed blocks", new[] { blockError }, 2);
            // Nesting is run, then sample 12, then failure iteration 2, then the block error; the
            // log text names each level.
            var run = new AggregateProbabilisticBlockKinematicEngineException("Probabilistic run failed",
                new[] { new ProbabilisticBlockKinematicEngineException("sample failed", iteration, 12) });
            var log = new KinematicEngineErrorLog();

            // The lambda maps "b7" to modeler ID 3 and any other id to −1, which is why the log
            // line starts with "3:".
            log.GenerateLogTextProbabilisticBlockErrorsPerStage(run, true, "Stage 1", id => id == "b7" ? 3 : -1);

            Assert.Contains("Stage: Stage 1\n", log.LogText);
            Assert.Contains("Sample 12 Run:", log.LogText);
            Assert.Contains("Errors encountered in Failure Iteration: 2", log.LogText);
            Assert.Contains("3: No sliding direction\n\tdegenerate joint", log.LogText);
            Assert.Equal(1, log.NumErrorBlocks);
        }
    }
}

namespace Tests.SolveTor
{
    using System.Linq;
    using BlockKinematicEngine.Statistics;
    using global::SolveTor;

    public class SolveTorChartDataTests
    {
        /// <summary>
        /// Stub supplier that hands the results dimension a fixed list of computed blocks.
        /// </summary>
        class Blocks : IBlockListSupplierExceptItActuallySuppliesBlocks
        {
            public List<ComputedBlock> List = new List<ComputedBlock>();
            public IEnumerable<ComputedBlock> GetBlocks() => List;
        }

        /// <summary>
        /// The factor-of-safety samples charted over two blocks are both blocks' samples one after the other
        /// (a small block is left out); PF is counted over all of them: 2 of 6 below 1.
        /// </summary>
        [Fact]
        public void FactorOfSafetySamplesOfSeveralBlocksAreChartedTogether()
        {
            var ids = new[] { "b1", "b2", "b3" };
            double[][] fos = { new[] { 0.9, 1.3, 1.6 }, new[] { 1.1, 0.7, 2.2 }, new[] { 0.1, 0.1, 0.1 } };
            var stats = new StatisticalResults(ids, Enumerable.Empty<BlockKinematicEngine.MaterialDependentJointProperty>(), Enumerable.Empty<BlockKinematicEngine.GroundwaterMaterialProperty>(), 3);
            // Run s gives block b the value fos[b][s], so b1's samples are 0.9, 1.3, 1.6 and b2's
            // are 1.1, 0.7, 2.2.
            for (int s = 0; s < 3; s++)
                stats.AddRun(ids.Select((id, b) => new BlockResults(id) { FactorOfSafety = fos[b][s] }).ToList(),
                    Enumerable.Empty<BlockKinematicEngine.MaterialDependentJointProperty>(), Enumerable.Empty<KinematicEngine.IMaterialProperty>(), s);

            var supplier = new Blocks();
            var factory = new ComputedBlock.ComputedBlockFactory();
            foreach (string id in ids)
            {
                var block = factory.BuildNextBlock(id);
                // Only b3 is marked small; if it were charted, its three 0.1 samples would add
                // three more failures.
                block.UpdateKinematicBlockResults(new BlockResults(id) { IsSmall = id == "b3" });
                block.UpdateStats(stats);
                supplier.List.Add(block);
            }

            var samples = (SolveTorStatsSamples)new DataTypeSolveTorStatsResultsDimension(null, supplier, Results.ResultType.BlockFactorOfSafety).get_samples();

            Assert.Equal(new[] { 0.9, 1.3, 1.6, 1.1, 0.7, 2.2 }, samples.all_data);
            // 0.9 and 0.7 are the only values below 1, so the result is 100 · 2 / 6 ≈ 33.33 %.
            Assert.Equal(100.0 * 2 / 6, samples.get_prob_failure(1), 9);
        }
    }
}

namespace Tests.SolveTor
{
    using JointBlock_Model;
    using RFC;

    public class SolveTorDefaultsTests
    {
        /// <summary>A new project's analysis settings read the shipped defaults file: its unit system replaces the one given.</summary>
        [Fact]
        public void NewProjectSettingsTakeTheShippedDefaults()
        {
            // The settings start in Kips, so reading MN afterwards shows that the file's unit
            // system replaced the given one.
            var settings = new AnalysisSettings(new Units { Unit_System = Units.UnitSystem.Kips }, "SolveTorProjectSettingsDefaults.txt", true);

            new DefaultsIO().ReadDefaults(null, settings);

            Assert.Equal(Units.UnitSystem.MN, settings.Units.Unit_System);
        }
    }
}
