/*
 * A one-dimensional graphable context for block results whose only dimension is a
 * DataTypeDimension keyed by result group and a ulong data code. The constructor starts it at
 * ulong.MaxValue, which matches none of the plot codes in SolveTorCharting, so the label stays
 * empty until the dimension's code is changed. Dimensions are compared for equality only by group
 * and code.
 */
using System;
using System.Collections.Generic;
using RFC;
using BlockKinematicEngine;

namespace SolveTor
{
    public class SolveTorLocalEvaluationContext : IGraphableEvaluationContext
    {
        #region Public Constructors

        public SolveTorLocalEvaluationContext(SolveTorProject proj, SolveTorChartSetupModel rcm_=null)
        {
            SolveTorProj = proj;

            DataType = new DataTypeDimension(proj, Results.ResultGroup.BLOCKS, ulong.MaxValue);

            rcm = rcm_;
        }
        public SolveTorChartSetupModel rcm { get; set; }
        #endregion Public Constructors

        #region Public Properties

        public DataTypeDimension DataType { get; private set; }
        public SolveTorProject SolveTorProj { get; private set; }

        // Dimensions of the context (independent variables)
        public IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get
            {
                // A fresh list is built on each read, sized by NumDimensions.
                return new List<IGraphableEvaluationContextDimension>(NumDimensions)
                {
                    DataType
                };
            }
        }

        public int NumDimensions => 1;

        /// <summary>
        /// Any index returns the single dimension; the index is not range-checked.
        /// </summary>
        public IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            return DataType;
        }

        #endregion Public Properties

        #region IGraphableEvaluationContext Methods

        public string Label => DataType.Label;

        public string ChartTitle => string.Empty;

        #region Data Type Dimension

        public class DataTypeDimension : IGraphableEvaluationContextDimension, IEquatable<IGraphableEvaluationContextDimension>
        {
            public DataTypeDimension(RFC.Project proj, Results.ResultGroup group, ulong dataType)
            {
                SolveTorProj = proj as SolveTorProject;
                DataType = dataType;
                ResultsGroup = group;
            }

            public SolveTorProject SolveTorProj { get; private set; }

            public Results.ResultGroup ResultsGroup { get; set; }

            public ulong DataType { get; set; }

            /// <summary>
            /// Throws if the dimension was built with something other than a SolveTorProject,
            /// because SolveTorProj is then null.
            /// </summary>
            public string Label => SolveTorCharting.chartingDataTypeToName(this,
                SolveTorProj.Units, true);

            /// <summary>
            /// Always empty whatever the arguments, so SolveTorCharting.FilterByUnits matches these
            /// dimensions only against an empty filter.
            /// </summary>
            public string getUnits(bool includeBrackets = false, Units.LabelLength labelLength = Units.LabelLength.LONG)
            {
                return string.Empty;
            }

            /// <summary>
            /// Only another DataTypeDimension can be equal; the project is not compared, so
            /// dimensions from two projects with the same group and code are equal.
            /// </summary>
            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                var rVal = false;
                DataTypeDimension otherCasted = other as DataTypeDimension;
                if (otherCasted != null)
                {
                    rVal = ResultsGroup == otherCasted.ResultsGroup && DataType == otherCasted.DataType;
                }
                return rVal;
            }

            public override bool Equals(object obj)
            {
                // Requires exactly the same runtime type, then defers to the interface Equals.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                DataTypeDimension objCasted = (DataTypeDimension)obj;
                return Equals(objCasted);
            }

            /// <summary>
            /// Null on either side falls back to Object.Equals, so two nulls are equal and a single
            /// null is not; otherwise DataTypeDimension.Equals decides.
            /// </summary>
            public static bool operator ==(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if (((object)v1 == null) || ((object)v2 == null))
                    return Object.Equals(v1, v2);

                return v1.Equals(v2);
            }

            public static bool operator !=(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if (((object)v1 == null) || ((object)v2 == null))
                    return !Object.Equals(v1, v2);

                return !v1.Equals(v2);
            }

            public override int GetHashCode()
            {
                // Built from the same two fields that Equals compares, so equal dimensions share a
                // hash code.
                return 17 * ResultsGroup.GetHashCode() + 23 * DataType.GetHashCode();
            }
        };

        #endregion Data Type Dimension

        #endregion IGraphableEvaluationContext Methods
    }
}
