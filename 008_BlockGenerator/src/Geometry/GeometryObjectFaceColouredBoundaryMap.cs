/*
 * Numbers every face of every geometry object with an integer colour, stored in lazily built
 * lookup tables that translate between colours, faces (UID plus face key) and objects. Colr2FID is
 * the root table: FID2Colr and Colr2IGN are derived from it, and building it also records which
 * triangles belong to no face. Concat merges all meshes into one triangle and point list whose
 * triangles carry colour sets. FID2FIDs and Connected turn those colours back into face-to-face or
 * object-to-object relations. Each table is built on first access and then cached.
 */
using BlockEngineGeometry;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using CM2Util;
using static CM2Util.Boundary;

namespace BlockGenerator.Geometry
{
    /// <summary>
    /// A face here is the pair (object UID, face key from MTtoFace); triangles in no face group
    /// share one extra colour per object, keyed (UID, -1).
    /// </summary>
    public class GeometryObjectFaceColouredBoundaryMap : GeometryObjectColouredBoundaryMap
    {
        /// <summary>
        /// Caches filled on first property access and never rebuilt, so objects changed afterwards
        /// are not reflected.
        /// </summary>
        protected Dictionary<int, (string, int)> _colr2fid;
        protected Dictionary<int, GeometryObject> _colr2ign;
        protected Dictionary<(string, int), int> _fid2colr;
        protected Dictionary<string, MeshFaceSubEntityList> _uid2sub;

        /// <summary>
        /// Faces held back so they get the highest colour numbers, after all regular and orphan
        /// colours.
        /// </summary>
        private HashSet<(string, int)> _lowPriorityFaces;
        /// <summary>
        /// Per UID, the colour given to triangles in no face group plus those triangle indices;
        /// filled only as a side effect of building Colr2FID.
        /// </summary>
        protected Dictionary<string, Tuple<int, int[]>> _uid_to_virtual_colour_and_mtids = new Dictionary<string, Tuple<int, int[]>>();

        /// <summary>
        /// Callers use the static Create methods, which return null instead of building a map from
        /// an empty object set.
        /// </summary>
        protected GeometryObjectFaceColouredBoundaryMap(IEnumerable<GeometryObject> esn_igns, IEnumerable<string> priority = null, HashSet<(string, int)> lowPriorityFaces = null) : base(esn_igns, priority)
            => _lowPriorityFaces = lowPriorityFaces;

        protected GeometryObjectFaceColouredBoundaryMap(IEnumerable<GeometryObject> esn_igns, IEnumerable<GeometryObject> spl_igns, IEnumerable<string> priority = null, HashSet<(string, int)> lowPriorityFaces = null) : base(esn_igns, spl_igns, priority)
            => _lowPriorityFaces = lowPriorityFaces;

        public static GeometryObjectFaceColouredBoundaryMap Create(IEnumerable<GeometryObject> esn_igns, IEnumerable<string> priority = null, HashSet<(string, int)> lowPriorityFaces = null)
            => esn_igns == null || !esn_igns.Any() ? null : new GeometryObjectFaceColouredBoundaryMap(esn_igns, priority, lowPriorityFaces);

        /// <summary>
        /// Returns null if either object set is null or empty; the low-priority faces are copied
        /// into a HashSet.
        /// </summary>
        public static GeometryObjectFaceColouredBoundaryMap Create(IEnumerable<GeometryObject> esn_igns, IEnumerable<GeometryObject> spl_igns, IEnumerable<string> priority = null, IEnumerable<(string, int)> lowPriorityFaces = null)
            => esn_igns == null || !esn_igns.Any() || spl_igns == null || !spl_igns.Any() ? null : new GeometryObjectFaceColouredBoundaryMap(esn_igns, spl_igns, priority, lowPriorityFaces == null ? null : lowPriorityFaces.ToHashSet());

