/*
 * Dialog view model for a single seed that reads and writes the seed inside the stats settings it
 * was given, so changes reach the caller's settings at once.
 */
using JointBlock_Model.Model;
using RFC.GenericViewModel;

namespace JointBlock_UI.ViewModel
{
    public class EditRandomSeedUCVM : DialogViewModelBase
    {
        private SyntheticJointStatsSettings statsSettings_;


        public override string DefaultTitle
        {
            get { return "Edit Random Seed"; }
        }

        public EditRandomSeedUCVM(SyntheticJointStatsSettings statsSettings)
        {
            statsSettings_ = statsSettings;
        }

        public int randomSeed
        {
            get { return statsSettings_.engineStatsSettings.PseudorandomSeed; }
            // Writes straight through; no copy is kept here to restore on cancel.
            set { statsSettings_.engineStatsSettings.PseudorandomSeed = value; NotifyPropertyChanged("randomSeed");}
        }
        
         

    }
}
