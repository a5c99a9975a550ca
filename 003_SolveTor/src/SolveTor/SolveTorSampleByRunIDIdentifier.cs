/*
 * Identifies a sample by run index alone: the label is the index as text, and it reports no
 * supplementary info, returning empty strings for any index.
 */
using RFC;

namespace SolveTor
{
    public class SolveTorSampleByRunIDIdentifier : IGraphableSampleIdentifier
    {
        #region Protected Fields

        protected int run_index;

        #endregion Protected Fields

        #region Public Constructors

        public SolveTorSampleByRunIDIdentifier(int run_index)
        {
            this.run_index = run_index;
        }

        #endregion Public Constructors

        #region Public Properties

        public string ValueTypeLabel { get { return $"{run_index}"; } }
        /// <summary>
        /// Has no setter or initializer, so it keeps its type's default value.
        /// </summary>
        public GraphableDataValue DataValue { get; }

        #endregion Public Properties

        #region Public Methods

        public int NumSupplementaryInfo => 0;

        public string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex)
        {
            return "";
        }

        public string getSupplementaryInfoValue(int supplementaryInfoIndex)
        {
            return "";
        }

        #endregion Public Methods
    }
}
