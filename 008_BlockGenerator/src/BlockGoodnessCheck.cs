/*
 * Marks invalid blocks by setting their Error field and returns how many were marked. A block is
 * invalid when a subvolume has a non-positive volume, or when a vertex lies farther from a joint
 * plane it is tagged with than a tolerance scaled by the block's total volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JointGenerator;

namespace BlockGenerator
{
    using RFC;

    public class BlockGoodnessCheck
    {
        protected const double EPS_VERTEX_COINCIDENCE = 1e-6;
        
        public static int CheckBlocksAreValid(IEnumerable<BlockDefinition> blockDefs,
                                              IEnumerable<JointInfo> jointInfos,
                                              RFCBackgroundWorker bw)
        {
            // A null collection returns 0 without touching the worker.
            if (blockDefs == null) return 0;

            bw?.ReportProgress(0, "Checking for invalid blocks");

            var numInvalidBlocks = 0;
            var counter = 0;
            // When total is 0 the loop never runs, so the progress division by total is never
            // reached.
            var total = blockDefs.Count();
            foreach (var blockDef in blockDefs)
            {
                // The subvolume test takes precedence, so each block gets at most one error code.
                // Blocks that pass both tests keep their existing Error value.
                if (!IsBlockSubvolumeNonZero(blockDef))
                {
                    blockDef.Error = BlockDefinition.eError.ErrorBlockSubvolumeZeroOrNegative;
                    numInvalidBlocks++;
                }
                else if (!IsBlockVertexOnIntersectingJoints(blockDef, jointInfos, out _))
                {
                    blockDef.Error = BlockDefinition.eError.ErrorBlockNoVertexJointCoincidence;
                    numInvalidBlocks++;
                }

                bw?.ReportProgress(((counter + 1) * 100) / total, "Checking for invalid blocks");
                counter++;
            }

            return numInvalidBlocks;
        }
        
        protected static bool IsBlockVertexOnIntersectingJoints(BlockDefinition blockDef, 
                                                               IEnumerable<JointInfo> jointInfos,
                                                               out double distance)
        {
            distance = 0.0;
            // The tolerance is the summed subvolume volume times 1e-6; for a total of 2000 that
            // gives 0.002.
            var volSum = blockDef.Subvolumes.Select(sv => sv.Volume).Sum();
            var zeroDistance = volSum * EPS_VERTEX_COINCIDENCE;
            foreach (var vert2Joints in blockDef.Vertices)
            {
                var vert = vert2Joints.Key;
                foreach (var jointID in vert2Joints.Value)
                {
                    // Vertex tags that are null or one of the two excavation face names are not
                    // joint planes, so they are skipped.
                    if (jointID is not null and not "EXCAVATION_FACE" and not "EXCAVATION_UNDERGROUND_FACE")
                    {
                        // First throws InvalidOperationException when no joint info has this ID.
                        var jointInfo = jointInfos.Where(i => i.JointID == jointID).First();
                        var plane = new devDept.Geometry.Plane(new[] { jointInfo.PlaneEq.X, jointInfo.PlaneEq.Y, jointInfo.PlaneEq.Z, 
                                                               jointInfo.PlaneEq.D });
                        // On a false return, distance holds the signed distance of the vertex that
                        // failed the test.
                        distance = plane.DistanceTo(vert);
                        if (Math.Abs(distance) > zeroDistance) return false;
                    }
                }
            }

            return true;
        }
        
        protected static bool IsBlockSubvolumeNonZero(BlockDefinition blockDef)
        {
            foreach (var subvolume in blockDef.Subvolumes)
            {
                // Any zero or negative subvolume rejects the whole block, and a block with no
                // subvolumes passes.
                if (subvolume.Volume <= 0) return false;
            }

            return true;
        }
    }
}
