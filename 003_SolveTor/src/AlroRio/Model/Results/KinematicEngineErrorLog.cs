/*
 * Builds a plain-text report of a kinematics computation by appending one section per stage to a
 * growing string, and keeps a running count of blocks that failed. The default constructor seeds a
 * header and a zero count; callers then call one of the three append methods once per stage, in
 * the order the stages should appear. Each call writes a "Stage:" heading followed either by
 * "Success" or by the collected error messages, with block IDs translated through a
 * caller-supplied delegate. The count grows by the number of distinct failing block IDs in each
 * call, so a block that fails in two stages is counted twice.
 */
using BlockKinematicEngine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AlroRio.Model.Results
{
    public class KinematicEngineErrorLog
    {
       
        /// <summary>
        /// Starts from caller-supplied text instead of the default header, and the error count
        /// keeps its default of zero.
        /// </summary>
        public KinematicEngineErrorLog (string logText)
        {
            LogText = logText;
        }

        public KinematicEngineErrorLog ()
        {
            LogText = "Kinematics Computation Log:\n\n\n";
            NumErrorBlocks = 0;
        }

        public string LogText { get; private set; }

        public int NumErrorBlocks { get; private set; }

        public void GenerateLogTextSuccess (string stageName)
        {
            LogText += "Stage: " + stageName + "\n";
            LogText += "Success\n\n\n";
        }

        public void GenerateLogTextDeterministicBlockErrorsPerStage (AggregateSuccessiveFailureBlockKinematicEngineException aggregateSuccessiveFailureException, bool isSuccessiveFailure, string stageName, ErrorLogHelpers.Get<string, int> blockID2ModelerBlockID)
        {
            LogText += "Stage: " + stageName + "\n";
            // A null aggregate, a null exception list and an empty list are all logged as success,
            // so every stage still gets an entry.
            if (aggregateSuccessiveFailureException == null || aggregateSuccessiveFailureException.BlockEngineExceptions == null || !aggregateSuccessiveFailureException.BlockEngineExceptions.Any())
            {
                LogText += "Success\n\n\n";
            }
            else
            {
                LogText += string.Format("{0}\n\n\n", aggregateSuccessiveFailureException.Message);
                // The failure iteration is written only for successive-failure runs.
                if (isSuccessiveFailure)
                {
                    LogText += string.Format("Errors encountered in Failure Iteration: {0}\n\n\n", aggregateSuccessiveFailureException.FailureIteration.ToString());
                }

                //Only want to have one entry per block
                var errorBlocks = new HashSet<string>(aggregateSuccessiveFailureException.BlockEngineExceptions.Count());

                // Each exception gets its own log entry, but the set counts each block once:
                // exceptions on blocks A, A and B give three entries and add 2 to the count.
                foreach (BlockKinematicEngineException e in aggregateSuccessiveFailureException.BlockEngineExceptions)
                {
                    // The delegate maps the engine's block ID to the ID shown in the text, while
                    // the set keeps the engine's ID.
                    LogText += string.Format("Block {0}: {1}\n", blockID2ModelerBlockID(e.BlockID), e.Message);
                    LogText += string.Format("\t{0}\n\n\n", e.InnerException.Message);
                    errorBlocks.Add(e.BlockID);
                }

                // No check is made against blocks counted in earlier calls.
                NumErrorBlocks += errorBlocks.Count;
            }
        }

        public void GenerateLogTextProbabilisticBlockErrorsPerStage (AggregateProbabilisticBlockKinematicEngineException aggregateProbabilisticException, bool isSuccessiveFailure, string stageName, ErrorLogHelpers.Get<string, int> blockID2ModelerBlockID)
        {
            LogText += "Stage: " + stageName + "\n";
            if (aggregateProbabilisticException == null || aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions == null || !aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions.Any())
            {
                LogText += "Success\n\n\n";
            }
            else
            {
                LogText += aggregateProbabilisticException.Message;

                //Only want to have one entry per block
                var errorBlocks = new HashSet<string>(aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions.Count());

                foreach (var e in aggregateProbabilisticException.ProbabilisticKinematicEngineExceptions)
                {
                    // Each sample gets its own heading, and its block errors come from that
                    // sample's own successive-failure aggregate.
                    LogText += string.Format("Sample {0} Run:\n\n\n", e.Sample);

                    if (isSuccessiveFailure)
                    {
                        LogText += string.Format("Errors encountered in Failure Iteration: {0}\n\n\n", e.AggregateSuccessiveFailureBlockKinematicEngineException.FailureIteration.ToString());
                    }

                    foreach (BlockKinematicEngineException block in e.AggregateSuccessiveFailureBlockKinematicEngineException.BlockEngineExceptions)
                    {
                        LogText += string.Format("{0}: {1}\n", blockID2ModelerBlockID(block.BlockID), block.Message);
                        LogText += string.Format("\t{0}\n\n\n", block.InnerException.Message);
                        errorBlocks.Add(block.BlockID);
                    }
                }

                // The set spans all samples in this stage, so a block failing in five samples adds
                // only 1.
                NumErrorBlocks += errorBlocks.Count;
            }
        }
    }
}
