/*
 * Builds a tetrahedral mesh from coloured input triangles, keeping joint geometry only where it
 * lies inside trimming volumes. Run calls preProc, TetrahedralizeRetriangulateAndIntersect and
 * postProc in that order. The middle step shifts the input points and ROI by minus the offset and
 * calls RetriangulateAndIntersect. That calls the overridden trim, which merges and intersects the
 * triangles in MergeAndTrimJoints, where TrimJointsWithVolume keeps joint patches first against
 * each joint's external volumes, then against the ROI shell. Repair and TetraMesh then rebuild the
 * mesh, and the tetra output and ROI are shifted back, with colour maps passed between stages as
 * triangle-to-colours or colour-to-triangles multimaps inverted by InverseMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using static CM2Util.VolumeSkin;
using IGLUtil;
using BlockEngineGeometry;
using static CM2Util.Boolean;
using IGL_Interop;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace BlockGenerator.Geometry
{
    /// <summary>
    /// Volume whose triangle colours are tied to geometry objects through Map, so joint faces can
    /// be handled apart from other roles.
    /// </summary>
    public class GeometryObjectDividedVolume : Volume
    {
        /// <summary>
        /// Joint object to the volume objects whose meshes decide which joint patches are kept;
        /// when null, MergeAndTrimJoints skips the per-joint pass and only trims against the ROI.
        /// </summary>
        private KeyedHashset<GeometryObject, VolumeGeometryObject> _trimJoint2ExternalVolumes;

        public GeometryObjectDividedVolume(
            IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr,
            GeometryObjectFaceColouredBoundaryMap map,
            PartitionSettings pset, Shell shell, 
            KeyedHashset<GeometryObject, VolumeGeometryObject> trimJoint2ExternalVolumes,
            Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
            :
            base(mts, pts, idx2colr, pset, shell, offset, pcb)
        {
            Map = map;
            _trimJoint2ExternalVolumes = trimJoint2ExternalVolumes;
        }

        /// <summary>
        /// Returns false as soon as any stage fails, so later stages never run on a partial result.
        /// </summary>
        public override bool Run(Messenger msg = null)
        {
            msg?.Update("Find Volumes...\n");

            if (!preProc())
            {
                return false;
            }

            if (!TetrahedralizeRetriangulateAndIntersect(_offset))
            {
                return false;
            }

            if (!postProc())
            {
                return false;
            }

            return true;
        }

        public bool TetrahedralizeRetriangulateAndIntersect(Point3D offset = null, DebugInfo dbi = null)
        {
            // The tetra settings check is made only when a messenger exists; without one,
            // execution goes on to the retriangulation.
            Messenger msg = PSet?.Msg;
            if (msg != null)
            {
                if (PSet.TSet == null)
                {
                    msg.Update("Data Error: null tetra mesh settings\n");
                    return false;
                }
            }

            // The shift is done here, and RetriangulateAndIntersect is given a null offset so it
            // leaves the points where this step put them.
            TranslateIPts(offset, -1);
            ROI?.Translate(offset, -1);

            // Misc.Abort is checked after the retriangulation, so a request to stop lands between
            // the two expensive stages.
            if (!RetriangulateAndIntersect(null, dbi) || Misc.Abort(_pcb, 60, "Creating volumes..."))
            {
                return false;
            }

            // _omts, _opts and Colr2Idx were set by RetriangulateAndIntersect; the inverse of
            // Colr2Idx gives the triangle-to-colours map passed beside it.
            TetraMesh tm = getTetraMesh(_omts, _opts, Colr2Idx.InverseMap(0), Colr2Idx);
            if (tm == null || !tm.Run(PSet, _pcb))
            {
                return false;
            }

            // Moves the tetra mesh's output points and the ROI back by plus the offset, undoing
            // the earlier shift for the result.
            tm.TranslateOPts(offset, 1);
            ROI?.Translate(offset, 1);

            if (Misc.Abort(_pcb, 90))
            {
                return false;
            }

            // DInfo is only set when every earlier step succeeded; a null result counts as
            // failure.
            DInfo = Domain.Info.Create(tm);
            if (DInfo == null)
            {
                return false;
            }

            return true;
        }

        public bool RetriangulateAndIntersect(Point3D offset = null, DebugInfo dbi = null)
        {
            if (PSet == null)
            {
                return false;
            }

            Messenger msg = PSet.Msg;

            if (IMTs == null || IPts == null)
            {
                msg?.Update("Data Error: null imts or ipts\n");
                return false;
            }

            // Unlike TetrahedralizeRetriangulateAndIntersect, this method shifts the points
            // itself, so callers pass the offset here only if it has not been applied already.
            TranslateIPts(offset, -1);
            ROI?.Translate(offset, -1);

            if (!trim(out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> idx2colr, dbi))
            {
                return false;
            }

            // Rebuilds the triangle-to-colours map so each triangle keeps every non-joint colour
            // but at most one joint colour, and drops colours that have no geometry object in Map.
            KeyedHashset<int, int> validFace2Colr = new KeyedHashset<int, int>(idx2colr.Count);
            foreach (KeyValuePair<int, HashSet<int>> kv in idx2colr)
            {
                bool jointColrKept = false;
                // Sorting makes the kept joint colour the smallest one, so the choice does not
                // depend on hash set order. Example: colours {12, 3, 5} with 3 and 12 joints and 5
                // not give [3, 5, 12], keeping 3 and 5 and dropping 12.
                List<int> cs = kv.Value.ToList();
                cs.Sort();
                foreach (int colr in cs)
                {
                    if (Map.Colr2IGN.TryGetValue(colr, out GeometryObject go))
                    {
                        if (go.Role != GeometryObject.eRole.ROLE_JOINT)
                        {
                            validFace2Colr.Add(kv.Key, colr);
                        }
                        else if (go.Role == GeometryObject.eRole.ROLE_JOINT && !jointColrKept)
                        {
                            validFace2Colr.Add(kv.Key, colr);
                            jointColrKept = true;
                        }
                    }
                }
            }

            // The repairer receives the filtered colours, so its Colr2Idx reflects at most one
            // joint per triangle.
            Repair repairer = getRepairer(omts, opts, validFace2Colr, PSet, _pcb);
            if (repairer == null || !repairer.Run(msg))
            {
                return false;
            }

            _omts = repairer.OMTs.ToList();
            _opts = repairer.OPts.ToList();
            Colr2Idx = repairer.Colr2Idx;

            TranslateOPts(offset, 1);
            ROI?.Translate(offset, 1);

            // An empty repaired mesh is reported as failure even though the repairer succeeded.
            if (_omts == null || _omts.Count == 0 ||
                _opts == null || _opts.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Supplies the colour to geometry object lookups (Colr2IGN, IGN2Colr) used to tell joint
        /// colours from others.
        /// </summary>
        public GeometryObjectFaceColouredBoundaryMap Map { get; protected set; }

        protected override bool trim(out List<IndexTriangle> omts, out List<Point3D> opts, 
            out KeyedHashset<int, int> idx2colr, DebugInfo dbi = null)
        {
            // Builds new triangles and points from the inputs so the merge and trim steps do not
            // change IMTs and IPts.
            omts = IMTs?.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3)).ToList();
            opts = IPts?.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList();

            // Gives the out parameter a value on the early return paths; it is replaced by the
            // reordered map on success.
            idx2colr = Idx2Colr;

            if (!MergeAndTrimJoints(omts, out omts, opts, out opts, Idx2Colr, out KeyedHashset<int, int> fcs,
                PSet?.ISet, PSet?.Msg, dbi, _pcb))
            {
                return false;
            }

            if (Misc.Abort(_pcb, 25, "Improving quality of merged geometry..."))
            {
                return false;
            }

            int[] order = null;
            // Reorders the triangles by colour and updates the colour-to-triangles map fcs to the
            // new order.
            if (!Intersect.OrderTrianglesByColour(omts, ref omts, fcs, 
                ref fcs, ref order))
            {
                return false;
            }

            KeyedHashset<int, int> newIdx2Colr = fcs?.InverseMap(0);

            idx2colr = newIdx2Colr;

            // Success also requires the triangle-to-colours map to have as many entries as there
            // are triangles.
            return newIdx2Colr != null && omts.Count == idx2colr.Count;
        }

        protected bool MergeAndTrimJoints(
            IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts,
            KeyedHashset<int, int> ifcs, out KeyedHashset<int, int> ofcs, IntersectSettings iset, Messenger msg = null, 
            DebugInfo dbi = null, Misc.UpdateProgressCallBack pcb = null)
        {
            // Misc.DefaultOutput gives every out parameter a starting value so each return path
            // below has them assigned.
            Misc.DefaultOutput(out omts, out opts, out ofcs, out int count1, out int count2);

            // Without intersect settings, or with Run off, the input is passed through as new
            // lists and the triangle-to-colours map is inverted into colour-to-triangles form.
            if (iset == null || !iset.Run)
            {
                omts = imts?.ToList();
                opts = ipts?.ToList();
                ofcs = ifcs?.InverseMap(0);
            }
            else
            {
                if (Misc.Abort(pcb, 5, "Merging..."))
                {
                    return false;
                }

                // The caller's settings are copied so MaxTol can be forced to 1e-3 for RunHybrid
                // and then restored with Copy.
                IntersectSettings origIset = new IntersectSettings(iset);

                iset.MaxTol = 1e-3;
                if (!Intersect.RunHybrid(
                    imts, ref omts, ipts, ref opts, ifcs, ref ofcs, iset, ref count1, ref count2, msg, true, pcb))
                {
                    return false;
                }

                iset.Copy(origIset);
            }

            dbi?.Define(DebugInfo.Type.clipped_tris, omts, opts);
            dbi?.Define(DebugInfo.Type.clipped_trim, omts, opts, ofcs, ROI?.Colrs);

            // With no ROI there is nothing to trim against, so the merged result is returned as
            // long as it has triangles and points.
            if (ROI == null)
            {
                msg?.Update("Warning: null shell\n");
                return omts != null && omts.Count > 0 &&
                    opts != null && opts.Count > 0;
            }

            if (Misc.Abort(pcb, -1, "Discarding geometries outside of volume..."))
            {
                return false;
            }

            KeyedHashset<GeometryObject, int> ign2Colr = Map.IGN2Colr;
            if (_trimJoint2ExternalVolumes != null)
            {
                List<(IEnumerable<int>, Shell)> jointMTIDsAndTrimShell = new List<(IEnumerable<int>, Shell)>();
                // For each joint object, collects the merged triangles of all its colours and
                // pairs them with a shell built from its external volumes, or with null when it
                // has none.
                foreach (KeyValuePair<GeometryObject, HashSet<int>> kv in ign2Colr.Where(k => k.Key.Role == GeometryObject.eRole.ROLE_JOINT))
                {
                    // gather jointMTIDs
                    List<int> jointMTIDs = new List<int>();
                    foreach (int colr in ign2Colr[kv.Key])
                    {
                        if (ofcs.TryGetValue(colr, out HashSet<int> colrMTIDs))
                        {
                            jointMTIDs.AddRange(colrMTIDs);
                        }
                    }

                    if (jointMTIDs.Any())
                    {
                        if (_trimJoint2ExternalVolumes.TryGetValue(kv.Key, out HashSet<VolumeGeometryObject> vgos))
                        {
                            if (!GeometryObjectColouredBoundaryMap.CreateROIMesh(
                                vgos.Select(v => v.Sub.Mesh.Input), out List<Mesh> meshes))
                            {
                                return false;
                            }

                            // The shell's colours are those of its external volumes, which
                            // TrimJointsWithVolume uses to find the surface triangles of those
                            // volumes.
                            Shell shell = new Shell
                            {
                                Meshes = meshes,
                                Colrs = vgos.SelectMany(v => ign2Colr[v]).ToHashSet()
                            };
                            // Moves the shell by minus _offset so it lies in the same shifted
                            // frame as the merged triangles.
                            shell?.Translate(_offset, -1);

                            // Distinct removes triangle IDs shared by more than one colour of the
                            // same joint.
                            jointMTIDsAndTrimShell.Add((jointMTIDs.Distinct(), shell));
                        }
                        else
                        {
                            jointMTIDsAndTrimShell.Add((jointMTIDs.Distinct(), null));
                        }
                    }
                }
            
                // First pass: each joint is trimmed against its own volumes; omts, opts and ofcs
                // are replaced by the trimmed, reindexed result.
                if (!TrimJointsWithVolume(
                    jointMTIDsAndTrimShell, ROI.Colrs, omts, out omts, opts, out opts, ofcs, out ofcs, 
                    msg, dbi))
                {
                    return false;
                }
            }

            // The IDs are read from the ofcs returned by the first pass, so they refer to the
            // reindexed triangles.
            List<int> ROIsjointMTIDs = new List<int>();
            foreach (KeyValuePair<GeometryObject, HashSet<int>> kv in ign2Colr)
            {
                if (kv.Key.Role == GeometryObject.eRole.ROLE_JOINT)
                {
                    foreach (int colr in kv.Value)
                    {
                        if (ofcs.TryGetValue(colr, out HashSet<int> colrMTIDs))
                        {
                            ROIsjointMTIDs.AddRange(colrMTIDs);
                        }
                    }
                }
            }

            // Second pass: all joint triangles together are trimmed against the ROI shell.
            if (!TrimJointsWithVolume(
                new List<(IEnumerable<int>, Shell)> { (ROIsjointMTIDs.Distinct(), ROI) }, ROI.Colrs, omts, out omts, 
                opts, out opts, ofcs, out ofcs, msg, dbi))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bundles the inputs and the growing output of TrimJointsWithVolume so the per-shell loop
        /// shares one state.
        /// </summary>
        private struct trimInput
        {
            /// <summary>
            /// Triangles kept so far; positions in this list are the indices stored in
            /// includeColr2IDXs.
            /// </summary>
            public List<IndexTriangle> includeMTs;
            public KeyedHashset<int, int> idx2colr_in;
            public KeyedHashset<int, int> includeColr2IDXs;
            public IList<IndexTriangle> imts;
            public KeyedHashset<int, int> colr2idx_in;
            public Messenger msg;
            public IList<Point3D> ipts;
        }

        /// <summary>
        /// Keeps all triangles coloured by roiColrs and adds joint triangles whose patches lie
        /// inside their shell, or all of them when the shell is null. Returns the kept triangles,
        /// their points and a colour-to-new-index map.
        /// </summary>
        public static bool TrimJointsWithVolume(
            IList<(IEnumerable<int> jointMTIDs, Shell trimShell)> jointMTIDsAndTrimShell, 
            IEnumerable<int> roiColrs,
            IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts,
            KeyedHashset<int, int> colr2idx_in, out KeyedHashset<int, int> colr2idx_out,
            Messenger msg = null, DebugInfo dbi = null)
        {
            trimInput input = new trimInput();

            input.imts = imts;
            input.colr2idx_in = colr2idx_in;
            input.msg = msg;
            input.ipts = ipts;

            omts = null;
            opts = null;
            colr2idx_out = null;

            input.msg?.Update("__Trimming__\n");

            if (input.imts == null || input.ipts == null)
            {
                input.msg?.Update("Data Error: null imts or ipts\n");
                return false;
            }

            if (input.colr2idx_in == null)
            {
                input.msg?.Update("Data Error: null colr2idx_in or shell_colrs found\n");
                return false;
            }

            // filter out relevant mts
            if (!Misc.SubSet(input.imts, out List<IndexTriangle> includeMTs1, input.colr2idx_in,
                out KeyedHashset<int, int> includeColr2IDXs1, roiColrs, out Dictionary<int, int> _))
            {
                input.msg?.Update("Data Error: cannot find subset of imts from shell.Colrs");
                return false;
            }

            input.includeMTs = includeMTs1;
            input.includeColr2IDXs = includeColr2IDXs1;

            // Triangle-to-colours form of the input map, used to carry each appended triangle's
            // colours to its new index.
            input.idx2colr_in = Misc.IdxToColour(input.colr2idx_in);
            if (input.idx2colr_in == null)
            {
                return false;
            }

            foreach ((IEnumerable<int> jointMTIDs, Shell trimShell) in jointMTIDsAndTrimShell)
            {
                // A joint with no trimming shell keeps all its triangles that have a colour entry.
                if (trimShell == null)
                {
                    input.msg?.Update("Warning: null shell, trimming skipped");

                    // New triangles are appended, so their indices start at the current count.
                    int count = input.includeMTs.Count;

                    // union of all fc.Colr and fc.MTIDs
                    foreach (int mtID in jointMTIDs)
                    {
                        if (input.idx2colr_in.TryGetValue(mtID, out HashSet<int> fcColrs))
                        {
                            foreach (int colr in fcColrs)
                            {
                                input.includeColr2IDXs.Add(colr, count);
                            }

                            input.includeMTs.Add(input.imts[mtID]);
                            count++;
                        }
                    }

                    continue;
                }

                // Triangle ID to colour for every input triangle carrying one of the shell's
                // colours.
                KeyedHashset<int, int> relColr2Idx = new KeyedHashset<int, int>();

                foreach (int colr in trimShell.Colrs)
                {
                    if (input.colr2idx_in.TryGetValue(colr, out HashSet<int> mtIDs))
                    {
                        foreach (int mtID in mtIDs)
                        {
                            relColr2Idx.Add(mtID, colr);
                        }
                    }
                }

                // When no triangle has the shell's colours, this joint's triangles are not added
                // to the output.
                if (!relColr2Idx.Any())
                {
                    continue;
                }

                List<IndexTriangle> relmts = input.imts.SubSet(relColr2Idx.Select(kv => kv.Key));

                // Edges of the shell-coloured triangles are passed to FindDisjoint with the joint
                // IDs to group the joint triangles into patches in dmts.
                HashSet<(int, int)> es = MeshUtility.Edge.UniqueEdges(relmts);
                if (es == null)
                {
                    msg?.Update("Error: null es from subset\n");
                    return false;
                }

                MeshUtility.Tri.FindDisjoint(input.imts, out List<List<int>> dmts, jointMTIDs.Distinct(), es, int.MaxValue);
                if (dmts == null)
                {
                    msg?.Update("Error: null disjoint mts\n");
                    return false;
                }

                // One winding number object is made per shell mesh, keyed by the mesh's index as a
                // string.
                if (!IGLUtil.WindingNumberBaseExtension.UID2WN<IsInsideVolumeCheck>(
                    trimShell.Meshes.Select((m, index) => new Tuple<Mesh, string>(m, index.ToString())), 
                    out KeyedList<string, WindingNumberBase> uid2wn, WindingNumberBase.Topology.edges))
                {
                    input.msg?.Update("Error constructing uid to wn map");
                    return false;
                }

                // One query point per patch is made, so query point i stands for patch dmts[i].
                if (!IGLUtil.WindingNumberBaseExtension.DetermineQueryPoints(dmts, input.imts, input.ipts, out Point3D[] qPts) ||
                    !IGLUtil.WindingNumberBaseExtension.CreateQueryData(qPts, out IGL_Interop.QueryDataInterop qd))
                {
                    return false;
                }

                // A patch counts as inside if its query point is inside any of the shell's meshes;
                // the HashSet keeps each index once.
                HashSet<int> inQPIDXs = new HashSet<int>();
                List<int> tmpQPIDXs = null;
                foreach (KeyValuePair<string, List<WindingNumberBase>> kv in uid2wn)
                {
                    foreach (WindingNumberBase wn in kv.Value.WhereInstanced())
                    {
                        if (!wn.Run(qd) || !wn.QueryPointsOf(WindingNumberBase.Side.INSIDE, out tmpQPIDXs))
                        {
                            return false;
                        }

                        foreach (int qpIDX in tmpQPIDXs)
                        {
                            inQPIDXs.Add(qpIDX);
                        }
                    }
                }

                // Picks the patches whose query point indices were found inside.
                List<List<int>> submts = dmts.SubSet(inQPIDXs);
                if (submts != null)
                {
                    foreach (List<int> mtIDs in submts)
                    {
                        if (mtIDs == null || mtIDs.Count == 0)
                        {
                            input.msg?.Update("null or zero mts from dmts\n");
                            continue;
                        }

                        // Indices advance only when a triangle is actually appended, so colours
                        // line up with positions. Example: with 10 kept triangles and a patch [4,
                        // 9], where 4 has colours {2, 7} and 9 has {7}, triangle 4 goes to index
                        // 10 under colours 2 and 7, and triangle 9 to index 11 under colour 7.
                        int newIndex = input.includeMTs.Count;

                        // union of all fc.Colr and fc.MTIDs
                        foreach (int mtID in mtIDs)
                        {
                            if (input.idx2colr_in.TryGetValue(mtID, out HashSet<int> fcColrs))
                            {
                                foreach (int colr in fcColrs)
                                {
                                    input.includeColr2IDXs.Add(colr, newIndex);
                                }

                                input.includeMTs.Add(input.imts[mtID]);
                                newIndex++;
                            }
                        }
                    }
                }
            }

            dbi?.Define(DebugInfo.Type.transferred, input.includeMTs, opts);

            // The colour map indexes into includeMTs, which is the triangle list passed on to
            // build omts.
            colr2idx_out = input.includeColr2IDXs;

            // The kept triangles still use indices into the full point list;
            // Filter.FilterOutUnusedVertices produces omts and opts from them.
            return Filter.FilterOutUnusedVertices(input.includeMTs, input.ipts, out omts,
                out opts);
        }
    }
}
