using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace RFC
{
    public partial class LoadPoint
    {
        public LoadPoint() { }

        public int Index { get; set; }
        /// <summary>A point of the load outline's boundary (not one filled in inside it).</summary>
        public bool IsBoundary { get; set; }
        /// <summary>The point on the faces the load lies on (the unprojected one until projected).</summary>
        public Point3D Point { get => _point ?? unprojected; set => _point = value; }
        private Point3D _point;
    }

    public partial class LinearDirection
    {
        private bool _flipDirection;

        /// <summary>The direction is taken the other way round.</summary>
        public bool FlipDirection { get => _flipDirection; set { _flipDirection = value; RaisePropertyChanged(nameof(FlipDirection)); } }
    }

    public abstract partial class LoadConditions
    {
        /// <summary>True when the load acts along one vector everywhere (custom or base vector) rather than along each face's normal.</summary>
        public bool isConstantNormal() => OrientationType == LoadOrientationType.CUSTOM_VECTOR || OrientationType == LoadOrientationType.BASE_VECTOR;

        /// <summary>The load's vector (custom: VectorX/Y/Z; base: from trend and plunge), unit length.</summary>
        public Vector3D getConstantNormal()
        {
            var d = new LinearDirection
            {
                DirectionType = OrientationType == LoadOrientationType.BASE_VECTOR ? LinearDirectionType.TrendPlunge : LinearDirectionType.CUSTOM_VECTOR,
                DegTrend = Trend, DegPlunge = Plunge, X = VectorX, Y = VectorY, Z = VectorZ
            }.Vector;
            if (d.Length > 0)
                d.Normalize();
            return d;
        }
    }

    /// <summary>The normals of a load's face arrows.</summary>
    public static class LoadFaceView
    {
        /// <summary>The load's constant vector, or the normal of the face the point lies on (else of the face whose plane is nearest).</summary>
        public static Vector3D getNormal(Point3D point, List<Tuple<Plane, List<ICurve>, Region>> faces, List<Vector3D> normals, LoadConditions prop)
        {
            if (prop.isConstantNormal())
                return prop.getConstantNormal();
            int best = -1;
            double nearest = double.MaxValue;
            for (int i = 0; i < faces.Count; i++)
            {
                double d = Math.Abs(faces[i].Item1.DistanceTo(point));
                if (d < 1e-6 && (faces[i].Item3.IsPointInside(point) || faces[i].Item3.IsPointOnContour(point, 1e-6)))
                    return normals[i];
                if (d < nearest)
                {
                    nearest = d;
                    best = i;
                }
            }
            return best < 0 ? new Vector3D(0, 0, 1) : normals[best];
        }
    }

    /// <summary>A label model that carries the view label drawing it.</summary>
    public class BCTextLabelModel : LabelModel
    {
        public BCTextLabelModel(string text, Point3D location, Label label) : base(text, location)
        {
            Label = label;
        }

        public Label Label { get; }
    }

    public partial class Geometer
    {
        public static void UpdateBoundingBox(Entity entity) => entity?.UpdateBoundingBox(null);

        /// <summary>
        /// Each entity the pieces lie on (a mesh piece: its node's, the volume), as the mesh of their triangles (the whole
        /// entity for a piece without indices; one mesh of all of them for pieces of several meshes), the pieces' level,
        /// and the indices of those pieces in the list given.
        /// </summary>
        public static List<Tuple<Entity, EntityLevel, List<int>>> getEntityFromEntityPieces(List<EntityPiece> pieces) =>
            Enumerable.Range(0, pieces.Count).Where(i => pieces[i].Entity != null).GroupBy(i => pieces[i].Entity is Mesh ? pieces[i].Node ?? (object)pieces[i].Entity : pieces[i].Entity).Select(g =>
            {
                var entities = g.GroupBy(i => pieces[i].Entity).Select(e =>
                {
                    var indices = e.SelectMany(i => pieces[i].Indices).Distinct().ToList();
                    return !(e.Key is Mesh mesh) || indices.Count == 0 ? e.Key : new Mesh(mesh.Vertices, indices.Select(i => mesh.Triangles[i]).ToList());
                }).ToList();
                var level = pieces[g.First()].EntityLevel;
                if (entities.Count == 1)
                    return Tuple.Create(entities[0], level, g.ToList());
                var vertices = new List<Point3D>();
                var triangles = new List<IndexTriangle>();
                foreach (Mesh m in entities)
                {
                    triangles.AddRange(m.Triangles.Select(t => new IndexTriangle(t.V1 + vertices.Count, t.V2 + vertices.Count, t.V3 + vertices.Count)));
                    vertices.AddRange(m.Vertices);
                }
                return Tuple.Create((Entity)new Mesh(vertices, triangles), level, g.ToList());
            }).ToList();

        /// <summary>The mesh's boundary loops as closed polylines.</summary>
        public static Curve[] getBoundingCurves(Mesh mesh) =>
            mesh == null ? new Curve[0] : boundaryLoops(mesh.Triangles, mesh.Vertices).Cast<Curve>().ToArray();
    }

    public partial class CAD3DGraph
    {
        /// <summary>The box around the external volumes; false when there are none.</summary>
        public bool BoundingBoxOfExternalShell(out Point3D min, out Point3D max)
        {
            var pts = getExternalVolumeLeaves().SelectMany(g => g.CleanEntities).Where(e => e != null).SelectMany(e =>
            {
                e.UpdateBoundingBox(null);
                return e.BoxMin == null ? new Point3D[0] : new[] { e.BoxMin, e.BoxMax };
            }).ToList();
            min = max = null;
            if (pts.Count == 0)
                return false;
            Utility.BoundingBox(pts, out min, out max);
            return true;
        }
    }

    public partial class AddLoadToSelectedModel
    {
        private LinearDirection _linearDir;

        /// <summary>Set when the load's direction changed (cleared by whoever redraws).</summary>
        public bool LinearDirChanged { get; set; }

        /// <summary>The load's direction as edited in the dialog; changes go to the load's orientation.</summary>
        public LinearDirection LinearDir
        {
            get
            {
                if (_linearDir == null)
                    LinearDir = new LinearDirection
                    {
                        DirectionType = (LinearDirectionType)Enum.Parse(typeof(LinearDirectionType), LoadPropertyData.OrientationType.ToString() == "NORMAL_TO_EXCAVATION_FACE" ? "OUTWARD_NORMAL" : LoadPropertyData.OrientationType.ToString()),
                        FlipDirection = LoadPropertyData.FlipOrientation,
                        DegTrend = LoadPropertyData.Trend, DegPlunge = LoadPropertyData.Plunge,
                        X = LoadPropertyData.VectorX, Y = LoadPropertyData.VectorY, Z = LoadPropertyData.VectorZ
                    };
                return _linearDir;
            }
            set
            {
                if (_linearDir != null)
                    _linearDir.PropertyChanged -= linearDirPropertyChanged;
                _linearDir = value;
                _linearDir.PropertyChanged += linearDirPropertyChanged;
                linearDirPropertyChanged(value, null);
            }
        }

        private void linearDirPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var d = _linearDir;
            // A direction by trend and plunge is the load's base vector.
            if (Enum.TryParse(d.DirectionType == LinearDirectionType.TrendPlunge ? nameof(LoadConditions.LoadOrientationType.BASE_VECTOR) : d.DirectionType.ToString(), out LoadConditions.LoadOrientationType type))
                LoadPropertyData.OrientationType = type;
            LoadPropertyData.FlipOrientation = d.FlipDirection;
            LoadPropertyData.Trend = d.DegTrend;
            LoadPropertyData.Plunge = d.DegPlunge;
            LoadPropertyData.VectorX = d.X;
            LoadPropertyData.VectorY = d.Y;
            LoadPropertyData.VectorZ = d.Z;
            LinearDirChanged = true;
        }

        /// <summary>After the load type changed: the new type's point magnitudes follow its settings.</summary>
        public void UpdateLoadType(EntityLevel appliedOn)
        {
            if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                SetElevationMagnitudes();
            else if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
                ChangeAllMagnitudes(false, LoadPropertyData.UniformLoad.Magnitude);
        }

        /// <summary>Every uniform load point takes the magnitude.</summary>
        public void ChangeAllMagnitudes(bool isEdit, double magnitude)
        {
            foreach (var p in LoadPropertyData.UniformLoad.Points)
                p.Magnitude = magnitude;
        }

        /// <summary>Each elevation load point: the top magnitude plus the delta per unit of depth below the highest point (against gravity).</summary>
        public void SetElevationMagnitudes()
        {
            var load = LoadPropertyData.ElevationLoad;
            var up = GravityDirection?.GravityDirection == null ? new Vector3D(0, 0, 1)
                : new Vector3D(-GravityDirection.GravityDirection.X, -GravityDirection.GravityDirection.Y, -GravityDirection.GravityDirection.Z);
            if (up.Length > 0)
                up.Normalize();
            if (load.Points.Count == 0)
                return;
            double top = load.Points.Max(p => Vector3D.Dot(up, new Vector3D(p.Point.X, p.Point.Y, p.Point.Z)));
            foreach (var p in load.Points)
                p.Magnitude = load.TopElevationMagnitude + load.DeltaElevationPerUnitLength * (top - Vector3D.Dot(up, new Vector3D(p.Point.X, p.Point.Y, p.Point.Z)));
        }
    }
}

