using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using BlockGenerator;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using KinematicEngine;
using KinematicEngine.Data;
using Rocscience.RTree;
using KinematicEngine.Statistics;
using RFC;
using System.Threading.Tasks;

namespace BlockKinematicEngine
{
    public partial class BlockTheoryEngine
    {
        // Compute the failed depth of the failed blocks, per cluster of adjacent failed blocks
        private void Postcompute(BlockCollection blocks)
        {
            IEnumerable<BlockDefinition> failedBlockDefinitions = blocks.GetFailedBlockDefinitionsWithoutMegaBlocks();
            HashSet<string> failedBlockIDs = blocks.GetFailedBlockIDs().ToHashSet();
            if (failedBlockIDs.Count > 0)
            {
                List<List<string>> clusters = FindAdjacentBlocksClusters(failedBlockDefinitions, _adjacentBlocks, failedBlockIDs);
                HashSet<string> processedBlockIDs = new HashSet<string>();
                foreach (List<string> cluster in clusters)
                {
                    FailedSocket failedSocket = new FailedSocket(cluster.ToHashSet(), failedBlockDefinitions);
                    foreach (string blockID in cluster)
                    {
                        BlockResults blockResult = blocks.GetComputedBlock(blockID);
                        BlockDefinition blockDefinition = blocks.GetBlockDefinition(blockID, ignoreMergedBlocks: false);
                        // Each block is only processed once, even if it shows up in more than one
                        // cluster.
                        if (!processedBlockIDs.Contains(blockDefinition.BlockID))
                        {
                            if (_isUnderground && blockDefinition.FreeFaceID2Meshes.TryGetValue("EXCAVATION_UNDERGROUND_FACE", out var undergroundMeshes))
                            {
                                blockResult.FailedDepth = failedSocket.ComputeFailedDepth(undergroundMeshes.Select(m => m.Mesh), _isMetric);
                            }
                            else if (blockDefinition.FreeFaceID2Meshes.TryGetValue("EXCAVATION_FACE", out var excavationMeshes))
                            {
                                blockResult.FailedDepth = failedSocket.ComputeFailedDepth(excavationMeshes.Select(m => m.Mesh), _isMetric);
                            }
                            else
                            {
                                blockResult.FailedDepth = 0.0;
                            }
                            processedBlockIDs.Add(blockDefinition.BlockID);
                        }
                    }
                }
            }
        }

        //Identifies all of the clusters of failed block - static function 
        public static List<List<string>> FindAdjacentBlocksClusters(
                IEnumerable<BlockDefinition> blockDefinitions, 
                KeyedHashset<string, AdjacentBlockJointID> blockAdjacencies, 
                HashSet<string> failedBlockIDs)
        {
            // Null adjacencies are allowed; every failed block then becomes its own cluster.
            if (blockDefinitions == null || failedBlockIDs == null)
            {
                throw new ArgumentNullException("Inputs cannot be null.");
            }

            ConcurrentBag<string> nodes = new ConcurrentBag<string>();
            ConcurrentBag<(string, string)> edges = new ConcurrentBag<(string, string)>();

            //Initialize the nodes (i.e., failed blocks) and edges (i.e., adjacent blocks)
            Parallel.ForEach(blockDefinitions, block =>
            {
                if (failedBlockIDs.Contains(block.BlockID))
                {
                    nodes.Add(block.BlockID);
                    if (blockAdjacencies != null && blockAdjacencies.TryGetValue(block.BlockID, out var adjBlocks))
                    {
                        foreach (var adjBlock in adjBlocks)
                        {
                            if (failedBlockIDs.Contains(adjBlock.BlockID))
                            {
                                edges.Add((block.BlockID, adjBlock.BlockID));
                                nodes.Add(adjBlock.BlockID);
                            }
                        }
                    }
                }
            });
            
            //Find the clusters 
            GraphAlgo.FindDisjoint(nodes.ToHashSet(), edges.ToList(), out var clusters);
            return clusters;
        }

