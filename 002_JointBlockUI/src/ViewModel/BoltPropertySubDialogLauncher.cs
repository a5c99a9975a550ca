/*
 * Opens sub-dialogs for bolt property editing through the RFC property sub-dialog launcher base,
 * holding the bolt data and materials library provider passed at construction. LaunchSubDialog
 * acts only for a property named MaterialDependent, showing the pull-out strengths window modally
 * over the parent window.
 */
using System.Reflection;
using System.Windows;
using JointBlock_Model;
using RFC;

namespace JointBlock_UI.ViewModel
{
    public class BoltPropertySubDialogLauncher : RFCPropertySubDialogLauncher
    {
        private BlockJointBoltData _backingClass;

        private IMaterialsLibraryProvider _materialsLibraryProvider;

        

        public BoltPropertySubDialogLauncher(Window parent, CAD3DProject project, BlockJointBoltData boltData, IMaterialsLibraryProvider materialsLibraryProvider)
            : base(project.Units, parent, project)
        {
            _backingClass = boltData;
            _materialsLibraryProvider = materialsLibraryProvider;
        }

        public override void LaunchSubDialog(PropertyInfo targetProperty, object subTreeRoot, Point? targetPoint = null)
        {
            // Without a parent supplied, the application's main window becomes the owner of the
            // modal dialog.
            if (_parentWindow == null)
            {
                _parentWindow = Application.Current.MainWindow;
            }

            Bolt boltData = _backingClass.GetBolt(_backingClass.BoltType);

            if (targetProperty.Name == "MaterialDependent")
            {
                var preview = new JointBlock_UI.View.BoltPulloutStrengthsWindow(_parentWindow, _project.GetUnits(),
                    _materialsLibraryProvider, _backingClass); // Launch subdialog with the material dependent parameters
                preview.ShowDialog();
            }
        }
    }
}
