namespace RFC
{
    public partial class GeometryNode
    {
        /// <summary>Whether the user may rename the node (in the visibility tree); off while a dialog edits it.</summary>
        public bool CanEditNodeName { get; set; } = true;
    }
}
