/*
 * Turns a table of imported bolts into graph nodes and the actions that add or edit them.
 * StagingSettings fills in missing stages, and ImportedBoltProperty pairs the bolt data with that
 * staging. Each ImportedBoltGeometryNode draws one two-point line per bolt and, through
 * ApplyStaging, writes the bolt data into its stage-keyed AppliedProperties. ImportBoltsAction
 * builds and stages every node in its constructor, so Do and Undo only add and remove the same
 * node objects. EditSingleImportedBoltsAction snapshots the node's state when it is built and
 * writes the new or the old state back on Do or Undo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC.Bolts
{
    /// <summary>The stages a support is installed in and removed in (AFTER_LAST: never removed).</summary>
    public class StagingSettings
    {
        public StagingSettings(IEnumerable<Stage> stages, Stage installStage, Stage removalStage)
        {
            // A missing install stage falls back to the first given stage, else BEFORE_FIRST. For
            // example, stages {S1, S2} give S1 and an empty list gives BEFORE_FIRST. The stages
            // are only enumerated when installStage is null.
            InstallStage = installStage ?? stages.FirstOrDefault() ?? Stage.BEFORE_FIRST;
            RemovalStage = removalStage ?? Stage.AFTER_LAST;
        }

        public Stage InstallStage { get; set; }
        public Stage RemovalStage { get; set; }
    }

    /// <summary>What imported bolts are: their bolt property and their staging.</summary>
    public class ImportedBoltProperty
    {
        public ImportedBoltProperty(BoltDataLE importedBoltData, StagingSettings stagingSettings)
        {
            ImportedBoltData = importedBoltData;
            StagingSettings = stagingSettings;
        }

        public BoltDataLE ImportedBoltData { get; set; }
        public StagingSettings StagingSettings { get; set; }
    }

    /// <summary>Bolts imported from a table: one line per bolt, with their property applied from install to removal.</summary>
    public class ImportedBoltGeometryNode : GeometryNode
    {
        private ObservableCollection<ImportedBoltGeometryData> _bolts;

        public ImportedBoltGeometryNode(string uid, string name, ImportedBoltProperty property, IEnumerable<ImportedBoltGeometryData> bolts, CAD3DGraph graph)
            : base(uid, name, null, null, graph, false, false)
        {
            Role = CAD3DGraph.BOLT_ROLE;
            Property = property;
            BoltGeometryDataList = new ObservableCollection<ImportedBoltGeometryData>(bolts);
        }

        public ImportedBoltProperty Property { get; set; }

        /// <summary>The bolts; setting them redraws the lines.</summary>
        public ObservableCollection<ImportedBoltGeometryData> BoltGeometryDataList
        {
            get { return _bolts; }
            set
            {
                _bolts = value;
                // Each bolt row becomes a LinearPath from (StartX, StartY, StartZ) to (EndX, EndY,
                // EndZ), so the value must be non-null. The clean entities are set before
                // updateOriginalEntityFromClean so that the original entity follows the new lines.
                setCleanEntityList(_bolts.Select(b => (Entity)new LinearPath(new[] { new Point3D(b.StartX, b.StartY, b.StartZ), new Point3D(b.EndX, b.EndY, b.EndZ) })).ToList(), true, true);
                updateOriginalEntityFromClean();
            }
        }

        /// <summary>The bolt property applies from the install stage until the removal stage.</summary>
        public void ApplyStaging()
        {
            // Clearing first drops entries from an earlier staging. Without it, moving the removal
            // from S3 to AFTER_LAST would leave the old null entry at S3.
            AppliedProperties.Clear();
            AppliedProperties[Property.StagingSettings.InstallStage] = Property.ImportedBoltData;
            // For install S1 and removal S3 the map becomes {S1: data, S3: null}. For removal
            // AFTER_LAST it is only {S1: data}.
            if (Property.StagingSettings.RemovalStage != Stage.AFTER_LAST)
                AppliedProperties[Property.StagingSettings.RemovalStage] = null;
            RaisePropertyChanged(nameof(AppliedProperties));
        }
    }
}

namespace RFC
{
    using RFC.Bolts;

    /// <summary>Adds imported bolts to the model (the kind a project tells apart from other edits).</summary>
    public abstract class AddImportedBoltsAction : UndoableAction
    {
        protected AddImportedBoltsAction(string name) : base(name) { }
    }

    /// <summary>Adds one imported-bolt node per group of bolts sharing a property and staging.</summary>
    public class ImportBoltsAction : AddImportedBoltsAction
    {
        private readonly CAD3DGraph _graph;
        private readonly List<ImportedBoltGeometryNode> _nodes;

        public ImportBoltsAction(CAD3DGraph graph, string name, Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> groups) : base("Import Bolts")
        {
            _graph = graph;
            // Each group gets a fresh Guid. With more than one group the names are numbered in
            // dictionary order ("name 1", "name 2"), and a single group keeps the plain name.
            _nodes = groups.Select((g, i) => new ImportedBoltGeometryNode(Guid.NewGuid().ToString(), groups.Count > 1 ? $"{name} {i + 1}" : name, g.Key, g.Value, graph)).ToList();
            foreach (var n in _nodes)
                n.ApplyStaging();
            Affects.Add("Results", true);
        }

        /// <summary>
        /// The add is called before &amp;&amp; ok, so every node is tried even after one fails. The
        /// result is false if any add failed.
        /// </summary>
        public override bool Do() => _nodes.Aggregate(true, (ok, n) => _graph.addExistingNode(n) && ok);

        /// <summary>
        /// As in Do, every subtree removal is attempted, and one failure makes the result false.
        /// </summary>
        public override bool Undo() => _nodes.Aggregate(true, (ok, n) => _graph.removeSubTreeFromGraph(n) && ok);
    }

    /// <summary>Sets an imported-bolt node's name, bolts, bolt property and staging; undo puts the former ones back.</summary>
    public class EditSingleImportedBoltsAction : UndoableAction
    {
        private readonly ImportedBoltGeometryNode _node;
        private readonly (string name, List<ImportedBoltGeometryData> bolts, BoltDataLE data, StagingSettings staging) _new, _old;

        public EditSingleImportedBoltsAction(ImportedBoltGeometryNode node, string name, IEnumerable<ImportedBoltGeometryData> bolts, BoltDataLE boltData,
            StagingSettings staging, bool affectsResults = true) : base("Edit Imported Bolts")
        {
            _node = node;
            // The bolts are materialized now, so later changes to the caller's sequence do not
            // change what Do applies.
            _new = (name, bolts.ToList(), boltData, staging);
            // The old state is taken at construction, not in Do, so the action must be built while
            // the node still holds the state Undo should restore. The staging is copied into a new
            // object rather than referenced.
            _old = (node.Name, node.BoltGeometryDataList.ToList(), node.Property.ImportedBoltData,
                new StagingSettings(Enumerable.Empty<Stage>(), node.Property.StagingSettings.InstallStage, node.Property.StagingSettings.RemovalStage));
            Affects.Add("Results", affectsResults);
        }

        public override bool Do() => Set(_new);

        public override bool Undo() => Set(_old);

        /// <summary>
        /// Do and Undo share this path, so redo and undo write back the same fields in the same
        /// order.
        /// </summary>
        private bool Set((string name, List<ImportedBoltGeometryData> bolts, BoltDataLE data, StagingSettings staging) v)
        {
            _node.Name = v.name;
            // A fresh collection is made on each call so the node never holds the snapshot's list.
            // Assigning through the property also redraws the lines.
            _node.BoltGeometryDataList = new ObservableCollection<ImportedBoltGeometryData>(v.bolts);
            _node.Property.ImportedBoltData = v.data;
            // Empty stages are passed, so a null install stage becomes BEFORE_FIRST and a null
            // removal becomes AFTER_LAST.
            _node.Property.StagingSettings = new StagingSettings(Enumerable.Empty<Stage>(), v.staging.InstallStage, v.staging.RemovalStage);
            // This must run after the data and staging are set, since ApplyStaging reads both from
            // Property.
            _node.ApplyStaging();
            return true;
        }
    }
}
