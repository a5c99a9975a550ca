/*
 * Checks that the mesh intersection routine cuts two overlapping boxes where they meet. The boxes
 * are merged into one coloured triangle soup and intersected. No output triangle may pass through
 * another, and the area carrying each input box's colour must equal that box's surface area. The
 * SubsetOf extension gathers a colour's triangles by index for the area sums.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Geometry;
using EntityOperators.Map;
using Xunit;
using static Tests.Framework.MeshFixtures;

namespace Tests.Framework
{
    public class ArrangementTests
    {
        /// <summary>True when an edge of a passes through the inside of b (away from b's border and the edge's ends).</summary>
        static bool Pierces(Point3D[] a, Point3D[] b)
        {
            // Unnormalised normal of b; the signed distances below are scaled by its length, and
            // only their signs and ratio are used.
            var n = Vector3D.Cross(b[1] - b[0], b[2] - b[0]);
            for (int k = 0; k < 3; k++)
            {
                Point3D p = a[k], q = a[(k + 1) % 3];
                double dp = Vector3D.Dot(p - b[0], n), dq = Vector3D.Dot(q - b[0], n);
                // Skips edges that do not cross b's plane strictly, including edges with an end on
                // the plane, so a shared edge or vertex does not count as piercing.
                if (dp * dq >= 0 || System.Math.Abs(dp) < 1e-9 || System.Math.Abs(dq) < 1e-9) continue;
                // Crossing point by linear interpolation: the edge meets the plane at the fraction
                // dp / (dp − dq) from p.
                var x = p + (q - p) * (dp / (dp - dq));
                // x counts as inside only if it lies strictly to the left of all three edges of b
                // about n, with a tolerance scaled by the length of n so that points on b's border
                // are excluded.
                if (Enumerable.Range(0, 3).All(i => Vector3D.Dot(Vector3D.Cross(b[(i + 1) % 3] - b[i], x - b[i]), n) > 1e-9 * n.Length)) return true;
            }
            return false;
        }

        [Fact]
        public void TwoCrossingBoxesAreSplitWhereTheyMeet()
        {
            // The second box measures 2 × 1 × 2.5 and overlaps the first.
            Misc.Concat(new[] { Box(0, 0, 0, 2, 2, 2), Box(1, 0.5, 1.2, 3, 1.5, 3.7) }, out var tris, out var pts, out var idx2colr);

            Assert.True(Intersect.RunIGL(tris, out var omts, pts, out var opts, idx2colr, out var colr2idx, null, false, true));

            var ts = omts.Select(t => new[] { opts[t.V1], opts[t.V2], opts[t.V3] }).ToList();
            for (int i = 0; i < ts.Count; i++)
                for (int j = 0; j < ts.Count; j++)
                    Assert.False(i != j && Pierces(ts[i], ts[j]), $"triangle {i} crosses {j}");
            // Colour 0 is the 2 m cube: 6 faces × 4 = 24 m².
            Assert.Equal(24.0, Area(omts.SubsetOf(colr2idx[0]), opts), 9);
            // Colour 1 is the 2 × 1 × 2.5 box: 2(2 + 5 + 2.5) = 19 m².
            Assert.Equal(2 * (2 * 1 + 2 * 2.5 + 1 * 2.5), Area(omts.SubsetOf(colr2idx[1]), opts), 9);
            // The inputs have 12 triangles per box, so more than 24 output triangles shows that
            // splitting took place.
            Assert.True(omts.Count > 24);
        }
    }

    static class ListExtensions
    {
        public static List<IndexTriangle> SubsetOf(this IList<IndexTriangle> ts, IEnumerable<int> ids) => ids.Select(i => ts[i]).ToList();
    }
}
