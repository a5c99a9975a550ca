/*
 * Exposes a StatisticsSettings object to the view as bindable properties. Each setter writes
 * straight into the settings instance and then raises a change notification. UI edits therefore
 * reach any other holder of the same object without a separate save step. Values are stored as
 * given, with no range check on the sample count.
 */
using JointBlock_Model;
using RFC.GenericViewModel;
namespace JointBlock_UI
{
    public class StatisticsSettingsUCVM : ViewModelBase
    {
        /// <summary>
        /// Held by reference and never replaced after construction.
        /// </summary>
        StatisticsSettings stats_;
        public StatisticsSettingsUCVM(StatisticsSettings stats)
        {
            stats_ = stats;
        }

        public StatisticsSettings.SamplingMethod selectedSamplingMethod
        {
            get => stats_.samplingMethod;
            set
            {
                stats_.samplingMethod = value;
                NotifyPropertyChanged(nameof(selectedSamplingMethod));
            }
        }

        public int numberOfSamples
        {
            get => stats_.num_samples;
            set
            {
                stats_.num_samples = value;
                NotifyPropertyChanged(nameof(numberOfSamples));
            }
        }

        public bool isProbabilistic
        {
            get => stats_.is_probabilistic;
            set
            {
                stats_.is_probabilistic = value;
                NotifyPropertyChanged(nameof(isProbabilistic));
            }
        }

        public StatisticsSettings.SamplingMethod selectedSyntheticJointsSamplingMethod
        {
            get => stats_.syntheticJointsSamplingMethod;
            set
            {
                stats_.syntheticJointsSamplingMethod = value;
                NotifyPropertyChanged(nameof(selectedSyntheticJointsSamplingMethod));
            }
        }
    }
}
