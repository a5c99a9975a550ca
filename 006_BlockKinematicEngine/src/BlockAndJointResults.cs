/*
 * Holds the result records of a block kinematic analysis: per-block values in BlockResults and
 * per-face values in BlockJoint, plus nested exceptions that carry block, iteration and sample
 * context. BlockResults starts from sentinel values (FactorOfSafety, RequiredSupportPressure and
 * FailureIteration at -1) set by ResetResults. Precompute then fills weight, volume and the
 * small-block flag, and IsUncomputedBlock reads the -1 sentinel. The stable-block setters write
 * fixed values instead of computed ones. Both classes offer copy constructors that allocate new
 * arrays, lists and vector clones, and Equals methods that compare doubles with an absolute
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using BlockGenerator;
using devDept.Geometry;
using KinematicEngine;
using EntityOperators.Map;

namespace BlockKinematicEngine
{
    /// <summary>
    /// Ties a failure from the kinematic engine to the ID of the block being analysed; the engine
    /// exception becomes the inner exception.
    /// </summary>
    public class BlockKinematicEngineException : Exception
    {
        public BlockKinematicEngineException(string errorMsg, KinematicEngineException kinematicEngineException, string blockID) : base(errorMsg, kinematicEngineException)
        {
            BlockID = blockID;
        }

        public string BlockID { get; }
        /// <summary>
        /// Re-reads InnerException through an `as` cast, so it yields null only when null was
        /// passed to the constructor.
        /// </summary>
        KinematicEngineException KinematicEngineException => InnerException as KinematicEngineException;
    }

    /// <summary>
    /// Collects the per-block exceptions raised in one pass together with the index of that pass.
    /// </summary>
    public class AggregateSuccessiveFailureBlockKinematicEngineException : AggregateException
    {
        public int FailureIteration { get; }

        public AggregateSuccessiveFailureBlockKinematicEngineException(string errorMsg, 
            IEnumerable<BlockKinematicEngineException> blockEngineExceptions, 
            int failureIteration)
            : base(errorMsg, blockEngineExceptions) 
        {
            FailureIteration = failureIteration;
        }

        /// <summary>
        /// Cast succeeds for every item because the constructor accepts only
        /// BlockKinematicEngineException instances.
        /// </summary>
        public IEnumerable<BlockKinematicEngineException> BlockEngineExceptions => InnerExceptions.Cast<BlockKinematicEngineException>();

    }

    /// <summary>
    /// Wraps one iteration's aggregate failure with the index of the sample that produced it.
    /// </summary>
    public class ProbabilisticBlockKinematicEngineException : Exception
    {
        public ProbabilisticBlockKinematicEngineException(string errorMsg, AggregateSuccessiveFailureBlockKinematicEngineException aggregateSuccessiveFailureBlockKinematicEngineException, int sample)
            : base(errorMsg, aggregateSuccessiveFailureBlockKinematicEngineException)
        {
            Sample = sample;
        }

        public int Sample { get; }

        public AggregateSuccessiveFailureBlockKinematicEngineException AggregateSuccessiveFailureBlockKinematicEngineException =>
            InnerException as AggregateSuccessiveFailureBlockKinematicEngineException;
    }

    /// <summary>
    /// Top level of the nesting: one probabilistic exception per failing sample, each holding an
    /// iteration aggregate of block exceptions.
    /// </summary>
    public class AggregateProbabilisticBlockKinematicEngineException : AggregateException
    {

        public AggregateProbabilisticBlockKinematicEngineException(string errorMsg, IEnumerable<ProbabilisticBlockKinematicEngineException> probabilisticExceptions)
            : base(errorMsg, probabilisticExceptions)
        {

        }

        public IEnumerable<ProbabilisticBlockKinematicEngineException> ProbabilisticKinematicEngineExceptions => InnerExceptions.Cast<ProbabilisticBlockKinematicEngineException>();
    }

    /// <summary>
    /// Marks a result property as statistical, with IsMax telling whether its extreme of interest
    /// is the maximum; FactorOfSafety uses false, while RequiredSupportPressure, Weight and
    /// FailedDepth use true.
    /// </summary>
    public class StatisticalResultAttribute : Attribute
    {

        public StatisticalResultAttribute(bool isMax) => IsMax = isMax;

        public bool IsMax { get; private set; }
    }

    public class BlockResults : IEquatable<BlockResults>
    {
        public BlockResults(string blockID)
        {
            BlockID = blockID;
            // BlockJoints is still null here, so the reset skips the joint loop and the array
            // stays null until a caller assigns it.
            ResetResults();
        }

        public BlockResults(BlockResults other)
        {
            BlockID = other.BlockID;

            // Builds new arrays and joint copies so that edits to this instance leave the source
            // untouched. The source must have non-null BlockJoints, SlidingJoints and
            // MergedSmallBlockIDs, which ResetResults does not provide.
            BlockJoints = new BlockJoint[other.BlockJoints.Length];
            for (int i = 0; i < other.BlockJoints.Length; i++)
            {
                BlockJoints[i] = new BlockJoint(other.BlockJoints[i]);
            }

            SlidingJoints = new string[other.SlidingJoints.Length];
            for (int i = 0; i < other.SlidingJoints.Length; i++)
            {
                SlidingJoints[i] = other.SlidingJoints[i];
            }

            MergedSmallBlockIDs = new string[other.MergedSmallBlockIDs.Length];
            for (int i = 0; i < other.MergedSmallBlockIDs.Length; i++)
            {
                MergedSmallBlockIDs[i] = other.MergedSmallBlockIDs[i];
            }

            IsRemovable = other.IsRemovable;
            FactorOfSafety = other.FactorOfSafety;
            IsFailing = other.IsFailing;
            Weight = other.Weight;
            Volume = other.Volume;
            IsSmall = other.IsSmall;
            GluedToBiggerBlock = other.GluedToBiggerBlock;
            DrivingForce = other.DrivingForce;
            ResistingForce = other.ResistingForce;
            // Cloned rather than shared so that the two instances hold separate vector objects.
            SlidingDirection = other.SlidingDirection.Clone() as Vector3D;
            RequiredSupportPressure = other.RequiredSupportPressure;
            FailedDepth = other.FailedDepth;
            FreeFaceArea = other.FreeFaceArea;
            FailureIteration = other.FailureIteration;
            ProbabilityOfFailure = other.ProbabilityOfFailure;
        }

        public string BlockID { get; }

        public BlockJoint[] BlockJoints { get; set; }
        public string[] SlidingJoints { get; set; }
        public string[] MergedSmallBlockIDs { get; set; }

        public bool IsRemovable { get; set; }

        [StatisticalResult(isMax: false)]
        public double FactorOfSafety { get; set; }

        public bool IsFailing { get; set; }

        [StatisticalResult(isMax: true)]
        public double RequiredSupportPressure { get; set; }

        [StatisticalResult(isMax: true)]
        public double Weight { get; set; }

        public double Volume { get; set; }

        public bool IsSmall { get; set; } 

        public bool GluedToBiggerBlock { get; set; }

        [StatisticalResult(isMax: true)]
        public double FailedDepth { get; set; }

        public double DrivingForce { get; set; }
        public double ResistingForce { get; set; }
        public Vector3D SlidingDirection { get; set; }

        public double FreeFaceArea { get; set; }

        public int FailureIteration { get; set; }

        public double ProbabilityOfFailure { get; set; }

        /// <summary>
        /// Returns every result to its not-yet-computed state. Existing joints are reset in place
        /// and the joint array is kept, but the sliding and merged lists become null. BlockID is
        /// never changed.
        /// </summary>
        public void ResetResults()
        {
            if (BlockJoints != null)
            {
                foreach (var joint in BlockJoints)
                {
                    joint.ResetResults();
                }
            }
            SlidingJoints = null;
            MergedSmallBlockIDs = null;
            IsRemovable = false;
            // The -1 sentinel is what IsUncomputedBlock checks, so any real computation must
            // overwrite it.
            FactorOfSafety = -1.0d;
            IsFailing = false;
            Weight = 0.0d;
            Volume = 0.0d;
            IsSmall = false;
            GluedToBiggerBlock = false;
            DrivingForce = 0.0d;
            ResistingForce = 0.0d;
            SlidingDirection = new Vector3D(0, 0, 0);
            RequiredSupportPressure = -1.0d;
            FailedDepth = 0.0d;
            FreeFaceArea = 0;
            FailureIteration = -1;
            ProbabilityOfFailure = 0;
        }

        /// <summary>
        /// A non-removable block has no sliding direction, so the direction is zeroed before the
        /// stable-block values are applied.
        /// </summary>
        public void SetResultsForNonRemovableBlock()
        {
            SlidingDirection = new Vector3D(0, 0, 0);

            SetResultsForStableBlock();
        }

        public void SetResultsForStableBlock()
        {
            SlidingJoints = null;
            ResistingForce = 0.0d;
            DrivingForce = 0.0d;
            // The fixed value 100 marks a stable block. Because it is not -1, IsUncomputedBlock
            // returns false afterwards. Weight, Volume and IsSmall are left as Precompute set
            // them.
            FactorOfSafety = 100.0d;
            IsFailing = false;
            RequiredSupportPressure = 0.0d;
        }

        /// <summary>
        /// Compares joints by matching JointID, and compares sliding joints and merged IDs by
        /// length plus membership, so order is ignored. With duplicates, [a,a,b] matches [a,b,b].
        /// BlockID and GluedToBiggerBlock are not compared. All three arrays must be non-null on
        /// both sides.
        /// </summary>
        public bool Equals(BlockResults other)
        {
            bool Equal(double x, double y)
            {
                // Absolute tolerance: 2.0 and 2.0000000005 compare equal, while 2.0 and
                // 2.000000002 do not.
                return Math.Abs(x - y) < 0.000000001;
            }

            if (BlockJoints.Length != other.BlockJoints.Length)
            {
                return false;
            }

            foreach (var joint in BlockJoints)
            {
                // The first joint in the other block with the same JointID is used; a missing ID
                // makes the blocks unequal.
                var otherJoint = other.BlockJoints.Where(j => j.JointID == joint.JointID).FirstOrDefault();
                if (otherJoint == null || !joint.Equals(otherJoint))
                {
                    return false;
                }
            }

            // check sliding joints
            if (SlidingJoints.Length != other.SlidingJoints.Length)
            {
                return false;
            }
            foreach (var joint in SlidingJoints)
            {
                if (!other.SlidingJoints.Any(j => j == joint))
                {
                    return false;
                }
            }

            if (MergedSmallBlockIDs.Length != other.MergedSmallBlockIDs.Length)
            {
                return false;
            }
            foreach (var mergedSmallBlockID in MergedSmallBlockIDs)
            {
                if (!other.MergedSmallBlockIDs.Any(j => j == mergedSmallBlockID))
                {
                    return false;
                }
            }

            if (IsRemovable != other.IsRemovable)
            {
                return false;
            }
            if (!Equal(FactorOfSafety, other.FactorOfSafety))
            {
                return false;
            }
            if (IsFailing != other.IsFailing)
            {
                return false;
            }
            if (!Equal(Weight, other.Weight))
            {
                return false;
            }
            if (!Equal(Volume, other.Volume))
            {
                return false;
            }
            if (IsSmall != other.IsSmall)
            {
                return false;
            }
            if (!Equal(DrivingForce, other.DrivingForce))
            {
                return false;
            }
            if (!Equal(ResistingForce, other.ResistingForce))
            {
                return false;
            }
            // Directions must coincide within 1e-3. If they do not, the block still passes only
            // when both vectors are zero, so two unset directions compare equal.
            if (!Vector3D.AreCoincident(SlidingDirection, other.SlidingDirection, 1E-3))
            {
                if (!SlidingDirection.IsZero || !other.SlidingDirection.IsZero)
                {
                    return false;
                }
            }
            if (!Equal(RequiredSupportPressure, other.RequiredSupportPressure))
            {
                return false;
            }
            if (!Equal(FailedDepth, other.FailedDepth))
            {
                return false;
            }
            if (!Equal(FreeFaceArea, other.FreeFaceArea))
            {
                return false;
            }
            if (FailureIteration != other.FailureIteration)
            {
                return false;
            }
            if (!Equal(ProbabilityOfFailure, other.ProbabilityOfFailure))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the block its weight, volume and small-block flag from its subvolumes, after
        /// clearing all earlier results.
        /// </summary>
        public void Precompute(
            Dictionary<string, GroundwaterMaterialProperty> materialPropertyID2MaterialProperties,
            List<Subvolume> subvolumes,
            double minBlockVolume,
            DesignStandards designStandards)
        {
            // before any computations are carried out the results have to be resetted
            ResetResults();

            double volume;
            // ComputeWeight returns the weight and hands back the volume through the out parameter
            // in the same call.
            Weight = BlockWeightCompute.ComputeWeight(out volume, subvolumes, materialPropertyID2MaterialProperties, designStandards);
            Volume = volume;
            // The comparison is strict: with minBlockVolume 0.5, a block of volume 0.5 is not
            // small, while one of 0.49 is.
            IsSmall = volume < minBlockVolume;
        }

        public bool IsUncomputedBlock()
        {
            // Exact equality is reliable here because the sentinel is assigned as the literal
            // -1.0. Small blocks never count as uncomputed, even with FactorOfSafety still at -1.
            return FactorOfSafety == -1.0 && !IsSmall;
        }
    }

    public class BlockJoint : IEquatable<BlockJoint>
    {
        public string JointID { get; private set; }

        public double Area { get; set; }

        public double NormalForce { get; set; }

        public double ShearStrength { get; set; }

        public double ShearStrengthWaviness { get; set; }

        public double TraceLength { get; set; }

        public double Persistence { get; set; }

        public double WaterPressure { get; set; }

        public Vector3D NormalUnitVector { get; set; }

        public bool IsExcavationFace { get; set; }

        public List<string> AdjacentBlockIds { get; set; }

        public BlockJoint(string jointId)
        {
            JointID = jointId;
            ResetResults();
        }

        public BlockJoint(BlockJoint other)
        {
            JointID = other.JointID;
            Area = other.Area;
            NormalForce = other.NormalForce;
            ShearStrength = other.ShearStrength;
            ShearStrengthWaviness = other.ShearStrengthWaviness;
            TraceLength = other.TraceLength;
            Persistence = other.Persistence;
            WaterPressure = other.WaterPressure;
            NormalUnitVector = other.NormalUnitVector.Clone() as Vector3D;
            IsExcavationFace = other.IsExcavationFace;
            // A new list is made when the source has one, and null is kept as null.
            AdjacentBlockIds = other.AdjacentBlockIds == null ? null : new List<string>(other.AdjacentBlockIds);
        }

        /// <summary>
        /// Clears the numeric results and the normal but keeps JointID and AdjacentBlockIds.
        /// </summary>
        public void ResetResults()
        {
            Area = 0.0d;
            NormalForce = 0.0d;
            ShearStrength = 0.0d;
            ShearStrengthWaviness = 0.0d;
            TraceLength = 0.0d;
            Persistence = 0.0d;
            WaterPressure = 0.0d;
            NormalUnitVector = new Vector3D(0, 0, 0);
            IsExcavationFace = false;
        }

        /// <summary>
        /// Neither JointID nor AdjacentBlockIds is compared; BlockResults.Equals pairs joints by
        /// JointID before calling this. Doubles use the same 1e-9 absolute tolerance as the block
        /// comparison.
        /// </summary>
        public bool Equals(BlockJoint other)
        {
            bool Equal(double x, double y)
            {
                return Math.Abs(x - y) < 0.000000001;
            }

            if (!Equal(Area, other.Area))
            {
                return false;
            }
            if (!Equal(NormalForce, other.NormalForce))
            {
                return false;
            }
            if (!Equal(ShearStrength, other.ShearStrength))
            {
                return false;
            }
            if (!Equal(ShearStrengthWaviness, other.ShearStrengthWaviness))
            {
                return false;
            }
            if (!Equal(TraceLength, other.TraceLength))
            {
                return false;
            }
            if (!Equal(Persistence, other.Persistence))
            {
                return false;
            }
            if (!Equal(WaterPressure, other.WaterPressure))
            {
                return false;
            }

            // Normals are compared only when both are non-zero, so a zero normal on either side
            // matches any normal.
            if (!NormalUnitVector.IsZero && !other.NormalUnitVector.IsZero &&
                !Vector3D.AreCoincident(NormalUnitVector, other.NormalUnitVector, 1E-3))
            {
                if (!NormalUnitVector.IsZero || !other.NormalUnitVector.IsZero)
                { 
                    return false;
                }
            }
            if (IsExcavationFace != other.IsExcavationFace)
            {
                return false;
            }

            return true;
        }
    }
}
