namespace RFC
{
    public partial class CAD3DGraph
    {
        /// <summary>True for the roles of the model's geometry (geology and excavation volumes) that supports are laid on.</summary>
        public static bool IsActiveGeometryRole(string role) => role == GEOLOGY_ROLE || role == EXCAVATION_ROLE;
    }
}
