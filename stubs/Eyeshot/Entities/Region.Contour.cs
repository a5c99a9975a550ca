// Stand-in for devDept.Eyeshot.Entities.Region of the Eyeshot CAD component (not served): a region from one closed contour.
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public partial class Region
    {
        /// <summary>The area inside one closed contour, in the plane through its points (best fit).</summary>
        public Region(ICurve contour) : this(new[] { contour }, Utility.FitPlane(((LinearPath)contour).Vertices.ToList())) { }
    }
}
