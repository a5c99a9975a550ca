/*
 * Derives the shared geometry that later stages need from the external volumes. It builds one
 * external skin shell, an optional excavation shell and the non-terrain part of the skin. When
 * search limits exist, it also finds the region-of-interest cutter volumes. Each step needs the
 * skin found first, and Run throws a ProcessConformalExternalException as soon as a helper reports
 * failure instead of returning false. False is returned only when CanRun fails or the worker is
 * cancelled between steps, and any output not produced by a call keeps its earlier value.
 */
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using CM2Util;
using devDept.Eyeshot.Entities;
using RFC;

namespace BlockGenerator
{
    public class ProcessConformalExternal : IProcessExternal
    {
        public ProcessConformalExternal(IEnumerable<VolumeGeometryObject> externalVolumes, IEnumerable<SearchLimit> searchLimits)
        {
            ExternalVolumes = externalVolumes;
            SearchLimits = searchLimits;
        }

        #region Protected Properties
        public IEnumerable<VolumeGeometryObject> ExternalVolumes { protected get; set; }
        protected IEnumerable<SearchLimit> SearchLimits { get; set; }
        #endregion

        #region Public Properties
        public CM2Util.Shell ExternalShell { get; protected set; }
        public CM2Util.Shell ExcavationShell { get; protected set; }
        public Mesh NonTerrainSurface { get; protected set; }
        public IEnumerable<Mesh> DisjointCutterVolumes { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Needs at least one external volume.
        /// </summary>
        public bool CanRun()
        {
            if (ExternalVolumes == null || !ExternalVolumes.Any())
            {
                return false;
            }
            return true;
        }

        public bool Run(RFCBackgroundWorker bw = null)
        {
            if (!CanRun())
            {
                return false;
            }

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(0, "Begin processing externals");

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(10, "Identifying external skin");

            // Get ExternalSkin
            if (!VolumeHelper.GetExternalSkin(ExternalVolumes, out Mesh externalSkin, out string errorMsg))
            {
                throw new ProcessConformalExternalException("Could not determine external skin using external volume(s)", errorMsg);
            }

            // Get ROI volumes
            List<Mesh> cutterMeshes = null;
            // Only fully-inside search limits that do not use the non-terrain surface become
            // cutters for the non-terrain step; all search limits go to the ROI calculation.
            if (SearchLimits != null && SearchLimits.Any())
            {
                cutterMeshes = SearchLimits.Where(sl => sl.Type == SearchLimit.eSearchLimitType.SearchLimitTypeFullyInside && !sl.UseNonTerrain)
                                           .Select(sl => sl.SearchLimitMesh)
                                           .ToList();

                if (!SearchLimitHelper.GetROIVolumes(externalSkin, SearchLimits, bw, out IEnumerable<Mesh> roiVolumes, out errorMsg))
                {
                    throw new ProcessConformalExternalException("Could not determine ROI volume(s) using search limit(s)", errorMsg);
                }

                // Without search limits DisjointCutterVolumes is not touched, so it stays null on
                // a fresh instance or keeps a value set through its public setter.
                DisjointCutterVolumes = roiVolumes;
            }

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            // The non-terrain step that follows receives cutterMeshes, which is null when there
            // are no search limits.
            bw?.ReportProgress(70, "Identifying non-terrain portions of external skin");

            // Get NonTerrainSurface
            if (!VolumeHelper.GetAutoNonTerrainSurface(externalSkin, out Mesh nonTerrainSurface, out errorMsg, cutterMeshes, 0.1))
            {
                throw new ProcessConformalExternalException("Could not determine non-terrain surface", errorMsg);
            }

            NonTerrainSurface = nonTerrainSurface;

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(90, "Getting external shell");

            // The shell wraps the same skin mesh that the ROI and non-terrain steps used.
            ExternalShell = new CM2Util.Shell() { Mesh = externalSkin };

            // Only volumes with the excavation role are merged into the excavation shell; when
            // there are none, ExcavationShell is left as it was.
            var excavationExternalVolumes = ExternalVolumes.Where(g => g.Role == GeometryObject.eRole.ROLE_EXCAVATION)
                                                           .Select(g => g.Mesh);
            if (excavationExternalVolumes != null && excavationExternalVolumes.Any())
            {
                if (!VolumeHelper.GetConformalMergedDisjointShell(excavationExternalVolumes, out CM2Util.Shell excavationShell, out errorMsg))
                {
                    throw new ProcessConformalExternalException("Could not determine excavation shell", errorMsg);
                }

                ExcavationShell = excavationShell;
            }

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(100, "Finish processing externals");
            return true;
        }
        #endregion
    }
}
