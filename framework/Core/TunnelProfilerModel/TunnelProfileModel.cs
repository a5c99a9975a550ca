using devDept.Eyeshot.Entities;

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
        public TunnelProfileParameters Parameters { get; set; } = new TunnelProfileParameters();

        public Curve OuterCurve { get; set; }
        public Curve TopHeadingCurve { get; set; }
        public CompositeCurve OuterCompositeCurve { get; set; }
        public CompositeCurve TopHeadingCompositeCurve { get; set; }
    }

    /// <summary>The profile's settings; its name labels the nodes made from it.</summary>
    public class TunnelProfileParameters
    {
        public string Name { get; set; } = "";
    }
}
