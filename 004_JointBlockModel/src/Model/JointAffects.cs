namespace JointBlock_Model.Model
{
    /// <summary>
    /// Tags that name which parts of joint processing a change affects.
    /// </summary>
    public static class JointAffects
    {
        //Represents all joint trace line drawings and modifications  
        public static readonly string AFFECTS_JOINT_OVERLAY = "JointOverlay";
        //Represents drawing/modification of each joint trace  
        public static readonly string AFFECTS_JOINT_TRACES = "JointTraces";
        //Represents all mesh computations such as for the intersections trace lines and all joint mesh generation/modification
        public static readonly string AFFECTS_JOINT_MESH_COMPUTATIONS = "MeshComputations";
    }
}
