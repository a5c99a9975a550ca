/*
 * Serializes one block's kinematic results into a SerialHierarchicalObjectElement and reads them
 * back. The format is positional, so WriteBlockResults and ReadBlockResults must visit fields in
 * exactly the same order and with the same types; only the per-joint child objects carry a name.
 * Each joint goes into its own named child object. Sliding-joint and merged-block IDs are written
 * inline as a count followed by that many strings. The layout also keeps a joint-line intersection
 * section and a block vertex section: the writer emits empty counts for them, and the reader
 * parses whatever a stream holds there and drops it.
 */
using BlockKinematicEngine.Statistics;
using KinematicEngine;
using RFC;
using System;

namespace BlockKinematicEngine.FileIO
{
    public static class BlockResultsIO
    {
        #region Static Constants
        /// <summary>
        /// Prefixes for child-object names, with the index appended, so the third joint is stored
        /// as "joint2". Reader and writer build names the same way, so changing a prefix stops
        /// existing streams from matching.
        /// </summary>
        private const string RESULTS_FILE_JOINT_LABEL = "joint";
        private const string RESULTS_FILE_INTERSECTION_LABEL = "intersection";
        private const string RESULTS_FILE_VERTEX_LABEL = "vertex";
        #endregion

        #region Static Methods

        #region Static write methods
        /// <summary>
        /// Writes the block in the fixed order ReadBlockResults expects. A null joint,
        /// sliding-joint or merged-ID array is written as a count of zero, so it reads back as an
        /// empty array rather than null.
        /// </summary>
        public static void WriteBlockResults(BlockResults computedBlock, SerialHierarchicalObjectElement sho)
        {
            sho.Write(computedBlock.BlockID);

            if (computedBlock.BlockJoints == null)
                sho.Write(0);
            else
            {
                sho.Write(computedBlock.BlockJoints.Length);
                for (int i = 0; i < computedBlock.BlockJoints.Length; i++)
                {
                    // Each joint gets its own child object named by its position; a block with two
                    // joints writes "joint0" and "joint1". The begin and end calls must stay
                    // paired around WriteBlockJoint.
                    var jointObj = sho.beginWriteNewObject(String.Format("{0}{1}", RESULTS_FILE_JOINT_LABEL, i));
                    BlockResultsIO.WriteBlockJoint(computedBlock.BlockJoints[i], jointObj);
                    sho.endWriteNewObject();
                }
            }
            // These are empty counts for the joint-line intersection and vertex sections, which
            // LegacyReadBlockVertexAndJointLineIntersections still reads. Removing them would
            // shift every later field on read.
            sho.Write(0);
            sho.Write(0);

            if (computedBlock.SlidingJoints == null)
                sho.Write(0);
            else
            {
                sho.Write(computedBlock.SlidingJoints.Length);
                foreach (var sjs in computedBlock.SlidingJoints)
                {
                    sho.Write(sjs);
                }
            }

            sho.Write(computedBlock.IsRemovable);
            sho.Write(computedBlock.FactorOfSafety);
            sho.Write(computedBlock.IsFailing);
            sho.Write(computedBlock.Weight);
            sho.Write(computedBlock.Volume);
            sho.Write(computedBlock.IsSmall);
            sho.Write(computedBlock.DrivingForce);
            sho.Write(computedBlock.ResistingForce);
            // The sliding direction is stored as three separate doubles, and the reader assigns
            // them back in the same X, Y, Z order.
            sho.Write(computedBlock.SlidingDirection.X);
            sho.Write(computedBlock.SlidingDirection.Y);
            sho.Write(computedBlock.SlidingDirection.Z);
            sho.Write(computedBlock.RequiredSupportPressure);
            sho.Write(computedBlock.FailedDepth);
            sho.Write(computedBlock.FreeFaceArea);
            sho.Write(computedBlock.FailureIteration);
            sho.Write(computedBlock.ProbabilityOfFailure);
            // These trailing fields are optional on read. ReadBlockResults reads them only while
            // the object has not ended, so they must stay last.
            sho.Write(computedBlock.GluedToBiggerBlock);
            if (computedBlock.MergedSmallBlockIDs == null)
                sho.Write(0);
            else
            {
                sho.Write(computedBlock.MergedSmallBlockIDs.Length);
                foreach (var mid in computedBlock.MergedSmallBlockIDs)
                {
                    sho.Write(mid);
                }
            }
        }

