/*
 * Turns joint records into joint geometry objects, selects the joints to keep, and trims joint
 * surfaces against cutter volumes. Selection first marks the joints that daylight, meaning they
 * touch the external or the excavation shell. It then groups joints whose triangles share edges
 * after mutual intersection into clusters. A cluster is kept whole if any member daylights, while
 * a joint in no cluster is kept only if it daylights itself. GetValidJoints applies this to
 * GeometryObjects with a plain intersection test, while GetValidJointClusters works on meshes and
 * first drops joints outside the external shell or within the excavation. Trimming maps each
 * trimmed piece back to its source joint by index and wraps it through CreateUpdate.
 */
using BlockEngineGeometry;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using JointGenerator;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator
{
    public static class JointHelper
    {
        #region JointGeneration
        /// <summary>
        /// A null list gives null, and so does an empty one, through AddJoints.
        /// </summary>
        public static IList<GeometryObject> CreateJointGeometryObjects(IList<JointInfo> jointInfos, RFCBackgroundWorker bw = null)
        {
            if (jointInfos == null)
                return null;

            return AddJoints(jointInfos, bw);
        }
        /// <summary>
        /// Wraps each JointInfo as a joint-role GeometryObject carrying its ID and mesh, in input
        /// order.
        /// </summary>
        private static IList<GeometryObject> AddJoints(IList<JointInfo> jointInfos, RFCBackgroundWorker bw)
        {
            if (jointInfos == null || !jointInfos.Any())
                return null;

            List<GeometryObject> ans = new List<GeometryObject>(jointInfos.Count());
            int progress = 0;
            int max = jointInfos.Count;
            foreach (JointInfo jointInfo in jointInfos)
            {
                GeometryObject joint = new GeometryObject(jointInfo.JointID, jointInfo.Mesh, GeometryObject.eRole.ROLE_JOINT, null);
                ans.Add(joint);
                // Progress is reported before the count increments, so with 4 joints it reads 0,
                // 25, 50, 75 and never reaches 100.
                bw?.ReportProgress((progress * 100) / max, "Adding joints");
                progress++;
            }

            return ans;
        }
        #endregion

        #region ValidJointGeneration From JointSurface

        /// <summary>
        /// Merges all joint meshes into one triangle soup, cleans it, intersects it, then links
        /// attribute colours whose triangles share an edge. The callers index their input lists
        /// with the resulting integer keys and values, so these stand for positions in jointMeshes.
        /// Any failing stage returns false.
        /// </summary>
        private static bool DetermineEdgeConnectedJointClusters(IList<devDept.Eyeshot.Entities.Mesh> jointMeshes, out KeyedHashset<int, int> colr2Colrs)
        {
            colr2Colrs = null;
            if (jointMeshes == null || jointMeshes.Count == 0)
                return false;

            Misc.Concat(jointMeshes, out var jointTris, out var jointPts, out var jointAttrs);
            if (!Repair.BasicCleanUp(jointTris, ref jointTris, jointPts, ref jointPts, jointAttrs, ref jointAttrs))
                return false;

            var settings = new IntersectSettings();
            // The per-triangle attributes returned here are what the edge test below groups by
            // colour.
            if (!Intersect.Run(jointTris, out var resultTris, jointPts, out var resultPts, jointAttrs, out var resultAttrs, settings, out var _, out var _, out var _, null, false))
                return false;
            KeyedHashset<int, int> colr2Attr = Misc.IdxToColour(resultAttrs);
            if (!Boundary.ConnectedByEdge(resultTris, colr2Attr, ref colr2Colrs))
                return false;

            return true;
        }
        /// <summary>
        /// Translates the integer adjacency into adjacency between the GeometryObjects at those
        /// positions in jointNodes; a null list returns false.
        /// </summary>
        private static bool DetermineEdgeConnectedJointClusters(IList<GeometryObject> jointNodes, out KeyedHashset<GeometryObject, GeometryObject> IGN2IGN)
        {
            IGN2IGN = null;
            if (jointNodes == null)
                return false;

            // The explicit KeyedHashset<int, int> out type selects the mesh-index overload rather
            // than this one or the List overload.
            if (!DetermineEdgeConnectedJointClusters(jointNodes.Select(ign => ign.Mesh).ToList(), out KeyedHashset<int, int> joint2joints))
                return false;

            IGN2IGN = new KeyedHashset<GeometryObject, GeometryObject>(joint2joints.Count);

            foreach (var kvp in joint2joints)
            {
                foreach (int val in kvp.Value)
                {
                    IGN2IGN.Add(jointNodes[kvp.Key], jointNodes[val]);
                }
            }

            return true;
        }
        /// <summary>
        /// Same translation as the GeometryObject version, keyed by the mesh objects themselves.
        /// GetValidJointClusters reaches this overload because insideJoints is a List of meshes, an
        /// exact match.
        /// </summary>
        private static bool DetermineEdgeConnectedJointClusters(List<devDept.Eyeshot.Entities.Mesh> jointMeshes,
            out KeyedHashset<devDept.Eyeshot.Entities.Mesh, devDept.Eyeshot.Entities.Mesh> mesh2mesh)
        {
            mesh2mesh = null;
            if (jointMeshes == null)
                return false;

            if (!DetermineEdgeConnectedJointClusters(jointMeshes, out KeyedHashset<int, int> joint2joints))
                return false;

            mesh2mesh = new KeyedHashset<devDept.Eyeshot.Entities.Mesh, devDept.Eyeshot.Entities.Mesh>(joint2joints.Count);

            foreach (var kvp in joint2joints)
            {
                foreach (int val in kvp.Value)
                {
                    mesh2mesh.Add(jointMeshes[kvp.Key], jointMeshes[val]);
                }
            }

            return true;
        }

        /// <summary>
        /// Flattens the adjacency into directed edges and passes them to GraphAlgo.FindDisjoint to
        /// split the nodes into separate groups. Only adjacency values are added as nodes, repeats
        /// included. Returns true only when at least one group comes back.
        /// </summary>
        private static bool DetermineDisjointJointClusters<T>(KeyedHashset<T, T> ign2IGN, out List<List<T>> jointDisjoint)
        {
            jointDisjoint = null;
            List<T> nodes = new List<T>();
            List<(T from, T to)> edges = new List<(T from, T to)>();
            foreach (var kvp in ign2IGN)
            {
                foreach (T val in kvp.Value)
                {
                    edges.Add((kvp.Key, val));
                    nodes.Add(val);
                }
            }
            if (!GraphAlgo.FindDisjoint(nodes, edges, out jointDisjoint))
                return false;

            return jointDisjoint != null && jointDisjoint.Count > 0;
        }
        /// <summary>
        /// Islands are the nodes that fall in no cluster. With no cluster list at all, every node
        /// counts as an island and the result is true even for an empty input; otherwise it is true
        /// only if some node is left over.
        /// </summary>
        private static bool DetermineJointIslands<T>(IEnumerable<T> jointNodes, List<List<T>> jointDisjoint, out IEnumerable<T> jointIslands)
        {
            jointIslands = null;
            if (jointNodes == null)
                return false;

            if (jointDisjoint == null)
            {
                jointIslands = jointNodes.ToList();
                return true;
            }
            HashSet<T> disjointLookup = jointDisjoint.SelectMany(list => list).ToHashSet();

            // Where is deferred, so the filter against disjointLookup runs again each time
            // jointIslands is enumerated.
            jointIslands = jointNodes.Where(ign => !disjointLookup.Contains(ign));

            return jointIslands != null && jointIslands.Any();
        }
        /// <summary>
        /// Returns each valid cluster as its own mesh list; a lone valid joint becomes a
        /// one-element list.
        /// </summary>
        public static bool GetValidJointClusters(Shell externalShell, Shell excavationShell, IEnumerable<devDept.Eyeshot.Entities.Mesh> jointMeshes, out List<List<devDept.Eyeshot.Entities.Mesh>> validJointClusters)
        {
            validJointClusters = new List<List<devDept.Eyeshot.Entities.Mesh>>();
            // When some joints lie outside, give up if no joints are inside or none of them
            // daylight. When none lie outside, or the input is empty, fall through; an empty input
            // then fails both cluster steps and returns false.
            if (IsAnyJointOutsideExternal(externalShell, excavationShell, jointMeshes, out List<devDept.Eyeshot.Entities.Mesh> insideJoints, out var daylightingJoints))
            {
                if (daylightingJoints == null || daylightingJoints.Count == 0 || insideJoints == null || insideJoints.Count == 0)
                    return false;
            }
            List<List<devDept.Eyeshot.Entities.Mesh>> jointDisjoint = null;
            if (DetermineEdgeConnectedJointClusters(insideJoints, out var mesh2mesh) && DetermineDisjointJointClusters(mesh2mesh, out jointDisjoint))
            {
                foreach (var jointCluster in jointDisjoint)
                {
                    // A cluster qualifies as a whole if at least one member daylights.
                    if (jointCluster.Any(m => daylightingJoints.Contains(m)))
                    {
                        validJointClusters.Add(jointCluster);
                    }
                }
            }
            if (DetermineJointIslands(insideJoints, jointDisjoint, out var jointIslands) && jointIslands != null && jointIslands.Any())
            {
                foreach (var jointIsland in jointIslands)
                {
                    // An isolated joint qualifies only if it daylights itself.
                    if (daylightingJoints.Contains(jointIsland))
                    {
                        validJointClusters.Add(new List<devDept.Eyeshot.Entities.Mesh> { jointIsland });
                    }
                }
            }
            return validJointClusters.Count > 0;
        }
        /// <summary>
        /// Unlike GetValidJointClusters, this does not discard joints outside the external shell.
        /// Daylighting is a plain intersection test, and the valid joints come back flat, cluster
        /// members first, then islands.
        /// </summary>
        public static bool GetValidJoints(Shell externalShell, Shell excavationShell, IList<GeometryObject> jointNodes, RFCBackgroundWorker bw, out IList<GeometryObject> validJoints)
        {
            validJoints = new List<GeometryObject>();
            bw?.ReportProgress(15, "Determining joints outside the external");
            // With no daylighting joint nothing can qualify, so return before clustering.
            if (!IsAnyJointIntersectFreeSurface(externalShell, excavationShell, jointNodes, out HashSet<GeometryObject> daylightingJoints))
                return false;

            bw?.ReportProgress(70, "Determining joint clusters");
            bool success = DetermineEdgeConnectedJointClusters(jointNodes, out KeyedHashset<GeometryObject, GeometryObject> IGN2IGN);
            List<List<GeometryObject>> jointDisjoint = null;

            bw?.ReportProgress(80, "Determining joint clusters");
            // If edge clustering fails, jointDisjoint stays null and every joint is then treated
            // as an island below.
            if (success && DetermineDisjointJointClusters(IGN2IGN, out jointDisjoint))
            {
                foreach (List<GeometryObject> jointCluster in jointDisjoint)
                {
                    if (jointCluster.Any(ign => daylightingJoints.Contains(ign)))
                    {
                        foreach (GeometryObject joint in jointCluster)
                        {
                            validJoints.Add(joint);
                        }
                    }
                }
            }

            bw?.ReportProgress(85, "Determining joint islands");
            if (DetermineJointIslands(jointNodes, jointDisjoint, out IEnumerable<GeometryObject> jointIslands))
            {
                foreach (GeometryObject ign in jointIslands)
                {
                    if (daylightingJoints.Contains(ign))
                    {
                        validJoints.Add(ign);
                    }
                }
            }
            return validJoints.Any();
        }
        /// <summary>
        /// A joint daylights when its mesh intersects either shell; a null shell is not tested.
        /// Returns false for no joints or no daylighting joint, with daylightingJoints null in the
        /// first case and empty in the second.
        /// </summary>
        private static bool IsAnyJointIntersectFreeSurface(Shell externalShell, Shell excavationShell, IEnumerable<GeometryObject> jointNodes, out HashSet<GeometryObject> daylightingJoints)
        {
            daylightingJoints = null;

            RegionCheck extRC = null;
            if (externalShell != null)
                extRC = new RegionCheck(externalShell);

            RegionCheck excRC = null;
            if (excavationShell != null)
                excRC = new RegionCheck(excavationShell);

            if (jointNodes == null || !jointNodes.Any())
                return false;

            daylightingJoints = new HashSet<GeometryObject>();
            foreach (GeometryObject joint in jointNodes)
            {
                if ((extRC != null && extRC.IsIntersecting(joint.Mesh)) ||
                    (excRC != null && excRC.IsIntersecting(joint.Mesh)))
                {
                    daylightingJoints.Add(joint);
                }
            }

            return daylightingJoints.Any();
        }
        /// <summary>
        /// Classifies each mesh with CheckJointOutsideExternal, collecting the inside ones and,
        /// among them, the daylighting ones. Returns true when at least one joint was not inside,
        /// so 5 joints with 4 inside gives true. It returns false when all are inside or when there
        /// are no joints, the latter leaving both outputs null.
        /// </summary>
        private static bool IsAnyJointOutsideExternal(Shell externalShell, Shell excavationShell, IEnumerable<devDept.Eyeshot.Entities.Mesh> jointNodes, 
            out List<devDept.Eyeshot.Entities.Mesh> insideJoints, out HashSet<devDept.Eyeshot.Entities.Mesh> daylightingJoints)
        {
            insideJoints = null;
            daylightingJoints = null;

            RegionCheck extRC = null;
            if (externalShell != null)
                extRC = new RegionCheck(externalShell);

            RegionCheck excRC = null;
            if (excavationShell != null)
                excRC = new RegionCheck(excavationShell);

            if (jointNodes == null || !jointNodes.Any())
                return false;

            insideJoints = new List<devDept.Eyeshot.Entities.Mesh>();
            daylightingJoints = new HashSet<devDept.Eyeshot.Entities.Mesh>();
            foreach (devDept.Eyeshot.Entities.Mesh joint in jointNodes)
            {
                CheckJointOutsideExternal(extRC, excRC, joint, out bool inside, out bool daylights);
                if (inside)
                {
                    insideJoints.Add(joint);
                    if (daylights)
                    {
                        daylightingJoints.Add(joint);
                    }
                }
            }

            return insideJoints.Count < jointNodes.Count();
        }
        /// <summary>
        /// A missing external shell counts as fully containing the joint, and a missing excavation
        /// shell as fully clear of it.
        /// </summary>
        private static void CheckJointOutsideExternal(RegionCheck externalRegion, RegionCheck excavationRegion, devDept.Eyeshot.Entities.Mesh jointMesh, out bool inside, out bool daylights)
        {
            inside = false;
            daylights = false;

            if (jointMesh == null)
                return;

            RegionCheck.eSidedness s1 = RegionCheck.eSidedness.COMPLETELY_INSIDE;
            if (externalRegion != null)
                s1 = externalRegion.GetSidedness(jointMesh);

            RegionCheck.eSidedness s2 = RegionCheck.eSidedness.COMPLETELY_OUTSIDE;
            if (excavationRegion != null)
                s2 = excavationRegion.GetSidedness(jointMesh);

            // Inside means within or crossing the external shell and outside or crossing the
            // excavation; daylighting also needs a crossing of either. INTERSECTS with the
            // external and COMPLETELY_OUTSIDE the excavation gives inside and daylights, while
            // COMPLETELY_INSIDE the excavation gives neither. Any other sidedness value leaves
            // both false.
            if (s1 == RegionCheck.eSidedness.COMPLETELY_INSIDE || s1 == RegionCheck.eSidedness.INTERSECTS)
            {
                if (s2 == RegionCheck.eSidedness.COMPLETELY_OUTSIDE || s2 == RegionCheck.eSidedness.INTERSECTS)
                {
                    inside = true;
                    if (s1 == RegionCheck.eSidedness.INTERSECTS || s2 == RegionCheck.eSidedness.INTERSECTS)
                    {
                        daylights = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Clips joint surfaces with the cutter volumes through VolumeSkin.MergeAndTrim and
        /// rebuilds each surviving joint from its trimmed triangles. Joints whose attribute is
        /// absent from the trimmed result are dropped from jointsTrimmed.
        /// </summary>
        public static bool TrimJoints(IList<GeometryObject> jointSurfaces, IEnumerable<devDept.Eyeshot.Entities.Mesh> disjointCutterVolumes, out IList<GeometryObject> jointsTrimmed, RFCBackgroundWorker bw = null)
        {
            // On an early failure the caller gets the untrimmed input back.
            jointsTrimmed = jointSurfaces;
            if (jointSurfaces == null || !jointSurfaces.Any())
                return false;
            if (disjointCutterVolumes == null || !disjointCutterVolumes.Any())
                return false;

            bw?.ReportProgress(0, "Trimming joints");
            // Cutter volumes take colours 0 to n-1, matching their positions at the front of the
            // merged list built next.
            HashSet<int> colrs = new HashSet<int>(disjointCutterVolumes.Count());
            for (int i = 0; i < disjointCutterVolumes.Count(); i++)
            {
                colrs.Add(i);
            }
            
            Shell cutterVol = new Shell { Meshes = disjointCutterVolumes.ToList(), Colrs = colrs, };
            List<devDept.Eyeshot.Entities.Mesh> forMeshMergeAndTrim = new List<devDept.Eyeshot.Entities.Mesh>();
            // Cutters go first so that an attribute k at or above the cutter count n identifies
            // joint k - n; with 3 cutters, attribute 5 maps to jointSurfaces[2].
            forMeshMergeAndTrim.AddRange(disjointCutterVolumes);
            forMeshMergeAndTrim.AddRange(jointSurfaces.Select(gn => gn.Mesh));
            Misc.Concat(forMeshMergeAndTrim, out var tris, out var pts, out var attrs);

            if (!VolumeSkin.MergeAndTrim(
                    cutterVol, tris, 
                    out var trisTrimmed, pts, out var ptsTrimmed, 
                    attrs, out var attrsTrimmed, 
                    new IntersectSettings(), 
                    true
                    ))
                return false;

            bw?.ReportProgress(80, "Updating joint geometries");
            jointsTrimmed = new List<GeometryObject>();
            foreach (var kvp in attrsTrimmed)
            {
                if (kvp.Key >= disjointCutterVolumes.Count())
                {
                    // Extracts the triangles of this attribute and compacts the vertex list to
                    // only those they use. A failure returns false with jointsTrimmed holding only
                    // the joints rebuilt so far.
                    if (!trisTrimmed.SubSet(kvp.Value).FilterOutUnusedVertices(ptsTrimmed, out var t, out var p))
                        return false;

                    MeshWithUserDefinedEdges mesh = MeshWithUserDefinedEdges.Create(t, p);
                    GeometryObject gn = jointSurfaces[kvp.Key - disjointCutterVolumes.Count()].CreateUpdate(mesh);
                    jointsTrimmed.Add(gn);
                }
            }
            bw?.ReportProgress(100, "Updating joint geometries");
            return true;
        }

        /// <summary>
        /// Same contract as TrimJoints, but all cutters are merged into one mesh and SurfaceCropper
        /// does the cropping. It returns trimmed meshes keyed by joint position in jointSurfaces,
        /// and joints missing from that dictionary are omitted. Progress is reported only at
        /// completion.
        /// </summary>
        public static bool TrimJointsV2(IList<GeometryObject> jointSurfaces, IEnumerable<devDept.Eyeshot.Entities.Mesh> disjointCutterVolumes,
            out IList<GeometryObject> jointsTrimmed, RFCBackgroundWorker bw = null)
        {
            jointsTrimmed = jointSurfaces;
            if (jointSurfaces == null || !jointSurfaces.Any())
                return false;
            if (disjointCutterVolumes == null || !disjointCutterVolumes.Any())
                return false;

            Misc.Concat(disjointCutterVolumes, out var trisCuttingFaces, out var ptsCuttingFaces);
            if (!JointGenerator.SurfaceCropper.SurfaceCropping(new devDept.Eyeshot.Entities.Mesh(ptsCuttingFaces, trisCuttingFaces), jointSurfaces.Select(js => js.Mesh).ToList(),
                out Dictionary<int, devDept.Eyeshot.Entities.Mesh> jointTrimmedResult))
                return false;

            jointsTrimmed = new List<GeometryObject>(jointTrimmedResult.Count);
            foreach (var kvp in jointTrimmedResult)
            {
                var joint = jointSurfaces[kvp.Key];
                var mesh = kvp.Value;
                // Rebuilds the cropped mesh as a MeshWithUserDefinedEdges, the same mesh type
                // TrimJoints produces.
                var newMesh = MeshWithUserDefinedEdges.Create(mesh.Triangles, mesh.Vertices);
                var newJoint = joint.CreateUpdate(newMesh);
                jointsTrimmed.Add(newJoint);
            }

            bw?.ReportProgress(100, "Updating joint geometries");
            return true;
        }
    }
}
