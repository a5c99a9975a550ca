using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using BlockEngineGeometry;
using devDept.Eyeshot;

namespace JointGenerator
{
    public static class JointTraceHelper
    {  
        /// <summary>
        /// Returns false on null or empty input or when no exposed triangles remain; on failure
        /// both outputs stay null.
        /// </summary>
        public static bool GetExternalGeologyShell(IList<VolumeGeometryObject> externalGeologyGNs, out Mesh externalShell, out Dictionary<string, Mesh> externalUID2Mesh)
        {
            externalShell = null;
            externalUID2Mesh = null;    
            // input check
            if (externalGeologyGNs == null || !externalGeologyGNs.Any())
            {
                return false;
            }

            // construct a mesh shell such that individual geology body UID can be mapped to vertex index in the mesh
            Misc.CleanConcat(externalGeologyGNs.Select(v => v.Mesh), out List<IndexTriangle> ts, out List<Point3D> pts, out KeyedHashset<int, int>  vidx2gns);
            // find boundaries(entities that only belongs to one geology body)
            KeyedHashset<string, int> boundaryVidx2gns = new KeyedHashset<string, int>(externalGeologyGNs.Count);
            foreach (var v in vidx2gns)
            {
                // A vertex owned by a single geology body is exposed; vertices shared by two
                // bodies lie on internal contacts and are left out of the shell.
                if (v.Value.Count == 1)
                {
                    boundaryVidx2gns.Add(externalGeologyGNs[v.Value.First()].UID, v.Key);
                }
            }

            // construct boundary meshes for external geology bodies
            externalUID2Mesh = new Dictionary<string, Mesh>(boundaryVidx2gns.Count); // geology uid maps to its exposed parts, which have an unique uid within the map
            foreach (var gn2vidx in boundaryVidx2gns)
            {
                // Each body keeps only its exposed triangles, re-indexed against a compacted
                // vertex list; bodies with nothing exposed get no entry.
                if (Filter.FilterOutUnusedVertices(ts.SubSet(gn2vidx.Value), pts, out List<IndexTriangle> extGnsTs, out List<Point3D> extGnsPts))
                    externalUID2Mesh.Add(gn2vidx.Key, new Mesh(extGnsPts, extGnsTs));
            }

            // construt a mesh out of all external geology bodies
            if (!Filter.FilterOutUnusedVertices(ts.SubSet(boundaryVidx2gns.Values.SelectMany(u=>u)), pts, out List<IndexTriangle> extTs, out List<Point3D> extPts))
            {
                return false;
            }
            externalShell = new Mesh(extPts, extTs);

            return externalShell != null;
        }

        

        public static bool GetJointTrace(Mesh jointMesh, Mesh externalShell, out List<LinearPath> jointTraces)
        {
            jointTraces = null;
            // input check
            if (externalShell == null) return false; 
            if (jointMesh == null)  return false;

            // The shell goes first in the list, so the intersection sees it as one source mesh and
            // the joint as the other.
            jointTraces = IntersectionCurves(new List<Mesh>() { externalShell, jointMesh });

            return jointTraces != null && jointTraces.Any();
        }

        public static bool GetJointTrace(List<Mesh> jointMeshes, Mesh externalShell, out List<LinearPath> jointTraces)
        {
            jointTraces = null;
            // input check
            if (externalShell == null) return false;
            if (jointMeshes == null || !jointMeshes.Any()) return false;

            Mesh jointMesh;
            // Several joints are merged into one mesh so a single intersection run handles them
            // all.
            if (jointMeshes.Count > 1)
            {
                Misc.Concat(jointMeshes, out List<IndexTriangle> ts, out List<Point3D> pts);
                jointMesh = new Mesh(pts, ts);
            }
            else
            {
                jointMesh = jointMeshes.First();
            }

            jointTraces = IntersectionCurves(new List<Mesh>() { externalShell, jointMesh });

            return jointTraces != null && jointTraces.Any();
        }