namespace RFC
{
    public partial class LinearDirection
    {
        /// <summary>Takes the other direction's values.</summary>
        public void copyFrom(LinearDirection other)
        {
            DirectionType = other.DirectionType;
            DegTrend = other.DegTrend;
            DegPlunge = other.DegPlunge;
            X = other.X;
            Y = other.Y;
            Z = other.Z;
            FlipDirection = other.FlipDirection;
            RaisePropertyChanged(null);
        }
    }

    public partial class TemporaryGeometry
    {
        /// <summary>The preview nodes the view keeps to update in place (the stand-in view keeps none: previews are set anew).</summary>
        public List<GeometryNode> GeometryPool { get; } = new List<GeometryNode>();
    }
}

namespace RFC
{
    public partial class LoadPoint
    {
        public double X { get => Point.X; set => Point = new Point3D(value, Point.Y, Point.Z); }
        public double Y { get => Point.Y; set => Point = new Point3D(Point.X, value, Point.Z); }
        public double Z { get => Point.Z; set => Point = new Point3D(Point.X, Point.Y, value); }

        /// <summary>Keeps the point as picked (before projection onto the faces).</summary>
        public void SaveUnprojected() => unprojected = new Point3D(Point.X, Point.Y, Point.Z);
    }

    public partial class AddLoadToSelectedModel
    {
        /// <summary>The stages the load applies in.</summary>
        public BoundaryApplicationDuration Duration => new BoundaryApplicationDuration(InstallStage, RemovalStage);

        // The load's points are the selected pieces' corners: elevation magnitudes are given at them.
        public void FaceSelectionInitialize(List<Entity> entities) => initializePoints(entities);
        public void EdgeSelectionInitialize(List<Entity> entities) => initializePoints(entities);
        public void VertexSelectionInitialize(List<Entity> entities) => initializePoints(entities);

        private void initializePoints(List<Entity> entities)
        {
            var corners = entities.SelectMany(e => e is Point p ? new[] { p.Position } : e.Vertices)
                .GroupBy(p => (p.X, p.Y, p.Z)).Select(g => g.First()).ToList();
            LoadPropertyData.ElevationLoad.Points = new System.Collections.ObjectModel.ObservableCollection<LoadPoint>(
                corners.Select((p, i) => new LoadPoint(new Point3D(p.X, p.Y, p.Z), 0) { Index = i, IsBoundary = true }));
            SetElevationMagnitudes();
        }
    }
}
