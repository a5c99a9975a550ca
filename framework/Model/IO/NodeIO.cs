using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC.IO;

namespace RFC
{
    /// <summary>A project whose model is a geometry graph.</summary>
    public interface ICAD3DProject
    {
        CAD3DGraph GeomGraph { get; }
    }

    public abstract partial class CAD3DProject : ICAD3DProject { }

    /// <summary>The sub-entities (faces, edges) picked out on a node's geometry; nodes of this model have none unless given.</summary>
    public partial class SubEntityList
    {
        /// <summary>While dormant, changes raise no notifications (set during loading).</summary>
        public bool IsDormant { get; set; } = true;
        /// <summary>The mesh the sub-entities were picked on.</summary>
        public SubEntityMesh Mesh { get; set; }

        /// <summary>Takes the sub-entities read from a file.</summary>
        public void BuildFromVersion(SubEntityList read, SerialHierarchicalDocumentWithMetadata doc)
        {
            if (read != null)
                Mesh = read.Mesh;
        }
    }

    /// <summary>The mesh sub-entities are picked on (Input: the node's mesh as given).</summary>
    public class SubEntityMesh
    {
        public Mesh Input { get; set; }
    }

    public partial class GeometryNode
    {
        public SubEntityList Sub { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>True for a volume the model's divide-all has split.</summary>
        public bool IsExternalDivided { get; set; }
        public double Volume { get; private set; }

        /// <summary>The node's volume as computed when it was made (kept so a read node need not recompute it).</summary>
        public void UpdateVolume(double volume) => Volume = volume;

        /// <summary>The node's geometry becomes the one entity.</summary>
        public void setCleanEntity(Entity entity, bool regen, bool notify) => setCleanEntityList(new[] { entity }, regen, notify);

        /// <summary>Ties the entity to the node that shows it.</summary>
        public static void SetEntityData(Entity entity, GeometryNode node)
        {
            if (entity != null)
                entity.EntityData = node;
        }
    }

    public partial class CAD3DGraph
    {
        public static void SetIsExternalDivided(GeometryNode node, bool isExternalDivided) => node.IsExternalDivided = isExternalDivided;
    }

    /// <summary>The project's stages by UID, with BEFORE_FIRST and AFTER_LAST.</summary>
    public class StagesByUID : KeyedCollection<string, Stage>
    {
        public StagesByUID(IEnumerable<Stage> stages)
        {
            Add(Stage.BEFORE_FIRST);
            Add(Stage.AFTER_LAST);
            foreach (Stage s in stages)
                Add(s);
        }

        protected override string GetKeyForItem(Stage item) => item.UID;
    }

    /// <summary>
    /// Writes a project's geometry graph: one object per node, named by its type (or file label), holding its
    /// common data (UID, name, role, parent and child UIDs; for geometry nodes also label, flags, staged
    /// properties by stage UID and property ID, volume) and what its kind adds. Entities go to the archive's
    /// geometry database by node UID (save_geometries_in_database).
    /// </summary>
    public class NodeWriter
    {
        public const string NULL_PROPERTY = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
        public const string DEFAULT_ROOT_LABEL = "RFC_GRAPH";

        protected CAD3DProject project;
        protected int numGeomNodes;
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        protected SerialHierarchicalObjectElement _shRootObject;
        protected SerialHierarchicalObjectElement _shCurrentNodeObject;
        private readonly Dictionary<string, Entity[]> _entities = new Dictionary<string, Entity[]>();

        public NodeWriter(Project project_)
        {
            project = (CAD3DProject)project_;
        }

        /// <summary>Writes the graph file at path; false when the nodes could not all be written.</summary>
        public bool SaveGeometryNodes(string path)
        {
            using (var stream = File.Create(path))
            {
                WriteHeader(stream);
                var bw = new RFCBackgroundWorker { LongActionHandler = project.LongActionHandler ?? new ImmediateLongActionHandler() };
                var args = new DoWorkEventArgs(null);
                WriteBody(bw, args);
                _shDoc.endSave(false);
                return args.Result as bool? ?? true;
            }
        }

