namespace RFC
{
    /// <summary>A staged project whose model is a graph of 3D geometry and the operations that build it.</summary>
    public abstract partial class CAD3DProject : StagedProject
    {
        protected CAD3DGraph _geomGraph;

        protected CAD3DProject(string location, bool tempLoc, ILongActionHandler longActionHandler, string title)
            : base(location, tempLoc, longActionHandler, title)
        {
        }

        public CAD3DGraph GeomGraph => _geomGraph;
    }
}
