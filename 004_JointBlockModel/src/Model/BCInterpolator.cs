using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A class for performing interpolation on a set of 3-dimensional points with nodal values
    /// </summary>
    public class BCInterpolator
    {
        /// <summary>
        /// Tolerance used for degenerate edge checks
        /// </summary>
        private const double ERROR_EPSILON = 1.490116119385e-08;

        /// <summary>
        /// Machine epsilon for doubles
        /// </summary>
        private const double MACHINE_EPSILON = 2.220446049250313e-16;

        /// <summary>
        /// This is null when fewer than three points were given or when triangulation fails.
        /// </summary>
        public Mesh triMesh;

        /// <summary>
        /// Dictionary of 3-dimensional points to double values
        /// </summary>
        private Dictionary<Point3D, double> point_to_value;
        private bool isRotated;
        private Rotation rotation;

        /// <summary>
        /// Default constructor.  Points and Values must be set
        /// with subsequent call to Initialize().
        /// </summary>
        public BCInterpolator() { }

        /// <summary>
        /// Constructor.  Sets the location and nodal value of each point.
        /// Equivalent to calling default constructor followed by a call to Initialize()
        /// </summary>
        /// <param name="input_point_to_value">Location and nodal value of each point</param>
        public BCInterpolator(Dictionary<Point3D, double> input_point_to_value)
        {
            Initialize(input_point_to_value);
        }

        /// <summary>
        /// Set the location and nodal value of each point.
        /// Will remove any existing nodal values.
        /// </summary>
        /// <param name="input_point_to_value">Location and nodal value of each point</param>
        public void Initialize(Dictionary<Point3D, double> input_point_to_value)
        {
            // The points are cloned so that later rotation never moves the caller's points.
            point_to_value = new Dictionary<Point3D, double>();
            foreach (KeyValuePair<Point3D, double> kvp in input_point_to_value)
            {
                point_to_value.Add((Point3D)(kvp.Key.Clone()), kvp.Value);
            }


            //Only compute triangulation if there are at least 3 points
            if (point_to_value.Count() < 3) { return; }

            IList<Point3D> point3D_list = point_to_value.Keys.ToList();

            isRotated = false;
            //Rotate the points if the fitted plane is vertical
            Vector3D meshNorm = Utility.FitPlane(point3D_list).AxisZ;
            meshNorm.Normalize();

            Vector3D planarNorm = new Vector3D(0, 0, 1); //Z-normal of 3D planar, non-rotated space
            // The points are rotated only when the fitted normal is perpendicular to Z within
            // tolerance, as for a vertical plane. A plane that is merely steep is triangulated as it stands.
            if (Math.Abs(Vector3D.Dot(planarNorm, meshNorm)) < ERROR_EPSILON) //Orthogonal, apply rotation
            {
                isRotated = true;
                Vector3D currRotAxis = Vector3D.Cross(planarNorm, meshNorm);
                Point3D rotPoint = (Point3D)(point_to_value.First().Key.Clone()); //Rotate about point in set
                double rotAngleRad = Vector3D.AngleBetween(planarNorm, meshNorm); //Radians

                rotation = new Rotation(rotAngleRad, currRotAxis, rotPoint);

                // Each key is removed and re-added at its rotated position, because the dictionary
                // is keyed by point. The keys are iterated over a ToList snapshot so that the
                // dictionary can be changed inside the loop.
                foreach (Point3D pt in point_to_value.Keys.ToList())
                {
                    double val = point_to_value[pt];
                    Point3D rotatedPt = (Point3D)pt.Clone();
                    point_to_value.Remove(pt);

                    rotatedPt.TransformBy(rotation);
                    point_to_value.Add(rotatedPt, val);
                }

                // Triangulation must use the rotated keys, so that mesh vertices match the
                // dictionary keys exactly when values are looked up later.
                point3D_list = point_to_value.Keys.ToList(); //Set for function UtilityEx.Triangulate()
            }

            triMesh = UtilityEx.Triangulate(point3D_list, Mesh.natureType.Smooth);

            if (triMesh != null) { triMesh.Regen(0.0); }
        }

        /// <summary>
        /// Perform interpolation of the nodal values at the specified location
        /// using the triangulation computed in Initialize().
        /// </summary>
        /// <param name="testPoint">The point to interpolate at</param>
        /// <param name="interpolatedValue">The interpolated value at the test location</param>
        /// <returns>true if the interpolation was successful; otherwise, false</returns>
        public bool Interpolate_TINTriangulation(Point3D testPoint, out double interpolatedValue, double epsilon = -1)
        {
            bool result = false;
            // On failure the out value stays Double.MaxValue.
            interpolatedValue = Double.MaxValue;

            if (point_to_value.Count() < 3 || triMesh == null) { return result; }

            //Rotate point into the space of the triangulation
            Point3D testPoint_clone = (Point3D)(testPoint.Clone());
            if (isRotated)
            {
                // The same rotation as in Initialize is applied, so the query point sits in the
                // triangulated space.
                testPoint_clone.TransformBy(rotation);
            }            

            // A non-positive epsilon selects the default tolerance, the square root of machine
            // epsilon, which is about 1.49e-8.
            double eps = epsilon > 0 ? epsilon : Math.Sqrt(MACHINE_EPSILON);

            // This cheap whole-mesh box check rejects points outside the mesh before any
            // per-triangle work.
            if (triMesh.BoxMin.X - eps <= testPoint_clone.X && testPoint_clone.X <= triMesh.BoxMax.X + eps && 
                triMesh.BoxMin.Y - eps <= testPoint_clone.Y && testPoint_clone.Y <= triMesh.BoxMax.Y + eps &&
                triMesh.BoxMin.Z - eps <= testPoint_clone.Z && testPoint_clone.Z <= triMesh.BoxMax.Z + eps)
            {
                //In overall range of TIN, perform triangle search
                for (int i = 0; i < triMesh.Triangles.Length; i++)
                {
                    Point3D[] triPts = new Point3D[3] { triMesh.Vertices[triMesh.Triangles[i].V1], triMesh.Vertices[triMesh.Triangles[i].V2], triMesh.Vertices[triMesh.Triangles[i].V3] };

                    Point3D minTriPt = new Point3D(Math.Min(triPts[0].X, Math.Min(triPts[1].X, triPts[2].X)),
                                                        Math.Min(triPts[0].Y, Math.Min(triPts[1].Y, triPts[2].Y)),
                                                        Math.Min(triPts[0].Z, Math.Min(triPts[1].Z, triPts[2].Z)));

                    Point3D maxTriPt = new Point3D(Math.Max(triPts[0].X, Math.Max(triPts[1].X, triPts[2].X)),
                                                        Math.Max(triPts[0].Y, Math.Max(triPts[1].Y, triPts[2].Y)),
                                                        Math.Max(triPts[0].Z, Math.Max(triPts[1].Z, triPts[2].Z)));


                    // The per-triangle box filter runs before the more costly plane projection.
                    if (minTriPt.X - eps <= testPoint_clone.X && testPoint_clone.X <= maxTriPt.X + eps &&
                        minTriPt.Y - eps <= testPoint_clone.Y && testPoint_clone.Y <= maxTriPt.Y + eps &&
                        minTriPt.Z - eps <= testPoint_clone.Z && testPoint_clone.Z <= maxTriPt.Z + eps)
                    {
                        //In triangle's rough range, parameterize on 2D plane constructed by its three points
                        Plane triPlane = new Plane(triPts[0], triPts[1], triPts[2]);

                        Point2D testPoint2D_param = triPlane.Project(testPoint_clone); //Strip z-value by projecting to plane
                        // A point lying farther than eps off the triangle's plane is not in that
                        // triangle.
                        if (triPlane.PointAt(testPoint2D_param).DistanceTo(testPoint_clone) < eps)
                        {
                            //On the plane, check within triangle area
                            Point2D[] parameterPtsTri = new Point2D[3];

                            parameterPtsTri[0] = triPlane.Project(triPts[0]);
                            parameterPtsTri[1] = triPlane.Project(triPts[1]);
                            parameterPtsTri[2] = triPlane.Project(triPts[2]);

                            if (Utility.PointInTriangle(testPoint2D_param.X, testPoint2D_param.Y,
                                                        parameterPtsTri[0].X, parameterPtsTri[0].Y,
                                                        parameterPtsTri[1].X, parameterPtsTri[1].Y,
                                                        parameterPtsTri[2].X, parameterPtsTri[2].Y))
                            {
                                //Point determined to be in overall triangle area, interpolate on triangle
                                double[] nodeVals = { point_to_value[triPts[0]], point_to_value[triPts[1]], point_to_value[triPts[2]] };
                                Point3D[] nodePts = { triPts[0], triPts[1], triPts[2] };

                                interpolatedValue = interpolateInTri(nodeVals, nodePts, testPoint_clone);

                                result = true;

                                break; //Found the triangle, stop early
                            }
                            else
                            {
                                //Check if on one of three edges
                                for (int j = 0; j < 3; j++)
                                {
                                    // This runs when the strict in-triangle test fails, so points
                                    // on shared edges still get a value by linear interpolation
                                    // along the edge.
                                    if (Utility.IsPointOnSegment(testPoint2D_param, parameterPtsTri[j], parameterPtsTri[(j + 1) % 3], eps))
                                    {
                                        //testPoint2D_param lies on triangle segment formed by parameterPtsTri[j] and parameterPtsTri[(j+1)%3]

                                        double[] nodeVals = { point_to_value[triPts[j]], point_to_value[triPts[(j + 1) % 3]] };
                                        Point3D[] nodePts = { triPts[j], triPts[(j + 1) % 3] };

                                        interpolatedValue = interpolateOnEdge(nodeVals, nodePts, testPoint_clone);
                                        result = true;
                                        // This break leaves only the edge loop. The outer triangle
                                        // loop keeps going, so a later match overwrites the value.
                                        break; //Found the segment, stop early
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        #region Static Methods designed to interpolate 3D points given nodal values and locations is separate triangles/along edges

        /// <summary>
        /// Given 3 triangle nodal values and 3 triangle nodal point locations of interpolated point, performs barycentric interpolation
        /// </summary>
        /// <param name="nodeVals"></param>
        /// <param name="nodePts"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static double interpolateInTri(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            Point2D[] nodePtsParam = new Point2D[3];

            Plane triPlane = new Plane(nodePts[0], nodePts[1], nodePts[2]);

            for (int i = 0; i < 3; i++) { nodePtsParam[i] = triPlane.Project(nodePts[i]); }

            Point2D locationParam = triPlane.Project(location);

            double[] baryWeightsTri = new double[3];

            // The denominator is twice the signed area of the projected triangle, and it is zero
            // for a degenerate triangle.
            double den = ((nodePtsParam[1].Y - nodePtsParam[2].Y) * (nodePtsParam[0].X - nodePtsParam[2].X) + (nodePtsParam[2].X - nodePtsParam[1].X) * (nodePtsParam[0].Y - nodePtsParam[2].Y));

            baryWeightsTri[0] = ((nodePtsParam[1].Y - nodePtsParam[2].Y) * (locationParam.X - nodePtsParam[2].X) + (nodePtsParam[2].X - nodePtsParam[1].X) * (locationParam.Y - nodePtsParam[2].Y)) / den;
            baryWeightsTri[1] = ((nodePtsParam[2].Y - nodePtsParam[0].Y) * (locationParam.X - nodePtsParam[2].X) + (nodePtsParam[0].X - nodePtsParam[2].X) * (locationParam.Y - nodePtsParam[2].Y)) / den;
            // The weights sum to 1. For example, the centroid gets 1/3 for each vertex, and a
            // vertex gets 1, 0, 0.
            baryWeightsTri[2] = 1.0 - baryWeightsTri[0] - baryWeightsTri[1];

            double interpVal = 0;
            for (int i = 0; i < 3; i++) { interpVal += baryWeightsTri[i] * nodeVals[i]; }

            // A non-finite result, such as one from a zero denominator, is reported as
            // Double.MaxValue.
            bool isValid = double.MinValue < interpVal && interpVal < double.MaxValue;
            interpVal = isValid ? interpVal : double.MaxValue;

            return interpVal;
        }

        /// <summary>
        /// Given 2 triangle nodal values and 2 triangle nodal point locations of interpolated point on segment line
        /// </summary>
        /// <param name="nodeVals"></param>
        /// <param name="nodePts"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static double interpolateOnEdge(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            //Asserted location on edge prior to function call
            Point3D pointA = nodePts[0];
            double valA = nodeVals[0];

            Point3D pointB = nodePts[1];
            double valB = nodeVals[1];

            Vector3D AB = new Vector3D(pointA, pointB);

            //factor location linearly along AB, handle degenerate lines in two cases
            double interpVal = double.MaxValue;
            // Near-zero-length edges fall back to the mean of the two end values.
            if (AB.Length > -ERROR_EPSILON && AB.Length < ERROR_EPSILON)
            {
                interpVal = (valA + valB) / 2.0;
            }
            else
            { //legal lines
                // The value varies linearly with the distance from A. For example, with A=0, B=10,
                // a length of 2 and the point 0.5 from A, the result is 2.5.
                interpVal = ((valB - valA) / AB.Length) * pointA.DistanceTo(location) + valA;
            }

            return interpVal;
        }

#endregion      
    }
}
