/*
 * Code-behind for a WPF geometry-settings control, plus a view model exposing a GeometrySettings
 * object and units for binding. Its restore_defaults passes the reset straight to that object.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using System.Windows.Controls;



namespace JointBlock_UI
{
	public partial class GeometrySettingsUC: UserControl
    {
        public GeometrySettingsUC()
        {
            InitializeComponent();
        }
    }

    public class GeometrySettingsUCVM : ViewModelBase, ICanRestoreDefaults
    {
        private GeometrySettings gs_;
        private Units units_;
        #region INITS
        public GeometrySettingsUCVM(GeometrySettings gs, Units us)
        {
            gs_ = gs;
            units_ = us;
        }
        #endregion INITS

        /// <summary>
        /// The view binds through to the settings object itself rather than to wrapped properties,
        /// so this view model raises no notifications.
        /// </summary>
        public GeometrySettings geometry_settings { get { return gs_; } }

        public Units units { get { return units_; } }

        public void restore_defaults()
        {
            gs_.restoreDefaults();
        }
    }
}
