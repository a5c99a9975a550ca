/*
 * Undoable actions that add, delete and edit shotcrete nodes and swap imported bolt data.
 * AddShotcreteAction has its provider build an operation node on the first Do, after removing any
 * node it replaces. Later Do calls reinstall that same node, and Undo removes it and puts the
 * replaced node back. DeleteShotcreteAction works on a CAD3DGraph directly, keeping its magnitude
 * table and scale factors in step with the node. The property, edit and snap actions only swap
 * stored values on an object: a property ID, conditions with their stage range, or bolt data
 * collections.
 */
using RFC;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC.Bolts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    public class AddShotcreteAction : RFC.UndoableAction
    {
        /// <summary>
        /// Stays null until the first successful Do; after that, Do and Undo reinstall and remove
        /// this same node instead of creating another.
        /// </summary>
        public RFC.OperationNode op_node
        { get { return _newNode; } }

        private RFC.BCApplicationWizardParameters _params = null;
        private RFC.GeometryNode _imprint_operand = null;
        /// <summary>
        /// After the node is built, Do writes the UIDs of these nodes into _params.geom_node_ids;
        /// an empty list is recorded as the not_direct_host marker instead.
        /// </summary>
        private List<RFC.GeometryNode> _imprint_operand0 = null;
        private JointBlock_Model.Model.ShotcreteOperationNode _replacement_node = null;    //If this is not null, this node will be replaced with a new support pressure
        private List<RFC.GeometryNode> _parentNodes;
        private IList<RFC.EntityPiece> _faces;
        private IList<RFC.EntityPiece> _edges;
        private IList<RFC.EntityPiece> _vertices;
        private ShotcreteConditions _appliedProperty;
        private RFC.BoundaryApplicationDuration _duration;
        private RFC.OperationNode _newNode;
        private IShotcreteActionProvider _shotcreteProvider;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="duration">Duration of stages for application of shotcrete. null defaults to BoundaryApplicationDuration.AllStages</param>
        public AddShotcreteAction(RFC.CAD3DProject project, IShotcreteActionProvider shotcreteProvider, IEnumerable<RFC.GeometryNode> parentNodes, IList<RFC.EntityPiece> faces, IList<RFC.EntityPiece> edges, IList<RFC.EntityPiece> vertices, ShotcreteConditions appliedProperty, RFC.BoundaryApplicationDuration duration = null, RFC.GeometryNode imprint_operand = null, List<RFC.GeometryNode> imprint_operand0 = null, RFC.BCApplicationWizardParameters params_ = null, JointBlock_Model.Model.ShotcreteOperationNode replacement_node_ = null) : base("Add Shotcrete")
        {
            _params = params_;
            _imprint_operand = imprint_operand;
            _imprint_operand0 = imprint_operand0;
            _replacement_node = replacement_node_;
            _shotcreteProvider = shotcreteProvider;
            // parentNodes is copied into a new list, so later changes to the caller's sequence
            // don't change what Do applies to or names in its log.
            _parentNodes = new List<RFC.GeometryNode>(parentNodes);
            _faces = faces;
            _edges = edges;
            _vertices = vertices;
            _appliedProperty = appliedProperty;
            if (duration == null)
                _duration = RFC.BoundaryApplicationDuration.AllStages;
            else
                _duration = duration;
            _newNode = null;
            // The Mesh flag is true only when an imprint operand is given; Results is always
            // flagged.
            Affects.Add("Mesh", _imprint_operand != null);
            Affects.Add("Results", true);

        }

        /// <summary>
        /// Remove existing Shotcrete beam and its children from the model
        /// </summary>
        private bool RemovePrevShotcrete(ShotcreteOperationNode old_sp)
        {
            bool success = true;
            Log = "";

            foreach (RFC.CAD3DNode c in old_sp.Children)
                (c as ShotcreteGeometryNode).Call("Remove", null);

            _shotcreteProvider.RemoveMagnitudeFromGraph(old_sp.UID);
            // This is a plain assignment, so the subtree removal sets the starting result; every
            // later step is ANDed into it.
            success = _shotcreteProvider.RemoveSubTreeFromGraph(old_sp);

            ShotcreteConditions shc = old_sp.AppliedProperty as ShotcreteConditions;
            if (shc != null)
            {
                success &= _shotcreteProvider.RemovePropertyData(shc);
            }

            //Remove imprints
            foreach (RFC.CAD3DNode imprint in old_sp.Parents)
                if ((imprint as RFC.GeometryNode)?.hide_from_visibility_tree == true)
                    success &= _shotcreteProvider.RemoveSubTreeFromGraph(imprint as RFC.GeometryNode);

            // Scale factors are recomputed after the set of magnitudes has changed.
            _shotcreteProvider.ComputeScaleFactors(true);
            return success;
        }


        /// <summary>
        /// Reinstall an existing Shotcrete beam and its children to the model
        /// </summary>
        private bool ReinstallPrevShotcrete(ShotcreteOperationNode old_sp)
        {
            bool success = true;

            //Add imprints
            foreach (RFC.CAD3DNode imprint in old_sp.Parents)
                if ((imprint as RFC.GeometryNode)?.hide_from_visibility_tree == true)
                    success &= _shotcreteProvider.AddExistingNode(imprint as RFC.GeometryNode);

            success &= _shotcreteProvider.AddExistingNode(old_sp);

            ShotcreteConditions shc = old_sp.AppliedProperty as ShotcreteConditions;
            if (shc != null)
            {
                success &= _shotcreteProvider.AddPropertyData(shc);
                _shotcreteProvider.UpdateMagnitudeFromGraph(old_sp.UID, shc.greatestMagnitude(true));
            }

            _shotcreteProvider.ComputeScaleFactors(true);

            return success;
        }

        public override bool Do()
        {
            bool success = true;
            Log = "";

            // A replaced node is removed before the new one is built, so the two never sit in the
            // graph together.
            if (_replacement_node != null)
                success &= RemovePrevShotcrete(_replacement_node);

            // A null node means this is the first run, so the provider builds it. Otherwise this
            // is a redo, and the node built earlier is reinstalled.
            if (_newNode == null)
            {
                _newNode = _shotcreteProvider.AddShotcreteToGraph(_parentNodes, _faces, _edges, _vertices, _appliedProperty, _duration, _imprint_operand, _imprint_operand0, _params);
                if (_newNode == null)
                {
                    success = false;
                    // With property "S1" on parents A and B, the log reads "Failed to apply S1
                    // on\n\tA\tB".
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (RFC.GeometryNode geom_node in _parentNodes)
                        Log += "\t" + geom_node.Name;
                }
                else
                {
                    // The result of adding property data is not counted in the returned flag.
                    _shotcreteProvider.AddPropertyData(_appliedProperty);
                    if (_imprint_operand0 != null)
                    {
                        // Needs _params to be non-null whenever _imprint_operand0 is given; the
                        // list is cleared first, so a redo never adds the same IDs twice.
                        _params.geom_node_ids.Clear();
                        foreach (var op in _imprint_operand0)
                            _params.geom_node_ids.Add(op.UID);

                        // An empty operand list still leaves one entry: the not_direct_host
                        // marker.
                        if (_imprint_operand0.Count == 0)
                            _params.geom_node_ids.Add(RFC.BCApplicationWizardParameters.not_direct_host);
                    }
                }
            }
            else
            {
                // success may already be false from removing the replacement node; in that case
                // the failure log below is written even if the reinstall works.
                success &= ReinstallPrevShotcrete(_newNode as ShotcreteOperationNode);
                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (RFC.GeometryNode geom_node in _parentNodes)
                        Log += "\t" + geom_node.Name;

                }
            }

            return success;
        }

        /// <summary>
        /// Reverses Do in the opposite order: the created node is removed first, then the replaced
        /// node comes back. If the first Do made no node, only the reinstall runs.
        /// </summary>
        public override bool Undo()
        {
            bool success = true;
            Log = "";

            if (_newNode != null)
                success &= RemovePrevShotcrete(_newNode as ShotcreteOperationNode);

            if (_replacement_node != null)
                success &= ReinstallPrevShotcrete(_replacement_node);

            if (!success)
            {
                // The text is appended, so it follows any log left by the removal steps.
                Log += " Failed to remove " + _newNode.Name;
            }

            return success;
        }
    }

    /// <summary>
    /// Deletes a shotcrete operation node and its subtree from the graph.
    /// </summary>
    internal class DeleteShotcreteAction : RFC.UndoableAction
    {
        private RFC.CAD3DGraph _graph;
        private JointBlock_Model.Model.ShotcreteOperationNode _node;

        public DeleteShotcreteAction(RFC.CAD3DGraph graph, JointBlock_Model.Model.ShotcreteOperationNode node) : base("Delete " + node.Name)
        {
            _graph = graph;
            _node = node;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            Log = "";

            // The magnitude is dropped before the subtree leaves the graph; Undo restores it
            // before the node is added back.
            _graph.Magnitudes.Remove(_node.UID);

            // Children that are not ShotcreteGeometryNode give null from the cast and are skipped.
            if (_node.Children != null)
                foreach (RFC.CAD3DNode c in _node.Children)
                    (c as JointBlock_Model.Model.ShotcreteGeometryNode)?.Call("Remove", null);

            // Scale factors are recomputed even when the removal fails.
            bool success = _graph.removeSubTreeFromGraph(_node, null);
            if (!success)
            {
                Log = "Failed to remove " + _node.Name;
            }
            _graph.computeScaleFactors(true);
            return success;
        }

        public override bool Undo()
        {
            Log = "";

            JointBlock_Model.ShotcreteConditions shotcrete = _node.AppliedProperty as JointBlock_Model.ShotcreteConditions;

            // Child geometry that Do removed is drawn again, as the node is re-added with its
            // children.
            if (_node.Children != null)
                foreach (RFC.CAD3DNode c in _node.Children)
                    (c as JointBlock_Model.Model.ShotcreteGeometryNode)?.Call("Draw", null);


            // The magnitude is restored before the node re-enters the graph; a node without
            // ShotcreteConditions has none.
            if (shotcrete != null)
                _graph.Magnitudes[_node.UID] = shotcrete.greatestMagnitude(true);
            // The node is added back with the children it still holds, so a separate step for each
            // child is not needed.
            bool success = _graph.addExistingNode((RFC.CAD3DNode)_node);

            if (!success)
            {
                Log = "Failed to add " + _node.Name;
            }

            _graph.computeScaleFactors(true);
            return success;
        }
    }


    /// <summary>
    /// Updates a Shotcrete 
    /// </summary>
    public class ApplyShotcretePropertyAction : RFC.UndoableAction
    {
        private string _oldPropID;
        private string _newPropID;
        private ShotcreteConditions shotcreteConditions_;

        /// <summary>
        /// ApplyShotcreteAction 
        /// </summary>
        public ApplyShotcretePropertyAction(ShotcreteConditions shotcreteConditions, string oldPropID, string newPropID) :
            base("Apply Shotcrete Property")
        {
            // string.Copy throws ArgumentNullException on null, so both property IDs must be
            // non-null when the action is built.
            _oldPropID = string.Copy(oldPropID);
            _newPropID = string.Copy(newPropID);
            shotcreteConditions_ = shotcreteConditions;

            this.Affects["Results"] = true;
        }

        /// <summary>
        /// Do and Undo only set the ID on the conditions object; nothing else is updated here.
        /// </summary>
        public override bool Do()
        {
            shotcreteConditions_.ShotcretePropertyID = _newPropID;
            return true;
        }

        public override bool Undo()
        {
            shotcreteConditions_.ShotcretePropertyID = _oldPropID;
            return true;
        }
    }



    /// <summary>
    /// A action to edit shortcrete properties for every stage
    /// </summary>
    public class EditShotcreteAction : RFC.UndoableAction
    {
        private RFC.IStagedProject _project;
        private IShotcreteActionProvider _shotcreteProvider;
        private RFC.GeometryNode _parentNode;
        private ShotcreteConditions _newShotcreteConditions;
        private ShotcreteConditions _oldShotcreteConditions;
        private RFC.BoundaryApplicationDuration _newDuration;
        private RFC.BoundaryApplicationDuration _oldDuration;

        public EditShotcreteAction(RFC.IStagedProject proj, IShotcreteActionProvider shotcreteProvider, RFC.GeometryNode parent,
            ShotcreteConditions oldDC, ShotcreteConditions newDC, RFC.BoundaryApplicationDuration oldDuration, RFC.BoundaryApplicationDuration newDuration) : base("Edit Shotcrete")
        {
            _project = proj;
            _shotcreteProvider = shotcreteProvider;
            _parentNode = parent;
            // Both sets of conditions are wrapped in new ShotcreteConditions objects built with
            // the project, and those objects are what Do and Undo apply.
            _newShotcreteConditions = new ShotcreteConditions(newDC, _project);
            _oldShotcreteConditions = new ShotcreteConditions(oldDC, _project);
            _newDuration = newDuration;
            _oldDuration = oldDuration;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            // Do applies the new conditions over the new duration's stages; the operation
            // node, property data and magnitude also receive the new values.
            _parentNode.ApplyPropertyForStages(_newShotcreteConditions, _newDuration.InstallationStage, _newDuration.RemovalStage);
            _shotcreteProvider.UpdatePropertyData(_newShotcreteConditions);

            // Assumes the parent's ParentOperation is a ShotcreteOperationNode; Undo makes the
            // same assumption.
            var opNode = _parentNode.ParentOperation as JointBlock_Model.Model.ShotcreteOperationNode;
            opNode.AppliedProperty = _newShotcreteConditions;
            opNode.Duration = _newDuration;
            _shotcreteProvider.UpdateMagnitudeFromGraph(opNode.UID, _newShotcreteConditions.greatestMagnitude(true));
            _shotcreteProvider.ComputeScaleFactors(true);

            return true;
        }

        /// <summary>
        /// Rather than one call over a stage range, each stage is visited. A stage gets the old
        /// conditions when it is not before the installation stage and is before the removal stage;
        /// every other stage is cleared with null. Example: with stages 1 to 4, installation 2 and
        /// removal 4, stages 2 and 3 get the old conditions, and 1 and 4 are cleared.
        /// </summary>
        public override bool Undo()
        {
            foreach (RFC.Stage s in _project.Stages)
            {
                if (!_project.lessThan(s, _oldDuration.InstallationStage) && _project.lessThan(s, _oldDuration.RemovalStage))
                {
                    try
                    {
                        _parentNode.ApplyProperty(s, _oldShotcreteConditions);
                    }
                    catch (System.Exception)
                    {
                        // A failure here returns at once: stages already visited keep their
                        // changes, and the property data, operation node and magnitude are not
                        // restored.
                        return false;
                    }
                }
                else
                {
                    _parentNode.ApplyProperty(s, null);
                }
            }
            _shotcreteProvider.UpdatePropertyData(_oldShotcreteConditions);

            var opNode = _parentNode.ParentOperation as JointBlock_Model.Model.ShotcreteOperationNode;
            opNode.AppliedProperty = _oldShotcreteConditions;
            opNode.Duration = _oldDuration;
            // The magnitude and scale factors are refreshed from the old conditions, matching the
            // state before Do.
            _shotcreteProvider.UpdateMagnitudeFromGraph(opNode.UID, _oldShotcreteConditions.greatestMagnitude(true));
            _shotcreteProvider.ComputeScaleFactors(true);

            return true;
        }
    }

    /// <summary>
    /// An action to handle editing a beam node's BoltGeometryDataList
    /// </summary>
    public class SnapBoltsAction : RFC.UndoableAction
    {
        private ImportedBoltGeometryNode _selectedNode;
        private ObservableCollection<ImportedBoltGeometryData> _newImportedBoltData;
        private ObservableCollection<ImportedBoltGeometryData> _oldImportedBoltData;

        public SnapBoltsAction(ImportedBoltGeometryNode selectedNode, ObservableCollection<ImportedBoltGeometryData> newImportedBoltData) :
            base("Snap Imported Bolts")
        {
            _selectedNode = selectedNode;

            //Save new and old
            _newImportedBoltData = newImportedBoltData;
            // Keeps a reference to the node's current collection. Do assigns a different
            // collection instead of changing this one, so Undo can put it back.
            _oldImportedBoltData = selectedNode.BoltGeometryDataList;

            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {

            // With null new data, Do leaves the node unchanged, yet it still returns true.
            if (_newImportedBoltData != null)
            {
                _selectedNode.BoltGeometryDataList = _newImportedBoltData;
            }

            return true;
        }

        public override bool Undo()
        {
            _selectedNode.BoltGeometryDataList = _oldImportedBoltData;

            return true;
        }
    }

    /// <summary>
    /// An action to handle editing multiple beam nodes' BoltGeometryDataLists.
    /// </summary>
    public class SnapBoltsMultipleNodesAction : RFC.UndoableAction
    {
        private IEnumerable<ImportedBoltGeometryNode> _selectedNodes;
        private Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>> _newImportedBoltData;
        private Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>> _oldImportedBoltData;

        public SnapBoltsMultipleNodesAction(IEnumerable<ImportedBoltGeometryNode> selectedNodes, Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>> newImportedBoltData) :
            base("Snap Imported Bolts")
        {
            // The sequence is stored as given and enumerated here and again in Do and Undo, so a
            // lazy sequence is evaluated again on each pass.
            _selectedNodes = selectedNodes;

            //Save new and old
            _newImportedBoltData = newImportedBoltData;
            _oldImportedBoltData = new Dictionary<ImportedBoltGeometryNode, ObservableCollection<ImportedBoltGeometryData>>();

            // A node listed twice only overwrites its own entry, so the first collection recorded
            // for it stays the one Undo restores.
            foreach(var node in _selectedNodes)
            {
                _oldImportedBoltData[node] = node.BoltGeometryDataList;
            }

            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {

            foreach(var node in _selectedNodes)
            {
                // Nodes without an entry, or with a null entry, keep their current collection.
                if (_newImportedBoltData.ContainsKey(node) && _newImportedBoltData[node] != null)
                {
                    node.BoltGeometryDataList = _newImportedBoltData[node];
                }
            }

            return true;
        }

        public override bool Undo()
        {
            foreach(var node in _selectedNodes)
            {
                // Every selected node got an entry in the constructor, so this check passes for
                // each node unless the node list changed after construction.
                if (_oldImportedBoltData.ContainsKey(node))
                {
                    node.BoltGeometryDataList = _oldImportedBoltData[node];
                }
            }

            return true;
        }
    }
}
