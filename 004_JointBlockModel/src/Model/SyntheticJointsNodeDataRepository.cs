using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A data structure that implements IJointsNodeDataRepositoryComparator interface. This class is used to store all the parameters required to generate SyntheticJoint(s)
    /// </summary>
    public class SyntheticJointsNodeDataRepository : IJointsNodeDataRepositoryComparator<SyntheticJointsNodeDataRepository>
    {
        //Joint Rotation Angle parameter
        public int numDiscritizations { get; private set; }
        public double jointRotationAngle { get; private set; }

        //Synthetic Joint Parameters, includes StatsDistribution objects, classification methods for dip and orientation, spacing settings and statistics settings

        public StatisticsSettings.SamplingMethod syntheticJointsSamplingMethod { get; private set; }
        public StatsDistribution DipStats { get; private set; } = new StatsDistribution();
        public StatsDistribution DipDirectionStats { get; private set; } = new StatsDistribution();

        // Fisher Distribution Properties
        public SyntheticJointData.JointOrientationDistributionMethod jointOrientationDistributionMethod { get; private set; }
        public iFisherDistributionProperty.fisherDistOption FisherDistOption { get; private set; }
        public double FisherStDv { get; private set; }
        public double FisherK { get; private set; }


        public StatsDistribution RadiusStats { get; private set; } = new StatsDistribution();
        public StatsDistribution SpacingStats { get; private set; } = new StatsDistribution();
        public SyntheticJointData.eSpacingOption SpacingOption { get; private set; }

        public JointGenerator.eSamplingMethod SamplingMethod { get; private set; }
        public bool PseudoRandom { get; private set; }
        public bool RandAlgorithm { get; private set; }
        /// <summary>
        /// The seed is stored so that a changed seed triggers regeneration even when the statistics
        /// are unchanged.
        /// </summary>
        public int PseudorandomSeed { get; private set; }

        //Synthetic Joint Spacing Points
        public List<Point3D> points { get; private set; } = new List<Point3D>();

        /// <summary>
        /// Parameterized Contructor
        /// </summary>
        /// <param name="numDisc">number of discretizations for each joint</param>
        /// <param name="rotationAngle">joint rotation angle</param>
        /// <param name="syntheticSamplingMethod">sampling method choosen</param>
        /// <param name="syntheticNodeData">SyntheticJointNodeData that contains all the data to generate SyntheticJoints</param>
        /// <param name="syntheticParameters">SyntheticJointParameters that is required to generate SyntheticJointNodeData</param>

        public SyntheticJointsNodeDataRepository(int numDisc, double rotationAngle, StatisticsSettings.SamplingMethod syntheticSamplingMethod, SyntheticJointData syntheticNodeData, SyntheticJointParameters syntheticParameters)
        {
            if (syntheticNodeData == null || syntheticParameters == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }
            if (numDisc < 0 || rotationAngle < 0)
            {
                throw new ArgumentException("Number of Discritizations and Joint Rotation Angle cannot be negative.");
            }

            //Joint Rotation Angle parameter
            numDiscritizations = numDisc;
            jointRotationAngle = rotationAngle;

            //Synthetic Joint Parameters
            syntheticJointsSamplingMethod = syntheticSamplingMethod;

            // The distributions are copied through CopyFrom rather than shared, so that changes in
            // the live data show up as differences.
            DipStats.CopyFrom(syntheticNodeData.DipStats);
            DipDirectionStats.CopyFrom(syntheticNodeData.DipDirectionStats);
            jointOrientationDistributionMethod = syntheticNodeData.jointOrientationDistributionMethod;
            FisherDistOption = syntheticNodeData.FisherDistOption;
            FisherStDv = syntheticNodeData.FisherStDv;
            FisherK = syntheticNodeData.FisherK;

            RadiusStats.CopyFrom(syntheticNodeData.RadiusStats);

            SpacingStats.CopyFrom(syntheticNodeData.SpacingStats);
            SpacingOption = syntheticNodeData.SpacingOption;

            JointGenerator.SyntheticJointStatisticsSettings jointsSettings = syntheticParameters.syntheticJointStatsSettings.engineStatsSettings;
            SamplingMethod = jointsSettings.SamplingMethod;
            PseudoRandom = jointsSettings.PseudoRandom;
            RandAlgorithm = jointsSettings.RandAlgorithm;
            PseudorandomSeed = jointsSettings.PseudorandomSeed;

            //Synthetic Joint Spacing Points
            int size = syntheticParameters.Points.Count;
            this.points.Capacity = size;
            for (int i = 0; i < size; i++)
            {
                Point3D pt = syntheticParameters.Points[i];
                // New points are built so the snapshot does not alias the caller's points.
                points.Add(new Point3D(pt.X, pt.Y, pt.Z));
            }
        }

        /// <summary>
        /// Check if the joint node data in the repository is same as in the input
        /// </summary>
        /// <param name="currentData">input joint node data to check against</param>
        /// <returns>Return true if joint node data is same as in the repository else return false</returns>

        public bool IsJointsRepositoryDataIdentical(SyntheticJointsNodeDataRepository currentData)
        {
            if (currentData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            //Joint Rotation Angle parameter - Does not depend on anything
            if (numDiscritizations != currentData.numDiscritizations ||
                jointRotationAngle != currentData.jointRotationAngle)
            {
                return false;
            }

            //Synthetic Joints Parameter
            //Check if Sampling Method CHANGED
            if (syntheticJointsSamplingMethod != currentData.syntheticJointsSamplingMethod ||
                //Check if current Dip Stats CHANGED
                !DipStats.IsEqualTo(currentData.DipStats) ||
                //Check if current DipDirectionStats CHANGED
                !DipDirectionStats.IsEqualTo(currentData.DipDirectionStats) ||
                //Check if current jointOrientationDistributionMethod CHANGED
                jointOrientationDistributionMethod != currentData.jointOrientationDistributionMethod ||
                //Check if current RadiusStats CHANGED
                !RadiusStats.IsEqualTo(currentData.RadiusStats) ||
                //Check if current SpacingStats CHANGED
                !SpacingStats.IsEqualTo(currentData.SpacingStats) ||
                //Check if current SpacingOption CHANGED
                SpacingOption != currentData.SpacingOption ||
                //Check if number of existing Points CHANGED
                points.Count != currentData.points.Count ||
                SamplingMethod != currentData.SamplingMethod ||
                PseudoRandom != currentData.PseudoRandom ||
                RandAlgorithm != currentData.RandAlgorithm ||
                PseudorandomSeed != currentData.PseudorandomSeed)
            {
                return false;
            }

            //Check individual Points
            int size = points.Count;
            // Points are compared in order and with Point3D.Equals, so the order of points
            // matters.
            for (int i = 0; i < size; i++)
            {
                if (!points[i].Equals(currentData.points[i]))
                {
                    return false;
                }
            }

            // If same Jpc type fisher, check for difference
            if (jointOrientationDistributionMethod == SyntheticJointData.JointOrientationDistributionMethod.FISHER)
            {

                if (FisherDistOption == currentData.FisherDistOption)
                {
                    if (FisherDistOption == iFisherDistributionProperty.fisherDistOption.StandardDeviation)
                    {
                        if (FisherStDv != currentData.FisherStDv)
                        {
                            return false;
                        }
                    }
                    else if (FisherDistOption == iFisherDistributionProperty.fisherDistOption.FisherK)
                    {
                        if (FisherK != currentData.FisherK)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // A change of Fisher option always counts as a difference.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Update the repository with new current joint node data
        /// </summary>
        /// <param name="currentData">input data to updatess repository data with</param>
        public void UpdateJointsRepositoryData(SyntheticJointsNodeDataRepository currentData)
        {
            if (currentData == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            //Joint rotation angle
            numDiscritizations = currentData.numDiscritizations;
            jointRotationAngle = currentData.jointRotationAngle;

            //Synthetic joints parameters
            syntheticJointsSamplingMethod = currentData.syntheticJointsSamplingMethod;
            DipStats.CopyFrom(currentData.DipStats);
            DipDirectionStats.CopyFrom(currentData.DipDirectionStats);
            jointOrientationDistributionMethod = currentData.jointOrientationDistributionMethod;
            FisherDistOption = currentData.FisherDistOption;
            FisherStDv = currentData.FisherStDv;
            FisherK = currentData.FisherK;
            RadiusStats.CopyFrom(currentData.RadiusStats);
            SpacingStats.CopyFrom(currentData.SpacingStats);
            SpacingOption = currentData.SpacingOption;
            SamplingMethod = currentData.SamplingMethod;
            PseudoRandom = currentData.PseudoRandom;
            RandAlgorithm = currentData.RandAlgorithm;
            PseudorandomSeed = currentData.PseudorandomSeed;
            //Synthetic Points
            points.Clear();
            int size = currentData.points.Count;
            this.points.Capacity = size;
            for (int i = 0; i < size; i++)
            {
                Point3D pt = currentData.points[i];
                points.Add(new Point3D(pt.X, pt.Y, pt.Z));
            }
        }
    }
}