        /// <summary>Stores the entities of the nodes written, by node UID, and drops records of nodes gone.</summary>
        public void save_geometries_in_database(GeometryDatabase database)
        {
            foreach (var kv in _entities)
                database.store(kv.Key, stream =>
                {
                    var doc = new SerialHierarchicalDocumentWithMetadata();
                    var root = doc.beginSave(stream, "ENTITIES", out _);
                    new EyeshotBinWriter(doc, root).WriteElements(kv.Value);
                    doc.endSave(false);
                });
            database.keep_only(_entities.Keys.ToList());
        }

        protected virtual void WriteHeader(Stream geometry_stream) => WriteHeaderWithRootLabel(geometry_stream, DEFAULT_ROOT_LABEL);

        protected void WriteHeaderWithRootLabel(Stream geometry_stream, string rootLabel)
        {
            _shDoc = new SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginSave(geometry_stream, rootLabel, out _);
        }

        /// <summary>Writes every node of the graph.</summary>
        protected virtual void WriteBody(object sender, DoWorkEventArgs e)
        {
            foreach (CAD3DNode node in project.GeomGraph.Nodes.ToList())
            {
                string nodeType = string.IsNullOrEmpty(node.FileLabel) ? node.GetType().ToString() : node.FileLabel;
                _shCurrentNodeObject = _shRootObject.beginWriteNewObject(nodeType);
                WriteNode(nodeType, node);
                _shRootObject.endWriteNewObject();
            }
            e.Result = true;
        }

        /// <summary>
        /// Writes the nodes of the framework's own kinds (exactly those types, and any divide-all; a program's other subclasses write
        /// themselves); false for another kind.
        /// </summary>
        protected virtual bool WriteNode(string nodeType, CAD3DNode node)
        {
            Type t = node.GetType();
            if (t == typeof(PrimitiveGeomNode) || t == typeof(WaterSurfaceGeometryNode) || t == typeof(DerivedGeometryNode)
                || t == typeof(PathNode) || t == typeof(ReprofileNode) || t == typeof(WaterSurfaceByLocationNode))
                CreateCommonGeometryNodeData((GeometryNode)node);
            else if (t == typeof(WaterSurfaceOperationNode))
            {
                CreateCommonNodeData(node);
                _shCurrentNodeObject.Write(((WaterSurfaceOperationNode)node).WaterProperty?.ID ?? NULL_PROPERTY);
            }
            else if (node is DivideAllOperationNode)
                CreateCommonNodeData(node);
            else if (node is Bolts.ImportedBoltGeometryNode n)
            {
                CreateCommonGeometryNodeData(n);
                _shCurrentNodeObject.Write(n.Property.ImportedBoltData?.ID ?? NULL_PROPERTY);
                _shCurrentNodeObject.Write(n.Property.StagingSettings.InstallStage.UID);
                _shCurrentNodeObject.Write(n.Property.StagingSettings.RemovalStage.UID);
                _shCurrentNodeObject.Write(n.BoltGeometryDataList.Count);
                foreach (var b in n.BoltGeometryDataList)
                    foreach (double c in new[] { b.StartX, b.StartY, b.StartZ, b.EndX, b.EndY, b.EndZ })
                        _shCurrentNodeObject.Write(c);
            }
            else
                return false;
            return true;
        }

        /// <summary>A property applicator: its common data, applied property and duration (start and end stage UIDs).</summary>
        protected void CreatePropertyApplicatorNode(PropertyApplicatorNode n)
        {
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.AppliedProperty?.ID ?? NULL_PROPERTY);
            _shCurrentNodeObject.Write(n.Duration.InstallationStage.UID);
            _shCurrentNodeObject.Write(n.Duration.RemovalStage.UID);
        }

