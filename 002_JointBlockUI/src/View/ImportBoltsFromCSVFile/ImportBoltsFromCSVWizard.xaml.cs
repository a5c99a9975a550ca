/*
 * Hosts a DevExpress wizard window whose DataContext is the import view model passed to the
 * constructor. The wizard's Next and Back events pass the current page index, cast to the view
 * model's step enum, to the view model. If that step fails, or ValidateParameters fails, the
 * handler sets e.Cancel and the page does not change. Finish runs the import, sets the modeless
 * result and closes the window. Cancel defers to the base window. Resizing moves the window so
 * that its centre stays where it was.
 */
using RFC.UserInterface;
using JointBlock_UI.ViewModel.ImportBoltsFromCSVFile;
using System.ComponentModel;
using System.Windows;

namespace JointBlock_UI.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for ImportBoltsFromCSVWizard.xaml
    /// </summary>
    public partial class ImportBoltsFromCSVWizard : ModelessWindow
    {
        public ImportBoltsFromCSVWizard(ImportBoltsFromCSVWizardVM vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        private void WizardNext(object sender, CancelEventArgs e)
        {
            var thisWizard = sender as DevExpress.Xpf.Controls.Wizard;
            // If the sender is not a Wizard, the handler returns without setting e.Cancel, so
            // navigation goes ahead.
            if (thisWizard == null) return;
            int currentIndex = thisWizard.SelectedIndex;
            bool IsSuccess = false;
            if(this.DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                // The page index is cast straight to the enum, so the order of wizard pages must
                // match the enum's numeric values.
                IsSuccess = vm.Next((ImportBoltsFromCSVWizardVM.ImportBoltsFromCSVWizardSteps) currentIndex);
            }

            // ValidateParameters is always evaluated, even when the step has already failed. If
            // the DataContext is not the view model, IsSuccess stays false and every Next is
            // cancelled.
            if (!ValidateParameters() || !IsSuccess)
            {
                switch (currentIndex)
                {
                    // Only page index 1 shows a message; failures on other pages cancel without
                    // telling the user.
                    case 1:
                        MessageBox.Show($"Invalid Column Setup.", "Error", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                        break;
                }
                e.Cancel = true;
                return;
            }
        }

        private void WizardBack(object sender, CancelEventArgs e)
        {
            var thisWizard = sender as DevExpress.Xpf.Controls.Wizard;
            if (thisWizard == null) return;
            int currentIndex = thisWizard.SelectedIndex;
            bool IsSuccess = false;
            if (this.DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                IsSuccess = vm.Back((ImportBoltsFromCSVWizardVM.ImportBoltsFromCSVWizardSteps)currentIndex);
            }

            if (!ValidateParameters() || !IsSuccess)
            {
                e.Cancel = true;
                return;
            }
        }

        private void WizardFinish(object sender, CancelEventArgs e)
        {
            // With any other DataContext, Finish does nothing and is not cancelled.
            if (this.DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                if (!ValidateParameters())
                {
                    e.Cancel = true;
                    return;
                }
                // Import runs before the result is set, so if it throws, ModelessResult stays
                // unset and the window stays open.
                vm.Import();
                ModelessResult = true;
                this.Close();
            }
        }

        private void WizardCancel(object sender, CancelEventArgs e)
        {
            Cancel();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo.HeightChanged)
            {
                // Example: height shrinks from 500 to 400, so Top rises by 50 and the vertical
                // centre stays fixed; growing the window moves Top up by half the increase.
                this.Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            }
            if (sizeInfo.WidthChanged)
            {
                this.Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
            }
        }
    }
}
