using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace TunnelProfilerModel
{
    /// <summary>
    /// A tunnel profile made in the profiler: the outer (excavation) curve and, when the tunnel is dug in
    /// stages, the top heading curve, each as a polyline curve (its control points are its vertices) and as
    /// the composite curve of its segments. The profile lies in the XZ plane with the tunnel's axis along +Y,
    /// the placement TunnelProfileAction.OrientEntity turns onto the tunnel's direction. A curve the profile
    /// lacks is null.
    /// </summary>
    public class TunnelProfileModel
    {
        public TunnelProfileModel() { }

        /// <summary>
        /// The arched profile of the parameters, closed: a floor of Width centred on the axis, walls of WallHeight
        /// and a half-circle roof of 16 segments.
        /// </summary>
        public TunnelProfileModel(TunnelProfileParameters parameters)
        {
            Parameters = parameters;
            double r = parameters.Width / 2;
            var points = new List<Point3D> { new Point3D(-r, 0, 0), new Point3D(r, 0, 0) };
            for (int i = 0; i <= 16; i++)
                points.Add(new Point3D(r * Math.Cos(i * Math.PI / 16), 0, parameters.WallHeight + r * Math.Sin(i * Math.PI / 16)));
            points.Add(new Point3D(-r, 0, 0));
            OuterCurve = new LinearPath(points);
        }

        public TunnelProfileParameters Parameters { get; set; } = new TunnelProfileParameters();

        public Curve OuterCurve { get; set; }
        public Curve TopHeadingCurve { get; set; }
        public CompositeCurve OuterCompositeCurve { get; set; }
        public CompositeCurve TopHeadingCompositeCurve { get; set; }
    }

    /// <summary>The profile's settings, edited in the property window; its name labels the nodes made from it.</summary>
    public class TunnelProfileParameters : PropertyData
    {
        public TunnelProfileParameters() : base("Tunnel Profile", null)
        {
            Name = "Tunnel";
        }

        [DisplayProperty("Width", "(0,inf)", Unit.UnitType.LENGTH, "Width")]
        public double Width { get; set; } = 5;

        [DisplayProperty("Wall Height", "(0,inf)", Unit.UnitType.LENGTH, "WallHeight")]
        public double WallHeight { get; set; } = 3;

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(Width));
            tree.AddNodeToRoot(nameof(WallHeight));
            return tree;
        }
    }
}