        /// <summary>A piece a property is applied to: its geometry data, the level applied on and the sub-entity indices.</summary>
        protected void CreateBoundaryApplicationGeometryNode(BoundaryApplicationGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.WriteEnum(n.AppliedOn);
            _shCurrentNodeObject.Write(n.SubEntityIndices.Count);
            foreach (int i in n.SubEntityIndices)
                _shCurrentNodeObject.Write(i);
        }

        protected void CreateBoreholeApplicationNode(BoreholeApplicationNode n) => CreateCommonNodeData(n);

        /// <summary>A load operation: its applicator data, then its wizard parameters, stored as the support pressure's and the shotcrete's.</summary>
        protected void CreateLoadOperationNode(LoadOperationNode n)
        {
            CreatePropertyApplicatorNode(n);
            if (n.bc_application_parameters == null)
                n.bc_application_parameters = new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.GEOMETRY_BC_APPLICATION_MODE__TRIM_THROUGH_GRAPH_ANCESTORS };
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        protected void CreateLoadGeometryNode(LoadGeometryNode n) => CreateBoundaryApplicationGeometryNode(n);

        /// <summary>A borehole: common data, flags and its borehole property's ID (its line is rebuilt from the property).</summary>
        protected void CreateBoreholeNode(BoreholeNode n)
        {
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.IsExternalDivided);
            _shCurrentNodeObject.Write(n.IsSelected);
            _shCurrentNodeObject.Write(n.AppliedProperties.OrderedValues().OfType<BoreholeData>().FirstOrDefault()?.ID ?? NULL_PROPERTY);
        }

        protected void CreateCommonNodeData(CAD3DNode n)
        {
            _shCurrentNodeObject.Write(n.UID);
            _shCurrentNodeObject.Write(n.Name);
            _shCurrentNodeObject.Write(n.Role);
            _shCurrentNodeObject.Write(n.Parents.Count);
            foreach (var p in n.Parents)
                _shCurrentNodeObject.Write(p.UID);
            _shCurrentNodeObject.Write(n.Children.Count);
            foreach (var c in n.Children)
                _shCurrentNodeObject.Write(c.UID);
        }

