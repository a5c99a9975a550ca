using System.Collections.Generic;
using devDept.Geometry;

namespace RFC
{
    /// <summary>What a boundary condition shows at its points: where, which way (an arrow per point) and the value written there.</summary>
    public class BoundaryBCDrawData
    {
        public BoundaryBCDrawData(List<Point3D> points, List<Vector3D> directions, List<string> values)
        {
            draw_pts = points ?? new List<Point3D>();
            draw_normals = directions ?? new List<Vector3D>();
            draw_magnitudes = values ?? new List<string>();
        }

        public List<Point3D> draw_pts { get; }
        public List<Vector3D> draw_normals { get; }
        public List<string> draw_magnitudes { get; }
    }
}
