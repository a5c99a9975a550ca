using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>The plane the wizard's shape is drawn in: its first letter is the sketch's x axis, its second the y axis; CUSTOM: a plane given by a vector.</summary>
    public enum BCGeometryApplicationDirection { XY, YX, XZ, ZX, YZ, ZY, CUSTOM }

    /// <summary>How the wizard's shape finds the faces it applies to.</summary>
    public enum BCGeometryProjectionMode
    {
        REGULAR, REGULAR_EXPRESSION, SINGLELAYER, MULTILAYER, BOUNDARY_VOLUME, ELEVATION, INTERIOR_SURFACE, LASSO_LINE,
        OnlySelf, UseEntireAssembly, UseObjectAsInput, UsePickedObject
    }

    /// <summary>How pattern points are spaced on the found faces.</summary>
    public enum BCGeometrySpacingMode { ProjectionMode, BoltParametrizationMode }

    /// <summary>A vertex of the wizard's shape (sketch coordinates) with the value given there.</summary>
    public class BCPoint : PropertyChangedRaiser
    {
        public BCPoint() { }

        public BCPoint(double x, double y, double z, double commonValue)
        {
            point = new Point3D(x, y, z);
            CommonValue = commonValue;
        }

        public BCPoint(BCPoint other) : this(other.X, other.Y, other.Z, other.CommonValue) { }

        public Point3D point { get; set; } = new Point3D(0, 0, 0);
        public double X { get => point.X; set { point.X = value; RaisePropertyChanged(nameof(X)); } }
        public double Y { get => point.Y; set { point.Y = value; RaisePropertyChanged(nameof(Y)); } }
        public double Z { get => point.Z; set { point.Z = value; RaisePropertyChanged(nameof(Z)); } }

        private double _commonValue;
        public double CommonValue { get => _commonValue; set { _commonValue = value; RaisePropertyChanged(nameof(CommonValue)); } }
    }

    /// <summary>The shape's vertices; CollectionFinalized follows each finished change.</summary>
    public class BCPointCollection : ObservableCollection<BCPoint>
    {
        public event Action<object> CollectionFinalized;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            CollectionFinalized?.Invoke(this);
        }
    }

    public class BCRectangle { public double width { get; set; } = 1; public double height { get; set; } = 1; }
    public class BCCircle { public double radius { get; set; } = 1; }
    public class BCPolyline { public BCPointCollection points { get; } = new BCPointCollection(); }

    public partial class BCApplicationWizardParameters
    {
        /// <summary>Segments of a circle's outline.</summary>
        public const int CircleSegments = 36;

        public BCApplicationWizardParameters() { }

        public BCApplicationWizardParameters(BCApplicationWizardParameters other)
        {
            mode = other.mode;
            geom_node_ids.AddRange(other.geom_node_ids);
            search_direction = other.search_direction == null ? null : new Vector3D(other.search_direction.X, other.search_direction.Y, other.search_direction.Z);
            BlankEntity = (Entity)other.BlankEntity?.Clone();
            bc_application_mode = other.bc_application_mode;
            bc_spacing_mode = other.bc_spacing_mode;
            spill = other.spill;
            view = other.view;
            translation = new Point3D(other.translation.X, other.translation.Y, other.translation.Z);
            rotation = new Point3D(other.rotation.X, other.rotation.Y, other.rotation.Z);
            rotation_vec = new LinearDirection(other.rotation_vec);
            projection_plane_direction = other.projection_plane_direction == null ? null : new Vector3D(other.projection_plane_direction.X, other.projection_plane_direction.Y, other.projection_plane_direction.Z);
            rectangular.width = other.rectangular.width;
            rectangular.height = other.rectangular.height;
            circle.radius = other.circle.radius;
            foreach (var p in other.points)
                points.Add(new BCPoint(p));
            anchor_x = other.anchor_x;
            anchor_y = other.anchor_y;
            is_custom_anchor = other.is_custom_anchor;
        }

        public BCGeometryProjectionMode bc_application_mode { get; set; } = BCGeometryProjectionMode.REGULAR;
        public BCGeometrySpacingMode bc_spacing_mode { get; set; } = BCGeometrySpacingMode.ProjectionMode;
        /// <summary>Faces only grazed at another face's edge still count as covered (see the spatial searches).</summary>
        public bool spill { get; set; }
        /// <summary>The way back from the faces to the shape.</summary>
        public Vector3D conter_serach_direction => search_direction == null ? null : new Vector3D(-search_direction.X, -search_direction.Y, -search_direction.Z);

        public BCGeometryApplicationDirection view { get; set; } = BCGeometryApplicationDirection.XY;
        /// <summary>Where the sketch's anchor lies in the model.</summary>
        public Point3D translation { get; set; } = new Point3D(0, 0, 0);
        /// <summary>X: the shape's turn in its plane (degrees, anticlockwise).</summary>
        public Point3D rotation { get; set; } = new Point3D(0, 0, 0);
        /// <summary>The normal of a CUSTOM plane.</summary>
        public LinearDirection rotation_vec { get; set; } = new LinearDirection { DirectionType = LinearDirectionType.CUSTOM_VECTOR, X = 0, Y = 0, Z = 1 };
        /// <summary>The direction the shape is projected along (null: the plane's normal).</summary>
        public Vector3D projection_plane_direction { get; set; }

        public BCRectangle rectangular { get; } = new BCRectangle();
        public BCCircle circle { get; } = new BCCircle();
        public BCPolyline polyline { get; } = new BCPolyline();
        /// <summary>The shape's vertices with their values (for a rectangle or circle, kept in step with its outline).</summary>
        public BCPointCollection points => polyline.points;

        /// <summary>The sketch point put at translation.</summary>
        public double anchor_x { get; set; }
        public double anchor_y { get; set; }
        public bool is_custom_anchor { get; set; }

        public void setCommonValueForAll(double value)
        {
            foreach (var p in points)
                p.CommonValue = value;
        }

        /// <summary>The mode whose description (its name) is given.</summary>
        public bool TryGetApplicationFromDescription(string description, ref BCGeometryProjectionMode mode) =>
            description != null && Enum.TryParse(description, out mode);

        /// <summary>The plane's axes: the sketch's x and y directions and the normal.</summary>
        public void getAxes(out Vector3D ax, out Vector3D ay, out Vector3D normal)
        {
            Vector3D X = new Vector3D(1, 0, 0), Y = new Vector3D(0, 1, 0), Z = new Vector3D(0, 0, 1);
            switch (view)
            {
                case BCGeometryApplicationDirection.YX: ax = Y; ay = X; break;
                case BCGeometryApplicationDirection.XZ: ax = X; ay = Z; break;
                case BCGeometryApplicationDirection.ZX: ax = Z; ay = X; break;
                case BCGeometryApplicationDirection.YZ: ax = Y; ay = Z; break;
                case BCGeometryApplicationDirection.ZY: ax = Z; ay = Y; break;
                case BCGeometryApplicationDirection.CUSTOM:
                    var p = new Plane(new Point3D(0, 0, 0), rotation_vec.Vector);
                    ax = p.AxisX; ay = p.AxisY; break;
                default: ax = X; ay = Y; break;
            }
            normal = Vector3D.Cross(ax, ay);
            normal.Normalize();
        }

        /// <summary>The shape's outline in its sketch (z = 0, closed, anchor at the origin); empty when it has under three vertices.</summary>
        public List<ICurve> getOuter2DPolyline()
        {
            List<Point3D> outline;
            if (mode == BCGeometryApplicationMode.RECTANGLE || mode == BCGeometryApplicationMode.CIRCLE)
            {
                double w = rectangular.width / 2, h = rectangular.height / 2, r = circle.radius;
                outline = mode == BCGeometryApplicationMode.RECTANGLE
                    ? new List<Point3D> { new Point3D(-w, -h, 0), new Point3D(w, -h, 0), new Point3D(w, h, 0), new Point3D(-w, h, 0) }
                    : Enumerable.Range(0, CircleSegments).Select(i => new Point3D(r * Math.Cos(2 * Math.PI * i / CircleSegments), r * Math.Sin(2 * Math.PI * i / CircleSegments), 0)).ToList();
                double value = points.Count > 0 ? points[0].CommonValue : 0;
                while (points.Count > outline.Count)
                    points.RemoveAt(points.Count - 1);
                for (int i = 0; i < outline.Count; i++)
                {
                    if (i == points.Count)
                        points.Add(new BCPoint(0, 0, 0, value));
                    points[i].point = new Point3D(outline[i].X, outline[i].Y, 0);
                }
            }
            else
                outline = points.Select(p => new Point3D(p.X, p.Y, 0)).ToList();
            if (outline.Count < 3)
                return new List<ICurve>();
            var closed = outline.Select(p => new Point3D(p.X - anchor_x, p.Y - anchor_y, 0)).ToList();
            closed.Add((Point3D)closed[0].Clone());
            return new List<ICurve> { new LinearPath(closed) };
        }

        /// <summary>The outline in the sketch as an entity (a lone point while it has under three vertices).</summary>
        public Entity getBlank2DEntity() => getOuter2DPolyline().FirstOrDefault() as Entity ?? new LinearPath(new List<Point3D> { new Point3D(0, 0, 0) });

        /// <summary>The region the closed outline bounds, as a flat mesh (a lone point while there is none).</summary>
        private static Entity getFlatOutline(List<ICurve> outline)
        {
            var loop = outline.OfType<Entity>().FirstOrDefault()?.Vertices;
            if (loop == null)
                return new LinearPath(new List<Point3D> { new Point3D(0, 0, 0) });
            return (Entity)new Region(outline, Utility.FitPlane(loop)).ConvertToMesh(0, Mesh.natureType.Plain) ?? new LinearPath(loop);
        }

        /// <summary>The outline placed in the model: turned by rotation.X in the view's plane and moved to translation.</summary>
        public List<ICurve> getOuterPolyline()
        {
            getAxes(out var ax, out var ay, out _);
            double a = rotation.X.ToRadians(), c = Math.Cos(a), s = Math.Sin(a);
            return getOuter2DPolyline().Select(pl => (ICurve)new LinearPath(((Entity)pl).Vertices
                .Select(p => translation + ax * (c * p.X - s * p.Y) + ay * (s * p.X + c * p.Y)).ToList())).ToList();
        }
    }
}
