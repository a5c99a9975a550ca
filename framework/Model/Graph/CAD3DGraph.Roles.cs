/*
 * Keeps the role names geometry can take, each role's display name and the node types it may hold.
 * The node types live in a static registry shared by every graph. GetApplicableRoles reads the
 * public constants below whose names end in "_ROLE" and keeps those the registry allows for the
 * node. The three-argument constructor first runs the staged-project constructor, then stores the
 * long-action handler and geometry settings.
 */
using System;
using System.Collections.Generic;

namespace RFC
{
    /// <summary>The names of the roles geometry takes in a model, and which node types each role may hold.</summary>
    public class RoleRegistry
    {
        /// <summary>
        /// Display names by role. Add for a role again replaces its name, and a role never added
        /// shows as itself, so Get("Bolt") returns "Bolt".
        /// </summary>
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>();
        /// <summary>
        /// A role missing here applies to every node type. A role given an empty array applies to
        /// none, because Array.Exists over no types is false.
        /// </summary>
        private readonly Dictionary<string, Type[]> _applicableTypes = new Dictionary<string, Type[]>();

        public void Add(string role, string displayName) => _names[role] = displayName;

        /// <summary>The display name of the role (the role itself when it has none).</summary>
        public string Get(string role) => _names.TryGetValue(role, out string name) ? name : role;

        /// <summary>The node types the role applies to (an empty list: none).</summary>
        public void SetApplicableTypes(string role, Type[] types) => _applicableTypes[role] = types;

        /// <summary>False only when the role was given applicable types and the node's type is not one of them.</summary>
        public bool IsApplicable(string role, CAD3DNode node) =>
            !_applicableTypes.TryGetValue(role, out Type[] types) || Array.Exists(types, t => t.IsInstanceOfType(node));
    }

    // The roles and settings 003's graph uses.
    public partial class CAD3DGraph
    {
        public const string BEAM_ROLE = "Beam";
        public const string BOLT_ROLE = "Bolt";
        public const string BOREHOLE_ROLE = "Borehole";
        public const string BOREHOLE_SURFACE_ROLE = "BoreholeSurface";
        public const string BOUNDARY_ROLE = "Boundary";
        public const string CLEANED_GEOM_ROLE = "CleanedGeom";
        /// <summary>
        /// Its name does not end in "_ROLE", so the base GetApplicableRoles never offers it as a
        /// role.
        /// </summary>
        public const string COMPUTE_TAB = "ComputeTab";
        public const string CONSTRUCTION_ROLE = "Construction";
        public const string DISCHARGE_ROLE = "Discharge";
        public const string DISPLACEMENT_ROLE = "Displacement";
        public const string DYNAMIC_BC_ROLE = "DynamicBc";
        /// <summary>
        /// The suffix follows "_ROLE" rather than ending the name, so the base GetApplicableRoles
        /// leaves this role out as well.
        /// </summary>
        public const string GEOLOGY_ROLE_PREDIVIDED = "GeologyPredivided";
        public const string GWBC_ROLE = "Gwbc";
        public const string INVALID_GEOM_ROLE = "InvalidGeom";
        public const string LINER_BC_ROLE = "LinerBc";
        public const string LINER_ROLE = "Liner";
        public const string MESH_QUALITY_ROLE = "MeshQuality";
        public const string MESH_QUERY_ROLE = "MeshQuery";
        public const string MESH_REFINE_ROLE = "MeshRefine";
        public const string MESH_ROLE = "Mesh";
        public const string OPERATION_ROLE = "Operation";
        public const string PIEZOSURFACE_ROLE = "Piezosurface";
        public const string PILE_ROLE = "Pile";
        public const string POINT_CLOUD_SURFACE_DATA_ROLE = "PointCloudSurfaceData";
        public const string PREVIEW_ROLE = "Preview";
        public const string PROBLEM_ROLE = "Problem";
        public const string PWPINTERPOLATION_ROLE = "Pwpinterpolation";
        /// <summary>
        /// Like COMPUTE_TAB, this name lacks the "_ROLE" ending and is skipped when applicable
        /// roles are gathered.
        /// </summary>
        public const string PWP_POINT_SET = "PwpPointSet";
        public const string QUERY_ROLE = "Query";
        public const string RESULTS_ROLE = "Results";
        public const string RESULT_ROLE = "Result";
        public const string SECTION_ROLE = "Section";
        public const string SEISMIC_DATA_ROLE = "SeismicData";
        public const string SLIDE3D_RESULT_ROLE = "Slide3DResult";
        public const string SLOPELIMITAREA_ROLE = "Slopelimitarea";
        public const string SLOPELIMITENTITY_ROLE = "Slopelimitentity";
        public const string SLOPELIMITNPSURFACE_ROLE = "Slopelimitnpsurface";
        public const string SLOPELIMITZSURFACE_ROLE = "Slopelimitzsurface";
        public const string SLOPELIMIT_ROLE = "Slopelimit";
        public const string SSR_AREA_ROLE = "SsrArea";
        public const string SSR_EXCLUDE_AREA_ROLE = "SsrExcludeArea";
        public const string SUPPORT_TAB_ROLE = "SupportTab";
        public const string TIME_QUERY_ROLE = "TimeQuery";
        public const string VISUALIZATION_ROLE = "Visualization";
        public const string WATERSURFACE_ROLE = "Watersurface";
        public const string WATERTABLE_ROLE = "Watertable";
        public const string WATER_LOAD_ROLE = "WaterLoad";
        public const string WICKDRAIN_ROLE = "Wickdrain";

        /// <summary>
        /// Static, so applicable types set for a role change what GetApplicableRoles returns on
        /// every graph at once.
        /// </summary>
        public static RoleRegistry Roles { get; } = new RoleRegistry();

        /// <summary>A graph whose long operations run through the handler, with the model's geometry settings.</summary>
        public CAD3DGraph(IStagedProject stagedProject, ILongActionHandler longActionHandler, GeometrySettings settings) : this(stagedProject)
        {
            // StagedProject is already set here by the chained constructor, which runs before this
            // body.
            LongActionHandler = longActionHandler;
            GeomSettings = settings;
        }

        /// <summary>
        /// Get-only, so only this constructor can set it and the handler. A graph made with the
        /// single-argument constructor keeps both null.
        /// </summary>
        public ILongActionHandler LongActionHandler { get; }
        public GeometrySettings GeomSettings { get; }
    }
}
