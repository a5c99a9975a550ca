using RFC;
using System.Collections.Generic;
using System.Windows.Ink;

namespace JointBlock_Model
{
    /// <summary>
    /// Interface containing interactions related to the IJointPropertiesLibraryProvider
    /// and the ability to insert new nodes into the graph
    /// </summary>
    public interface IJointActionProvider : IJointPropertiesLibraryProvider, IGraphActionProvider
    {
        /// <summary>
        /// Forcibly updates the joint overlay table
        /// </summary>
        void SignalJointOverlayTableUpdate();

        /// <summary>
        /// The number of discretizations used
        /// <para>Typically from a content listing</para>
        /// </summary>
        int NumDiscretizations { get; }

        /// <summary>
        /// rotation angle in degrees used to mirror joints
        /// </summary>
        double RotationAngle { get; }

        /// <summary>
        /// Sampling method used
        /// </summary>
        JointBlock_Model.StatisticsSettings.SamplingMethod SamplingMethod { get; }

        /// <summary>
        /// Signals that measured joint nodes have been added
        /// </summary>
        Model.MeasuredJointsNode AddMeasuredJointNode(
            string name, MeasuredJointData data);
        /// <summary>
        /// Gets measured joint nodes from measured joint data
        /// </summary>
        IList<Model.MeasuredJointsNode> GetMeasuredJointsNodes();
        /// <summary>
        /// Signals that the synthetic joint nodes have been added
        /// </summary>
        Model.SyntheticJointsNode AddSyntheticJointNode(string guid,
            string name, SyntheticJointData data, Model.SyntheticJointParameters parameters);
        /// <summary>
        /// Gets the synthetic joint nodes from synthetic joint data
        /// </summary>
        IList<Model.SyntheticJointsNode> GetSyntheticJointsNodes();
        /// <summary>
        /// Method to add joint surface and outputs a log
        /// </summary>
        Model.JointSurfaceOperationNode AddJointSurfaceNode(IEnumerable<RFC.GeometryNode> gns,
            JointData interfaceProperty, out string log);
        /// <summary>
        /// Gets the joint surface nodes from the operation nodes
        /// </summary>
        IList<Model.JointSurfaceGeometryNode> GetJointSurfaceNodes();
        /// <summary>
        /// Indicates if measured joint data can be provided for a given property ID
        /// </summary>
        bool TryGetIndividualMeasuredJointDataFromPropertyID(string propertyID,
            out RFC.PropertyData jointData);
        /// <summary>
        /// Adds a joint trace to the graph from a provided joint trace data
        /// </summary>
        Model.JointTraceOperationNode AddJointTrace(IEnumerable<devDept.Eyeshot.Entities.LinearPath> jointTraceList, 
            Dictionary<Stage, Model.JointTraceData> stage2JointTracePropertyDatas);
        /// <summary>
        /// Gets joint trace nodes from the from the Action Provider
        /// </summary>
        Model.JointTraceNode GetJointTraceNode();
    }

    /// <summary>
    /// Interface containing the joint group action properties library and the
    /// Joint Synthetic/Measured Data that governs the Joint Group properties
    /// </summary>
    public interface IJointPropertiesLibraryProvider
    {
        /// <summary>
        /// JointPropertiesLibrary contained within the ActionProvider
        /// </summary>
        IList<PropertyData> JointPropertiesLibrary { get; }
        /// <summary>
        /// Synthetic Joint Data used to generate joint studies
        /// </summary>
        IList<SyntheticJointData> SyntheticJointDatas { get; }
        /// <summary>
        /// Measured joint data used joint studies
        /// </summary>
        IList<MeasuredJointData> MeasuredJointDatas { get; }
    }
}
