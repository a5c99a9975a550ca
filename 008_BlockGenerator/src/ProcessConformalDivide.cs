/*
 * Splits the external volumes by the joint surfaces with a conformal partition. It exposes the
 * divided volumes, the divided joints and a map from each divided volume UID to its source UID.
 * Run sets the intersection tolerance and feature preservation from the constructor values. It
 * then hands everything, with the optional trim map, to DivideAllByJoints and copies its three
 * outputs back. When there is nothing to divide, Run instead passes the inputs through unchanged
 * and returns false, so callers still get usable outputs.
 */
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using CM2Util;
using devDept.Geometry;
using RFC;
using EntityOperators.Map;

namespace BlockGenerator
{
    public class ProcessConformalDivide : IProcessDivide
    {
        public ProcessConformalDivide(IEnumerable<VolumeGeometryObject> externalVolumes, 
                                      IEnumerable<GeometryObject> jointSurfaces, 
                                      double mergeTol, 
                                      RemeshSettings.FeaturePreservation featurePreservation,
                                      KeyedHashset<string, VolumeGeometryObject> trimJointID2ExternalVolumes = null)
        {
            ExternalVolumes = externalVolumes;
            JointSurfaces = jointSurfaces;
            MergeTolerance = mergeTol;
            FeaturePreservation = featurePreservation;
            TrimJointID2ExternalVolumes = trimJointID2ExternalVolumes;
        }

        #region Public Methods
        /// <summary>
        /// Both the external volumes and the joint surfaces must be non-empty.
        /// </summary>
        public bool CanRun()
        {
            if (ExternalVolumes == null || !ExternalVolumes.Any())
            {
                return false;
            }

            if (JointSurfaces == null || !JointSurfaces.Any())
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Protected Properties
        public IEnumerable<GeometryObject> JointSurfaces { protected get; set; }
        public IEnumerable<VolumeGeometryObject> ExternalVolumes { protected get; set; }
        public double MergeTolerance { get; set; }
        public RemeshSettings.FeaturePreservation FeaturePreservation { protected get; set; }
        #endregion
        #region Public Properties

        public IEnumerable<GeometryObject> DividedJointSurfaces { get; private set; }

        public IEnumerable<VolumeGeometryObject> DividedExternalVolumes { get; private set; }

        public Dictionary<string, string> DividedUID2UndividedUIDs { get; private set; }
        public KeyedHashset<string, VolumeGeometryObject> TrimJointID2ExternalVolumes { get; private set; }

        public bool Run(RFCBackgroundWorker bw = null)
        {
            if (!CanRun())
            {
                // On the pass-through path each UID maps to itself. ToDictionary throws if two
                // volumes share a UID, and all outputs are null when ExternalVolumes is null.
                DividedExternalVolumes = ExternalVolumes?.ToList();
                DividedJointSurfaces = JointSurfaces;
                DividedUID2UndividedUIDs = ExternalVolumes?.ToDictionary(v => v.UID, v => v.UID);
                return false;
            }

            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(0, "Dividing geology by joints");

            // Perform geometry processing
            var gpArgs = new GeomProcArgs(CM2Util.VolumeSkin.PartitionSettings.Quality.ConformalCorners)
            {
                VolumeCollapseTolerance = 0 // Do not collapse thin volume
            };
            // The intersection step takes MergeTolerance as its tolerance under the UsePrecision
            // option, and remeshing keeps the requested feature preservation.
            gpArgs.ISet.ToleranceOption = IntersectSettings.ToleranceOptions.UsePrecision;
            gpArgs.ISet.Tol = MergeTolerance;
            gpArgs.RSet.FP = FeaturePreservation;

            var divideAll = new BlockGenerator.Geometry.DivideAllByJoints(ExternalVolumes, JointSurfaces, gpArgs, bw);
            bool success = false;

            try
            {
                // The three outputs are stored right after the call, so they are replaced even
                // when the division returns false.
                success = divideAll.Run(TrimJointID2ExternalVolumes, out IEnumerable<VolumeGeometryObject> dividedExternalVolumes, out IEnumerable<GeometryObject> dividedJointSurfaces, out Dictionary<string, string> uid2UndividedUIDs);
                DividedExternalVolumes = dividedExternalVolumes;
                DividedJointSurfaces = dividedJointSurfaces;
                DividedUID2UndividedUIDs = uid2UndividedUIDs;
            }
            catch (BlockGenerator.Geometry.DivideAllException ex)
            {
                // The geometry error's message becomes the log text of the stage exception.
                throw new ProcessConformalDivideException("Could not divide using joints", ex.Message);
            }

            // Cancelling after division returns false, though the divided outputs are already set.
            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(100, "Dividing geology by joints");
            return success;
        }
        #endregion
    }
}