        /// <summary>
        /// Builds a single mesh from every object in UID2Sub, with triangle indices renumbered into
        /// the merged point list and each merged triangle mapped to its colours.
        /// </summary>
        public override bool Concat(out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
        {
            cmts = null;
            cpts = null;
            idx2colr = null;

            // Reading FID2Colr builds Colr2FID first, which fills the orphan table read further
            // down in the loop.
            if (FID2Colr == null || UID2Sub == null)
                return false;

            cmts = new List<IndexTriangle>();
            cpts = new List<Point3D>();
            idx2colr = new KeyedHashset<int, int>();
            
            foreach (var kv in UID2Sub)
            {
                var uid = kv.Key;
                var sub = kv.Value;
                // Points are appended only after this object's triangles, so the offset is the
                // point count before it; e.g. if the first mesh has 10 points, the second mesh's
                // triangle (0,1,2) becomes (10,11,12).
                var pt_offset = cpts.Count;

                // Each group's key is the face key and its contents are triangle indices into this
                // object's mesh.
                foreach (var group in sub.MTtoFace.Reverse)
                {
                    var mts = sub.Mesh.Ts.SubSet(group);
                    if (mts == null)
                        continue;

                    // Faces without a colour are left out of the merged mesh.
                    var fid = (uid, group.Key);
                    if (!FID2Colr.TryGetValue(fid, out var colr))
                        continue;

                    var base_mt_count = cmts.Count;
                    cmts.AddRange(mts.Select(mt => new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));

                    for (int i = 0; i < mts.Count; i++)
                        idx2colr.Add(i + base_mt_count, colr);
                }

                // Orphan triangles are appended with the object's virtual colour.
                if (_uid_to_virtual_colour_and_mtids.TryGetValue(uid, out var v))
                {
                    if (v?.Item2 != null)
                    {
                        var base_mt_count = cmts.Count;
                        var mts = sub.Mesh.Ts.SubSet(v.Item2);
                        if (mts != null && mts.Count > 0)
                        {
                            cmts.AddRange(mts.Select(mt => new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));

                            for (int i = 0; i < mts.Count; i++)
                                idx2colr.Add(i + base_mt_count, v.Item1);
                        }
                    }
                }

                cpts.AddRange(sub.Mesh.Vs.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)));
            }

            // True only if something was merged and the number of coloured triangle indices
            // matches the merged triangle count.
            return cmts.Count > 0 && cpts.Count > 0 && idx2colr.Keys.Count == cmts.Count;
        }

        #region Public Functions
        /// <summary>
        /// For each merged triangle carrying several colours, relates every face on it to every
        /// other face on it; a triangle coloured by faces A and B yields A to B and B to A.
        /// </summary>
        public bool FID2FIDs(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<(string, int), (string, int)> fid2fids,
            bool include_self = false, HashSet<(string, int)> included_keys = null, HashSet<(string, int)> included_values = null)
        {
            fid2fids = null;
            if (mts == null || idx2colr == null || Colr2FID == null)
                return false;
            
            fid2fids = new KeyedHashset<(string, int), (string, int)>();
            foreach (var kv in idx2colr)
            {
                // Indices outside the triangle list are ignored.
                if (!mts.IsValidIndex(kv.Key))
                    continue;

                var colrs = kv.Value;
                if (colrs == null || colrs.Count == 0)
                    continue;

                var mt = mts[kv.Key];
                // Triangles whose ordered vertex triple MeshUtility.IsInvalid rejects are skipped.
                if (MeshUtility.IsInvalid(MeshUtility.Tri.Ordered(mt.V1, mt.V2, mt.V3)))
                    continue;

                // Colours without a face, or whose face MeshUtility.IsInvalid rejects, add
                // nothing.
                var fids = new HashSet<(string, int)>();
                foreach (var colr in colrs)
                    if (Colr2FID.TryGetValue(colr, out var fid))
                        if (!MeshUtility.IsInvalid(fid))
                            fids.Add(fid);

                foreach (var fid in fids)
                {
                    // included_keys limits the source faces and included_values the target faces;
                    // null means no limit.
                    if (included_keys != null && !included_keys.Contains(fid))
                        continue;

                    foreach (var fidp in fids)
                    {
                        if (included_values != null && !included_values.Contains(fidp))
                            continue;

                        // Pairs of a face with itself are kept only when include_self is set.
                        if (!include_self && fid.Equals(fidp))
                            continue;

                        fid2fids.Add(fid, fidp);
                    }
                }
            }

            return fid2fids != null && fid2fids.Count > 0;
        }

