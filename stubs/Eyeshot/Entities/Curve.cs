// Stand-in for devDept.Eyeshot.Entities' Point, Line, Curve, CompositeCurve and Solid of the
// Eyeshot CAD component (not served): a point, a segment, a curve kept as its control polygon, a
// chain of curves, and a solid kept as its closed triangle mesh. They draw nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Point : Entity
    {
        public Point(Point3D position)
        {
            Position = position;
        }

        public Point3D Position { get; set; }

        protected override IList<Point3D> BoxPoints => new[] { Position };

        public override object Clone() => new Point((Point3D)Position.Clone()) { Color = Color };
    }

    public class Line : Entity, ICurve
    {
        public Line(Point3D startPoint, Point3D endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }
        public bool IsClosed => false;

        protected override IList<Point3D> BoxPoints => new[] { StartPoint, EndPoint };

        public override object Clone() => new Line((Point3D)StartPoint.Clone(), (Point3D)EndPoint.Clone()) { Color = Color };
    }

    public class Curve : Entity, ICurve
    {
        public Point3D[] ControlPoints { get; set; }

        protected Curve() { }

        public Curve(IList<Point3D> controlPoints)
        {
            ControlPoints = controlPoints.ToArray();
        }

        public bool IsClosed => ControlPoints.Length > 2 && ControlPoints[0] == ControlPoints[ControlPoints.Length - 1];

        protected override IList<Point3D> BoxPoints => ControlPoints;

        public override object Clone() => new Curve(ControlPoints.Select(p => (Point3D)p.Clone()).ToList()) { Color = Color };
    }

    public class CompositeCurve : Entity, ICurve
    {
        public List<ICurve> CurveList { get; }

        public CompositeCurve(IEnumerable<ICurve> curves)
        {
            CurveList = curves.ToList();
        }

        /// <summary>Closed when the chain ends where it starts.</summary>
        public bool IsClosed
        {
            get
            {
                var pts = CurveList.OfType<Entity>().SelectMany(Points).ToList();
                return pts.Count > 2 && pts[0] == pts[pts.Count - 1];
            }
        }

        /// <summary>
        /// A Line or any entity other than LinearPath or Curve gives no points here, so it counts
        /// toward neither IsClosed nor the box; Eyeshot's CompositeCurve takes every member curve
        /// into account.
        /// </summary>
        static IList<Point3D> Points(Entity e) => e is LinearPath l ? l.Vertices : e is Curve c ? c.ControlPoints : (IList<Point3D>)new Point3D[0];

        protected override IList<Point3D> BoxPoints => CurveList.OfType<Entity>().SelectMany(Points).ToList();

        public override object Clone() => new CompositeCurve(CurveList.Select(c => (ICurve)((Entity)c).Clone())) { Color = Color };
    }

    public class Solid : Mesh
    {
        public Solid(IList<Point3D> vertices, IList<IndexTriangle> triangles) : base(vertices, triangles) { }
    }
}
