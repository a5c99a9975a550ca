namespace JointBlock_UI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Eyeshot3DView;
    using JointBlock_Model;
    using RFC;
    using RFC.GenericViewModel;
    using RFC.UserInterface;

    /// <summary>
    /// The bolt pattern wizard: the bolt property, the stages, the outline the pattern is laid in
    /// (its vertices in a plane of the view through an origin, projected onto the model along the
    /// plane's normal), the spacings, and for a path pattern the path's two ends. SupportCommands
    /// projects bolt_preview_points (or the path) onto the faces the outline meets.
    /// </summary>
    public class AddBoltPatternUCVM : DialogViewModelBase
    {
        public delegate void ShowPropertiesLauncherHandler(object sender);

        /// <summary>Raised by the Properties button: the host opens the bolt property dialog.</summary>
        public event ShowPropertiesLauncherHandler ShowPropertiesLauncher;

        private readonly CAD3DProject _proj;
        private string _outlineText = "";
        private bool _flipDirection;
        private BoltDataLE _selectedBoltProp;
        private ICommand _showPropertiesCommand;

        public AddBoltPatternUCVM(RFCViewportLayout vl, CAD3DProject proj, BCApplicationWizardParameters bcParams, BoltDataLE boltProp,
            BoltApplicationProperties appProps, BoundaryApplicationDuration duration, Stage defaultRemovalStage, bool isStaging, bool initEyeshotViewport)
        {
            _proj = proj;
            IsStaging = isStaging;
            bolt_application_prop = appProps != null ? new BoltApplicationProperties(appProps) : new BoltApplicationProperties();
            bolt_application_prop.IsPattern = true;
            duration_ = duration != null ? new BoundaryApplicationDuration(duration) : new BoundaryApplicationDuration(proj.Stages.First(), defaultRemovalStage);
            RemovalStages = new ObservableCollection<Stage>(proj.Stages);
            RemovalStages.Add(Stage.AFTER_LAST);
            volume_leaves = proj.GeomGraph.getExternalVolumeLeaves().ToList();
            picked_geometry_node = volume_leaves.FirstOrDefault();
            // An edited pattern starts from the shape and direction it was laid with.
            params_ = bcParams != null ? new BCApplicationWizardParameters(bcParams) : new BCApplicationWizardParameters();
            params_.mode = BCGeometryApplicationMode.COORDINATES;
            _outlineText = string.Join(Environment.NewLine, params_.points.Select(p => string.Format(CultureInfo.CurrentCulture, "{0:G6}, {1:G6}", p.X, p.Y)));
            params_.getAxes(out _, out _, out Vector3D n);
            _flipDirection = params_.search_direction != null && Vector3D.Dot(params_.search_direction, n) < 0;
            UpdateBoltPropCollection();
            selected_bolt_prop = boltProp != null ? bolt_prop_collection.FirstOrDefault(b => b.ID == boltProp.ID) ?? bolt_prop_collection.FirstOrDefault() : bolt_prop_collection.FirstOrDefault();
            UpdateShape();
        }

        public override string DefaultTitle => "Add Bolt Pattern";

        public bool IsStaging { get; }
        public BCApplicationWizardParameters params_ { get; }
        public BoltApplicationProperties bolt_application_prop { get; }
        public BoundaryApplicationDuration duration_ { get; }
        public ObservableCollection<Stage> Stages => new ObservableCollection<Stage>(_proj.Stages);
        public ObservableCollection<Stage> RemovalStages { get; }

        public List<GeometryNode> volume_leaves { get; }
        /// <summary>The volume the pattern is laid on when the outline picks one object.</summary>
        public GeometryNode picked_geometry_node { get; set; }

        /// <summary>The pattern goes on the picked volume only (its neighbours are imprinted but take no bolts).</summary>
        public bool OnlyPickedVolume
        {
            get => params_.bc_application_mode == BCGeometryProjectionMode.UsePickedObject;
            set { params_.bc_application_mode = value ? BCGeometryProjectionMode.UsePickedObject : BCGeometryProjectionMode.REGULAR; NotifyPropertyChanged(); }
        }

        public ObservableCollection<BlockJointBoltData> bolt_prop_collection { get; } = new ObservableCollection<BlockJointBoltData>();

        public BoltDataLE selected_bolt_prop
        {
            get => _selectedBoltProp;
            set { _selectedBoltProp = value; NotifyPropertyChanged(); }
        }

        /// <summary>The project's bolt properties, as the property dialog left them.</summary>
        public void UpdateBoltPropCollection()
        {
            bolt_prop_collection.Clear();
            foreach (var b in _proj.PropertyLibrary.OfType<BlockJointBoltData>())
                bolt_prop_collection.Add(b);
        }

        public ICommand ShowPropertiesCommand => _showPropertiesCommand ?? (_showPropertiesCommand = new RelayCommand(o => ShowPropertiesLauncher?.Invoke(this)));

        /// <summary>The outline's corners in the plane (along its x and y axes from the origin), "x, y" one per line.</summary>
        public string OutlineText
        {
            get => _outlineText;
            set { _outlineText = value; UpdateShape(); NotifyPropertyChanged(); }
        }

        public Array Views => Enum.GetValues(typeof(BCGeometryApplicationDirection));

        /// <summary>The plane the outline is drawn in.</summary>
        public BCGeometryApplicationDirection View
        {
            get => params_.view;
            set { params_.view = value; UpdateShape(); NotifyPropertyChanged(); }
        }

        /// <summary>Where the outline's origin lies in the model.</summary>
        public Point3D Origin
        {
            get => params_.translation;
            set { params_.translation = value; UpdateShape(); NotifyPropertyChanged(); }
        }

        /// <summary>The model lies on the positive side of the plane (the outline is projected along its normal, not against it).</summary>
        public bool FlipDirection
        {
            get => _flipDirection;
            set { _flipDirection = value; UpdateShape(); NotifyPropertyChanged(); }
        }

        public bool UsePath
        {
            get => params_.bc_spacing_mode == BCGeometrySpacingMode.BoltParametrizationMode;
            set { params_.bc_spacing_mode = value ? BCGeometrySpacingMode.BoltParametrizationMode : BCGeometrySpacingMode.ProjectionMode; NotifyPropertyChanged(); }
        }

        /// <summary>The ends of the path a path pattern follows (projected onto the faces before use).</summary>
        public Point3D parametrization_start { get; set; } = new Point3D();
        public Point3D parametrization_end { get; set; } = new Point3D();

        /// <summary>
        /// The points of the pattern in the outline's plane: a grid at the property's horizontal and
        /// vertical spacings along the plane's axes, from the outline's lower corner plus the offsets,
        /// keeping the points inside the outline.
        /// </summary>
        public List<Point3D> bolt_preview_points
        {
            get
            {
                var points = new List<Point3D>();
                if (!(params_.BlankEntity is Region region) || bolt_application_prop.HorizontalSpacing <= 0 || bolt_application_prop.VerticalSpacing <= 0)
                    return points;
                params_.getAxes(out Vector3D ax, out Vector3D ay, out _);
                Point3D o = params_.translation;
                var corners = ((LinearPath)region.ContourList[0]).Vertices;
                double u0 = corners.Min(c => Vector3D.Dot(c - o, ax)), u1 = corners.Max(c => Vector3D.Dot(c - o, ax));
                double v0 = corners.Min(c => Vector3D.Dot(c - o, ay)), v1 = corners.Max(c => Vector3D.Dot(c - o, ay));
                for (double u = u0 + bolt_application_prop.HorizontalOffset; u <= u1; u += bolt_application_prop.HorizontalSpacing)
                    for (double v = v0 + bolt_application_prop.VerticalOffset; v <= v1; v += bolt_application_prop.VerticalSpacing)
                    {
                        Point3D p = o + ax * u + ay * v;
                        if (region.IsPointInside(p) || region.IsPointOnContour(p, 1e-8))
                            points.Add(p);
                    }
                return points;
            }
        }

        /// <summary>
        /// The outline becomes the wizard parameters' shape (its vertices, placed by the plane and origin) and flat
        /// entity; the search direction runs from the model back to the plane (against the projection).
        /// </summary>
        private void UpdateShape()
        {
            params_.points.Clear();
            foreach (string line in (_outlineText ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var n = line.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ? d : double.NaN).ToArray();
                if (n.Length >= 2 && !double.IsNaN(n[0]) && !double.IsNaN(n[1]))
                    params_.points.Add(new BCPoint(n[0], n[1], 0, 0));
            }
            params_.getAxes(out _, out _, out Vector3D normal);
            params_.search_direction = _flipDirection ? new Vector3D(-normal.X, -normal.Y, -normal.Z) : normal;
            params_.projection_plane_direction = null;
            var outline = params_.getOuterPolyline().FirstOrDefault();
            params_.BlankEntity = outline == null ? null : new Region(new[] { outline }, new Plane(params_.translation, normal));
        }

        public override bool CanOkay(object parameter) => selected_bolt_prop != null && params_.BlankEntity != null;

        /// <summary>Back to the first step after the shape was rejected: the wizard stays open for a new outline.</summary>
        public void RestartFlow()
        {
            DialogResult = false;
            NotifyAllPropertiesChanged();
        }
    }
}
