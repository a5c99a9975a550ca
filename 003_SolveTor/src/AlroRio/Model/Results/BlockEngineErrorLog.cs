/*
 * Builds a block computation log as one growing string. One constructor wraps existing text; the
 * other writes a header and keeps a project and joint map. For each stage, the per-stage method
 * appends Success when no computed block has an error. Otherwise it maps joint IDs to graph
 * geometry nodes, lists each error block with the joints on its faces, and counts it in
 * NumErrorBlocks. The critical-error method appends an exception's message pair.
 */
using BlockGenerator;
using JointGenerator;
using SolveTor;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace AlroRio.Model.Results
{
    /// <summary>
    /// Helper class for building the block computation log text for a <see cref="SolveTorProject"/>.
    /// </summary>
    public class BlockEngineErrorLog
    {
        /// <summary>
        /// The <see cref="SolveTorProject"/>
        /// </summary>
        private readonly SolveTorProject _proj;
        private readonly JointInfoMap jointInfoMap;
        
        /// <summary>
        /// Leaves _proj and jointInfoMap unset, so logging through this instance needs stages with
        /// no error blocks.
        /// </summary>
        public BlockEngineErrorLog(string logText)
        {
            LogText = logText;
        }

        public BlockEngineErrorLog(SolveTorProject proj, JointInfoMap jointInfoMap)
        {
            this._proj = proj;
            this.jointInfoMap = jointInfoMap;
            LogText = "Block Computation Log:\n\n\n";
            NumErrorBlocks = 0;
        }

        public string LogText { get; private set; }

        public int NumErrorBlocks { get; private set; }

        public void GenerateLogTextCriticalError(BlockEngineException blockEngineException)
        {
            // Appends only when both the exception and its process exception exist, as "outer:
            // inner" followed by a newline.
            if (blockEngineException != null && blockEngineException.BlockEngineProcessException != null)
                LogText += String.Format("{0}: {1}\n", blockEngineException.Message, blockEngineException.BlockEngineProcessException.Message);
            return;
        }

        public void GenerateLogTextDeterministicBlockErrorsPerStage(IEnumerable<ComputedBlock> blockDefinitions, string stageName)
        {
            LogText += "Stage: " + stageName + "\n";
            // Null or error-free input logs Success and leaves NumErrorBlocks unchanged.
            if (blockDefinitions == null || !blockDefinitions.Where(b => b.BlockDef.Error != BlockDefinition.eError.ErrorBlockNone).Any())
            {
                LogText += "Success\n\n\n";
                return;
            }

            var jointSurfaceDict = new Dictionary<string, IGraphGeometryNode>();
            foreach(var kv in jointInfoMap.userJointDict)
            {
                foreach(var ji in kv.Value)
                {
                    // Dictionary.Add throws on a repeated key, so each joint ID must appear only
                    // once across the user joint map.
                    jointSurfaceDict.Add(ji.JointID, _proj.AlroRioGraph.getGraphGeometryNodeFromID(kv.Key));
                }
            }
            
            var syntheticJointDict = new Dictionary<string, ValueTuple<IGraphGeometryNode, int>>();
            foreach (var kv in jointInfoMap.syntheticJointDict)
            {
                // Index restarts at 1 for each node, so the second synthetic joint of node N is
                // logged as "N-2".
                int index = 1;
                foreach (var ji in kv.Value)
                {
                    syntheticJointDict.Add(ji.JointID, (_proj.AlroRioGraph.getGraphGeometryNodeFromID(kv.Key), index++));
                }
            }

            var measuredJointDict = new Dictionary<string, ValueTuple<IGraphGeometryNode, int>>();
            foreach (var kv in jointInfoMap.measuredJointDict)
            {
                int index = 1;
                foreach (var ji in kv.Value)
                {
                    measuredJointDict.Add(ji.JointID, (_proj.AlroRioGraph.getGraphGeometryNodeFromID(kv.Key), index++));
                }
            }

            foreach (var cb in blockDefinitions)
            {
                if (cb.BlockDef.Error != BlockDefinition.eError.ErrorBlockNone)
                {
                    // The error enum is written using its description text, not its raw name.
                    LogText += String.Format("Block {0}: {1}\n", cb.ModelerBlockID, RFC.EnumViewConverter.GetEnumDescription(cb.BlockDef.Error));
                    if (cb.BlockDef.JointFaceID2Meshes != null)
                    {
                        foreach (var key in cb.BlockDef.JointFaceID2Meshes.Keys)
                        {
                            // Lookup order is user surface, then synthetic, then measured; a face
                            // key found in none is skipped with no line.
                            if (jointSurfaceDict.TryGetValue(key, out IGraphGeometryNode outGraphGeometryNode))
                            {
                                LogText += String.Format("\tJoint Surface: {0}\n", outGraphGeometryNode.Name);
                                continue;
                            }
                            else if (syntheticJointDict.TryGetValue(key, out var outTuple))
                            {
                                LogText += String.Format("\tSynthetic Joint Set: {0}-{1}\n", outTuple.Item1.Name, outTuple.Item2);
                            }
                            else if (measuredJointDict.TryGetValue(key, out var outTuple2))
                            {
                                LogText += String.Format("\tMeasured Joint: {0}-{1}\n", outTuple2.Item1.Name, outTuple2.Item2);
                            }
                        }
                    }
                    LogText += "\n\n";
                    // Counted once per error block, however many joint faces it lists.
                    NumErrorBlocks++;
                }
            }
        }
    }
}
