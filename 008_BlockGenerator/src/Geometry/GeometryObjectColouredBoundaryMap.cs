/*
 * Adds colours to the boundary map: subclasses supply Colr2IGN, and the inverse object-to-colours
 * map, the colour-to-mesh map and the ESN and Spl colour sets are derived from it and cached on
 * first read. CreateROI splits the closed ESN meshes into disjoint closed boundary meshes and
 * wraps them in a Shell tagged with the ESN colours. FindSource gathers one boundary's triangles
 * per colour and groups them by owning volume object, taking geology colours before excavation
 * colours. It returns the first object whose mesh passes the interior/exterior point check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace BlockGenerator.Geometry
{
    public abstract class GeometryObjectColouredBoundaryMap : GeometryObjectBoundaryMap
    {
        protected KeyedHashset<GeometryObject, int> _ign2colr = null;
        protected Dictionary<int, Mesh> _colr2mesh = null;
        protected HashSet<int> _esn_colrs = null;
        protected HashSet<int> _spl_colrs = null;

        #region constructors
        protected GeometryObjectColouredBoundaryMap(IEnumerable<GeometryObject> esn_igns
            , IEnumerable<string> priority = null)
            : base(esn_igns, priority) { }
        protected GeometryObjectColouredBoundaryMap(IEnumerable<GeometryObject> esn_igns, IEnumerable<GeometryObject> spl_igns
            , IEnumerable<string> priority = null)
            : base(esn_igns, spl_igns, priority) { }

        /// <summary>
        /// Union of the colours of the objects named by the given UIDs. UIDs with no object, and
        /// objects with no colours, are skipped. A null UID set yields null.
        /// </summary>
        protected virtual HashSet<int> get_colrs(HashSet<string> uids)
        {
            if (UID2IGN == null || IGN2Colr == null || uids == null)
                return null;

            HashSet<int> colrs = new HashSet<int>();

            foreach (var uid in uids)
            {
                GeometryObject ign;
                if (!UID2IGN.TryGetValue(uid, out ign) || ign == null)
                    continue;

                HashSet<int> cs;
                if (!IGN2Colr.TryGetValue(ign, out cs))
                    continue;

                foreach (var c in cs)
                    colrs.Add(c);
            }

            return colrs;
        }
        #endregion

        #region properties
        public abstract IReadOnlyDictionary<int, GeometryObject> Colr2IGN { get; }

        /// <summary>
        /// Inverts Colr2IGN, so one object can hold several colours. For example, {1:A, 2:A, 3:B}
        /// gives A:{1,2} and B:{3}. Colours mapped to null are dropped.
        /// </summary>
        public virtual KeyedHashset<GeometryObject, int> IGN2Colr
        {
            get
            {
                if (_ign2colr != null)
                    return _ign2colr;

                else if (Colr2IGN == null)
                    return null;

                _ign2colr = new KeyedHashset<GeometryObject, int>();

                foreach (var kv in Colr2IGN.Where(kv => kv.Value != null))
                    _ign2colr.Add(kv.Value, kv.Key);

                return _ign2colr;
            }
        }

        /// <summary>
        /// Every colour of an object maps to that object's mesh. Colours whose object has no mesh
        /// get no entry.
        /// </summary>
        public virtual IReadOnlyDictionary<int, Mesh> Colr2Mesh
        {
            get
            {
                if (_colr2mesh != null)
                    return _colr2mesh;

                else if (IGN2Colr == null || IGN2Mesh == null)
                    return null;

                _colr2mesh = new Dictionary<int, Mesh>();

                foreach (var kv in IGN2Colr.Where(kv => kv.Key != null && kv.Value != null))
                {
                    Mesh m;
                    if (IGN2Mesh.TryGetValue(kv.Key, out m))
                    {
                        foreach (var colr in kv.Value) // for porosity we may have more than unique colour (since concatenation assigns unique colours for adjacent faces).
                            _colr2mesh.Add(colr, m);
                    }
                }

                return _colr2mesh;
            }
        }

        /// <summary>
        /// Cached only when get_colrs returns non-null. A null result is computed again on the next
        /// read.
        /// </summary>
        public HashSet<int> ESNColrs
        {
            get
            {
                if (_esn_colrs != null)
                    return _esn_colrs;

                _esn_colrs = get_colrs(ESNUID);

                return _esn_colrs;
            }
        }
        public HashSet<int> SplColrs
        {
            get
            {
                if (_spl_colrs != null)
                    return _spl_colrs;

                _spl_colrs = get_colrs(SplUID);

                return _spl_colrs;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Takes the closed-mesh objects whose UID is in ESNUID, removes not_roi, and passes the
        /// remaining meshes to CreateROIMesh. Colrs is set to all ESN colours, including those of
        /// objects that were excluded or were not closed.
        /// </summary>
        public virtual bool CreateROI(out Shell roi, IEnumerable<GeometryObject> not_roi = null)
        {
            roi = null;

            if (ESNUID == null
                || VolumeIGNs == null)
                return false;

            List<Mesh> dms;

            if (!CreateROIMesh
                (
                    VolumeIGNs
                    .Where(ign => ign != null && ESNUID.Contains(ign.UID))
                    .Except(not_roi.GetInstanced())
                    .Select(ign => GetMesh(ign))
                    .Where(m => m != null),
                    out dms
                ))
                return false;

            roi = new Shell
            {
                Meshes = dms,
                Colrs = ESNColrs 
            };

            return roi != null;
        }
        /// <summary>
        /// FindDisjoint splits the input meshes into boundary meshes, and only the closed ones are
        /// kept. The method returns false if FindDisjoint fails or no closed mesh remains. The
        /// colour map FindDisjoint returns is not used.
        /// </summary>
        public static bool CreateROIMesh(IEnumerable<Mesh> ms, out List<Mesh> dms)
        {
            dms = null;

            List<Mesh> boundary_meshes;
            Dictionary<int, Mesh> colr2mesh;

            if (!Boundary.FindDisjoint(ms, out colr2mesh, out boundary_meshes))
                return false;

            dms = boundary_meshes.Where(m => MeshUtility.IsClosed(m?.Triangles)).ToList();

            return dms.Any();
        }

        /// <summary>
        /// Keeps only colours whose object is a volume object with a geology or excavation role,
        /// and lists geology colours before excavation colours, each group in input order. For
        /// example, 5 (excavation), 2 (geology), 7 (geology) gives 2, 7, 5. Other roles and unknown
        /// colours are dropped.
        /// </summary>
        public virtual IEnumerable<int> OrderedColourByRole(IEnumerable<int> colrs)
        {
            if (colrs == null
                || Colr2IGN == null 
                || VolumeIGNs == null)
                return null;

            List<int> geologyColrs = new List<int>();
            List<int> excavationColrs = new List<int>();

            foreach (var c in colrs)
            {
                GeometryObject s;
                if (!Colr2IGN.TryGetValue(c, out s)
                    || !VolumeIGNs.Contains(s))
                    continue;

                if (s.Role.Equals(GeometryObject.eRole.ROLE_GEOLOGY))
                    geologyColrs.Add(c);

                else if (s.Role.Equals(GeometryObject.eRole.ROLE_EXCAVATION))
                    excavationColrs.Add(c);
            }

            return geologyColrs.Concat(excavationColrs);
        }
        /// <summary>
        /// Fails if the boundary id is missing from di.D2Bs, any input is null, or the boundary has
        /// no per-colour triangles. Otherwise each object with a mesh is tested with the boundary's
        /// triangles against that mesh, and the first object that passes is returned.
        /// </summary>
        public virtual bool FindSource(Domain.Info di, int id, IEnumerable<int> colrs, out GeometryObject found, Misc.UpdateProgressCallBack pcb = null)
        {
            found = null;

            Boundary tb;
            if (di?.D2Bs == null
                || !di.D2Bs.TryGetValue(id, out tb)
                || colrs == null
                || Colr2IGN == null
                || Colr2Mesh == null)
                return false;

            // Triangles are read per colour in global indexing.
            var colr2globalmts = tb.Colr2GlobalMTs;
            if (colr2globalmts == null)
                return false;

            IEnumerable<int> ocolrs = OrderedColourByRole(colrs);
            if (ocolrs == null)
                return false;

            // Several colours belonging to the same object add their triangles to that object's
            // one list.
            KeyedList<GeometryObject, IndexTriangle> ign2ltrigs = new KeyedList<GeometryObject, IndexTriangle>();
            foreach (var colr in ocolrs)
            {
                GeometryObject svol;
                List<IndexTriangle> tl;
                if (Colr2IGN.TryGetValue(colr, out svol)
                    && svol != null
                    && colr2globalmts.TryGetValue(colr, out tl)
                    )
                    ign2ltrigs.AddRange(svol, tl);
            }

            foreach (var item in ign2ltrigs)
            {
                Mesh m;
                // Objects without an entry in IGN2Mesh are skipped rather than failing the search.
                if (IGN2Mesh.TryGetValue(item.Key, out m)
                    && Boundary.InteriorExteriorPointsCheck(item.Value, di, tb.Mesh, m, pcb: pcb)
                    )
                {
                    found = item.Key;

                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
