using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Rocscience.RTree;
using RFC;
using EntityOperators;
using BlockEngineGeometry;
using CM2Util;

namespace BlockGenerator
{
	/// <summary>
	/// Tests points, faces and triangle meshes against the triangles of one shell mesh, using an
	/// R-tree over that mesh's triangles to pick candidates.
	/// </summary>
	public class SurfaceCheck
	{
		public const double EPS_INTERSECTION_BIG = 0.001;
		public const double EPS_INTERSECTION_SMALL = 0.000001;
		public const double EPS_INTERSECTION_VERY_SMALL = 0.000000001;

		public Shell Shell;

		protected RTree<int> TriangleRTree;

		public SurfaceCheck(Shell shell)
		{
			Shell = shell;
			SetupRTree(shell, out TriangleRTree);
		}

		public static bool SetupRTree(Shell shell, out RTree<int> rtree)
		{
			rtree = null;
			if (shell.Meshes is null)
			{
				return false;
			}
			rtree = RTreeUtility.BuildTree(shell.Mesh);
			// Returns false when the tree is empty; a null tree returns true here, because
			// "rtree?.Count is 0" is false for null.
			return !(rtree?.Count is 0);
		}

		public bool IsFaceCoincident(Mesh faceMesh, double distance_eps)
		{
			if (faceMesh is null)
			{
				return false;
			}
			// One centroid inside the tolerance box of a surface triangle is enough; a face
			// touching the surface only along an edge or at a corner can pass with no centroid on
			// it.
			foreach (var triangle in faceMesh.Triangles)
			{
				// For a triangle (0,0,0), (3,0,0), (0,3,0) the centroid is (1,1,0).
				var pt = (faceMesh.Vertices[triangle.V1] + faceMesh.Vertices[triangle.V2] + faceMesh.Vertices[triangle.V3]) / 3.0;
				if (IsPointCoincident(pt, distance_eps))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsPointCoincident(Point3D pt, double tol)
		{
			if (pt == null || Shell?.Mesh is null)
			{
				return false;
			}
			// The cube of half-width tol around the point only narrows the candidates; the
			// in-plane and in-triangle tests below decide the result.
			var rect = new Rectangle(pt.X - tol, pt.Y - tol, pt.X + tol, pt.Y + tol, pt.Z - tol, pt.Z + tol);
			var indices = TriangleRTree.Intersects(rect);
			foreach (var index in indices)
			{
				var triangle = Shell.Mesh.Triangles[index];

				var collection = new List<Point3D>();
				collection.Add(Shell.Mesh.Vertices[triangle.V1]);
				collection.Add(Shell.Mesh.Vertices[triangle.V2]);
				collection.Add(Shell.Mesh.Vertices[triangle.V3]);
				collection.Add(pt);

				var pl = new Plane(Shell.Mesh.Vertices[triangle.V1], Shell.Mesh.Vertices[triangle.V2], Shell.Mesh.Vertices[triangle.V3]);

				// note that rounding off digits helps determine if a point is on an edge or not. smaller sigified point precision wouldn't count it on edge
				if (ArePointsInTriangle(collection, pl, tol, 6, false, true))
				{
					return true;
				}
			}
			return false;
		}

		// this could ideally belong to some shared repository for FrozenBlockFace class and DRMUtility
		/// <summary>
		/// function to detrermine postions of points wth respect to a triangle
		/// </summary>
		/// <param name="pts">
		/// the first three points are are treated as the 3 vertices of the triangle and the
		/// rest are tested
		/// </param>
		/// <param name="plane">plane object of the triangle collinear with the plane</param>
		/// <param name="tol">base tolerance for determining if point is on the plane</param>
		/// <param name="rounding_off_digits">
		/// precision decimal digits to round off the plane projection data points as double is
		/// not a good matching criteria because of floating point
		/// </param>
		/// <param name="strictly_inside">if false, points that lie on the boundary are also true</param>
		public static bool ArePointsInTriangle(IList<Point3D> pts, Plane plane, double tol = EPS_INTERSECTION_SMALL, int rounding_off_digits = 6, bool strictly_inside = false, bool in_plane_check = true)
		{
			if (pts == null || pts.Count < 4 || plane == null)
			{
				return false;
			}

			if(in_plane_check)
			{
				// Null points are skipped by this distance check, and the projection loop below
				// also skips points that project to null.
				if (!pts.Where(pt => pt != null).All(pt => Math.Abs(pt.DistanceTo(plane)) < tol))
				{
					return false;
				}
			}

			var converted_set = new List<Point2D>();
			foreach (var pt in pts)
			{
				var convert = plane.Project(pt);
				if (convert != null)
				{
					// because double precision could create minute discrepancies
					var x = System.Math.Round(convert.X, rounding_off_digits);
					var y = System.Math.Round(convert.Y, rounding_off_digits);

					convert = new Point2D(x, y);

					converted_set.Add(convert);
				}
			}

			// If a projection returned null the indices shift, so fewer than four points means
			// there is no triangle plus a tested point.
			if (converted_set.Count < 4)
			{
				return false;
			}

			var triangle_set = new Point2D[] { converted_set[0], converted_set[1], converted_set[2] };
			// The first three projected points form the triangle, and every later point must pass.
			// When strictly_inside is set, a point on an edge or vertex fails.
			return converted_set.Skip(3).All(pt => { MeshUtility.CoincidenceType coin_type = default; return MeshUtility.IsPointInsideOrOnTriangle(pt, triangle_set, out coin_type, tol) && (strictly_inside == false || coin_type == MeshUtility.CoincidenceType.Inside); });
		}

		public virtual bool IsIntersecting(Mesh jointMesh, double intersect_eps, double hit_eps)
		{
			if (IsTriangleIntersection(jointMesh, intersect_eps, hit_eps))
			{
				return true;
			}

			return false;
		}

		public bool IsTriangleIntersection(Mesh joint, double intersect_eps, double hit_eps)
		{
			if (joint is null || Shell?.Mesh is null)
			{
				return false;
			}
			foreach (var triangle in joint.Triangles)
			{
				// The query box is grown by the larger epsilon so that surface triangles only
				// touching the face are still candidates.
				var rect = RTreeUtility.PointsToRect(new Point3D[] { joint.Vertices[triangle.V1], joint.Vertices[triangle.V2], joint.Vertices[triangle.V3] }, Math.Max(intersect_eps, hit_eps));// just making it tad more inclusive
				var indices = TriangleRTree.Intersects(rect);
				if (indices != null && indices.Count > 0)
				{
					var p0 = joint.Vertices[triangle.V1].to_vector3();
					var p1 = joint.Vertices[triangle.V2].to_vector3();
					var p2 = joint.Vertices[triangle.V3].to_vector3();

					foreach (var index in indices)
					{
						var triangle_hit = Shell.Mesh.Triangles[index];

						var i0 = Shell.Mesh.Vertices[triangle_hit.V1].to_vector3();
						var i1 = Shell.Mesh.Vertices[triangle_hit.V2].to_vector3();
						var i2 = Shell.Mesh.Vertices[triangle_hit.V3].to_vector3();

						// Each surface edge is cast as a ray from its start point against the face
						// triangle, and then each face edge against the surface triangle. Doing
						// both directions catches crossings where only one triangle's edge passes
						// through the other.
						if (ray_triangle_and_collinear(i0, (i1-i0).normalized(), p0, p1, p2, out Vector3 poi_edge_0, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_edge_0 - i0).length_squared() <= (i1 - i0).length_squared() + intersect_eps)
							{
								return true;
							}
						}

						if (ray_triangle_and_collinear(i1, (i2 - i1).normalized(), p0, p1, p2, out Vector3 poi_edge_1, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_edge_1 - i1).length_squared() <= (i2 - i1).length_squared() + intersect_eps)
							{
								return true;
							}
						}

						if (ray_triangle_and_collinear(i2, (i0 - i2).normalized(), p0, p1, p2, out Vector3 poi_edge_2, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_edge_2 - i2).length_squared() <= (i0 - i2).length_squared() + intersect_eps)
							{
								return true;
							}
						}

						if (ray_triangle_and_collinear(p0, (p1 - p0).normalized(), i0, i1, i2, out Vector3 poi_face_tri_0, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_face_tri_0 - p0).length_squared() <= (p1 - p0).length_squared() + intersect_eps)
							{
								return true;
							}
						}

						if (ray_triangle_and_collinear(p1, (p2 - p1).normalized(), i0, i1, i2, out Vector3 poi_face_tri_1, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_face_tri_1 - p1).length_squared() <= (p2 - p1).length_squared() + intersect_eps)
							{
								return true;
							}
						}

						if (ray_triangle_and_collinear(p2, (p0 - p2).normalized(), i0, i1, i2, out Vector3 poi_face_tri_2, intersect_eps, hit_eps))
						{
							// reason to allow small epsilon intersect_eps is to tackle when face is abuting over the surface 
							if ((poi_face_tri_2 - p2).length_squared() <= (p0 - p2).length_squared() + intersect_eps)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public static bool ray_triangle_and_collinear(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 point_of_intersection, double intersect_eps = EPS_INTERSECTION_VERY_SMALL, double hit_eps = EPS_INTERSECTION_SMALL)
		{
			return ray_triangle_and_collinear_intersection_type(origin, direction_normalized, v0, v1, v2, out point_of_intersection, intersect_eps, hit_eps) != RFCIntersection.RayTriangleIntersectionType.None;
		}

		protected static RFCIntersection.RayTriangleIntersectionType ray_triangle_and_collinear_intersection_type(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 point_of_intersection, double intersect_eps = EPS_INTERSECTION_VERY_SMALL, double hit_eps = EPS_INTERSECTION_SMALL)
		{
			point_of_intersection = default(Vector3);

			// A real pierce is tried first. Only when it fails is the origin tested for lying in
			// the triangle's plane, which catches coplanar and abutting cases that a ray-plane
			// test misses.
			if (RFCIntersection.ray_triangle(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, intersect_eps))
			{
				return RFCIntersection.RayTriangleIntersectionType.IntersectionWithTriangle;
			}

			var e1 = v1 - v0;
			var e2 = v2 - v0;

			// The cross product of the two edges is an unnormalised plane normal, so what hit_eps
			// means here depends on how point_plane scales that normal.
			if (RFCIntersection.point_plane(origin, e1.cross(e2), v0, hit_eps))
			{
				if (RFCIntersection.point_triangle_assume_coplanar(origin, v0, v1, v2, hit_eps))
				{
					// When the origin lies inside the coplanar triangle, the origin itself is
					// reported as the hit point.
					point_of_intersection = origin;
					return RFCIntersection.RayTriangleIntersectionType.CoplanarIntersection;
				}
				else if (RFCIntersection.ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, ref point_of_intersection, hit_eps))
				{
					return RFCIntersection.RayTriangleIntersectionType.CollinearIntersection;
				}
				// A point in the plane but outside the triangle, whose ray does not cross it,
				// counts as no intersection.
				return RFCIntersection.RayTriangleIntersectionType.None;
			}

			return RFCIntersection.RayTriangleIntersectionType.None;
		}
	}
}
