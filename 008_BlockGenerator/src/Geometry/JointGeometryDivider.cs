/*
 * Divides a set of input geometries along joint surfaces into closed volume pieces and maps each
 * piece back to a source geometry. Run drives the sequence. It builds a coloured boundary map from
 * the inputs and merges them into one triangle mesh. In a background task it builds the region of
 * interest, the divided volume and the joint surfaces that must persist. Once the pieces pass
 * checks on count, new surfaces and total volume, sources are assigned, small pieces are collapsed
 * onto pivot volumes and conformity is tested. Results sit in protected fields exposed as
 * read-only properties, so they are meaningful only after Run succeeds.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using RFC;
using CM2Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using static EntityOperators.MeshUtility;
using BlockEngineGeometry;
using devDept.Eyeshot.Translators;

namespace BlockGenerator.Geometry
{
  public class JointGeometryDivider
  {
    /// <summary>
    /// Optional settings; when null, Run and procPersistentSurface use a new default
    /// PartitionSettings instead.
    /// </summary>
    protected readonly GeomProcArgs _gpa = null;
    /// <summary>
    /// Optional worker whose progress callback Run uses for progress reports and abort checks.
    /// </summary>
    protected readonly RFCBackgroundWorker _bw = null;

    /// <summary>
    /// Set inside Run's background task; the validations after the tasks read it.
    /// </summary>
    protected CM2Util.Domain.Info _dinfo = null;
    /// <summary>
    /// Filled by the source finder in Run and trimmed by RemovePieces.
    /// </summary>
    protected Dictionary<int, GeometryObject> _d2src = null;
    /// <summary>
    /// This field and the next are filled by reference by Boundary.Collapse.
    /// </summary>
    protected Dictionary<int, ColouredMesh> _p2m = null;
    protected KeyedHashset<int, int> _d2cl = null;

    public JointGeometryDivider(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
    {
      _gpa = gpa;
      _bw = bw;
    }

    public GeometryObjectFaceColouredBoundaryMap ColouredBoundaryMap { get; protected set; } = null;

    /// <summary>
    /// Must fill d2src and return false on failure; when Run gets none, it uses
    /// DivideAllExtension.ChooseMaterialAssignment.
    /// </summary>
    public delegate bool FindSource(GeometryObjectColouredBoundaryMap map, CM2Util.Domain.Info di,
      out Dictionary<int, GeometryObject> d2src, Misc.UpdateProgressCallBack pcb = null);

    public const double DEFAULT_VOLUME_THRESHOLD = 1.0;

    /// <summary>
    /// When false, conformityCheck passes without testing.
    /// </summary>
    public bool EnforceConformity = true;
    /// <summary>
    /// When false, no region is built and getVolume receives a null Shell.
    /// </summary>
    public bool DetermineROI = true;

    /// <summary>
    /// Relative tolerance that Run passes to validateByDividedVolume.
    /// </summary>
    public double VolumeDeltaTolerance { get; set; } = 1.0e-3;

    public Dictionary<GeometryObject, MeshWithUserDefinedEdges> PersistentSurfaces { get; protected set; } = null;

    /// <summary>
    /// Message of the last failure inside the background task; Run throws it as the exception text.
    /// </summary>
    public string Log { get; protected set; } = null;

    public virtual bool Run(IEnumerable<GeometryObject> igns, IEnumerable<GeometryObject> spls,
      KeyedHashset<string,VolumeGeometryObject> trimJointID2ExternalVolumes,
      FindSource find_source = null, IEnumerable<GeometryObject> not_roi = null,
      params Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>[] pivot_params)
    {
      var pcb = GeomProcArgs.ProgressUpdateCallBack(_bw);

      if (Misc.Abort(pcb, 1, "Collecting Geometries"))
        throw new DivideAllException("Could not collect geometries for divide");

      if (!getColouredBoundaryMap(igns, spls))
        throw new DivideAllException("Invalid input data");

      KeyedHashset<GeometryObject, VolumeGeometryObject> trimJoint2ExternalVolumes = null;

      // Keys are UIDs turned into input geometries through UID2IGN; UIDs not among the inputs are
      // dropped.
      if (trimJointID2ExternalVolumes != null)
      {
        var uid_to_ign = ColouredBoundaryMap.UID2IGN;

        trimJoint2ExternalVolumes = new KeyedHashset<GeometryObject, VolumeGeometryObject>(
          trimJointID2ExternalVolumes.Count);

        foreach (var kv in trimJointID2ExternalVolumes)
          if (uid_to_ign.ContainsKey(kv.Key))
            trimJoint2ExternalVolumes.Add(uid_to_ign[kv.Key], kv.Value);
      }

      // Merges the boundary meshes into one triangle list, point list and index-to-colour map for
      // the volume builder.
      if (!ColouredBoundaryMap.CleanConcat(out var imts, out var ipts, out var idx2colr))
        throw new DivideAllException("Invalid input data");

      if (ColouredBoundaryMap?.VolumeIGNs == null || ColouredBoundaryMap.UID2IGN == null)
        throw new DivideAllException("Error preparing data for processing");

      // t1 builds the divided volume and the persistent surfaces, while t2 only checks that
      // VolumeIGN2FWNs exists. Run waits for both and throws with Log if either reports false.
      Task<bool> t1 = Task.Factory.StartNew(() =>
        {
          if (!defineROI(out var roi, not_roi))
          {
            Log = "Could not determine region(s) of interest";
            return false;
          }

          var pset = _gpa ?? new VolumeSkin.PartitionSettings();

          // A non-positive partition size becomes the diagonal of the input bounding box: points
          // spanning (0,0,0) to (3,4,0) give 5. When _gpa was given, it is written into that
          // object.
          if (pset.SizeOfPartitionSpace <= 0)
          {
            devDept.Geometry.Utility.BoundingBox(ipts, out var min, out var max);

            pset.SizeOfPartitionSpace = (min != null && max != null) ? Math.Abs(min.DistanceTo(max)) : 0;
          }

          // Centre of the input points, handed to the volume builder and added to its output
          // points in procPersistentSurface.
          var offset = Misc.GetBoundingBoxCentre(ipts);

          var gv = getVolume(imts, ipts, idx2colr, pset, roi, trimJoint2ExternalVolumes, offset, pcb);

          if (gv == null || !gv.Run(pset?.Msg))
          {
            Log = "Error finding closed volumes";
            return false;
          }

          _dinfo = gv.DInfo;

          if (!procPersistentSurface(gv, offset))
            return false;

          return true;
        }),
        t2 = Task.Factory.StartNew(() =>
        {
          return ColouredBoundaryMap?.VolumeIGN2FWNs != null;
        });

      var tasks = Task.WhenAll(t1, t2);

      tasks.Wait();

      if (tasks.Result.Any(r => !r))
        throw new DivideAllException(Log);

      // When the pieces outnumber the input volumes or a joint surface comes from the special
      // inputs, Run goes on; otherwise it returns false instead of throwing.
      if (!validateByNumberOfDividePieces() && !validateByPresenceOfNewPersistentSurface())
        return false;

      if (!validateByDividedVolume(VolumeDeltaTolerance))
        throw new DivideAllException("There are missing volume pieces which the divided" +
          " geometries sum up to a total volume less than the original");

      if (!(find_source == null ? DivideAllExtension.ChooseMaterialAssignment(ColouredBoundaryMap,
        DomainInfo, out _d2src, pcb) : find_source(ColouredBoundaryMap, DomainInfo, out _d2src, pcb)))
        throw new DivideAllException("Error finding source geometries");

      pcb?.Invoke(95, "Cleaning up divided geometries...");

      var exclude = null as HashSet<int>;

      // Collapses small pieces onto the pivot domains; no domain is excluded.
      if (!Boundary.Collapse(findPivotVolumes(pivot_params),
        DomainInfo, ref _p2m, ref _d2cl, exclude))
        throw new DivideAllException("Error cleaning up small geometries");

      if (!conformityCheck(Pivot2Mesh?.Values))
        throw new DivideAllException("Divided geometries are non conformal");

      return true;
    }

    /// <summary>
    /// Starts from domain indices 0 to Count-1 and intersects them with each pivot delegate's
    /// result; tuples missing a delegate or argument, and null results, are skipped. For 4 domains
    /// and results {1,2,7} and {2,3}, the set is {2}. An empty intersection falls back to all
    /// indices.
    /// </summary>
    protected virtual HashSet<int> findPivotVolumes(Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>[] pivot_params)
    {
      if (Domain2Source == null) return null;

      IEnumerable<int> common_ixs = Enumerable.Range(0, Domain2Source.Count);

      if (pivot_params != null)
      {
        foreach (var q in pivot_params)
          if (q?.Item1 != null && q?.Item2 != null)
          {
            var pivots = q.Item1(DomainInfo, q.Item2);

            if (pivots != null) common_ixs = common_ixs.Intersect(pivots);
          }
      }

      return new HashSet<int>((common_ixs.Any() ? common_ixs :
        Enumerable.Range(0, Domain2Source.Count)));
    }

    /// <summary>
    /// Connectivity of the volume inputs is found first, and its keys go to the map factory with
    /// the non-null inputs, the special inputs and the input UIDs. Fails when the map holds no
    /// geometries.
    /// </summary>
    protected virtual bool getColouredBoundaryMap(IEnumerable<GeometryObject> esns,
      IEnumerable<GeometryObject> spls)
    {
      (new BlockBoundaryMap(esns.WhereInstanced().Cast<VolumeGeometryObject>(), null)).Connected(out var connected);

      var trusted_igns = esns.WhereInstanced();
      var special_igns = spls.WhereInstanced();
      var ignUIDs_in_input = esns.Select(ip => ip?.UID)?.WhereInstanced();
      var connecteds = connected?.Keys;

      ColouredBoundaryMap = GeometryObjectFaceColouredBoundaryMap.Create(trusted_igns,
        special_igns, ignUIDs_in_input, connecteds);

      return ColouredBoundaryMap?.IGNs != null && ColouredBoundaryMap.IGNs.Any();
    }

    protected virtual bool defineROI(out Shell roi, IEnumerable<GeometryObject> not_roi = null)
    {
      roi = null;

      return !DetermineROI || ColouredBoundaryMap.CreateROI(out roi, not_roi);
    }

    /// <summary>
    /// Overridable factory for the divided-volume builder that Run uses.
    /// </summary>
    protected virtual Volume getVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr,
      VolumeSkin.PartitionSettings pset, Shell roi,
      KeyedHashset<GeometryObject, VolumeGeometryObject> trimJoint2ExternalVolumes, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
    {
      return new GeometryObjectDividedVolume(mts, pts, idx2colr, ColouredBoundaryMap,
        pset, roi, trimJoint2ExternalVolumes, offset, pcb);
    }

    /// <summary>
    /// A larger domain total always passes; otherwise the relative shortfall must be under tol.
    /// Inputs totalling 100 with domains at 99.95 give 0.0005 and pass at 1e-3, while 99 gives 0.01
    /// and fails. Empty collections give NaN and fail.
    /// </summary>
    protected bool validateByDividedVolume(double tol = 1.0e-3)
    {
      if (ColouredBoundaryMap?.ESNs == null || _dinfo?.D2Vol == null) return false;

      var dvols = ColouredBoundaryMap.ESNs.OfType<VolumeGeometryObject>();

      var from_dvols = dvols.Any() ? dvols.Sum(gn => gn.Volume) : Double.NaN;

      var from_dinfo_vols = _dinfo.D2Vol.Any() ? _dinfo.D2Vol.Sum(kv => kv.Value) : Double.NaN;

      if (Double.IsNaN(from_dvols) || Double.IsNaN(from_dinfo_vols)) return false;

      double delta = Math.Abs(from_dinfo_vols - from_dvols) / from_dvols;

      return from_dinfo_vols > from_dvols || delta < tol;
    }

    protected bool validateByNumberOfDividePieces()
    {
      if (ColouredBoundaryMap?.ESNs == null || _dinfo?.D2Vol == null) return false;

      return ColouredBoundaryMap.ESNs.OfType<VolumeGeometryObject>().Count() <
        _dinfo.D2Vol.Count;
    }

    /// <summary>
    /// True when a persistent surface was built for a geometry in the map's special UID set.
    /// </summary>
    protected bool validateByPresenceOfNewPersistentSurface()
    {
      if (PersistentSurfaces == null || ColouredBoundaryMap?.SplUID == null) return false;

      return PersistentSurfaces.Select(kv => kv.Key.UID).Intersect(
        ColouredBoundaryMap.SplUID).Any();
    }

    /// <summary>
    /// Drops domains whose source is in the set; returns false once none remain.
    /// </summary>
    public bool RemovePieces(ISet<GeometryObject> pieces_to_discard)
    {
      foreach (var q in _d2src.Where(kv => pieces_to_discard.Contains(kv.Value)).ToArray())
        _d2src.Remove(q.Key);

      return _d2src.Any();
    }

    public CM2Util.Domain.Info DomainInfo { get { return _dinfo; } }
    public IReadOnlyDictionary<int, GeometryObject> Domain2Source { get { return _d2src; } }
    public IReadOnlyDictionary<int, ColouredMesh> Pivot2Mesh { get { return _p2m; } }
    public KeyedHashset<int, int> Domain2Cluster { get { return _d2cl; } }

    /// <summary>
    /// Skips pivots with no mesh, no source or an empty UID; one UID can collect several indices.
    /// It is rebuilt on every read and is null before Run has collapsed the pieces.
    /// </summary>
    public KeyedHashset<string, int> SrcUIDToDomainID
    {
      get
      {
        if (Pivot2Mesh == null || Domain2Source == null) return null;

        var res = new KeyedHashset<string, int>();

        foreach (var kv in Pivot2Mesh)
        {
          int ix = kv.Key;

          if (kv.Value != null && Domain2Source.TryGetValue(ix, out var src) &&
            src?.UID is string uid && !String.IsNullOrEmpty(uid))
            res.Add(uid, ix);
        }

        return res;
      }
    }

    /// <summary>
    /// Splits the divided mesh into one surface per joint geometry, picking triangles through the
    /// joint's colours in mesher.Colr2Idx. Returns true at once when there is no joint.
    /// </summary>
    protected bool procPersistentSurface(CM2Base mesher, Point3D offset = null)
    {
      if (ColouredBoundaryMap?.IGN2Colr == null ||
        mesher?.OMTs == null || mesher.OPts == null || mesher.Colr2Idx == null)
      {
        Log = "Invalid input for processing the persistent surfaces such as joint surfaces";
        return false;
      }

      if (!ColouredBoundaryMap.IGN2Colr.Any(kv => kv.Key.Role == GeometryObject.eRole.ROLE_JOINT))
        return true; // No need to proceed

      var mts = mesher.OMTs.ToArray();
      var pts = offset == null ? mesher.OPts.ToArray() : mesher.OPts.Select(
        pt => pt + offset).ToArray();

      var boundary_tri_ixs = new HashSet<int>();

      // Inverting Colr2Idx gives each triangle its colours; a triangle carrying more than one
      // joint colour is shared, and the distance test below decides which joint keeps it.
      foreach (var kv in mesher.Colr2Idx.InverseMap())
        if (kv.Value.Where(c =>
        ColouredBoundaryMap.Colr2IGN.TryGetValue(c, out var ign) &&
        ign.Role == GeometryObject.eRole.ROLE_JOINT).Count() > 1)
          boundary_tri_ixs.Add(kv.Key);

      var ign2ixs = new Dictionary<GeometryObject, List<int>>();

      IList<Point3D> pk = null;
      // Run uses default settings when none were given, so their tolerance stands in here too.
      var tol = (_gpa ?? new VolumeSkin.PartitionSettings()).ISet.Tol;

      foreach (var q2 in ColouredBoundaryMap.IGN2Colr.Where(
        kv => kv.Key.Role == GeometryObject.eRole.ROLE_JOINT))
      {
        var split_ign = q2.Key;
        var new_ixs = new List<int>();

        foreach (var gn_clr in q2.Value)
          if (mesher.Colr2Idx.TryGetValue(gn_clr, out var tri_ixs))
            foreach (var tri_ix in tri_ixs)
            {
              // The triangle centre must lie within the tolerance of the surface's own mesh.
              if (boundary_tri_ixs.Any() && boundary_tri_ixs.Contains(tri_ix))
              {
                var triCenter = (pts[mts[tri_ix].V1] + pts[mts[tri_ix].V2] + pts[mts[tri_ix].V3]) / 3.0;

                if (IGLUtil.ClosestPointsUtility.FindClosestPoints(split_ign.Mesh,
                  new List<Point3D> { triCenter }, out pk) && pk.All(p => p.DistanceTo(triCenter) <=
                  tol))
                  new_ixs.Add(tri_ix);
              }
              else
                new_ixs.Add(tri_ix);
            }

        ign2ixs.Add(split_ign, new_ixs);
      }

      Edge.FindNonManifoldEdges(mts, out var nm_e2f, verbose: false);

      this.PersistentSurfaces = new Dictionary<GeometryObject, MeshWithUserDefinedEdges>();

      List<IndexTriangle> used_mts = null;
      List<Point3D> new_pts = null;

      foreach (var q2 in ign2ixs)
      {
        var new_ixs = q2.Value;

        // Distinct removes a triangle added twice through two colours of the same joint.
        var new_mts = mts.SubSet(new_ixs.Distinct()).ToList();
        int[] v2v = null;

        // Reduces the subset to the vertices it uses; v2v maps old vertex indices to new ones for
        // renumbering the edges.
        if (Filter.FilterOutUnusedVertices(new_mts, pts,
          ref used_mts, ref new_pts, ref v2v))
        {
          IList<ValueTuple<int, int>> edges = null;

          if (nm_e2f != null && nm_e2f.Any())
          {
            var uedges = Edge.UniqueEdges(new_mts);

            if (uedges == null)
            {
              Log = "Problem with processing " + q2.Key.UID + ". Please make sure that:" +
                "\n\n1. This geometry is a valid surface with area > 0" +
                "\n2. It is an open surface, not a closed volume";

              return false;
            }

            // Keeps the non-manifold edges lying in this surface whose ends are valid in v2v,
            // renumbered to the reduced points.
            edges = uedges.Intersect(nm_e2f).Where(e => v2v.IsValidIndex(
              e.Item1, e.Item2)).Select(e => (v2v[e.Item1], v2v[e.Item2])).ToArray();
          }

          this.PersistentSurfaces.Add(q2.Key, MeshWithUserDefinedEdges.Create(used_mts,
            new_pts, edges));
        }
      }

      return this.PersistentSurfaces != null;
    }

    /// <summary>
    /// Passes only when FindDisjoint succeeds on the pivot meshes and its second output has exactly
    /// one entry.
    /// </summary>
    protected virtual bool conformityCheck(IEnumerable<Mesh> ms)
    {
      if (!EnforceConformity) return true;

      if (!Boundary.FindDisjoint(ms, out var dms, out var dme, idx2pts: true))
        return false;

      return dme.Count == 1;
    }
  }
}
