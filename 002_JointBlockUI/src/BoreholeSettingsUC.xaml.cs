/*
 * Code-behind for a WPF borehole-settings control, plus a view model over RFC.BoreholeSettings
 * that exposes its icons, exterior colour and surface options. Changing the colour builds a new
 * brush, stores it on the settings, and then copies it to every icon through updateIcons. The
 * constructor runs the same copy so the icons start out matching the stored exterior. None of
 * these setters raise change notifications.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace JointBlock_UI
{
	public partial class BoreholeSettingsUC: UserControl
    {
        public BoreholeSettingsUC()
        {
            InitializeComponent();
        }
    }

    public class BoreholeSettingsUCVM : ViewModelBase, ICanRestoreDefaults
    {
        private RFC.BoreholeSettings data_;
        private SurfaceInterpolationMethod _interpolationMode;
        private SurfaceResolutionType _resolutionMode;

        public IconDropDownDataTemplateSelector IDDDataTemplateSelector { get; private set; } = new IconDropDownDataTemplateSelector();
        #region INITS
        public BoreholeSettingsUCVM(RFC.BoreholeSettings data)
        {
            data_ = data;
            // Syncs all icons to the stored exterior brush before the view binds, so the list
            // never shows stale colours.
            updateIcons();
        }
        #endregion INITS

        #region ICONS
        public System.Collections.ObjectModel.ObservableCollection<BoreholeIcon> IconsList { get { return data_.IconsList; } }
        /// <summary>
        /// Assigns the same brush instance to each icon in the settings' list. An empty list leaves
        /// nothing to update.
        /// </summary>
        private void updateIcons()
        {
            foreach (BoreholeIcon icon in IconsList)
            {
                icon.Exterior = data_.Exterior;
            }
        }
        public BoreholeIcon SelectedIcon
        {
            get { return data_.SelectedIcon; }
            // Writes straight to the settings without NotifyPropertyChanged, so other bindings to
            // SelectedIcon are not told of the change by this view model.
            set
            {
                data_.SelectedIcon = value;
            }
        }

        public Color ExteriorColor
        {
            get { return data_.Exterior.Color; }
            set
            {
                // A new SolidColorBrush replaces the old one rather than altering it. updateIcons
                // must then run, or the icons would keep the previous brush.
                data_.Exterior = new SolidColorBrush(value);
                updateIcons();
            }
        }
        public SolidColorBrush Exterior { get; }

        #endregion ICONS

        #region Surface
        public SurfaceInterpolationMethod interpolationMode
        {
            get { return data_.InterpolationMode; }
            set
            {
                data_.InterpolationMode = value;
            }
        }
        public SurfaceResolutionType resolutionMode
        {
            get { return data_.SurfaceResolution; }
            set
            {
                data_.SurfaceResolution = value;
            }
        }
        #endregion Surface
        /// <summary>
        /// Delegates the reset to the settings object with the argument false. The view model
        /// raises no notifications of its own afterwards.
        /// </summary>
        public void restore_defaults()
        {
            this.data_.restore_defaults(false);
        }
    }
    

}
