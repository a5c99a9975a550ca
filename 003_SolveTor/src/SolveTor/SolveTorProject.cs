/*
 * Holds the state of one project built on a joints-and-blocks geometry graph and wires that graph
 * to the property library, analysis settings, stages and computed results. The constructor builds
 * the graph, undo managers, stages, settings, seismic loading, result holders and lazily created
 * action providers in a fixed order. Each undoable action passes through DoPreActions and
 * DoPostActions, which read its Affects flags to invalidate results, append deletions of joint
 * trace and trimmed joint nodes, and drive joint mesh recomputation through one shared
 * recomputation manager. Filtered collection views over the single property library feed the
 * property panels, and nested proxy classes forward action-provider calls to the project and its
 * graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using JointGenerator;
using RFC;
using RFC.StageFactors;
using RFC.UserDefSupport;
using Color = System.Windows.Media.Color;

namespace SolveTor
{
    public partial class SolveTorProject : CAD3DProject, IAnalysisSettingsProvider, IBackgroundTaskFeedbackContainer,
        INotifyPropertyChanged, IPropertyProject, IMaterialsLibraryProvider, IPhreaticWaterProvider,
        IGeometrySettingsProvider
    {
        /// <summary>
        /// Shared by the pre-action and post-action mesh steps. It records, per action ID, which
        /// joints nodes had their meshes recomputed, so that the same nodes can be recomputed when
        /// that action ID comes through again.
        /// </summary>
        private JointsNodeMeshRecomputationManager _meshRecomputationManager =
            new JointsNodeMeshRecomputationManager();

        /// <summary>
        /// IDs of actions that already received a joint trace deletion pre-action. Checking this
        /// set before appending means a second pass over the same action never appends a second
        /// deletion.
        /// </summary>
        private HashSet<string> _jointsTraceUpdateActionTracker = new HashSet<string>();
        /// <summary>
        /// Same role as the set above, for the pre-action that deletes trimmed joints nodes when
        /// external geometry changes.
        /// </summary>
        private HashSet<string> _trimNodesDelExternalChangedActionTracker = new HashSet<string>();
        private SolveTorFunctionLibrary _functionLibrary;
        /// <summary>
        /// Reinitialised from numDisc and joint_rot_angle whenever either of those analysis
        /// settings changes.
        /// </summary>
        private JointInfoHelper jointInfoHelper = new JointInfoHelper();

        /// <summary>
        /// Builds the project in an order that later steps depend on: the graph exists before any
        /// stage is added, the analysis settings exist before the seismic defaults read their
        /// units, and the lazy proxies are created last, so no provider property may be read before
        /// the constructor ends. createDefaultProperties is true for a new project; when false, no
        /// first stage or seismic defaults are created here, and the flag is passed on to
        /// InitializeProperties.
        /// </summary>
        public SolveTorProject(string location, bool tempLoc, bool createDefaultProperties,
            ILongActionHandler longActionHandler, IDefaultsIO defaultsProvider, string tempTitle_ = "")
            : base(location, tempLoc, longActionHandler, tempTitle_)
        {
            // Starts empty; notifyAfterSave later sets it from the top of the undo stack.
            CleanActionID = "";
            excavation_material = new ExcavationMaterial(null);
            dummy_prop = new DummyProperty();
            PersistDocData = new PersistentSolveTorProjectData();

            AlroRioGraph = new AlroRioGraph(this, longActionHandler, new GeometrySettings());
            // Base-class code reads _geomGraph, so it must point at the same instance as
            // AlroRioGraph; RemovePropertyData below uses GeomGraph and relies on this.
            _geomGraph = AlroRioGraph;
            AlroRioGraph.PropertyChangedExtended += OnGeometryNodeAppliedPropertyChanged;
            // Selection in the display works at the geometry-node level.
            _geomGraph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.GeometryNode;

            // Returned by CurrentUndoRedoManager while a temporary geometry operation runs with
            // undo/redo disabled, so actions in that mode go to a manager other than the
            // project's.
            EmptyUndoRedoManager = new UndoRedoManager(this);

            // A new project starts with one stage named Stage 1.
            if (createDefaultProperties)
                addStage(new Stage("Stage 1"));

            // Any change to the stage collection raises NumStages through OnStagesChanged.
            PreviewStageCollectionChange += OnPreviewStagesChange;
            ((INotifyCollectionChanged)Stages).CollectionChanged += OnStagesChanged;

            _analysisSetting = new AnalysisSettings(base.Units, "SolveTorProjectSettingsDefaults.txt", true);
            defaultsProvider.ReadDefaults(this, _analysisSetting);
            // The handler is attached only after ReadDefaults, so values set while reading
            // defaults do not reach analysisSetting_PropertyChanged.
            _analysisSetting.PropertyChanged += analysisSetting_PropertyChanged;

            _lastFileSaveTime = DateTime.Now;
            _functionLibrary = new SolveTorFunctionLibrary();

            // The seismic defaults read the units of the settings created above, which is why the
            // settings are created first.
            SeismicLoad = new JointBlockSeismicLoading(this);
            if (createDefaultProperties)
                SeismicLoad.restoreDefaults(_analysisSetting.Units);

            InitializeProperties(createDefaultProperties);

            // The combined-block holder is built on the unit-block holder, so the unit results
            // must exist first; computedResults later selects one of these three.
            unitBlocksComputedResults = new UnitBlocksComputedResults();
            combinedBlocksComputedResults = new CombinedBlocksComputedResults(unitBlocksComputedResults);
            allComputedResults = new AllComputedResults(this);

            // A null or empty temporary directory gives a path made of a single backslash.
            string tempDirectory = TemporaryPersistence.getTemporaryDirectory();
            TempFiles = new TemporaryFiles((string.IsNullOrEmpty(tempDirectory) ? "" : tempDirectory) + "\\");

            // Assigns the Lazy fields that every provider property reads; until this runs those
            // fields are null.
            CreateLazyProxies();
        }

        #region ComputedResultsTypeOperations

        /// <summary>
        /// Selects which result holder computedResults returns.
        /// </summary>
        public enum ActiveResultType
        {
            UnitBlocks,
            CombinedBlocks,

            Both
        }

        /// <summary>
        /// Defaults to UnitBlocks, the first enum value, until UpdateComputedResultsType changes
        /// it.
        /// </summary>
        public ActiveResultType resultType;

        public void UpdateComputedResultsType(ActiveResultType newType)
        {
            resultType = newType;
        }

        /// <summary>
        /// Set when an action invalidates results or when TryRefreshResults succeeds, and cleared
        /// by DoPostActions right after it raises ResultsRefreshed.
        /// </summary>
        private bool _resultsRefreshed;
        public readonly UnitBlocksComputedResults unitBlocksComputedResults;
        public readonly CombinedBlocksComputedResults combinedBlocksComputedResults;
        public readonly AllComputedResults allComputedResults;

        /// <summary>
        /// Any value other than UnitBlocks or CombinedBlocks, including Both, falls through to
        /// allComputedResults.
        /// </summary>
        public StagedComputedResultsBase computedResults
        {
            get
            {
                if (resultType == ActiveResultType.UnitBlocks)
                    return unitBlocksComputedResults;
                if (resultType == ActiveResultType.CombinedBlocks)
                    return combinedBlocksComputedResults;
                return allComputedResults;
            }
        }

        #endregion //ComputedResultsTypeOperations

        #region ResultSerialization

        /// <summary>
        /// Writes unit-block and combined-block results into the same location; allComputedResults
        /// is not saved separately here. Returns true once both saves have returned.
        /// </summary>
        public bool SaveAllComputedResultFiles(string location)
        {
            unitBlocksComputedResults.ResultsSave(location);
            combinedBlocksComputedResults.ResultsSave(location);
            return true;
        }


        /// <summary>
        /// Loads unit-block results first and fails only if they fail; a combined-block failure is
        /// appended to the warning but loading still succeeds. Afterwards, if no stage reports
        /// block engine results, the results node is removed from the graph. The jointInfoHelper
        /// parameter hides the field of the same name, so the caller's helper is the one passed on.
        /// </summary>
        public bool LoadAllComputedResultFiles(string location, bool isSuccessiveFailure, out string warning, 
            List<JointSurfaceGeometryNode> userJointNodes, List<MeasuredJointsNode> measuredJointNodes, List<SyntheticJointsNode> syntheticJointNodes, JointInfoHelper jointInfoHelper)
        {
            warning = "";
            // On failure, warning holds the unit-block message and the combined results are not
            // attempted.
            if (!unitBlocksComputedResults.ResultsLoad(location, isSuccessiveFailure, out warning, userJointNodes, measuredJointNodes, syntheticJointNodes, jointInfoHelper))
                return false;

            string niWarning;
            // Only the combined-block warning text is appended; its failure does not change the
            // return value.
            if (!combinedBlocksComputedResults.ResultsLoad(location, isSuccessiveFailure, out niWarning))
                warning += niWarning;

            bool resultsNodeNeeded = false;
            // Null stagedResults is treated like a run with no stage results, so the results node
            // is deleted below.
            if (unitBlocksComputedResults.stagedResults != null)
            {
                foreach (var stageResult in unitBlocksComputedResults.stagedResults)
                {
                    if (!stageResult.BlockEngineResultsAvailable)
                        continue;

                    resultsNodeNeeded = true;
                    break;
                }
            }

            // The && short-circuits, so DeleteResultsNodeIfPresent runs only when no stage needs
            // the node, and visibility is updated only when a node was actually removed.
            if (!resultsNodeNeeded && AlroRioGraph.DeleteResultsNodeIfPresent())
                AlroRioGraph.doResultsVisibilityChanges(true);
            return true;
        }

        #endregion // ResultSerialization

        public bool IsTempComputeSaved { get; set; }

        public string TempBaseFile { get; set; }



        #region IBackgroundTaskFeedbackContainer Members

        /// <summary>
        /// The localised name of the current background task
        /// </summary>
        string IBackgroundTaskFeedbackContainer.BackGroundTaskName
        {
            // Each explicit interface member here forwards to the class property of the same name.
            get => BackGroundTaskName;

            set => BackGroundTaskName = value;
        }


        /// <summary>
        /// The progress of the current background action
        /// </summary> 
        int IBackgroundTaskFeedbackContainer.BackGroundTaskProgress
        {
            get => BackGroundTaskProgress;

            set => BackGroundTaskProgress = value;
        }


        /// <summary>
        /// further information for the current background task
        /// </summary>
        string IBackgroundTaskFeedbackContainer.BackGroundTaskInformation
        {
            get => BackGroundTaskInformation;

            set => BackGroundTaskInformation = value;
        }


        #endregion

        #region Public Members 

        #region Serialization

        /// <summary>
        /// Created in the constructor; only code in this class can replace it.
        /// </summary>
        public PersistentSolveTorProjectData PersistDocData { get; private set; }

        public bool ImportingOtherProject { get; set; }

        #endregion //Serialization

        #endregion
        #region old project file only

        /// <summary>
        /// After the base save, records the ID of the top undo action as CleanActionID, or an empty
        /// string when the undo stack is empty, the same empty value set in the constructor.
        /// </summary>
        public override void notifyAfterSave()
        {
            base.notifyAfterSave();

            int undoStackCount = UndoRedoManager.UndoStack.Count;
            if (undoStackCount == 0)
                CleanActionID = "";
            else
                CleanActionID = UndoRedoManager.UndoStack[undoStackCount - 1].ID;
        }

        /// <summary>
        /// After loading, wakes the seismic loading and each geometry node's Sub that exists,
        /// refreshes the used-properties view so its filter is re-run against the loaded graph, and
        /// calls KeepAlive(1000) on the long action handler.
        /// </summary>
        public override void notifyAfterLoad(out string log)
        {
            base.notifyAfterLoad(out log);
            SeismicLoad.IsDormant = false;

            _usedProperties.Refresh();

            foreach (GeometryNode gn in GeomGraph.GeometryNodes)
            {
                if (gn.Sub != null)
                    gn.Sub.IsDormant = false;
            }
            LongActionHandler.KeepAlive(1000);
        }

        #endregion // old project file only

        #region SolveTor
        #region file-specific

        public AlroRioGraph AlroRioGraph { get; private set; }

        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }

        /// <summary>
        /// While ActiveOperation is anything other than "Idle", actions go to the temporary
        /// geometry's own manager, or to the empty manager when DisableUndoRedoForTempGeomOperation
        /// is set. Only in the Idle state does the project's own manager receive them.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            get
            {
                if (ActiveOperation != "Idle")
                    return DisableUndoRedoForTempGeomOperation
                        ? EmptyUndoRedoManager
                        : AlroRioGraph.TemporaryGeom.UndoRedoManager;
                else return UndoRedoManager;
            }
        }

        /// <summary>
        /// Raised by DoPreActions for result-invalidating actions and by RaiseActionAffectsResults.
        /// </summary>
        public event Action ActionAffectsResults;

        public void RaiseActionAffectsResults()
        {
            ActionAffectsResults?.Invoke();
        }

        /// <summary>
        /// Runs before an action executes. An action without a Results key is ignored entirely, so
        /// the joint trace, external-change and mesh branches below run only for actions that carry
        /// that key, whatever its value. Example: an action with Results=false and an External key
        /// skips invalidation, still gets joint trace and trimmed-node deletions appended, then
        /// returns before the mesh step.
        /// </summary>
        public override void DoPreActions(UndoableAction action)
        {
            if (!action.Affects.ContainsKey("Results"))
                return;

            // && binds tighter than ||, so a true Results flag, or any of the three bolt
            // import/edit action types even with Results false, invalidates results: listeners are
            // notified, _resultsRefreshed is set for DoPostActions, and compute validity is set to
            // No.
            if (action.Affects.ContainsKey("Results") && action.Affects["Results"] ||
                action is EditSingleImportedBoltsAction ||
                action is AddImportedBoltsAction ||
                action is ImportBoltsAction)
            {
                ActionAffectsResults?.Invoke();
                _resultsRefreshed = true;
                UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.No);
            }

            // The joint trace flag must be true, but the mere presence of the External key
            // triggers trace deletion whatever its value.
            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_TRACES) &&
                action.Affects[JointAffects.AFFECTS_JOINT_TRACES] ||
                action.Affects.ContainsKey("External"))
                DeleteJointTraceOnExternalOrJointsChanged(action);

            // External changes also delete trimmed joints nodes and return, so the mesh pre-signal
            // is skipped for them.
            if (action.Affects.ContainsKey("External"))
            {
                DeleteTrimJointsOnExternalChanged(action);
                return;
            }

            // Registers the mesh manager with the joints nodes before the action changes them, so
            // DoPostActions can recompute their meshes afterwards.
            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS) &&
                action.Affects[JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS])
                SignalJointsMeshRecomputePreAction(action.ID);
        }

        /// <summary>
        /// Registers the recomputation manager with every joints node able to recompute meshes, but
        /// only the first time an action ID is seen; for an ID the manager already holds, the nodes
        /// are left as they are. Nothing happens when the graph is null or holds no such nodes.
        /// </summary>
        public void SignalJointsMeshRecomputePreAction(string actionID)
        {
            var jointNodesCanRecomputeMeshes = GeomGraph?.GeometryNodes.OfType<IJointsNodeCanRecomputeMeshInterface>();

            if (jointNodesCanRecomputeMeshes != null && jointNodesCanRecomputeMeshes.Any() &&
                !MeshRecomputationManager.ActionExists(actionID))
                foreach (var jointsNode in jointNodesCanRecomputeMeshes)
                    jointsNode.RegisterDataRepositoryIfAbsent(MeshRecomputationManager);
        }

        /// <summary>
        /// Appends, at most once per action ID, an action deleting every JointTraceNode in the
        /// graph to the parent's pre-actions, so the deletion is carried inside the parent action.
        /// The delete action is built even when the graph holds no trace nodes.
        /// </summary>
        public void DeleteJointTraceOnExternalOrJointsChanged(UndoableAction parentAction)
        {
            if (!JointsTraceUpdateActionTracker.Contains(parentAction.ID))
            {
                JointsTraceUpdateActionTracker.Add(parentAction.ID);
                var jointTraceNodes = AlroRioGraph.Nodes.Where(x => x is JointTraceNode).Cast<JointTraceNode>()
                    .ToList();
                var deleteJointTraceAction = AlroRioGraph.DeleteMultipleNodesAction(jointTraceNodes);
                parentAction.PreActions.Add(deleteJointTraceAction);
            }
        }

        /// <summary>
        /// Same pattern as the method above for every node implementing
        /// IJointsTrimmedNodeInterface, guarded by its own per-action ID set.
        /// </summary>
        public void DeleteTrimJointsOnExternalChanged(UndoableAction parentAction)
        {
            if (!TrimNodesDelExternalChangedActionTracker.Contains(parentAction.ID))
            {
                TrimNodesDelExternalChangedActionTracker.Add(parentAction.ID);
                var trimJointsNodes = AlroRioGraph.Nodes.Where(x => x is JointBlock_Model.IJointsTrimmedNodeInterface)
                    .Cast<GeometryNode>().ToList();
                var deleteTrimJointsAction = AlroRioGraph.DeleteMultipleNodesAction(trimJointsNodes);
                parentAction.PreActions.Add(deleteTrimJointsAction);
            }
        }

        /// <summary>
        /// When the manager already knows the action ID, nodes recorded as updated under it
        /// recompute through MeshComputationOnUndoRedo and get their child references updated,
        /// while other measured joints nodes only refresh colouring data. Otherwise the ID is
        /// recorded, each node known to the manager tries TryMeshRecomputationOnDo, and only nodes
        /// that report an update are stored under the ID. Example: on the first run of action A, N1
        /// updates and N2 does not; A then stores N1 only, and a later run of A recomputes N1 and
        /// recolours N2.
        /// </summary>
        public void SignalJointsMeshRecomputePostAction(UndoableAction action)
        {
            var actionID = action.ID;
            var jointNodesCanRecomputeMeshes = GeomGraph?.GeometryNodes.OfType<IJointsNodeCanRecomputeMeshInterface>();

            if (MeshRecomputationManager.ActionExists(actionID))
            {
                var updatedNodesInAction = MeshRecomputationManager.GetPreviouslyUpdatedNodesInCurrentAction(actionID);
                if (jointNodesCanRecomputeMeshes != null && jointNodesCanRecomputeMeshes.Any())
                    foreach (var jointsNode in jointNodesCanRecomputeMeshes)
                        if (updatedNodesInAction != null && updatedNodesInAction.ContainsKey(jointsNode.nodeID))
                        {
                            jointsNode.MeshComputationOnUndoRedo(MeshRecomputationManager);
                            MeshRecomputationManager.UpdateChildNodeReference(actionID, jointsNode,
                                AlroRioGraph);
                        }
                        else
                        {
                            if (jointsNode is MeasuredJointsNode)
                                ((MeasuredJointsNode)jointsNode).UpdateJointDataForRecoloring();
                        }
            }
            else
            {
                MeshRecomputationManager.AddNewAction(actionID);
                foreach (var jointsNode in jointNodesCanRecomputeMeshes)
                    if (MeshRecomputationManager.NodeExists(jointsNode.nodeID))
                    {
                        var nodeUpdated = jointsNode.TryMeshRecomputationOnDo(MeshRecomputationManager);
                        if (nodeUpdated)
                        {
                            MeshRecomputationManager.AddUpdatedNodeIDInAction(actionID, jointsNode.nodeID);
                            MeshRecomputationManager.UpdateChildNodeReference(actionID, jointsNode,
                                AlroRioGraph);
                        }
                        else
                        {
                            if (jointsNode is MeasuredJointsNode)
                                ((MeasuredJointsNode)jointsNode).UpdateJointDataForRecoloring();
                        }
                    }
            }

            // Runs in both branches, after all recomputation, so only leaf joints nodes stay
            // visible.
            JointsVisibilityUtility.HideNonLeafJointsNodes(GeomGraph);
        }

        public JointsNodeMeshRecomputationManager MeshRecomputationManager => _meshRecomputationManager;

        public HashSet<string> JointsTraceUpdateActionTracker => _jointsTraceUpdateActionTracker;

        public HashSet<string> TrimNodesDelExternalChangedActionTracker => _trimNodesDelExternalChangedActionTracker;

        /// <summary>
        /// Runs after an action and, like DoPreActions, ignores actions without a Results key. A
        /// pending _resultsRefreshed flag is consumed and announced once as ResultsRefreshed; then
        /// the joint overlay and mesh steps run when their flags are true, and derived nodes are
        /// asked to re-inherit for every action that gets this far.
        /// </summary>
        public override void DoPostActions(UndoableAction action)
        {
            if (!action.Affects.ContainsKey("Results"))
                return;

            if (_resultsRefreshed)
            {
                _resultsRefreshed = false;
                RaisePropertyChanged("ResultsRefreshed");
            }

            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_OVERLAY) &&
                action.Affects[JointAffects.AFFECTS_JOINT_OVERLAY])
                SignalJointOverlayTableUpdate();

            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS) &&
                action.Affects[JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS])
                SignalJointsMeshRecomputePostAction(action);

            TryInheritForAllDerivedNodes();
        }

        private AnalysisSettings _analysisSetting;

        /// <summary>
        /// Only a change to joint_rot_angle or numDisc reinitialises the joint geometry operations,
        /// always with the current values of both settings.
        /// </summary>
        private void analysisSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "joint_rot_angle" || e.PropertyName == "numDisc")
                jointInfoHelper.InitializeJointGeometryOperations(
                    AnalysisSetting.numDisc,
                    AnalysisSetting.joint_rot_angle
                );
        }

        /// <summary>
        /// Same instance that GetFunctionLibrary returns to the base class.
        /// </summary>
        public SolveTorFunctionLibrary functionLibrary => _functionLibrary;

        public override FunctionLibrary GetFunctionLibrary()
        {
            return _functionLibrary;
        }

        /// <summary>
        /// Raises the material, joint and bolt overlay updates; the seismic overlay is raised only
        /// through SignalSeismicOverlayUpdate.
        /// </summary>
        public override void SignalOverlayTableUpdates()
        {
            SignalMaterialOverlayTableUpdate();
            SignalJointOverlayTableUpdate();
            SignalBoltOverlayTableUpdate();
        }

        /// <summary>
        /// Property names passed to RaisePropertyChanged; listeners tell the overlay updates apart
        /// by comparing against these strings.
        /// </summary>
        public static string SeismicOverlayUpdate = "SeismicOverlayUpdate";
        public static string JointOverlayUpdate = "JointOverlayUpdate";
        public static string BoltOverlayUpdate = "BoltOverlayUpdate";
        public static string MaterialOverlayUpdate = "MaterialOverlayUpdate";
        public static string JointTraceUpdate = "JointTraceUpdate";

        public void SignalSeismicOverlayUpdate()
        {
            RaisePropertyChanged(SeismicOverlayUpdate);
        }

        public void SignalJointOverlayTableUpdate()
        {
            RaisePropertyChanged(JointOverlayUpdate);
        }

        public void SignalBoltOverlayTableUpdate()
        {
            RaisePropertyChanged(BoltOverlayUpdate);
        }
        public void SignalMaterialOverlayTableUpdate()
        {
            RaisePropertyChanged(MaterialOverlayUpdate);
        }

        #endregion

        #region material

        /// <summary>
        /// Geometry in this project may take only the construction role or "Geology".
        /// </summary>
        public override List<string> GetApplicableRoles()
        {
            return new List<string> { CAD3DGraph.CONSTRUCTION_ROLE, "Geology" };
        }

        /// <summary>
        /// No special layers apply to cutting planes in this project.
        /// </summary>
        public override List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            return new List<string>();
        }

        /// <summary>
        /// Decides whether gn's material at stage s differs from the previous stage; the first
        /// stage always counts as changed. A null property or the project's excavated material
        /// object counts as excavated. Excavated at both stages gives false, a switch between
        /// excavated and not gives true, and otherwise the MaterialData IDs are compared. Example:
        /// material M at stage 1 then excavated at stage 2 gives true for stage 2; excavated at
        /// stages 2 and 3 gives false for stage 3.
        /// </summary>
        public static bool HasMaterialChanged(GeometryNode gn, Stage s, IStagedProject project)
        {
            Stage initialStage = project.Stages.First();
            if (s == initialStage)
                return true;

            StageDictionary<PropertyData> sd = gn.AppliedProperties;
            Stage prevStage = project.previous(s);
            PropertyData cProp = sd[s];
            PropertyData pProp = sd[prevStage];
            bool isExcavatedAtCurStage = cProp == null || cProp == project.ExcavatedMaterialOb();
            bool isExcavatedAtPrevStage = pProp == null || pProp == project.ExcavatedMaterialOb();

            if (isExcavatedAtPrevStage && !isExcavatedAtCurStage)
                return true;

            if (isExcavatedAtPrevStage && isExcavatedAtCurStage)
                return false;

            if (!isExcavatedAtPrevStage && isExcavatedAtCurStage)
                return true;

            //both are not excavated material

            MaterialData curMD = cProp as MaterialData;
            MaterialData preMD = pProp as MaterialData;

            // Compares IDs, not instances, so two objects with the same ID count as unchanged.
            if (curMD.ID != preMD.ID)
                return true;
            return false;
        }

        /// <summary>
        /// Compares by reference the property each geometry node has at stage s with prop,
        /// returning true at the first match.
        /// </summary>
        public override bool IsMaterialUsed(PropertyData prop, Stage s)
        {
            foreach (GeometryNode gn in AlroRioGraph.GeometryNodes)
                if (gn.AppliedProperties[s] == prop)
                    return true;
            return false;
        }

        /// <summary>
        /// Adds data only when its ID is not yet in the library, and returns true only in that
        /// case. Before adding, a MaterialData becomes the graph default when no material exists
        /// yet, or when the current default is not a MaterialData or is derived. Example: with only
        /// the derived "Derive" as default, adding "Material 1" makes it the default; a second
        /// material added afterwards leaves the default unchanged.
        /// </summary>
        public override bool AddPropertyData(PropertyData data)
        {
            bool wasAdded = false;
            if (!_propertyLibrary.Contains((data.ID)))
            {
                if (_propertyLibrary.OfType<MaterialData>().Count() == 0)
                {
                    //The first material added becomes the default property
                    if (data is MaterialData)
                    {
                        AlroRioGraph.DefaultPropertyData = data;
                    }
                }
                else
                {
                    //Replace the default property when it is not a material or is the excavation material
                    if (!(AlroRioGraph.GetCurrentDefaultProperty() is MaterialData mat) ||
                        mat.isDerivedMaterial)
                    {
                        if (data is MaterialData)
                        {
                            AlroRioGraph.DefaultPropertyData = data;
                        }
                    }
                }

                _propertyLibrary.Add(data);
                // Listeners get a PropertyLibrary change and every filtered view is refreshed, so
                // the panels show the new entry.
                base.RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary, null);

                RefreshAllPropertyLibraries();

                wasAdded = true;
            }

            return wasAdded;
        }

        /// <summary>
        /// Removes every non-derived material and keeps derived materials and all other property
        /// types. Items are gathered first and removed in a second loop, so the library is not
        /// modified inside its own foreach. Returns true in every case.
        /// </summary>
        public override bool FlushPropertyData()
        {
            List<PropertyData> removeProperties = new List<PropertyData>();

            // Removing all material data except excavated material data from _propertyLibrary that will be flush
            foreach (PropertyData property in _propertyLibrary)
            {
                if (property is MaterialData && (property as MaterialData).isDerivedMaterial == false)
                {
                    removeProperties.Add(property);
                }
            }

            foreach (var prop in removeProperties)
                _propertyLibrary.Remove(prop);

            base.RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary, null);

            RefreshAllPropertyLibraries();

            return true;
        }

        //Ensure that the default property stays a non-excavation material after removal
        public override bool RemovePropertyData(PropertyData data)
        {
            // When the removed property was the current default, the first remaining non-derived
            // material becomes the new default, or null when none remains. Nothing changes when
            // removal failed or no default is set.
            bool wasRemoved = base.RemovePropertyData(data);

            if (wasRemoved && GeomGraph.GetCurrentDefaultProperty() != null &&
                (data.ID == GeomGraph.GetCurrentDefaultProperty().ID))
            {
                GeomGraph.DefaultPropertyData =
                    base.PropertyLibrary.FirstOrDefault(p => p is MaterialData &&
                                                             (p as MaterialData).isDerivedMaterial == false);
            }

            return wasRemoved;
        }


        #endregion // material

        #region property library

        /// <summary>
        /// Backing sources for the filtered views below; each is set up by InitPropDataLib over
        /// base.PropertyLibrary.
        /// </summary>
        private CollectionViewSource _usedPropertiesViewSource;
        private CollectionViewSource _materialsViewSource;
        private CollectionViewSource _shotcretePropertyViewSource;
        private CollectionViewSource _jointPropertyViewSource;
        private CollectionViewSource _syntheticJointPropertyViewSource;
        private CollectionViewSource _boltPropertyViewSource;
        private CollectionViewSource _sectionDataViewSource;
        private CollectionViewSource _waterSurfaceByLocationPropsViewSource;
        private CollectionViewSource _pwpPointSetPropsViewSource;
        private CollectionViewSource _boreholePropsViewSource;

        public ICollectionView MaterialsLibrary { get; private set; }

        public ICollectionView ShotcretePropertiesLibrary { get; private set; }

        public ICollectionView JointPropertiesLibrary { get; private set; }
        public ICollectionView SyntheticJointPropertiesLibrary { get; private set; }
        public ICollectionView BoltPropertiesLibrary { get; private set; }

        public ICollectionView SectionDataLibrary { get; private set; }
        public ICollectionView WaterByLocationPropsLibrary { get; private set; }
        public ICollectionView PWPPointSetPropsLibrary { get; private set; }
        public ICollectionView BoreholePropsLibrary { get; private set; }

        /// <summary>
        /// Builds one filtered view per property kind over the same property library. collView is
        /// reused as a ref slot: each InitPropDataLib call replaces it, so each result must be
        /// stored in its property before the next call. Materials use the predicate below; the
        /// other views filter by type.
        /// </summary>
        protected override void InitializeAllPropertyLibraries()
        {
            ICollectionView collView = null;

            //Ensure to skip the Derived Materials while getting the Filtered list of materials from Property library
            Predicate<object> skipDerivedMaterial = delegate (object p)
            {
                // True only for a MaterialData whose isDerivedMaterial is false; every other
                // property type is rejected, which keeps the excavated material out of the
                // Material panel.
                bool value = p is MaterialData;
                if (value && (p as MaterialData).isDerivedMaterial)
                    value = false;
                return value;
            };

            //Create a seperate filtered material list to display in Material Panel, skip the Excavated(Derived) materials
            InitPropDataLib(base.PropertyLibrary, ref _materialsViewSource, ref collView, skipDerivedMaterial);
            MaterialsLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _shotcretePropertyViewSource, ref collView,
                typeof(ShotcreteData));
            ShotcretePropertiesLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _jointPropertyViewSource, ref collView, typeof(JointData));
            JointPropertiesLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _syntheticJointPropertyViewSource, ref collView,
                typeof(SyntheticJointData));
            SyntheticJointPropertiesLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _boltPropertyViewSource, ref collView, typeof(BlockJointBoltData));
            BoltPropertiesLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _sectionDataViewSource, ref collView, typeof(SectionData));
            SectionDataLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _pwpPointSetPropsViewSource, ref collView, typeof(PWPPointSetData));
            PWPPointSetPropsLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _waterSurfaceByLocationPropsViewSource, ref collView,
                typeof(WaterSurfaceByLocationData), false);
            WaterByLocationPropsLibrary = collView;

            InitPropDataLib(base.PropertyLibrary, ref _boreholePropsViewSource, ref collView, typeof(BoreholeData));
            BoreholePropsLibrary = collView;
        }

        /// <summary>
        /// True when any stage of any geometry node holds a property whose ID equals sjd.ID; null
        /// stage entries are skipped.
        /// </summary>
        private static bool IsSyntheticJointDataInUse(SyntheticJointData sjd, CAD3DGraph GeomGraph)
        {
            foreach (var node in GeomGraph.GeometryNodes)
            {
                if (node.AppliedProperties.OrderedValues().Any(prop => prop != null && sjd.ID.Equals(prop.ID)))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Builds the used-properties view over the whole property library, with a filter that
        /// keeps a property only while something in the graph refers to it. It reads
        /// SyntheticJointPropertiesLibrary, so InitializeAllPropertyLibraries must have run first.
        /// The filter runs again whenever the view is refreshed, as in notifyAfterLoad.
        /// </summary>
        protected override void InitializeUsedPropertyLibrary()
        {
            // OfType is lazy, so the filter below re-reads the current synthetic joint data on
            // each evaluation rather than a snapshot taken here.
            var synJointDataList = SyntheticJointPropertiesLibrary.SourceCollection.OfType<SyntheticJointData>();
            _usedPropertiesViewSource = new CollectionViewSource();
            _usedPropertiesViewSource.Source = base.PropertyLibrary;
            base._usedProperties = _usedPropertiesViewSource.View;

            base._usedProperties.Filter = delegate (object p)
            {
                // Per node, a property counts as used when a JointData is named by a measured
                // joints node whose shear model uses joint properties or by a synthetic joints
                // node, when a ShotcreteData is named by a shotcrete node's ShotcreteConditions,
                // or when its ID matches a property applied to the node at any stage.
                if (p is PropertyData)
                {
                    //for material
                    foreach (GeometryNode gn in GeomGraph.GeometryNodes)
                    {
                        //for joint data of joint measured data
                        if (p is JointData mpd)
                        {
                            if (gn is MeasuredJointsNode mjn)
                            {
                                // The ?. makes a null measuredJointData compare unequal, so such
                                // nodes skip the loop.
                                if (mjn.measuredJointData?.shearModelOption ==
                                    MeasuredJointData.ShearModelOption.USE_JOINT_PROPERTIES)
                                    foreach (var jointData in mjn.measuredJointData.individualMeasuredJoints)
                                        if (jointData.JointPropID == mpd.ID)
                                            return true;
                            }
                            else if (gn is SyntheticJointsNode sjn)
                            {
                                if (sjn.SyntheticJointData?.JointPropertyID == mpd.ID)
                                    return true;
                            }
                        }

                        //for shotcrete data of shotcrete property
                        if (p is ShotcreteData spd)
                            if (gn is ShotcreteGeometryNode sgn)
                            {
                                var sc = sgn.AppliedProperties.GetFirstOfType<ShotcreteConditions>();
                                if (sc != null && sc.ShotcretePropertyID == spd.ID)
                                    return true;
                            }

                        if (gn.AppliedProperties.OrderedValues().Any(prop => prop != null && ((PropertyData)p).ID.Equals(prop.ID)))
                            return true;
                    }

                    // for manufactured joint
                    if (p is JointData jd)
                        foreach (SyntheticJointData sjd in synJointDataList)
                        {
                            if (sjd.JointPropertyID == jd.ID && IsSyntheticJointDataInUse(sjd, GeomGraph))
                                return true;
                        }
                }

                // Objects that are not PropertyData, and properties matched by none of the checks
                // above, are filtered out.
                return false;
            };
        }

        /// <summary>
        /// For a new project, fills the library with a fixed set: a white derived material named
        /// "Derive", three materials, one each of shotcrete, joint, bolt and synthetic joint
        /// properties, and a borehole water table. Items go straight into _propertyLibrary,
        /// bypassing AddPropertyData, so defaults are set here by hand: first the derived material,
        /// then Material 1, which is the default when the method ends.
        /// </summary>
        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            if (createDefaultProperties)
            {
                //Create 3 default material data
                var excavationColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
                var excavationMaterial = new MaterialData(this, "Derive", excavationColor);
                excavationMaterial.restoreDefaults(GetUnits());
                excavationMaterial.isDerivedMaterial = true;
                _propertyLibrary.Add(excavationMaterial);
                // Set excavated material as default material data

                AlroRioGraph.DefaultPropertyData = excavationMaterial;

                // Each of Material 1 to 3 gets a colour computed from index 0, 1 or 2 and the
                // material colour constants.
                for (int i = 0; i < 3; i++)
                {
                    var defColor = PropertyList.getDefaultPropertyColor(
                        i,
                        MaterialData.DEFAULT_COLOURS,
                        MaterialData.BLEND_MAX_FACTOR,
                        MaterialData.BLEND_STEP_SIZE);

                    //Create a new material data
                    var weakJointMaterial = new MaterialData(this, $"Material {i + 1}", defColor);
                    weakJointMaterial.restoreDefaults(AnalysisSetting.Units);
                    _propertyLibrary.Add(weakJointMaterial);
                    // Set material as default material data
                    if (i == 0)
                        AlroRioGraph.DefaultPropertyData = weakJointMaterial;
                }


                var shotCreteColor = PropertyList.getDefaultPropertyColor(0, ShotcreteData.DEFAULT_COLOURS,
                    ShotcreteData.BLEND_MAX_FACTOR, ShotcreteData.BLEND_STEP_SIZE);

                var shotcreteData = new ShotcreteData("Shotcrete Property 1", shotCreteColor, this);
                shotcreteData.restoreDefaults(AnalysisSetting.Units);
                _propertyLibrary.Add(shotcreteData);


                // The joint colour uses the JointData palette with the InterfaceData blend
                // constants.
                var defJptColor = PropertyList.getDefaultPropertyColor(0, JointData.DEFAULT_COLOURS,
                    InterfaceData.BLEND_MAX_FACTOR, InterfaceData.BLEND_STEP_SIZE);

                var jointData = new JointData(this, "Joint Property 1", defJptColor);
                jointData.restoreDefaults(AnalysisSetting.Units);
                _propertyLibrary.Add(jointData);

                var boltColor = PropertyList.getDefaultPropertyColor(0, BoltDataLE.DEFAULT_COLOURS,
                    BoltDataLE.BLEND_MAX_FACTOR, BoltDataLE.BLEND_STEP_SIZE);

                var blockJointBoltData = new BlockJointBoltData(this, "Bolt Property 1", boltColor);
                blockJointBoltData.restoreDefaults(AnalysisSetting.Units);
                _propertyLibrary.Add(blockJointBoltData);

                //Create a default Synthetic Joint Property
                var syntheticJointColor = PropertyList.getDefaultPropertyColor(0,
                    SyntheticJointData.DEFAULT_COLOURS,
                    SyntheticJointData.BLEND_MAX_FACTOR,
                    SyntheticJointData.BLEND_STEP_SIZE);
                var syntheticJointData = new SyntheticJointData(this,
                    $"{SyntheticJointData.PROPERTY_TYPE_STRING} 1", syntheticJointColor);
                syntheticJointData.restoreDefaults(AnalysisSetting.Units);
                _propertyLibrary.Add(syntheticJointData);

                // default borehole water table
                var boreholeWater =
                    new WaterSurfaceData("Borehole Water Table", WaterSurfaceData.getDefaultColor(),
                        CAD3DGraph.WATERTABLE_ROLE);
                boreholeWater.is_borehole_setting = true;
                _propertyLibrary.Add(boreholeWater);
                AlroRioGraph.borehole_water_settings = boreholeWater;
            }
        }

        /// <summary>
        /// Re-runs the filter of each type view so it reflects the library's current contents; the
        /// used-properties view is not refreshed here.
        /// </summary>
        protected override void RefreshAllPropertyLibraries()
        {
            MaterialsLibrary.Refresh();
            ShotcretePropertiesLibrary.Refresh();
            JointPropertiesLibrary.Refresh();
            SyntheticJointPropertiesLibrary.Refresh();
            BoltPropertiesLibrary.Refresh();
            SectionDataLibrary.Refresh();
            WaterByLocationPropsLibrary.Refresh();
            PWPPointSetPropsLibrary.Refresh();
            BoreholePropsLibrary.Refresh();
        }

        /// <summary>
        /// One full name per stage, in stage order, built with the given units.
        /// </summary>
        public List<string> GetFullNameStageList(Units units)
        {
            List<string> infactList = new List<string>();
            foreach (Stage s in Stages)
                infactList.Add(s.GetFullName(units, false));

            return infactList;
        }

        #endregion

        #region stage

        public void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// NumStages is raised for every kind of collection change.
        /// </summary>
        public void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged("NumStages");
        }

        #region 3DCAD interface

        /// <summary>
        /// Returns the first material in MaterialsLibrary, in the view's order, which excludes
        /// derived materials; null if the view holds none. This need not be the graph's default
        /// property.
        /// </summary>
        public MaterialData DefaultMaterial()
        {
            foreach (var m in MaterialsLibrary)
            {
                if (m is MaterialData defaultMaterial)
                    return defaultMaterial;
            }

            return null;
        }

        #endregion

        #endregion //stage

        #region phreatic water

        /// <summary>
        /// Null until AnalysisSetting has been assigned in the constructor.
        /// </summary>
        public override Units GetUnits()
        {
            return AnalysisSetting?.Units;
        }

        /// <summary>
        /// This handler and the one below both raise isTimeOn, for a change of Method or of
        /// is_dynamic_on respectively.
        /// </summary>
        public void OnGWSettingMethodChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("Method"))
                RaisePropertyChanged("isTimeOn");
        }

        public void OnDynamicSettingEnabledChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("is_dynamic_on"))
                RaisePropertyChanged("isTimeOn");
        }
        #endregion //phreatic water

        #region ISettingsProvider 

        public JointBlockSeismicLoading SeismicLoad { get; private set; }

        public AnalysisSettings AnalysisSetting => _analysisSetting;

        /// <summary>
        /// An UpdateProjectSummaryAction gets Results=false, which lets it pass the Results-key
        /// check in DoPreActions and DoPostActions without invalidating results.
        /// </summary>
        public override void update_affects_flags_for_action(UndoableAction action)
        {
            if (action is UpdateProjectSummaryAction)
                action.Affects.Add("Results", false);
        }

        public TemporaryFiles TempFiles { get; private set; }

        #endregion

        #region IResultsRefreshContainer Members

        /// <summary>
        /// True only when the active operation is "Idle" and results are available.
        /// </summary>
        public bool CanRefreshResults()
        {
            return ActiveOperation == "Idle" && ResultsAvailable;
        }

        /// <summary>
        /// Only sets the flag; ResultsRefreshed is raised by the next DoPostActions for an action
        /// carrying a Results key.
        /// </summary>
        public void TryRefreshResults()
        {
            if (CanRefreshResults())
                _resultsRefreshed = true;
        }

        #endregion

        #region IPhreaticWaterProvider methods

        /// <summary>
        /// Checks only external volume leaves: water is active when any of them, at CurrentStage,
        /// resolves through GetPhreaticCondition to a condition whose UID equals the node's.
        /// </summary>
        public bool isWaterActive(CAD3DNode node, Stage CurrentStage)
        {
            foreach (GeometryNode gn in GeomGraph.getExternalVolumeLeaves())
            {
                PhreaticCondition pc = GetPhreaticCondition(gn, CurrentStage, this);

                if (pc != null && pc.UID == node.UID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True at the first stage for which isWaterActive is true; false when no stage matches or
        /// there are no stages.
        /// </summary>
        public bool isWaterActiveInAnyStage(CAD3DNode node)
        {
            foreach (Stage s in Stages)
                if (isWaterActive(node, s))
                    return true;

            return false;
        }

        /// <summary>
        /// One WATER_SURFACE entry per water surface node of either kind, coloured with the first
        /// PropertyData applied to that node.
        /// </summary>
        public List<PhreaticCondition> getPhreaticWaterSurfaceProperties()
        {
            IEnumerable<GeometryNode> waterSurfaceNodes = (from x in GeomGraph.GeometryNodes
                where x is WaterSurfaceByLocationNode || x is WaterSurfaceGeometryNode
                select x);

            List<PhreaticCondition> phreaticList = new List<PhreaticCondition>();
            foreach (var wsn in waterSurfaceNodes)
            {
                PhreaticCondition.WaterType wt = PhreaticCondition.WaterType.WATER_SURFACE;
                phreaticList.Add(new PhreaticCondition(wt, wsn.Name, wsn.UID,
                    wsn.AppliedProperties.GetFirstOfType<PropertyData>().Colour,
                    PhreaticCondition.ParameterType.NONE));
            }

            return phreaticList;
        }

        /// <summary>
        /// One PWP_POINT_SET entry per point-set node, built the same way as the water surface list
        /// above.
        /// </summary>
        public List<PhreaticCondition> getWaterGridsProperties()
        {
            IEnumerable<GeometryNode> pwpPointSetNodes = (from x in GeomGraph.GeometryNodes
                where x is PWPPointSetNode
                select x);

            List<PhreaticCondition> phreaticList = new List<PhreaticCondition>();
            foreach (PWPPointSetNode pwpn in pwpPointSetNodes)
            {
                PhreaticCondition.WaterType wt = PhreaticCondition.WaterType.PWP_POINT_SET;
                phreaticList.Add(new PhreaticCondition(wt, pwpn.Name, pwpn.UID,
                    pwpn.AppliedProperties.GetFirstOfType<PropertyData>().Colour,
                    PhreaticCondition.ParameterType.NONE));
            }

            return phreaticList;
        }

        /// <summary>
        /// Resolves the phreatic condition that a node's material uses at stage s. Returns null
        /// when the stage is not in the node's dictionary, the property is not a MaterialData, or
        /// the material's groundwater method is not WATER_SURFACES. Without stage factors, the
        /// material's own hydraulic phreatic condition is used.
        /// </summary>
        public static PhreaticCondition GetPhreaticCondition(GeometryNode gn, Stage s, SolveTorProject project)
        {
            Stage initialStage = project.Stages.First();
            StageDictionary<PropertyData> sd = gn.AppliedProperties;
            if (!sd.ProjectContainsStage(s))
                return null;

            var curMat = sd[s];
            if (!(curMat is MaterialData))
                return null;

            var curMatData = curMat as MaterialData;
            if (curMatData == null)
                return null;

            PhreaticCondition pc = null;

            if (curMatData.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.WATER_SURFACES)
            {
                pc = curMatData.Hydraulic.Phreatic;

                // With stage factors, an entry for s itself wins; otherwise the entry of the
                // latest stage before s is used.
                if (curMatData.UseGWStageFactors && curMatData.StageFactors != null)
                {
                    MaterialStageFactors msf;
                    if (curMatData.StageFactors.TryGetValue(s, out msf))
                    {
                        pc = msf.PhreaticCondition;
                    }
                    else
                    {
                        // Relies on ordered stage values and stops at the first key that is not
                        // before s. Example: factors at stages 1 and 3; for stage 2 the loop keeps
                        // stage 1's entry then breaks at 3, and for stage 4 it keeps stage 3's
                        // entry.
                        foreach (KeyValuePair<Stage, MaterialStageFactors> stageFactorValue in curMatData
                            .StageFactors
                            .OrderedStageValues())
                        {
                            if (!project.lessThan(stageFactorValue.Key, s))
                                break;
                            msf = stageFactorValue.Value;
                        }

                        // The ?. gives null when msf holds no entry, as when no stage before s has
                        // factors.
                        pc = msf?.PhreaticCondition;
                    }
                }
            }

            return pc;
        }

        #endregion

        #region Extended proxies

        /// <summary>
        /// Each proxy is created on first access through its property below and then reused.
        /// </summary>
        private Lazy<IMaterialsLibraryProvider> _lazyIMaterialsLibraryProvider;
        private Lazy<IBoltActionProvider> _lazyBoltProvider;
        private Lazy<ILoadActionProvider> _lazyLoadProvider;
        private Lazy<IShotcreteActionProvider> _lazyShotcreteProvider;
        private Lazy<ISeismicLoadActionProvider> _lazySeismicLoadProvider;
        private Lazy<IJointActionProvider> _lazyJointProvider;

        /// <summary>
        /// These four properties read through to the graph and settings on every access.
        /// </summary>
        public ActivePieces GeometryDisplayControl => _geomGraph.GeometryDisplayControl;

        public AnalysisSettings analysisSettings => AnalysisSetting;

        public BoreholeSettings boreholeSettings => _geomGraph.borehole_container.BoreholeSettings;

        public GeometrySettings geometrySettings => _geomGraph.GeomSettings;

        /// <summary>
        /// Lazy built from a factory defaults to thread-safe single creation, so each proxy is
        /// built once even under concurrent first access.
        /// </summary>
        private void CreateLazyProxies()
        {
            _lazyIMaterialsLibraryProvider = new Lazy<IMaterialsLibraryProvider>(delegate
            {
                return new MaterialsLibraryProviderProxy(this);
            });

            _lazyBoltProvider = new Lazy<IBoltActionProvider>(delegate { return new BoltProxy(this); });

            _lazyShotcreteProvider = new Lazy<IShotcreteActionProvider>(delegate { return new ShotcreteProxy(this); });

            _lazyLoadProvider = new Lazy<ILoadActionProvider>(delegate { return new LoadProxy(this); });

            _lazySeismicLoadProvider =
                new Lazy<ISeismicLoadActionProvider>(delegate { return new SeismicLoadProxy(this); });

            _lazyJointProvider = new Lazy<IJointActionProvider>(delegate { return new JointProxy(this); });
        }



        public IMaterialsLibraryProvider MaterialsLibraryProvider => _lazyIMaterialsLibraryProvider.Value;

        public IBoltActionProvider BoltProvider => _lazyBoltProvider.Value;

        public ILoadActionProvider LoadProvider => _lazyLoadProvider.Value;

        public IShotcreteActionProvider ShotcreteProvider => _lazyShotcreteProvider.Value;

        public ISeismicLoadActionProvider SeismicLoadProvider => _lazySeismicLoadProvider.Value;

        public IJointActionProvider JointProvider => _lazyJointProvider.Value;

        /// <summary>
        /// Base for the action-provider proxies. Property changes go through the project's own
        /// methods, so its default-property and view-refresh rules apply to adds and removes; graph
        /// changes go to the current AlroRioGraph, read on each call through _graph.
        /// </summary>
        private abstract class GraphProviderProxy : IGraphActionProvider
        {
            protected SolveTorProject _proj;

            public GraphProviderProxy(SolveTorProject proj)
            {
                _proj = proj;
            }

            protected AlroRioGraph _graph => _proj.AlroRioGraph;

            public bool AddPropertyData(PropertyData appliedProperty)
            {
                return _proj.AddPropertyData(appliedProperty);
            }

            public bool UpdatePropertyData(PropertyData appliedProperty)
            {
                return _proj.UpdatePropertyData(appliedProperty);
            }

            public bool RemovePropertyData(PropertyData appliedProperty)
            {
                return _proj.RemovePropertyData(appliedProperty);
            }

            public void RemoveMagnitudeFromGraph(string uid)
            {
                _graph.Magnitudes.Remove(uid);
            }

            public void UpdateMagnitudeFromGraph(string uid, double magnitude)
            {
                _graph.Magnitudes[uid] = magnitude;
            }

            public void ComputeScaleFactors(bool raisePropertyChanged)
            {
                _graph.computeScaleFactors(raisePropertyChanged);
            }

            /// <summary>
            /// Returns name, or a variant of it that the graph's NodeNames makes unique for uid.
            /// </summary>
            public string AddOrMakeUniqueName(string uid, string name)
            {
                return _graph.NodeNames.AddOrMakeUniqueName(uid, name);
            }

            public bool AddExistingNode(OperationNode operationNode)
            {
                return _graph.addExistingNode(operationNode);
            }

            public bool AddExistingNode(GeometryNode geometryNode)
            {
                return _graph.addExistingNode(geometryNode);
            }

            public bool RemoveSubTreeFromGraph(OperationNode operationNode)
            {
                return _graph.removeSubTreeFromGraph(operationNode);
            }

            public bool RemoveSubTreeFromGraph(GeometryNode geometryNode)
            {
                return _graph.removeSubTreeFromGraph(geometryNode);
            }

            /// <summary>
            /// Reads and writes the project's ActiveOperation, which in turn decides what
            /// CurrentUndoRedoManager returns.
            /// </summary>
            public string ActiveOperation
            {
                get => _proj.ActiveOperation;
                set => _proj.ActiveOperation = value;
            }
        }

        /// <summary>
        /// Exposes only the project's materials view, which leaves out derived materials.
        /// </summary>
        private class MaterialsLibraryProviderProxy : IMaterialsLibraryProvider
        {
            private SolveTorProject _proj;

            public MaterialsLibraryProviderProxy(SolveTorProject proj)
            {
                _proj = proj;
            }

            public ICollectionView MaterialsLibrary => _proj.MaterialsLibrary;
        }

        /// <summary>
        /// Adds the bolt property view, the function library's user-defined supports and bolt
        /// placement on top of the shared graph forwarding.
        /// </summary>
        private class BoltProxy : GraphProviderProxy, IBoltActionProvider
        {
            public BoltProxy(SolveTorProject proj) : base(proj)
            {
                _proj = proj;
            }

            public IEnumerable<UserDefinedSupport> UserDefinedSupportFunctions => _proj.functionLibrary
                .UserDefinedSupportFunctions;

            public IEnumerable BoltPropertiesLibrary => _proj.BoltPropertiesLibrary;

            /// <summary>
            /// Replaces the function library's collection with a new ObservableCollection holding
            /// the given items, so code holding the old collection keeps that old instance.
            /// </summary>
            public void UpdateUserDefinedSupportFunctions(IList<UserDefinedSupport> userDefinedSupportFunctions)
            {
                _proj.functionLibrary.UserDefinedSupportFunctions =
                    new ObservableCollection<UserDefinedSupport>(userDefinedSupportFunctions);
            }

            public void SignalBoltOverlayTableUpdate()
            {
                _proj.SignalBoltOverlayTableUpdate();
            }

            public JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece,
                BoltApplicationProperties boltAppProps, Point3D location,
                BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
            {
                return _graph.addBoltToGraph(piece, boltAppProps, location, appliedProperty, duration);
            }

            public JointBlockBoltOperationNode AddBoltPatternToGraph(List<GeometryNode> parents,
                List<EntityPiece> pieces, List<Point3D> locations,
                Dictionary<int, int> point_to_entity_piece, BoltApplicationProperties boltAppProps,
                BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration,
                GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
                BCApplicationWizardParameters params_ = null)
            {
                return _graph.addBoltPatternToGraph(parents, pieces, locations, point_to_entity_piece,
                    boltAppProps, appliedProperty, duration, imprint_operand, imprint_nodes, params_);
            }
        }

        /// <summary>
        /// Adds only support pressure placement on top of the shared graph forwarding.
        /// </summary>
        private class LoadProxy : GraphProviderProxy, ILoadActionProvider
        {
            public LoadProxy(SolveTorProject proj) : base(proj)
            {
                _proj = proj;
            }

            public SupportPressureOperationNode AddSupportPressure(IList<GeometryNode> parents,
                IList<EntityPiece> surface, IList<EntityPiece> edges,
                IList<EntityPiece> vertices, PropertyData appliedProperty, BoundaryApplicationDuration duration,
                GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
                BCApplicationWizardParameters params_ = null)
            {
                return _graph.AddSupportPressure(parents, surface, edges, vertices, appliedProperty, duration,
                    imprint_operand, imprint_nodes, params_);
            }
        }

        /// <summary>
        /// Exposes the shotcrete property view and places shotcrete, and also offers the same
        /// single-bolt placement as BoltProxy.
        /// </summary>
        private class ShotcreteProxy : GraphProviderProxy, IShotcreteActionProvider
        {
            public ShotcreteProxy(SolveTorProject proj) : base(proj)
            {
                _proj = proj;
            }

            public IEnumerable ShotcretePropertiesLibrary => _proj.ShotcretePropertiesLibrary;


            public JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece,
                BoltApplicationProperties boltAppProps, Point3D location,
                BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
            {
                return _graph.addBoltToGraph(piece, boltAppProps, location, appliedProperty, duration);
            }


            public ShotcreteOperationNode AddShotcreteToGraph(IList<GeometryNode> parents,
                IList<EntityPiece> surface, IList<EntityPiece> edges,
                IList<EntityPiece> vertices, PropertyData appliedProperty,
                BoundaryApplicationDuration duration, GeometryNode imprint_operand = null,
                List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
            {
                return _graph.AddShotcrete(parents, surface, edges, vertices, appliedProperty, duration,
                    imprint_operand, imprint_nodes, params_);
            }
        }

        private class SeismicLoadProxy : GraphProviderProxy, ISeismicLoadActionProvider
        {
            public SeismicLoadProxy(SolveTorProject proj) : base(proj)
            {
                _proj = proj;
            }

            public JointBlockSeismicLoading SeismicLoading => _proj.SeismicLoad;

            /// <summary>
            /// The project's SeismicLoad instance is kept; copyFrom is called on it with the given
            /// loading.
            /// </summary>
            public void UpdateSeismicLoading(JointBlockSeismicLoading seismicLoading)
            {
                SeismicLoading.copyFrom(seismicLoading);
            }

            public void SignalSeismicOverlayUpdate()
            {
                _proj.SignalSeismicOverlayUpdate();
            }
        }

        /// <summary>
        /// Exposes joint property lists, joint node creation and lookup, and the joint analysis
        /// settings to joint actions.
        /// </summary>
        private class JointProxy : GraphProviderProxy, IJointActionProvider
        {
            public JointProxy(SolveTorProject proj) : base(proj)
            {
                _proj = proj;
            }

            /// <summary>
            /// Each of these three list properties builds a new list on every read, so callers get
            /// a snapshot; this one follows the JointData view's filter.
            /// </summary>
            public IList<PropertyData> JointPropertiesLibrary =>
                _proj.JointPropertiesLibrary.Cast<PropertyData>().ToList();

            public IList<SyntheticJointData> SyntheticJointDatas => _proj.SyntheticJointPropertiesLibrary
                .Cast<SyntheticJointData>().ToList();

            public IList<MeasuredJointData> MeasuredJointDatas => _proj.GetPropertyList()
                .Where(x => x is MeasuredJointData).Cast<MeasuredJointData>().ToList();

            public void SignalJointOverlayTableUpdate()
            {
                _proj.SignalJointOverlayTableUpdate();
            }

            /// <summary>
            /// These settings are read live from analysisSettings on each access, not cached.
            /// </summary>
            public int NumDiscretizations => _proj.analysisSettings.numDisc;

            public double RotationAngle => _proj.analysisSettings.joint_rot_angle;

            public StatisticsSettings.SamplingMethod SamplingMethod => _proj.analysisSettings.statsSettings
                .samplingMethod;

            public MeasuredJointsNode AddMeasuredJointNode(string name, MeasuredJointData data)
            {
                return _graph.addMeasuredJointNode(name, data);
            }

            public IList<MeasuredJointsNode> GetMeasuredJointsNodes()
            {
                return _graph.getOriginalMeasuredJointNodes();
            }

            public SyntheticJointsNode AddSyntheticJointNode(string guid, string name, SyntheticJointData data,
                SyntheticJointParameters parameters)
            {
                return _graph.addSyntheticJointNode(guid, name, data, parameters);
            }

            public IList<SyntheticJointsNode> GetSyntheticJointsNodes()
            {
                return _graph.getOriginalSyntheticJointNodes();
            }

            public JointSurfaceOperationNode AddJointSurfaceNode(IEnumerable<GeometryNode> gns,
                JointData interfaceProperty, out string log)
            {
                return _graph.addJointSurfaceOperationNode(gns, interfaceProperty, out log);
            }

            public IList<JointSurfaceGeometryNode> GetJointSurfaceNodes()
            {
                return _graph.getOriginalJointSurfaceGeometryNodes().OfType<JointSurfaceGeometryNode>().ToList();
            }

            /// <summary>
            /// Looks the ID up in the keyed property library without changing it.
            /// </summary>
            public bool TryGetIndividualMeasuredJointDataFromPropertyID(string propertyID, out PropertyData jointData)
            {
                return _proj.KeyedPropertyLibrary.ReadOnlyTryGetValue(propertyID, out jointData);
            }

            public JointTraceOperationNode AddJointTrace(IEnumerable<LinearPath> jointTraceList,
                Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas)
            {
                return _graph.addJointTrace(jointTraceList, stage2JointTracePropertyDatas);
            }

            /// <summary>
            /// First JointTraceNode in the graph, or null when none exists.
            /// </summary>
            public JointTraceNode GetJointTraceNode()
            {
                return _graph.Nodes.Where(x => x is JointTraceNode).Cast<JointTraceNode>().FirstOrDefault();
            }
        }


        #endregion

        /// <summary>
        /// Each explicit IPropertyProject member here forwards unchanged to the base-class member
        /// of the same name.
        /// </summary>
        event NotifyCollectionChangedEventHandler IPropertyProject.PropertyLibraryCollectionChanged
        {
            add => base.PropertyLibraryCollectionChanged += value;

            remove => base.PropertyLibraryCollectionChanged -= value;
        }

        void IPropertyProject.SetDefaultProperty(PropertyData newDefault)
        {
            base.SetDefaultProperty(newDefault);
        }

        PropertyData IPropertyProject.GetDefaultProperty(Type propType)
        {
            return base.GetDefaultProperty(propType);
        }

        void IPropertyProject.SetLastSelectedProperty(PropertyData newDefault)
        {
            base.SetLastSelectedProperty(newDefault);
        }

        PropertyData IPropertyProject.GetLastSelectedProperty(Type propType)
        {
            return base.GetLastSelectedProperty(propType);
        }

        #endregion SolveTor
    }
}
