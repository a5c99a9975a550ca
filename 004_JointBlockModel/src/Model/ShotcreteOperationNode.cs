using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Applicator that creates one shotcrete geometry child per applied geometry entry.
    /// </summary>
    public class ShotcreteOperationNode : PropertyApplicatorNode, IBCApplicationProvider
    {
        public const string NodeFileLabel = "ShotcreteOperationNode";
        public GeometryNode imprint_operand;
        public List<GeometryNode> imprint_nodes;

        /// <summary>
        /// Provide the BCApplicationWizardParameters class to the property applicator
        /// </summary>
        public BCApplicationWizardParameters bc_application_parameters { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uid">Unique Identifier for Shotcrete Node</param>
        /// <param name="name">Name of the node</param>
        /// <param name="geometryNodes">Graph nodes to operate on</param>
        /// <param name="subEntities">Entities on the node to operate on</param>
        /// <param name="appliedProperty">Property to be applied</param>
        /// <param name="duration">How long will this property last</param>
        /// <param name="graph">Joint Bocks Structural Graph</param>
        /// <param name="imprint_operand_">Imprint operand for the node</param>
        /// <param name="imprint_nodes_">Container for imprint nodes</param>
        /// <param name="params_">Instance of BCApplicationParameters Struct</param>

        public ShotcreteOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph,
            GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            this.FileLabel = NodeFileLabel;
            this.imprint_operand = imprint_operand_;
            this.imprint_nodes = imprint_nodes_;
            this.bc_application_parameters = params_;
        }

        public override bool perform()
        {
            // Rebuilding from scratch avoids duplicate children on repeated performs.
            this.clearChildren();
            // AppliedProperty must be ShotcreteConditions, otherwise sc is null and the next line
            // throws.
            ShotcreteConditions sc = AppliedProperty as ShotcreteConditions;
            // Records this node's largest magnitude before scale factors are recomputed at the
            // end.
            GeomGraph.Magnitudes[UID] = sc.greatestMagnitude(true);
            // Create a new group
            foreach (var tuple in AppliedGeometry)
            {
                string uid = Guid.NewGuid().ToString();
                string name = AppliedProperty.Name;
                ShotcreteGeometryNode tgn = new ShotcreteGeometryNode(uid, name, this, tuple, sc, true);
                this.addChild(tgn);
            }

            // Runs after all children and the magnitude exist so the scale factors include this
            // node.
            GeomGraph.computeScaleFactors();

            return true;
        }
    }
}
