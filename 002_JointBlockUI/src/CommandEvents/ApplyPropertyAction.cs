/*
 * Applies a set of properties to geometry nodes starting at a stage, and puts the previous ones
 * back on Undo. The first Do takes a snapshot of the old properties, and later Do calls reuse it.
 * Nodes under a PropertyApplicatorNode get the new property on that applicator and over its
 * installation-to-removal stage span; bolt geometry that passes ApplyBoltPropertyValidator gets
 * new imported bolt data; the other nodes get the property at the first stage. Undo first restores
 * applicators, including their saved durations, then the remaining nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC.Bolts;
using RFC.StageFactors;

namespace JointBlock_UI.CommandEvents
{
    public class ApplyPropertyAction : UndoableAction
    {
        /// <summary>
        /// The constructor reads stages[0] for the action name, so the list must not be empty.
        /// </summary>
        private IList<Stage> _stages;

        /// <summary>
        /// Copies of each changed applicator's Duration, rebuilt on each Do and read by Undo.
        /// </summary>
        private Dictionary<OperationNode, BoundaryApplicationDuration> old_duration;
        private IList<Tuple<GeometryNode, PropertyData>> _nodeProperties;
        /// <summary>
        /// Snapshot of the properties held before the first Do, keyed by stage; later Do calls keep
        /// it.
        /// </summary>
        private Dictionary<Stage, List<Tuple<GeometryNode, PropertyData>>> _oldNodeProperties;

        public ApplyPropertyAction(IList<Stage> stages, IList<Tuple<GeometryNode, PropertyData>> nodeProperties) :
                base("Apply properties starting at " + stages[0].Name)
        {
            _stages = stages;
            _nodeProperties = nodeProperties;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
            // Joint mesh computations are flagged when any new property is synthetic or measured
            // joint data; joint traces are flagged in that case or when any is material data.
            bool affectsJointMeshComputations = nodeProperties.Any((p) => p.Item2 is SyntheticJointData || (p.Item2 is MeasuredJointData));
            bool affectsJointTraces = affectsJointMeshComputations || nodeProperties.Any((p) => p.Item2 is MaterialData);
            Affects.Add(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS, affectsJointMeshComputations);
            Affects.Add(JointAffects.AFFECTS_JOINT_TRACES, affectsJointTraces);
        }

        public override bool Do()
        {
            Log = "";

            var unfixedNodes = new HashSet<GeometryNode>();

            old_duration = new Dictionary<OperationNode, BoundaryApplicationDuration>();

            //Note: old means the properties before Do(), not before instantiation on this class
            if (_oldNodeProperties == null)
            {
                _oldNodeProperties = new Dictionary<Stage, List<Tuple<GeometryNode, PropertyData>>>();
                // The break at the end of the body leaves this loop after one pass, so only the
                // first stage's properties are recorded.
                foreach (var stage in _stages)
                {
                    List<Tuple<GeometryNode, PropertyData>> old_node_properties = new List<Tuple<GeometryNode, PropertyData>>(_nodeProperties.Count);
                    foreach (var nd_prop in _nodeProperties)
                    {
                        GeometryNode geommetryNode = nd_prop.Item1;
                        PropertyData old_property = null;
                        // A boundary application node reads its old property from its applicator,
                        // not from the per-stage table.
                        if (geommetryNode is BoundaryApplicationGeometryNode)
                            old_property = (geommetryNode.ParentOperation as PropertyApplicatorNode)?.AppliedProperty; // always applied to the whole mesh
                        else
                            old_property = geommetryNode.AppliedProperties[stage];
                        // Nodes with no old property are left out, so Undo does not touch them and
                        // they keep the new property.
                        if (old_property != null)
                        {
                            old_node_properties.Add(new Tuple<GeometryNode, PropertyData>(geommetryNode, old_property));
                        }
                    }
                    _oldNodeProperties.Add(stage, old_node_properties);
                    break;
                }
                _oldNodeProperties.CheckForNullValues();
            }

            // Applicators are updated first, with their current duration copied so Undo can
            // restore it.
            foreach (var nd_prop in _nodeProperties)
            {
                var geommetryNode = nd_prop.Item1;
                if (CAD3DGraph.IsBoundaryApplicationGeometryNode(geommetryNode))
                {
                    var propertyApplicatorNode = geommetryNode.ParentOperation as PropertyApplicatorNode;
                    old_duration[propertyApplicatorNode] = new BoundaryApplicationDuration(propertyApplicatorNode.Duration);
                    propertyApplicatorNode.AppliedProperty = nd_prop.Item2;
                    unfixedNodes.Add(geommetryNode);
                }
            }

            foreach (var nd_prop in _nodeProperties)
            {
                var geommetryNode = nd_prop.Item1;
                if (geommetryNode is BoundaryApplicationGeometryNode)
                {
                    var duration = (geommetryNode.ParentOperation as PropertyApplicatorNode).Duration;
                    // The property covers the applicator's whole span, from its installation stage
                    // to its removal stage.
                    geommetryNode.ApplyPropertyForStages(nd_prop.Item2, duration.InstallationStage, duration.RemovalStage);
                }
                else
                {
                    BoltDataLE newApplicationData;
                    ImportedBoltGeometryNode boltGeometry;
                    // When the pair passes validation, only the bolt geometry's imported data
                    // changes and no stage assignment is made.
                    if (ApplyBoltPropertyValidator.Validate(nd_prop, out boltGeometry, out newApplicationData))
                    {
                        boltGeometry.Property.ImportedBoltData = newApplicationData;
                    }
                    else if (_stages.Any())
                    {
                        geommetryNode.ApplyProperty(_stages.First(), nd_prop.Item2);
                    }

                }
            }

            return true;
        }

        public override bool Undo()
        {
            Log = "";

            var unfixedNodes = new HashSet<GeometryNode>();

            // First pass restores applicator properties and durations and marks those nodes as
            // done.
            foreach (var kvpair in _oldNodeProperties)
            {
                foreach (var p in kvpair.Value)
                {
                    var geommetryNode = p.Item1;
                    if (CAD3DGraph.IsBoundaryApplicationGeometryNode(geommetryNode))
                    {
                        var propertyApplicatorNode = geommetryNode.ParentOperation as PropertyApplicatorNode;
                        propertyApplicatorNode.AppliedProperty = p.Item2;
                        // Reads the copy made by the latest Do, so Undo must follow a Do.
                        propertyApplicatorNode.Duration = old_duration[geommetryNode.ParentOperation];
                        unfixedNodes.Add(geommetryNode);
                    }
                }
            }

            // Second pass restores every node not handled above, at the stage it was recorded for.
            foreach (var kvpair in _oldNodeProperties)
            {
                foreach (var p in kvpair.Value)
                {
                    if (!unfixedNodes.Contains(p.Item1))
                    {
                        BoltDataLE prevBoltData;
                        ImportedBoltGeometryNode boltGeometry;
                        if (ApplyBoltPropertyValidator.Validate(p, out boltGeometry, out prevBoltData))
                        {
                            boltGeometry.Property.ImportedBoltData = prevBoltData;
                        }
                        else
                        {
                            p.Item1.ApplyProperty(kvpair.Key, p.Item2);
                        }
                    }
                }
            }

            return true;
        }
    }
}