        /// <summary>
        /// Joint layout is the ID, seven doubles, the normal vector as X, Y, Z, then the
        /// excavation-face flag. ReadBlockJoint reads the same sequence.
        /// </summary>
        private static void WriteBlockJoint(BlockJoint blockJoint, SerialHierarchicalObjectElement sho)
        {
            sho.Write(blockJoint.JointID);
            sho.Write(blockJoint.Area);
            sho.Write(blockJoint.NormalForce);
            sho.Write(blockJoint.ShearStrength);
            sho.Write(blockJoint.ShearStrengthWaviness);
            sho.Write(blockJoint.TraceLength);
            sho.Write(blockJoint.Persistence);
            sho.Write(blockJoint.WaterPressure);
            sho.Write(blockJoint.NormalUnitVector.X);
            sho.Write(blockJoint.NormalUnitVector.Y);
            sho.Write(blockJoint.NormalUnitVector.Z);
            sho.Write(blockJoint.IsExcavationFace);
        }

        /// <summary>
        /// Layout of one joint-line intersection, matching ReadJointLineIntersection: the angle,
        /// the direction as X, Y, Z, then both joint IDs.
        /// </summary>
        private static void WriteJointLineIntersection(JointLineIntersection jointLineIntersection, SerialHierarchicalObjectElement sho)
        {
            sho.Write(jointLineIntersection.InternalAngle);
            sho.Write(jointLineIntersection.IntersectionVector.X);
            sho.Write(jointLineIntersection.IntersectionVector.Y);
            sho.Write(jointLineIntersection.IntersectionVector.Z);
            sho.Write(jointLineIntersection.JointID1);
            sho.Write(jointLineIntersection.JointID2);
        }

        /// <summary>
        /// Layout of one vertex, matching ReadBlockVertex: three coordinates, then a count followed
        /// by that many joint ID strings.
        /// </summary>
        private static void WriteBlockVertex(BlockVertex blockVertex, SerialHierarchicalObjectElement sho)
        {
            sho.Write(blockVertex.Vertex.X);
            sho.Write(blockVertex.Vertex.Y);
            sho.Write(blockVertex.Vertex.Z);
            sho.Write(blockVertex.JointIDs.Count);
            foreach (string jointID in blockVertex.JointIDs)
            {
                sho.Write(jointID);
            }
        }
        #endregion

        #region Static read methods
        /// <summary>
        /// Rebuilds a BlockResults from a stream laid out by WriteBlockResults. It returns null
        /// only when the element itself is null.
        /// </summary>
        public static BlockResults ReadBlockResults(SerialHierarchicalObjectElement sho)
        {
            if (sho == null)
                return null;

            var computedBlock = new BlockResults(sho.ReadString());
            int numBlockJoints = sho.ReadInt32();
            computedBlock.BlockJoints = new BlockJoint[numBlockJoints];

            for (int i = 0; i < numBlockJoints; i++)
            {
                // A missing child object leaves that array slot null, so BlockJoints can hold null
                // entries after reading.
                var jointObject = sho.ReadObjectElement(String.Format("{0}{1}", RESULTS_FILE_JOINT_LABEL, i));
                if (jointObject != null)
                {
                    var blockJoint = BlockResultsIO.ReadBlockJoint(jointObject);
                    computedBlock.BlockJoints[i] = blockJoint;
                }
            }

            // Moves past the intersection and vertex sections so that the sliding-joint count is
            // read from the right position.
            LegacyReadBlockVertexAndJointLineIntersections(sho);

            int numSlidingJoints = sho.ReadInt32();
            computedBlock.SlidingJoints = new string[numSlidingJoints];
            for (int i = 0; i < computedBlock.SlidingJoints.Length; i++)
            {
                computedBlock.SlidingJoints[i] = sho.ReadString();
            }

            computedBlock.IsRemovable = sho.ReadBoolean();
            computedBlock.FactorOfSafety = sho.ReadDouble();
            computedBlock.IsFailing = sho.ReadBoolean();
            computedBlock.Weight = sho.ReadDouble();
            computedBlock.Volume = sho.ReadDouble();
            computedBlock.IsSmall = sho.ReadBoolean();
            computedBlock.DrivingForce = sho.ReadDouble();
            computedBlock.ResistingForce = sho.ReadDouble();
            computedBlock.SlidingDirection.X = sho.ReadDouble();
            computedBlock.SlidingDirection.Y = sho.ReadDouble();
            computedBlock.SlidingDirection.Z = sho.ReadDouble();
            computedBlock.RequiredSupportPressure = sho.ReadDouble();
            computedBlock.FailedDepth = sho.ReadDouble();
            computedBlock.FreeFaceArea = sho.ReadDouble();
            computedBlock.FailureIteration = sho.ReadInt32();
            computedBlock.ProbabilityOfFailure = sho.ReadDouble();
            // A stream that ends after ProbabilityOfFailure still loads. In that case
            // GluedToBiggerBlock and MergedSmallBlockIDs are not assigned here.
            if (!sho.getIsEndOfObject())
            {
                computedBlock.GluedToBiggerBlock = sho.ReadBoolean();
                int numMergedSmallBlocks = sho.ReadInt32();
                computedBlock.MergedSmallBlockIDs = new string[numMergedSmallBlocks];
                for (int i = 0; i < numMergedSmallBlocks; i++)
                {
                    string mid = sho.ReadString();
                    computedBlock.MergedSmallBlockIDs[i] = mid;
                }
            }
            return computedBlock;
        }