        protected void CreateCommonGeometryNodeData(GeometryNode n)
        {
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.Label != null);
            if (n.Label != null)
            {
                _shCurrentNodeObject.Write(n.Label.Text);
                _shCurrentNodeObject.Write(n.Label.Location.X);
                _shCurrentNodeObject.Write(n.Label.Location.Y);
                _shCurrentNodeObject.Write(n.Label.Location.Z);
            }
            _shCurrentNodeObject.Write(n.IsExternalDivided);
            var applied = n.AppliedProperties.StageValues.ToList();
            _shCurrentNodeObject.Write(applied.Count);
            foreach (var kv in applied)
            {
                _shCurrentNodeObject.Write(kv.Key.UID);
                _shCurrentNodeObject.Write(kv.Value?.ID ?? NULL_PROPERTY);
            }
            _shCurrentNodeObject.Write(n.IsSelected);
            _shCurrentNodeObject.Write(n.Volume);
            _shCurrentNodeObject.Write(n.OriginalEntities.Count);
            _entities[n.UID] = n.OriginalEntities.Concat(n.CleanEntities).ToArray();
        }
    }

    /// <summary>Reads a graph file written by a NodeWriter back into a project's graph.</summary>
    public class NodeReader
    {
        /// <summary>What a read gathers beside the nodes: the node types it skipped.</summary>
        public class SupplementaryData
        {
            public List<string> SkippedNodeTypes { get; } = new List<string>();
        }

        /// <summary>Settings of one read.</summary>
        public class GeometryNodesReadArgs
        {
        }

        protected Project project;
        protected CAD3DProject cad_project;
        protected StagesByUID stages;
        protected KeyedPropertyLibrary propertyData;
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        protected SerialHierarchicalObjectElement _shRootObject;
        protected SerialHierarchicalObjectElement _shCurrentNodeObject;
        private readonly List<string> _skipped = new List<string>();
        /// <summary>The clean entities stored for the node being read.</summary>
        private List<Entity> _storedCleanEntities;

        public NodeReader(Project project_)
        {
            project = project_;
            cad_project = project_ as CAD3DProject;
        }

        public GeometryDatabase geometry_database { get; set; }

        /// <summary>Only the nodes' data is read, not their entities.</summary>
        public bool OnlyLoadNodeMetaData { get; set; }

        /// <summary>
        /// Reads every node, links each to the parents and children it names and puts the nodes into the graph.
        /// Nodes of unknown types are skipped. False with an error when the file can't be read.
        /// </summary>
        public bool ReadGeometryNodes(Stream stream, out string error, bool importing)
        {
            error = null;
            try
            {
                ReadHeader(stream, null, out string log);
                stages = new StagesByUID(cad_project.Stages);
                // The project's properties, and the excavation material that it holds beside them.
                propertyData = new KeyedPropertyLibrary();
                foreach (var property in cad_project.PropertyLibrary.Append(cad_project.ExcavatedMaterialOb()).Where(p => p != null))
                    propertyData.Add(property);
                var read = new List<(CAD3DNode node, List<string> parents, List<string> children)>();
                var args = new GeometryNodesReadArgs();
                for (var obj = _shRootObject.ReadObjectElement(); obj != null; obj = _shRootObject.ReadObjectElement())
                {
                    _shCurrentNodeObject = obj;
                    _storedCleanEntities = null;
                    ReadNode(obj.Name, out CAD3DNode node, out bool skip, out var parents, out var children, args);
                    if (skip || node == null)
                        _skipped.Add(obj.Name);
                    else
                        read.Add((node, parents, children));
                    // A node needed at once that its loader left without entities (a trimmed joint set) takes its stored ones now.
                    if (node is IAmRequiredImmediately && node is GeometryNode g && g.CleanEntities.Count == 0 && _storedCleanEntities?.Count > 0)
                    {
                        g.setCleanEntityList(_storedCleanEntities);
                        g.updateOriginalEntityFromClean();
                    }
                }

                var byUID = read.ToDictionary(r => r.node.UID, r => r.node);
                foreach (var (node, parents, children) in read)
                {
                    foreach (string uid in parents)
                        if (byUID.TryGetValue(uid, out CAD3DNode p))
                            node.addParent(p);
                    foreach (string uid in children)
                        if (byUID.TryGetValue(uid, out CAD3DNode c) && !node.Children.Contains(c))
                            node.Children.Add(c);
                }
                // An applicator takes back its pieces from the piece nodes below it (their entity, level and indices, on the volume
                // whose mesh holds them), as the edit windows and the re-laying of bolts read them; whole-body applications keep none.
                // A bolt node's piece is the one at its place among them, bolts or none on it.
                foreach (var op in read.Select(r => r.node).OfType<PropertyApplicatorNode>().Where(o => o.SubEntityPieces.Count == 0))
                    foreach (var piece in op.Children.OfType<BoundaryApplicationGeometryNode>().Where(c => c.AppliedOn != EntityLevel.Body))
                    {
                        var hosts = op.Parents.OfType<GeometryNode>().ToList();
                        var host = hosts.FirstOrDefault(g => g.CleanEntity != null && piece.CleanEntity.Vertices.All(v => g.CleanEntity.Vertices.Any(w => w.DistanceTo(v) < 1e-9))) ?? hosts.FirstOrDefault();
                        // A support pressure's piece node records None for a face.
                        var level = piece.AppliedOn == EntityLevel.None && piece.CleanEntity is Mesh ? EntityLevel.Face : piece.AppliedOn;
                        if (piece is BoltForceDiagramGeometryNode bolts)
                            bolts.PieceIndex = op.AppliedGeometry.Count;
                        op.SubEntityPieces.Add(new EntityPiece(host, piece.CleanEntity, level, piece.SubEntityIndices));
                        op.AppliedGeometry.Add(Tuple.Create(piece.CleanEntity, piece.AppliedOn, piece.SubEntityIndices));
                    }
                foreach (var (node, _, _) in read)
                    cad_project.GeomGraph.addExistingNode(node);
                UpdateBCConnections(cad_project);
                _shDoc.endLoad(false);
                return true;
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is EndOfStreamException || ex is FormatException || ex is System.Xml.XmlException || ex is KeyNotFoundException)
            {
                error = ex.Message;
                return false;
            }
        }

        public void getSupplementaryData(SupplementaryData supplementaryData) => supplementaryData.SkippedNodeTypes.AddRange(_skipped);

        protected virtual void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            log = null;
            _shDoc = new SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginLoad(stream, rootLabel ?? NodeWriter.DEFAULT_ROOT_LABEL, out _);
        }

        /// <summary>Reads a node of the framework's own kinds; false for another kind (the caller reads it).</summary>
        protected virtual bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
        {
            newn = null;
            skipNode = false;
            parents = new List<string>();
            children = new List<string>();
            string shortType = nodeType.Substring(nodeType.LastIndexOf('.') + 1);
            switch (shortType)
            {
                case nameof(PrimitiveGeomNode):
                case nameof(WaterSurfaceGeometryNode):
                case nameof(DerivedGeometryNode):
                case nameof(PathNode):
                case nameof(ReprofileNode):
                case nameof(WaterSurfaceByLocationNode):
                    LoadCommonGeometryNodeData(out string uid, out string name, out string role, out parents, out children, out Entity orig, out Entity clean,
                        out LabelModel label, out bool divided, out var applied, out bool selected, out _, out double volume);
                    GeometryNode g = shortType == nameof(PrimitiveGeomNode) ? new PrimitiveGeomNode(uid, name, orig, clean, cad_project.GeomGraph, false, false)
                        : shortType == nameof(WaterSurfaceGeometryNode) ? new WaterSurfaceGeometryNode(uid, name, orig, clean, cad_project.GeomGraph)
                        : shortType == nameof(PathNode) ? new PathNode(uid, name, clean as LinearPath, null, cad_project.GeomGraph)
                        : shortType == nameof(ReprofileNode) ? new ReprofileNode(uid, name, clean, null, cad_project.GeomGraph)
                        : shortType == nameof(WaterSurfaceByLocationNode) ? new WaterSurfaceByLocationNode(uid, name, clean, cad_project.GeomGraph, null)
                        : (GeometryNode)new DerivedGeometryNode(uid, name, orig, clean, null, cad_project.GeomGraph, true, false);
                    g.Role = role;
                    g.Label = label;
                    g.IsExternalDivided = divided;
                    g.IsSelected = selected;
                    g.UpdateVolume(volume);
                    ApplyProperties(g, applied);
                    newn = g;
                    return true;
                case nameof(WaterSurfaceOperationNode):
                    LoadCommonNodeData(out uid, out name, out role, out parents, out children);
                    string propID = _shCurrentNodeObject.ReadString();
                    propertyData.ReadOnlyTryGetValue(propID, out PropertyData water);
                    newn = new WaterSurfaceOperationNode(uid, name, cad_project.GeomGraph, water as WaterSurfaceData) { Role = role };
                    return true;
                case nameof(DivideAllOperationNode):
                case "JointSurfaceDivideAllOperationNode":
                    LoadCommonNodeData(out uid, out name, out role, out parents, out children);
                    newn = new DivideAllOperationNode(uid, name, null, null, cad_project.GeomGraph, null, null) { Role = role };
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Reads what CreatePropertyApplicatorNode wrote; the applicator's parents are linked by the caller.</summary>
        protected CAD3DNode LoadPropertyApplicatorNode(out List<string> parents, out List<string> children)
        {
            ReadApplicatorData(out string uid, out string name, out string role, out parents, out children, out PropertyData applied, out var duration);
            return new PropertyApplicatorNode(uid, name, null, null, applied, duration, cad_project.GeomGraph) { Role = role };
        }

        protected CAD3DNode LoadLoadOperationNode(out List<string> parents, out List<string> children)
        {
            ReadApplicatorData(out string uid, out string name, out string role, out parents, out children, out PropertyData applied, out var duration);
            var parameters = new BCApplicationWizardParameters();
            parameters.Read(_shCurrentNodeObject);
            return new LoadOperationNode(uid, name, null, null, applied, duration, cad_project.GeomGraph, params_: parameters) { Role = role };
        }

        protected CAD3DNode LoadLoadGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string uid, out string name, out string role, out parents, out children, out Entity orig, out Entity clean,
                out LabelModel label, out bool divided, out var applied, out bool selected, out _, out EntityLevel appliedOn, out List<int> idx);
            var node = new LoadGeometryNode(uid, name, orig, clean, appliedOn, idx, label, cad_project.GeomGraph, true) { Role = role, IsExternalDivided = divided, IsSelected = selected };
            ApplyProperties(node, applied);
            return node;
        }

        private void ReadApplicatorData(out string uid, out string name, out string role, out List<string> parents, out List<string> children,
            out PropertyData applied, out BoundaryApplicationDuration duration)
        {
            LoadCommonNodeData(out uid, out name, out role, out parents, out children);
            string propID = _shCurrentNodeObject.ReadString();
            Stage start = stages[_shCurrentNodeObject.ReadString()], end = stages[_shCurrentNodeObject.ReadString()];
            applied = propID == NodeWriter.NULL_PROPERTY ? null : propertyData[propID];
            duration = new BoundaryApplicationDuration(start, end);
        }

        /// <summary>Reads what CreateBoundaryApplicationGeometryNode wrote.</summary>
        protected void LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub, out EntityLevel appliedOn, out List<int> subEntitiesIdx)
        {
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label,
                out isExternalDivided, out appliedProperties, out isSelected, out sub);
            appliedOn = _shCurrentNodeObject.ReadEnum<EntityLevel>();
            int n = _shCurrentNodeObject.ReadInt32();
            subEntitiesIdx = new List<int>(n);
            for (int i = 0; i < n; i++)
                subEntitiesIdx.Add(_shCurrentNodeObject.ReadInt32());
        }

        /// <summary>Reads an imported-bolt node; its bolt property is taken from the bolt library by ID.</summary>
        protected CAD3DNode LoadImportedBoltGeometryNode(out List<string> parents, out List<string> children, System.Collections.IEnumerable boltLibrary)
        {
            LoadCommonGeometryNodeData(out string uid, out string name, out string role, out parents, out children, out _, out _,
                out LabelModel label, out _, out _, out bool selected, out _);
            string propID = _shCurrentNodeObject.ReadString();
            Stage install = stages[_shCurrentNodeObject.ReadString()], removal = stages[_shCurrentNodeObject.ReadString()];
            int n = _shCurrentNodeObject.ReadInt32();
            var bolts = new List<RFC.Bolts.ImportedBoltGeometryData>(n);
            for (int i = 0; i < n; i++)
                bolts.Add(new RFC.Bolts.ImportedBoltGeometryData(_shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(),
                    _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble()));
            var data = boltLibrary.OfType<BoltDataLE>().FirstOrDefault(b => b.ID == propID);
            var node = new Bolts.ImportedBoltGeometryNode(uid, name, new Bolts.ImportedBoltProperty(data, new Bolts.StagingSettings(stages, install, removal)), bolts, cad_project.GeomGraph)
            {
                Role = role,
                Label = label,
                IsSelected = selected
            };
            node.ApplyStaging();
            return node;
        }

        /// <summary>Links made once every node is in the graph (boundary conditions to the geometry they apply to).</summary>
        protected virtual void UpdateBCConnections(ICAD3DProject project)
        {
        }

        protected void LoadCommonNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children)
        {
            UID = _shCurrentNodeObject.ReadString();
            Name = _shCurrentNodeObject.ReadString();
            Role = _shCurrentNodeObject.ReadString();
            parents = ReadUIDs();
            children = ReadUIDs();
        }

        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub) =>
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label,
                out isExternalDivided, out appliedProperties, out isSelected, out sub, out _);

        /// <summary>The common data of a geometry node with one entity (the first original and clean ones).</summary>
        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub, out double actual_volume)
        {
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out List<Entity> origs, out List<Entity> cleans, out List<LabelModel> labels,
                out isExternalDivided, out appliedProperties, out isSelected, out sub, out actual_volume);
            origEntity = origs.FirstOrDefault();
            cleanEntity = cleans.FirstOrDefault();
            label = labels.FirstOrDefault();
        }

        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out List<Entity> origEntities, out List<Entity> cleanEntities, out List<LabelModel> labels, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub) =>
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntities, out cleanEntities, out labels,
                out isExternalDivided, out appliedProperties, out isSelected, out sub, out _);

        /// <summary>The common data of a geometry node; the entities come from the geometry database (none when only metadata is read).</summary>
        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out List<Entity> origEntities, out List<Entity> cleanEntities, out List<LabelModel> labels, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub, out double actual_volume)
        {
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            labels = new List<LabelModel>();
            if (_shCurrentNodeObject.ReadBoolean())
                labels.Add(new LabelModel(_shCurrentNodeObject.ReadString(),
                    new Point3D(_shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble(), _shCurrentNodeObject.ReadDouble())));
            isExternalDivided = _shCurrentNodeObject.ReadBoolean();
            int n = _shCurrentNodeObject.ReadInt32();
            appliedProperties = new List<Tuple<string, string>>(n);
            for (int i = 0; i < n; i++)
                appliedProperties.Add(Tuple.Create(_shCurrentNodeObject.ReadString(), _shCurrentNodeObject.ReadString()));
            isSelected = _shCurrentNodeObject.ReadBoolean();
            actual_volume = _shCurrentNodeObject.ReadDouble();
            int numOriginals = _shCurrentNodeObject.ReadInt32();
            sub = null;
            origEntities = new List<Entity>();
            cleanEntities = new List<Entity>();
            if (!OnlyLoadNodeMetaData && geometry_database != null && geometry_database.contains(UID))
            {
                using (var stream = geometry_database.load(UID))
                {
                    var doc = new SerialHierarchicalDocumentWithMetadata();
                    var entities = new EyeshotBinReader(doc, doc.beginLoad(stream, "ENTITIES", out _)).LoadElements();
                    origEntities = entities.Take(numOriginals).ToList();
                    cleanEntities = entities.Skip(numOriginals).ToList();
                }
            }
            _storedCleanEntities = cleanEntities;
        }

        /// <summary>Applies the properties read (stage UID, property ID or the null marker) in their stages.</summary>
        protected void ApplyProperties(GeometryNode node, List<Tuple<string, string>> appliedProperties)
        {
            foreach (var prop in appliedProperties)
                if (stages.Contains(prop.Item1))
                    node.ApplyProperty(stages[prop.Item1], prop.Item2 == NodeWriter.NULL_PROPERTY ? null : propertyData[prop.Item2]);
        }

        private List<string> ReadUIDs()
        {
            int n = _shCurrentNodeObject.ReadInt32();
            var uids = new List<string>(n);
            for (int i = 0; i < n; i++)
                uids.Add(_shCurrentNodeObject.ReadString());
            return uids;
        }
    }
}
