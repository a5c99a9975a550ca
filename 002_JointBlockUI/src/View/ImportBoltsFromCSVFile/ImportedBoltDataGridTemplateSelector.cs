/*
 * Chooses a data grid template for an AssignPropertyStagingVM according to its ImportOptionType.
 * The start/end option maps to template A, the start/orientation TRP option to B, and the
 * start/orientation direction vector option to C. Any other item type, or any option value not
 * listed, falls back to DefaultTemplate. The templates are plain settable properties, so one left
 * unassigned yields null.
 */
using RFC.ViewModel.ImportBoltsFromCSVFile;
using RFC.ViewModel.ImportBoltsFromCSVWizardVM;
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI.View.ImportBoltsFromCSVFile
{
    public class ImportedBoltDataGridTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate DataGridTemplateA { get; set; }
        public DataTemplate DataGridTemplateB { get; set; }
        public DataTemplate DataGridTemplateC { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if(item is AssignPropertyStagingVM vm)
            {
                switch (vm.ImportOptionType)
                {
                    case CSVImportOptionType.DEFINE_BY_START_END:
                        return DataGridTemplateA;
                    case CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP:
                        return DataGridTemplateB;
                    case CSVImportOptionType.DEFINE_BY_START_ORIENTATION_DIRECTION_VECTOR:
                        return DataGridTemplateC;
                }
            }
            return DefaultTemplate;
        }
    }
}
