/*
 * Code-behind for the stage editor. Toolbar clicks read the grid's selected row indices and pass
 * insert or remove requests to the StageEditorViewModel held in DataContext. After an insert, the
 * grid is refreshed and the new row is selected. Removals go through RemoveStage, which refuses to
 * drop below one stage.
 */
using RFC.UserInterface;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JointBlock_UI
{
    /// <summary>
    /// Interaction logic for StageEditorControl.xaml
    /// </summary>
    public partial class StageEditorControl : UserControl
    {
        public StageEditorControl()
        {
            InitializeComponent();
        }

        private void InsertAboveClicked(object sender, RoutedEventArgs e)
        {
            var targetIndex = 0;
            var indices = StagesGrid.GetSelectedRows();
            // With no selection the stage is inserted at the top; otherwise it goes above the
            // first selected row, e.g. rows 3 and 5 selected gives index 3.
            if (indices != null && indices.Any()) { targetIndex = indices.Min(); }
            (DataContext as StageEditorViewModel).AddStage(targetIndex);

            StagesGrid.Items.Refresh();
            StagesGrid.SelectedIndex = targetIndex;
        }

        private void InsertBelowClicked(object sender, RoutedEventArgs e)
        {
            var targetStage = (DataContext as StageEditorViewModel).Stages.Count;
            var indices = StagesGrid.GetSelectedRows();
            // The default is after the last stage; rows 3 and 5 selected inserts at 6.
            if (indices != null && indices.Any()) { targetStage = indices.Max() + 1; }
            (DataContext as StageEditorViewModel).AddStage(targetStage);
            StagesGrid.Items.Refresh();
            StagesGrid.SelectedIndex = targetStage;
        }

        private void RemoveClicked(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the last stage is removed.
            var indicesToRemove = new List<int> { (DataContext as StageEditorViewModel).Stages.Count - 1 };
            var indices = StagesGrid.GetSelectedRows();
            if (indices != null && indices.Any()) { indicesToRemove = indices; }
            // Removing from the highest index down keeps the lower indices still queued valid,
            // e.g. {1, 4} removes 4 and then 1.
            foreach (var index in indicesToRemove.OrderByDescending(i => i).ToList())
            {
                (DataContext as StageEditorViewModel).RemoveStage(index);
            }
        }
    }
}
