using System.Linq;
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

        /// <summary>
        /// The library's properties into newUnit, a load as its operation applies it (its magnitudes per area on faces, per length on
        /// edges, forces at vertices), and also the load an operation holds apart from the library's (an edit to the selection gives it its own).
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            var applicators = GeomGraph.Nodes.OfType<PropertyApplicatorNode>().Where(o => o.AppliedProperty is LoadConditions).ToList();
            EntityLevel levelOf(PropertyData load) => applicators.Where(o => o.AppliedProperty.ID == load.ID).SelectMany(o => o.AppliedGeometry).Select(g => g.Item2).FirstOrDefault();
            var library = GetPropertyList();
            foreach (PropertyData p in library)
                if (p is LoadConditions load)
                    load.ConvertToUnit(oldUnit, newUnit, levelOf(load));
                else
                    p.ConvertToUnit(oldUnit, newUnit);
            foreach (var load in applicators.Select(o => (LoadConditions)o.AppliedProperty).Distinct().Where(l => !library.Any(p => ReferenceEquals(p, l))))
                load.ConvertToUnit(oldUnit, newUnit, levelOf(load));
        }
    }
}
