namespace RFC
{
    public partial class CAD3DGraph
    {
        /// <summary>True for the roles of the pieces a boundary condition is laid on (loads, supports, bolts and the like).</summary>
        public static bool IsBoundaryRole(string role) =>
            role == LOAD_ROLE || role == BOLT_ROLE || role == BOUNDARY_ROLE || role == WATER_LOAD_ROLE || role == DYNAMIC_BC_ROLE
            || role == LINER_BC_ROLE || role == GWBC_ROLE || role == DISPLACEMENT_ROLE;
    }
}