        private static BlockJoint ReadBlockJoint(SerialHierarchicalObjectElement sho)
        {
            // The object initializer runs in textual order, so the seven doubles are read in the
            // same sequence WriteBlockJoint wrote them.
            var blockJoint = new BlockJoint(sho.ReadString())
            {
                Area = sho.ReadDouble(),
                NormalForce = sho.ReadDouble(),
                ShearStrength = sho.ReadDouble(),
                ShearStrengthWaviness = sho.ReadDouble(),
                TraceLength = sho.ReadDouble(),
                Persistence = sho.ReadDouble(),
                WaterPressure = sho.ReadDouble(),
            };

            var x = sho.ReadDouble();
            var y = sho.ReadDouble();
            var z = sho.ReadDouble();
            blockJoint.NormalUnitVector = new devDept.Geometry.Vector3D(x, y, z);

            blockJoint.IsExcavationFace = sho.ReadBoolean();

            return blockJoint;
        }

        private static JointLineIntersection ReadJointLineIntersection(SerialHierarchicalObjectElement sho)
        {
            var jointLineIntersection = new JointLineIntersection { InternalAngle = sho.ReadDouble() };
            var x = sho.ReadDouble();
            var y = sho.ReadDouble();
            var z = sho.ReadDouble();
            jointLineIntersection.IntersectionVector = new devDept.Geometry.Vector3D(x, y, z);

            jointLineIntersection.JointID1 = sho.ReadString();
            jointLineIntersection.JointID2 = sho.ReadString();
            return jointLineIntersection;
        }

        private static BlockVertex ReadBlockVertex(SerialHierarchicalObjectElement sho)
        {
            var blockVertex = new BlockVertex();
            var x = sho.ReadDouble();
            var y = sho.ReadDouble();
            var z = sho.ReadDouble();
            blockVertex.Vertex = new devDept.Geometry.Point3D(x, y, z);
            int numJointIDs = sho.ReadInt32();
            // Capacity is reserved from the stored count, so adding the IDs does not grow the list
            // repeatedly.
            blockVertex.JointIDs.Capacity = numJointIDs;
            for (int i = 0; i < numJointIDs; i++)
            {
                blockVertex.JointIDs.Add(sho.ReadString());
            }

            return blockVertex;
        }
        #endregion

        #region Static legacy read methods
        /// <summary>
        /// Reads two sections, each a count followed by child objects named "intersection{i}" or
        /// "vertex{i}". Every child that is present is parsed and the result discarded. Streams
        /// from WriteBlockResults hold zero of each, so both loops run zero times for them. For
        /// streams with non-zero counts, skipping these reads would leave the reader at the wrong
        /// field.
        /// </summary>
        private static void LegacyReadBlockVertexAndJointLineIntersections(SerialHierarchicalObjectElement sho)
        {
            int numJointLineIntersections = sho.ReadInt32();
            for (int i = 0; i < numJointLineIntersections; i++)
            {
                var jointIntersectionObject = sho.ReadObjectElement(String.Format("{0}{1}", RESULTS_FILE_INTERSECTION_LABEL, i));
                if (jointIntersectionObject != null)
                {
                    BlockResultsIO.ReadJointLineIntersection(jointIntersectionObject);
                }
            }

            int numBlockVertices = sho.ReadInt32();
            for (int i = 0; i < numBlockVertices; i++)
            {
                var blockVertexObject = sho.ReadObjectElement(String.Format("{0}{1}", RESULTS_FILE_VERTEX_LABEL, i));
                if (blockVertexObject != null)
                {
                    BlockResultsIO.ReadBlockVertex(blockVertexObject);
                }
            }
        }
        #endregion
        #endregion
    }
}
