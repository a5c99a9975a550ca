/*
 * Gathers sampled results across probabilistic runs, and saves or restores them. One dictionary
 * maps block IDs, joint property IDs and material property IDs to sample collectors. A second maps
 * block IDs to extremes plus removable and failing counts. The constructor must register every ID
 * before AddRun is called for each sample, because AddRun indexes both dictionaries directly and
 * an unknown ID throws. After the runs, RecordProbabilitiesOfFailure writes failing fractions back
 * into the block results, and the nested IO class writes both dictionaries so Read can rebuild
 * them.
 */
using BlockKinematicEngine.FileIO;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.Statistics;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BlockKinematicEngine.Statistics
{
    public class StatisticalResults
    {
        #region Block Extremes
        /// <summary>
        /// Blocks, joint properties and material properties share this key space. If an ID occurs
        /// in two categories, the later assignment in the constructor replaces the earlier
        /// collector.
        /// </summary>
        protected Dictionary<string, SingleObjectStatsSamples> idToSamples = new Dictionary<string, SingleObjectStatsSamples>();
        protected Dictionary<string, BlockStatsExtremes> blockIdToExtremes = new Dictionary<string, BlockStatsExtremes>();

        /// <summary>
        /// Collectors are created in a fixed order: blocks first, then one per distinct joint
        /// property ID, then one per material property. Indexer assignment means a duplicate ID
        /// overwrites rather than throws.
        /// </summary>
        public StatisticalResults(IEnumerable<string> blockIds, IEnumerable<MaterialDependentJointProperty> jointProperties, IEnumerable<GroundwaterMaterialProperty> materialProperties, int numSamples)
        {
            foreach (var blockId in blockIds)
            {
                this.idToSamples[blockId] = new BlockStatsSamples(numSamples);
                this.blockIdToExtremes[blockId] = new BlockStatsExtremes();
            }

            foreach (var jointProp in ProbPropertyHelper.GetDistinctJointPropIDs<MaterialDependentJointProperty, IJointShearStrength, JointWaterPressure>(jointProperties))
            {
                this.idToSamples[jointProp.PropertyID] = new JointStatsSamples(jointProp, numSamples);
            }

            foreach (var matProp in materialProperties)
            {
                this.idToSamples[matProp.PropertyID] = new PropertyDataStatsSamples(matProp, numSamples);
            }
        }

        /// <summary>
        /// Records one sample. Every block ID must have been passed to the constructor, and every
        /// material property must be a GroundwaterMaterialProperty, or the dictionary indexer or
        /// the cast throws.
        /// </summary>
        public void AddRun(IEnumerable<BlockResults> blocks, IEnumerable<MaterialDependentJointProperty> jointProperties, IEnumerable<IMaterialProperty> materialProperties, int sampleNum)
        {
            foreach (BlockResults block in blocks)
            {
                this.idToSamples[block.BlockID].AddRun(block, sampleNum);
                // This must follow the AddRun above, because the extremes receive the block's
                // collector after it already holds this run.
                this.blockIdToExtremes[block.BlockID].AddRun(this.idToSamples[block.BlockID], block, sampleNum);
            }

            foreach (var jointProp in ProbPropertyHelper.GetDistinctJointPropIDs<MaterialDependentJointProperty, IJointShearStrength, JointWaterPressure>(jointProperties))
            {
                this.idToSamples[jointProp.PropertyID].AddRun(jointProp, sampleNum);
            }

            foreach (var matProp in materialProperties)
            {
                var gwMatProp = (GroundwaterMaterialProperty)matProp;
                this.idToSamples[gwMatProp.PropertyID].AddRun(gwMatProp, sampleNum);
            }
        }

        /// <summary>
        /// Returns -1 when the block ID was not registered.
        /// </summary>
        public double GetExtremeVal(string blockId, string propName)
        {
            if(this.blockIdToExtremes.TryGetValue(blockId, out var extremes))
            {
                return extremes.Get(propName);
            }
            return -1;
        }

        /// <summary>
        /// Uses the same -1 convention for an unregistered block.
        /// </summary>
        public int GetNumRemovable(string blockId)
        {
            if (this.blockIdToExtremes.TryGetValue(blockId, out var extremes))
            {
                return extremes.numRemovable;
            }
            return -1;
        }

        public int GetNumFailing(string blockId)
        {
            if (this.blockIdToExtremes.TryGetValue(blockId, out var extremes))
            {
                return extremes.numFailing;
            }
            return -1;
        }

        /// <summary>
        /// Reflects over the public properties of BlockResults and returns the names of those the
        /// predicate accepts.
        /// </summary>
        protected static IEnumerable<string> GetComputedBlockFieldNamesWithAttribute(Func<PropertyInfo, bool> hasAttribute)
        {
            return typeof(BlockResults).GetProperties().Where((prop) => hasAttribute(prop)).Select((prop)=>prop.Name);
        }

        /// <summary>
        /// Each block's probability is its failing count divided by numSamples, so 37 failing runs
        /// out of 200 gives 0.185. Every block ID must be registered. With numSamples of zero the
        /// double division gives NaN or infinity rather than throwing.
        /// </summary>
        public void RecordProbabilitiesOfFailure(IList<BlockResults> blockResults, int numSamples)
        {
            foreach (var br in blockResults)
            {
                br.ProbabilityOfFailure = ((double)this.blockIdToExtremes[br.BlockID].numFailing) / numSamples;
            }
        }
        #endregion

        /// <summary>
        /// Returns null when the ID has no collector; otherwise it returns that collector's samples
        /// for propName.
        /// </summary>
        public RFC.StatsSamples GetSamples(string id, string propName)
        {
            if(this.idToSamples.TryGetValue(id, out SingleObjectStatsSamples samples))
            {
                return samples.Get(propName);
            }
            return null;
        }

        /// <summary>
        /// Set to true only on instances built by IO.Read.
        /// </summary>
        public bool AreResultsReadIn { get; protected set; }
        
        /// <summary>
        /// Joint collector that records the joint property's own fields and also its shear
        /// strength's fields, both at construction and on every run.
        /// </summary>
        private class JointStatsSamples : PropertyDataStatsSamples
        {
            public JointStatsSamples(MaterialDependentJointProperty jointProps, int numSamples) : base(jointProps, numSamples)
            {
                this.AddToSamplesList(jointProps.ShearStrength, numSamples);
            }

            public override void AddRun(object obj, int sampleNum)
            {
                base.AddRun(obj, sampleNum);
                // Only a MaterialDependentJointProperty has a shear strength to record. Any other
                // object gets only the base fields.
                if (obj is MaterialDependentJointProperty jointProps)
                {
                    base.AddRun(jointProps.ShearStrength, sampleNum);
                }
            }
        }

        private class BlockStatsSamples : SingleObjectStatsSamples
        {
            /// <summary>
            /// Passes null because block property names come from reflection on the BlockResults
            /// type, not from an instance.
            /// </summary>
            public BlockStatsSamples(int numSamples) : base(null, numSamples)
            {
                
            }

            protected override IEnumerable<string> GetPropertyNames(object obj)
            {
                // A property is sampled only if it carries StatisticalResultAttribute.
                bool HasAttribute(PropertyInfo prop) => ((StatisticalResultAttribute)prop.GetCustomAttribute(typeof(StatisticalResultAttribute)) != null);
                return StatisticalResults.GetComputedBlockFieldNamesWithAttribute(HasAttribute);
            }
        }

        /// <summary>
        /// Called only by IO.Read, which fills both dictionaries itself.
        /// </summary>
        private StatisticalResults() { }

        /// <summary>
        /// Collector rebuilt from a stream. It reports no property names of its own and is filled
        /// directly through AddSamples.
        /// </summary>
        private class ReadSingleObjectStatsSamples : SingleObjectStatsSamples
        {
            public ReadSingleObjectStatsSamples() : base(null, 0)
            {

            }

            public void AddSamples(RFC.StatsSamples statsSamples) =>this.samplesList.Add(statsSamples);

            protected override IEnumerable<string> GetPropertyNames(object obj)
            {
                return new string[0];
            }
        }

        #region Static Result File I/O Methods

        public static class IO
        {
            #region Static write methods

            /// <summary>
            /// Layout starts with a presence flag. Then, for each collector: its ID and property
            /// count, and for each property its raw name, sample count and values. Then, for each
            /// block: its ID, extreme count, name-value pairs, and the removable and failing
            /// counts. Read follows exactly this order.
            /// </summary>
            public static void Write(StatisticalResults statsResults, SerialHierarchicalObjectElement sho)
            {
                bool readIn = (statsResults != null);
                sho.Write(readIn);
                if(readIn)
                {
                    sho.Write(statsResults.idToSamples.Count);
                    foreach(var kvp in statsResults.idToSamples)
                    {
                        sho.Write(kvp.Key);

                        sho.Write(kvp.Value.PropNames.Count());
                        foreach (var propName in kvp.Value.PropNames)
                        {
                            var statsSamples = kvp.Value.Get(propName);

                            sho.Write(statsSamples.name_raw);
                            var num_samples = statsSamples.num_samples;
                            sho.Write(num_samples);
                            for (int sampleNum = 0; sampleNum < num_samples; sampleNum++)
                            {
                                // Writes every index from 0 to num_samples - 1, so Read can
                                // restore each value with set_data at the same index.
                                sho.Write(statsSamples.get_data(sampleNum));
                            }
                        }
                    }

                    sho.Write(statsResults.blockIdToExtremes.Count);
                    foreach (var kvp in statsResults.blockIdToExtremes)
                    {
                        sho.Write(kvp.Key);

                        var extremes = kvp.Value;
                        sho.Write(extremes.PropNames.Count());
                        foreach(var propName in extremes.PropNames)
                        {
                            sho.Write(propName);
                            sho.Write(extremes.Get(propName));
                        }
                        sho.Write(extremes.numRemovable);
                        sho.Write(extremes.numFailing);
                    }
                }
            }
            #endregion

            /// <summary>Reads what Write wrote; null when no statistics were written.</summary>
            public static StatisticalResults Read(SerialHierarchicalObjectElement sho)
            {
                // A false flag means Write was given null.
                if (!sho.ReadBoolean())
                    return null;
                var statsResults = new StatisticalResults { AreResultsReadIn = true };
                int numIds = sho.ReadInt32();
                for (int i = 0; i < numIds; i++)
                {
                    string id = sho.ReadString();
                    var samples = new ReadSingleObjectStatsSamples();
                    int numProps = sho.ReadInt32();
                    for (int p = 0; p < numProps; p++)
                    {
                        var statsSamples = new RFC.StatsSamples(sho.ReadString());
                        int numSamples = sho.ReadInt32();
                        for (int sampleNum = 0; sampleNum < numSamples; sampleNum++)
                            statsSamples.set_data(sampleNum, sho.ReadDouble());
                        samples.AddSamples(statsSamples);
                    }
                    // Each ID maps to a collector that holds exactly the properties read for it.
                    statsResults.idToSamples[id] = samples;
                }

                int numBlocks = sho.ReadInt32();
                for (int i = 0; i < numBlocks; i++)
                {
                    string blockId = sho.ReadString();
                    // Extremes and counts are restored as stored, not recomputed from the samples.
                    var extremes = new ReadBlockStatsExtremes();
                    int numProps = sho.ReadInt32();
                    for (int p = 0; p < numProps; p++)
                        extremes.Add(sho.ReadString(), sho.ReadDouble());
                    extremes.SetNumRemovable(sho.ReadInt32());
                    extremes.SetNumFailing(sho.ReadInt32());
                    statsResults.blockIdToExtremes[blockId] = extremes;
                }
                return statsResults;
            }
        }
        #endregion
    }
}
