/*
 * Merges the daylight and excavation meshes left over from rejected blocks into socketed surface
 * pieces by gluing same-material meshes conformally. Run handles the two lists separately with the
 * same helper and throws when a glue step fails. An output is left null when its input list is
 * null or empty. The inputs match the invalid-mesh lists that ProcessBlocks produces.
 */
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace BlockGenerator
{
    public class ProcessConformalSockets : IProcessSockets
    {
        /// <summary>
        /// The excavation list is optional and defaults to null.
        /// </summary>
        public ProcessConformalSockets(List<MaterialMesh> invalidDaylightMaterialMeshes, List<MaterialMesh> invalidExcavationMaterialMeshes = null)
        {
            InvalidDaylightMaterialMeshes = invalidDaylightMaterialMeshes;
            InvalidExcavationMaterialMeshes = invalidExcavationMaterialMeshes;
        }

        #region Protected Properties
        public List<MaterialMesh> InvalidDaylightMaterialMeshes { protected get; set; }
        public List<MaterialMesh> InvalidExcavationMaterialMeshes { protected get; set; }
        #endregion

        #region Public Properties
        public IEnumerable<MaterialMesh> SocketedDaylightSurfacePieces { get;  private set; }
        public IEnumerable<MaterialMesh> SocketedExcavationSurfacePieces { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Never blocks a run; empty inputs just yield null outputs.
        /// </summary>
        public bool CanRun()
        {
            return true; // No premise for failing, just return merged corner meshes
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

            bw?.ReportProgress(0, "Processing sockets");

            // Sockets
            IEnumerable<MaterialMesh> cornerMeshes = null;

            // The out variable is only written when this list has meshes.
            if (InvalidDaylightMaterialMeshes != null && InvalidDaylightMaterialMeshes.Any())
            {
                if (!BlockHelper.ConformalGlueSameMaterialMesh(InvalidDaylightMaterialMeshes, out cornerMeshes))
                {
                    throw new ProcessConformalSocketsException("Could not determine socketed daylight mesh");
                }
            }

            SocketedDaylightSurfacePieces = cornerMeshes;

            // Reset so that an empty excavation list yields null rather than the daylight result.
            cornerMeshes = null;

            if (InvalidExcavationMaterialMeshes != null && InvalidExcavationMaterialMeshes.Any())
            {
                if (!BlockHelper.ConformalGlueSameMaterialMesh(InvalidExcavationMaterialMeshes, out cornerMeshes))
                {
                    throw new ProcessConformalSocketsException("Could not determine socketed excavation mesh");
                }
            }

            SocketedExcavationSurfacePieces = cornerMeshes;

            // Cancelling after both glue steps returns false, with the outputs already set.
            if (bw?.CancellationPending == true)
            {
                return false;
            }

            bw?.ReportProgress(100, "Processing sockets");

            return true;
        }
        #endregion
    }
}
