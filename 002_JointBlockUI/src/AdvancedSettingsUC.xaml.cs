/*
 * Code-behind for a WPF settings control, plus a view model that binds to advanced analysis
 * settings. Each property reads and writes one field of the AnalysisSettings instance passed to
 * the constructor, so edits land in that object straight away. After each write, the setter raises
 * a change notification under the view-model property name. For two properties that name differs
 * from the model field.
 */
#region
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using System.Windows;
using System.Windows.Controls;
#endregion

namespace JointBlock_UI
{
	public partial class AdvancedSettingsUC: UserControl
    {
        public AdvancedSettingsUC()
        {
            InitializeComponent();
        }
    }

    public class AdvancedSettingsUCVM : ViewModelBase
    {
        /// <summary>
        /// The model whose fields the properties below read and write. No range or validity check
        /// is made on any value written.
        /// </summary>
        private AnalysisSettings data_;
        #region INITS
        public AdvancedSettingsUCVM(Units _units, AnalysisSettings data)
        {
            units = _units;
            data_ = data;
        }

        public Units units { get; private set; }
        
        #endregion INITS

        #region Analysis Settings
        public AnalysisSettings.BlockFeaturePreservation blockFeaturePreservation
        {
            get { return data_.blockFeaturePreservation; }
            set
            {
                data_.blockFeaturePreservation = value;
                NotifyPropertyChanged("blockFeaturePreservation");
            }
        }

        /// <summary>
        /// The view model exposes the model field numDisc under the name numDiscretizations, and
        /// the notification uses that name. Bindings must target numDiscretizations.
        /// </summary>
        public int numDiscretizations
        {
            get { return data_.numDisc; }
            set
            {
                data_.numDisc = value;
                NotifyPropertyChanged("numDiscretizations");
            }
        }

        /// <summary>
        /// The notification name "mergeTolerance" differs from the model field blockMergeTolerance,
        /// so only the view-model name is observable.
        /// </summary>
        public double mergeTolerance
        {
            get { return data_.blockMergeTolerance; }
            set
            {
                data_.blockMergeTolerance = value;
                NotifyPropertyChanged("mergeTolerance");
            }
        }

        public double minBlockVolume
        {
            get { return data_.minBlockVolume; }
            set
            {
                data_.minBlockVolume = value;
                NotifyPropertyChanged("minBlockVolume");
            }
        }

        public double boltSnapTolerancePercentage
        {
            get { return data_.boltSnapTolerancePercentage; }
            set
            {
                data_.boltSnapTolerancePercentage = value;
                NotifyPropertyChanged("boltSnapTolerancePercentage");
            }
        }
        #endregion Analysis Settings


    }
    
}
