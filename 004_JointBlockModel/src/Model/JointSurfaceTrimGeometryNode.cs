/*
 * Joint surface node produced by trimming, which records the external volume IDs it was trimmed
 * against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;
using RFC;

namespace JointBlock_Model.Model
{
    public interface IJointsTrimmedNodeInterface
    {

    }

    public class JointSurfaceTrimGeometryNode : JointSurfaceBase, JointBlock_Model.IJointsTrimmedNodeInterface
    {
        public const string NodeFileLabel = "JointSurfaceTrimGeometryNode";
        public const string EXTERNAL_TRIM_VOLUME_IDS = "EXTERNAL_TRIM_VOLUME_IDS";
        /// <summary>
        /// Holds only the IDs that matched UIDs of external volume leaves with role "Geology" at
        /// construction, in input order, or else whatever list SetExternalTrimVolumeIDs last
        /// supplied.
        /// </summary>
        public List<string> trimExternalVolumeIDs { get; private set; } = new List<string>();

        public JointSurfaceTrimGeometryNode(string uid, string name, Entity surface, CAD3DGraph graph, bool initializeLater = true)
            : base(uid, name, surface, graph,  initializeLater)
        {
            FileLabel = NodeFileLabel;
        }

        public JointSurfaceTrimGeometryNode(string uid, string name, Entity surface, CAD3DGraph graph, IEnumerable<string> trimVolumesIDs, bool initializeLater = true)
            : base(uid, name, surface, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
            //To improve lookup speed -- everything in hashset
            var currentExternalVolumeLeaves = graph.getExternalVolumeLeaves().Where(gn => gn.Role == "Geology")
                .Select(x => x.UID).ToHashSet();

            // trimVolumesIDs must not be null. IDs not found among the current geology leaves are
            // dropped: input [a, x, b] with leaves {a, b} keeps [a, b], and repeated input IDs are
            // kept each time they appear.
            foreach (var trimVolId in trimVolumesIDs)
            {
                if (currentExternalVolumeLeaves.Contains(trimVolId))
                {
                    trimExternalVolumeIDs.Add(trimVolId);
                }
            }
        }

        public void SetExternalTrimVolumeIDs(List<string> trimVolumeIDs)
        {
            // The previous list is emptied before the field takes the caller's list, so the node
            // then shares that list object with the caller.
            trimExternalVolumeIDs.Clear();
            trimExternalVolumeIDs = trimVolumeIDs;
        }
    }
}
