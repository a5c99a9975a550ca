using devDept.Eyeshot.Entities;
using devDept.Graphics;
using EntityOperators;
using RFC;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Annotation node holding all joint traces; each stage selects a subset of them by index
    /// through its JointTraceData.
    /// </summary>
    public class JointTraceNode : GeometryNode, IUnusableGeometryNode, ITaggable, ICanNodeBeModified
    {
        public const string NodeFileLabel = "JointTraceNode";

        /// <summary>
        /// Get the list of joint traces
        /// </summary>
        public IList<LinearPath> JointTraces
        {
            // Entities that are not LinearPath come out as null entries rather than being dropped.
            get => _cleanEntities.Select(e => e as LinearPath).ToList();
        }

        /// <summary>
        /// Constructor for initializing JointTraceNode
        /// </summary>
        /// <param name="uid">Node id</param>
        /// <param name="name">Node name</param>
        /// <param name="traces">Collection of Linear Path objects created from the trace data</param>
        /// <param name="graph">Graph containing the node</param>
        /// <param name="initializeLater">A boolean value to see if the node should be initialized later</param>
        /// <param name="stage2JointTracePropertyDatas">Lookup table that stores a JointTraceData object for each stage</param>
        public JointTraceNode(string uid, string name, IEnumerable<LinearPath> traces, CAD3DGraph graph, bool initializeLater, Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas)
            : base(uid, name, traces, null, graph, false, initializeLater, null)
        {
            this.FileLabel = NodeFileLabel;
            this.Role = CAD3DGraph.ANNOTATION_ROLE;

            // A null table applies no properties; GetJointTracesForStage then has no stage data to
            // read.
            if(stage2JointTracePropertyDatas != null)
            {
                // Apply corresponding joint trace property data to each stage
                foreach (var keyValuePair in stage2JointTracePropertyDatas)
                {
                    ApplyProperty(keyValuePair.Key, keyValuePair.Value);
                }
            }
           
        }

        /// <summary>
        /// Get the joint trace entities for a specific stage using the indices in JointTraceData
        /// </summary>
        /// <param name="proj">The staged project</param>
        /// <param name="stage">The stage for which we want to the get the joint trace entities for</param>
        /// <returns>A list of Linear Path entities of joint traces in it</returns>
        public IList<LinearPath> GetJointTracesForStage(IStagedProject proj, Stage stage)
        {
            // Stages outside the applied range are clamped to the nearest applied stage, e.g. a
            // stage before the first uses the first stage's indices.
            var firstStage = this.AppliedProperties.FirstStage;
            var lastStage = this.AppliedProperties.LastStage;

            PropertyData jointTracePropData = null;

            if(proj.lessThan(stage, firstStage))
            {
                // If we have a stage that is less than the first stage, use the first stage
                jointTracePropData = AppliedProperties.OrderedStageValues().First().Value;
            }
            else if(proj.lessThan(lastStage, stage))
            {
                // If we have a stage that is greater than the last stage, use the last stage
                jointTracePropData = AppliedProperties.OrderedStageValues().Last().Value;
            }
            else
            {
                // The stage is valid, so just get the PropertyData for the proper stage
                jointTracePropData = AppliedProperties[stage];
            }

            // The applied property for the stage must be a JointTraceData, or the cast gives null
            // here.
            return this._cleanEntities.SubSet((jointTracePropData as JointTraceData).TraceIndicesInStage)
                            .Select(e => e as LinearPath)
                            .ToList();
        }

        public bool CanNodeBeModified()
        {
            // Joint trace nodes are never editable.
            return false;
        }
    }
}
