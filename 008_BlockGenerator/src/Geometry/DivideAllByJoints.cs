/*
 * Divides the active volume geometries by the joint geometries and turns the divider's output into
 * new volume pieces and persistent surfaces. Run first checks that the combined input meshes are
 * conformal and honours cancellation, then run builds and runs a JointGeometryDivider, and
 * UpdateChildren reads the divider's domain, pivot and cluster maps to build the results. The
 * constructor only stores its arguments in fields that these methods read later. The processing
 * args and the worker may be null. The protected virtual methods let subclasses replace the
 * validity check, the collapse settings and the result building.
 */
using BlockEngineGeometry;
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
    public class DivideAllByJoints
    {
        /// <summary>
        /// Optional processing settings, null when none were given; collapseVolumeParams falls back
        /// to the divider's default threshold in that case.
        /// </summary>
        protected GeomProcArgs _gpa = null;
        protected RFCBackgroundWorker _bw = null;

        /// <summary>
        /// Used both for the conformity check in Run and as the divider's source volumes; _actvSpls
        /// goes only to the divider.
        /// </summary>
        protected IEnumerable<GeometryObject> _actvExps = null;
        protected IEnumerable<GeometryObject> _actvSpls = null;

        public DivideAllByJoints(IEnumerable<GeometryObject> actvExps, IEnumerable<GeometryObject> actvSpls, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            _gpa = gpa;
            _bw = bw;

            _actvExps = actvExps;
            _actvSpls = actvSpls;
        }

        /// <summary>
        /// Deploys divider to split soon-to-be-block-geometry into updated volume pieces and persistent-surface<para/>
        /// [Overload]
        /// </summary>
        /// <param name="trimJointID2ExternalVolumes">external surface pieces (that in cases, may contain other discarded surface pieces) of source geometries</param>
        /// <param name="newVolumes">new volume pieces from source volume geometries</param>
        /// <param name="persistentSurfaces">new persistent surface pieces from source tensile surface geometries</param>
        /// <param name="dividedUID2undividedUIDs">mapping from uid of divided (new) pieces to undivided (source) pieces, for checking material property</param>
        public bool Run(KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes, out IEnumerable<VolumeGeometryObject> newVolumes, out IEnumerable<GeometryObject> persistentSurfaces, out Dictionary<string, string> dividedUID2undividedUIDs)
        {
            //Algo
            //1. run divider, get child meshes to new divided volumes
            //2. let divider do extension of dictionaries
            //3. divider get children to new volumes and tensile surfaces

            newVolumes = null;
            persistentSurfaces = null;
            dividedUID2undividedUIDs = null;

            // Non-conformal input throws, whereas cancellation and divider failure return false.
            if (!isModelValidForProcessing(_actvExps))
            {
                throw new DivideAllException("Input volumes are non-conformal");
            }
            // Cancellation is checked only here, before dividing starts; after this point the work
            // runs to the end.
            if (_bw != null && _bw.CancellationPending) { return false; }
            if (_bw != null) { _bw.ReportProgress(5); }
            JointGeometryDivider divider;
            if (!run(_actvExps, _actvSpls, trimJointID2ExternalVolumes, out divider))
            {
                return false;
            }
            // When this returns false because no persistent surfaces were produced, newVolumes
            // keeps the pieces already built.
            if (!UpdateChildren(divider, out newVolumes, out persistentSurfaces, out dividedUID2undividedUIDs))
            {
                return false;
            }
            return true;
        }

        protected bool run(IEnumerable<GeometryObject> exps, IEnumerable<GeometryObject> spls, KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes, out JointGeometryDivider exd)
        {
            // The tolerance is 0.5 only when exactly one source volume is given; null, empty or
            // multiple sources get 0.001.
            exd = new JointGeometryDivider(_gpa, _bw) { VolumeDeltaTolerance = (exps != null && exps.Count() == 1) ? 0.5 : 0.001 };
            //The subtractions are usually done on single (pressure, film or CRACK) net volume, for temporary elimination of overlap (betweem these and source volumes)<para/>
            //Therefore, the VolumeDeltaTolerance should be set above zero
            return exd.Run(exps, spls, trimJointID2ExternalVolumes, null, null, collapseVolumeParams());
        }

        #region Protected methods
        protected virtual Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>[] collapseVolumeParams()
        {
            // A single collapse rule is used: pivots chosen by volume threshold, taken from
            // VolumeCollapseTolerance or else from DEFAULT_VOLUME_THRESHOLD.
            return new[] { new Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>(VolumeCollapsingMethods.PivotsByVolumeThreshold, (_gpa != null ? _gpa.VolumeCollapseTolerance : JointGeometryDivider.DEFAULT_VOLUME_THRESHOLD)) };
        }
        protected virtual bool isModelValidForProcessing(IEnumerable<GeometryObject> igns)
        {
            //Check Conformity
            List<IndexTriangle> _trisf;
            List<Point3D> _vtcsf;
            // All input meshes are merged into one triangle and vertex list, so conformity is
            // judged across objects, not per object. Objects without a mesh input contribute null
            // here.
            Misc.Concat(igns.Select(ign => ign?.Sub?.Mesh?.Input), out _trisf, out _vtcsf);
            Stats _stats;
            return Geometer.CheckConformity(_trisf, _vtcsf, out _stats);
        }
        protected virtual bool UpdateChildren(JointGeometryDivider exd, out IEnumerable<VolumeGeometryObject> newVolumes, out IEnumerable<GeometryObject> newPersistentSurfaces, out Dictionary<string, string> dividedUID2undividedUIDs)
        {
            newVolumes = null;
            newPersistentSurfaces = null;
            dividedUID2undividedUIDs = null;

            if (exd == null)
            {
                throw new DivideAllException("Could not update divided pieces from undivided pieces: Null external divider");
            }
            // Domain2Source must hold at least one entry, while the pivot and cluster maps only
            // need to be non-null.
            if (exd.Domain2Source == null || exd.Domain2Source.Count == 0 || exd.Pivot2Mesh == null || exd.Domain2Cluster == null)
            {
                throw new DivideAllException("Could not update divided pieces from undivided pieces: Error retrieving various maps from external divider");
            }
            var pivot2components = CM2Util.Boundary.X.ConformalMeshComponents(exd.Pivot2Mesh);      //Pivot2Components
            if (pivot2components == null)
            {
                throw new DivideAllException("Could not update divided pieces from undivided pieces: Error retrieving pivot-to-mesh-component map");
            }
            var srcUID2domainIDs = exd.SrcUIDToDomainID;
            if (srcUID2domainIDs == null)
            {
                throw new DivideAllException("Could not update divided pieces from undivided pieces: Error retrieving source-uid-to-domain-id map");
            }
            var newVols = new List<VolumeGeometryObject>();
            dividedUID2undividedUIDs = new Dictionary<string, string>();
            foreach (var srcUID_domainIDs in srcUID2domainIDs)
            {
                foreach (var domainID in srcUID_domainIDs.Value)
                {
                    GeometryObject src;
                    // Domains with no source or no mesh are skipped without error, so fewer pieces
                    // than domains can result.
                    if (!exd.Domain2Source.TryGetValue(domainID, out src)) continue;
                    if (src == null || !exd.Pivot2Mesh.TryGetValue(domainID, out var mesh)) continue;
                    // The piece volume comes from the domain's cluster data; it is NaN when the
                    // domain has no cluster entry.
                    var vol = exd.Domain2Cluster.TryGetValue(domainID, out var idquads) ? CM2Util.Domain.Info.Volume(exd.DomainInfo, idquads) : double.NaN;
                    Point3D cgp = new Point3D();
                    // Called only to fill the centroid cgp; its return value is not used as the
                    // volume.
                    mesh.GetVolume(ref cgp);
                    // Each piece gets a fresh GUID as its UID and inherits role and material from
                    // its source.
                    var newVol = new VolumeGeometryObject(Guid.NewGuid().ToString(), mesh, src.Role, src.MaterialID, vol, cgp, pivot2components[domainID]);
                    newVols.Add(newVol);
                    dividedUID2undividedUIDs.Add(newVol.UID, src.UID);
                }
            }
            newVolumes = newVols;

            // The projection is deferred, so CreateUpdate runs again on every enumeration,
            // including the Any check below.
            var newSurfaces = exd.PersistentSurfaces?.Select(kv => (kv.Key.CreateUpdate(kv.Value)));
            if (newSurfaces != null)
            {
                newPersistentSurfaces = newSurfaces;
            }
            // Success needs at least one volume and one persistent surface; for example, two
            // volumes with zero surfaces returns false.
            if (newVolumes == null || !newVolumes.Any() || newPersistentSurfaces == null || !newPersistentSurfaces.Any())
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
