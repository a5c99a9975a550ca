/*
 * Trims the joint surfaces to the region-of-interest cutter volumes when any are given, and
 * exposes the result as ProcessedJointSurfaces. The constructor takes the external shell, the
 * excavation shell and the cutter volumes in the shapes that ProcessConformalExternal produces.
 * Run first points the output at the input list, then replaces it with the output of
 * JointHelper.TrimJointsV2 only when cutters exist.
 */
using System.Collections.Generic;
using TrimJointData = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BlockEngineGeometry.GeometryObject, devDept.Eyeshot.Entities.Mesh>>;
using GeometryObject = BlockEngineGeometry.GeometryObject;
using devDept.Eyeshot.Entities;
using CM2Util;
using RFC;
using System.Linq;

namespace BlockGenerator
{
    public class ProcessJoints : IProcessJoints
    {
        public ProcessJoints(IList<GeometryObject> jointSurfaces, CM2Util.Shell externalShell, CM2Util.Shell excavationShell, IEnumerable<Mesh> disjointCutterVolumes)
        {
            JointSurfaces = jointSurfaces;
            ExternalShell = externalShell;
            ExcavationShell = excavationShell;
            DisjointCutterVolumes = disjointCutterVolumes;
        }

        #region Protected Properties
        public IList<GeometryObject> JointSurfaces { protected get; set; }
        public CM2Util.Shell ExternalShell { protected get; set; }
        public CM2Util.Shell ExcavationShell { protected get; set; }
        public IEnumerable<Mesh> DisjointCutterVolumes { protected get; set; }
        #endregion

        #region Public Properties
        public IList<GeometryObject> ProcessedJointSurfaces { get;  private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Needs at least one joint surface; the shells and cutters may be null.
        /// </summary>
        public bool CanRun()
        {
            if (JointSurfaces == null || !JointSurfaces.Any())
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

            bw?.ReportProgress(0, "Begin processing joints");

            // Trim with cuttervolumes
            ProcessedJointSurfaces = JointSurfaces;

            // Without cutters, ProcessedJointSurfaces is the same list object as JointSurfaces, so
            // a change to one shows in the other.
            if(DisjointCutterVolumes != null && DisjointCutterVolumes.Any())
            {
                JointHelper.TrimJointsV2(ProcessedJointSurfaces, DisjointCutterVolumes, out IList<GeometryObject> trimmed, bw);
                ProcessedJointSurfaces = trimmed;
            }
            

            // Cancelling after trimming returns false with ProcessedJointSurfaces already set.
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
