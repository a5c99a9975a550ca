/*
 * Launches the CSV bolt import wizard and the edit-imported-bolts dialog for a project, guarding
 * each behind an idle project state. While a window is open the project's ActiveOperation is set
 * to a named operation and restored when it closes. A finished import shows either a success
 * message or an error summary, then applies the bolts through the project's undo manager; edits
 * are applied the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RFC;
using RFC.Bolts;
using RFC.ViewModel.ImportBoltsFromCSVFile;
using JointBlock_UI.View.ImportBoltsFromCSVFile;

namespace JointBlock_UI.ViewModel.ImportBoltsFromCSVFile
{
    public static class ImportedBoltsLauncher
    {
        /// <summary>
        /// Import needs an idle project and an external geometry to attach bolts to.
        /// </summary>
        public static bool CanLaunchImportBoltsFromCSVWizard(CAD3DProject proj)
        {
            return proj.ActiveOperation == "Idle"
                && proj.GeomGraph.External != null;
        }

        public static void LaunchCSVImportWizard(Workspace workspace, CAD3DProject proj, System.ComponentModel.ICollectionView boltPropsLibrary, bool isMultiStage = false)
        {
            // Stage and bolt property names must be unique, presumably because CSV rows refer to
            // them by name; the wizard is not opened otherwise.
            if (ContainsAmbiguousStageOrBoltProp(proj.Stages, boltPropsLibrary))
            {
                return;
            }

            // Saved so the Closing handler can put the project back into the state it was in
            // before the wizard.
            var previousActionOperation = proj.ActiveOperation;
            proj.ActiveOperation = "Import Bolts";

            var vm = new ImportBoltsFromCSVWizardVM(proj, boltPropsLibrary, isMultiStage);
            var view = new ImportBoltsFromCSVWizard(vm);
            workspace.AddModelessWindow(proj, view);

            // Runs before the window closes, so the staging preview is removed and the operation
            // restored whether the wizard finished or was cancelled.
            view.Closing += (_, _) =>
            {
                vm.AssignPropertyStagingViewModel?.Previewer?.EndPreview();
                proj.ActiveOperation = previousActionOperation;
            };

            // ModelessResult is true only when the user completed the wizard; cancelling does
            // nothing further.
            view.Closed += (_, _) =>
            {
                if (view.ModelessResult)
                {
                    if (vm.AssignPropertyStagingViewModel != null)
                    {
                        var assignViewModel = vm.AssignPropertyStagingViewModel;
                        int numOfBolts = assignViewModel.DataRows.Count;
                        int numOfValidBolts = assignViewModel.DataRows.Where(e => e.IsRowValid).Count();

                        // With errors, invalid rows are skipped and the valid ones are imported
                        // only after the summary dialog is cleaned up, and only if at least one
                        // row is valid.
                        if (assignViewModel.ErrorMsgList.Any())
                        {
                            ImportSummaryVM importSummaryViewModel = new ImportSummaryVM(numOfBolts, numOfValidBolts, assignViewModel.ErrorMsgList);
                            importSummaryViewModel.OnCleanup += (_, _) =>
                            {
                                if (numOfValidBolts > 0)
                                {
                                    DoImportBoltsFromWizardVM(assignViewModel, proj, proj.Stages, boltPropsLibrary);
                                }
                            };
                            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(importSummaryViewModel, true, false, null);
                        }
                        else if (MessageBox.Show(
                            $"All {numOfBolts} bolts are successfully imported",
                            "Import Success", MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            DoImportBoltsFromWizardVM(assignViewModel, proj, proj.Stages, boltPropsLibrary);
                        }
                    }

                    // Shown whenever the wizard completes, even when no staging view model existed
                    // and nothing was imported.
                    MessageBox.Show("After importing bolts, please use the Snap Imported Bolts feature to ensure bolts are correctly intersecting the external surface.\n\n" +
                        "Snap Imported Bolts can be accessed by selecting the Imported Bolts node in the visibility tree > Support menu > Snap Imported Bolts.", "Recommendation to Snap Bolts",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            };

            view.Show();
        }

        /// <summary>
        /// Editing requires exactly one selected imported-bolt node; zero, several or a null
        /// selection all return false.
        /// </summary>
        public static bool CanLaunchEditImportedBoltsWindow(CAD3DProject proj)
        {
            if (proj.ActiveOperation == "Idle")
            {
                // Can only edit one node at a time.
                var selectedNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes;
                return selectedNodes?.Count(e => e is ImportedBoltGeometryNode) == 1;
            }
            return false;
        }

        /// <summary>
        /// Uses the passed node, or the first selected imported-bolt node when none is given.
        /// </summary>
        public static void LaunchEditImportedBoltsWindow(CAD3DProject proj, System.ComponentModel.ICollectionView boltPropsLibrary, ImportedBoltGeometryNode node = null, bool isMultiStage = false)
        {
            var previousActionOperation = proj.ActiveOperation;
            proj.ActiveOperation = "Edit Imported Bolts";
            node = node ?? GetSelectedNode(proj);
            if (node == null) return;

            // Temporarily set node name editing to false;
            node.CanEditNodeName = false;

            var vm = new EditImportedBoltsViewModel(node, proj, proj.Stages, boltPropsLibrary, isMultiStage);
            // When the dialog is accepted, the new name, previewed bolt entries, bolt data and
            // stages are packed into one undoable action.
            vm.Closing += (_, _) =>
            {
                if (vm.DialogResult)
                {
                    var boltEntries = vm.Previewer.GetBoltEntries();
                    EditSingleImportedBoltsAction editImportedBoltsAction = new EditSingleImportedBoltsAction(node,
                                                                vm.ImportedBoltGeometryNodeName,
                                                                boltEntries,
                                                                vm.SelectedBoltData,
                                                                new StagingSettings(proj.Stages, vm.InstallStage, vm.RemovalStage));
                    proj.UndoRedoManager.DoAction(editImportedBoltsAction);

                    MessageBox.Show("After editing the imported bolts, please use the Snap Imported Bolts feature to ensure bolts are correctly intersecting the external surface.\n\n" +
                        "Snap Imported Bolts can be accessed by selecting the Imported Bolts node in the visibility tree > Support menu > Snap Imported Bolts.", "Recommendation to Snap Bolts",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            };

            // Cleanup restores the operation, removes the preview and re-enables renaming whether
            // or not the edit was accepted.
            vm.OnCleanup += (_, _) =>
            {
                proj.ActiveOperation = previousActionOperation;
                vm.Previewer.EndPreview();
                node.CanEditNodeName = true;
            };

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, false, true, null);
        }

        #region Helpers
        private static ImportedBoltGeometryNode GetSelectedNode(CAD3DProject proj)
        {
            var selectedNode = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.FirstOrDefault(v => v is ImportedBoltGeometryNode) as ImportedBoltGeometryNode;
            if (selectedNode != null) return selectedNode;

            return null;
        }

        /// <summary>
        /// Groups the staging rows by bolt property and applies them as a single undoable import
        /// action; a null property name becomes an empty string.
        /// </summary>
        private static void DoImportBoltsFromWizardVM(AssignPropertyStagingVM wizardVM, CAD3DProject proj, IReadOnlyObservableCollection<Stage> stages, System.ComponentModel.ICollectionView boltPropsLibrary)
        {
            ImportedBoltsGroupsCreator creator = new ImportedBoltsGroupsCreator(wizardVM.ImportOptionType);
            Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> groupedBoltsDictionary = creator.GetBoltsGroupsFromDataRows(wizardVM.DataRows, stages, boltPropsLibrary);
            var importBoltsAction = new ImportBoltsAction(proj.GeomGraph, wizardVM.PropertyName ?? "", groupedBoltsDictionary);
            proj.UndoRedoManager.DoAction(importBoltsAction);
        }

        private static bool ContainsAmbiguousStageOrBoltProp(IEnumerable<Stage> stages, System.Collections.IEnumerable boltPropsLibrary)
        {
            // HashSet.Add returns false for a name already seen, so Any stops at the first
            // duplicate. Example: stages named A, B, A fail on the third. The set is cleared so
            // stage and bolt names are checked separately.
            HashSet<string> hashSet = new HashSet<string>();
            var foundAmbiguousStages = stages.Any(stage => !hashSet.Add(stage.Name));
            hashSet.Clear();
            // Cast throws if any library item is not a BoltDataLE.
            var foundAmbiguousBoltPorps = boltPropsLibrary.Cast<BoltDataLE>().Any(bolt => !hashSet.Add(bolt.Name));

            if (foundAmbiguousStages && foundAmbiguousBoltPorps)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Stages and Bolt Property names.\n" +
                                "Ensure that both Stage and Bolt Property naming are unique across all stages/bolt properties.", "Cannot Import",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (foundAmbiguousStages)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Stages names.\n" +
                                "Ensure that Stage naming is unique across all stages.", "Cannot Import",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (foundAmbiguousBoltPorps)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Bolt Property names.\n" +
                                "Ensure that Bolt Property naming is unique across all bolt properties.", "Cannot Import",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return foundAmbiguousStages || foundAmbiguousBoltPorps;
        }
        #endregion
    }
}
