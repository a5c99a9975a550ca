using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>A geometry node holding a set of points of known pore-water pressure (a water surface is interpolated through them).</summary>
    public partial class PWPPointSetNode : GeometryNode
    {
        public PWPPointSetNode(string uid, string name, Entity origEntity, Entity cleanEntity, CAD3DGraph graph)
            : base(uid, name, origEntity, cleanEntity, graph, false, false)
        {
        }

        /// <summary>Set while an edit reuses this node for a changed point set.</summary>
        public bool aux_reuse;
    }
}
