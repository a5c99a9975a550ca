using BlockEngineGeometry;
using BlockGenerator.Geometry;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockGenerator.Geometry
{
    public static class DivideAllExtension
    {
        #region Source Determination
        /// <summary>
        /// Once all entity and joint ignitables have been split from applicables and intersected w.r.t. each other, <para/>
        /// each of the resultant volume pieces will have to be signed onto whichever entity/joint its boundary is a part of from the source,<para/>
        /// if the latter is still present. Otherwise, the first entity of 'exes' that overlaps with the the boundary of the piece, if any, will be used.<para/>
        /// One final resort is the first of the entities, if any exist.
        /// </summary>
        public static bool FindSource(this GeometryObjectColouredBoundaryMap map, CM2Util.Domain.Info di, out Dictionary<int, GeometryObject> d2src, Misc.UpdateProgressCallBack pcb = null,
            double scaleFactor = 0.1, double smallVolumeThreshold = 1.0)
        {
            d2src = null;
            //Progress report
            if (Misc.Abort(pcb, 0, "Assigning material properties to volume pieces..."))
            {
                return false;
            }
            //Check arguments
            if (map == null || map.ESNs == null || map.ESNColrs == null || map.SplColrs == null || map.Colr2IGN == null || map.IGN2Mesh == null || di == null || di.D2Bs == null)
            {
                return false;
            }

            //Primary
            d2src = new Dictionary<int, GeometryObject>();
            //For non-joints, preference in "ESN" if it is one of the outcomes of boundary-cell colouring
            //Secondly, preference in volumes with "S" if it is one of the outcomes of boundary-cell colouring
            //Thirdly, preference in volumes with "ES"
            //Finally smaller volume
            var vs_esns = map.ESNs?.Where(ign => ign != null && ign.Role != GeometryObject.eRole.ROLE_JOINT).OrderBy(ign => (ign as VolumeGeometryObject).Volume);
            int cnt = 0;
            foreach (var kv in di.D2Bs)
            {
                var boundary = kv.Value;
                if (boundary == null)
                {
                    continue;
                }
                if (pcb != null)
                {
                    // The percentage is computed from the count before incrementing; for example,
                    // the 3rd of 4 pieces reports 2*100/4 = 50.
                    pcb((cnt++ * 100) / di.D2Bs.Count, null);      //Make sure that pcb internally locks 'cnt'
                }

                GeometryObject src = null;
                var colr2mts = boundary.Colr2GlobalMTs;
                if (colr2mts != null)
                {
                    if (src == null)
                    {
                        // The three lookups run in order of preference: first colours that are not
                        // ESN colours, then spall colours absent from this boundary, then the
                        // boundary's own colours other than spall colours.
                        map.FindSource(di, kv.Key, colr2mts.Keys.Except(map.ESNColrs), out src, pcb);
                    }
                    if (src == null)
                    {
                        map.FindSource(di, kv.Key, map.SplColrs.Except(colr2mts.Keys), out src, pcb);
                    }
                    if (src == null)
                    {
                        map.FindSource(di, kv.Key, colr2mts.Keys.Except(map.SplColrs), out src, pcb);
                    }
                }

                if (src == null && vs_esns != null)
                {
                    if (double.IsNaN(boundary.Mesh.Volume))
                    {
                        Point3D _cgp = new Point3D();
                        // The mesh volume is filled in lazily here and can itself come out NaN.
                        boundary.Mesh.UpdateVolume(boundary.Mesh.GetVolume(ref _cgp));        //Double.NaN might be a possibility
                    }
                    // The overlap threshold is a tenth of the smaller of the piece volume and 1.0
                    // with the defaults; for example, a volume of 0.4 gives 0.04 and a volume of 5
                    // gives 0.1.
                    var threshold = scaleFactor * Math.Min(boundary.Mesh.Volume, smallVolumeThreshold);
                    foreach (var ign in vs_esns)
                    {
                        Mesh m;
                        if (map.IGN2Mesh.TryGetValue(ign, out m) && m != null)
                        {
                            var tris = boundary.Mesh.Triangles;
                            var vrts = boundary.Mesh.Vertices;
                            if (Boundary.InteriorPointCheck(tris, vrts, boundary.Mesh, m, threshold, pcb))
                            {
                                src = ign;
                                break;
                            }
                        }
                    }
                }
                if (src == null)
                {
                    // Last resort: the first ESN, whatever its role or position, so any piece left
                    // without a source falls back to it.
                    if (map.ESNs?.Count > 0)
                    {
                        src = map.ESNs.First();
                    }
                }
                if (src != null)
                {
                    d2src.Add(boundary.ID, src);
                }
            }
            // Returns true if at least one piece received a source, even when others received
            // none.
            return d2src.Count > 0;
        }

        /// <summary>
        /// Mat. prioritization depends on the origin of a piece<para/>
        /// Without origin data, falls back to source determination from the boundary map
        /// </summary>
        public static bool ChooseMaterialAssignment(this GeometryObjectFaceColouredBoundaryMap map, CM2Util.Domain.Info di, out Dictionary<int, GeometryObject> d2src, Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;
            //Check arguments
            if (di == null || di.D2Bs == null)
            {
                return false;
            }
            if (map == null || map.ESNs == null || map.ESNColrs == null || map.Colr2IGN == null || map.IGN2Mesh == null || map.VolumeIGNs == null)
            {
                return false;
            }

            // Without domain-to-UID origin data, the boundary-colour search runs instead, with its
            // default scale factor and threshold.
            if (di.Dom2UIDs == null || !di.Dom2UIDs.Any())
            {
                return map.FindSource(di, out d2src, pcb, 0.1, 1.0);    //Fallback
            }

            // Rank is the position in ascending volume order; volumes that are NaN get no rank, so
            // those UIDs can never be chosen by findLowestRanked.
            var str_rank = map.VolumeIGNs.Select(ign => new Tuple<string, double>(ign.UID, (ign as VolumeGeometryObject).Volume)).Where(uid_vol => !double.IsNaN(uid_vol.Item2)).OrderBy(uid_vol => uid_vol.Item2).Select((uid_vol, index) => new KeyValuePair<string, int>(uid_vol.Item1, index)).ToDictionary(kv => kv.Key, kv => kv.Value);

            //Primary
            d2src = new Dictionary<int, GeometryObject>();
            int cnt = 0;
            foreach (var kv in di.Dom2UIDs)       //Each pieces from anything can have multiple parents (all the union as well as signature are also accessible)
            {
                if (pcb != null)
                {
                    pcb((cnt++ * 100) / di.Dom2UIDs.Count, null);      //Make sure that pcb internally locks 'cnt'
                }

                if (kv.Value != null && kv.Value.Any())
                {
                    GeometryObject ign = null;
                    //Try to assign joint if present
                    if (ign == null && map.SplUID != null)
                    {
                        // Joint UIDs take priority over the spall layer; among several matches the
                        // smallest-volume parent wins.
                        findLowestRanked(kv.Value.Intersect(map.SplUID), out ign, uid2rank: str_rank, map: map);
                    }
                    //Otherwise try to assign from the spall layer
                    if (ign == null)
                    {
                        findLowestRanked(kv.Value.Intersect(map.ESNUID), out ign, uid2rank: str_rank, map: map);
                    }
                    //Pick whichever piece
                    if (ign == null)
                    {
                        // Fallback is the first volume, which throws when VolumeIGNs is empty.
                        ign = map.VolumeIGNs.First();
                    }
                    if (ign != null)
                    {
                        d2src.Add(kv.Key, ign);
                    }
                }
            }
            return d2src.Count > 0;
        }
        private static bool findLowestRanked(IEnumerable<string> uids, out GeometryObject ign, Dictionary<string, int> uid2rank, GeometryObjectFaceColouredBoundaryMap map)
        {
            ign = null;
            if (uids == null || !uids.Any())
            {
                return false;
            }
            int min = int.MaxValue;
            foreach (var uid in uids)
            {
                int i;
                GeometryObject _ign;
                // The strict comparison keeps the first UID found when two UIDs share the same
                // rank.
                if (uid2rank.TryGetValue(uid, out i) && map.UID2IGN.TryGetValue(uid, out _ign) && min > i)
                {
                    ign = _ign;
                    min = i;
                }
            }
            return (min != int.MaxValue && ign != null);
        }
        #endregion
    }
}
