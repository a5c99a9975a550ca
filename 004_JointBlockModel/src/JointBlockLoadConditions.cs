/*
 * Joint block load conditions that add nothing to the base class except a Clone that keeps this
 * concrete type.
 */
using RFC;

namespace JointBlock_Model
{
    public class JointBlockLoadConditions : JointBlockLoadConditionsBase
    {


        public JointBlockLoadConditions(IStagedProject project, string name, LoadConditions.LoadAttachmentType attachment) : base(project, name, attachment)
        {
        }
        public JointBlockLoadConditions(IStagedProject project) : base(project)
            {

            }
        public JointBlockLoadConditions(LoadConditions other, IStagedProject project) : base(other, project)
        {

        }


        /// <summary>
        /// Copies through the copy constructor, keeping the same staged project.
        /// </summary>
        public override  object Clone() {
            return new JointBlockLoadConditions(this, this.StagedProject);
        
        }
    }
}
