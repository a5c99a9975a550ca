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
    /// (points in one plane, one per line) with the direction it is projected along onto the model,
    /// the spacings, and for a path pattern the path's two ends. SupportCommands projects
    /// bolt_preview_points (or the path) onto the faces the outline meets.
    /// </summary>
    public class AddBoltPatternUCVM : DialogViewModelBase
    {
        public delegate void ShowPropertiesLauncherHandler(object sender);

        /// <summary>Raised by the Properties button: the host opens the bolt property dialog.</summary>
        public event ShowPropertiesLauncherHandler ShowPropertiesLauncher;

        private readonly CAD3DProject _proj;
        private string _outlineText = "";
        private string _searchDirectionText = "0, 0, -1";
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
            params_ = new BCApplicationWizardParameters();
            // An edited pattern starts from the outline and direction it was laid with.
            if (bcParams != null)
            {
                params_.bc_spacing_mode = bcParams.bc_spacing_mode;
                if (bcParams.search_direction != null)
                    _searchDirectionText = FormatPoint(bcParams.search_direction.AsPoint);
                if (bcParams.BlankEntity is Region r && r.ContourList.FirstOrDefault() is LinearPath lp)
                    _outlineText = string.Join(Environment.NewLine, (lp.IsClosed ? lp.Vertices.Take(lp.Vertices.Length - 1) : lp.Vertices).Select(FormatPoint));
            }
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

        /// <summary>The outline's corners, "x, y, z" one per line.</summary>
        public string OutlineText
        {
            get => _outlineText;
            set { _outlineText = value; UpdateShape(); NotifyPropertyChanged(); }
        }

        /// <summary>The direction the outline is projected along onto the model, "x, y, z".</summary>
        public string SearchDirectionText
        {
            get => _searchDirectionText;
            set { _searchDirectionText = value; UpdateShape(); NotifyPropertyChanged(); }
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
                var corners = ((LinearPath)region.ContourList[0]).Vertices.Select(region.Plane.Project).ToList();
                double u0 = corners.Min(c => c.X), u1 = corners.Max(c => c.X), v0 = corners.Min(c => c.Y), v1 = corners.Max(c => c.Y);
                for (double u = u0 + bolt_application_prop.HorizontalOffset; u <= u1; u += bolt_application_prop.HorizontalSpacing)
                    for (double v = v0 + bolt_application_prop.VerticalOffset; v <= v1; v += bolt_application_prop.VerticalSpacing)
                    {
                        Point3D p = region.Plane.PointAt(new Point2D(u, v));
                        if (region.IsPointInside(p) || region.IsPointOnContour(p, 1e-8))
                            points.Add(p);
                    }
                return points;
            }
        }

        /// <summary>The outline and direction become the wizard parameters' flat entity and search direction.</summary>
        private void UpdateShape()
        {
            var pts = (_outlineText ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint).Where(p => p != null).ToList();
            Point3D d = ParsePoint(_searchDirectionText);
            if (d != null && !d.Equals(Point3D.Origin))
            {
                params_.search_direction = new Vector3D(d.X, d.Y, d.Z);
            }
            if (pts.Count < 3)
            {
                params_.BlankEntity = null;
                return;
            }
            pts.Add((Point3D)pts[0].Clone());
            params_.BlankEntity = new Region(new ICurve[] { new LinearPath(pts) }, new Plane(pts[0], pts[1], pts[2]));
        }

        private static Point3D ParsePoint(string s)
        {
            var n = (s ?? "").Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ? d : double.NaN).ToArray();
            return n.Length == 3 && !n.Any(double.IsNaN) ? new Point3D(n[0], n[1], n[2]) : null;
        }

        private static string FormatPoint(Point3D p) => string.Format(CultureInfo.CurrentCulture, "{0:G6}, {1:G6}, {2:G6}", p.X, p.Y, p.Z);

        public override bool CanOkay(object parameter) => selected_bolt_prop != null && params_.BlankEntity != null;

        /// <summary>Back to the first step after the shape was rejected: the wizard stays open for a new outline.</summary>
        public void RestartFlow()
        {
            DialogResult = false;
            NotifyAllPropertiesChanged();
        }
    }
}
