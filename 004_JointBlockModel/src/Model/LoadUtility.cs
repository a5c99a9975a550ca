using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Helper class to help perform interpolation on the application surface
    /// </summary>
    public static class LoadUtility
    {
        /// <summary>
        /// Unprojects points based on the load point properties
        /// </summary>
        /// <param name="p"> Point to be unprojected </param>
        /// <param name="ll"> List of tuple  possessing the plane associated with the boundaries</param>
        /// <param name="direction"> Unprojection direction </param>
        public static Point3D UnprojectPoint(Point3D p, List<Tuple<Plane, List<ICurve>, Region>> ll, Vector3D direction)
        {
            // Defaults to a copy of p, so a point that hits no boundary region comes back unmoved.
            Point3D location = new Point3D(p.X, p.Y, p.Z);
            bool end = false;
            // loop through the boundaries
            for (int j = 0; j < ll.Count && !end; j++)
            {
                Plane plane = ll[j].Item1;
                Point3D q;
                // The ray is from p along direction; LinePlaneIntersection works on the infinite
                // line, hence the sign check below.
                if (devDept.Geometry.Utility.LinePlaneIntersection(p, p + direction, plane.Equation, out q))
                {
                    Vector3D dirToIntersection = new Vector3D(p, q);
                    // Positive dot product means q lies ahead of p; a zero-length direction never
                    // passes.
                    double prod = Vector3D.Dot(direction, dirToIntersection);

                    // discard intersections behind the point
                    if (0 < prod)
                    {
                        // check containment in the region
                        if (ll[j].Item3.IsPointInside(q) ||
                            ll[j].Item3.IsPointOnContour(q, 0.1))
                        {
                            location.X = q.X;
                            location.Y = q.Y;
                            location.Z = q.Z;
                            // Stops at the first boundary plane hit, so the order of ll decides
                            // ties.
                            end = true;
                        }
                    }
                }
            }

            return location;
        }


        /// <summary>
        /// Performs the interpolation
        /// </summary>
        /// <param name="selectedFaces">Faces on which the areas are applied</param>
        /// <param name="loadpoints">Point containing the load magnitude</param>
        /// <param name="params_">Parameter required for unprojection</param>
        /// <param name="interpolated">List of resultant points that have been interpolated</param>
        public static void Interpolate(List<EntityPiece> selectedFaces, ObservableCollection<LoadPoint> loadpoints, BCApplicationWizardParameters params_, ref Dictionary<Point3D, double> interpolated)
        {
            // Clears the caller's old dictionary, then replaces the reference with one that merges
            // points within 0.0001, so shared mesh vertices are interpolated once.
            interpolated.Clear();
            interpolated = new Dictionary<Point3D, double>(new PointEqualityComparer(0.0001));

            List<Tuple<Plane, List<ICurve>, Region>> ll = new List<Tuple<Plane, List<ICurve>, Region>>();
            Plane plane;
            List<ICurve> _regionBoundaries;
            Region region;
            // Only the blank entity's flat region is used as the unprojection target, so ll holds
            // one boundary.
            Geometer.getFlatGeometry((params_.getBlankEntity() as Region).ConvertToMesh(0, Mesh.natureType.Smooth), out plane, out _regionBoundaries, out region);
            ll.Add(new Tuple<Plane, List<ICurve>, Region>(plane, _regionBoundaries, region));

            Dictionary<Point3D, double> realLoadPoints = new Dictionary<Point3D, double>();
            foreach(var lp in loadpoints)
            {
                // Load points with the same unprojected location keep the first magnitude; later
                // duplicates are ignored.
                if (!realLoadPoints.ContainsKey(lp.unprojected))
                    realLoadPoints.Add(lp.unprojected, lp.Magnitude);
            }

            BCInterpolator interp = new BCInterpolator(realLoadPoints);
            Vector3D unprojectionDirection = params_.search_direction;

            foreach (EntityPiece ep in selectedFaces)
            {
                Mesh mesh = ep.Entity as Mesh;

                IndexTriangle[] triangles = mesh.Triangles;
                Point3D[] vertices = mesh.Vertices;

                foreach (var triangle in triangles)
                {
                    foreach (var p in new Point3D[] { vertices[triangle.V1], vertices[triangle.V2], vertices[triangle.V3] })
                    {
                        if (!interpolated.ContainsKey(p))
                        {
                            Point3D unprojected = UnprojectPoint(p, ll, unprojectionDirection);
                            double loadvalue = 0;
                            // Vertices the TIN interpolation cannot cover are stored as -1.
                            if (interp.Interpolate_TINTriangulation(unprojected, out loadvalue, -1))
                                interpolated[p] = loadvalue;
                            else
                                interpolated[p] = -1;
                        }
                    }
                }
            }
        }
    }
}
