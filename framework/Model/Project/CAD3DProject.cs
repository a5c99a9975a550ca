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
        /// Besides the library's other properties, the loads into newUnit as their operations apply them (their magnitudes per area on faces,
        /// per length on edges, forces at vertices): the library's, and the one an operation holds apart from it (an edit to the selection gives it its own),
        /// and the values at the points of the wizard's shape, from which an edit in the wizard builds the load again.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            var applicators = GeomGraph.Nodes.OfType<PropertyApplicatorNode>().Where(o => o.AppliedProperty is LoadConditions).ToList();
            EntityLevel levelOf(PropertyData load) => applicators.Where(o => o.AppliedProperty.ID == load.ID).SelectMany(o => o.AppliedGeometry).Select(g => g.Item2).FirstOrDefault();
            foreach (var load in GetPropertyList().Concat(applicators.Select(o => o.AppliedProperty)).OfType<LoadConditions>().Distinct())
                load.ConvertToUnit(oldUnit, newUnit, levelOf(load));
            foreach (var op in applicators)
                foreach (BCPoint p in (op as IBCApplicationProvider)?.bc_application_parameters?.points ?? Enumerable.Empty<BCPoint>())
                    p.CommonValue = Units.SpecialConversions(p.CommonValue, oldUnit, newUnit, LoadConditions.MagnitudeKind(levelOf(op.AppliedProperty)));
        }
    }
}