        //Helper function to get the mesh of the sockets
        public static HashSet<(Mesh mesh, string blockID, string jointID)> FindSocketJoints(
            Dictionary<string, BlockDefinition> blockDefinitions, 
            KeyedHashset<string, AdjacentBlockJointID> blockAdjacencies, 
            HashSet<string> validBlocks,
            HashSet<string> invalidBlocks)
        {
            if (blockDefinitions == null || validBlocks == null || invalidBlocks == null)
            {
                throw new ArgumentNullException("Inputs cannot be null.");
            }

            var concurrentSocketMeshes = new ConcurrentBag<(Mesh mesh, string blockID, string jointID)>();
            Parallel.ForEach(validBlocks, blockID =>
            {
                if (!blockDefinitions.TryGetValue(blockID, out var blockDefinition) || blockDefinition == null) return;

                //Get boundary mesh IDs of the block 
                var jointBoundaryMeshSets = blockDefinition.JointFaceID2Meshes.ToDictionary(
                    pair => pair.Key, // jointFaceID
                    pair => pair.Value); // material meshes on the joint face


                //Get the mesh IDs that are adjacent to a block that is not invalid
                var adjToNotInvalidBlock = new HashSet<string>();
                if (blockAdjacencies is not null && blockAdjacencies.TryGetValue(blockID, out var adjJointAndMeshIds))
                {
                    foreach (var adjJointAndMeshId in adjJointAndMeshIds ) 
                    {
                        if(!invalidBlocks.Contains(adjJointAndMeshId.BlockID))
                        {
                            adjToNotInvalidBlock.Add(adjJointAndMeshId.AdjacentMaterialMeshID);
                        }
                    }
                }

                //If current block boundary mesh is not among those meshes, store as feasible socket mesh for possible combined blocks
                foreach(var jointMaterialMeshesPair in jointBoundaryMeshSets) 
                {
                    foreach (var mesh in jointMaterialMeshesPair.Value)
                    {
                        if (!adjToNotInvalidBlock.Contains(mesh.MeshID) && mesh.Mesh is not null)
                        {
                            concurrentSocketMeshes.Add((mesh.Mesh, blockID, jointMaterialMeshesPair.Key));
                        }
                    }
                }
            });

            return concurrentSocketMeshes.ToHashSet();
        }

        /// <summary>
        ///  Given trend (azimuth) and plunge angles in degrees, returns the normalized 3D vector
        ///  Trend: The azimuth of the vector, measured clockwise from North (0 degrees).
        ///  Plunge: The vertical angle of the vector, measured downwards from the horizontal plane (0 degrees).
        /// </summary>
        public static Vector3D TrendPlungeToVector3D(double trendDeg, double plungeDeg)
        {
            double trendRad = trendDeg * Math.PI / 180.0;
            double plungeRad = plungeDeg * Math.PI / 180.0;

            double cosPlunge = Math.Cos(plungeRad);
            double sinPlunge = Math.Sin(plungeRad);

            // X-component, +X = E direction
            double x = cosPlunge * Math.Sin(trendRad);
                                                       // Y-component, +Y = N direction
            double y = cosPlunge * Math.Cos(trendRad);
            // Z-component
            double z = -sinPlunge;

            // Normalize the vector
            double len = Math.Sqrt(x * x + y * y + z * z);

            return new Vector3D(x / len, y / len, z / len);
        }

        /// <summary>
        /// Accepts 0 to 10 degrees and returns cos(90+ε), a small negative value; for example ε = 1
        /// gives about -0.01745, which is used as a dot-product threshold.
        /// </summary>
        public static double CalculateToleranceFromEpsilon(double degreeEpsilonMegaBlocks)
        {
            if (degreeEpsilonMegaBlocks < 0 || degreeEpsilonMegaBlocks > 10)
            {
                throw new ArgumentException("The argument is invalid.");
            }

            double toleranceMegaBlocks = Math.Cos((90 + degreeEpsilonMegaBlocks) * Math.PI / 180.0);
            return toleranceMegaBlocks;
        }

