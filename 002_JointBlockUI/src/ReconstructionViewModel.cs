/*
 * Dialog view model that hosts an Eyeshot 3D viewport in a WindowsFormsHost and runs an operation
 * tree built by a pipeline delegate. By default the pipeline chains import, surface reconstruction
 * and extrude-and-cut. The tree is shown through a flattened tree view model whose editors draw
 * into the viewport. Changes to the first unbound tree output refresh the output mesh and prompt
 * WPF to requery commands. Okay is allowed only once the tree is complete and every unbound output
 * holds a value.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using devDept.Eyeshot.Entities;

using Render;
using RFC;
using RFC.GenericViewModel;

using JointBlock_Model;
using CSharpFunctionalExtensions;
using OperationFramework.OperationConstructors;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;
using OperationFrameworkWPF.ViewModel;
using OperationFramework.OperationEvaluationServices;
using OperationFrameworkWPFEyeshot.ViewModel;

#endregion Imports


namespace JointBlock_UI
{
    #region Class OperationViewModel

    public class ReconstructionViewModel : DialogViewModelBase, IOkCancelDialogViewModel, IResizableDialogViewModel
    {
        #region Constructors

        /// <summary>
        /// Shared with EyeshotHandlerDispatch, so operation editors render into this dialog's
        /// viewport.
        /// </summary>
        private BaseViewportLayout viewport_layout;

        /// <summary>
        /// Filled from the first unbound output each time it changes. It stays null until a value
        /// arrives, because GetValueOrDefault yields null for an empty value.
        /// </summary>
        public Mesh output;
        public PointCloud cloud;

        /// <summary>
        /// Captured from the constructing thread, so the view model must be built on the UI thread
        /// for the viewport dispatch to post there.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        private readonly OperationTree tree;

        public override string DefaultTitle => "GalvaTec Import";

        public WindowsFormsHost ViewportLayoutHost { get; }
        /// <summary>
        /// Uses DefaultPipeline as the tree builder.
        /// </summary>
        public ReconstructionViewModel() : this(DefaultPipeline) { }

        public ReconstructionViewModel(Action<OperationTree, TestUsage> pipelineBuilder)
        {
            ViewportLayoutHost = new WindowsFormsHost();

            viewport_layout = new GeneralViewportLayout();
            viewport_layout.ActionList.add<ActivateViewportUnderMouse>(false);
            viewport_layout.ActionList.add<MaximizeViewport>(false);
            viewport_layout.ActionList.add<ResizeLayout>(false);
            Viewport3D item = viewport_layout.add_viewport3d();
            item.InitialView = devDept.Eyeshot.viewType.Top;
            item.DisplayMode = devDept.Eyeshot.displayType.Wireframe;
            // Bit mask that enables every toolbar button except print preview.
            item.toolbar = ButtonType.All & ~ButtonType.PrintPreview;
            item.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;
            item.CoordinateSystemIcon.Visible = true;

            var layout = new Render.GridLayout(1, 1);
            layout.set_item(0, 0, 0, 1, 1);
            viewport_layout.Layout = layout;
            viewport_layout.Rotate.RotationMode = devDept.Eyeshot.rotationType.Turntable;

            ViewportLayoutHost.Child = viewport_layout;

            // Captured before the handler dispatch is built, because that dispatch receives it.
            _syncContext = SynchronizationContext.Current;

            tree = new OperationTree();
            var testUsage = new JointBlock_Model.TestUsage();
            // The builder fills the tree before the flattened view model is created, so that view
            // sees every operation.
            pipelineBuilder(tree, testUsage);
            FlatTreeViewModel = new OperationFlattenedTreeViewModel(tree,
                new EyeshotHandlerDispatch(viewport_layout, _syncContext).ComposeWith(new StandardEditorViewModelDispatch()));

            //some outputs may not be immediately valid, so this connects to the first of the unbound outputs
            ((IChangeTracked)tree.FetchAllUnBoundOutputs().First()).ParameterChanged += () =>
            {
                output = (Mesh)tree.FetchAllUnBoundOutputs().First().Value.GetValueOrDefault();

                // Makes WPF re-run CanExecute so the Okay button reflects the new output.
                CommandManager.InvalidateRequerySuggested();
            };
            FlatTreeViewModel.PropertyChanged += (o, e) =>
            {
                // Only IsComplete changes trigger a requery; other property changes are ignored.
                if (e.PropertyName == nameof(OperationFlattenedTreeViewModel.IsComplete))
                    CommandManager.InvalidateRequerySuggested();
            };
        }

        /// <summary>
        /// PointRGB subclass that adds a normal vector as three float fields. Position and colour
        /// go to the base constructor.
        /// </summary>
        public class PointRGBNormal : devDept.Geometry.PointRGB
        {
            public float nx;
            public float ny;
            public float nz;
            public PointRGBNormal(double x, double y, double z, float nx, float ny, float nz, byte red, byte green, byte blue) : base(x, y, z, red, green, blue)
            {
                this.nx = nx;
                this.ny = ny;
                this.nz = nz;
            }

        }

        private static void DefaultPipeline(OperationTree tree, TestUsage testUsage)
        {
            var importDescrip = tree.AddOperation(testUsage.importFunction);
            var surReconDscrip = tree.AddOperation(testUsage.SurfaceReconstructionPair);

            var extrudeDescrip = tree.AddOperation(testUsage.ExtrudeAndCutPair);

            // Links output param1 of the import to input param1 of surface reconstruction. The
            // next edge links reconstruction to extrude-and-cut, so extrude's output is left
            // unbound.
            tree.AddEdge(importDescrip, testUsage.importFunction.operationDescrition.OutputSet.param1,
            surReconDscrip, testUsage.SurfaceReconstructionPair.operationDescrition.InputSet.param1);
            tree.AddEdge(surReconDscrip, testUsage.SurfaceReconstructionPair.operationDescrition.OutputSet.param1,
            extrudeDescrip, testUsage.ExtrudeAndCutPair.operationDescrition.InputSet.param1);
        }

        public OperationFlattenedTreeViewModel FlatTreeViewModel { get; }

        #endregion Constructors

        public bool isResizable => true;

        public double DialogWidth => 1000;
        public double DialogHeight => 600;

        /// <summary>
        /// Checks in order: tree completeness, then a value on every unbound output, then the base
        /// rule. Any failure returns false.
        /// </summary>
        public override bool CanOkay(object parameter)
        {
            if (!FlatTreeViewModel.IsComplete)
                return false;
            if (!tree.FetchAllUnBoundOutputs().All(x => x.Value.HasValue))
            {
                return false;
            }

            return base.CanOkay(parameter);
        }
        public override void OnOkay(object parameter)
        {
            // Rechecks because state may have changed since the button was enabled. On failure it
            // only requeries and leaves the dialog open.
            if (!CanOkay(parameter))
            {
                CommandManager.InvalidateRequerySuggested();
            }
            else
            {
                base.OnOkay(parameter);
            }

        }

        /// <summary>
        /// Explicit interface members that expose the base class commands.
        /// </summary>
        ICommand IOkCancelDialogViewModel.OkayCommand => OkayCommand;
        ICommand IOkCancelDialogViewModel.CancelCommand => CancelCommand;

        /// <summary>
        /// Re-reads the first unbound output exactly as the constructor's ParameterChanged handler
        /// does.
        /// </summary>
        void UpdateOutput() {
            output = (Mesh)tree.FetchAllUnBoundOutputs().First().Value.GetValueOrDefault();
            CommandManager.InvalidateRequerySuggested();
        }
    }
    #endregion Class OperationViewModel

}
