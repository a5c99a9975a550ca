using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// The model behind the load wizard: the project, the load being placed, gravity, the wizard's
    /// parameters and the pieces picked; subclasses say which load types the load carries.
    /// </summary>
    public partial class AddLoadToSelectedModel
    {
        public AddLoadToSelectedModel(CAD3DProject project, LoadConditions lc, IGravityDirection gravityDirection,
            BCApplicationWizardParameters params_, List<EntityPiece> edited_subents = null)
        {
            Project = project;
            LoadPropertyData = lc;
            GravityDirection = gravityDirection;
            Parameters = params_ ?? new BCApplicationWizardParameters();
            EditedSubents = edited_subents ?? new List<EntityPiece>();
            AddLoadTypes();
        }

        public CAD3DProject Project { get; }
        public LoadConditions LoadPropertyData { get; }
        public IGravityDirection GravityDirection { get; }
        public BCApplicationWizardParameters Parameters { get; }
        public List<EntityPiece> EditedSubents { get; }

        /// <summary>The load types the placed load carries.</summary>
        public List<LoadConditions.LoadType> LoadTypes { get; protected set; } = new List<LoadConditions.LoadType>();

        public virtual void AddLoadTypes() { }

        /// <summary>True when the load is applied per stage.</summary>
        public virtual bool IsProjectStaged => false;
    }
}
