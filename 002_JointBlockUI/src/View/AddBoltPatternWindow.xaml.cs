namespace JointBlock_UI.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using devDept.Eyeshot.Entities;
    using JointBlock_UI.ViewModel;
    using RFC;

    /// <summary>
    /// The bolt pattern wizard's window: it shows the view model, previews the outline and the
    /// pattern's points in the graph's temporary geometry, and closes when the view model asks.
    /// </summary>
    public partial class AddBoltPatternWindow : Window
    {
        private readonly CAD3DGraph _graph;

        public AddBoltPatternWindow(AddBoltPatternUCVM viewModel, Window owner, CAD3DGraph graph)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            Owner = owner;
            _graph = graph;
            viewModel.Closing += (s, e) => Close();
            viewModel.PropertyChanged += (s, e) => UpdatePreview();
            UpdatePreview();
        }

        public AddBoltPatternUCVM ViewModel { get; }

        /// <summary>The outline and a point per bolt of the pattern, shown until the window closes.</summary>
        private void UpdatePreview()
        {
            if (_graph == null)
                return;
            var preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
            if (ViewModel.params_.BlankEntity != null)
                preview.Add(Tuple.Create(ViewModel.params_.BlankEntity, "", (PropertyData)null, (LabelModel)null));
            preview.AddRange(ViewModel.bolt_preview_points.Select(p => Tuple.Create((Entity)new devDept.Eyeshot.Entities.Point(p), "", (PropertyData)null, (LabelModel)null)));
            _graph.TemporaryGeom.SetPreview(preview);
        }
    }
}
