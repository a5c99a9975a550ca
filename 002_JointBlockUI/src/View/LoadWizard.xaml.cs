/*
 * Runs a modeless dialog that defines a load, support pressure or shotcrete region on the project
 * geometry and previews it twice: in the main CAD viewport and in an embedded 2D Eyeshot viewport
 * drawn in U/V coordinates. The constructor builds or adopts the load conditions, application
 * parameters and staging duration, then sets itself as DataContext so the XAML binds straight to
 * its properties. Most grid, combo and button handlers end in updatePreview, which redraws both
 * viewports and, through UpdateLabels, rebuilds the vertex labels and the dic/back_dic maps that
 * tie labels to grid rows. Move and rotate modes follow the mouse in the main viewport, shrink the
 * window and hold back the normal preview while active. Okay writes the edited orientation and
 * polygon vertices back into load_prop and load_points, and Subscribe and Unsubscribe must stay
 * paired over the window's life.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using RFC;
using RFC.UserInterface;
using JointBlock_Model;
using DevExpress.Xpf.Grid;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using Render;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Form = System.Windows.Forms.Form;
using Color = System.Drawing.Color;
using Orientation = RFC.LinearDirection;

namespace JointBlock_UI.View {
    /// <summary>
    /// Interaction logic for LoadWizard.xaml
    /// </summary>
    public partial class LoadWizard : ModelessGeometryWindow {
        /// <summary>
        /// Window heights in device-independent pixels for the two layouts: the short one is used
        /// while the user drags in the main viewport to move or rotate, the tall one for normal
        /// editing. Both the animations and MinHeight use these values.
        /// </summary>
        private int collapsed_height = 130;
        private int expanded_height = 522;
        /// <summary>
        /// While true, updatePreview returns at once. It is set around InitializeComponent and
        /// around the property notifications after the grow animation, so handlers fired by
        /// bindings during those steps do not redraw half-initialised geometry.
        /// </summary>
        private bool _skipPreview;
        /// <summary>
        /// Backing fields of viewport_translate and viewport_rotate. They are public, and the
        /// constructor writes them directly after the properties, so the values can be set without
        /// running the resize logic.
        /// </summary>
        public bool viewport_translate_;
        public bool viewport_rotate_;
        public CADDocumentViewModel view_model;
        public List<BCPoint> load_points;
        private Workspace workspace;
        /// <summary>
        /// Helper used to centre the application shape on the project geometry for a given view
        /// direction; the constructor and the view and application handlers call getCenter to reset
        /// params_.translation.
        /// </summary>
        ObjectTransformations ot = new ObjectTransformations();
        private Render.GeneralViewportLayout _viewport_layout = null;
        private Render.Viewport3D _viewport = null;
        System.Drawing.Font font_material_name = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Bold);
        Color textColor = ThemeControl.GetViewportColor("NodeTextColor");
        Color outtextColor = ThemeControl.GetViewportColor("ViewCubeText");
        /// <summary>
        /// Rows collected by the cut and copy handlers from the point grid's selection; the cut
        /// handler then removes exactly these rows from the point collection.
        /// </summary>
        List<BCPoint> tmp_points = new();
        /// <summary>
        /// Becomes true only in the Loaded handler. Until then updatePreview does nothing, and the
        /// application and projection handlers skip recentring, so combo-box selections made while
        /// the XAML loads do not overwrite the stored parameters.
        /// </summary>
        bool ui_loading_done = false;
        /// <summary>
        /// Maps each selectable vertex label in the 2D viewport to its row index in
        /// load_point_magnitudes, so clicking a label can scroll to and focus the matching grid
        /// row. Rebuilt, together with dic, on every UpdateLabels call.
        /// </summary>
        Dictionary<TextLabelWithOffset, int> back_dic = null;
        /// <summary>
        /// Maps a grid row's BCPoint to the vertex label drawn for it, so focus changes in the
        /// magnitude cells can recolour and retext the right label. Only filled for rows that get
        /// selectable labels.
        /// </summary>
        Dictionary<BCPoint, TextLabelWithOffset> dic = null;
        private bool _isStaged = false;

        /// <summary>
        /// Bound by the XAML to show or hide the load type and magnitude inputs; SetupShotcrete
        /// turns it off because shotcrete takes its values from a property instead.
        /// </summary>
        public bool showTypeMagnitudeControls { get; set; } = true;

        public bool showColor { get; set; } = true;

        public GridLength tabColumnWidth { get; set; } = new GridLength(550);

        public string entityTypeName { get; set; } = "Load";

        /// <summary>
        /// Property choices for the property selector; only SetupShotcrete and OnEditProperties
        /// fill it.
        /// </summary>
        public ObservableCollection<PropertyData> propertyList { get; set; } = new();

        /// <summary>
        /// The base constructor receives the geometry graph's global offset through
        /// null-conditional access, but the body reads vm_.CADProj and its Stages and GeomGraph
        /// without checks, so the view model and project must be present. Which of add or edit mode
        /// applies depends only on whether bc_params is null, not on load_prop_.
        /// </summary>
        public LoadWizard(Window parent, Workspace workspace_, CADDocumentViewModel vm_, IGraphActionProvider graphActionProvider, BCApplicationWizardParameters bc_params, JointBlockLoadConditionsBase load_prop_, bool isStaged, BoundaryApplicationDuration duration_, string loadName) : base(parent, vm_?.CADProj?.GeomGraph?.GlobalOffset) {
            view_model = vm_;
            proj = view_model.CADProj;
            units = proj.Units;
            _graphActionProvider = graphActionProvider;

            _isStaged = isStaged;
            // Without a given duration the load starts at the project's first stage and stays
            // until Stage.AFTER_LAST; proj.Stages.First() throws if the project has no stages.
            if (duration_ == null) {
                duration = new BoundaryApplicationDuration();
                duration.InstallationStage = proj.Stages.First();
                duration.RemovalStage = Stage.AFTER_LAST;
            }
            else {
                // A new duration object is built from the caller's, and StagingClick later
                // replaces it with another new object, so the dialog never assigns into the
                // instance it was given.
                duration = new BoundaryApplicationDuration(duration_);
            }

            // Only external volume leaves of the geometry graph can be picked; the first one is
            // the default, and First() throws if there are none.
            volume_leafs = new List<GeometryNode>(proj.GeomGraph.getExternalVolumeLeaves());
            picked_geometry_node = volume_leafs.First();

            // These assignments run before InitializeComponent, when BottomStack1 is still null,
            // so the setters only store false and skip the shrink and grow animations.
            viewport_translate = false;
            viewport_rotate = false;

            bool add_edit_mode_in = false;

            // The concrete type of the passed conditions picks the dialog variant; a null
            // load_prop_ falls through to the ordinary load setup. Shotcrete also preselects the
            // conditions' own property, overriding the first list entry chosen in SetupShotcrete.
            if (load_prop_ is SupportPressureConditions) {
                SetupSupportPressure();
            }
            else if (load_prop_ is ShotcreteConditions shotcreteConditions) {
                SetupShotcrete();
                selectedProperty = shotcreteConditions.ShotcreteProperty;
            }
            else {
                SetupLoads();
            }

            // Add mode: fresh parameters, centred on the project for the default view, a rectangle
            // shape in the XY view and spill off. A new load gets magnitude 10 with a custom
            // vector at plunge 90 and trend 0; a passed load is adopted and renamed to loadName.
            if (bc_params == null) {
                params_ = new BCApplicationWizardParameters();
                params_.translation = ot.getCenter(proj, params_.view);
                mode = BCGeometryApplicationMode.RECTANGLE;
                view = BCGeometryApplicationDirection.XY;
                spill = false;
                if (load_prop_ == null) {
                    load_prop = new JointBlockLoadConditions(proj, loadName, LoadConditions.LoadAttachmentType.MAGNITUDE);
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.CUSTOM_VECTOR;
                    load_prop.UniformLoad.Magnitude = 10;
                    load_prop.Plunge = 90;
                    load_prop.Trend = 0;
                }
                else {
                    load_prop = load_prop_;
                    load_prop.Name = loadName;
                }

            }
            else {
                // Edit mode: the parameters are rebuilt from the given ones and the title will
                // read "Edit". A passed load_prop_ is adopted as it is and keeps its own name
                // here, unlike the add branch.
                add_edit_mode_in = true;
                params_ = new BCApplicationWizardParameters(bc_params);
                if (load_prop_ == null) {
                    load_prop = new JointBlockLoadConditions(proj, loadName, LoadConditions.LoadAttachmentType.MAGNITUDE);
                }
                else {
                    load_prop = load_prop_;
                }
            }

            // The orientation window edits this LinearDirection rather than load_prop directly;
            // SyncLoadProp copies it back on Okay, so orientation edits only reach load_prop when
            // the dialog is accepted.
            load_orientation = new RFC.LinearDirection();
            load_orientation.X = load_prop.VectorX;
            load_orientation.Y = load_prop.VectorY;
            load_orientation.Z = load_prop.VectorZ;
            load_orientation.DegTrend = load_prop.Trend;
            load_orientation.DegPlunge = load_prop.Plunge;
            load_orientation.FlipDirection = load_prop.FlipOrientation;

            // Maps the load's orientation type to the matching direction type. For CUSTOM_VECTOR
            // the flip flag is cleared on load_prop after it was copied to load_orientation, while
            // for BASE_VECTOR it is cleared on load_orientation; the four normal and principal
            // types keep the stored flip. Any other value leaves the type as constructed.
            switch (load_prop.OrientationType) {
                case LoadConditions.LoadOrientationType.CUSTOM_VECTOR:
                    load_orientation.DirectionType = LinearDirectionType.CUSTOM_VECTOR;
                    load_prop.FlipOrientation = false;
                    break;
                case LoadConditions.LoadOrientationType.BASE_VECTOR:
                    load_orientation.DirectionType = LinearDirectionType.BASE_VECTOR;
                    load_orientation.FlipDirection = false;
                    break;
                case LoadConditions.LoadOrientationType.OUTWARD_NORMAL:
                    load_orientation.DirectionType = LinearDirectionType.OUTWARD_NORMAL;
                    load_orientation.FlipDirection = load_prop.FlipOrientation;
                    break;
                case LoadConditions.LoadOrientationType.INWARD_NORMAL:
                    load_orientation.DirectionType = LinearDirectionType.INWARD_NORMAL;
                    load_orientation.FlipDirection = load_prop.FlipOrientation;
                    break;
                case LoadConditions.LoadOrientationType.MAJOR_PRINCIPAL:
                    load_orientation.DirectionType = LinearDirectionType.MAJOR_PRINCIPAL;
                    load_orientation.FlipDirection = load_prop.FlipOrientation;
                    break;
                case LoadConditions.LoadOrientationType.MINOR_PRINCIPAL:
                    load_orientation.DirectionType = LinearDirectionType.MINOR_PRINCIPAL;
                    load_orientation.FlipDirection = load_prop.FlipOrientation;
                    break;
            }

            // Set before InitializeComponent so every binding in the XAML resolves against this
            // window's properties from the start.
            DataContext = this;

            this.workspace = workspace_;
            viewport_translate_ = false;
            viewport_rotate_ = false;

            // Bindings and selection handlers fire while the XAML is parsed; the flag makes
            // updatePreview ignore them until the controls exist.
            _skipPreview = true;
            InitializeComponent();
            _skipPreview = false;

            // In edit mode the picked node is the volume leaf whose UID matches the first stored
            // node id; if no leaf matches, the first leaf chosen above stays selected, and the
            // notification refreshes the bound selector either way.
            if (add_edit_mode_in && params_.geom_node_ids.Count > 0) {
                string search_for_node = params_.geom_node_ids.First();
                List<GeometryNode> temp = volume_leafs.Where(i => i.UID == search_for_node).ToList();
                if (temp.Count > 0) {
                    picked_geometry_node = temp.First();
                }
                NotifyPropertyChanged("picked_geometry_node");
            }

            Title = String.Format("{0} {1}", add_edit_mode_in ? "Edit" : "Add", entityTypeName);

            // Event hookups need the named controls, so they come after InitializeComponent; the
            // embedded viewport is created here too, before the first preview in the Loaded
            // handler.
            CollapseTabHeaders();
            Subscribe();
            InitializeEyeshotControl();

            // The copy and paste buttons reuse the point grid's own commands, and the paste events
            // trigger a redraw so pasted coordinates and magnitudes reach both viewports.
            DataGridCopyButton.Command = polygonPointGrid.CopyCommand;
            DataGridPasteButton.Command = polygonPointGrid.PasteCommand;

            polygonPointGrid.CustomPasteEvent += PastePostProcess;
            magnitudePoints.CustomPasteEvent += PastePostProcessMagnitudes;

            Loaded += LoadWizard_Loaded;
            // Maximizing is undone in the state handler, which keeps the window sized by the fixed
            // heights used for the viewport edit animations.
            StateChanged += LoadWizard_StateChanged;

        }

        public string radius_label {
            get {
                return "Radius (" + units.length(RFC.Units.LabelLength.L) + ")";
            }
        }

        /// <summary>
        /// The view-direction selector is disabled only in LASSO_INTERIOR mode; update_view raises
        /// the change after each shape-mode button.
        /// </summary>
        public bool isViewEnabled {
            get {
                if (params_.mode == BCGeometryApplicationMode.LASSO_INTERIOR)
                    return false;
                return true;
            }
        }

        public bool spill { get; set; }

        public List<GeometryNode> volume_leafs { get; set; }

        public BCGeometryApplicationMode mode {
            get {
                return params_.mode;
            }
            set {
                params_.mode = value;
            }
        }

        public BCGeometryApplicationDirection view {
            get {
                return params_.view;
            }
            set {
                params_.view = value;
            }
        }

        public BCApplicationWizardParameters params_ { get; set; }

        public JointBlockLoadConditionsBase load_prop { get; set; }

        public BoundaryApplicationDuration duration { get; set; }

        public RFC.LinearDirection load_orientation { get; set; }

        public CAD3DProject proj { get; set; }

        /// <summary>
        /// Entering move mode shrinks the window and exiting grows it again; the BottomStack1 check
        /// skips this while the controls do not exist yet. The setter does not raise its own change
        /// notification, so callers outside the shrink path raise it themselves.
        /// </summary>
        public bool viewport_translate {
            get {
                return viewport_translate_;
            }
            set {
                viewport_translate_ = value;
                if (BottomStack1 == null) {
                    return;
                }
                if (viewport_translate_) {
                    ShrinkForViewportEdit();
                }
                else {
                    GrowAfterViewportEdit();
                }
            }
        }

        /// <summary>
        /// Same pattern as viewport_translate for rotate mode; both share the shrink and grow
        /// helpers, so only one mode should be on at a time for the window height to match.
        /// </summary>
        public bool viewport_rotate {
            get {
                return viewport_rotate_;
            }
            set {
                viewport_rotate_ = value;
                if (BottomStack1 == null) {
                    return;
                }
                if (viewport_rotate_) {
                    ShrinkForViewportEdit();
                }
                else {
                    GrowAfterViewportEdit();
                }
            }
        }

        /// <summary>
        /// Raises the visibility flags of the coordinate and angle read-outs shown while dragging,
        /// which depend on the two mode flags.
        /// </summary>
        private void NotifyViewportEditChanged() {
            NotifyPropertyChanged("viewport_translate");
            NotifyPropertyChanged("angle_visible_rotate");
            NotifyPropertyChanged("x_visible_translate");
            NotifyPropertyChanged("y_visible_translate");
            NotifyPropertyChanged("z_visible_translate");
        }

        /// <summary>
        /// Animates the height from the tall to the short layout in 150 ms and hides the OK button
        /// and the bottom panel, so the dialog cannot be accepted mid-drag.
        /// </summary>
        private void ShrinkForViewportEdit() {
            NotifyViewportEditChanged();
            MinHeight = collapsed_height;
            okayButton.Visibility = Visibility.Collapsed;
            BottomStack1.Visibility = Visibility.Collapsed;
            var shrink = new System.Windows.Media.Animation.DoubleAnimation(expanded_height, collapsed_height, new Duration(TimeSpan.FromMilliseconds(150)));
            BeginAnimation(HeightProperty, shrink);
        }

        /// <summary>
        /// The OK button is restored only when the animation completes, in
        /// BackgroundAnimation_Completed, so the dialog cannot be accepted while the window is
        /// still growing.
        /// </summary>
        private void GrowAfterViewportEdit() {
            BottomStack1.Visibility = Visibility.Visible;
            var grow = new System.Windows.Media.Animation.DoubleAnimation(collapsed_height, expanded_height, new Duration(TimeSpan.FromMilliseconds(150)));
            grow.Completed += BackgroundAnimation_Completed;
            BeginAnimation(HeightProperty, grow);
        }

        /// <summary>
        /// Restores the tall layout after the grow animation, raises the read-out visibilities with
        /// previews suppressed, then redraws once with fresh labels, because previews were held
        /// back during the drag.
        /// </summary>
        private void BackgroundAnimation_Completed(object sender, EventArgs e) {
            MinHeight = expanded_height;
            okayButton.Visibility = Visibility.Visible;
            _skipPreview = true;
            NotifyViewportEditChanged();
            _skipPreview = false;
            updatePreview(true);
        }

        private void WindowInitialized(object sender, EventArgs e) {
            updatePreview(true);
        }

        private void UpdateFromModel(object sender, EventArgs e) {
            updatePreview(true);
        }

        private void UpdateOnLostFocus(object sender, RoutedEventArgs e) {
            updatePreview(true);
        }

       
        private void Points_CollectionChanged(object sender) {
            updatePreview(true);
        }

        private void MagnitudePoints_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // The redraw is skipped while the magnitude grid itself keeps focus, so moving between
            // its own cells does not rebuild the labels.
            if (magnitudePoints.IsFocused) {
                return;
            }
            UpdateLabels();
        }

        void LoadWizard_StateChanged(object sender, EventArgs e) {
            if (WindowState == WindowState.Maximized) {
                WindowState = WindowState.Normal;
            }
        }

        private void ImportPointsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) {
            updatePreview(true);
        }

        /// <summary>
        /// Resetting ItemsSource to null and back forces the grid to rebind to params_.points after
        /// a paste, then both viewports are redrawn.
        /// </summary>
        private void PastePostProcess(object sender, EventArgs e) {
            polygonPointGrid.ItemsSource = null;
            polygonPointGrid.ItemsSource = load_point_magnitudes;
            updatePreview(true);
        }

        private void PastePostProcessMagnitudes(object sender, EventArgs e) {
            updatePreview(true);
        }

        /// <summary>
        /// Called from Okay: writes the orientation edits back into load_prop, using the same type
        /// mapping as the constructor, except that both CUSTOM_VECTOR and BASE_VECTOR clear the
        /// flip. Then rebuilds load_points from the current shape.
        /// </summary>
        void SyncLoadProp() {

            load_prop.VectorX = load_orientation.X;
            load_prop.VectorY = load_orientation.Y;
            load_prop.VectorZ = load_orientation.Z;
            load_prop.Trend = load_orientation.DegTrend;
            load_prop.Plunge = load_orientation.DegPlunge;
            load_prop.FlipOrientation = load_orientation.FlipDirection;

            switch (load_orientation.DirectionType) {
                case LinearDirectionType.CUSTOM_VECTOR:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.CUSTOM_VECTOR;
                    load_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.BASE_VECTOR:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.BASE_VECTOR;
                    load_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.OUTWARD_NORMAL:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.OUTWARD_NORMAL;
                    load_prop.FlipOrientation = load_orientation.FlipDirection;
                    break;
                case LinearDirectionType.INWARD_NORMAL:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.INWARD_NORMAL;
                    load_prop.FlipOrientation = load_orientation.FlipDirection;
                    break;
                case LinearDirectionType.MAJOR_PRINCIPAL:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.MAJOR_PRINCIPAL;
                    load_prop.FlipOrientation = load_orientation.FlipDirection;
                    break;
                case LinearDirectionType.MINOR_PRINCIPAL:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.MINOR_PRINCIPAL;
                    load_prop.FlipOrientation = load_orientation.FlipDirection;
                    break;
            }

            // One BCPoint per vertex of each outer polyline, with the last vertex of each polyline
            // skipped. The point's value is read from params_.points at the same vertex index, so
            // the grid rows and the shape vertices are assumed to line up by position.
            List<ICurve> outer_polyline = params_.getOuterPolyline();
            List<ICurve> outer2D_polyline = params_.getOuter2DPolyline();

            this.load_points = new();
            for (int pl = 0; pl < outer_polyline.Count; pl++) {
                ICurve pc = outer_polyline[pl];
                List<Point3D> n = (pc as Entity).Vertices.ToList();
                for (int i = 0; i < n.Count() - 1; i++) {
                    BCPoint p = new(n[i].X, n[i].Y, n[i].Z, params_.points[i].CommonValue);
                    this.load_points.Add(p);
                }
            }

            // For a custom view in boundary-volume mode the projection direction is taken from the
            // custom rotation vector, so the stored direction matches the plane the user set.
            if (params_.view == BCGeometryApplicationDirection.CUSTOM) {
                if (params_.bc_application_mode == BCGeometryProjectionMode.BOUNDARY_VOLUME) {
                    params_.projection_plane_direction = new Vector3D(params_.rotation_vec.Vector.X, params_.rotation_vec.Vector.Y, params_.rotation_vec.Vector.Z);
                }
            }
        }

        /// <summary>
        /// The first Cancel while moving or rotating only leaves that mode, which restores the full
        /// window; only a Cancel outside those modes unsubscribes and closes.
        /// </summary>
        public override void Cancel() {
            if (viewport_translate) {
                viewport_translate = false;
                NotifyPropertyChanged("viewport_translate");
                return;
            }
            if (viewport_rotate) {
                viewport_rotate = false;
                NotifyPropertyChanged("viewport_rotate");
                return;
            }

            Unsubscribe();
            base.Cancel();
        }

        /// <summary>
        /// The order matters: the preview is refreshed, then the edits are written into load_prop
        /// and load_points, then the viewport handlers are detached, and only then does base.Okay
        /// report the result to the caller.
        /// </summary>
        public override void Okay() {
            updatePreview();
            SyncLoadProp();
            Unsubscribe();
            base.Okay();
        }

        /// <summary>
        /// First point at which previews may draw: ui_loading_done opens the gate in updatePreview,
        /// and the excess pore pressure tab is always collapsed because is_excess_pp_visibile
        /// returns false.
        /// </summary>
        private void LoadWizard_Loaded(object sender, RoutedEventArgs e) {
            e.Handled = true;
            ui_loading_done = true;
            if (ExcessPPTabItem != null) {
                this.ExcessPPTabItem.Visibility = is_excess_pp_visibile ? Visibility.Visible : Visibility.Collapsed;
            }

            updatePreview();
        }

        private void Datagrid_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            updatePreview(false);
        }

        /// <summary>
        /// Hooks the point collection, the uniform magnitude and the main CAD viewport's mouse
        /// events. Unsubscribe removes the same handlers and is called from Okay and Cancel, and
        /// RestartFlow subscribes again, so calls must alternate to avoid handlers running twice.
        /// </summary>
        private void Subscribe() {
            polygonPointGrid.PreviewLostKeyboardFocus += Datagrid_PreviewLostKeyboardFocus;

            params_.polyline.points.CollectionFinalized += Points_CollectionChanged;
            load_prop.UniformLoad.PropertyChangedExtended += UniformLoad_PropertyChanged;
            System.Windows.Forms.Control c = view_model.CADProjectViewContext.ViewportLayout;
            c.MouseUp += Vl_MouseUp;
            c.MouseMove += Vl_MouseMove;
        }

        /// <summary>
        /// Any change of the uniform magnitude is copied into every polygon point's common value,
        /// so the per-point grid and the labels show the uniform value.
        /// </summary>
        private void UniformLoad_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Magnitude") {
                params_.setCommonValueForAll(load_prop.UniformLoad.Magnitude);
            }
        }

        private void Unsubscribe() {

            params_.polyline.points.CollectionFinalized -= Points_CollectionChanged;
            polygonPointGrid.PreviewLostKeyboardFocus -= Datagrid_PreviewLostKeyboardFocus;
            load_prop.UniformLoad.PropertyChangedExtended -= UniformLoad_PropertyChanged;

            System.Windows.Forms.Control c = view_model.CADProjectViewContext.ViewportLayout;
            c.MouseUp -= Vl_MouseUp;
            c.MouseMove -= Vl_MouseMove;
        }

        /// <summary>
        /// Runs on every mouse move over the main viewport. The rotation vector is reset to the
        /// plane of the chosen axis view before the early returns, so it is rewritten even when
        /// neither move nor rotate mode is active.
        /// </summary>
        private void Vl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs args) {
            Plane pln = new Plane(params_.translation, new Vector3D(0, 0, -1));
            if (view == BCGeometryApplicationDirection.XY) {
                params_.rotation_vec.Vector = Plane.XY.Equation;
            } else if (view == BCGeometryApplicationDirection.YX) {
                params_.rotation_vec.Vector = Plane.YX.Equation;
            } else if (view == BCGeometryApplicationDirection.YZ) {
                params_.rotation_vec.Vector = Plane.YZ.Equation;
            } else if (view == BCGeometryApplicationDirection.ZY) {
                params_.rotation_vec.Vector = Plane.ZY.Equation;
            } else if (view == BCGeometryApplicationDirection.XZ) {
                params_.rotation_vec.Vector = Plane.XZ.Equation;
            } else if (view == BCGeometryApplicationDirection.ZX) {
                params_.rotation_vec.Vector = Plane.ZX.Equation;
            }
            pln = new Plane(params_.translation, params_.rotation_vec.Vector);
            
            if(args != null) {
                if (!viewport_translate && !viewport_rotate) {
                    return;
                }
            } else {
                return;
            }
            Eyeshot3DView.RFCViewportLayout vl = view_model.CADProjectViewContext.ViewportLayout;
            Point3D pt = null;
            // Projects the cursor onto the plane through the current translation with the view's
            // normal; a null point means the ray misses the plane, and the move is ignored.
            vl.ScreenToPlane(args.Location, pln, out pt);
            if (pt == null) {
                return;
            }

            // In move mode the projected point becomes the new anchor. In rotate mode the angle,
            // in degrees, is atan2 of the anchor minus the cursor in the view's two in-plane axes,
            // negated for the reversed views. Example in XY: anchor (0,0), cursor (0,-1) gives
            // atan2(1,0) = 90 degrees; in YX the same cursor gives -90.
            if (viewport_translate) {
                params_.translation.X = pt.X;
                params_.translation.Y = pt.Y;
                params_.translation.Z = pt.Z;
            } else if (viewport_rotate) {
                if (view == BCGeometryApplicationDirection.XY) {
                    params_.rotation.X = Math.Atan2(params_.translation.Y - pt.Y, params_.translation.X - pt.X) / Math.PI * 180;
                }
                else if (view == BCGeometryApplicationDirection.YX) {
                    params_.rotation.X = -Math.Atan2(params_.translation.Y - pt.Y, params_.translation.X - pt.X) / Math.PI * 180;
                }
                else if (view == BCGeometryApplicationDirection.YZ) {
                    params_.rotation.X = Math.Atan2(params_.translation.Z - pt.Z, params_.translation.Y - pt.Y) / Math.PI * 180;
                }
                else if (view == BCGeometryApplicationDirection.ZY) {
                    params_.rotation.X = -Math.Atan2(params_.translation.Z - pt.Z, params_.translation.Y - pt.Y) / Math.PI * 180;
                }
                else if (view == BCGeometryApplicationDirection.XZ) {
                    params_.rotation.X = Math.Atan2(params_.translation.Z - pt.Z, params_.translation.X - pt.X) / Math.PI * 180;
                }
                else if (view == BCGeometryApplicationDirection.ZX) {
                    params_.rotation.X = -Math.Atan2(params_.translation.Z - pt.Z, params_.translation.X - pt.X) / Math.PI * 180;
                }
            }

            NotifyPropertyChanged("viewport_translate");
            NotifyPropertyChanged("viewport_translate_snap");

            NotifyPropertyChanged("translation_y");
            NotifyPropertyChanged("translation_z");
            NotifyPropertyChanged("translation_x");

            NotifyPropertyChanged("rotation_angle");
            // During a drag the main viewport shows a box preview of the blank entity at the new
            // position; updatePreview is held back in these modes, so this is the only redraw
            // while dragging.
            Entity e = null;
            e = params_.getBlankEntity();
            List<Tuple<Entity, string, PropertyData, LabelModel>> plist = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);

            if (e != null) {
                plist.Add(new Tuple<Entity, string, PropertyData, LabelModel>(e, "Box Preview", null, null));
            }

            proj.GeomGraph.TemporaryGeom.SetPreview(plist, false, false, null, false, null, false, false, 0.15, false, 2.0);
        }

        /// <summary>
        /// A left click ends whichever drag mode is active, and the setter grows the window back;
        /// move mode is checked first, so only one mode is left per click.
        /// </summary>
        private void Vl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) {
                return;
            }
            if (viewport_translate) {
                viewport_translate = !viewport_translate;
                NotifyPropertyChanged("viewport_translate");

                NotifyPropertyChanged("translation_y");
                NotifyPropertyChanged("translation_z");
                NotifyPropertyChanged("translation_x");
                return;
            }
            if (viewport_rotate) {
                viewport_rotate = !viewport_rotate;
                NotifyPropertyChanged("viewport_rotate");
                NotifyPropertyChanged("rotation_angle");
                return;
            }
        }

        public double rotation_angle
        {
            get
            {
                return params_.rotation.X;
            }
            set
            {
                params_.rotation.X = value;
            }
        }

        public double translation_x
        {
            get {
                return params_.translation.X;
            }
            set {
                params_.translation.X = value;
            }
        }
        public double translation_y
        {
            get
            {
                return params_.translation.Y;
            }
            set
            {
                params_.translation.Y = value;
            }
        }
        public double translation_z
        {
            get
            {
                return params_.translation.Z;
            }
            set
            {
                params_.translation.Z = value;
            }
        }
        /// <summary>
        /// The three mode flags back radio buttons: setting one true switches params_.mode, while
        /// setting it false does nothing, because the newly checked button sets its own mode.
        /// </summary>
        public bool is_rect_mode {
            get {
                return params_.mode == BCGeometryApplicationMode.RECTANGLE;
            }
            set {
                if (value) {
                    params_.mode = BCGeometryApplicationMode.RECTANGLE;
                }
            }
        }

        public bool is_poly_mode {
            get {
                return params_.mode == BCGeometryApplicationMode.COORDINATES;
            }
            set {
                if (value) {
                    params_.mode = BCGeometryApplicationMode.COORDINATES;
                }
            }
        }

        public bool is_circle_mode {
            get {
                return params_.mode == BCGeometryApplicationMode.CIRCLE;
            }
            set {
                if (value) {
                    params_.mode = BCGeometryApplicationMode.CIRCLE;
                }
            }
        }

        /// <summary>
        /// Used when the window is reused after a close path that called Unsubscribe: handlers are
        /// attached again and the preview is redrawn.
        /// </summary>
        public void RestartFlow() {
            Subscribe();
            updatePreview();
        }

        /// <summary>
        /// Loads the target icon through the application's bitmap decoder and converts its first
        /// frame to a GDI bitmap for the Eyeshot image label.
        /// </summary>
        protected System.Drawing.Bitmap GetIconFromProp() {
            string multipleObjectPreviewIcon = "/CADApplication;component/Icons/target.ico";
            var source = RFCApp.CurrentRFCApp.getBitmapDecoder(multipleObjectPreviewIcon).Frames.First();
            return GetBitmap(source);
        }

        /// <summary>
        /// Copies the WPF bitmap's pixels into a new 32bpp premultiplied ARGB GDI bitmap of the
        /// same size. Int32Rect.Empty copies the whole source; the buffer is height times stride of
        /// the locked data, and CopyPixels writes the bytes in the source's own format without
        /// conversion.
        /// </summary>
        public static System.Drawing.Bitmap GetBitmap(BitmapSource source) {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
              source.PixelWidth,
              source.PixelHeight,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            source.CopyPixels(
              Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }
        /// <summary>
        /// Redraws both previews. It does nothing before the window is loaded, while suppressed,
        /// before Loaded has run, or during a viewport drag. The update_labels argument only
        /// decides whether UpdateLabels runs for the 2D view.
        /// </summary>
        private void updatePreview(bool update_labels = true) {
            if (!IsLoaded) {
                return;
            }
            if (_skipPreview || !ui_loading_done) {
                return;
            }
            if (viewport_translate || viewport_rotate) {
                return;
            }
            Entity e = params_.getBlankEntity();
            e.Regen(0);
            // If the temporary geometry pool already holds a preview, its first entry gets the new
            // entity and the viewport is invalidated; otherwise a new preview list with a single
            // entry is created, so repeated calls reuse one preview object.
            var previewPool = proj.GeomGraph.TemporaryGeom.GeometryPool;
            if (previewPool.Count > 0) {
                previewPool.First().setCleanEntity(e, true, true);
                previewPool.First().updateOriginalEntityFromClean(false);
                view_model.CADProjectViewContext.ViewportLayout.Invalidate();
            }
            else {
                List<Tuple<Entity, string, PropertyData, LabelModel>> plist = new (1);
                plist.Add(new Tuple<Entity, string, PropertyData, LabelModel>(e, "Geometry Preview", null, null));
                proj.GeomGraph.TemporaryGeom.SetPreview(plist, false, false, null, false, null, false, false, 0.15, false, 2.0);
            }
            // The 2D viewport only exists after InitializeEyeshotControl. Its entities are cleared
            // and replaced by the 2D outline, which is not selectable so clicks reach the labels
            // instead.
            if (_viewport_layout != null) {
                Entity e2d = params_.getBlank2DEntity();
                e2d.Regen(0);
                e2d.ColorMethod = colorMethodType.byEntity;
                e2d.Color = System.Drawing.Color.FromArgb(0, 0, 128, 0);
                _viewport_layout.Entities.Clear();
                e2d.Selectable = false;
                _viewport_layout.Entities.Add(e2d);
                if (update_labels) {
                    UpdateLabels();
                }
                // After the labels, a target icon and a "Basepoint" leader are drawn at the anchor
                // so the user can see the base point in U/V coordinates.
                ImageOnly blockImage = null;

                var multipleObjectPreviewImage = GetIconFromProp();
                blockImage = new ImageOnly(new Point3D(params_.anchor_x, params_.anchor_y, 0), multipleObjectPreviewImage);

                blockImage.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
                blockImage.Selectable = false;
                _viewport_layout.Labels.Add(blockImage);

                LeaderAndText la = new LeaderAndText(new Point3D(params_.anchor_x, params_.anchor_y, 0), "Basepoint", font_material_name, textColor, 10, 10);
                la.Selectable = false;
                _viewport_layout.Labels.Add(la);
                
                // ZoomFit frames the outline, and ZoomOut(20) then backs off so labels at the
                // edges stay inside the view.
                _viewport_layout.ZoomFit();
                _viewport_layout.ZoomOut(20);
                _viewport_layout.Invalidate();
            }
        }

        /// <summary>
        /// Builds the embedded 2D preview: an orthographic viewport facing the XY plane with
        /// rotation disabled, axes labelled U and V, the Z arrow transparent and its label empty,
        /// hosted in GeometryImportHost. Label selection and mouse moves drive the link to the
        /// grid.
        /// </summary>
        private void InitializeEyeshotControl() {
            _viewport_layout = new Render.GeneralViewportLayout();
            _viewport = _viewport_layout.add_viewport3d().as_nonrotatable_orthographic();
            _viewport.face_xy_plane();
            _viewport.toolbar = Render.ButtonType.Save | Render.ButtonType.AutoFit | Render.ButtonType.Zoom | Render.ButtonType.Pan | Render.ButtonType.BasicFaceViews;
            _viewport.CoordinateSystemIcon.Visible = true;
            _viewport.CoordinateSystemIcon.Size = 32;
            _viewport.CoordinateSystemIcon.LabelAxisX = "U";
            _viewport.CoordinateSystemIcon.LabelAxisY = "V";
            _viewport.CoordinateSystemIcon.ArrowColorZ = System.Drawing.Color.Transparent;
            _viewport.ViewCubeIcon.Visible = false;
            _viewport_layout.Rotate.Enabled = false;
            _viewport.CoordinateSystemIcon.LabelAxisZ = "";
            GeometryImportHost.Child = _viewport_layout;
            _viewport.LabelSelectionChanged += Svp_LabelSelectionChanged;
            _viewport_layout.MouseMove += Viewport_MouseMove;
        }

        /// <summary>
        /// Shows a cross cursor whenever a label is under the mouse, as a hint that labels can be
        /// clicked; any other position resets it to the arrow.
        /// </summary>
        private void Viewport_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            int label_under_mouse = _viewport_layout.GetLabelUnderMouseCursor(e.Location, true);
            if(label_under_mouse == -1) {
                if (_viewport_layout.Cursor != System.Windows.Forms.Cursors.Arrow) {
                    _viewport_layout.Cursor = System.Windows.Forms.Cursors.Arrow;
                }
            } else {
                _viewport_layout.Cursor = System.Windows.Forms.Cursors.Cross;
            }
        }

        private void Viewport_SelectionChanged(object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs e) {
        }


        private void updatePreviewClick(object sender, RoutedEventArgs e) {
            updatePreview();
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args) {
            base.okayButtonHandler(sender, args);
        }

        /// <summary>
        /// Each shape button sets the application mode, rebinds the point grid to the current
        /// params_.points, refreshes the view selector's enabled state and redraws.
        /// </summary>
        private void Surface_Click(object sender, RoutedEventArgs e) {
            params_.mode = BCGeometryApplicationMode.LASSO_INTERIOR;
            update_view();
            updatePreview();
        }

        private void Custom_Click(object sender, RoutedEventArgs e) {
            params_.mode = BCGeometryApplicationMode.COORDINATES;
            update_view();
            updatePreview();
        }

        private void Cylinder_Click(object sender, RoutedEventArgs e) {
            params_.mode = BCGeometryApplicationMode.CIRCLE;
            update_view();
            updatePreview();
        }

        private void Box_Click(object sender, RoutedEventArgs e) {
            params_.mode = BCGeometryApplicationMode.RECTANGLE;
            update_view();
            updatePreview();
        }

        private void Wizard_Click(object sender, RoutedEventArgs e) {
            mode = BCGeometryApplicationMode.NONE;
            update_view();
            updatePreview();
        }

        /// <summary>
        /// Rebinding by clearing ItemsSource first makes the grid pick up a point collection that
        /// the shape change may have replaced.
        /// </summary>
        void update_view() {
            if (_viewport_layout == null) {
                return;
            }
            polygonPointGrid.ItemsSource = null;
            polygonPointGrid.ItemsSource = load_point_magnitudes;
            NotifyPropertyChanged("isViewEnabled");
        }

        /// <summary>
        /// Builds a style that would collapse an element; it is not applied to any element here.
        /// </summary>
        void CollapseTabHeaders() {
            var empty_style = new Style();
            empty_style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
        }

        /// <summary>
        /// Spill is edited in a modal dialog on a local copy and only taken back when that dialog
        /// reports success.
        /// </summary>
        private void Advanced_Click(object sender, RoutedEventArgs e) {
            var advanced_settings = new RFC.BCGeometryApplicationAdvancedSettings(this);
            advanced_settings.spill = spill;
            advanced_settings.ShowDialog();
            if (!advanced_settings.ModelessResult) {
                return;
            }
            spill = advanced_settings.spill;
        }
        private void MainTabSelectionChanged(object sender, SelectionChangedEventArgs e) {

        }

        /// <summary>
        /// Elevation and lasso-line application only keep uniform loads, so any other load type is
        /// switched to uniform with a message; the shape change then rebinds the grid, redraws and
        /// refreshes the shape-dependent bindings.
        /// </summary>
        private void BCShapeModeChanged(object sender, SelectionChangedEventArgs e) {
            if (params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION || params_.bc_application_mode == BCGeometryProjectionMode.LASSO_LINE) {
                if (load_prop.LoadTypeIndex != LoadConditions.LoadType.UNIFORM) {
                    load_prop.LoadTypeIndex = LoadConditions.LoadType.UNIFORM;
                    System.Windows.MessageBox.Show("Load Type will be changed to Uniform.");
                }
            }
            load_point_magnitudes_ = null;
            update_view();
            updatePreview();
            NotifyPropertyChanged("ui_visible");
            NotifyPropertyChanged("has_content_for_grid");
            NotifyPropertyChanged("load_prop.LoadType");
            NotifyPropertyChanged("load_prop.LoadTypeIndex");
            NotifyPropertyChanged("rectangle_param_visible");
            NotifyPropertyChanged("circle_param_visible");
        }
        private void LoadTypeChanged(object sender, SelectionChangedEventArgs e) {
            updatePreview();
            NotifyPropertyChanged("has_content_for_grid");
            NotifyPropertyChanged("magnitude_load_visible");
            NotifyPropertyChanged("elevation_load_visible");
            NotifyPropertyChanged("nonuniform_load_visible");
            NotifyPropertyChanged("ui_visible");
            NotifyPropertyChanged("magnitude_visible");
        }

        /// <summary>
        /// Maps each axis view to the direction along which the shape is projected, for example XY
        /// to +Z and YX to -Z. CUSTOM and any other value keep the initial +Z.
        /// </summary>
        private Vector3D ViewToDirection(BCGeometryApplicationDirection view) {
            Vector3D direction = new Vector3D(0,0,1);
            switch(view) {
                case BCGeometryApplicationDirection.XY: direction = new Vector3D(0, 0, 1); break;
                case BCGeometryApplicationDirection.YX: direction = new Vector3D(0,0,-1); break;
                case BCGeometryApplicationDirection.YZ: direction = new Vector3D(-1,0,0); break;
                case BCGeometryApplicationDirection.ZY: direction = new Vector3D(1,0,0); break;
                case BCGeometryApplicationDirection.XZ: direction = new Vector3D(0,-1,0); break;
                case BCGeometryApplicationDirection.ZX: direction = new Vector3D(0,1,0); break;
            }
            return direction;
        }

        /// <summary>
        /// For interior surface or elevation application the projection direction follows the view.
        /// The shape is recentred unless the previous selection, read back from the removed combo
        /// item's description, was boundary volume and the view is XY; in that case the existing
        /// position is kept.
        /// </summary>
        private void BCApplicationChanged(object sender, SelectionChangedEventArgs e) {
            if(ui_loading_done) {
                if (params_.bc_application_mode == BCGeometryProjectionMode.INTERIOR_SURFACE || params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION) {
                    params_.projection_plane_direction = ViewToDirection(params_.view);
                    bool existing_bc_application_setting_applies_to_new_bc_application = false;
                    BCGeometryProjectionMode last_mode = BCGeometryProjectionMode.INTERIOR_SURFACE;
                    if (e.RemovedItems != null) {
                        if (e.RemovedItems.Count == 1) {
                            string removed_desc = e.RemovedItems[0] as string;
                            existing_bc_application_setting_applies_to_new_bc_application = params_.TryGetApplicationFromDescription(removed_desc, ref last_mode);
                        }
                    }
                    if (!existing_bc_application_setting_applies_to_new_bc_application || last_mode != BCGeometryProjectionMode.BOUNDARY_VOLUME || view != BCGeometryApplicationDirection.XY) {
                        params_.translation = ot.getCenter(proj, params_.view);
                    }
                }
            }

            // Only interior surface and boundary volume allow non-uniform loads (see
            // load_type_change_enabled); any other application resets the load type to uniform
            // with a message.
            if (ui_loading_done && !load_type_change_enabled) {
                if (load_prop.LoadTypeIndex != LoadConditions.LoadType.UNIFORM) {
                    load_prop.LoadTypeIndex = LoadConditions.LoadType.UNIFORM;
                    System.Windows.MessageBox.Show("Load Type will be changed to Uniform.");
                }
            }
            NotifyPropertyChanged("load_type_change_enabled");
            NotifyPropertyChanged("is_volume_mode_visible");
            NotifyPropertyChanged("is_elevation_visible");
            NotifyPropertyChanged("is_custom_plane_visible");
            NotifyPropertyChanged("OrientationVisibility");
            NotifyPropertyChanged("OrientationVisibilityInv");

            NotifyPropertyChanged("x_visible");
            NotifyPropertyChanged("y_visible");
            NotifyPropertyChanged("z_visible");

            NotifyPropertyChanged("magnitude_load_visible");
            NotifyPropertyChanged("elevation_load_visible");
            NotifyPropertyChanged("nonuniform_load_visible");
            NotifyPropertyChanged("has_content_for_grid");
            NotifyPropertyChanged("load_prop");
            updatePreview();
        }

        /// <summary>
        /// Changing the view always re-derives the projection direction and recentres the shape
        /// once loading is done, then refreshes all position, rotation and axis-visibility bindings
        /// before redrawing.
        /// </summary>
        private void ProjectionDirectionChanged(object sender, SelectionChangedEventArgs e) {
            if (ui_loading_done) {
                params_.projection_plane_direction = ViewToDirection(params_.view);
                params_.translation = ot.getCenter(proj, params_.view);
            }
            NotifyPropertyChanged("is_custom_plane_visible");
            NotifyPropertyChanged("OrientationVisibility");
            NotifyPropertyChanged("OrientationVisibilityInv");

            NotifyPropertyChanged("translation_y");
            NotifyPropertyChanged("translation_z");
            NotifyPropertyChanged("translation_x");

            NotifyPropertyChanged("rotation_y");
            NotifyPropertyChanged("rotation_z");
            NotifyPropertyChanged("rotation_x");

            NotifyPropertyChanged("x_visible");
            NotifyPropertyChanged("y_visible");
            NotifyPropertyChanged("z_visible");
            updatePreview();
        }

        /// <summary>
        /// Z input visibility: hidden for interior surface and elevation, shown for lasso line, and
        /// otherwise shown for any view that is not XY or YX. Example: boundary volume in the XZ
        /// view shows Z.
        /// </summary>
        public bool z_visible {
            get {
                if (params_.bc_application_mode == BCGeometryProjectionMode.INTERIOR_SURFACE || params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION) {
                    return false;
                }
                if (params_.bc_application_mode == BCGeometryProjectionMode.LASSO_LINE) {
                    return true;
                }
                if (params_.view != BCGeometryApplicationDirection.XY && params_.view != BCGeometryApplicationDirection.YX) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The read-outs shown while dragging combine an axis's normal visibility with the active
        /// drag mode.
        /// </summary>
        public bool z_visible_translate {
            get {
                return z_visible && viewport_translate;
            }
        }

        public bool x_visible_translate {
            get {
                return x_visible && viewport_translate;
            }
        }

        public bool y_visible_translate {
            get {
                return y_visible && viewport_translate;
            }
        }

        public bool angle_visible_rotate {
            get {
                return viewport_rotate;
            }
        }

        /// <summary>
        /// Y input visibility: shown for interior surface, elevation and lasso line, and otherwise
        /// hidden only for the XZ and ZX views. With x_visible and z_visible this leaves the two
        /// in-plane axes for each axis view.
        /// </summary>
        public bool y_visible {
            get {
                if (params_.bc_application_mode == BCGeometryProjectionMode.INTERIOR_SURFACE || params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION) {
                    return true;
                }
                if (params_.bc_application_mode == BCGeometryProjectionMode.LASSO_LINE) {
                    return true;
                }
                if (params_.view != BCGeometryApplicationDirection.XZ && params_.view != BCGeometryApplicationDirection.ZX) {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// X input visibility: shown for interior surface, elevation and lasso line, and otherwise
        /// hidden only for the YZ and ZY views.
        /// </summary>
        public bool x_visible {
            get {
                if (params_.bc_application_mode == BCGeometryProjectionMode.INTERIOR_SURFACE || params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION) {
                    return true;
                }
                if (params_.bc_application_mode == BCGeometryProjectionMode.LASSO_LINE) {
                    return true;
                }
                if (params_.view != BCGeometryApplicationDirection.YZ && params_.view != BCGeometryApplicationDirection.ZY) {
                    return true;
                }
                return false;
            }
        }

        public GeometryNode picked_geometry_node { get; set; }
        /// <summary>
        /// Copies the selection to the clipboard, removes those rows from the point collection,
        /// then reselects the same index, or the last row if it now lies past the end.
        /// </summary>
        void DataGridCut(object sender, System.EventArgs args) {
            int i = polygonPointGrid.SelectedIndex;
            ApplicationCommands.Copy.Execute(null, polygonPointGrid);
            tmp_points.Clear();
            foreach (var z in polygonPointGrid.SelectedItems) {
                tmp_points.Add(z as BCPoint);
            }
            var temp = load_point_magnitudes;
            foreach (var m in tmp_points) {
                temp.Remove(m);
            }
            if (i < polygonPointGrid.Items.Count) {
                polygonPointGrid.SelectedIndex = i;
            }
            else {
                polygonPointGrid.SelectedIndex = polygonPointGrid.Items.Count - 1;
            }
            polygonPointGrid.Items.Refresh();
            NotifyPropertyChanged("points_exist__dxf_read");
        }
        void DataGridCopy(object sender, System.EventArgs args) {
            tmp_points.Clear();
            foreach (var z in polygonPointGrid.SelectedItems) {
                tmp_points.Add(z as BCPoint);
            }
        }
        /// <summary>
        /// When no cell is being edited, all points are replaced by a single point at the origin
        /// carrying the uniform magnitude, and the grid is rebound.
        /// </summary>
        void DataGridPaste(object sender, System.EventArgs args) {
            if (!polygonPointGrid.isEditingCell) {
                load_point_magnitudes.Clear();
                load_point_magnitudes.Add(
                    new BCPoint(0, 0, 0, load_prop.UniformLoad.Magnitude));
                polygonPointGrid.ItemsSource = null;
                polygonPointGrid.ItemsSource = load_point_magnitudes;

                polygonPointGrid.Items.Refresh();
            }
        }
        /// <summary>
        /// Each selected row gets its own new BCPoint inserted after it. Rows are handled from the
        /// highest index down, so earlier indices stay valid as the inserts happen.
        /// </summary>
        void DataGridInsert(object sender, System.EventArgs args) {
            // This point is only used when nothing is selected, and then goes to the top of the
            // list; selected rows each get their own new point.
            var tmp = new BCPoint(0, 0, 0, load_prop.UniformLoad.Magnitude);
            if (!polygonPointGrid.GetSelectedRows().Any()) {
                load_point_magnitudes.Insert(0, tmp);
            }
            else {
                foreach (int j in polygonPointGrid.GetSelectedRows().OrderByDescending(x => x).ToList()) {
                    // An index equal to the item count falls back to appending.
                    if (j != polygonPointGrid.Items.Count) {
                        load_point_magnitudes.Insert(j + 1, new BCPoint(0, 0, 0, load_prop.UniformLoad.Magnitude));
                    }
                    else {
                        load_point_magnitudes.Add(new BCPoint(0, 0, 0, load_prop.UniformLoad.Magnitude));
                    }
                }
            }
            polygonPointGrid.Items.Refresh();
        }
        /// <summary>
        /// Indices are removed from the highest down, so each removal leaves the remaining
        /// selected indices valid.
        /// </summary>
        void DataGridDelete(object sender, System.EventArgs args) {
            // The grid is rebound after the removals so it shows the shortened collection.
            foreach (int j in polygonPointGrid.GetSelectedRows().OrderByDescending(x => x).ToList()) {
                load_point_magnitudes.RemoveAt(j);
            }
            polygonPointGrid.ItemsSource = null;
            polygonPointGrid.ItemsSource = load_point_magnitudes;
        }
        /// <summary>
        /// The rows are added in the child window's Closing handler, before ShowDialog returns, and
        /// only if it closed with a positive result; each new row is an origin point carrying the
        /// uniform magnitude.
        /// </summary>
        void DataGridAppend(object sender, System.EventArgs args) {
            int to_append = 0;
            var row_window = new RowsToAppendWindow(this);
            row_window.Closing += (target, cancelargs) => {
                var proj_window = target as RowsToAppendWindow;
                if (proj_window.ModelessResult) {
                    to_append = proj_window.Number;
                    var vc = load_point_magnitudes;
                    for (int i = 0; i < to_append; ++i) {
                        vc.Add(new BCPoint(0, 0, 0, load_prop.UniformLoad.Magnitude));
                    }
                }
            };
            row_window.ShowDialog();
            polygonPointGrid.Items.Refresh();
        }

        private void SelectAll(object sender, RoutedEventArgs e) {
            polygonPointGrid.SelectAllCells();
        }

        /// <summary>
        /// Row headers are 1-based, matching the numbers drawn on the vertex labels.
        /// </summary>
        private void dataGridLoadingRows(object sender, DataGridRowEventArgs e) {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// For the magnitude-only grid every generated column except Magnitude is cancelled, and
        /// that one is moved first with the pressure unit in its header.
        /// </summary>
        private void ColumnGeneration(object sender, DataGridAutoGeneratingColumnEventArgs e) {
            string ch = e.Column.Header.ToString();
            if (ch == "UID") {
                e.Cancel = true;
            }
            else if (ch == "Magnitude") {
                e.Column.Header = "Magnitude (" + units.pressure(RFC.Units.LabelLength.L) + ")";
                e.Column.DisplayIndex = 0;
                e.Cancel = false;
            }
            else {
                e.Cancel = true;
            }
        }

        public string MagnitudeTitle {
            get {
                return "Magnitude (" + units.pressure(RFC.Units.LabelLength.L) + ")";
            }
        }

        /// <summary>
        /// The two orientation inputs are only shown in the custom-plane view, one for a
        /// base-vector rotation and one for a custom vector.
        /// </summary>
        public bool OrientationVisibility {
            get {
                return
                    params_.rotation_vec.DirectionType == LinearDirectionType.BASE_VECTOR && is_custom_plane_visible;
            }
        }
        public bool OrientationVisibilityInv {
            get {
                return
                    params_.rotation_vec.DirectionType == LinearDirectionType.CUSTOM_VECTOR && is_custom_plane_visible;
            }
        }
        private void OrientationPlaneChanged(object sender, SelectionChangedEventArgs e) {
            NotifyPropertyChanged("OrientationVisibility");
            NotifyPropertyChanged("OrientationVisibilityInv");
        }
        /// <summary>
        /// For the polygon grid X and Y are shown as U and V, the plane coordinates used in the 2D
        /// preview, with length units; CommonValue is shown as Magnitude with pressure units. UID,
        /// Z and any other property get no column, and all headers are right aligned.
        /// </summary>
        private void DataGridGeneratingColumns(object sender, DataGridAutoGeneratingColumnEventArgs e) {
            string ch = e.Column.Header.ToString();
            Style style = new Style() {
                Setters = { new Setter(ContentControl.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right) }
            };
            e.Column.HeaderStyle = style;
            if (ch == "UID") {
                e.Cancel = true;
            }
            else if (ch == "X") {
                e.Column.Header = "U (" + units.length(RFC.Units.LabelLength.L) + ")";
                e.Column.DisplayIndex = 0;
                e.Cancel = false;
            }
            else if (ch == "Y") {
                e.Column.DisplayIndex = 1;
                e.Column.Header = "V (" + units.length(RFC.Units.LabelLength.L) + ")";
                e.Cancel = false;
            }
            else if (ch == "Z") {
                e.Cancel = true;
            }
            else if (ch == "CommonValue") {
                e.Column.Header = "Magnitude (" + units.pressure(RFC.Units.LabelLength.L) + ")";
                e.Cancel = false;
            }
            else {
                e.Cancel = true;
            }
        }
        
        private void LoadMagnitudeCellSelectionChanged(object sender, RoutedEventArgs e) {

        }
        public RFC.Units units { get; set; }
        public bool magnitude_load_visible {
            get {
                return load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM;
            }
        }
        public bool elevation_load_visible {
            get {
                return load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION;
            }
        }
        public bool nonuniform_load_visible {
            get {
                return load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION;
            }
        }
        public bool is_volume_mode_visible {
            get {
                return params_.bc_application_mode == BCGeometryProjectionMode.BOUNDARY_VOLUME;
            }
        }
        public bool is_custom_plane_visible {
            get {
                return params_.view == BCGeometryApplicationDirection.CUSTOM;
            }
        }
        public bool is_elevation_visible {
            get {
                return params_.bc_application_mode == BCGeometryProjectionMode.ELEVATION;
            }
        }
        /// <summary>
        /// Only these two application modes allow load types other than uniform; the application
        /// and shape handlers enforce this by resetting the load type.
        /// </summary>
        public bool load_type_change_enabled {
            get {
                return
                    params_.bc_application_mode == BCGeometryProjectionMode.INTERIOR_SURFACE ||
                    params_.bc_application_mode == BCGeometryProjectionMode.BOUNDARY_VOLUME
                    ;
            }
        }

        /// <summary>
        /// The base point window works on a copy of the parameters; on a positive result only the
        /// anchor coordinates and the custom-anchor flag are copied back. The preview is redrawn on
        /// every close, accepted or not.
        /// </summary>
        private void BasePointClick(object sender, RoutedEventArgs e) {
            var window = new RFC.BasepointWindow(this, new BCApplicationWizardParameters(params_));
            window.Closing += (closingSender, closingArgs) => {
                if ((closingSender as RFC.BasepointWindow).ModelessResult) {
                    params_.anchor_x = window.params_.anchor_x;
                    params_.anchor_y = window.params_.anchor_y;
                    params_.is_custom_anchor = window.params_.is_custom_anchor;
                }
                updatePreview();
            };
            window.Show();
        }

        /// <summary>
        /// The orientation window edits a copy of load_orientation, which is overwritten only on a
        /// positive result; the load itself changes later, in SyncLoadProp on Okay.
        /// </summary>
        private void OrientationClick(object sender, RoutedEventArgs e) {
            var vm = new OrientationWindowViewModel(new LinearDirection(load_orientation));
            var envelope_result = new RFC.OrientationWindow(this, vm);
            envelope_result.Closing += (closingSender, closingArgs) => {
                if ((closingSender as RFC.OrientationWindow).ModelessResult) {
                    load_orientation.copyFrom(vm.Direction);
                }
            };
            envelope_result.Show();
        }
        public string U_header {
            get {
                return "U (" + units.length(RFC.Units.LabelLength.L) + ")";
            }
        }
        public string V_header {
            get {
                return "V (" + units.length(RFC.Units.LabelLength.L) + ")";
            }
        }
        public string Magnitude_header {
            get {
                return "Magnitude (" + units.pressure(RFC.Units.LabelLength.L) + ")";
            }
        }
        public bool ui_visible {
            get {
                return params_.mode == BCGeometryApplicationMode.COORDINATES;
            }
        }
        /// <summary>
        /// The point grid has content when polygon points are edited or when magnitudes vary by
        /// position.
        /// </summary>
        public bool has_content_for_grid {
            get {
                return params_.mode == BCGeometryApplicationMode.COORDINATES || 
                    load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION;
            }
        }
        public bool rectangle_param_visible {
            get {
                return params_.mode == BCGeometryApplicationMode.RECTANGLE;
            }
        }
        public bool circle_param_visible {
            get {
                return params_.mode == BCGeometryApplicationMode.CIRCLE;
            }
        }
        /// <summary>
        /// Builds a vertex label. In COORDINATES mode with magnitude-by-position, or for
        /// magnitude-by-position alone, id 0 and magnitude 12.5 give "1: 12.5 (unit)". In
        /// COORDINATES mode with any other load type only the number "1" is shown, and in all other
        /// cases the text is empty.
        /// </summary>
        private string getStringForPoint(int id, double magnitude) {
            string label_txt = "";
            if (params_.mode == BCGeometryApplicationMode.COORDINATES
                || load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION) {
                label_txt = magnitude.ToString("g6");
                label_txt = (id + 1).ToString() + ": " + label_txt + " (" + units.pressure(RFC.Units.LabelLength.L) + ")";
            }
            if (params_.mode == BCGeometryApplicationMode.COORDINATES && load_prop.LoadTypeIndex != LoadConditions.LoadType.MAGNITUDE_VS_POSITION) {
                label_txt = (id + 1).ToString();
            }
            return label_txt;
        }
        /// <summary>
        /// Rebuilds all labels in the 2D view. The maps are recreated before the viewport check, so
        /// they exist, if empty, even when there is no viewport. An empty leader marks the anchor,
        /// rectangle and circle get dimension labels, and each polygon vertex gets a magnitude
        /// label.
        /// </summary>
        private void UpdateLabels() {
            dic = new Dictionary<BCPoint, TextLabelWithOffset>();
            back_dic = new Dictionary<TextLabelWithOffset, int>();
            if (_viewport_layout == null) {
                return;
            }
            _viewport_layout.Labels.Clear();
            LeaderAndText lc = new LeaderAndText(new Point3D(params_.anchor_x, params_.anchor_y, 0), "", font_material_name, textColor, 10, 10);
            lc.Selectable = false;
            _viewport_layout.Labels.Add(lc);

            if (params_.mode == BCGeometryApplicationMode.RECTANGLE) {
                // The width label sits below the rectangle at (0, -height/2) and the height label
                // at (width/2, 0) with a 40 pixel offset to the right; for a circle the radius
                // label sits below it at (0, -radius).
                Point3D ptt = new Point3D(0, -params_.rectangular.height / 2d, 0d);
                string txt = "W = " + params_.rectangular.width.ToString("g6") + " (" + units.length(RFC.Units.LabelLength.L) + ")";
                TextLabelWithOffset tt = new(ptt, txt, font_material_name, textColor, outtextColor, new Point2D(0, -10));
                tt.Selectable = false;
                _viewport_layout.Labels.Add(tt);

                Point3D ptt2 = new Point3D(params_.rectangular.width / 2d, 0, 0d);
                string txt2 = "H = " + params_.rectangular.height.ToString("g6")  + " (" + units.length(RFC.Units.LabelLength.L) + ")";
                TextLabelWithOffset tt2 = new(ptt2, txt2, font_material_name, textColor, outtextColor, new Point2D(40, 0));
                tt2.Selectable = false;
                _viewport_layout.Labels.Add(tt2);
            }
            else if (params_.mode == BCGeometryApplicationMode.CIRCLE) {
                Point3D ptt = new Point3D(0, -params_.circle.radius, 0d);
                string txt = "R = " + params_.circle.radius.ToString("g6") + " (" + units.length(RFC.Units.LabelLength.L) + ")";
                TextLabelWithOffset tt = new(ptt, txt, font_material_name, textColor, outtextColor, new Point2D(0, -10));
                tt.Selectable = false;
                _viewport_layout.Labels.Add(tt);
            }

            List<ICurve> outer_polyline = params_.getOuterPolyline();
            List<ICurve> outer2D_polyline = params_.getOuter2DPolyline();
            // The 3D and 2D outer polylines are walked together by index, and labels are placed at
            // the 2D vertices; the last vertex of each polyline is skipped, as in SyncLoadProp.
            for (int pl = 0; pl < outer_polyline.Count; pl++) {
                ICurve pc = outer_polyline[pl];
                ICurve po2d = outer2D_polyline[pl];
                List<Point3D> n = (pc as Entity).Vertices.ToList();
                List<Point3D> n2d = (po2d as Entity).Vertices.ToList();
                for (int i = 0; i < n.Count() - 1; i++) {
                    Point3D pt = n2d[i];
                    double mm = 0;
                    string txt = "";
                    // The value shown depends on the load type: the uniform magnitude, the top
                    // elevation magnitude, or the grid row with the same index as the vertex for
                    // magnitude-by-position.
                    if (load_prop.LoadTypeIndex == LoadConditions.LoadType.UNIFORM) {
                        mm = load_prop.UniformLoad.Magnitude;
                    }
                    else if (load_prop.LoadTypeIndex == LoadConditions.LoadType.ELEVATION) {
                        mm = load_prop.ElevationLoad.TopElevationMagnitude;
                    }
                    else if (load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION) {
                        mm = load_point_magnitudes[i].CommonValue;
                    }
                    txt = getStringForPoint(i, mm);
                    TextLabelWithOffset magnitudeLabel = new(new Point3D(pt.X, pt.Y), txt, font_material_name, textColor, outtextColor, new Point2D(0, 0));
                    magnitudeLabel.Selectable = false;
                    // Only labels that correspond to editable rows, in COORDINATES mode or for
                    // magnitude-by-position, are recorded in the maps and made selectable, so
                    // clicking them can jump to the grid.
                    if (load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION || params_.mode == BCGeometryApplicationMode.COORDINATES) {
                        dic[load_point_magnitudes[i]] = magnitudeLabel;
                        back_dic[magnitudeLabel] = i;
                    }
                    if (params_.mode == BCGeometryApplicationMode.COORDINATES || load_prop.LoadTypeIndex == LoadConditions.LoadType.MAGNITUDE_VS_POSITION) {
                        magnitudeLabel.Selectable = true;
                    }
                    
                    _viewport_layout.Labels.Add(magnitudeLabel);
                }
            }
        }

        /// <summary>
        /// Highlights the label of the row whose magnitude cell took focus in green; rows without a
        /// recorded label are ignored.
        /// </summary>
        private void LoadMagnitudeCellGotFocus(object sender, RoutedEventArgs e) {
            BCPoint point = (sender as RFC.UserInterface.ValidatedTextBox).DataContext as BCPoint;
            if (point == null || !dic.ContainsKey(point)) {
                return;
            }
            dic[point].Selected = false;
            dic[point].Color = System.Drawing.Color.Green;
            _viewport_layout.Labels.Regen();
            _viewport_layout.Invalidate();
        }

        /// <summary>
        /// When a cell loses focus the label's text and colour are refreshed from the row. In
        /// COORDINATES mode every recorded label is also moved to its row's current X and Y, since
        /// the coordinates may have been edited.
        /// </summary>
        private void LoadMagnitudeCellLostFocus(object sender, RoutedEventArgs e) {
            BCPoint point = (sender as RFC.UserInterface.ValidatedTextBox).DataContext as BCPoint;
            if (point == null || !dic.ContainsKey(point)) {
                return;
            }
            dic[point].Selected = false;
            int id = back_dic[dic[point]];
            if (params_.mode == BCGeometryApplicationMode.COORDINATES) {
                for (int i = 0; i < load_point_magnitudes.Count; i++) {
                    var new_pt = load_point_magnitudes[i];
                    if (dic.ContainsKey(new_pt)) {
                        dic[new_pt].AnchorPoint.X = new_pt.X;
                        dic[new_pt].AnchorPoint.Y = new_pt.Y;
                    }
                }
            }
            dic[point].Color = System.Drawing.Color.Black;
            (dic[point] as TextOnly).Text = getStringForPoint(id, point.CommonValue);
            _viewport_layout.Labels.Regen();
            _viewport_layout.Invalidate();
        }

        /// <summary>
        /// Choosing a LoadPoint row clears every label selection in the 2D view, so grid selection
        /// and label selection do not disagree.
        /// </summary>
        private void LoadMagnitudeGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] is LoadPoint) {
                foreach (devDept.Eyeshot.Labels.Label la in _viewport_layout.Labels) {
                    la.Selected = false;
                }
            }
            _viewport_layout.Labels.Regen();
            _viewport_layout.Invalidate();
        }

        public bool is_excess_pp_visibile {
            get {
                return false;
            }
        }

        public ObservableCollection<BCPoint> load_point_magnitudes_ { get; set; }
        /// <summary>
        /// The grid always binds to params_.points; the empty setter lets two-way bindings write
        /// without replacing the collection.
        /// </summary>
        public ObservableCollection<BCPoint> load_point_magnitudes { get => params_.points; set { } }

        private void uniform_magnitude_changed(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Clicking a vertex label, while the first tab is shown, scrolls the grid to the mapped
        /// row and focuses the text box in column 2 for magnitude-by-position or column 0
        /// otherwise. Single-click editing is turned off first, and if the row is not realised yet
        /// nothing is focused.
        /// </summary>
        private void Svp_LabelSelectionChanged(object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs e) {

            if (e.AddedItems.Count() > 0) {
                foreach (devDept.Eyeshot.Labels.Label la in _viewport_layout.Labels) {
                    la.Selected = false;
                }
                var item = e?.AddedItems?.First()?.Item;
                if (!(item is TextLabelWithOffset)) {
                    return;
                }
                var temp = e.AddedItems.First().Item as TextLabelWithOffset;
                if (MainTabControl.SelectedIndex == 0) {
                    polygonPointGrid.CanSingleClickEdit = false;
                    if (back_dic.ContainsKey(temp)) {
                        polygonPointGrid.ScrollIntoView(polygonPointGrid.Items[back_dic[temp]]);
                        int column = 2;
                        if (load_prop.LoadTypeIndex != LoadConditions.LoadType.MAGNITUDE_VS_POSITION) {
                            column = 0;
                        }
                        var myRow = (DataGridRow)polygonPointGrid.ItemContainerGenerator.ContainerFromIndex(back_dic[temp]);
                        if (myRow != null) {
                            System.Windows.Controls.DataGridCell cell = polygonPointGrid.GetCell(myRow, column);
                            myRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            cell.GetVisualChild<ValidatedTextBox>().Focus();
                        }
                        
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The WinForms viewport hosted in GeometryImportHost is released through the shared
        /// cleanup helper before the base close logic.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            RFC.DialogUtilities.CleanupWinformsViewport(ref GeometryImportHost, _viewport_layout);
            base.OnClosed(e);
        }

        /// <summary>
        /// The staging window edits a copy of the duration, and the result replaces duration only
        /// when it closes with a positive result.
        /// </summary>
        private void StagingClick(object sender, RoutedEventArgs e) {
            var window = new RFC.StagingWindow(this, proj, new BoundaryApplicationDuration(duration), Stage.AFTER_LAST);
            window.Closing += (sender_, args_) => {
                var browser_ = sender_ as RFC.StagingWindow;
                if (browser_.ModelessResult) {
                    duration = new RFC.BoundaryApplicationDuration(browser_.duration_);
                }
            };
            window.Show();
        }

        public bool IsProjectStaged
        {
            get
            {
                return _isStaged;
            }
        }

        private IGraphActionProvider _graphActionProvider;

        public bool isSupportPressure {
            get {
                return load_prop is SupportPressureConditions;
            }
        }

        public bool showForceApplication {
            get {
                return load_prop is SupportPressureConditions;
            }
        }

        /// <summary>
        /// Bound for support pressure only: other load types read PASSIVE, and writes are ignored
        /// for them.
        /// </summary>
        public SupportPressureConditions.eForceApplication forceApplication {
            get {
                var spc = load_prop as SupportPressureConditions;

                return spc?.forceApplication ?? SupportPressureConditions.eForceApplication.PASSIVE;
            }

            set {
                var spc = load_prop as SupportPressureConditions;

                if(spc != null)
                {
                    spc.forceApplication = value;
                }
            }
        }

        /// <summary>
        /// Shotcrete uses a selected shotcrete property instead of type and magnitude inputs: it
        /// hides those controls and the colour, narrows the tab column and lists only the
        /// ShotcreteData entries of the project's property library.
        /// </summary>
        private void SetupShotcrete() {
            entityTypeName = "Shotcrete";
            propertyHeader = "Shotcrete Property:";

            showColor = false;

            tabColumnWidth = new GridLength(410);

            showTypeMagnitudeControls = false;

            showPropertySelector = true;

            propertyList.AddRange(proj.PropertyLibrary.Where(x => x is ShotcreteData));
            selectedProperty = propertyList.FirstOrDefault();
        }

        /// <summary>
        /// Support pressure offers only uniform and magnitude-by-position, with display names from
        /// SupportPressureConditions.
        /// </summary>
        private void SetupSupportPressure() {
            entityTypeName = "Support Pressure";
            typeItems = new List<string> {
                SupportPressureConditions.getSupportPressureType(LoadConditions.LoadType.UNIFORM),
                SupportPressureConditions.getSupportPressureType(LoadConditions.LoadType.MAGNITUDE_VS_POSITION)
            };
        }

        /// <summary>
        /// Ordinary loads offer uniform, magnitude-by-position and elevation, shown by their enum
        /// descriptions.
        /// </summary>
        private void SetupLoads() {
            typeItems = new List<string> { EnumViewConverter.GetEnumDescription(LoadConditions.LoadType.UNIFORM), EnumViewConverter.GetEnumDescription(LoadConditions.LoadType.MAGNITUDE_VS_POSITION), EnumViewConverter.GetEnumDescription(LoadConditions.LoadType.ELEVATION) };
        }

        public List<string> typeItems { get; set; }

        public string typeLabel {
            get {
                return $"{entityTypeName} Type:";
            }
        }

        /// <summary>
        /// The type combo works with display strings. Support pressure maps them through its own
        /// names; other loads go through the enum description and EnumStringConverter back to the
        /// enum.
        /// </summary>
        public object typeIndex {
            get {
                if (load_prop is SupportPressureConditions spc) {
                    return SupportPressureConditions.getSupportPressureType(load_prop.LoadTypeIndex);
                }

                return EnumViewConverter.GetEnumDescription(load_prop.LoadTypeIndex);
            }
            set {
                if (load_prop is SupportPressureConditions spc) {
                    spc.setSupportPressureType(value as string);
                }
                else {
                    EnumStringConverter converter = new EnumStringConverter();
                    load_prop.LoadTypeIndex = (LoadConditions.LoadType)converter.ConvertBack(value, typeof(LoadConditions.LoadType), null, null);
                }
                
            }
        }

        public string moveLabel {
            get {
                return $"Move {entityTypeName}";
            }
        }

        public string rotateLabel {
            get {
                return $"Rotate {entityTypeName}";
            }
        }

        public bool showPropertySelector { get; set; }

        public string propertyHeader { get; set; }

        public string editPropertiesTooltip {
            get {
                return $"Edit {entityTypeName} Properties";
            }
        }

        /// <summary>
        /// Runs the injected property editor; when it reports a change, the property list is
        /// rebuilt from its result and the entry whose ID matches the new selection becomes
        /// selected and is written to the shotcrete conditions. Without an editor the command does
        /// nothing.
        /// </summary>
        private void OnEditProperties() {
            if(propertiesAction == null) {
                return;
            }
            if(propertiesAction(proj, _graphActionProvider, selectedProperty, out var newPropList, out var newSelectedProp)) {
                propertyList.Clear();
                foreach(var prop in newPropList) {
                    propertyList.Add(prop);
                    if(prop.ID == newSelectedProp.ID) {

                        selectedProperty = prop;
                        (load_prop as ShotcreteConditions).ShotcretePropertyID = prop.ID;
                    }
                }
            }
        }

        private PropertyData _selectedProperty = null;

        /// <summary>
        /// Raises the change itself so the selector follows programmatic changes, such as the
        /// shotcrete preselection and editor results.
        /// </summary>
        public PropertyData selectedProperty {
            get {
                return _selectedProperty;
            }
            set {
                _selectedProperty = value;
                NotifyPropertyChanged(nameof(selectedProperty));

            }
        }

        private RelayCommand _editPropertiesCommand = null;

        /// <summary>
        /// Editor signature: returns true when the properties changed and gives back the new list
        /// and the property to select.
        /// </summary>
        public delegate bool editPropertiesDelegate<P, T>(CAD3DProject proj, P provider, T selectedProp, out List<T> newProperties, out T newSelectedProp);

        public editPropertiesDelegate<IGraphActionProvider, PropertyData> propertiesAction = null;

        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        public System.Windows.Input.ICommand editPropertiesCommand {
            get {
                if (_editPropertiesCommand == null)
                    _editPropertiesCommand = new RelayCommand((p) => OnEditProperties());
                return _editPropertiesCommand;
            }
        }

    }
}
