using System.Collections;
using System.Collections.Generic;
using RFC;
using RFC.UserDefSupport;
using JointBlock_Model.Model;
using devDept.Graphics;
using devDept.Geometry;

namespace JointBlock_Model
{
    /// <summary>
    /// Bolt-specific graph actions, adding single bolts or bolt patterns to the graph.
    /// </summary>
    public interface IBoltActionProvider : IBoltPropertiesLibraryProvider, IGraphActionProvider
    {
        void UpdateUserDefinedSupportFunctions(IList<UserDefinedSupport> userDefinedSupportFunctions);

        void SignalBoltOverlayTableUpdate();

        JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, 
            Point3D location, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration);

        /// <summary>
        /// point_to_entity_piece maps each index in locations to an index in pieces.
        /// </summary>
        JointBlockBoltOperationNode AddBoltPatternToGraph(List<GeometryNode> parents, List<EntityPiece> pieces,
            List<Point3D> locations, Dictionary<int,int> point_to_entity_piece, BoltApplicationProperties boltAppProps, BlockJointBoltData appliedProperty, 
            BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
            BCApplicationWizardParameters params_ = null);
    }

    public interface IGraphActionProvider
    {
        bool AddPropertyData(PropertyData appliedProperty);
        bool UpdatePropertyData(PropertyData appliedProperty);
        bool RemovePropertyData(PropertyData appliedProperty);
        void RemoveMagnitudeFromGraph(string uid);
        void UpdateMagnitudeFromGraph(string uid, double magnitude);
        void ComputeScaleFactors(bool raisePropertyChanged);
         string AddOrMakeUniqueName(string uid, string name);

        /// <summary>
        /// AddExistingNode : Takes ownership of the passed node. takes the node and sets the graph to be the owner.
        /// withdraw API is up to the caller: If you call this, ensure that the node you provide is not also attached 
        /// to some other graph structure, as it's now owned by this graph (even if the other ownership is indirect)
        /// </summary>
        /// <param name="operationNode"></param>
        /// <returns></returns>
        bool AddExistingNode(OperationNode operationNode);

        /// <summary>
        /// Takes ownership of the geometry node in the same way as the operation-node overload.
        /// </summary>
        bool AddExistingNode(GeometryNode geometryNode);

        bool RemoveSubTreeFromGraph(OperationNode operationNode);
        bool RemoveSubTreeFromGraph(GeometryNode geometryNode);

        string ActiveOperation { get; set; }
    }

    public interface IBoltPropertiesLibraryProvider
    {
        /// <summary>
        /// Available user defined support functions
        /// </summary>
        IEnumerable<UserDefinedSupport> UserDefinedSupportFunctions { get; }

        /// <summary>
        /// Available bolt properties.
        /// </summary>
        IEnumerable BoltPropertiesLibrary { get; }
    }

    /// <summary>
    /// Optional compression capacity, used in axial checks only when UseCompressionCapacity is
    /// true.
    /// </summary>
    public interface ICompressionBolt
    {
        /// <summary>
        /// User entered compression capacity
        /// </summary>
        double CompressionCapacity { get; set; }

        /// <summary>
        /// Does this bolt use compression capacity in axial checks?
        /// </summary>
        bool UseCompressionCapacity { get; set; }
    }
}
