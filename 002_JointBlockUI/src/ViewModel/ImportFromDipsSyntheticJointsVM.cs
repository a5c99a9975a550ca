/*
 * Backs the dialog for importing synthetic joint sets from Dips. Each DipsSyntheticJointSet
 * carries one set's weighted and unweighted mean dip, dip direction and Fisher K, plus two names
 * generated from its ID. The resizable view model shows a list of these sets under unit-labelled
 * dip headers and writes the weighting and overwrite choices straight into its model.
 */
using RFC;
using RFC.GenericViewModel;
using System.Collections.Generic;

namespace JointBlock_UI.ViewModel
{
    public class DipsSyntheticJointSet
    {
        public string propertyNameWeighted { get; set; }
        public string propertyNameUnweighted { get; set; }
        public int setID { get; set; }
        public double meanDipUnweighted { get; set; }
        public double meanDipDirectionUnweighted { get; set; }
        public double meanDipWeighted { get; set; }
        public double meanDipDirectionWeighted { get; set; }
        public double fisherKWeighted { get; set; }
        public double fisherKUnweighted { get; set; }

        /// <summary>
        /// Arguments come unweighted first (mdU, mddU, fkU), then weighted. Both names are derived
        /// from the ID once here and are not refreshed if setID changes later.
        /// </summary>
        public DipsSyntheticJointSet(int ID, double mdU, double mddU, double fkU
            , double mdW, double mddW, double fkW)
        {
            setID = ID;
            meanDipUnweighted = mdU;
            meanDipDirectionUnweighted = mddU;
            fisherKUnweighted = fkU;
            meanDipWeighted = mdW;
            meanDipDirectionWeighted = mddW;
            fisherKWeighted = fkW;

            propertyNameWeighted = ConstructName(setID, true);
            propertyNameUnweighted = ConstructName(setID, false);
        }

        private static string ConstructName(int set_id, bool weighted)
        {
            // Weighted names end in "w" and unweighted ones in "m", so set 3 gives "Dips Set 3w"
            // and "Dips Set 3m".
            return string.Format("Dips Set {0}{1}", set_id, (weighted ? "w" : "m"));
        }
    }

    public class ImportFromDipsSyntheticJointsModel
    {
        public bool isWeighted { get; set; }
        public bool isOverwriteExisting { get; set; } = true;
    }

    public class ImportFromDipsSyntheticJointsVM : DialogViewModelBase, IResizableDialogViewModel
    {
        private ImportFromDipsSyntheticJointsModel dataModel_;
        public override string DefaultTitle => "Import Synthetic Joints From Dips";

        public bool isResizable => true;

        public double DialogWidth => 600;

        public double DialogHeight => 500;

        /// <summary>
        /// The list is kept as given, not copied, so the grid shows and edits the caller's objects.
        /// </summary>
        public ImportFromDipsSyntheticJointsVM(ImportFromDipsSyntheticJointsModel dataModel, List<DipsSyntheticJointSet> jointSetList_, Units units)
        {
            dataModel_ = dataModel;
            jointSetList = jointSetList_;

            // Headers are fixed at construction from the long angle label, so a later unit change
            // does not alter them.
            dipHeader = string.Format("Dip ({0})", units.angle(Units.LabelLength.L));
            dipDirectionHeader = string.Format("Dip Direction ({0})", units.angle(Units.LabelLength.L));

        }

        public List<DipsSyntheticJointSet> jointSetList { get; private set; }
        public string dipHeader { get; private set; }
        public string dipDirectionHeader { get; private set; }
        public bool isWeighted 
        { 
            get 
            {
                return dataModel_.isWeighted;
            } 
            set 
            {
                // Both views of the single flag are announced, which keeps the weighted/unweighted
                // pair in step whichever one is bound.
                dataModel_.isWeighted = value;
                NotifyPropertyChanged("isWeighted");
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
                dataModel_.isWeighted = !value;
                NotifyPropertyChanged("isUnweighted");
                NotifyPropertyChanged("isWeighted");
            }
        }
        /// <summary>
        /// Writes through to the model without raising a change notification.
        /// </summary>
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