        //Given the sliding directions we want to check, return all the possible clusters
        public static HashSet<Vector3D> GenerateSlidingDirectionsForCombinedBlocks(
            List<BlockDefinition> blockDefinitions, KeyedHashset<string,
            AdjacentBlockJointID> blockAdjacencies, 
            Dictionary<string, PlaneEquation> jointID2PlaneEquations,
            bool addJointDipAndDipDirections = false)
        {
            HashSet<Vector3D> allSlidingDirections = new HashSet<Vector3D>();
            HashSet<Vector3D> jointDipAndDipDirections = new HashSet<Vector3D>();

            //We prepare the sliding directions for all blocks (no distance threhold here)
            var allClusters = FindAdjacentBlocksClusters(blockDefinitions, blockAdjacencies, blockDefinitions.Select(b => b.BlockID).ToHashSet());
            if (allClusters == null || !allClusters.Any())
            {
                allClusters = new List<List<string>> { blockDefinitions.Select(b => b.BlockID).ToList() }; //every block is a cluster
            }

            // Only the cross products of each cluster's normals go into the result, not the
            // normals themselves; joint dip directions are added in both senses.
            foreach (var blockIDs in allClusters)
            {
                HashSet<Vector3D> allSlidingDirectionsForCombinedBlocks = new  HashSet<Vector3D>();

                //We gather all the joints of the particular combined block 
                foreach (var blockID in blockIDs)
                {
                    var blockDefinition = blockDefinitions.FirstOrDefault(b => b.BlockID == blockID);
                    if (blockDefinition is not null)
                    {
                        foreach (var jointIDAndMaterialMeshesPair in blockDefinition.JointFaceID2Meshes)
                        {
                            var jointID = jointIDAndMaterialMeshesPair.Key;
                            if (jointID2PlaneEquations.TryGetValue(jointID, out var jointEq)) 
                            {
                                var materialMeshes = jointIDAndMaterialMeshesPair.Value;
                                foreach (var materialMesh in materialMeshes) 
                                {
                                     Vector3D normal = JointFace.GetInwardNormal(jointEq,
                                         new List<Mesh> { materialMesh.Mesh });
                                     allSlidingDirectionsForCombinedBlocks.Add(normal);
                                    if (addJointDipAndDipDirections)
                                    {
                                        double[] corrNormal = { normal.X, normal.Y, normal.Z };
                                        double dip = 0.0, dipDir = 0.0;
                                        BCPlaneFunctions.ComputeDipDipDirectionFromPlaneNormal(corrNormal, ref dip, ref dipDir);
                                        Vector3D dipDirVector = TrendPlungeToVector3D(dipDir, dip);

                                        jointDipAndDipDirections.Add(dipDirVector);
                                        jointDipAndDipDirections.Add(-1 * dipDirVector);
                                    }
                                }
                            }

                        }
                    }
                }

                //generate additional vectors as perpendicular directions of the chosen set  
                HashSet<Vector3D> additionalDirections = new HashSet<Vector3D>();
                var allSlidingDirectionsList = allSlidingDirectionsForCombinedBlocks.ToList();
                for (int i = 0; i < allSlidingDirectionsList.Count; i++)
                {
                    for (int j = i + 1; j < allSlidingDirectionsList.Count; j++)
                    {
                        var v1 = allSlidingDirectionsList[i];
                        var v2 = allSlidingDirectionsList[j];
                        var v3 = Vector3D.Cross(v1, v2);
                        // Parallel normals have a near-zero cross product, which cannot be
                        // normalised, so they are skipped.
                        if (v3.Length > 1e-6)
                        {
                            v3.Normalize();
                            additionalDirections.Add(v3);
                            additionalDirections.Add(-1 * v3);
                        }
                    }
                }

                allSlidingDirections.UnionWith(additionalDirections);
            }

            allSlidingDirections.UnionWith(jointDipAndDipDirections);
            return allSlidingDirections;
        }

