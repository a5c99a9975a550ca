/*
 * Rebuilds a load's applied pieces and keeps the graph's drawing scale in step.
 * LoadOperationNode.perform clears its children, stores the load's greatest magnitude in the graph
 * under its UID, and adds one LoadGeometryNode per AppliedGeometry entry before the graph
 * recomputes scale factors. LoadGeometryNode has two constructors: one built from a live
 * applicator and one with the form a project file restores. Both tag the node with its file label
 * and the load role.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>Applies a load to pieces of its parents: one LoadGeometryNode child per applied piece, and the load's greatest magnitude for the drawing scale.</summary>
    public partial class LoadOperationNode : PropertyApplicatorNode, IBCApplicationProvider
    {
        public const string NodeFileLabel = "LoadOperationNode";
        public GeometryNode imprint_operand;
        public List<GeometryNode> imprint_nodes;
        public BCApplicationWizardParameters bc_application_parameters { get; set; }

        public LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty,
            BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null,
            BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = NodeFileLabel;
            imprint_operand = imprint_operand_;
            imprint_nodes = imprint_nodes_;
            bc_application_parameters = params_;
        }

        public override bool perform()
        {
            // Children are cleared first so that repeated calls to perform replace the pieces
            // rather than add more of them.
            clearChildren();
            var load = AppliedProperty as LoadConditions;
            // A property that is not LoadConditions leaves any earlier Magnitudes entry for this
            // UID unchanged.
            if (load != null)
                GeomGraph.Magnitudes[UID] = load.greatestMagnitude(true);
            foreach (var piece in AppliedGeometry)
                addChild(new LoadGeometryNode(Guid.NewGuid().ToString(), AppliedProperty?.Name ?? Name, this, piece, true));
            // This runs after the magnitude is stored so that the new scale factors include it.
            GeomGraph.computeScaleFactors(true);
            return true;
        }
    }

    /// <summary>The piece a load is applied to.</summary>
    public partial class LoadGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// This hides the base NodeFileLabel, so load pieces carry their own label in project
        /// files.
        /// </summary>
        public new const string NodeFileLabel = "LoadGeometryNode";

        public LoadGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>The form a project file restores.</summary>
        public LoadGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>Tells listeners (e.g. the view) name, with an optional load as the new value.</summary>
        public void Call(string name, LoadConditions tempProp = null) => RaisePropertyChanged(name, tempProp);
    }
}