        /// <summary>
        /// IntersectionCurves
        /// </summary>
        /// <param name="ims">the mesh to be intersected</param>
        /// <returns>the intersections</returns>
        private static List<LinearPath> IntersectionCurves(IReadOnlyList<Mesh> ims)
        {
            // input check
            if (ims == null || ims.Count < 2) return null;
            // Returns null when fewer than two meshes are given or merging fails.
            if(!CM2Util.Misc.CleanConcat(ims, out List<IndexTriangle> ts, out List<Point3D> pts, out KeyedHashset<int, int> idx2colour))   return null;

            // move data to avoid numerical instability
            // add offset to the original data
            Point3D offset = pts.GetBoundingBoxCentre();
            if(offset != null) pts = pts.Select(pt => pt - offset).ToList<Point3D>();

            // run algorithm
            if(!Intersect.RunIGL(ts, out ts, pts, out pts, idx2colour, out KeyedHashset<int, int> tidx2colour, null, false, false))   return null;
       
            // subtract offset to get original position
            if(offset != null) pts = pts.Select(pt => pt + offset).ToList();

            idx2colour= tidx2colour.IdxToColour();
            if (idx2colour == null) return null;

            // get each geology pair represented by pairs of mesh index
            var edgemtFcMap = EntityOperators.MeshUtility.Edge.EdgeToMTMap(ts, null, 0);
            if (edgemtFcMap == null)
                return null;
            HashSet<(int, int)> ttEdges = new HashSet<(int, int)>();
            HashSet<int> cIdxes = new HashSet<int>();
            foreach (var edge in edgemtFcMap)
            {
                var gnEdge = edge.Key;
                var tris = edge.Value;
                // An edge shared by three or more triangles is where two meshes cross after
                // intersection; ordinary manifold edges, with two triangles, cannot be a trace.
                if (gnEdge.IsInvalid() || tris == null || tris.Count < 3) continue;

                cIdxes.Clear();
                foreach (var t in tris)
                {
                    if (idx2colour.TryGetValue(t, out HashSet<int> cs))
                    {
                        foreach (var c in cs)
                            cIdxes.Add(c);
                    }
                }

                // The crossing edge counts only when its triangles carry at least two different
                // source colours, so self-folds within one mesh are ignored.
                if (cIdxes.Count >= 2)
                    ttEdges.Add(gnEdge);
            }

            // get all triangle that has at least two colour
            var pttIdx = new HashSet<int>();
            foreach(var gnIdx in idx2colour)
            {
                if (gnIdx.Value == null) continue;
                var count= gnIdx.Value.Count;
                if(count>= 2) pttIdx.Add(gnIdx.Key);
            }
            var pttfcs = ts.SubSet(pttIdx);

            // The outline of triangles tagged with two or more colours is added too, catching
            // traces that lie along coplanar overlaps rather than non-manifold edges.
            if(pttfcs.Any() && EntityOperators.MeshUtility.Edge.GetContourEdges(pttfcs, out HashSet<(int, int)> pttEdges))
                foreach(var e in pttEdges.Where(e => !e.IsInvalid()))
                    ttEdges.Add(e);

            // find all closed contours
            var contours = EntityOperators.MeshUtility.Edge.FindContours(ttEdges, false);
            if (contours == null || contours.Count==0)
                return null;

            // reconstruct traces by points and indexes of each contour(closed contour has first index == last index)
            List<LinearPath> traces = new List<LinearPath>();
            // Each contour is a list of vertex indices; a closed one repeats its first index at
            // the end, and contours with fewer than two points are dropped.
            foreach (var contour in contours.Where(contour => contour != null))
            {
                var contourPts = pts.SubSet(contour);
                if(contourPts!=null && contourPts.Count>=2)
                {
                    LinearPath linearPath = new LinearPath(contourPts);
                    traces.Add(linearPath);
                }
            }

            return traces;
        }
    }
}