        // Final cleanup to remove similar sliding directions
        public static HashSet<Vector3D> DeduplicateSlidingDirectionsForCombinedBlocks(
            HashSet<Vector3D> allSlidingDirections, double vectorSimilarityTolerance = 1e-5)
        {
            // NOTE: I did a quick performance test of this dot product based deduplication vs
            //          checking for the difference to the opposed vector. Difference approach had
            //          a 50% higher runtime vs dot product approach. Additionally, it is much 
            //          less readable and more complex. I moved it to a helper function for the above reason
            //          but it could be brought back inline for larger datasets.
            // Returned hashset  
            HashSet<Vector3D> slidingDirectionsForCombinedBlocks = new HashSet<Vector3D>();

            // NOTE: vectorSimilarityTolerance == cos(theta); theta=0.0 > dot=1.0; theta=90 -> 0.0.
            //          We can scale tolerance to get a sense of the deviation of two vectors from one
            //          another so we don't have to worry about keeping track of the vectors.
            double genericDotProdTolerance = 1.0 - vectorSimilarityTolerance;

            // Sorting sliding directions so they always come in the same order
            var sortedWhole = allSlidingDirections.OrderBy(v => v.X)
                .ThenBy(v => v.Y)
                .ThenBy(v => v.Z)
                .ToList();

            //Loop through all sliding directions
            foreach (var cand in sortedWhole)
            {
                bool same = false;

                // Compare current sliding direction versus each direction in dedupe list
                foreach (var kept in slidingDirectionsForCombinedBlocks)
                {
                    // Dot product returns a scalar value for unit vectors equal to cos(theta') where
                    // theta' is the angle between the two unit vectors.
                    // We use genericDotProdTolerance in this comparison to allow for some wiggle room
                    // between the two hypothetically equivalent sliding directions.
                    if (Vector3D.Dot(cand,kept) > genericDotProdTolerance)
                    {
                        same = true; break;
                    }
                }

                // Check if a previous direction was identified as equivalent. If not, keep.
                if (!same)
                    slidingDirectionsForCombinedBlocks.Add(cand);
            }

            return slidingDirectionsForCombinedBlocks;
        }
        // Helper function to create the key of a combined block from its atomic block IDs
        private static string CreateMegaBlockKey(IEnumerable<string> atomicBlockIDs)
        {
            // NOTE: This function creates an ID value equivalent to the previous "Distance" ID because I didnt want to refactor code.
            // I ensured this sorted ID that I made is equivalent to the previous ID we used to save a refactor.
            // Unit tests should pass verifying this is true.
            List<string> allAtomicIDs = atomicBlockIDs.OrderBy(id => id).ToList();
            return string.Join(",",allAtomicIDs);
        }

        /// <summary>
        /// This function checks several things:
        /// 1. Are there multiple potential clusters given this distance threshold?
        ///     - We only want to keep the adjacent blocks within each specific distance threshold.
        /// 2. If so, are all the blocks in each cluster adjacent to each other to allow for kinematics?
        /// </summary>
        public static Queue<(HashSet<string> validBlocks, HashSet<string> invalidBlocks)> PrepareBlockClusterQueueForCombinedBlockAnalysis(
            IEnumerable<BlockDefinition> blockDefinitions,
            KeyedHashset<string, AdjacentBlockJointID> blockAdjacencies,
            bool applyDistanceThreshold = false, double distanceThreshold = 10.0, bool isUnderground = false)
        {
            var allBlockIDs = new HashSet<string>(blockDefinitions.Select(b => b.BlockID));

            // Initial clusters
            var initialClusters = FindAdjacentBlocksClusters(blockDefinitions, blockAdjacencies, allBlockIDs);
            Queue<(HashSet<string> validBlocks, HashSet<string> invalidBlocks)> commonInitialClustersForAllDirections = new Queue<(HashSet<string> validBlocks, HashSet<string> invalidBlocks)>();

            //Bool tell us if we filter by distance or not. Before this argument, all atomic blocks were represented as a cluster
            if (applyDistanceThreshold)
            {
                //Distance measurment for block is calculated as the distance from the free face, unless there is no
                //free face. In those cases we need to use a different distance of the block to the "free space" anywhere within the model
                BlockDistanceAnalyzer.FindBlocksWithinDistanceClustered(
                    blockDefinitions, blockAdjacencies, distanceThreshold, isUnderground, out var validBlocks, out var invalidBlocks);

                //Loop thru the initial clusters of non-removable blocks.
                foreach (var cluster in initialClusters)
                {
                    // obtain only the blocks from this cluster that are also valid
                    HashSet<string> nonRemovableBlocksWithinDistance = new HashSet<string>();
                    foreach (var blockID in cluster)
                    {
                        if (validBlocks.Contains(blockID))
                        {
                            nonRemovableBlocksWithinDistance.Add(blockID);
                        }
                    }

                    // See if the valid blocks in this cluster are interconnected in the cluster.
                    var finalSubClusters = FindAdjacentBlocksClusters(blockDefinitions, blockAdjacencies, nonRemovableBlocksWithinDistance);

                    // It should always be the case that we get a list of lists and that at least
                    // one sublist is generated, but double checking anyways to be safe.
                    if (finalSubClusters != null && finalSubClusters.Any())
                    {
                        // Loop through lists in list.
                        foreach (var finalSubCluster in finalSubClusters)
                        {
                            commonInitialClustersForAllDirections.Enqueue((new HashSet<string>(finalSubCluster), new HashSet<string>(invalidBlocks)));
                        }
                    }
                }
            }
            else
            {
                foreach (var cluster in initialClusters)
                {
                    commonInitialClustersForAllDirections.Enqueue((new HashSet<string>(cluster), new HashSet<string>()));
                }
            }
            return commonInitialClustersForAllDirections;
        }

