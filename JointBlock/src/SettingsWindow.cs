using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JointBlock_Model;
using JointBlock_UI;
using RFC;
using RFC.UserInterface;
using SolveTor;

namespace JointBlock
{
    /// <summary>
    /// The project settings: a page per group of AnalysisSettings (the control it names, with its view model)
    /// over a copy of the project's settings; Okay copies them into the project's, a change of units converting the
    /// project's values (and the edited groundwater settings) into the new units.
    /// </summary>
    public class SettingsWindow : ModelessWindow
    {
        private readonly SolveTorProject _project;
        private readonly TabControl _tabs = new TabControl { Margin = new Thickness(4) };
        private StageEditorViewModel _stageEditor;

        public SettingsWindow(Window parent, SolveTorProject project, string header) : base(parent, true)
        {
            _project = project;
            Title = "Project Settings";
            Width = 620;
            Height = 560;
            Settings = new AnalysisSettings(project.AnalysisSetting, new Units());
            foreach (PropertyListItemGroup group in Settings.GetPropertyListGroups(project))
            {
                Type type = Type.GetType(group.ControlTypeName);
                object vm = group.Data ?? ViewModelFor(type?.Name);
                if (type == null || vm == null)
                    continue;
                var view = (FrameworkElement)Activator.CreateInstance(type);
                view.DataContext = vm;
                var page = new TabItem { Header = group.Header, Content = new ScrollViewer { Content = view } };
                _tabs.Items.Add(page);
                if (group.Header == header)
                    _tabs.SelectedItem = page;
            }

            var buttons = DialogParts.OkCancel(this);
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(_tabs);
            Content = root;
        }

        /// <summary>The edited copy of the project's settings.</summary>
        public AnalysisSettings Settings { get; }

        public override void Okay()
        {
            if (!ValidateParameters())
                return;
            var oldUnits = new Units { Unit_System = _project.GetUnits().Unit_System };
            if (oldUnits.Unit_System != Settings.Units.Unit_System)
            {
                Settings.gwSettings.ConvertToUnit(oldUnits, Settings.Units);
                _project.ConvertToUnit(oldUnits, Settings.Units);
                _project.functionLibrary.ConvertToUnit(oldUnits, Settings.Units);
                // The actions done hold their values in the units before: undone or redone, they would put them back unconverted.
                _project.UndoRedoManager.UndoStack.Clear();
                _project.UndoRedoManager.RedoStack.Clear();
            }
            _project.AnalysisSetting.copyFrom(Settings);
            MainWindow.InvalidateResults(_project);
            if (_stageEditor != null)
                ApplyStages(_stageEditor.Stages.Select(s => s._stage).ToList());
            base.Okay();
        }

        /// <summary>
        /// The edited stages (copies of the project's, same UIDs) into the project, in their order, as one undoable
        /// action: kept ones renamed, new ones inserted where they stand, removed ones dropped, and what was staged
        /// at a removed stage moved by 003's StageAdjuster. Nothing is done when the stages are unchanged.
        /// </summary>
        private void ApplyStages(System.Collections.Generic.IList<Stage> edited)
        {
            if (edited.Select(s => (s.UID, s.Name)).SequenceEqual(_project.Stages.Select(s => (s.UID, s.Name))))
                return;
            var action = new SetStagesAction(_project, edited);
            AlroRio.StageAdjuster.GetHandleStageChangedPreAndPostActions(_project, out var preActions, out var postActions);
            action.PreActions.AddRange(preActions);
            action.PostActions.AddRange(postActions);
            _project.UndoRedoManager.DoAction(action);
        }

        /// <summary>The view model of a settings control, over the edited copy.</summary>
        private object ViewModelFor(string controlName)
        {
            switch (controlName)
            {
                case nameof(UnitsUC): return new UnitsUCVM(Settings.Units);
                case nameof(AnalysisSettingsUC): return new AnalysisSettingsUCVM(Settings.Units, Settings);
                case nameof(StatisticsSettingsUC): return new StatisticsSettingsUCVM(Settings.statsSettings);
                case nameof(GroundwaterSettingsUC): return new GroundwaterSettingsUCVM(Settings.Units, Settings.gwSettings);
                case nameof(GeometrySettingsUC): return new GeometrySettingsUCVM(_project.geometrySettings, Settings.Units);
                case nameof(AdvancedSettingsUC): return new AdvancedSettingsUCVM(Settings.Units, Settings);
                case nameof(DesignStandardUC): return new DesignStandardUCVM(Settings.designStandardSettings, Settings.Units, _project.Title);
                case nameof(StageEditorControl): return _stageEditor = new StageEditorViewModel(_project.Stages.Select(s => new Stage(s.Name, s.UID)).ToList());
                default: return null;
            }
        }
    }
}
