/*
 * Keeps the SolveTor project's geometry node graph as a subclass of RFC.CAD3DGraph. The
 * constructor registers roles and the node types each accepts, builds filtered views over Nodes
 * for water-surface and section nodes, and hooks the Nodes change events. RoleAffects and
 * SetAffectsFlagsForCommonActions decide, for each undoable action, whether the mesh and the
 * results are marked affected. The setExternal overloads move the External flag between nodes,
 * remove or rebuild the subtrees hanging off it, reset borehole bounding volumes, refresh water
 * surfaces and then mark external pieces through updateIsExternalPiece. Query helpers select
 * leaves, joint nodes and water surfaces from GeometryNodes, and most add methods build an
 * operation node, call perform, then add it and its children to NodesWritable in an optional
 * long-list batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Eyeshot, RFC/3
using devDept.Geometry;

using JointBlock_Model;
using JointBlock_Model.Model;


using KinematicEngine;

// Generic, RFC/2
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Point3D = devDept.Geometry.Point3D;



namespace SolveTor
{
    /// <summary>
    /// AlroRio geometry model storage
    /// </summary>
    public class AlroRioGraph : RFC.CAD3DGraph, IPhreaticWaterProvider
    {
        /// <summary>
        /// Identifying role for geometry nodes
        /// </summary>
        public static string GEOMETRY_ROLE = "Geometry";
        /// <summary>
        /// Property name passed to RaisePropertyChanged by both setExternal paths, with the old and
        /// new External node as the values, so listeners can pick out External changes by this
        /// string.
        /// </summary>
        public static string EXTERNAL_UPDATE = "External";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="proj">Staged project instance owning the model</param>
		/// <param name="longActionHandler">Long running action handler</param>
		/// <param name="settings">Geometry settings</param>
		public AlroRioGraph(SolveTorProject proj, RFC.ILongActionHandler longActionHandler, RFC.GeometrySettings settings) : base(proj, longActionHandler, settings)
        {
            // The container is created before any role or view setup and is given this graph; the
            // borehole_container override returns this same instance, and the setExternal
            // implementation resets and recomputes its bounding volume.
            _borehole_container = new RFC.BoreholeContainer(this);

            // The second role is registered under the literal key "COMPUTE" rather than a
            // constant.
            Roles.Add(SEISMIC_DATA_ROLE, "Seismic Data");
			Roles.Add("COMPUTE", "Compute");

			// Keys built with nameof are the identifier text itself, e.g. "LOAD_ROLE", while the
			// joint-surface and seismic entries below pass the constants' values; an empty type
			// array registers a role with no applicable node types.
			Roles.SetApplicableTypes(nameof(GEOLOGY_ROLE_PREDIVIDED), new Type[] { });
			Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.BOUNDARY_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.LOAD_ROLE), new Type[] { typeof(RFC.LoadGeometryNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.WATERSURFACE_ROLE), new Type[] { typeof(RFC.WaterSurfaceGeometryNode), typeof(RFC.WaterSurfaceByLocationNode) });
            // The joint-surface role accepts the untrimmed joint node types and their trim
            // counterparts, so trimmed joints remain in the same role as their sources.
            Roles.SetApplicableTypes(RFC.CAD3DGraph.JOINTSURFACE_ROLE, new Type[] { typeof(JointSurfaceGeometryNode), typeof(MeasuredJointsNode), typeof(SyntheticJointsNode), typeof(JointSurfaceTrimGeometryNode), typeof(MeasuredJointsTrimNode), typeof(SyntheticJointsTrimNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.PWP_POINT_SET), new Type[] { typeof(RFC.PWPPointSetNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.PROBLEM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.QUERY_ROLE), new Type[] { typeof(RFC.ExteriorQueryNode), typeof(RFC.PlaneQueryNode), typeof(RFC.PolylineQueryNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.PREVIEW_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.INVALID_GEOM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.CLEANED_GEOM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(RFC.CAD3DGraph.SEISMIC_DATA_ROLE, new Type[] { typeof(RFC.SeismicDataNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.SLOPELIMIT_ROLE), new Type[] { typeof(RFC.SlopeLimitGeometryNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.SLOPELIMITAREA_ROLE), new Type[] { typeof(RFC.SlopeLimitAreaNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.SLOPELIMITENTITY_ROLE), new Type[] { typeof(RFC.SlopeLimitEntityNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.SLOPELIMITZSURFACE_ROLE), new Type[] { typeof(RFC.SlopeLimitZLimitSurfaceNode) });
            Roles.SetApplicableTypes(nameof(RFC.CAD3DGraph.SLOPELIMITNPSURFACE_ROLE), new Type[] { typeof(RFC.SlopeLimitNonProjectionSurfaceNode) });

			// Each of the three views comes from its own CollectionViewSource over the same Nodes
			// collection and differs only in its type filter; the views wrap Nodes rather than
			// copy it. WaterSurfaceNodes admits both water-surface node types, so every node in
			// WaterSurfaceByLocationNodes is also in this view.
			_waterSource = new CollectionViewSource();
            _waterSource.Source = Nodes;
            WaterSurfaceNodes = _waterSource.View;
            WaterSurfaceNodes.Filter = (n => (n is RFC.WaterSurfaceGeometryNode || n is RFC.WaterSurfaceByLocationNode));
            registerNodeCollectionView(WaterSurfaceNodes);

			_waterByLocationSource = new CollectionViewSource();
            _waterByLocationSource.Source = Nodes;
            WaterSurfaceByLocationNodes = _waterByLocationSource.View;
            WaterSurfaceByLocationNodes.Filter = (n => n is RFC.WaterSurfaceByLocationNode);
            registerNodeCollectionView(WaterSurfaceByLocationNodes);

			_sectionNodeSource = new CollectionViewSource();
            _sectionNodeSource.Source = Nodes;
            SectionNodes = _sectionNodeSource.View;
            SectionNodes.Filter = (n => n is RFC.SectionNode);
            registerNodeCollectionView(SectionNodes);

            // The graph's own geometry handlers are subscribed to both Nodes events before the
            // display control's handlers.
            Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
            Nodes.CollectionChanged += OnNodesCollectionChangedForGeometry;

            Nodes.PreviewCollectionChanged += GeometryDisplayControl.OnNodesPreviewCollectionChanged;
            Nodes.CollectionChanged += GeometryDisplayControl.OnNodesCollectionChanged;

            // Both flags are base-class settings fixed here at construction; nothing else in this
            // class changes them.
            canDivideWithoutExternal = false;

            DetachPropertyApplicatorNodeOnGeomOperation = true;
        }


        /// <summary>
        /// Retrieve casted Staged Project object that owns this model
        /// </summary>
        public SolveTorProject SolveTorProj
        {
            get
            {
                // Direct cast: the constructor passes its SolveTorProject to the base, and this
                // getter relies on StagedProject still holding that type, otherwise it throws
                // InvalidCastException.
                return (SolveTorProject)StagedProject;
            }
        }

		/// <summary>
		/// Assigned once in the constructor; the overridden property below only returns it.
		/// </summary>
		private RFC.BoreholeContainer _borehole_container;
		public override RFC.BoreholeContainer borehole_container
		{
			get
			{
				return _borehole_container;
			}
		}

        /// <summary>
        /// Checks whether the specified role affects a given type of properties.
        /// Typically rather than editing this method, you should be setting properties in the staged analysis tab
        /// (e.g. StageTabVM[RFC.CAD3DGraph.RESULT_ROLE].AffectsMesh = false is equivalent to the code 'if (role == RFC.CAD3DGraph.RESULTS_ROLE) return false;')
        /// </summary>
        /// <param name="role">Role to check</param>
        /// <param name="property">Property to check</param>
        /// <returns>true if property is affected, false otherwise</returns>
        public override bool RoleAffects(string role, string property)
        {
            // Every role gives false for "Mesh", so every RoleAffects(..., "Mesh") call made by
            // SetAffectsFlagsForCommonActions yields false.
            if (property == "Mesh")
            {
                return false;  //no longer handled in this way
            }
            else if (property == "Results")
            {
                // For "Results" the role is matched against a fixed table and the first match
                // returns; for example LOAD_ROLE gives true and QUERY_ROLE gives false. Roles
                // absent from the table fall through to false.
                if (role == RFC.CAD3DGraph.OPERATION_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.CONSTRUCTION_ROLE) { return false; }
                // The geology role is compared with the literal "Geology" rather than a constant.
                if (role == "Geology") { return true; }
                if (role == RFC.CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED) { return true; }
                if (role == RFC.CAD3DGraph.EXCAVATION_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.BOUNDARY_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SUPPORT_TAB_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.DISPLACEMENT_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.GWBC_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.DYNAMIC_BC_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.WATER_LOAD_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.PWP_POINT_SET) { return true; }
                if (role == RFC.CAD3DGraph.LOAD_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.LINER_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.BOLT_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.PILE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.BEAM_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.WATERSURFACE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.PWPINTERPOLATION_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.DISCHARGE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.PROBLEM_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.TIME_QUERY_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.QUERY_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.PREVIEW_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.INVALID_GEOM_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.CLEANED_GEOM_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.SSR_AREA_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SSR_EXCLUDE_AREA_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.ANNOTATION_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.COMPUTE_TAB) { return false; }
                if (role == RFC.CAD3DGraph.MESH_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.MESH_QUALITY_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.MESH_QUERY_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.SLIDE3D_RESULT_ROLE) { return false; }
                // Matches either the constant itself or the value Roles.Get returns for it, so
                // both forms of the mesh-refine role give false.
                if (role == RFC.CAD3DGraph.MESH_REFINE_ROLE || role == RFC.CAD3DGraph.Roles.Get(RFC.CAD3DGraph.MESH_REFINE_ROLE)) { return false; }
                if (role == RFC.CAD3DGraph.WICKDRAIN_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.LINER_BC_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.POINT_CLOUD_SURFACE_DATA_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.SECTION_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.VISUALIZATION_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.JOINTSURFACE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SEISMIC_DATA_ROLE) { return false; }
                if (role == RFC.CAD3DGraph.BOREHOLE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.BOREHOLE_SURFACE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SLOPELIMITAREA_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SLOPELIMITENTITY_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SLOPELIMITNPSURFACE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SLOPELIMITZSURFACE_ROLE) { return true; }
                if (role == RFC.CAD3DGraph.SLOPELIMIT_ROLE) { return true; }
            }
            // Any property other than "Results", and any role not in the table, ends here as
            // false.
            return false;
        }

        /// <summary>
        /// Set Affects flags for common actions
        /// </summary>
        /// <param name="action">Undoable action</param>
        /// <param name="extra_param">Extra parameter</param>
        public override void SetAffectsFlagsForCommonActions(RFC.UndoableAction action, object extra_param = null)
        {
            // Each branch sets a "Mesh" and a "Results" flag on action.Affects; the first matching
            // type wins, so branch order matters if one action type derives from another, and
            // action types not listed get no flags from here. Flags come from fixed values, from
            // RoleAffects on a role string, or from NodesAffect on a node list read from
            // extra_param.
            if (action is RFC.SetExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is RFC.AddPrimitiveGeomAction)
            {
                // Uses the role stored on the action itself; given the "Mesh" rule in RoleAffects,
                // the Mesh flag set here is false.
                action.Affects.Add("Mesh", RoleAffects((action as RFC.AddPrimitiveGeomAction)._role, "Mesh"));
                action.Affects.Add("Results", RoleAffects((action as RFC.AddPrimitiveGeomAction)._role, "Results"));
            }
            else if (action is RFC.AddToExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is RFC.ExternalProcessingAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is RFC.UnPartitionExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is RFC.ImportGeometryActionBase)
            {
                // extra_param must be a string[]; any other type makes `as` yield null and Any
                // then throws ArgumentNullException. Each string is passed to RoleAffects as a
                // role, and a flag is true if any one string gives true, e.g. {LOAD_ROLE,
                // QUERY_ROLE} sets Results to true.
                string[] filenames = extra_param as string[];
                bool affectsMesh = filenames.Any(r => RoleAffects(r, "Mesh"));
                bool affectsResults = filenames.Any(r => RoleAffects(r, "Results"));
                action.Affects.Add("Mesh", affectsMesh);
                action.Affects.Add("Results", affectsResults);
            }
            else if (action is RFC.DeleteNodeAction)
            {
                // Starts from NodeAffects on the node being deleted and scans the action's roles
                // only when that gave false; each scan stops at the first role that gives true.
                RFC.DeleteNodeAction dna = action as RFC.DeleteNodeAction;
                bool affectsMesh = NodeAffects(dna.NodeToDelete, "Mesh");
                bool affectsResults = NodeAffects(dna.NodeToDelete, "Results");
                if (!affectsMesh)
                {
                    foreach (string r in dna._roles)
                        if (RoleAffects(r, "Mesh"))
                        {
                            affectsMesh = true;
                            break;
                        }
                }
                if (!affectsResults)
                {
                    foreach (string r in dna._roles)
                        if (RoleAffects(r, "Results"))
                        {
                            affectsResults = true;
                            break;
                        }
                }
                // Deleting a ResultsNode always marks results affected, whatever the checks above
                // found.
                if (dna.NodeToDelete is ResultsNode) affectsResults = true;
                // Flags here are written through the indexer, where the other branches call Add.
                action.Affects["Mesh"] = affectsMesh;
                action.Affects["Results"] = affectsResults;
            }
            else if (action is RFC.ExtrudeGeomAction)
            {
                // This and the similar branches read extra_param as a List, IList or IEnumerable
                // of geometry nodes, so the caller must pass a matching collection type; `as`
                // gives null on a mismatch and that null is what NodesAffect receives.
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.AddGeomCopyAction)
            {
                var p = extra_param as IList<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.LoftGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.SectionGeomByPlanesAction)
            {
                // Sectioning by planes, curve reversal, bounding-curve extraction, annotations and
                // graph simplification are fixed to affect neither mesh nor results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is RFC.ReverseCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is RFC.ExtractBoundingCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is RFC.UnionGeomAction)
            {
                var p = extra_param as IEnumerable<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.DifferenceGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.IntersectGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.SplitGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.TransformGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.CreatePolygonsFromPolylinesAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.CopyMultipleGeomAction)
            {
                var p = extra_param as IList<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.RevolveGeomAction)
            {
                List<RFC.GeometryNode> p = extra_param as List<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.EditPrimitiveGeomAction)
            {
                // The edit, sweep and segment branches take the role string from extra_param; a
                // non-string gives a null role, which matches no "Results" entry in RoleAffects
                // and so yields false for both flags.
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.ExtrudeEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.SweepEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.SegmentEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.EditTransformGeomAction)
            {
                var p = extra_param as IList<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.SweepGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.AddAnnotationAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is RFC.SegmentGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RFC.RemeshGeomAction || action is RFC.MergeGeomAction || action is RFC.CreateVolumeAction ||
                action is RFC.SplitSurfaceAction || action is RFC.FastCollapseVolumeAction)
            {
                // Five geometry-processing action types share this branch and all read extra_param
                // as an IList of geometry nodes.
                var p = extra_param as IList<RFC.GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(p, "Mesh"));
                action.Affects.Add("Results", NodesAffect(p, "Results"));
            }
            else if (action is RFC.ExternalGraphSimplificationAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
        }

        /// <summary>
        /// Make changes associated with turning results visibility on/off
        /// </summary>
        /// <param name="show">whether results are being shown</param>
        public void doResultsVisibilityChanges(bool show)
        {
            // External visibility is set before joint visibility, both from the same show flag.
            JointsVisibilityUtility.SetExternalVisibility(show, this);
            JointsVisibilityUtility.SetJointVisibility(show, this);
        }

        /// <summary>
        /// If this tunnel results model contains a ResultsNode, delete it
        /// </summary>
        /// <returns></returns>
        public bool DeleteResultsNodeIfPresent()
        {
            // Only the first ResultsNode found is removed; the delete action from the
            // DeleteMultipleNodesAction override runs immediately through Do(), and true is
            // returned only when a node was found.
            ResultsNode resultsNode = Nodes.OfType<ResultsNode>().FirstOrDefault();
            if (resultsNode != null)
            {
                RFC.UndoableAction action = DeleteMultipleNodesAction(new List<ResultsNode> { resultsNode });
                action.Do();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get a list of roles that the specified node can be applied to.
        /// Typically rather than editing this method, you should be setting properties in the geometry graph add tabs 
        /// (e.g. GeometryGraphAddTabVM.IsGeology = false is equivalent to the code 'if !(node is SomethingNode) return false;')
        /// </summary>
        /// <param name="node">Node to check whether it can be viewed in a specified role</param>
        /// <returns>true iff node can be viewed in the specified role</returns>
        public override List<string> GetApplicableRoles(RFC.CAD3DNode node)
        {
            // The External check runs first, so the External node is offered only the geology role
            // even if it is also a slope-limit node.
            List<string> roles = null;
            //In Roc only exterior can be geology, joints must be geology material because measured/synthetic/apertures all additional inputs
            if (node is RFC.GeometryNode && node == External)
            {
                roles = new List<string> { GEOLOGY_ROLE };
            }
            else if (node is RFC.SlopeLimitGeometryNode) //Slope Limit nodes can no longer be external
            {
                // Slope limit nodes are offered only the slope limit role.
                roles = new List<string> { SLOPELIMIT_ROLE };
            }
            else //otherwise pass through unchanged from base method
            {
                roles = base.GetApplicableRoles(node);
            }
            return roles;
        }

        public override bool SettingNodeToConstructionAffectsMesh()
        {
            return true;
        }

        /// <summary>
        /// Roc relies on geometry being valid for digging etc, so only makes sense for geology to be the initial geometry.
        /// Could set it to be based on what tab is initially viewed when new project created, when that switch is made.
        /// </summary>
        /// <returns>Geology</returns>
        public override string GetInitialGeometryRole(string cur_view_tab)
        {
            // cur_view_tab is ignored; every new project starts in the geology role.
            return GEOLOGY_ROLE;
        }

        public override bool CanTransformNode(RFC.GeometryNode g)
        {
            // Returns false for the listed node types and, because `is` also matches derived
            // types, for their subclasses; every other geometry node can be transformed.
            return !(g is RFC.BoundaryApplicationGeometryNode || g is RFC.QueryNode || g is RFC.SurfaceQueryNode || g is RFC.SlopeLimitGeometryNode || g is RFC.WaterSurfaceGeometryNode ||
                g is RFC.WaterSurfaceByLocationNode || g is JointSurfaceGeometryNode || g is RFC.BoreholeSurfaceNode || g is JointTraceNode || g is SyntheticJointsBase || g is MeasuredJointsBase || g is JointSurfaceBase);
        }

        /// <summary>
        /// WaterSurface geometry nodes (surfaces and coloured lines) - which come from property geometry (files or points)
        /// </summary>
        public ICollectionView WaterSurfaceNodes { get; private set; }
		private CollectionViewSource _waterSource;

        /// <summary>
        /// WaterSurface nodes (those created from location points)
        /// </summary>
        public ICollectionView WaterSurfaceByLocationNodes { get; private set; }
		private CollectionViewSource _waterByLocationSource;

        public ICollectionView SectionNodes { get; private set; }
		private CollectionViewSource _sectionNodeSource;

        public override RFC.PropertyData GetDefaultProperty(RFC.CAD3DNode node)
        {
            // Contour planes get a fixed default property named "Light Blue" with LightSkyBlue;
            // every other node gets the default for its current role through the string overload
            // below.
            if (node is RFC.ContourPlaneNode)
            {
                return GetDefaultProperty("Light Blue", System.Windows.Media.Colors.LightSkyBlue);
            }
            return GetDefaultProperty(node.Role);
        }

        public override RFC.PropertyData GetDefaultProperty(string geometryRole)
        {
            // The excavation role takes the project's excavated-material property; every other
            // role falls back to the base default.
            if (geometryRole == EXCAVATION_ROLE)
            {
                return SolveTorProj.ExcavatedMaterialOb();
            }
            else
            {
                return base.GetDefaultProperty(geometryRole);
            }
        }

        /// <summary>
        /// Set the node that defines the external surface of the tunnel.
        /// Only allowed to be set to a volume node that was read in 
        /// (since the application gets pressure input from a file of graph data).
        /// </summary>
        /// <param name="newExt">Node to be set to external</param>
        /// <returns></returns>
        public override bool setExternal(RFC.GeometryNode newExt)
        {
            // Returns false and changes nothing when newExt is already External; passing null
            // clears External. The old node's pieces are unmarked before its flag is cleared, and
            // the new node is flagged before its pieces are marked.
            bool changed = false;

            if (_external != newExt)
            {
                //unset existing _external if there is one
                RFC.GeometryNode oldExt = _external;
                if (oldExt != null)
                {
                    updateIsExternalPiece(false, oldExt);
                    SetIsExternal(oldExt, false);
                }

                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        SetIsExternal(newExt, true);
                        updateIsExternalPiece(true, newExt);
                    }
                    else
                    {
                        // The old External has already been unmarked when this throws, while
                        // _external still points to it.
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }
                _external = newExt;
                // Raised after _external is assigned, so handlers that read External see the new
                // node.
                RaisePropertyChanged(EXTERNAL_UPDATE, oldExt, newExt);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Sets an existing node to be the external node of the graph. Similar to the original setExternal, except it takes as well a project object.
        /// This is important for redo/redo undo/undo. Originally, there was a classic geometer node update which essentially recomputed everything. We remove that here.
        /// IMPORTANT: With bolts the application information is attached only to the original node. togheter with divided applications.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="newExt"></param>
        /// <param name="oldSubTrees"></param>
        /// <returns></returns>
        public override bool setExternal(RFC.Project proj, RFC.GeometryNode newExt, out IList<RFC.OperationNode> oldSubTrees, bool remove_divided = true)
        {
            IList<RFC.OperationNode> newSubTrees;
            // Passes recomputeDerivedOperations as false and discards newSubTrees, so the borehole
            // bounding volume stays cleared and no borehole water is added, unlike the overload
            // below.
            return setExternal(proj, newExt, out oldSubTrees, out newSubTrees, false, remove_divided);
        }

        /// <summary>
        /// Sets an existing node to be the external node of the graph. Similar to the original setExternal, except it takes as well a project object.
        /// This is important for redo/redo undo/undo. Originally, there was a classic geometer node update which essentially recomputed everything. We remove that here.
        /// IMPORTANT: With bolts the application information is attached only to the original node. togheter with divided applications.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="newExt"></param>
        /// <param name="oldSubTrees"></param>
        /// <param name="newSubTrees"></param>
        /// <returns></returns>
        public override bool setExternal(RFC.Project proj, RFC.GeometryNode newExt, out IList<RFC.OperationNode> oldSubTrees, out IList<RFC.OperationNode> newSubTrees, bool remove_divided = true)
        {
            // Passes recomputeDerivedOperations as true, so the borehole bounding volume and
            // borehole water are rebuilt around the new External.
            return setExternal(proj, newExt, out oldSubTrees, out newSubTrees, true, remove_divided);
        }

        /// <summary>
        /// Implementation of setExternal
        /// </summary>
        /// <param name="remove_divided"></param>
        /// <param name="newExt"></param>
        /// <param name="oldSubTrees"></param>
        /// <param name="proj_"></param>
        /// <returns></returns>
        public bool setExternal(RFC.Project proj_, RFC.GeometryNode newExt, out IList<RFC.OperationNode> oldSubTrees, out IList<RFC.OperationNode> newSubTrees, bool recomputeDerivedOperations, bool remove_divided = true)
        {
            // Runs in order: strip the current External's divided and applicator subtrees, clear
            // the borehole bounding volume, swap the External node, optionally rebuild borehole
            // data, refresh by-location water surfaces, then mark external pieces. Unlike the
            // single-argument setExternal, the stripping and borehole reset run even when newExt
            // is already External, and in that case changed stays false.
            bool changed = false;
            oldSubTrees = new List<RFC.OperationNode>();

            //unset existing _external if there is one
            if (_external != null)
            {
                // The current External's pieces are unmarked before any of its subtrees are
                // removed.
                updateIsExternalPiece(false, _external);

                if (_external.Children != null)
                {
                    if (remove_divided)
                    {
                        // SingleOrDefault gives null when no child implements
                        // RFC.IExternalModifier and throws InvalidOperationException when more
                        // than one does; the cast requires that child to be an RFC.OperationNode.
                        RFC.OperationNode divOp = (RFC.OperationNode)_external.Children.SingleOrDefault(on => on is RFC.IExternalModifier);
                        if (divOp != null)
                        {
                            oldSubTrees.Add(divOp);
                            removeSubTreeFromGraph(divOp, null);
                        }
                    }

                    // edit, assume that this operation will no longer be applied to this node
                    foreach (RFC.OperationNode opNode in _external.Children.Where(on => on is RFC.PropertyApplicatorNode).Cast<RFC.OperationNode>().ToList())
                    {
                        // Every property-applicator child is recorded in oldSubTrees and removed;
                        // the query was copied with ToList, so removing subtrees does not change
                        // the sequence being iterated.
                        oldSubTrees.Add(opNode);
                        removeSubTreeFromGraph(opNode, null);
                    }
                }
            }

            // The borehole application node displaced by clearing the bounding volume, if there is
            // one, is recorded in oldSubTrees for the caller.
            RFC.BoreholeApplicationNode bh_original, bh_new;
            // set bounding box for boreholes (store it to be associated with this external node so we can remove it when the external node disappears).
            borehole_container.setBoundingVolume(null, out bh_original, out bh_new); //set all boreholes to have null max depth for now.
            if (bh_original != null) oldSubTrees.Add(bh_original);

            // Same swap as the single-argument setExternal, except that pieces are marked only at
            // the end, after the borehole and water updates.
            if (_external != newExt)
            {
                //unset existing _external if there is one
                RFC.GeometryNode oldExt = _external;
                if (oldExt != null)
                {
                    SetIsExternal(oldExt, false);
                }

                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        SetIsExternal(newExt, true);
                    }
                    else
                    {
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }
                _external = newExt;
                RaisePropertyChanged(EXTERNAL_UPDATE, oldExt, newExt);
                changed = true;
            }

            newSubTrees = new List<RFC.OperationNode>();

            // Borehole data is read from the first stage (Stages[0]) of each borehole node; the
            // `as` cast adds a null entry for a property that is not BoreholeData. The collected
            // list and the new application node go to addWaterFromBorehole.
            if (recomputeDerivedOperations)
            {
                RFC.BoreholeApplicationNode bh_original_after, bh_new_after;
                borehole_container.setBoundingVolume(_external, out bh_original_after, out bh_new_after, true); // add bounding box for boreholes

                if (bh_new_after != null)
                {
                    newSubTrees.Add(bh_new_after);
                    var bhs = bh_new_after.BoreholeContainer.getBoreholeNodes();
                    // add PWPs from the subsequent boreholes if any
                    ObservableCollection<RFC.BoreholeData> bhWatersubsequent = new ObservableCollection<RFC.BoreholeData>();
                    foreach (RFC.BoreholeNode b in bhs)
                    {
                        RFC.BoreholeData bh_ = (b.AppliedProperties[StagedProject.Stages[0]] as RFC.BoreholeData);
                        bhWatersubsequent.Add(bh_);
                    }
                    addWaterFromBorehole(bhWatersubsequent, borehole_container, bh_new_after);
                }
            }

            // Every by-location water surface is refreshed against the External node's
            // clean-entity box (BoxMin, BoxMax), or with nulls when External is cleared; this runs
            // whether or not External changed.
            foreach (RFC.WaterSurfaceByLocationNode wsbl in WaterSurfaceByLocationNodes)
            {
                if (_external != null)
                    wsbl.UpdateIfExtendOn(_external.CleanEntity.BoxMin, _external.CleanEntity.BoxMax);
                else
                    wsbl.UpdateIfExtendOn(null, null);
            }

            if (_external != null)
            {
                if (_external.Children != null)
                {
                    _ = _external.Children;
                }
                // Pieces are marked last, so the new borehole application node added above is
                // already in place.
                updateIsExternalPiece(true, _external);
            }

            return changed;
        }

        protected override void updateIsExternalPiece(bool isExternal, params RFC.CAD3DNode[] nodes)
        {
            // A null or empty argument returns at once without sorting.
            if (nodes == null || !nodes.Any())
            {
                return;
            }
            IList<RFC.CAD3DNode> topoorder;
            // Nodes are visited in the order topoSort produces, and each one gets isExternal
            // unless it is one of the excluded types or its role is outside operation, geology,
            // excavation and construction. Called with true, a geology node is marked true while a
            // BoreholeNode or a node in the water-surface role is set false; called with false,
            // every node is set false.
            topoSort(nodes, true, true, out topoorder);
            foreach (RFC.CAD3DNode node in topoorder)
            {
                bool isExternalPiece = isExternal;
                if (node is RFC.PropertyApplicatorNode || node is RFC.BoreholeApplicationNode || node is RFC.DiscardedOperationNode ||
                    node is RFC.BoundaryApplicationGeometryNode || node is RFC.BoreholeNode || node is RFC.QueryNode ||
                    node is RFC.DiscardedGeometryNode ||
                    (node.Role != OPERATION_ROLE && node.Role != GEOLOGY_ROLE && node.Role != EXCAVATION_ROLE && node.Role != CONSTRUCTION_ROLE))
                {
                    isExternalPiece = false;
                }
                SetIsExternalPiece(node, isExternalPiece);
            }
        }

        public override IEnumerable<RFC.GeometryNode> getVolumeAndBoreholeLeaves()
        {
            // The leaf test ignores property-applicator and borehole-application children, so a
            // volume whose only child is a BoreholeApplicationNode counts here but not in
            // getVolumeLeaves; boundary application nodes are always excluded.
            return GeometryNodes.Where(n => !(n is RFC.BoundaryApplicationGeometryNode) && n.Children.Count((on =>   !(on is RFC.PropertyApplicatorNode) &&  !(on is RFC.BoreholeApplicationNode))) == 0);
        }

        public override IEnumerable<RFC.GeometryNode> getVolumeLeaves()
        {
            // Only property-applicator children are ignored here, so any other child, including a
            // borehole application, makes the node a non-leaf.
            return GeometryNodes.Cast<RFC.GeometryNode>().Where(n => !(n is RFC.BoundaryApplicationGeometryNode) && n.Children.Count((on => !(on is RFC.PropertyApplicatorNode))) == 0);
        }

        public override IEnumerable<RFC.GeometryNode> GetCutableNodes()
        {
            // This is silly - but the brackets play a role regardless (I believe ReSharper gets confused). It also used not to handle bolts, since bolts may derive
            // from the entire volume.
            var modelLeaves = getModelLeaves();
            // Model leaves are put in a HashSet so each membership test in the filter is a
            // constant-time lookup instead of a scan.
            HashSet<RFC.GeometryNode> modelLeavesHash = new HashSet<RFC.GeometryNode>(modelLeaves);
            // && binds tighter than ||, so geology and excavation nodes must be volumes while
            // water-surface role nodes need not be; the outer parentheses make the model-leaf test
            // apply to both.
            return GeometryNodes.Cast<RFC.GeometryNode>().Where(n => modelLeavesHash.Contains(n) && ((n.Role == GEOLOGY_ROLE || n.Role == EXCAVATION_ROLE) && RFC.Geometer.IsVolume(n.CleanEntity) || n.Role == WATERSURFACE_ROLE));
        }

        public IEnumerable<RFC.GeometryNode> getGeometryBeforeSplit()
        {
            // Not limited to leaves: takes geology and excavation volumes that are not
            // SplittedGeometryNode and have no transformation, difference, union or intersection
            // child. Other children, such as applicators, do not exclude a node.
            return GeometryNodes.Cast<RFC.GeometryNode>().Where(gn => (gn.Role == GEOLOGY_ROLE || gn.Role == EXCAVATION_ROLE) && RFC.Geometer.IsVolume(gn.CleanEntity)).Where(gn => !(gn is RFC.SplittedGeometryNode) && !gn.Children.Any(on => (on is RFC.TransformationNode) || (on is RFC.DifferenceNode) || (on is RFC.UnionNode) || (on is RFC.IntersectionNode)));
        }

        public IEnumerable<RFC.GeometryNode> getLeafJointNodes()
        {
            // This is silly - but the brackets play a role regardless (I believe ReSharper gets confused). It also used not to handle bolts, since bolts may derive
            // from the entire volume.
            var modelLeaves = getModelLeaves();
            HashSet<RFC.GeometryNode> modelLeavesHash = new HashSet<RFC.GeometryNode>(modelLeaves);
            // Role-based, so trimmed and untrimmed joint nodes are both returned as long as they
            // are model leaves in the joint-surface role.
            return GeometryNodes.Where(n => n.Role == JOINTSURFACE_ROLE && modelLeavesHash.Contains(n));
        }

        public RFC.GeometryNode getGeometryNodeFromID(string UID) 
        { 
            // Linear scan over GeometryNodes; First throws InvalidOperationException when no node
            // has this UID, and with duplicate UIDs the first in GeometryNodes order is returned.
            var res = (GeometryNodes.Where(node => node.UID == UID));
            return res.First();
        }

        public IEnumerable<RFC.GeometryNode> getLeafUntrimmedJointNodes()
        {
            // This is silly - but the brackets play a role regardless (I believe ReSharper gets confused). It also used not to handle bolts, since bolts may derive
            // from the entire volume.
            var modelLeaves = getModelLeaves();
            HashSet<RFC.GeometryNode> modelLeavesHash = new HashSet<RFC.GeometryNode>(modelLeaves);
            // Type-based rather than role-based, so trim nodes are left out and the role is not
            // checked.
            return GeometryNodes.Where(n => (n is MeasuredJointsNode || n is SyntheticJointsNode || n is JointSurfaceGeometryNode) && modelLeavesHash.Contains(n));
        }

        public List<RFC.GeometryNode> getAllOriginalJointNodes()
        {
            // Untrimmed leaves are added as they are; trimmed leaves are replaced by the first
            // parent of their JointsTrimOperationNode. There is no de-duplication, so two trimmed
            // leaves from the same trim operation add their parent twice, and a missing or
            // non-geometry parent adds a null entry.
            List<RFC.GeometryNode> jointNodes = new List<RFC.GeometryNode>();
            var leafJointNodes = getLeafJointNodes();
            foreach (RFC.GeometryNode jNode in leafJointNodes)
            {
                if (jNode is SyntheticJointsNode || jNode is MeasuredJointsNode || jNode is JointSurfaceGeometryNode)
                {
                    jointNodes.Add(jNode);
                }

                else if (jNode is SyntheticJointsTrimNode || jNode is MeasuredJointsTrimNode || jNode is JointSurfaceTrimGeometryNode)
                {
                    // A trimmed leaf whose ParentOperation is not a JointsTrimOperationNode
                    // contributes nothing.
                    JointsTrimOperationNode jointsTrimOp = jNode.ParentOperation as JointsTrimOperationNode;
                    if (jointsTrimOp != null)
                        jointNodes.Add(jointsTrimOp.Parents?.FirstOrDefault() as RFC.GeometryNode);
                }
            }
            return (jointNodes);
        }

        public List<SyntheticJointsNode> getOriginalSyntheticJointNodes()
        {
            // Same mapping as getAllOriginalJointNodes limited to synthetic joints; a trim
            // operation whose first parent is not a SyntheticJointsNode adds a null entry through
            // the `as` cast.
            List<SyntheticJointsNode> jointNodes = new List<SyntheticJointsNode>();
            var leafJointNodes = getLeafJointNodes();
            foreach (RFC.GeometryNode jNode in leafJointNodes)
            {
                SyntheticJointsNode jointNode = jNode as SyntheticJointsNode;
                if (jointNode != null)
                {
                    jointNodes.Add(jointNode);
                }
                else
                {
                    SyntheticJointsTrimNode syntheticJointsTrim = jNode as SyntheticJointsTrimNode;
                    if (syntheticJointsTrim != null)
                    {
                        JointsTrimOperationNode jointsTrimOp = syntheticJointsTrim.ParentOperation as JointsTrimOperationNode;
                        if (jointsTrimOp != null)
                            jointNodes.Add(jointsTrimOp.Parents?.FirstOrDefault() as SyntheticJointsNode);
                    }
                }
            }
            return (jointNodes);
        }

        public List<MeasuredJointsNode> getOriginalMeasuredJointNodes()
        {
            // Same mapping for measured joints; leaves of other joint types are skipped, and a
            // non-measured first parent adds null.
            List<MeasuredJointsNode> jointNodes = new List<MeasuredJointsNode>();
            var leafJointNodes = getLeafJointNodes();
            foreach (RFC.GeometryNode jNode in leafJointNodes)
            {
                MeasuredJointsNode measuredJointNode = jNode as MeasuredJointsNode;
                if (measuredJointNode != null)
                {
                    jointNodes.Add(measuredJointNode);
                }
                else
                {
                    MeasuredJointsTrimNode measureJointsTrimNode = jNode as MeasuredJointsTrimNode;
                    if (measureJointsTrimNode != null)
                    {
                        JointsTrimOperationNode jointsTrimOp = measureJointsTrimNode.ParentOperation as JointsTrimOperationNode;
                        if (jointsTrimOp != null)
                            jointNodes.Add(jointsTrimOp.Parents?.FirstOrDefault() as MeasuredJointsNode);
                    }
                }
            }
            return (jointNodes);
        }

        public List<JointSurfaceGeometryNode> getOriginalJointSurfaceGeometryNodes()
        {
            // Same mapping for joint-surface geometry; leaves of other joint types are skipped,
            // and a first parent of another type adds null.
            List<JointSurfaceGeometryNode> jointNodes = new List<JointSurfaceGeometryNode>();
            var leafJointNodes = getLeafJointNodes();
            foreach (RFC.GeometryNode jNode in leafJointNodes)
            {
                JointSurfaceGeometryNode jointSurfaceNode = jNode as JointSurfaceGeometryNode;
                if (jointSurfaceNode != null)
                {
                    jointNodes.Add(jointSurfaceNode);
                }
                else
                {
                    JointSurfaceTrimGeometryNode jointSurfaceTrimNode = jNode as JointSurfaceTrimGeometryNode;
                    if (jointSurfaceTrimNode != null)
                    {
                        JointsTrimOperationNode jointsTrimOp = jointSurfaceTrimNode.ParentOperation as JointsTrimOperationNode;
                        if (jointsTrimOp != null)
                            jointNodes.Add(jointsTrimOp.Parents?.FirstOrDefault() as JointSurfaceGeometryNode);
                    }
                }
            }
            return (jointNodes);
        }

        public List<SyntheticJointsBase> getLeafSyntheticJointNodes()
        {
            // Filters the leaf joint nodes by base class and copies them into a new list on each
            // call.
            return getLeafJointNodes().Where(jn => jn is SyntheticJointsBase).Cast<SyntheticJointsBase>().ToList();
        }

        public List<MeasuredJointsBase> getLeafMeasuredJointNodes()
        {
            return getLeafJointNodes().Where(jn => jn is MeasuredJointsBase).Cast<MeasuredJointsBase>().ToList();
        }

        public List<JointSurfaceBase> getLeafJointSurfaceGeometryNodes()
        {
            return getLeafJointNodes().Where(jn => jn is JointSurfaceBase).Cast<JointSurfaceBase>().ToList();
        }

        /// <summary>
        /// Divide the geometry by the joint surfaces and add the resulting operation to the graph.
        /// </summary>
        /// <returns>the divide-all operation node added to the graph</returns>
        public RFC.DivideAllOperationNode addJointSurfaceDivideAll(IEnumerable<RFC.IGraphGeometryNode> inactive_exps = null, IEnumerable<RFC.IGraphGeometryNode> inactive_spls = null, RFC.GeomProcArgs gpa = null, RFC.RFCBackgroundWorker bw = null)
        {
            // The lambda captures op and is handed, with bw, to RunOnGUIIfPossible;
            // addGeomProcOperationNode receives whatever op holds once that call returns, together
            // with gpa and bw, and its result is returned.
            RFC.DivideAllOperationNode op = null;

            RFC.RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new JointSurfaceDivideAllOperationNode(this, inactive_exps, inactive_spls, gpa, bw);
            }), bw);

            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Finds all geometry nodes in the water surface role
        /// </summary>
        /// <returns>Enumerable of all water surface geometry nodes</returns>
        public IEnumerable<RFC.GeometryNode> getWaterSurfaces()
        {
            // Role-based: includes both water-surface node types and any other node placed in the
            // water-surface role.
            return GeometryNodes.Cast<RFC.GeometryNode>().Where(n => n.Role == WATERSURFACE_ROLE);
        }

        public List<PhreaticCondition> getWaterGridsProperties()
        {
            List<PhreaticCondition> phreaticWaterSurfacePiezoGrids = new List<PhreaticCondition>();            
            IEnumerable<RFC.GeometryNode> pwpPointSetNodes = GeometryNodes.Where(n => n.Role == PWP_POINT_SET);
            // The explicit element type in foreach casts each node, so a node in the PWP point-set
            // role that is not an RFC.PWPPointSetNode throws InvalidCastException. The colour
            // comes from the first PropertyData applied to the node.
            foreach (RFC.PWPPointSetNode waterGri in pwpPointSetNodes)
            {
                PhreaticCondition.WaterType wt = PhreaticCondition.WaterType.PWP_POINT_SET;
                phreaticWaterSurfacePiezoGrids.Add(new PhreaticCondition(wt, waterGri.Name, waterGri.UID, waterGri.AppliedProperties.GetFirstOfType<RFC.PropertyData>().Colour, PhreaticCondition.ParameterType.NONE));
            }
            return phreaticWaterSurfacePiezoGrids;
        }

        public List<PhreaticCondition> getPhreaticWaterSurfaceProperties()
        {
            List<PhreaticCondition> phreaticWaterSurfaceProperties = new List<PhreaticCondition>();
            IEnumerable<RFC.GeometryNode> waterSurfaces = GeometryNodes.Where(n => n.Role == WATERSURFACE_ROLE);
            foreach (RFC.GeometryNode wn in waterSurfaces)
            {
                // The subtype is read from current_property; for a by-location node that property
                // is cast to RFC.WaterSurfaceData first.
                string role = string.Empty;
                if (wn is RFC.WaterSurfaceGeometryNode)
                {
                    role = (wn as RFC.WaterSurfaceGeometryNode).current_property.role_sub_type;
                }
                else if (wn is RFC.WaterSurfaceByLocationNode)
                {
                    role = ((RFC.WaterSurfaceData)(wn as RFC.WaterSurfaceByLocationNode).current_property).role_sub_type;
                }
                // Only water-table and piezometric-surface subtypes are listed. A water surface of
                // any other subtype gets WaterType.WATER_SURFACE but is not added.
                PhreaticCondition.WaterType wt = role == RFC.CAD3DGraph.WATERTABLE_ROLE ? PhreaticCondition.WaterType.WATER_SURFACE : role == RFC.CAD3DGraph.PIEZOSURFACE_ROLE ? PhreaticCondition.WaterType.PIEZOMETRIC_LINE : PhreaticCondition.WaterType.WATER_SURFACE;
                // A piezometric subtype yields a PIEZOMETRIC_LINE entry and a water-table subtype
                // a WATER_SURFACE entry; both carry name, UID and the colour of the first applied
                // PropertyData.
                if (role == RFC.CAD3DGraph.WATERTABLE_ROLE)
                    phreaticWaterSurfaceProperties.Add(new PhreaticCondition(wt, wn.Name, wn.UID, wn.AppliedProperties.GetFirstOfType<RFC.PropertyData>().Colour, PhreaticCondition.ParameterType.NONE));
                else if (role == RFC.CAD3DGraph.PIEZOSURFACE_ROLE)
                    phreaticWaterSurfaceProperties.Add(new PhreaticCondition(wt, wn.Name, wn.UID, wn.AppliedProperties.GetFirstOfType<RFC.PropertyData>().Colour, PhreaticCondition.ParameterType.NONE));

            }
            return phreaticWaterSurfaceProperties;
        }

        public int NumWaterTables
        {
            get
            {
                // Recomputed on every read by scanning Nodes: counts nodes in the water-surface
                // role whose subtype is the water-table role, for either water-surface node type.
                List<RFC.CAD3DNode> retList = Nodes.Where(x => x.Role == RFC.CAD3DGraph.WATERSURFACE_ROLE && ((x is RFC.WaterSurfaceByLocationNode && ((RFC.WaterSurfaceData)(x as RFC.WaterSurfaceByLocationNode).current_property).role_sub_type == RFC.CAD3DGraph.WATERTABLE_ROLE)
                || (x is RFC.WaterSurfaceGeometryNode && (x as RFC.WaterSurfaceGeometryNode).current_property.role_sub_type == RFC.CAD3DGraph.WATERTABLE_ROLE))).ToList();
                if (retList != null)
                    return retList.Count;
                else
                    return 0;
            }
        }

        public int NumPiezoLines
        {
            get
            {
                // Same scan as NumWaterTables, counting the piezometric-surface subtype instead.
                List<RFC.CAD3DNode> retList = Nodes.Where(x => x.Role == RFC.CAD3DGraph.WATERSURFACE_ROLE && ((x is RFC.WaterSurfaceByLocationNode && ((RFC.WaterSurfaceData)(x as RFC.WaterSurfaceByLocationNode).current_property).role_sub_type == RFC.CAD3DGraph.PIEZOSURFACE_ROLE)
                || (x is RFC.WaterSurfaceGeometryNode && (x as RFC.WaterSurfaceGeometryNode).current_property.role_sub_type == RFC.CAD3DGraph.PIEZOSURFACE_ROLE))).ToList();
                if (retList != null)
                    return retList.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// converts a geometry node to a primitive geometry node.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="initialize_later"></param>
        /// <returns></returns>
        public RFC.PrimitiveGeomNode ConvertToPrimitiveGeom(RFC.GeometryNode input, bool initialize_later)
        {
            // A null input gives null. The conversion keeps the clean entity, name, role and
            // applied properties, passes no original entity, and requires sub-entities only when
            // the input has a Sub.
            if (input == null)
            {
                return null;
            }
            return ConvertToPrimitiveGeom(null, input.CleanEntity, input.Name, input.Role, input.AppliedProperties, input.Sub != null, initialize_later);
        }

        // NOTE THAT THIS IS ALSO USED FOR POINT DATA CONVERSION.
        // I HAD TO SPLIT THE ORIGINAL ONE INTO TWO TO MAKE IT WORK
        public RFC.PrimitiveGeomNode ConvertToPrimitiveGeom(devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt,
            string name, string role, RFC.StageFactors.StageDictionary<RFC.PropertyData> properties, bool requires_subentities, bool initializeLater)
        {
            // Every call makes a fresh GUID, so the new node never shares an identity with its
            // source; it is returned without being added to the graph.
            var newNode = new RFC.PrimitiveGeomNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, requires_subentities, initializeLater)
            {
                Role = role
            };

            if (properties != null)
            {
                // Properties are applied in stage order from OrderedStageValues; with null
                // properties the node is returned with none applied.
                newNode.ApplyProperties(properties.OrderedStageValues());
            }
            return newNode;
        }

        public RFC.PredividedExternalPieceNode addPredividedExternalPiece(devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, string name, string role, RFC.PropertyData appliedProperty, bool initializeLater)
        {
            RFC.PredividedExternalPieceNode newNode = null;
            // The same property is applied to every stage, and unlike ConvertToPrimitiveGeom the
            // node is added to the graph before it is returned.
            newNode = new RFC.PredividedExternalPieceNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, initializeLater) { Role = role };
            newNode.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(newNode);
            return newNode;
        }


        /// <summary>
        /// Add a plane query node and relevant operation node if required.
        /// </summary>
        /// <param name="plane">The plane upon which to query</param>
        /// <param name="name">Name of the query</param>
        /// <returns>The new query node</returns>
        public virtual RFC.PlaneQueryNode addPlaneQuery(Plane plane, string name, int resultMaterial, bool initializeLater)
        {
            // Delegates with a null label.
            return addPlaneQuery(plane, name, null, resultMaterial, initializeLater);
        }


        public virtual RFC.PlaneQueryNode addPlaneQuery(Plane plane, string name, RFC.LabelModel label, int resultMaterial, bool initializeLater)
        {
            RFC.PlaneQueryNode newNode = new RFC.PlaneQueryNode(plane, Guid.NewGuid().ToString(), name, label, this, resultMaterial, initializeLater);
            // The plane query is intersected with the bounding volume before it is added to the
            // graph.
            newNode.IntersectWithBoundingVolume(true);
            NodesWritable.Add(newNode);
            return newNode;
        }

        public virtual void invalidateInterpretNodes()
        {
            // Query nodes and contour-plane nodes have their values invalidated; the else-if means
            // a node matching both types is invalidated once, through the QueryNode path, and all
            // other nodes are left alone.
            foreach (RFC.GeometryNode geomNode in GeometryNodes)
            {
                if (geomNode is RFC.QueryNode)
                {
                    ((RFC.QueryNode)geomNode).InvalidateValues();
                }
                else if (geomNode is RFC.ContourPlaneNode)
                {
                    (geomNode as RFC.ContourPlaneNode).InvalidateValues();
                }
            }
        }

        public override RFC.UndoableAction DeleteMultipleNodesAction(IReadOnlyList<RFC.CAD3DNode> nodes)
        {
            // The action is built against SolveTorProj.GeomGraph, and DeleteResultsNodeIfPresent
            // runs it through this override.
            return new JointBlock_Model.Actions.DeleteMultipleNodesAction(SolveTorProj.GeomGraph, nodes);
        }

        public JointSurfaceOperationNode addJointSurfaceOperationNode(IEnumerable<RFC.GeometryNode> gns, JointData interfaceProperty, out string log)
        {
            log = null;
            // A null node set or null property returns null with log left null, and no node is
            // created.
            if (gns == null || interfaceProperty == null)
            {
                return null;
            }
             // The nodes are copied to an array and the operation gets a new GUID and the name
             // "<joint surfaces>".
             JointSurfaceOperationNode joOp = new JointSurfaceOperationNode(Guid.NewGuid().ToString(), "<joint surfaces>", gns.ToArray(), interfaceProperty, this);
            bool success = joOp.perform();
            if (success)
            {
                // The batching check is given twice the child count, e.g. 5 joint leaves give 10;
                // when it says yes, the adds are bracketed by begin/endLongNodeListOperation. The
                // operation is added before its children, and when perform fails nothing is added
                // and null is returned.
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(joOp.Children.Count * 2);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(joOp);
                foreach (RFC.CAD3DNode jointLeaf in joOp.Children)
                {
                    NodesWritable.Add(jointLeaf);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
            }
            if (!success)
            {
                return null;
            }
            return joOp;
        }

        public MeasuredJointsNode addMeasuredJointNode(string name, MeasuredJointData data)
        {
            AnalysisSettings analysisSettings = SolveTorProj.AnalysisSetting; 

            // The global offset is read from the project's AlroRioGraph; the property is applied
            // to all stages before buildJointEntities, and the node is added only after its
            // entities are built.
            MeasuredJointsNode mjn  = new MeasuredJointsNode(Guid.NewGuid().ToString(), name, this, false, analysisSettings, SolveTorProj.AlroRioGraph.GlobalOffset);
            mjn.ApplyPropertyForAllStages(data);
            mjn.buildJointEntities();
            NodesWritable.Add(mjn);
            return (mjn);
        }

        public SyntheticJointsNode addSyntheticJointNode(string guid, string name, SyntheticJointData data, SyntheticJointParameters parameters)
        {
            AnalysisSettings analysisSettings = SolveTorProj.AnalysisSetting;

            // Here the caller supplies the GUID, and no global offset is passed, unlike
            // addMeasuredJointNode; the property is applied before entities are built and then the
            // node is added.
            SyntheticJointsNode sjn = new SyntheticJointsNode(guid, name, parameters, this, false, analysisSettings);
            sjn.ApplyPropertyForAllStages(data);
            sjn.buildJointEntities();
            NodesWritable.Add(sjn);
            return (sjn);
        }

        public JointsTrimOperationNode addJointsTrimOperationNode(List<devDept.Eyeshot.Entities.Mesh> croppedJoints, RFC.GeometryNode jointsNode, IEnumerable<string> trimVolumesIDs)
        {
            // The cropped meshes, the source joints node and the trim volume IDs go to the
            // operation, whose perform decides the children.
            JointsTrimOperationNode jtn = new JointsTrimOperationNode(Guid.NewGuid().ToString(), "<trim joints>", this, croppedJoints, jointsNode, trimVolumesIDs);
            bool success = jtn.perform();

            if(success)
            {
                // The batching check counts the operation plus its children, e.g. 3 trimmed
                // children give 4; when perform fails nothing is added and null is returned.
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + jtn.Children.Count);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(jtn);
                foreach (RFC.CAD3DNode n in jtn.Children)
                {
                    NodesWritable.Add(n);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
                return jtn;
            }
            else
            {
                return null;
            }
        }

        public JointTraceOperationNode addJointTrace(IEnumerable<devDept.Eyeshot.Entities.LinearPath> jointTraceList, Dictionary<RFC.Stage, JointTraceData> stage2JointTracePropertyDatas)
        {
            // The per-stage trace properties are passed to the operation, which builds its
            // children when perform runs.
            JointTraceOperationNode jtn = new JointTraceOperationNode(Guid.NewGuid().ToString(), "<Create Joint Trace>", jointTraceList, this, stage2JointTracePropertyDatas);
            bool success = jtn.perform();

            if (success)
            {
                try
                {
                    // Same batching as the other add methods: the operation first, then each
                    // child, bracketed when the count of one plus the children asks for it.
                    bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + jtn.Children.Count);
                    if (doBeginEndListOp)
                    {
                        beginLongNodeListOperation();
                    }

                    NodesWritable.Add(jtn);
                    foreach (RFC.CAD3DNode n in jtn.Children)
                    {
                        NodesWritable.Add(n);
                    }
          
                    if (doBeginEndListOp)
                    {
                        endLongNodeListOperation();
                    }

                }
                catch (Exception ex)
                {
                    string inner = ex.Message;
                }

                return jtn;
            }
            
            return null;
        }

        public JointBlockBoltOperationNode addBoltToGraph(RFC.EntityPiece piece, RFC.BoltApplicationProperties boltAppProps, Point3D location, BlockJointBoltData appliedProperty, RFC.BoundaryApplicationDuration duration)
        {
            JointBlockBoltOperationNode retVal = null;
            // A single bolt is wrapped as one-element parent, piece and location lists so it uses
            // the same operation constructor as bolt patterns.
            var parents = new List<RFC.GeometryNode>() { piece.ViewIndependentNode };
            List<RFC.EntityPiece> pieces = new List<RFC.EntityPiece>() { piece };
            List<Point3D> locations = new List<Point3D>() { location };

            Dictionary<int, int> point_to_entity_piece = new Dictionary<int, int>();
            // Maps location index 0 to piece index 0, the only entries in the lists above.
            point_to_entity_piece.Add(0, 0);

            JointBlockBoltOperationNode bltNode = new JointBlockBoltOperationNode(Guid.NewGuid().ToString(), "<bolt>", parents, pieces, locations, point_to_entity_piece, appliedProperty, boltAppProps, duration, this);
            // The role is set before perform and set again on success below.
            bltNode.Role = BOUNDARY_ROLE;
            // The operation is attached to the piece's node before perform; when perform fails it
            // is detached again, so the parent keeps no link to an operation that was never added.
            piece.ViewIndependentNode.attachOperation(bltNode);

            if (bltNode.perform())
            {
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + bltNode.Children.Count);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(bltNode);
                // foreach casts each child to RFC.DerivedGeometryNode, so a child of any other
                // type throws InvalidCastException.
                foreach (RFC.DerivedGeometryNode child in bltNode.Children)
                {
                    NodesWritable.Add(child);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
                retVal = bltNode;
            }
            else
            {
                piece.ViewIndependentNode.detachOperation(bltNode);
            }
            if (retVal != null)
                retVal.Role = BOUNDARY_ROLE;

            return retVal;
        }


        /// <summary>
        /// Add new bolt pattern to graph
        /// </summary>
        /// <param name="parents">the parents that are bolted</param>
        /// <param name="imprint_operand">a node which is designed to act as an imprint operand for the pattern area.</param>
        /// <param name="imprint_nodes">nodes which are designed to act as an imprint node on to the geometry</param>
        /// <returns></returns>
        public JointBlockBoltOperationNode addBoltPatternToGraph(List<RFC.GeometryNode> parents, List<RFC.EntityPiece> pieces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece, RFC.BoltApplicationProperties boltAppProps, 
            BlockJointBoltData appliedProperty, RFC.BoundaryApplicationDuration duration, RFC.GeometryNode imprint_operand = null, List<RFC.GeometryNode> imprint_nodes = null, RFC.BCApplicationWizardParameters params_ = null)
        {
            JointBlockBoltOperationNode retVal = null;
            // Imprint operand, imprint nodes and wizard parameters are forwarded to the operation,
            // each possibly null.
            JointBlockBoltOperationNode bltNode = new JointBlockBoltOperationNode(Guid.NewGuid().ToString(), "<bolt pattern>", parents, pieces, locations, point_to_entity_piece, appliedProperty, boltAppProps, duration, this, imprint_operand, imprint_nodes, params_);
            bltNode.Role = BOUNDARY_ROLE;

            // The operation is attached to every parent before perform; on failure it is detached
            // from all of them and null is returned.
            foreach (var parent in parents)
            {
                parent.attachOperation(bltNode);
            }
            
            if (bltNode.perform())
            {
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + bltNode.Children.Count);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                // The operation is added before its children, all inside the optional long-list
                // batch.
                NodesWritable.Add(bltNode);
                foreach (RFC.DerivedGeometryNode child in bltNode.Children)
                {
                    NodesWritable.Add(child);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
                retVal = bltNode;
            }
            else
            {
                foreach (var parent in parents)
                {
                    parent.detachOperation(bltNode);
                }
            }
            if (retVal != null)
                retVal.Role = BOUNDARY_ROLE;
            return retVal;
        }

        /// <summary>
        /// A boundary condition for support pressure.
        /// </summary>
        /// <param name="parents">the geometry node parents to be considered in application</param>
        /// <param name="appliedProperty">the support pressure property that should be assigned</param>
        /// <param name="duration">the application duration of the BC</param>
        /// <param name="imprint_operand">if not null, this operand is used to imprint the support pressure geometry.</param>
        /// <param name="imprint_nodes">if not null, these nodes are used to as imprint nodes that clean the application.</param>
        /// <returns></returns>
        public virtual SupportPressureOperationNode AddSupportPressure(IList<RFC.GeometryNode> parents, IList<RFC.EntityPiece> surface, IList<RFC.EntityPiece> edges, IList<RFC.EntityPiece> vertices, 
            RFC.PropertyData appliedProperty, RFC.BoundaryApplicationDuration duration, RFC.GeometryNode imprint_operand = null, List<RFC.GeometryNode> imprint_nodes = null, RFC.BCApplicationWizardParameters params_ = null)
        {
            SupportPressureOperationNode retVal = null;
            // Entities - default
            var imposedEntities = new List<RFC.EntityPiece>(3);
            // Entities are collected in the order surface, edges, vertices; null lists are
            // skipped, so with all three null the operation gets an empty list. The capacity of 3
            // is only an initial size.
            if (surface != null)
                imposedEntities.AddRange(surface);
            if (edges != null)
                imposedEntities.AddRange(edges);
            if (vertices != null)
                imposedEntities.AddRange(vertices);

            // Generate the Support Pressure operation
            SupportPressureOperationNode operationNode = new SupportPressureOperationNode(Guid.NewGuid().ToString(), "<support pressure>", parents, imposedEntities,
                appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);
            
            foreach (RFC.GeometryNode parent in parents)
            {
                // Every parent gets the operation attached before perform runs.
                parent.attachOperation(operationNode);
            }

            // Perform SP operation
            if (operationNode.perform())
            {
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + operationNode.Children.Count);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(operationNode);
                // OfType keeps only geometry-node children and ToList copies them before they are
                // added.
                foreach (RFC.GeometryNode child in operationNode.Children.OfType<RFC.GeometryNode>().ToList())
                {
                    NodesWritable.Add(child);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
                retVal = operationNode;
            }
            else
            {
                // When perform fails the operation is detached from every parent, nothing is
                // added, and null is returned.
                foreach (RFC.GeometryNode parent in parents)
                {
                    parent.detachOperation(operationNode);
                }
            }
            return retVal;
        }

        public virtual ShotcreteOperationNode AddShotcrete(IList<RFC.GeometryNode> parents, IList<RFC.EntityPiece> surface, IList<RFC.EntityPiece> edges, IList<RFC.EntityPiece> vertices,
            RFC.PropertyData appliedProperty, RFC.BoundaryApplicationDuration duration, RFC.GeometryNode imprint_operand = null, List<RFC.GeometryNode> imprint_nodes = null, RFC.BCApplicationWizardParameters params_ = null)
        {
            ShotcreteOperationNode retVal = null;
            // Entities - default
            var imposedEntities = new List<RFC.EntityPiece>(3);
            // Same entity collection as AddSupportPressure: surface, then edges, then vertices,
            // with null lists skipped.
            if (surface != null)
                imposedEntities.AddRange(surface);
            if (edges != null)
                imposedEntities.AddRange(edges);
            if (vertices != null)
                imposedEntities.AddRange(vertices);

            // Generate the Shotcrete operation
            ShotcreteOperationNode operationNode = new ShotcreteOperationNode(Guid.NewGuid().ToString(), "<shotcrete layer>", parents, imposedEntities,
                appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);

            // The shotcrete operation is attached to every parent before perform, mirroring
            // AddSupportPressure.
            foreach (RFC.GeometryNode parent in parents)
            {
                parent.attachOperation(operationNode);
            }

            // Perform shotcrete operation
            if (operationNode.perform())
            {
                bool doBeginEndListOp = getShouldBeginLongNodeListOperation(1 + operationNode.Children.Count);
                if (doBeginEndListOp)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(operationNode);
                // Only geometry-node children are added, copied to a list first, after the
                // operation itself.
                foreach (RFC.GeometryNode child in operationNode.Children.OfType<RFC.GeometryNode>().ToList())
                {
                    NodesWritable.Add(child);
                }
                if (doBeginEndListOp)
                {
                    endLongNodeListOperation();
                }
                retVal = operationNode;
            }
            else
            {
                // On failure the operation is detached from every parent and null is returned, so
                // the graph is left without it.
                foreach (RFC.GeometryNode parent in parents)
                {
                    parent.detachOperation(operationNode);
                }
            }
            return retVal;
        }

    }
}
