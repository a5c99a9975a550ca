/*
 * Declares the action-provider contracts, each extending IGraphActionProvider, for adding support
 * pressure and shotcrete operation nodes to the graph and for seismic loading. Both Add methods
 * take parent geometry nodes, surface, edge and vertex pieces, an applied property and a duration,
 * with imprint and wizard parameters that are optional and default to null.
 */
using System.Collections.Generic;

namespace JointBlock_Model
{
    public interface ILoadActionProvider : IGraphActionProvider
    {
        Model.SupportPressureOperationNode AddSupportPressure(IList<RFC.GeometryNode> parents, IList<RFC.EntityPiece> surface,
            IList<RFC.EntityPiece> edges, IList<RFC.EntityPiece> vertices, RFC.PropertyData appliedProperty,
            RFC.BoundaryApplicationDuration duration, RFC.GeometryNode imprint_operand = null,
            List<RFC.GeometryNode> imprint_nodes = null,  RFC.BCApplicationWizardParameters params_ = null);
    }

    /// <summary>
    /// Also exposes the shotcrete properties library.
    /// </summary>
    public interface IShotcreteActionProvider : IShotcretePropertiesLibraryProvider, IGraphActionProvider
    {
        Model.ShotcreteOperationNode AddShotcreteToGraph(IList<RFC.GeometryNode> parents, IList<RFC.EntityPiece> surface,
            IList<RFC.EntityPiece> edges, IList<RFC.EntityPiece> vertices, RFC.PropertyData appliedProperty,
            RFC.BoundaryApplicationDuration duration, RFC.GeometryNode imprint_operand = null,
            List<RFC.GeometryNode> imprint_nodes = null, RFC.BCApplicationWizardParameters params_ = null);
    }
    public interface ISeismicLoadActionProvider: IGraphActionProvider
    {
        /// <summary>
        /// This is read-only here, so changes go through UpdateSeismicLoading.
        /// </summary>
        JointBlockSeismicLoading SeismicLoading { get; }
        void UpdateSeismicLoading(JointBlockSeismicLoading seismicLoading);
        void SignalSeismicOverlayUpdate();
    }
}
