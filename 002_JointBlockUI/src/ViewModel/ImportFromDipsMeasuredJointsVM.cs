/*
 * Backs the "Import From Dips" dialog for measured joints. The model holds the chosen plane
 * source, a weighting flag and an overwrite flag that starts true. The dialog view model reads and
 * writes those fields directly and raises change notifications so dependent bindings refresh. The
 * weighting flag is exposed as two complementary booleans, suited to a pair of radio buttons.
 */
using RFC;
using RFC.GenericViewModel;

namespace JointBlock_UI.ViewModel
{
    public class ImportFromDipsMeasuredJointsModel
    {
        public enum ImportPlaneOption
        {
            /// <summary>
            /// Each option carries a display text and a second label through the attribute.
            /// </summary>
            [DescriptionWithFileLabel("Grid Data", "GridData")]
            GRID_DATA_PLANES,
            [DescriptionWithFileLabel("User Planes", "UserPlanes")]
            USER_PLANES,
            [DescriptionWithFileLabel("Mean Set Planes", "MeanSetPlanes")]
            MEAN_SET_PLANES
        }

        public ImportPlaneOption importPlaneOption { get; set; }
        public bool isWeighted { get; set; }
        public bool isOverwriteExisting { get; set; } = true;
    }

    public class ImportFromDipsMeasuredJointsVM : DialogViewModelBase
    {
        /// <summary>
        /// The dialog edits this object in place, so any other holder of the same model object sees
        /// the values set here.
        /// </summary>
        private ImportFromDipsMeasuredJointsModel dataModel_;

        public override string DefaultTitle => "Import From Dips";

        public ImportFromDipsMeasuredJointsVM(ImportFromDipsMeasuredJointsModel dataModel)
        {
            dataModel_ = dataModel;
        }

        public ImportFromDipsMeasuredJointsModel.ImportPlaneOption selectedImportPlaneOption
        {
            get
            {
                return dataModel_.importPlaneOption;
            }
            set 
            {
                dataModel_.importPlaneOption = value;
                // isMeanSetPlanes is derived from the option, so it is re-announced here together
                // with both weight flags.
                NotifyPropertyChanged("selectedImportPlaneOption");
                NotifyPropertyChanged("isMeanSetPlanes");
                NotifyPropertyChanged("isWeighted");
                NotifyPropertyChanged("isUnweighted");
            }
        }

        public bool isMeanSetPlanes
        {
            get
            {
                return dataModel_.importPlaneOption == ImportFromDipsMeasuredJointsModel.ImportPlaneOption.MEAN_SET_PLANES;
            }
        }

        public bool isWeighted
        {
            get
            {
                return dataModel_.isWeighted;
            }
            set
            {
                dataModel_.isWeighted = value;
                NotifyPropertyChanged("isUnweighted");
            }
        }

        public bool isUnweighted
        {
            get
            {
                return !dataModel_.isWeighted;
            }
            set
            {
                // Stores the inverse, so setting isUnweighted to true clears isWeighted; only the
                // partner property is announced.
                dataModel_.isWeighted = !value;
                NotifyPropertyChanged("isWeighted");
            }
        }

        public bool isOverwriteExisting
        {
            get
            {
                return dataModel_.isOverwriteExisting;
            }
            set
            {
                dataModel_.isOverwriteExisting = value;
            }
        }
    }
}
