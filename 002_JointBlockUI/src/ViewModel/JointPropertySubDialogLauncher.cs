using System.Linq;
using System.Reflection;
using System.Windows;
using JointBlock_Model;
using JointBlock_UI.View;
using RFC;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// Opens the sub dialogs of the joint property grids: a joint's material-dependent strengths (kept on OK), the
    /// GSI calculator of a generalized Hoek-Brown strength (editing it in place); the others as the base does.
    /// </summary>
    public class JointPropertySubDialogLauncher : RFCPropertySubDialogLauncher
    {
        public JointPropertySubDialogLauncher(Units units, Window parent, IStagedProject project)
            : base(units, parent, project)
        {
        }

        public override void LaunchSubDialog(PropertyInfo targetProperty, object subTreeRoot, Point? targetPoint = null)
        {
            string dialogName = targetProperty.GetCustomAttribute<SubDialogPropertyAttribute>()?.dialogName;
            if (subTreeRoot is JointData joint && targetProperty.Name == nameof(JointData.isMaterialDependent))
            {
                // The rows are copies, so Cancel leaves the joint's strengths as they were.
                var vm = new JointStrengthMaterialDependentUCVM(_units, joint.Strength, joint.StrengthType,
                    (_project as IMaterialsLibraryProvider)?.MaterialsLibrary?.OfType<PropertyData>().ToList(),
                    joint.materialDependentShearStrengths.Select(m => new MaterialDependentShearStrength(m)).ToList());
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false, _parentWindow);
                if (vm.DialogResult)
                {
                    joint.materialDependentShearStrengths.RemoveAll(m => m.jointStrengthProperties?.GetType() == joint.Strength.GetType());
                    joint.materialDependentShearStrengths.AddRange(vm.materialDependentList.Select(m => m.shearStrength));
                }
            }
            else if (subTreeRoot is GeneralizedHoekBrownStrength ghb && dialogName == "GSICalculator")
                new GSICalculatorWindow_TB(_parentWindow, ghb, _units).ShowDialog();
            else
                base.LaunchSubDialog(targetProperty, subTreeRoot, targetPoint);
        }
    }
}
