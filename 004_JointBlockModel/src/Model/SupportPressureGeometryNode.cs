using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using Rocscience.RTree;
using RFC;
using RFC.StageFactors;
using SurfaceReconstruction;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace JointBlock_Model.Model
{
    /// <summary>
    /// Boundary-application child node that applies support pressure conditions to a single
    /// geometry piece.
    /// </summary>
    public class SupportPressureGeometryNode : BoundaryApplicationGeometryNode
    {

        #region Serial/Document IO
        new public const string NodeFileLabel = "SupportPressureGeometryNode";
        #endregion

        #region Constructor
        /// <summary>
        /// Creation of Support Pressure Geometry Subnode
        /// </summary>
        /// <param name="uid">ID of this node</param>
        /// <param name="name">Display Name</param>
        /// <param name="parent">Parent OperationNode</param>
        /// <param name="applied_geometry">Geometry Piece this SubNode is applied to</param>
        /// <param name="appliedProperty">Support pressure conditions, may be null</param>
        /// <param name="initializeLater">Do not update the bounding box and other data upon construction if true</param>
        public SupportPressureGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, SupportPressureConditions appliedProperty, bool initializeLater) :
            base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            //to keep track of the filenames inside the HSD document
            FileLabel = NodeFileLabel;

            //Set AppliedOn based on applies BC type:
            if (AppliedOn != EntityLevel.Surface)
                AppliedOn = EntityLevel.None;

            //handle role
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// Load-path constructor that keeps the stored AppliedOn level without narrowing it.
        /// </summary>
        public SupportPressureGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, 
            List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = NodeFileLabel;
            //handle role
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// Raises a property-changed notification for the given name, with optional conditions as
        /// the payload.
        /// </summary>
        public void Call(string name, SupportPressureConditions tempProp = null)
        {
            RaisePropertyChanged(name, tempProp);
        }
        #endregion
    }



}
