/*
 * Recomputes the Generalized Hoek-Brown parameters mb, s and a whenever the GSI, mi or disturbance
 * spinners change, and writes them straight into the shared materialStrength object. The window
 * binds to itself, so the spinners and other controls read and write its properties. The pickers
 * behind the GSI, mi and D buttons write their result into materialStrength.GsiParameters. The ICS
 * button edits a clone and copies it back only when that dialog is accepted.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RFC;
using RFC.UserInterface;
using JointBlock_Model;
using DevExpress.Xpf.Editors;

namespace JointBlock_UI.View
{
    public partial class GSICalculatorWindow_TB : ModelessWindow
    {
        public GeneralizedHoekBrownStrength materialStrength { get; set; }
        public Units Units { get; set; }
        /// <summary>
        /// The DataContext is set before InitializeComponent so bindings in the markup resolve
        /// against this window as they are created. The spinners exist only after
        /// InitializeComponent, so the listeners and the first ComputeValues call must follow it.
        /// </summary>
        public GSICalculatorWindow_TB(Window parent, GeneralizedHoekBrownStrength _materialStrength, Units units) : base(parent, true)
        {
            this.materialStrength = _materialStrength;
            this.Units = units;
            this.DataContext = this;
            InitializeComponent();

            //register listeners
            GSISpinner.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(TextBox_TextChanged);
            IRCSpinner.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(TextBox_TextChanged);
            DisturbanceSpinner.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(TextBox_TextChanged);

            //trigger computations in case values change
            ComputeValues();
        }

        /// <summary>
        /// Shared by all three spinners, so a change to any one of them recomputes all three
        /// parameters.
        /// </summary>
        private void TextBox_TextChanged(Object sender, EventArgs e)
        {
            ComputeValues();
        }

        private void ERMMethodChanged(Object sender, EventArgs args)
        {
            ComputeValues();
        }

        private void UpdateEverything(Object sender, EventArgs args)
        {
            ComputeValues();
        }

        private void ComputeValues()
        {
            double GSI, MI, D, ICS;
            GSI = Convert.ToDouble(GSISpinner.Text);
            MI = Convert.ToDouble(IRCSpinner.Text);
            D = Convert.ToDouble(DisturbanceSpinner.Text);
            ICS = Convert.ToDouble(ICSTextbox.Text);


            materialStrength.MbParameter = GeneralizedHoekBrownStrength.computeMB(MI, GSI, D);
            materialStrength.SParameter = GeneralizedHoekBrownStrength.computeS(MI, GSI, D);
            materialStrength.AParameter = GeneralizedHoekBrownStrength.computeA(MI, GSI, D);
        }

        /// <summary>
        /// sel and copy are captured by the Closing lambda, so the original object is overwritten
        /// only if the dialog reports a positive ModelessResult; cancelling leaves materialStrength
        /// untouched.
        /// </summary>
        private void ICSButton(Object sender, EventArgs args)
        {
            GeneralizedHoekBrownStrength sel = materialStrength;
            GeneralizedHoekBrownStrength copy = materialStrength.clone() as GeneralizedHoekBrownStrength;
            //opens a new window to get ICS
            IntactUniaxialCompressiveStrengthWindow intactUniaxialPopup = new IntactUniaxialCompressiveStrengthWindow(this, copy, Units);
            intactUniaxialPopup.Closing += new CancelEventHandler((target, a) => 
            {
                if ((target as IntactUniaxialCompressiveStrengthWindow).ModelessResult)
                {
                    sel.copyFrom(copy);
                }
            });
            intactUniaxialPopup.ShowDialog();
        }

        private void GSIButton(Object sender, EventArgs args)
        {
            // The picker gets the current GSI and its return value is assigned back, so
            // materialStrength takes whatever the launcher returns.
            materialStrength.GsiParameters.GSI = BaseMaterialStrengthPropertySubDialogLauncher.GSIpickerLaunch(materialStrength.GsiParameters.GSI, this);
        }

        private void MiButton(Object sender, EventArgs args)
        {
            materialStrength.GsiParameters.IntactRockConstantMI = BaseMaterialStrengthPropertySubDialogLauncher.MIpickerLaunch(materialStrength.GsiParameters.IntactRockConstantMI, this);
        }

        private void dButton(Object sender, EventArgs args)
        {
            materialStrength.GsiParameters.DisturbanceFactorD = BaseMaterialStrengthPropertySubDialogLauncher.DpickerLaunch(materialStrength.GsiParameters.DisturbanceFactorD, this);
        }

        public override void okayButtonHandler(Object sender, RoutedEventArgs args)
        {
            base.okayButtonHandler(sender, args);
        }
    }
}
