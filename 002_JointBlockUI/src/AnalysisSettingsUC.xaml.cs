/*
 * Code-behind for a WPF analysis-settings control, plus a view model that passes three
 * AnalysisSettings fields through to the view. Each setter writes to the model passed to the
 * constructor, then notifies under the view-model property name.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using System.Windows;
using System.Windows.Controls;
namespace JointBlock_UI
{
	public partial class AnalysisSettingsUC: UserControl
    {
        public AnalysisSettingsUC()
        {
            InitializeComponent();
        }
    }

    public class AnalysisSettingsUCVM : ViewModelBase
    {
        /// <summary>
        /// Held so that every setter writes directly into the caller's settings object. No values
        /// are cached here.
        /// </summary>
        private AnalysisSettings data_;
        #region INITS
        public AnalysisSettingsUCVM(Units _units, AnalysisSettings data)
        {
            units = _units;
            data_ = data;
        }

        public Units units { get; private set; }
        
        #endregion INITS

        public double designFOS
        {
            get { return data_.designFOS; }
            set
            {
                data_.designFOS = value;
                NotifyPropertyChanged("designFOS");
            }
        }

        /// <summary>
        /// Maps the model's capitalised SuccessiveFailure field to the lower-case binding name
        /// "successiveFailure", which is also the name passed to NotifyPropertyChanged.
        /// </summary>
        public bool successiveFailure
        {
            get { return data_.SuccessiveFailure; }
            set
            {
                data_.SuccessiveFailure = value;
                NotifyPropertyChanged("successiveFailure");
            }
        }

        public bool is_combined_blocks_on
        {
            get { return data_.is_combined_blocks_on; }
            set
            {
                data_.is_combined_blocks_on = value;
                NotifyPropertyChanged("is_combined_blocks_on");
            }
        }
    }

}
