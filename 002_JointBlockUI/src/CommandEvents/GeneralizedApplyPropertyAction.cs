/*
 * Applies a separate property to each node-stage pair and restores the previous pairs on Undo.
 * Each Do records the current property for every pair, copies the duration of any applicator it
 * changes, and then applies the new properties; Undo walks that record in the same order.
 * Boundary-role nodes under a PropertyApplicatorNode change only the applicator, boundary
 * application nodes take the property over their applicator's stage span, and the remaining nodes
 * take it from their stage to the next one.
 */
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using RFC.Bolts;
using RFC.StageFactors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    internal class GeneralizedApplyPropertyAction : UndoableAction
    {
        //For the case that each geometry node/stage pair has a different assigned property
        IList<Tuple<GeometryNode, Stage, PropertyData>> _nodeStageProperties;
        /// <summary>
        /// Rebuilt on every Do, so a redo records the state just before it.
        /// </summary>
        IList<Tuple<GeometryNode, Stage, PropertyData>> _oldNodeStageProperties;
        /// <summary>
        /// Copies of applicator durations taken before any change, keyed by the applicator.
        /// </summary>
        Dictionary<OperationNode, BoundaryApplicationDuration> _oldDuration;

        public GeneralizedApplyPropertyAction(IList<Tuple<GeometryNode, Stage, PropertyData>> nodeStageProperties)
            : base("Apply properties for each selected node-stage pair")
        {
            _nodeStageProperties = nodeStageProperties;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            // Flags joint mesh computations when any new property is synthetic or measured joint
            // data, and joint traces in that case or when any is material data.
            bool affectsJointMeshComputations = nodeStageProperties.Any((p) => p.Item3 is SyntheticJointData || (p.Item3 is MeasuredJointData));
            bool affectsJointTraces = affectsJointMeshComputations || nodeStageProperties.Any((p) => p.Item3 is MaterialData);
            Affects.Add(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, affectsJointMeshComputations);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, affectsJointTraces);
        }

        public override bool Do()
        {
            Log = "";
            _oldDuration = new Dictionary<OperationNode, BoundaryApplicationDuration>();

            //Note: old means the properties before Do(), not before instantiation on this class
            _oldNodeStageProperties = new List<Tuple<GeometryNode, Stage, PropertyData>>();
            foreach (var nd_prop_stage in _nodeStageProperties)
            {
                var geommetryNode = nd_prop_stage.Item1;
                var stage = nd_prop_stage.Item2;
                PropertyData old_property = null;
                // A boundary application node reads its old property from its applicator, not from
                // the per-stage table.
                if (geommetryNode is BoundaryApplicationGeometryNode)
                    old_property = (geommetryNode.ParentOperation as PropertyApplicatorNode)?.AppliedProperty; // always applied to the whole mesh
                else
                    old_property = (geommetryNode).AppliedProperties[stage];
                // Pairs with no previous property are recorded too, so Undo clears the new
                // property from them.
                _oldNodeStageProperties.Add(new Tuple<GeometryNode, Stage, PropertyData>(geommetryNode, stage,
                                                                                         old_property));

            }

            foreach (var nd_prop_stage in _nodeStageProperties)
            {
                var geommetryNode = nd_prop_stage.Item1;
                var stage = nd_prop_stage.Item2;
                var newProperty = nd_prop_stage.Item3;

                // Boundary-role nodes under an applicator change only the applicator's property;
                // their own per-stage table is not written.
                if (CAD3DGraph.IsBoundaryRole(geommetryNode.Role))
                {
                    var propertyApplicatorNode = geommetryNode.ParentOperation as PropertyApplicatorNode;
                    if (propertyApplicatorNode != null)
                    {
                        // The duration is copied before the change so Undo can put it back.
                        _oldDuration[propertyApplicatorNode] = new BoundaryApplicationDuration(propertyApplicatorNode.Duration);
                        propertyApplicatorNode.AppliedProperty = newProperty;
                        continue;
                    }
                }
                var boundaryApplicationNode = geommetryNode as BoundaryApplicationGeometryNode;
                if (boundaryApplicationNode != null)
                {
                    var propertyApplicatorNode = boundaryApplicationNode.ParentOperation as PropertyApplicatorNode;
                    if (propertyApplicatorNode != null)
                    {
                        // Covers the applicator's span from installation to removal stage, not
                        // just the requested stage.
                        geommetryNode.ApplyPropertyForStages(newProperty, propertyApplicatorNode.Duration.InstallationStage, propertyApplicatorNode.Duration.RemovalStage);
                        continue;
                    }
                }
                // Covers only the span from the given stage up to the project's next stage.
                geommetryNode.ApplyPropertyForStages(newProperty
                                                    , stage
                                                    , geommetryNode.GeomGraph.StagedProject.next(stage)
                                                    );
            }

            return true;
        }

        public override bool Undo()
        {
            Log = "";

            foreach (var nd_prop_stage in _oldNodeStageProperties)
            {
                var geommetryNode = nd_prop_stage.Item1;
                var stage = nd_prop_stage.Item2;
                var oldProperty = nd_prop_stage.Item3;
                // Restores the applicator's property and the duration copied in the latest Do, so
                // Undo must follow a Do.
                if (CAD3DGraph.IsBoundaryRole(geommetryNode.Role))
                {
                    var propertyApplicatorNode = geommetryNode.ParentOperation as PropertyApplicatorNode;
                    if (propertyApplicatorNode != null)
                    {
                        propertyApplicatorNode.AppliedProperty = oldProperty;
                        propertyApplicatorNode.Duration = _oldDuration[geommetryNode.ParentOperation];
                        continue;
                    }
                }

                // Other pairs get their recorded property back at their recorded stage.
                geommetryNode.ApplyProperty(stage, oldProperty);
            }
            return true;
        }
    }
}
