/*
 * Classifies a joint mesh against a closed region as inside, outside or crossing, using two tests
 * over the same shell. One test runs winding-number queries on the mesh's vertices; the other is
 * the triangle-intersection test from SurfaceCheck, backed by the triangle R-tree. The constructor
 * builds both structures once, and every later query reuses them. A mesh counts as crossing when
 * its vertices land on both sides or any triangle touches the shell; otherwise its side follows
 * from where its vertices fall.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using IGL_Interop;
using IGLUtil;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;
using WindingType = IGLUtil.WindingNumberBase.Topology;
using WNSides = IGLUtil.WindingNumberBase.Side;


namespace BlockGenerator
{


    public class RegionCheck : SurfaceCheck
    {
        /// <summary>
        /// Winding-number data per shell mesh, keyed by the mesh's position in Shell.Meshes as a
        /// string; while it is null, every vertex query reports false.
        /// </summary>
        protected KeyedList<string, WindingNumberBase> Uid2Wns;

        public RegionCheck(Shell shell) : base(shell)
        {
            // Both setup results are discarded; a winding-number setup that stops at a null Meshes
            // list leaves Uid2Wns null, so only the triangle test can then report contact.
            SetupWindingNumbers(Shell, out Uid2Wns);
            SetupRTree(shell, out TriangleRTree);
        }


        public static bool SetupWindingNumbers(Shell shell, out KeyedList<string, WindingNumberBase> uid2Wns)
        {
            uid2Wns = null;
            if (shell.Meshes == null) { return false; }
            // Each mesh is paired with its index as key, so the first mesh is "0", the second "1"
            // and so on, and all are built with the global axis-aligned box topology.
            if (!WindingNumberBaseExtension.UID2WN<CM2Util.Boolean.IsInsideVolumeCheck>(shell.Meshes.Select((m, index) => new Tuple<Mesh, string>(m, index.ToString())),
                out uid2Wns, WindingType.GLOBAL_AABB)) { return false; }
            return true;
        }

        public static bool IsAnyFromWindingNumbers(WNSides side, KeyedList<string, WindingNumberBase> uid2Wns, List<Point3D> jointMpts)
        {
            if (uid2Wns == null) { return false; }
            QueryDataInterop qds;
            // A single null point, or failure to build query data, makes the whole test report
            // false instead of a partial answer.
            if (jointMpts.Any(pt => pt == null) || !WindingNumberBaseExtension.CreateQueryData(jointMpts, out qds))
            {
                return false;
            }
            List<int> segmentQueryIndices = null;
            foreach (var kvp in uid2Wns)
            {

                // Returns on the first winding number whose run places at least one query point on
                // the requested side, so later meshes are not queried.
                foreach (var wn in kvp.Value.WhereInstanced())
                {
                    if (wn.Run(qds) &&
                        wn.QueryPointsOf(side, out segmentQueryIndices) && segmentQueryIndices.Any())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        public eSidedness GetSidedness(Mesh jointMesh, double intersect_eps = EPS_INTERSECTION_SMALL, double hit_eps = EPS_INTERSECTION_VERY_SMALL)
        {
            var anyVertexInside = IsAnyFromWindingNumbers(WNSides.INSIDE, Uid2Wns, jointMesh?.Vertices?.ToList());
            var anyVertexOutside = IsAnyFromWindingNumbers(WNSides.OUTSIDE, Uid2Wns, jointMesh?.Vertices?.ToList());
            // Straddling vertices decide the case first; the triangle test catches meshes whose
            // vertices all fall on one side yet whose faces still cross the shell.
            if ((anyVertexInside && anyVertexOutside) || IsTriangleIntersection(jointMesh, intersect_eps, hit_eps))
            {
                return eSidedness.INTERSECTS;
            }
            else if (anyVertexInside && !anyVertexOutside)
            {
                return eSidedness.COMPLETELY_INSIDE;
            }
            // Also reached when no vertex is classified on either side, for example when Uid2Wns
            // is null and no triangle intersects.
            return eSidedness.COMPLETELY_OUTSIDE;
        }

        public bool IsCompletelyInside(Mesh jointMesh)
        {
            // Inside is shown by absence: no vertex is reported outside and no triangle touches
            // the shell.
            if (IsAnyFromWindingNumbers(WNSides.OUTSIDE, Uid2Wns, jointMesh?.Vertices?.ToList()))
            {
                return false;
            }
            else if (IsTriangleIntersection(jointMesh, EPS_INTERSECTION_SMALL, EPS_INTERSECTION_VERY_SMALL))
            {
                return false;
            }
            return true;
        }

        public bool IsCompletelyOutside(Mesh jointMesh)
        {
            if (IsAnyFromWindingNumbers(WNSides.INSIDE, Uid2Wns, jointMesh?.Vertices?.ToList()))
            {
                return false;
            }
            else if (IsTriangleIntersection(jointMesh, EPS_INTERSECTION_SMALL, EPS_INTERSECTION_VERY_SMALL))
            {
                return false;
            }
            return true;
        }

        public override bool IsIntersecting(Mesh jointMesh, double intersect_eps = EPS_INTERSECTION_SMALL, double hit_eps = EPS_INTERSECTION_VERY_SMALL)
        {
            if (IsAnyFromWindingNumbers(WNSides.INSIDE, Uid2Wns, jointMesh?.Vertices?.ToList()) &&
                IsAnyFromWindingNumbers(WNSides.OUTSIDE, Uid2Wns, jointMesh?.Vertices?.ToList()))
            {
                return true;
            }
            else if (IsTriangleIntersection(jointMesh, intersect_eps, hit_eps))
            {
                return true;
            }
            return false;
        }

        public enum eSidedness
        {
            COMPLETELY_INSIDE,
            COMPLETELY_OUTSIDE,
            INTERSECTS
        }
    }

}
