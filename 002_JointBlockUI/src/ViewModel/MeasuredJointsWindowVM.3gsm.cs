using Microsoft.Win32;

namespace JointBlock_UI.ViewModel
{
    public partial class MeasuredJointsWindowVM
    {
        /// <summary>
        /// Imports the joints a 3GSM (ShapeMetriX) survey exports as a delimited table (dip, dip direction,
        /// position ...): the columns are mapped in the same importer as a text file's.
        /// </summary>
        private void OnImport3gsm()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "3GSM exports (*.csv, *.txt)|*.csv;*.txt";
            dlg.Multiselect = false;
            if (dlg.ShowDialog().GetValueOrDefault())
                LoadDataFromFile(dlg.FileName);
        }
    }
}