        /// <summary>
        /// Groups triangle triples by object UID, merging the sets of all faces of one UID; entries
        /// with an empty UID or a null set are dropped.
        /// </summary>
        public static bool UID2Tri(IEnumerable<KeyValuePair<(string, int), HashSet<(int, int, int)>>> fid2tri,
            out KeyedHashset<string, (int, int, int)> uid2tri)
        {
            uid2tri = null;
            if (fid2tri == null)
                return false;
            uid2tri = new KeyedHashset<string, (int, int, int)>();
            foreach (var kv in fid2tri.Where(kv => !string.IsNullOrEmpty(kv.Key.Item1) && kv.Value != null))
                uid2tri.Add(kv.Key.Item1, kv.Value);
            // True for any non-null input, even if no entry was added.
            return uid2tri != null;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Colours run from 0 in OrderedIGNs order; e.g. object A with faces 0 and 1 plus stray
        /// triangles gives A0 to 0, A1 to 1, (A,-1) to 2, and a low-priority face of object B then
        /// gets 3.
        /// </summary>
        public IReadOnlyDictionary<int, (string, int)> Colr2FID        // Color to FID
        {
            get
            {
                if (_colr2fid != null)
                    return _colr2fid;
                var igns = OrderedIGNs;
                if (igns == null)
                    return null;
                _colr2fid = new Dictionary<int, (string, int)>();
                int colr = 0;
                foreach (var ign in igns)
                {
                    var mtg = ign?.Sub?.MTtoFace;
                    if (mtg == null)
                        continue;

                    // Collects the triangles of all groups, low-priority ones included, so that
                    // only triangles in no group count as orphans.
                    var mts = new List<int>();
                    foreach (var grpt in mtg.Reverse)
                    {
                        mts.AddRange(grpt);
                        (string, int) fid = (ign.UID, grpt.Key);
                        if (_lowPriorityFaces?.Contains(fid) != true)
                            _colr2fid.Add(colr++, fid);
                    }
                    var orphans = Enumerable.Range(0, ign.Sub.Mesh.Ts.Count).Except(mts);
                    if (orphans.Any())
                    {
                        _colr2fid.Add(colr++, (ign.UID, -1));
                        // A UID met twice with orphans would make this Add throw, as Dictionary
                        // rejects duplicate keys.
                        _uid_to_virtual_colour_and_mtids.Add(ign.UID, Tuple.Create(colr - 1, orphans.ToArray()));
                    }
                }
                // Low-priority faces are numbered last in set enumeration order, whether or not
                // any object owns them.
                if(_lowPriorityFaces != null)
                {
                    foreach (var fid in _lowPriorityFaces)
                        _colr2fid.Add(colr++, fid);
                }
                return _colr2fid;
            }
        }
        /// <summary>
        /// Maps each colour, orphan colours included, to the object whose UID it carries; UIDs
        /// missing from UID2IGN are skipped.
        /// </summary>
        public override IReadOnlyDictionary<int, GeometryObject> Colr2IGN  // Color to IGNObject
        {
            get
            {
                if (_colr2ign != null)
                    return _colr2ign;
                if (Colr2FID == null || UID2IGN == null)
                    return null;
                _colr2ign = new Dictionary<int, GeometryObject>();
                foreach (var kv in Colr2FID)
                    if (kv.Value.Item1 != null && UID2IGN.TryGetValue(kv.Value.Item1, out var ign))
                        _colr2ign.Add(kv.Key, ign);
                return _colr2ign;
            }
        }
        /// <summary>
        /// Reverse of Colr2FID; if one face held several colours, the first one enumerated is kept.
        /// </summary>
        public IReadOnlyDictionary<(string, int), int> FID2Colr        // FID to Color
        {
            get
            {
                if (_fid2colr != null)
                    return _fid2colr;
                if (Colr2FID == null)
                    return null;
                _fid2colr = new Dictionary<(string, int), int>();
                foreach (var kv in Colr2FID.Where(kv => kv.Value.Item1 != null))
                    if (!_fid2colr.ContainsKey(kv.Value))
                        _fid2colr.Add(kv.Value, kv.Key);
                return _fid2colr;
            }
        }
        /// <summary>
        /// Builds a ColouredMesh from the object's own mesh and colours; volume is NaN unless it is
        /// a VolumeGeometryObject.
        /// </summary>
        public bool GetColouredMesh(GeometryObject gn, out ColouredMesh cm)
        {
            cm = null;
            var sub = gn?.Sub;
            if (sub?.Mesh?.Ts == null || sub.Mesh.Vs == null)
                return false;
            if (!GetIdx2Colr(gn, out var idx2colr))
                return false; 
            var vol = gn is VolumeGeometryObject vgn ? vgn.Volume : double.NaN;
            cm = ColouredMesh.Create(sub.Mesh.Ts, sub.Mesh.Vs, idx2colr, vol);
            return cm != null;
        }
        /// <summary>
        /// Gives each triangle index of one object its face colour, using the object's own indexing
        /// rather than the merged one from Concat.
        /// </summary>
        public bool GetIdx2Colr(GeometryObject ign, out KeyedHashset<int, int> idx2colr)
        {
            idx2colr = null;
            var fid2colr = FID2Colr;
            if (fid2colr == null)
                return false;
            var sub = ign?.Sub;
            if (sub?.Mesh?.Ts == null)
                return false;
            var mtg = sub.MTtoFace;
            if (mtg == null || ign.UID == null)
                return false;
            idx2colr = new KeyedHashset<int, int>();

            var mts = new List<int>();
            foreach (var g in mtg.Reverse)
            {
                // Groups whose face has no colour are not added to the covered list, so their
                // triangles end up marked -1 like orphans.
                if (g != null && g.Any() && fid2colr.TryGetValue((ign.UID, g.Key), out var colr))
                {
                    foreach (var mt in g)
                        idx2colr.Add(mt, colr);
                    mts.AddRange(g);
                }
            }
            // Uncovered triangles get -1 here, not the virtual colour used by Concat.
            var orphans = Enumerable.Range(0, sub.Mesh.Ts.Count).Except(mts);
            if (orphans.Any())
            {
                foreach (var i in orphans)
                    idx2colr.Add(i, -1);
            }

            // True only when the entry count equals the triangle count.
            return idx2colr.Count == sub.Mesh.Ts.Count;
        }
        /// <summary>
        /// Maps each UID to its face-grouped mesh; objects lacking MTtoFace, triangles or points
        /// are skipped, and the first object per UID wins.
        /// </summary>
        public IReadOnlyDictionary<string, MeshFaceSubEntityList> UID2Sub  // UID to Mesh
        {
            get
            {
                if (_uid2sub != null)
                    return _uid2sub;
                if (IGNs == null)
                    return null;
                _uid2sub = new Dictionary<string, MeshFaceSubEntityList>();
                foreach (var ign in IGNs)
                {
                    var sub = ign?.Sub;
                    if (sub?.MTtoFace == null)
                        continue;
                    if (sub.Mesh?.Ts != null && sub.Mesh.Vs != null && !_uid2sub.ContainsKey(ign.UID))
                        _uid2sub.Add(ign.UID, ign.Sub);
                }
                return _uid2sub;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Lifts colour adjacency from the base class to object adjacency.
        /// </summary>
        public override bool Connected(Adjacency adjacency, out KeyedHashset<GeometryObject, GeometryObject> ign2igns)
        {
            ign2igns = null;
            if (!Connected(adjacency, out KeyedHashset<int, int> colr2colrs))
                return false;
            ign2igns = new KeyedHashset<GeometryObject, GeometryObject>();
            // Each colour with neighbours gives a group made of its own object and its neighbours'
            // objects.
            foreach (var kv in colr2colrs.Where(kv => kv.Value != null && kv.Value.Count > 0))
            {
                var igns = new List<GeometryObject>();
                if (Colr2IGN.TryGetValue(kv.Key, out var ign) && ign != null)
                {
                    igns.Add(ign);
                    foreach (var colrp in kv.Value)
                        if (Colr2IGN.TryGetValue(colrp, out var ignp) && ignp != null)
                            igns.Add(ignp);
                    // Links every two distinct objects in the group both ways, so two neighbours
                    // of the same colour become linked even if they do not touch each other; e.g.
                    // colour 3 on P next to 5 on Q and 7 on P gives only P to Q and Q to P.
                    foreach (var x in igns)
                        foreach (var y in igns)
                            if (x != y)
                                ign2igns.Add(x, y);
                }
            }
            return ign2igns != null && ign2igns.Count > 0;
        }
        #endregion
    }
}
