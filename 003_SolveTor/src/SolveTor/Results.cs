/*
 * Defines the catalogue of per-block result quantities read from a ComputedBlock. Each pairs a
 * display name, an engine name, a unit type and a function that extracts the value. Deterministic
 * results read KinematicBlockResults; probabilistic ones mostly read StatsResults keyed by the
 * block's BlockID. Each extractor substitutes a fixed value when its source is null instead of
 * throwing. Callers enumerate the numeric or probabilistic sets or go through GetResultType. Types
 * that also implement ICustomMaxMinResultType add a fixed display range.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using RFC;

namespace SolveTor
{
    public static class Results
    {
        #region group enum

        /// <summary>
        /// Each member carries a description and a file label through its attribute.
        /// </summary>
        public enum ResultGroup
        {
            [DescriptionWithFileLabel("Blocks", "Blocks")]
            BLOCKS,

            [DescriptionWithFileLabel("Joints", "Joints")]
            JOINTS,
        }

        /// <summary>
        /// Expression-bodied, so every read returns BLOCKS; no setting is stored.
        /// </summary>
        public static ResultGroup DEFAULT_RESULT_GROUP =>
            ResultGroup.BLOCKS;

        #endregion

        /// <summary>
        /// Always returns true, and the out value is whatever the type's extractor yields,
        /// including its fallback when the block has no results, so the return value never signals
        /// missing data.
        /// </summary>
        public static bool GetResultType<T>(ComputedBlock block, IResultType<T> type, out T result)
        {
            result = type.ComputeDataOnResult(block);
            return true;
        }

        #region interface definition

        /// <summary>
        /// Non-generic view, so result types of different value types can be listed together, as
        /// the GetAll methods do.
        /// </summary>
        public interface IResultType
        {
            string Name { get; }
            string EngineName { get; }
            Unit.UnitType UnitType { get; }
        }

        /// <summary>
        /// Adds the extraction step; the out modifier makes it covariant for reference-type results
        /// only, not for double or int.
        /// </summary>
        public interface IResultType<out T> : IResultType
        {
            T ComputeDataOnResult(ComputedBlock block);
        }

        /// <summary>
        /// Implemented here only by CustomMinMaxConstantResultType, which gives a fixed range such
        /// as 0 to 5 for factor of safety and 0 to 1 for probability of failure.
        /// </summary>
        public interface ICustomMaxMinResultType
        {
            double getCustomMax();
            double getCustomMin();
        }

        #endregion

        #region Result Headers for results filter

        /// <summary>
        /// Label and unit pairs for results-filter columns; DIP_DIRECTION_SHORT_HEADER is a shorter
        /// label with the same angle unit.
        /// </summary>
        public static System.Tuple<string, Unit.UnitType> AREA_HEADER =
            new System.Tuple<string, Unit.UnitType>("Area", Unit.UnitType.AREA);
        public static System.Tuple<string, Unit.UnitType> NORMAL_FORCE_HEADER =
            new System.Tuple<string, Unit.UnitType>("Normal Force", Unit.UnitType.TYPE_FORCE);
        public static System.Tuple<string, Unit.UnitType> SHEAR_STRENGTH_HEADER =
            new System.Tuple<string, Unit.UnitType>("Shear Strength", Unit.UnitType.PRESSURE);
        public static System.Tuple<string, Unit.UnitType> SHEAR_STRENGTH_WAVINESS_HEADER =
            new System.Tuple<string, Unit.UnitType>("Shear Strength (Waviness)", Unit.UnitType.PRESSURE);
        public static System.Tuple<string, Unit.UnitType> TRACE_LENGTH_HEADER =
            new System.Tuple<string, Unit.UnitType>("Trace Length", Unit.UnitType.LENGTH);
        public static System.Tuple<string, Unit.UnitType> PERSISTENCE_HEADER =
            new System.Tuple<string, Unit.UnitType>("Persistence", Unit.UnitType.LENGTH);
        public static System.Tuple<string, Unit.UnitType> WATER_PRESSURE_HEADER =
            new System.Tuple<string, Unit.UnitType>("Water Pressure", Unit.UnitType.PRESSURE);

        public static Tuple<string, Unit.UnitType> DIP_DIRECTION_HEADER =
            new Tuple<string, Unit.UnitType>("Dip Direction", Unit.UnitType.ANGLE);
        public static Tuple<string, Unit.UnitType> DIP_DIRECTION_SHORT_HEADER =
            new Tuple<string, Unit.UnitType>("Dip Dir", Unit.UnitType.ANGLE);
        public static Tuple<string, Unit.UnitType> DIP_HEADER =
            new Tuple<string, Unit.UnitType>("Dip", Unit.UnitType.ANGLE);

        #endregion

        #region Constant Result Types

        /// <summary>
        /// Display labels for further columns that have no extractor in this class.
        /// </summary>
        public const string SLIDING_DIRECTION_TREND = "Sliding Direction Trend";
        public const string SLIDING_DIRECTION_PLUNGE = "Sliding Direction Plunge";

        public const string IS_REMOVABLE = "Removable?";

        public const string IS_FS_LESS_THAN_DESIGN_FOS = "FS < Design FOS?";

        public const string NUMBER_OF_JOINTS = "# of Joints";

        public const string IS_COMBINED_BLOCK = "Is Combined Block?";
        public const string NUMBER_OF_MERGED_BLOCKS = "Number of Merged Blocks";

        /// <summary>
        /// Base holding the three descriptive values, fixed at construction; ToString returns the
        /// display name.
        /// </summary>
        public abstract class ResultType : IResultType
        {
            public readonly string _name;

            public string Name => _name;

            public readonly string _engineName;

            public string EngineName => _engineName;

            public readonly Unit.UnitType _unitType;
            public Unit.UnitType UnitType => _unitType;

            protected ResultType(string name, string engineName, Unit.UnitType unitType)
            {
                _name = name;
                _engineName = engineName;
                _unitType = unitType;
            }

            public override string ToString()
            {
                return _name;
            }

            /// <summary>
            /// Yields nine deterministic results in a fixed order; BlockFailureMode and
            /// BlockSlidingDirection are not included, while the int-valued FailureIteration is.
            /// </summary>
            public static IEnumerable<IResultType> GetAllNumericResultTypes()
            {
                yield return BlockFactorOfSafety;
                yield return BlockWeight;
                yield return BlockVolume;
                yield return BlockDrivingForce;
                yield return BlockResistingForce;
                yield return BlockRequiredSupportPressure;
                yield return BlockFailedDepth;
                yield return BlockExcavationFaceArea;
                yield return FailureIteration;
            }

            /// <summary>
            /// Yields the seven probabilistic types; ProbabilityOfFailure reads
            /// KinematicBlockResults, while the other six read StatsResults.
            /// </summary>
            public static IEnumerable<IResultType> GetAllProbabilisticResultTypes()
            {
                yield return BlockMinFactorOfSafety;
                yield return BlockMaxWeight;
                yield return BlockMaxRequiredSupportPressure;
                yield return BlockMaxFailedDepth;
                yield return ProbabilityOfFailure;
                yield return TotalFailed;
                yield return TotalRemovable;
            }

            private const double MIN_FS_RANGE_VAL = 0;
            private const double MAX_FS_RANGE_VAL = 5;

            private const double MIN_PROB_FAILURE_RANGE_VAL = 0;
            private const double MAX_PROB_FAILURE_RANGE_VAL = 1;

            /// <summary>
            /// Fallback returned by most extractors when the block's results object is null.
            /// </summary>
            private const double BAD_VALUE = 0;

            /// <summary>
            /// Missing kinematic results give double.MaxValue, not BAD_VALUE, so such a block lies
            /// far above the 0 to 5 display range instead of at 0.
            /// </summary>
            public static readonly IResultType<double> BlockFactorOfSafety =
                new CustomMinMaxConstantResultType<double>("Factor of Safety", "FactorOfSafety", Unit.UnitType.DIMENSIONLESS,
                    p => p.KinematicBlockResults?.FactorOfSafety ?? double.MaxValue,
                    MIN_FS_RANGE_VAL, MAX_FS_RANGE_VAL);

            public static readonly IResultType<double> BlockWeight =
                new ConstantResultType<double>("Weight", "Weight", Unit.UnitType.TYPE_FORCE,
                    p => p.KinematicBlockResults?.Weight ?? BAD_VALUE);

            public static readonly IResultType<double> BlockVolume =
                new ConstantResultType<double>("Volume", "Volume", Unit.UnitType.VOLUME,
                    p => p.KinematicBlockResults?.Volume ?? BAD_VALUE);

            public static readonly IResultType<double> BlockDrivingForce =
                new ConstantResultType<double>("Driving Force", "DrivingForce", Unit.UnitType.TYPE_FORCE,
                    p => p.KinematicBlockResults?.DrivingForce ?? BAD_VALUE);

            public static readonly IResultType<double> BlockResistingForce =
                new ConstantResultType<double>("Resisting Force", "ResistingForce", Unit.UnitType.TYPE_FORCE,
                    p => p.KinematicBlockResults?.ResistingForce ?? BAD_VALUE);

            /// <summary>
            /// The value is the number of sliding joints, so a block sliding on two joints reports
            /// 2; it is 0 when either the results or the joint array is null.
            /// </summary>
            public static readonly IResultType<int> BlockFailureMode =
                new ConstantResultType<int>("Failure Mode", "SlidingJoints", Unit.UnitType.DIMENSIONLESS,
                    p => p.KinematicBlockResults?.SlidingJoints?.Length ?? 0);

            /// <summary>
            /// Falls back to the zero vector when there are no kinematic results or no direction.
            /// </summary>
            public static readonly IResultType<Vector3D> BlockSlidingDirection =
                new ConstantResultType<Vector3D>("Sliding Direction", "SlidingDirection", Unit.UnitType.LENGTH,
                    p => p.KinematicBlockResults?.SlidingDirection ?? new Vector3D(0, 0, 0));

            public static readonly IResultType<double> BlockRequiredSupportPressure =
                new ConstantResultType<double>("Required Support Pressure", "RequiredSupportPressure",
                    Unit.UnitType.PRESSURE, p => p.KinematicBlockResults?.RequiredSupportPressure ?? BAD_VALUE);

            public static readonly IResultType<double> BlockFailedDepth =
                new ConstantResultType<double>("Failure Depth", "FailedDepth", Unit.UnitType.LENGTH,
                    p => p.KinematicBlockResults?.FailedDepth ?? BAD_VALUE);

            public static readonly IResultType<double> BlockExcavationFaceArea =
                new ConstantResultType<double>("Excavation Face Area", "FreeFaceArea", Unit.UnitType.AREA,
                    p => p.KinematicBlockResults?.FreeFaceArea ?? BAD_VALUE);

            /// <summary>
            /// 0 when there are no kinematic results.
            /// </summary>
            public static readonly IResultType<int> FailureIteration =
                    new ConstantResultType<int>("Failure Iteration", "FailureIteration", Unit.UnitType.DIMENSIONLESS,
                        p => p.KinematicBlockResults?.FailureIteration ?? 0);

            #endregion

            #region Probabilistic Result Types

            public static readonly IResultType<double> ProbabilityOfFailure =
                new CustomMinMaxConstantResultType<double>("Probability Of Failure", "ProbabilityOfFailure", Unit.UnitType.DIMENSIONLESS,
                    p => p.KinematicBlockResults?.ProbabilityOfFailure ?? BAD_VALUE,
                    MIN_PROB_FAILURE_RANGE_VAL, MAX_PROB_FAILURE_RANGE_VAL);

            /// <summary>
            /// Uses the same engine name as BlockFactorOfSafety; which extreme GetExtremeVal
            /// returns for a name is decided by StatsResults, keyed by BlockID and that name
            /// string.
            /// </summary>
            public static readonly IResultType<double> BlockMinFactorOfSafety =
                new CustomMinMaxConstantResultType<double>("Min. Factor of Safety", "FactorOfSafety", Unit.UnitType.DIMENSIONLESS,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "FactorOfSafety"),
                    MIN_FS_RANGE_VAL, MAX_FS_RANGE_VAL);

            public static readonly IResultType<double> BlockMaxWeight =
                new ConstantResultType<double>("Max. Weight", "Weight", Unit.UnitType.TYPE_FORCE,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "Weight"));

            public static readonly IResultType<double> BlockMaxRequiredSupportPressure =
                new ConstantResultType<double>("Max. Support Pressure", "RequiredSupportPressure", Unit.UnitType.PRESSURE,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "RequiredSupportPressure"));

            public static readonly IResultType<double> BlockMaxFailedDepth =
                new ConstantResultType<double>("Max. Failure Depth", "FailedDepth", Unit.UnitType.LENGTH,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetExtremeVal(p.BlockID, "FailedDepth"));

            /// <summary>
            /// The count from StatsResults is widened to double; with no StatsResults the total is
            /// 0.
            /// </summary>
            public static readonly IResultType<double> TotalFailed =
                new ConstantResultType<double>("Total Failed", "IsFailing", Unit.UnitType.DIMENSIONLESS,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetNumFailing(p.BlockID));

            public static readonly IResultType<double> TotalRemovable =
                new ConstantResultType<double>("Total Removable", "IsRemovable", Unit.UnitType.DIMENSIONLESS,
                    p => p.StatsResults == null ? BAD_VALUE : p.StatsResults.GetNumRemovable(p.BlockID));

            #endregion
        }

        /// <summary>
        /// Stores a delegate and calls it on each ComputeDataOnResult, with nothing cached, so
        /// every call reads the block's current results; being private, only Results creates
        /// instances.
        /// </summary>
        private class ConstantResultType<T> : ResultType, IResultType<T>
        {
            public delegate T ComputeDataForBlock(ComputedBlock block);

            private readonly ComputeDataForBlock _computeFunction;

            public ConstantResultType(string name, string engineName, Unit.UnitType unitType,
                ComputeDataForBlock computeDataFunction)
                : base(name, engineName, unitType)
            {
                _computeFunction = computeDataFunction;
            }

            public T ComputeDataOnResult(ComputedBlock block)
            {
                return _computeFunction(block);
            }
        }

        /// <summary>
        /// Same as ConstantResultType plus a minimum and maximum set in the constructor and never
        /// changed afterwards.
        /// </summary>
        private class CustomMinMaxConstantResultType<T> : ConstantResultType<T>, ICustomMaxMinResultType
        {
            private double _customMin;
            private double _customMax;

            public CustomMinMaxConstantResultType(string name, string engineName, 
                Unit.UnitType unitType, ComputeDataForBlock computeDataFunction, double customMin, double customMax)
                : base(name, engineName, unitType, computeDataFunction)
            {
                _customMin = customMin;
                _customMax = customMax;
            }

            public double getCustomMax()
            {
                return _customMax;
            }

            public double getCustomMin()
            {
                return _customMin;
            }
        }
    }
}
