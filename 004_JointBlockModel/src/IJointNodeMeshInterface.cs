using RFC;
using OperationFramework;
using JointBlock_Model.Model;

namespace JointBlock_Model
{
    /// <summary>
    /// Interface defining the ability to manually cause a joints node to recompute its mesh
    /// </summary>
    public interface IJointsNodeCanRecomputeMeshInterface
    {
        /// <summary>
        /// Gets the nodeID of an IJointsNode
        /// </summary>
        string nodeID { get; }

        /// <summary>
        /// Registers the data repository within a manager on redo/append 
        /// </summary>
        void RegisterDataRepositoryIfAbsent(JointsNodeMeshRecomputationManager meshRecomputationManager);

        /// <summary>
        /// Kicks off recomputing the mesh and any children 
        /// </summary>
        bool TryMeshRecomputationOnDo(JointsNodeMeshRecomputationManager meshRecomputationManager);

        /// <summary>
        /// On an undo or redo of a graph, indicates if the node should recompute its mesh
        /// </summary>
        void MeshComputationOnUndoRedo(JointsNodeMeshRecomputationManager meshRecomputationManager);
    }

    /// <summary>
    /// Provides a means to track if the data repository of a joints node has changed
    /// </summary>
    public interface IJointsNodeDataRepositoryComparator<T> where T : IJointsNodeDataRepositoryComparator<T>
    {
        /// <summary>
        /// Indicates if the current data and the new data are identical
        /// </summary>
        bool IsJointsRepositoryDataIdentical(T currentData);

        /// <summary>
        /// Update the joints repository data
        /// </summary>
        void UpdateJointsRepositoryData(T currentData);
    }
}
