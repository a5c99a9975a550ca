using System.Collections.Generic;
using RFC;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Joint-Block specific load addition override
    /// </summary>
    public class JointBlockAddLoadToSelectedModel : AddLoadToSelectedModel
    {
        /// <summary>
        /// This holds the staged flag from the UI that is passed in at construction.
        /// </summary>
        private bool _isStaged;


        /// <summary>
        /// Add Load Override
        /// </summary>
        /// <param name="project"></param>
        /// <param name="lc"></param>
        /// <param name="gravityDirection"></param>
        /// <param name="isStaged"></param>
        /// <param name="edited_subents"></param>
        public JointBlockAddLoadToSelectedModel(CAD3DProject project, JointBlockLoadConditionsBase lc, IGravityDirection gravityDirection, bool isStaged, List<EntityPiece> edited_subents = null) : base(project, lc, gravityDirection, null, edited_subents)
        {
            _isStaged = isStaged;
        }

        /// <summary>
        /// Overriden load addition method, mark load type
        /// </summary>
        public override void AddLoadTypes()
        {
            // A joint-block load always carries both the block-load type and the joint normal
            // stiffness type.
            LoadTypes = new List<RFC.LoadConditions.LoadType> { RFC.LoadConditions.LoadType.BLOCK_LOAD, RFC.LoadConditions.LoadType.JOINT_NORMAL_STIFFNESS };
        }

        /// <summary>
        /// Getter for current staged setting from UI to assign load condition to grpah nodes if staged
        /// </summary>
        public override bool IsProjectStaged { get { return _isStaged; } }
    }
}
