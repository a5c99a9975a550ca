/*
 * Holds a set of geometry objects keyed by UID and derives lazily cached views of them: the full
 * list, a priority-ordered list, each object's input mesh, the objects whose meshes are closed,
 * and winding-number inside checks for those closed ones. The constructors register objects
 * through get_uids, which keeps only the first object seen for each non-empty UID. Each cached
 * property fills its backing field on first read and returns that same field afterwards, so later
 * edits to the UID map are not picked up. Subclasses supply Concat. CleanConcat repairs and
 * colour-orders the Concat result, and Connected groups colours by the chosen adjacency over that
 * cleaned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using BlockEngineGeometry;
using CM2Util;
using IGLUtil;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace BlockGenerator.Geometry
{
    public abstract class GeometryObjectBoundaryMap
    {
        /// <summary>
        /// Shared by the ESN and Spl registrations. When two objects have the same UID, the first
        /// one registered wins.
        /// </summary>
        protected Dictionary<string, GeometryObject> _uid2ign = new Dictionary<string, GeometryObject>();

        /// <summary>
        /// Lazy caches: null means not computed yet. A getter that returns null leaves its field
        /// null, so the next read tries again.
        /// </summary>
        protected List<GeometryObject> _esns = null;
        protected List<GeometryObject> _spls = null;
        protected List<GeometryObject> _igns = null;
        protected Dictionary<GeometryObject, Mesh> _ign2mesh = null;
        protected List<Mesh> _meshes = null;

        protected HashSet<GeometryObject> _volume_igns = null;
        protected KeyedList<GeometryObject, CM2Util.Boolean.IsInsideVolumeCheck> _volumeIGN2FWNs;

        /// <summary>
        /// Produces one combined triangle list, its points and a map from triangle index to colour.
        /// CleanConcat and Connected build on this result.
        /// </summary>
        public abstract bool Concat(out List<IndexTriangle> cmts
            , out List<Point3D> cpts
            , out KeyedHashset<int, int> idx2colr);
        public abstract bool Connected(Boundary.Adjacency adjacency
            , out KeyedHashset<GeometryObject, GeometryObject> ign2igns);

        #region constructors
        /// <summary>
        /// An empty priority is stored as null, so OrderedIGNs falls back to IGNs.
        /// </summary>
        protected GeometryObjectBoundaryMap(IEnumerable<GeometryObject> esn_igns
            , IEnumerable<string> priority = null)
        {
            ESNUID = get_uids(esn_igns);

            Priority = priority == null || !priority.Any() ? null : new HashSet<string>(priority);
        }
        /// <summary>
        /// The base constructor runs first, so ESN objects claim their UIDs first. A Spl object
        /// whose UID is already taken is left out of SplUID.
        /// </summary>
        protected GeometryObjectBoundaryMap(IEnumerable<GeometryObject> esn_igns, IEnumerable<GeometryObject> spl_igns
            , IEnumerable<string> priority = null)
            : this(esn_igns, priority)
        {
            SplUID = get_uids(spl_igns);
        }
        /// <summary>
        /// Returns only the UIDs this call newly adds to the map. For example, registering A,B and
        /// then B,C gives {A,B} and then {C}. A null input gives null rather than an empty set, and
        /// ESNs or Spls then return null.
        /// </summary>
        protected HashSet<string> get_uids(IEnumerable<GeometryObject> igns)
        {
            if (igns == null || _uid2ign == null)
                return null;

            HashSet<string> uids = new HashSet<string>();

            foreach (var ign in igns)
            {
                string uid = ign.UID;
                if (string.IsNullOrEmpty(uid))
                    continue;

                if (!_uid2ign.ContainsKey(uid))
                {
                    _uid2ign.Add(uid, ign);
                    uids.Add(uid);
                }
            }

            return uids;
        }
        #endregion

        #region properties
        public IReadOnlyDictionary<string, GeometryObject> UID2IGN
        {
            get
            {
                return _uid2ign;
            }
        }

        public HashSet<string> ESNUID { get; protected set; }
        /// <summary>
        /// Resolves ESNUID through the map in set enumeration order and skips UIDs with no object.
        /// The list is built once and then reused.
        /// </summary>
        public List<GeometryObject> ESNs
        {
            get
            {
                if (_esns != null)
                    return _esns;

                else if (UID2IGN == null || ESNUID == null)
                    return null;

                _esns = new List<GeometryObject>();

                foreach (var uid in ESNUID)
                {
                    GeometryObject ign;
                    if (UID2IGN.TryGetValue(uid, out ign)
                        && ign != null)
                    {
                        _esns.Add(ign);
                    }
                }

                return _esns;
            }
        }

        public HashSet<string> SplUID { get; protected set; }
        public List<GeometryObject> Spls
        {
            get
            {
                if (_spls != null)
                    return _spls;

                else if (UID2IGN == null || SplUID == null)
                    return null;

                _spls = new List<GeometryObject>();

                foreach (var uid in SplUID)
                {
                    GeometryObject ign;
                    if (UID2IGN.TryGetValue(uid, out ign)
                        && ign != null)
                    {
                        _spls.Add(ign);
                    }
                }

                return _spls;
            }
        }

        /// <summary>
        /// Snapshot of the map values taken on first read, in dictionary enumeration order.
        /// </summary>
        public IReadOnlyList<GeometryObject> IGNs
        {
            get
            {
                if (_igns != null)
                    return _igns;

                else if (UID2IGN == null)
                    return null;

                _igns = UID2IGN.Values.ToList();

                return _igns;
            }
        }

        /// <summary>
        /// Rebuilt on every read. Matching priority UIDs come first, in Priority enumeration order,
        /// followed by every other object in map order. For example, map {a,b,c} with Priority
        /// {c,x} gives [c,a,b]. If no priority UID is in the map, IGNs is returned.
        /// </summary>
        public IReadOnlyList<GeometryObject> OrderedIGNs
        {
            get
            {
                if (Priority == null || UID2IGN == null)
                    return IGNs;

                List<GeometryObject> igns = new List<GeometryObject>();

                foreach (string priority in Priority)
                {
                    GeometryObject ign;
                    if (UID2IGN.TryGetValue(priority, out ign))
                        igns.Add(ign);
                }

                if (!igns.Any())
                    return IGNs;

                igns.AddRange
                (
                    UID2IGN
                    .Where(kv => !Priority.Contains(kv.Key))
                    .Select(kv => kv.Value) 
                );

                return igns;
            }
        }

        public HashSet<string> Priority { get; protected set; }

        /// <summary>
        /// Uses ign.Sub.Mesh.Input. An object where any link in that chain is null gets no entry.
        /// The ContainsKey check stops the same object, stored under two UIDs, from being added
        /// twice.
        /// </summary>
        public IReadOnlyDictionary<GeometryObject, Mesh> IGN2Mesh
        {
            get
            {
                if (_ign2mesh != null)
                    return _ign2mesh;

                else if (IGNs == null)
                    return null;

                _ign2mesh = new Dictionary<GeometryObject, Mesh>();

                foreach (var ign in IGNs)
                {
                    if (_ign2mesh.ContainsKey(ign))
                        continue;

                    var m = ign?.Sub?.Mesh?.Input;
                    if (m != null)
                        _ign2mesh.Add(ign, m);
                }

                return _ign2mesh;
            }
        }
        public IReadOnlyList<Mesh> Meshes
        {
            get
            {
                if (_meshes != null)
                    return _meshes;
                else if (IGN2Mesh == null)
                    return null;

                _meshes = IGN2Mesh.Values.ToList();

                return _meshes;
            }
        }
        /// <summary>
        /// Returns null for a null object, an object not in the map, or an object without a mesh.
        /// </summary>
        public Mesh GetMesh(GeometryObject ign)
        {
            if (ign == null || IGN2Mesh == null)
                return null;

            Mesh m;
            if (!IGN2Mesh.TryGetValue(ign, out m))
                return null;

            return m;
        }

        /// <summary>
        /// Objects whose mesh triangles MeshUtility.IsClosed reports as closed. Only these get
        /// winding numbers and take part in ROI creation.
        /// </summary>
        public HashSet<GeometryObject> VolumeIGNs
        {
            get
            {
                if (_volume_igns != null)
                    return _volume_igns;

                else if (IGN2Mesh == null)
                    return null;

                _volume_igns = new HashSet<GeometryObject>();

                foreach (var kv in IGN2Mesh.Where(kv => kv.Key != null && kv.Value != null))
                {
                    if (MeshUtility.IsClosed(kv.Value.Triangles))
                        _volume_igns.Add(kv.Key);
                }

                return _volume_igns;
            }
        }
        /// <summary>
        /// Pairs each closed mesh with its UID and builds winding numbers keyed by that UID. It
        /// keeps only the IsInsideVolumeCheck values and maps each UID back to its object. If
        /// UID2WN fails, the getter returns null and the next read rebuilds from scratch.
        /// </summary>
        public KeyedList<GeometryObject, CM2Util.Boolean.IsInsideVolumeCheck> VolumeIGN2FWNs
        {
            get
            {
                if (_volumeIGN2FWNs != null)
                    return _volumeIGN2FWNs;

                else if (VolumeIGNs == null || UID2IGN == null)
                    return null;

                // winding numbers

                var meshes = VolumeIGNs
                    .Where(ign => IGN2Mesh.ContainsKey(ign))
                    .Select(ign =>       // for meshes
                    new Tuple<Mesh, string>(IGN2Mesh[ign], ign.UID) // uid for naming
                    );

                KeyedList<string, IGLUtil.WindingNumberBase> fwns;
                if (!meshes.UID2WN<CM2Util.Boolean.IsInsideVolumeCheck>(out fwns, IGLUtil.WindingNumberBase.Topology.LARGE))
                    return null;

                // winding numbers to is inside volume check

                _volumeIGN2FWNs = new KeyedList<GeometryObject, CM2Util.Boolean.IsInsideVolumeCheck>();

                foreach (var kv in fwns)
                {
                    GeometryObject ign;
                    if (UID2IGN.TryGetValue(kv.Key, out ign))
                        _volumeIGN2FWNs.AddRange
                        (
                            ign,
                            kv.Value.OfType<CM2Util.Boolean.IsInsideVolumeCheck>()
                        );
                }

                return _volumeIGN2FWNs;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Concat output goes through BasicCleanUp, which fills matl2idxs, and then through
        /// OrderTrianglesByColour, which reorders the triangles together with matl2idxs. idx2colr
        /// is then rebuilt from matl2idxs, so the map Concat returned is discarded. The method
        /// succeeds only when triangles and points are non-empty and the number of coloured
        /// triangle indices equals the triangle count.
        /// </summary>
        public virtual bool CleanConcat(out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
        {
            if (!Concat(out cmts, out cpts, out idx2colr))
                return false;

            KeyedHashset<int, int> matl2idxs = null;

            if (!Repair.BasicCleanUp
            (cmts, ref cmts, cpts, ref cpts, idx2colr, ref matl2idxs, null, false, true))
                return false;

            int[] ocmt2cmt = null;
            // ocmt2cmt is filled by the call but not read afterwards.
            Intersect.OrderTrianglesByColour(cmts, ref cmts, matl2idxs, ref matl2idxs, ref ocmt2cmt);

            idx2colr = Misc.IdxToColour(matl2idxs);

            return cmts.Count > 0 && cpts.Count > 0
                && idx2colr.Keys.Count == cmts.Count;
        }
        /// <summary>
        /// Runs CleanConcat and then the face, edge or vertex connectivity routine on the cleaned
        /// triangles and colours. Any other adjacency value returns false, because colr2colrs is
        /// still null at that point.
        /// </summary>
        public bool Connected(Boundary.Adjacency adjacency, out KeyedHashset<int, int> colr2colrs)
        {
            colr2colrs = null;

            List<IndexTriangle> trigs;
            List<Point3D> pts;
            KeyedHashset<int, int> idx2colr;

            if (!CleanConcat(out trigs, out pts, out idx2colr))
                return false;

            // colours bijective with trigs.Count (size)
            switch (adjacency)
            {
                case Boundary.Adjacency.FACE:
                    return Boundary.ConnectedByFace(trigs, idx2colr, ref colr2colrs);
                case Boundary.Adjacency.EDGE:
                    return Boundary.ConnectedByEdge(trigs, idx2colr, ref colr2colrs);
                case Boundary.Adjacency.VERT:
                    return Boundary.ConnectedByVert(trigs, idx2colr, ref colr2colrs);
                default:
                    return
                        colr2colrs != null
                        && colr2colrs.Count > 0;
            }
        }
        #endregion
    }
}