        /// <summary>
        /// The main loop for TM2.5 to generate Combination Blocks
        /// </summary>
        /// <param name="blockDefinitions"></param>
        /// <param name="blockAdjacencies"></param>
        /// <param name="jointID2JointPlaneEquations"></param>
        /// <param name="slidingDirectionsToCheck"></param>
        /// <param name="tolerance"></param>
        /// <param name="applyDistanceThreshold"></param>
        /// <param name="distanceThreshold"></param>
        /// <param name="isUnderground"></param>
        /// <param name="bw"></param>
        /// <returns></returns>
        public static List<List<string>> MaxCombinedBlocksInDirections(IEnumerable<BlockDefinition> blockDefinitions,
            KeyedHashset<string, AdjacentBlockJointID> blockAdjacencies,
            Dictionary<string, PlaneEquation> jointID2JointPlaneEquations,
            HashSet<Vector3D> slidingDirectionsToCheck,
            double tolerance = -0.0001, //tighter tolerance increases the number of combined blocks generated
            bool applyDistanceThreshold = false, double distanceThreshold = 20.0, bool isUnderground = false,
            RFCBackgroundWorker bw = null)
        {
            if (blockDefinitions == null || jointID2JointPlaneEquations == null || slidingDirectionsToCheck == null)
            {
                throw new ArgumentNullException("Inputs cannot be null.");
            }

            // Create a dictionary lookup for blocks
            var blockDictionary = blockDefinitions.ToDictionary(block => block.BlockID, block => block);

            // Dictionary to store the combined blocks
            ConcurrentDictionary<string, List<string>> concurrentMegaBlockDict = new ConcurrentDictionary<string, List<string>>();

            // Prepare cluster(s) structure that instantiates which blocks will be analyzed
            var commonInitialClustersForAllDirections = PrepareBlockClusterQueueForCombinedBlockAnalysis(blockDefinitions, blockAdjacencies, applyDistanceThreshold, distanceThreshold, isUnderground);

            // Loop through all of the sliding directions we need to check for combined blocks
            var slidingDirectionsToCheckList = slidingDirectionsToCheck.ToList();
            int totalDirections = slidingDirectionsToCheckList.Count;
            int completedDirections = 0;
            object progressLock = new object();
            Parallel.ForEach(slidingDirectionsToCheckList, slidingDirection =>
            {
                // NOTE: This function has been refactored twice. This is verified against the 
                //          test dataset "SimpleTetrahedral_MultipleBlockStrengths.inp" and verified
                //          to produce comparable results to the latest refactor.
                //
                // Some requirements we wanted to enforce in the refactor include:
                //      1) Changing behaviour of distance thresholding - we wanted combined blocks
                //         to be limited to a specific distance threshold, but we wanted all individual blocks
                //         from results, even if they were outside of the threshold.
                //      2) Improving performance by modifying the way the "recursive" element works.
                //         The first version of this function would call itself recursively if combined blocks
                //         were generated so that we could re-initialize the data structures for the newly
                //         generated combined blocks (as well as subsequent combined blocks for those blocks).
                //         this was causing performance bottlenecks due to the recursion, so we wanted a reimplementation
                //         that performed the recursive element in a queue instead without calling the function recursively.
                //
                // Internal Algorithms:
                // The reason it is necessary to recursively check whether block combination is the "maximum" combination for the given face
                // is because removing the socket according to one combination may result in a greater block volume than another
                // proposed combination of smaller surface area, which would give a bias to the algorithm that may not adhere to expectations of users.
                //
                //Now, we prepare the data structure for the combined blocks (or even original individual blocks, if CombinationBlocks are not applicable per se)
                //In the current implementation, all clusters (at least have one member in any combination) are included in an overall queue for checking,
                //regardless if they are connected in any way. This is to allow for us to test the limits of the distance threshold while allowing
                //for us to output the original atomic blocks in the results.
                Queue<(HashSet<string> validBlocks, HashSet<string> invalidBlocks)> commonInitialClustersForEachDirections = new Queue<(HashSet<string> validBlocks, HashSet<string> invalidBlocks)>(
                    commonInitialClustersForAllDirections.Select(cluster => (new HashSet<string>(cluster.validBlocks), new HashSet<string>(cluster.invalidBlocks))));

                while (commonInitialClustersForEachDirections.Count > 0)
                {
                    // Retrieve and run on first queue element
                    var clusterQueueElement = commonInitialClustersForEachDirections.Dequeue();

                    // Retrieve blocks, remove socket joints according the to desired sliding Directions        
                    var validBlocks = clusterQueueElement.validBlocks;
                    var invalidBlocks = clusterQueueElement.invalidBlocks;

                    // Based on the sliding Direction, we need to remove the blocks from the clusters associated with this Direction
                    bool clusterValid = true;
                    var sockets = FindSocketJoints(blockDictionary, blockAdjacencies, validBlocks, invalidBlocks);

                    foreach (var socket in sockets)
                    {
                        var socketEq = jointID2JointPlaneEquations[socket.jointID];
                        var socketMeshes = new List<Mesh> { socket.mesh };

                        // A dot product below the negative tolerance counts as sliding away from
                        // that socket face; values between the tolerance and 0 are not counted.
                        if (JointFace.GetInwardNormal(socketEq, socketMeshes) * slidingDirection < tolerance) //negative dot means this individual block can slide in this direction without the socket
                        {
                            clusterValid = false;
                            validBlocks.Remove(socket.blockID);
                            invalidBlocks.Add(socket.blockID);
                        }
                    }


                    if (clusterValid) //this is a candidate combined block, store as such
                    {
                        // TryAdd keeps the first copy found by any direction, and the key is the
                        // same for the same block set.
                        var blockKey = CreateMegaBlockKey(validBlocks);
                        concurrentMegaBlockDict.TryAdd(blockKey, validBlocks.ToList());
                    }
                    else //we want to see what is adjacent to this recently broken block, add them to the queue if they are continuous
                    {
                        var potentialNewClusters = FindAdjacentBlocksClusters(validBlocks.Select(id => blockDictionary[id]), blockAdjacencies, validBlocks);

                        //It is possible that removing the membership of a block from a cluster breaks the cluster due to connection of blocks,
                        //in such cases, we need to perform the next iteration for each individual cluster (DFS-like approach)
                        if (potentialNewClusters != null && potentialNewClusters.Any())
                        {
                            foreach (var newCluster in potentialNewClusters)
                            {
                                commonInitialClustersForEachDirections.Enqueue((new HashSet<string>(newCluster), new HashSet<string>(invalidBlocks)));
                            }
                        }
                    }
                }
                // Progress reporting - ensures progress reported relative to overall task allocated within
                // the stated parallel loop. 
                if (bw != null)
                {
                    int currentlyDone = Interlocked.Increment(ref completedDirections);

                    lock (progressLock)
                    {
                        if (totalDirections > 0)
                        {
                            // NOTE: This is an assumed progress report value.
                            int progressReport = 50 + (30 * currentlyDone) / totalDirections;
                            // Note, 50 and 30 are dependent on the testing configuration step values used
                            // in the parent caller.
                            bw.ReportProgress(progressReport, "Finding combined blocks...");
                        }
                    }
                }
            });

            // Gather combined blocks from concurrent dictionary into a list
            return concurrentMegaBlockDict.Values.ToList();
        }
    }
}
