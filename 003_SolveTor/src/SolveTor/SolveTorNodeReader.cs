/*
 * Rebuilds SolveTor scene-graph nodes from a serialized hierarchical stream, on top of the shared
 * NodeReader. ReadNode offers each record to the base reader first, then dispatches on the type
 * string to one private loader per node kind. Each loader reads the common header through a base
 * helper, then its own fields in the order they were written. It builds the node inside
 * LongActionHandler.ExecOnGUI and resolves stage and property IDs against the reader's stages and
 * propertyData tables. A null result makes ReadNode mark the record skipped. UpdateBCConnections
 * later walks the finished graph to hide hosts left out of a boundary-condition wizard selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;

namespace SolveTor
{
    /// <summary>
    /// Every loader reads from the base reader's state: the current node object
    /// _shCurrentNodeObject, the document _shDoc, and the stages and propertyData lookups. The
    /// record fields are consumed strictly in sequence, so each loader must read the same number
    /// and kind of values that its record holds, in the same order. Reading one value too many or
    /// too few would shift every later read for that record.
    /// </summary>
    public class SolveTorNodeReader : NodeReader
    {
        const double FILE_VERSION_ADDED_JOINT_SURFACE = 1.002;
        const double FILE_VERSION_BLOCK_SLOPE_MESH = 1.003;
        const double FILE_VERSION_JOINT_TRACE = 1.004;

        /// <summary>
        /// The cast uses as, so this returns null when the project is not a SolveTorProject. The
        /// loaders that go through it need a SolveTorProject: measured and synthetic joints,
        /// boreholes and imported bolts.
        /// </summary>
        public SolveTorProject SolveTorProj
        {
            get { return this.project as SolveTorProject; }
        }

        /// <summary>
        /// The project passed here is the one SolveTorProj casts and the loaders read from. It is
        /// handed straight to the base constructor, with no extra setup in this class.
        /// </summary>
        public SolveTorNodeReader(Project project_)
            : base(project_)
        {
        }

        ~SolveTorNodeReader()
        {
        }

        /// <summary>
        /// An empty root label falls back to the SolveTor graph label. A caller that passes its
        /// own label still overrides it.
        /// </summary>
        protected override void ReadHeader(System.IO.Stream stream, string rootLabel, out string log)
        {
            // Only a null label takes the fallback. An empty string is passed on to the base
            // reader unchanged.
            if (rootLabel == null)
            {
                rootLabel = "ALRORIO_GRAPH";
            }
            // The base reader does the actual header parsing with whichever label was chosen, and
            // it reports through log.
            base.ReadHeader(stream, rootLabel, out log);
        }

        protected override bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, NodeReader.GeometryNodesReadArgs readArgs)
        {
            parents = new List<string>();
            children = new List<string>();
            newn = null;
            // The base reader gets the first chance at every type. When it handles the type, its
            // node gets the same role remap and archive step used after the switch, and the method
            // returns the base's skip flag instead of true.
            if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
            {
                if (newn != null && newn is GeometryNode)
                {
                    //catch old role definitions
                    if (newn.Role == CAD3DGraph.EXCAVATION_ROLE)
                    {
                        // A geometry node stored with the excavation role comes back with the
                        // Geology role, whichever reader built it.
                        newn.Role = "Geology";
                    }
                    (newn as GeometryNode).AppliedProperties.Archive();
                }
                return skipNode;
            }
            // Reached only when the base reader did not handle nodeType. The flag is reset here so
            // that a value left by the base call does not carry into the SolveTor path.
            skipNode = false;

            // Each case hands the current node object to a loader that must consume exactly that
            // record's fields, in written order. Several type strings share a loader. For example,
            // ResultsNode and BlocksNode both produce a ResultsNode, and both bolt operation
            // strings use LoadBoltOperationNode.
            switch (nodeType)
            {
                case "PredividedExternalPieceNode":
                    newn = LoadPredividedExternalPieceNode(out parents, out children);
                    break;
                case "PolylineQueryNode":
                    newn = LoadPolylineQueryNode(out parents, out children);
                    break;
                case "ContourPlaneNode":
                    newn = LoadContourPlaneNode(out parents, out children);
                    break;
                // Load operation and load geometry nodes come from the base reader's loaders. The
                // support pressure and shotcrete counterparts that follow have loaders in this
                // class.
                case "LoadOperationNode":
                    newn = base.LoadLoadOperationNode(out parents, out children);
                    break;
                case "LoadGeometryNode":
                    newn = base.LoadLoadGeometryNode(out parents, out children);
                    break;
                case "SupportPressureOperationNode":
                    newn = LoadSupportPressureOperationNode(out parents, out children);
                    break;
                case "SupportPressureGeometryNode":
                    newn = LoadSupportPressureGeometryNode(out parents, out children);
                    break;
                case "ShotcreteOperationNode":
                    newn = LoadShotcreteOperationNode(out parents, out children);
                    break;
                case "ShotcreteGeometryNode":
                    newn = LoadShotcreteGeometryNode(out parents, out children);
                    break;
                case "MeasuredJointsNode":
                    newn = LoadMeasuredJointsNode(out parents, out children);
                    break;
                case "MeasuredJointsTrimNode":
                    newn = LoadMeasuredJointsTrimNode(out parents, out children);
                    break;
                case "SyntheticJointsNode":
                    newn = LoadSyntheticJointsNode(out parents, out children);
                    break;
                case "SyntheticTrimJointsNode":
                    newn = LoadSyntheticJointsTrimNode(out parents, out children);
                    break;
                case "JointTraceOperationNode":
                    newn = LoadJointTraceOperationNode(out parents, out children);
                    break;
                case "JointTraceNode":
                    newn = LoadJointTraceNode(out parents, out children);
                    break;
                // Two type strings fall through to the same loader, so either record yields a
                // ResultsNode.
                case "ResultsNode":
                case "BlocksNode":
                    newn = LoadResultsNode(out parents, out children);
                    break;
                // This loader consumes the whole record but always returns null. The check after
                // the switch therefore marks every socketed excavation record as skipped.
                case "SocketedExcavationNode":
                    newn = LoadSocketedExcavationNode(out parents, out children);
                    break;
                case "SlopeLimitOperationNode":
                    newn = LoadSlopeLimitOperationNode(out parents, out children);
                    break;
                case "SlopeLimitGeometryNode":
                    newn = LoadSlopeLimitGeometryNode(out parents, out children);
                    break;
                case "SlopeLimitAreaNode":
                    newn = LoadSlopeLimitAreaNode(out parents, out children);
                    break;
                case "SlopeLimitEntityNode":
                    newn = LoadSlopeLimitEntityNode(out parents, out children);
                    break;
                case "SlopeLimitZLimitSurfaceNode":
                    newn = LoadSlopeLimitZLimitSurfaceNode(out parents, out children);
                    break;
                case "SlopeLimitNonProjectionSurfaceNode":
                    newn = LoadSlopeLimitNonProjectionSurfaceNode(out parents, out children);
                    break;
                case "SolveTor.BoltOperationNode": //(Wrong node written on earlier version of program)
                case "BoltOperationNode":
                    newn = LoadBoltOperationNode(out parents, out children);
                    break;
                case "BoltGeometryNode":
                    newn = LoadBoltGeometryNode(out parents, out children);
                    break;
                case "JointSurfaceOperationNode":
                    newn = LoadJointSurfaceOperationNode(out parents, out children);
                    break;
                case "JointSurfaceGeometryNode":
                    newn = LoadJointSurfaceGeometryNode(out parents, out children);
                    break;
                case "JointSurfaceTrimGeometryNode":
                    newn = LoadJointSurfaceTrimGeometryNode(out parents, out children);
                    break;
                case "JointsTrimOperationNode":
                    newn = LoadJointsTrimOperationNode(out parents, out children);
                    break;
                case "PWPPointSetNode":
                    newn = LoadPWPPointSetNode(out parents, out children);
                    break;
                case "BoreholeApplicationNode":
                    newn = LoadBoreholeApplicationNode(out parents, out children);
                    break;
                case "BoreholeNode":
                    newn = LoadBoreholeNode(out parents, out children);
                    break;
                // Imported bolts use the base loader and resolve their bolt properties against the
                // SolveTor project's bolt library. That requires SolveTorProj to be non-null.
                case "ImportedBoltGeometryNode":
                    newn = base.LoadImportedBoltGeometryNode(out parents, out children, this.SolveTorProj.BoltPropertiesLibrary);
                    break;
                default:
                    // An unrecognised type builds no node and is flagged for skipping. The method
                    // still returns true below.
                    skipNode = true;
                    break;
            }

            // The same role remap and archive step as the base branch, here applied to nodes built
            // by this class's loaders after their properties were set.
            if (newn != null && newn is GeometryNode)
            {
                //catch old role definitions
                if (newn.Role == CAD3DGraph.EXCAVATION_ROLE)
                {
                    newn.Role = "Geology";
                }
                (newn as GeometryNode).AppliedProperties.Archive();
            }
            else if (newn == null)
            {
                // Covers every loader that returns null: socketed excavations, and support
                // pressure or shotcrete operations whose applied property has a different type.
                skipNode = true;
            }
            // True on every path that reaches the switch, whether a node was built or skipped.
            // skipNode is what separates the two cases.
            return true;
        }

        /// <summary>
        /// Uses the header overload that also returns the stored volume, then reads one extra
        /// string. Entity link, external-divided flag, role, per-stage properties and selection are
        /// set inside the GUI delegate. The sub-entity list and volume are applied afterwards, on
        /// the calling thread, once the node exists.
        /// </summary>
        private CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub, out double actual_volume);

            // Read immediately after the common header to match the written order, so the next
            // record starts at the right position.
            string material_type = this._shCurrentNodeObject.ReadString();

            PredividedExternalPieceNode newNode = null;
            // The node is created inside this delegate, and the lines after the call use newNode.
            // They therefore rely on the delegate having run by the time ExecOnGUI returns.
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new PredividedExternalPieceNode(UID, Name,
                                                          origEntity, cleanEntity, label, this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;

                // Each pair is a stage ID and a property ID. The sentinel string is applied as a
                // null property; any other ID is looked up in propertyData. Unlike most loaders in
                // this class, this one indexes stages without a Contains check first.
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
                newNode.IsSelected = isSelected;
            }));

            // Needs the node built in the GUI block. It rebuilds the sub-entities from the stored
            // list, using the document.
            newNode.Sub.BuildFromVersion(sub, this._shDoc);
            // The stored volume is handed to the node as read, with no recomputation here.
            newNode.UpdateVolume(actual_volume);
            return newNode;
        }

        /// <summary>
        /// After the common header the record holds a point list, then three Int32 values: the
        /// result material, the sample type and the sample count. The node's vertices come from the
        /// point list. The clean entity is only linked to the node afterwards through
        /// SetEntityData.
        /// </summary>
        private CAD3DNode LoadPolylineQueryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            List<Point3D> verts = new List<Point3D>();
            var eybReader = new EyeshotBinReader(this._shDoc, this._shCurrentNodeObject);
            // The point list comes first in the record. It must be read before the three integers
            // below, or they would take bytes from the points.
            RFCEntityFactoryReader.LoadPointList(verts, this._shCurrentNodeObject, this._shDoc);

            int resultMaterial = this._shCurrentNodeObject.ReadInt32();

            // The stored integer is cast straight to the enum with no range check. A value outside
            // the declared members becomes an unnamed SampleType rather than an error.
            PolylineQueryNode.SampleType sampleGenerationLocation = (PolylineQueryNode.SampleType)this._shCurrentNodeObject.ReadInt32();
            int numSamples = this._shCurrentNodeObject.ReadInt32();

            PolylineQueryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new PolylineQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, label,
                                                this.cad_project.GeomGraph, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;

                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
                newNode.IsSelected = isSelected;
            }));
            return newNode;
        }

        /// <summary>
        /// Reads one optional nested element holding the plane data. When it is absent, data stays
        /// null and the node is constructed with null. The constructor takes only the name, the
        /// graph and this data; role, external-divided flag, properties and selection are set
        /// afterwards.
        /// </summary>
        private CAD3DNode LoadContourPlaneNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            ContourPlaneNodeData data = null;
            SerialHierarchicalObjectElement nd = this._shCurrentNodeObject.ReadObjectElement();
            if (nd != null)
            {
                data = new ContourPlaneNodeData(nd, this._shDoc);
            }

            ContourPlaneNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                // The graph is cast with as, so the constructor receives null when the graph is
                // not an AlroRioGraph.
                newNode = new ContourPlaneNode(Name, this.cad_project.GeomGraph as AlroRioGraph, data);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;

                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    // Pairs whose stage ID is not among the loaded stages are dropped rather than
                    // looked up, so a stage missing from the file cannot stop the load here.
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));
            return newNode;
        }

        /// <summary>
        /// No node-specific fields follow the header. The node is built with the project's analysis
        /// settings and the graph's global offset. Its stored properties are applied, and then its
        /// joint entities are built from them in the same delegate. Stored role, label and
        /// selection are not applied to this node.
        /// </summary>
        private CAD3DNode LoadMeasuredJointsNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            MeasuredJointsNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                AnalysisSettings analysisSettings = this.SolveTorProj.AnalysisSetting;
                newNode = new MeasuredJointsNode(UID, Name,
                                                  this.cad_project.GeomGraph, true, analysisSettings, this.SolveTorProj.AlroRioGraph.GlobalOffset);
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                // Built as when the joint set is added: its discs, joint definitions and joint IDs.
                newNode.buildJointEntities();
            }));
            return newNode;
        }
        /// <summary>
        /// Only construction and property application run in the GUI delegate. Two optional
        /// labelled elements are then read on the calling thread: the external trim volume IDs and
        /// a child-to-parent joint ID map. Either may be absent, in which case that part of the
        /// node is not set here.
        /// </summary>
        private CAD3DNode LoadMeasuredJointsTrimNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties,
                                             out bool isSelected, out SubEntityList sub);
            MeasuredJointsTrimNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                AnalysisSettings analysisSettings = this.SolveTorProj.AnalysisSetting;
                newNode = new MeasuredJointsTrimNode(UID,
                                                     Name,
                                                     this.cad_project.GeomGraph, true);
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
            }));

            // Layout: an Int32 count followed by that many strings. A count of zero sets an empty
            // list, and a negative count makes the List constructor throw
            // ArgumentOutOfRangeException.
            SerialHierarchicalObjectElement so = this._shCurrentNodeObject.ReadObjectElement("EXTERNAL_TRIM_VOLUME_IDS");

            if (so != null)
            {
                int num = so.ReadInt32();
                List<string> list = new List<string>(num);
                for (int i = 0; i < num; i++)
                {
                    string item = so.ReadString();
                    list.Add(item);
                }
                newNode.SetExternalTrimVolumeIDs(list);
            }

            // Layout: an Int32 count, then that many pairs of Int32 values, child ID first and
            // parent ID second. A count of 3 reads six integers.
            var surrogateSO = this._shCurrentNodeObject.ReadObjectElement("CHILD_TO_PARENT_JOINT_ID");

            if (surrogateSO != null)
            {
                int num = surrogateSO.ReadInt32();
                Dictionary<int, int> surrogateDict = new Dictionary<int, int>(num);
                for (int i = 0; i < num; i++)
                {
                    int childID = surrogateSO.ReadInt32();
                    int parentID = surrogateSO.ReadInt32();
                    // Indexer assignment lets a repeated child ID keep its last parent. For
                    // example, pairs (5,1) then (5,3) leave 5 mapped to 3 and give a map with one
                    // entry.
                    surrogateDict[childID] = parentID;
                }
                // The whole map is assigned to the field, replacing its previous value rather than
                // merging into it.
                newNode.childToParentJointID = surrogateDict;
            }

            return newNode;
        }

        /// <summary>
        /// Reads the optional labelled element with the synthetic joint parameters. When it is
        /// missing, parameters stay null and the node is constructed with null. As with measured
        /// joints, the joint entities are built after the stored properties have been applied.
        /// </summary>
        private CAD3DNode LoadSyntheticJointsNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties,
                                             out bool isSelected, out SubEntityList sub);

            SyntheticJointParameters parameters = null;
            SerialHierarchicalObjectElement jotParams = this._shCurrentNodeObject.ReadObjectElement("Synthetic Joint Data");
            if (jotParams != null)
            {
                parameters = new SyntheticJointParameters(jotParams, this._shDoc);
            }

            SyntheticJointsNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                AnalysisSettings analysisSettings = this.SolveTorProj.AnalysisSetting;
                newNode = new SyntheticJointsNode(UID,
                                                  Name,
                                                  parameters,
                                                  this.cad_project.GeomGraph, true, analysisSettings);
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                // Built as when the joint set is added: its discs, joint definitions and joint IDs.
                newNode.buildJointEntities();
            }));
            return newNode;
        }
        /// <summary>
        /// The same layout and order as the measured joints trim loader: common header, then the
        /// optional trim volume IDs, then the optional child-to-parent joint map. Both optional
        /// elements are read only after the node exists.
        /// </summary>
        private CAD3DNode LoadSyntheticJointsTrimNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties,
                                             out bool isSelected, out SubEntityList sub);

            SyntheticJointsTrimNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                AnalysisSettings analysisSettings = this.SolveTorProj.AnalysisSetting;
                newNode = new SyntheticJointsTrimNode(UID,
                                                      Name,
                                                      this.cad_project.GeomGraph, true);
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
            }));

            SerialHierarchicalObjectElement so = this._shCurrentNodeObject.ReadObjectElement("EXTERNAL_TRIM_VOLUME_IDS");

            if (so != null)
            {
                int num = so.ReadInt32();
                List<string> list = new List<string>(num);
                for (int i = 0; i < num; i++)
                {
                    string item = so.ReadString();
                    list.Add(item);
                }
                newNode.SetExternalTrimVolumeIDs(list);
            }


            var surrogateSO = this._shCurrentNodeObject.ReadObjectElement("CHILD_TO_PARENT_JOINT_ID");

            if (surrogateSO != null)
            {
                int num = surrogateSO.ReadInt32();
                Dictionary<int, int> surrogateDict = new Dictionary<int, int>(num);
                for(int i = 0; i < num; i++)
                {
                    int childID = surrogateSO.ReadInt32();
                    int parentID = surrogateSO.ReadInt32();
                    surrogateDict[childID] = parentID;
                }
                newNode.childToParentJointID = surrogateDict;
            }

            return newNode;
        }


        /// <summary>
        /// Reads only the common node header, with no geometry, properties or selection. The node
        /// is built with an empty list of paths and null as its last argument. The stored role is
        /// not applied.
        /// </summary>
        private CAD3DNode LoadJointTraceOperationNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonNodeData(out string UID, out string Name, out string Role,
                                             out parents, out children);

            JointTraceOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointTraceOperationNode(UID, Name, new List<LinearPath>(), this.cad_project.GeomGraph, null);
            }));

            return newNode;
        }
        /// <summary>
        /// Uses the header overload that returns lists of original and clean entities and labels,
        /// since a trace node holds several paths.
        /// </summary>
        private CAD3DNode LoadJointTraceNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role,
                                             out parents, out children,
                                             out List<Entity> origEntities,
                                             out List<Entity> cleanEntities, out List<LabelModel> labels,
                                             out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);


            JointTraceNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                // Each original entity is cast to LinearPath with as, so an entity of any other
                // type becomes a null entry in the list given to the node.
                newNode = new JointTraceNode(UID, Name, origEntities.ConvertAll(e => e as LinearPath), this.cad_project.GeomGraph, true, null);
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (this.stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }

        /// <summary>
        /// Serves both ResultsNode and BlocksNode records. The common header is read so the stream
        /// stays aligned, but the node is built from UID, name and graph only. No role, properties
        /// or selection are applied.
        /// </summary>
        private CAD3DNode LoadResultsNode(out List<string> parents, out List<string> children)
        {
            double fileVersion = this._shDoc.getVersionMetadata(PersisterConstants.SOLVETOR_FILE_VERSION_LABEL);
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties,
                                             out bool isSelected, out SubEntityList sub);
            ResultsNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new ResultsNode(UID,
                                          Name,
                                          this.cad_project.GeomGraph, true);
            }));
            return newNode;
        }

        /// <summary>
        /// Consumes the record so the stream stays aligned, then returns null. After the header
        /// comes an Int32 count, then for each entry a name string and a block of entities read by
        /// EyeshotBinReader. A count of 2 reads two names and two entity blocks and keeps neither.
        /// </summary>
        private CAD3DNode LoadSocketedExcavationNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            int num = this._shCurrentNodeObject.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                string name = this._shCurrentNodeObject.ReadString();
                EyeshotBinReader eybr = new EyeshotBinReader(this._shDoc, this._shCurrentNodeObject);
                List<Entity> designEntities = eybr.LoadElements();
            }

            // The null result reaches ReadNode, which then marks this record skipped.
            return null;
        }

        /// <summary>
        /// The slope limit property is taken only if the stored ID maps to SolveTorSlopeLimitData.
        /// Any other property type leaves the applied property null. An ID that is not in
        /// propertyData throws.
        /// </summary>
        private CAD3DNode LoadSlopeLimitOperationNode(out List<string> parents, out List<string> children)
        {
            // Operation nodes use the shorter header with no geometry. The applied property ID and
            // a deletable flag follow it, in that order.
            base.LoadCommonNodeData(out string UID, out string Name, out string Role,
                                             out parents, out children);
            //find appliedProperty
            PropertyData appliedProperty = null;
            string appliedUID = this._shCurrentNodeObject.ReadString();
            if (this.propertyData[appliedUID] is SolveTorSlopeLimitData)
            {
                appliedProperty = this.propertyData[appliedUID] as SolveTorSlopeLimitData;
            }

            // Read after the property ID. Swapping the two reads would misalign every later field.
            bool isParentDeletable = this._shCurrentNodeObject.ReadBoolean();

            SlopeLimitOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitOperationNode(UID, Name, appliedProperty,
                                                      this.cad_project.GeomGraph, isParentDeletable);
            }));

            return newNode;
        }
        /// <summary>
        /// The node is built from both stored entities and the label, with null in the slot after
        /// the label. The clean entity is linked to the node before role, properties and selection
        /// are set, all inside the GUI delegate.
        /// </summary>
        private CAD3DNode LoadSlopeLimitGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitGeometryNode(UID, Name, origEntity, cleanEntity, label, null,
                                                                         this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }

        /// <summary>
        /// After the header, one string holds the applied property ID. The operation starts with an
        /// empty list of geometry nodes.
        /// </summary>
        private CAD3DNode LoadJointSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonNodeData(out string UID, out string Name, out string Role,
                                             out parents, out children);
            string appliedUID = this._shCurrentNodeObject.ReadString();
            // The as cast gives null when the stored property is not JointData, and the node is
            // then built with a null property.
            JointData appliedProperty = this.propertyData[appliedUID] as JointData;

            JointSurfaceOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointSurfaceOperationNode(UID, Name, new List<GeometryNode>(),
                                                        appliedProperty,
                                                        this.cad_project.GeomGraph);
            }));

            return newNode;
        }

        /// <summary>
        /// Builds the node from the clean entity alone. Entity link, external-divided flag, role,
        /// stage properties and selection follow in the same GUI delegate.
        /// </summary>
        private CAD3DNode LoadJointSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            JointSurfaceGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointSurfaceGeometryNode(UID, Name, cleanEntity,
                                                               this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));
            return newNode;
        }

        /// <summary>
        /// Same construction as the joint surface loader. Once the node exists, it reads the
        /// optional trim volume IDs with the same count-then-strings layout. Unlike the two joint
        /// trim loaders, it reads no child-to-parent joint map.
        /// </summary>
        private CAD3DNode LoadJointSurfaceTrimGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            JointSurfaceTrimGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointSurfaceTrimGeometryNode(UID, Name, cleanEntity,
                                                               this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            SerialHierarchicalObjectElement so = this._shCurrentNodeObject.ReadObjectElement("EXTERNAL_TRIM_VOLUME_IDS");

            if (so != null)
            {
                int num = so.ReadInt32();
                List<string> list = new List<string>(num);
                for (int i = 0; i < num; i++)
                {
                    string item = so.ReadString();
                    list.Add(item);
                }
                newNode.SetExternalTrimVolumeIDs(list);
            }
            return newNode;
        }

        /// <summary>
        /// Reads only the common node header. The node gets its UID, name and graph, and null for
        /// the last three arguments.
        /// </summary>
        private CAD3DNode LoadJointsTrimOperationNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonNodeData(out string UID, out string Name, out string Role,
                                     out parents, out children);

            JointsTrimOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointsTrimOperationNode(UID, Name, this.cad_project.GeomGraph, null, null, null);
            }));
            return newNode;
        }

        /// <summary>
        /// Builds from both stored entities with null in place of a label. Entity link,
        /// external-divided flag, role, stage-filtered properties and selection are then set on the
        /// GUI thread.
        /// </summary>
        private CAD3DNode LoadSlopeLimitAreaNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitAreaNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitAreaNode(UID, Name, origEntity, cleanEntity, null, this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }
        /// <summary>
        /// Same pattern as the slope limit area loader: both entities, a null label argument, and
        /// then the link, flag, role, properties and selection in the GUI delegate.
        /// </summary>
        private CAD3DNode LoadSlopeLimitEntityNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitEntityNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitEntityNode(UID, Name, origEntity, cleanEntity, null, this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;

        }

        /// <summary>
        /// Same header and construction pattern as the other slope limit surface loaders, with no
        /// further fields read after the header.
        /// </summary>
        private CAD3DNode LoadSlopeLimitNonProjectionSurfaceNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitNonProjectionSurfaceNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitNonProjectionSurfaceNode(UID, Name, origEntity, cleanEntity, null, this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }

        /// <summary>
        /// The header's argument list is only split differently. The loader reads the same fields
        /// and builds the node the same way as the other slope limit surface loaders.
        /// </summary>
        private CAD3DNode LoadSlopeLimitZLimitSurfaceNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                             out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                             out List<Tuple<string, string>>
                                             appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitZLimitSurfaceNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SlopeLimitZLimitSurfaceNode(UID, Name, origEntity, cleanEntity, null, this.cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, newNode);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                newNode.Role = Role;
                foreach (Tuple<string, string> prop in appliedProperties)
                {
                    if (stages.Contains(prop.Item1))
                    {
                        newNode.ApplyProperty(
                            this.stages[prop.Item1],
                            prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                        );
                    }
                }
                newNode.IsSelected = isSelected;
            }));

            return newNode;

        }

        /// <summary>
        /// Stream order: the bolt application properties first, then the common property-applicator
        /// record, then optional wizard parameters. The applicator node returned by the base loader
        /// is used only as a source of fields. A JointBlockBoltOperationNode is built from its UID,
        /// name, pieces, property, duration and graph.
        /// </summary>
        private CAD3DNode LoadBoltOperationNode(out List<string> parents, out List<string> children)
        {
            // Bolt records carry their own format version in the document metadata. Below, that
            // version decides whether wizard parameters are read.
            double version = this._shDoc.getVersionMetadata("RFC_BOLT_VERSION_LABEL");

            BoltApplicationProperties boltAppProps = new BoltApplicationProperties();
            // Has to run before LoadPropertyApplicatorNode, because these properties come first in
            // the record.
            boltAppProps.fromSerialObject(this._shCurrentNodeObject, this._shDoc);

            var n = LoadPropertyApplicatorNode(out parents, out children);
            PropertyApplicatorNode op = n as PropertyApplicatorNode;

            JointBlockBoltOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                // Starts with no geometry nodes. Several arguments are passed as null, and the
                // wizard parameters are filled only by the read below.
                newNode = new JointBlockBoltOperationNode(op.UID, op.Name, new List<GeometryNode>(),
                                                          op.SubEntityPieces, null, null, op.AppliedProperty, boltAppProps, op.Duration,
                                                          op.GeomGraph, null, null, null);
            }));

            // Wizard parameters are only present in the stream from bolt version 1.001 onward.
            // Reading them from an older file would take bytes that belong to the next field. A
            // single bolt has none (its record ends here) and keeps null parameters.
            if (version >= 1.001 && !this._shCurrentNodeObject.getIsEndOfObject())
            {
                newNode.bc_application_parameters = new BCApplicationWizardParameters();
                newNode.bc_application_parameters.Read(this._shCurrentNodeObject);
            }

            return newNode;
        }
        /// <summary>
        /// Reads the boundary-application header, which adds the entity level and the sub-entity
        /// indices. Three count-prefixed arrays follow: start points, end points and bolt-to-face
        /// indices. Only construction runs on the GUI thread. Entity link, role, properties and
        /// selection are set afterwards on the calling thread.
        /// </summary>
        private CAD3DNode LoadBoltGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                                               out Entity origEntity, out Entity cleanEntity,
                                                               out LabelModel label, out bool isExternalDivided,
                                                               out List<Tuple<string, string>> appliedProperties,
                                                               out bool isSelected, out SubEntityList sub, out EntityLevel appliedOn, out List<int> subEntitiesIdx);
            Dictionary<string, object> props = new Dictionary<string, object>();

            //begin and end locations in doc
            int startCount = this._shCurrentNodeObject.ReadInt32();
            List<Point3D> startLocations = new List<Point3D>(startCount);
            for(int i = 0; i < startCount; i++)
            {
                startLocations.Add(_shDoc.pointFromBinary());
            }

            int endCount = this._shCurrentNodeObject.ReadInt32();
            List<Point3D> endLocations = new List<Point3D>(startCount);
            for (int i = 0; i < endCount; i++)
            {
                endLocations.Add(_shDoc.pointFromBinary());
            }

            // Face indices are plain Int32 values, one per entry, read from the node object
            // itself.
            int faceCount = this._shCurrentNodeObject.ReadInt32();
            List<int> boltToFace = new List<int>(faceCount);
            for(int i = 0; i < faceCount; i++)
            {
                boltToFace.Add(this._shCurrentNodeObject.ReadInt32());
            }

            JointBlockBoltGeometryNode newNode = null;
            // Needs at least one parent. An empty list makes this index throw
            // ArgumentOutOfRangeException.
            string parent = parents[0];
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new JointBlockBoltGeometryNode(UID, Name, origEntity, cleanEntity,
                                                         appliedOn, subEntitiesIdx, label, this.cad_project.GeomGraph, null,
                                                         startLocations, endLocations, boltToFace,
                                                         true);
                
            }));
            // Set after ExecOnGUI, so this relies on newNode having been assigned by the time the
            // call returns.
            GeometryNode.SetEntityData(cleanEntity, newNode);
            newNode.Role = Role;
            foreach (Tuple<string, string> prop in appliedProperties)
            {
                if (stages.Contains(prop.Item1))
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
            }
            newNode.IsSelected = isSelected;

            return newNode;
        }

        /// <summary>
        /// Hides from the visibility tree each parent of op that the wizard selection leaves out. A
        /// parent is hidden only when the ID set is non-empty and lacks its UID. For example, with
        /// IDs {A} and parents A and B, only B is hidden, and an empty ID set hides none. Flags are
        /// only ever set to true here, never cleared.
        /// </summary>
        private void hideParentsFromVisibilityTree(PropertyApplicatorNode op, BCApplicationWizardParameters params_)
        {

            // These two modes show every host, so nothing is hidden for them.
            if (params_.mode == BCGeometryApplicationMode.SET_OF_STAGES ||
                params_.mode == BCGeometryApplicationMode.SET_OF_NODES)
            {
                //Show all of them
                return;
            }

            // The set gives constant-time UID checks, and duplicate IDs in the list collapse to
            // one entry.
            HashSet<string> hiddenNodes = new HashSet<string>(params_.geom_node_ids);

            for (int i = 0; i < op.Parents.Count; i++)
            {
                GeometryNode n = op.Parents[i] as GeometryNode;
                //check to filter only a subset of the nodes and if the node is not contained in the subset, hide it from the visibility tree
                if (hiddenNodes.Count > 0 && !hiddenNodes.Contains(n.UID))
                {
                    n.hide_from_visibility_tree = true;
                }
            }
        }

        /// <summary>
        /// Runs over every node in the loaded graph. For load, support pressure and shotcrete
        /// geometry nodes it uses only the first parent. It applies that parent's wizard parameters
        /// when the parent is a PropertyApplicatorNode implementing IBCApplicationProvider. Bolt
        /// geometry nodes get the same rule inline, against a JointBlockBoltOperationNode parent.
        /// </summary>
        protected override void UpdateBCConnections(ICAD3DProject project)
        {
            int i;
            PropertyApplicatorNode op;
            foreach (var gnode in project.GeomGraph.Nodes)
            {
                if (gnode is LoadGeometryNode || gnode is SupportPressureGeometryNode || gnode is ShotcreteGeometryNode)
                {
                    // A geometry node with no parents has no operation to take parameters from, so
                    // it is left alone.
                    if (gnode.Parents.Count > 0)
                    {
                        op = gnode.Parents[0] as PropertyApplicatorNode;
                        // When the first parent is not a property applicator, or does not
                        // implement the provider interface below, the node is skipped.
                        if (op == null)
                        {
                            continue;
                        }
                        IBCApplicationProvider opInterface = op as IBCApplicationProvider;
                        if (opInterface == null)
                        {
                            continue;
                        }
                        hideParentsFromVisibilityTree(op, opInterface.bc_application_parameters);
                    }
                }
                else if (gnode is JointBlockBoltGeometryNode)
                {
                    if (gnode.Parents.Count > 0)
                    {
                        // The as cast gives null when the first parent is not a bolt operation.
                        // The null-conditional check then skips it, together with bolts that have
                        // no wizard parameters.
                        JointBlockBoltOperationNode bnode = gnode.Parents[0] as JointBlockBoltOperationNode;
                        // A single bolt has no wizard parameters and no hosts to hide.
                        if (bnode?.bc_application_parameters != null)
                        {
                            BCApplicationWizardParameters bnParams = bnode.bc_application_parameters;
                            // The same rule as hideParentsFromVisibilityTree: these two modes show
                            // every host.
                            if (bnParams.mode != BCGeometryApplicationMode.SET_OF_STAGES &&
                                bnParams.mode != BCGeometryApplicationMode.SET_OF_NODES)
                            {
                                // An empty ID list hides nothing, because of the Count check
                                // below.
                                HashSet<string> hiddenNodes2 = new HashSet<string>(bnParams.geom_node_ids);

                                for (i = 0; i < bnode.Parents.Count; i++)
                                {
                                    
                                    GeometryNode geometryNode = bnode.Parents[i] as GeometryNode;

                                    //check to filter only a subset of the nodes and if the node is not contained in the subset, hide it from the visibility tree
                                    if (hiddenNodes2.Count > 0 && !hiddenNodes2.Contains(geometryNode.UID))
                                    {
                                        geometryNode.hide_from_visibility_tree = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the node from both stored entities and the graph. Entity link, role,
        /// stage-filtered properties and selection are set afterwards on the calling thread.
        /// </summary>
        private CAD3DNode LoadPWPPointSetNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                                 out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                                                 out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            PWPPointSetNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new PWPPointSetNode(UID, Name, origEntity, cleanEntity, this.cad_project.GeomGraph);
            }));
            GeometryNode.SetEntityData(cleanEntity, newNode);
            newNode.Role = Role;
            foreach (Tuple<string, string> prop in appliedProperties)
            {
                if (stages.Contains(prop.Item1))
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
            }
            newNode.IsSelected = isSelected;

            return newNode;
        }

        /// <summary>
        /// Reads the property-applicator record through the base loader and builds the node only
        /// for a SupportPressureConditions property. It then reads the wizard parameters that
        /// follow in the record. A null result returns before those parameters are read.
        /// </summary>
        protected CAD3DNode LoadSupportPressureOperationNode(out List<string> parents, out List<string> children)
        {
            double fileVersion = this._shDoc.getVersionMetadata(PersisterConstants.SOLVETOR_SUPPORT_PRESSURE_VERSION_LABEL);

            var n = base.LoadPropertyApplicatorNode(out parents, out children);
            PropertyApplicatorNode op = n as PropertyApplicatorNode;

            SupportPressureOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                // The node is created only when the applied property is SupportPressureConditions.
                // Otherwise newNode stays null and the node is skipped.
                if (op.AppliedProperty is SupportPressureConditions cond)
                {
                    newNode = new SupportPressureOperationNode(op.UID, op.Name, new List<GeometryNode>(),
                                                               op.SubEntityPieces, cond, op.Duration,
                                                               op.GeomGraph);
                }
            }));
            if (newNode == null)
            {
                return null;
            }

            // When the constructor left no wizard parameters, a fresh object in SET_OF_STAGES mode
            // is created so that Read always has an object to fill.
            if (newNode.bc_application_parameters == null)
            {
                newNode.bc_application_parameters = new BCApplicationWizardParameters();
                newNode.bc_application_parameters.mode = BCGeometryApplicationMode.SET_OF_STAGES;
            }

            // The wizard parameters are the last part of this record and are read on the calling
            // thread.
            newNode.bc_application_parameters.Read(this._shCurrentNodeObject);

            return newNode;
        }
        /// <summary>
        /// The boundary-application header supplies the entity level and sub-entity indices the
        /// node is built on. No further fields are read. Everything after construction runs on the
        /// calling thread.
        /// </summary>
        protected CAD3DNode LoadSupportPressureGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                                                out Entity origEntity, out Entity cleanEntity,
                                                                out LabelModel label, out bool isExternalDivided,
                                                                out List<Tuple<string, string>> appliedProperties,
                                                                out bool isSelected, out SubEntityList sub, out EntityLevel appliedOn, out List<int> subEntitiesIdx);
            SupportPressureGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new SupportPressureGeometryNode(UID, Name, origEntity, cleanEntity,
                                                               appliedOn, subEntitiesIdx, label, this.cad_project.GeomGraph, true);
                
            }));
            GeometryNode.SetEntityData(cleanEntity, newNode);
            newNode.Role = Role;
            foreach (Tuple<string, string> prop in appliedProperties)
            {
                if (stages.Contains(prop.Item1))
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
            }
            newNode.IsSelected = isSelected;
            
            return newNode;
        }
        /// <summary>
        /// The same flow as the support pressure operation loader, with ShotcreteConditions as the
        /// required property type. It reads the same version label from the document metadata.
        /// </summary>
        protected CAD3DNode LoadShotcreteOperationNode(out List<string> parents, out List<string> children)
        {
            double fileVersion = this._shDoc.getVersionMetadata(PersisterConstants.SOLVETOR_SUPPORT_PRESSURE_VERSION_LABEL);

            var n = base.LoadPropertyApplicatorNode(out parents, out children);
            PropertyApplicatorNode op = n as PropertyApplicatorNode;

            ShotcreteOperationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                // The node is created only for ShotcreteConditions. Any other property leaves
                // newNode null, and the node is skipped.
                if (op.AppliedProperty is ShotcreteConditions cond)
                {
                    newNode = new ShotcreteOperationNode(op.UID, op.Name, new List<GeometryNode>(),
                                                         op.SubEntityPieces, cond, op.Duration,
                                                         op.GeomGraph);
                }
            }));
            if (newNode == null)
            {
                return null;
            }

            // Default parameters in SET_OF_STAGES mode when none exist, as in the support pressure
            // loader, so the read below has an object.
            if (newNode.bc_application_parameters == null)
            {
                newNode.bc_application_parameters = new BCApplicationWizardParameters();
                newNode.bc_application_parameters.mode = BCGeometryApplicationMode.SET_OF_STAGES;
            }

            newNode.bc_application_parameters.Read(this._shCurrentNodeObject);

            return newNode;
        }
        /// <summary>
        /// Mirrors the support pressure geometry loader: boundary-application header, construction
        /// on the GUI thread, then link, role, properties and selection on the calling thread.
        /// </summary>
        protected CAD3DNode LoadShotcreteGeometryNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                                                                out Entity origEntity, out Entity cleanEntity,
                                                                out LabelModel label, out bool isExternalDivided,
                                                                out List<Tuple<string, string>> appliedProperties,
                                                                out bool isSelected, out SubEntityList sub, out EntityLevel appliedOn, out List<int> subEntitiesIdx);
            ShotcreteGeometryNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new ShotcreteGeometryNode(UID, Name, origEntity, cleanEntity,
                                                         appliedOn, subEntitiesIdx, label, this.cad_project.GeomGraph, true);
                
            }));
            GeometryNode.SetEntityData(cleanEntity, newNode);
            newNode.Role = Role;
            foreach (Tuple<string, string> prop in appliedProperties)
            {
                if (stages.Contains(prop.Item1))
                {
                    newNode.ApplyProperty(
                        this.stages[prop.Item1],
                        prop.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : this.propertyData[prop.Item2]
                    );
                }
            }
            newNode.IsSelected = isSelected;
            
            return newNode;
        }

        //Load Borehole Nodes
        private CAD3DNode LoadBoreholeApplicationNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonNodeData(out string UID, out string Name, out string role,
                                             out parents, out children);

            BoreholeApplicationNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new BoreholeApplicationNode(UID, Name, new List<GeometryNode>(), (this.cad_project.GeomGraph as AlroRioGraph).borehole_container);
            }));
            // Set on the calling thread after ExecOnGUI, from the role stored in the header.
            newNode.Role = role;

            return newNode;
        }

        /// <summary>
        /// After the common node header come an external-divided flag, a selection flag and the
        /// applied borehole property ID. The property is found by a linear search of the project's
        /// borehole library, and the first match wins. With no match it stays null, and the node is
        /// still built and given that null property.
        /// </summary>
        private CAD3DNode LoadBoreholeNode(out List<string> parents, out List<string> children)
        {
            base.LoadCommonNodeData(out string UID, out string Name, out string role, out parents, out children);
            bool isExternalDivided = this._shCurrentNodeObject.ReadBoolean();
            bool isSelected = this._shCurrentNodeObject.ReadBoolean();

            // The stored selection is read so the stream stays aligned, then discarded, so
            // boreholes always load unselected.
            isSelected = false;

            string appliedUID = this._shCurrentNodeObject.ReadString();
            BoreholeData applied_borehole_prop = null;
            foreach (BoreholeData prop in (this.project as SolveTorProject).BoreholePropsLibrary)
            {
                if(prop.ID == appliedUID)
                {
                    applied_borehole_prop = prop;
                    break;
                }
            }

            BoreholeNode newNode = null;
            project.LongActionHandler.ExecOnGUI(new Action(delegate ()
            {
                newNode = new BoreholeNode(UID, applied_borehole_prop, (this.cad_project.GeomGraph as AlroRioGraph).borehole_container, true);
                CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
                // The role read from the header is replaced by the borehole role.
                newNode.Role = CAD3DGraph.BOREHOLE_ROLE;
                // One property covers every stage, unlike the per-stage pairs applied to geometry
                // nodes.
                newNode.ApplyPropertyForAllStages(applied_borehole_prop);
                newNode.IsSelected = isSelected;
            }));

            return newNode;
        }

        //Subs
        private Mesh ReadMesh(SerialHierarchicalObjectElement node)
        {
            SerialHierarchicalObjectElement nd = node.ReadObjectElement("Mesh");

            List<IndexTriangle> idxTriangles = null;
            var nd2 = nd.ReadObjectElement("IndexTriangle");
            if (nd2 != null)
            {
                int ntri = nd2.ReadInt32();
                idxTriangles = new List<IndexTriangle>(ntri);
                for (int i = 0; i < ntri; i++)
                {
                    int n1 = nd2.ReadInt32();
                    int n2 = nd2.ReadInt32();
                    int n3 = nd2.ReadInt32();
                    idxTriangles.Add(new IndexTriangle(n1, n2, n3));
                }
            }

            List<Point3D> pts = null;
            var nd3 = nd.ReadObjectElement("Point3D");
            if (nd3 != null)
            {
                int npt = nd3.ReadInt32();
                pts = new List<Point3D>(npt);
                for (int i = 0; i < npt; i++)
                {
                    Point3D v = ReadPoint3D(nd3);
                    pts.Add(v);
                }
            }

            // A mesh needs both triangles and points. If either child is missing, null is returned
            // even when the other was read.
            if (idxTriangles != null && pts != null)
            {
                return new Mesh(pts, idxTriangles);
            }
            return null;
        }

        /// <summary>
        /// Reads X, Y and Z as three doubles in that order. The order must match how the points
        /// were written.
        /// </summary>
        private static Point3D ReadPoint3D(SerialHierarchicalObjectElement node)
        {
            Point3D v = new Point3D();
            v.X = node.ReadDouble();
            v.Y = node.ReadDouble();
            v.Z = node.ReadDouble();
            return v;
        }
    }
}
