using System;
using System.Collections.Generic;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A data structure that implements IJointsNodeDataRepositoryComparator interface. This class is used to store all the parameters required to generate MeasuredJoint(s)
    /// </summary>
    public class MeasuredJointsNodeDataRepository : IJointsNodeDataRepositoryComparator<MeasuredJointsNodeDataRepository>
    {
        public int numDiscretization { get; private set; }
        public double jointRotationAngle { get; private set; }

        public List<MeasuredJointData.IndividualMeasuredJoint> measuredJoints { get; private set; } = new List<MeasuredJointData.IndividualMeasuredJoint>();

        /// <summary>
        /// Parameterized Contructor
        /// </summary>
        /// <param name="numDisc">number of discretizations for each joint</param>
        /// <param name="rotationAngle">joint rotation angle</param>
        /// <param name="measuredNodeData">MeasuredJointData data model that contains all the data for Measured Joints</param>
        public MeasuredJointsNodeDataRepository(int numDisc, double rotationAngle, MeasuredJointData measuredNodeData)
        {
            if (measuredNodeData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            // Zero is accepted for both the discretization count and the angle.
            if(numDisc < 0 || rotationAngle < 0)
            {
                throw new ArgumentException("Number of Discritizations and Joint Rotation Angle cannot be negative.");
            }

            numDiscretization = numDisc;
            jointRotationAngle = rotationAngle;

            int size = measuredNodeData.individualMeasuredJoints.Count;
            measuredJoints.Capacity = size;
            for (int i = 0; i < size; i++)
            {
                measuredJoints.Add(new MeasuredJointData.IndividualMeasuredJoint());
                // Each joint is deep-copied through copyFrom, so later edits to the source data do
                // not change the snapshot.
                measuredJoints[i].copyFrom(measuredNodeData.individualMeasuredJoints[i]);
            }
        }

        /// <summary>
        /// Check if the joint node data in the repository is same as in the input
        /// </summary>
        /// <param name="currentData">input joint node data to check against</param>
        /// <returns>Return true if joint node data is same as in the repository else return false</returns>
        public bool IsJointsRepositoryDataIdentical(MeasuredJointsNodeDataRepository currentData)
        {
            if (currentData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            // Doubles are compared exactly, so any change in the angle at all counts as different.
            if (numDiscretization != currentData.numDiscretization || jointRotationAngle != currentData.jointRotationAngle ||
                measuredJoints.Count != currentData.measuredJoints.Count)
            {
                return false;
            }
            int size = measuredJoints.Count;

            for (int i = 0; i < size; i++)
            {
                // Joints are compared in order, so the same joints in a different order are
                // treated as changed.
                if (!measuredJoints[i].Equals(currentData.measuredJoints[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Update the repository with new current joint node data
        /// </summary>
        /// <param name="currentData">input data to updatess repository data with</param>
        public void UpdateJointsRepositoryData(MeasuredJointsNodeDataRepository currentData)
        {
            if (currentData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            numDiscretization = currentData.numDiscretization;
            jointRotationAngle = currentData.jointRotationAngle;
            // The contents are replaced in place, so the list reference held by this object stays
            // the same.
            measuredJoints.Clear();

            int size = currentData.measuredJoints.Count;
            measuredJoints.Capacity = size;
            for (int i = 0; i < size; i++)
            {
                measuredJoints.Add(new MeasuredJointData.IndividualMeasuredJoint());
                measuredJoints[i].copyFrom(currentData.measuredJoints[i]);
            }
        }
    }
}
