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
    /// Boundary-application child node that ties shotcrete conditions to one surface, surface
    /// region or face of a parent applicator node.
    /// </summary>
    public class ShotcreteGeometryNode : BoundaryApplicationGeometryNode
    {

        #region Serial/Document IO
        /// <summary>
        /// Label under which this node type is stored in the document; renaming it changes how
        /// saved files are matched on load.
        /// </summary>
        new public const string NodeFileLabel = "ShotcreteGeometryNode";
        #endregion

        #region Constructor
        /// <summary>
        /// Creation of Shotcrete Geometry Subnode
        /// </summary>
        /// <param name="uid">ID of this node</param>
        /// <param name="name">Display Name</param>
        /// <param name="parent">Parent OperationNode</param>
        /// <param name="applied_geometry">Geometry Piece this SubNode is applied to</param>
        /// <param name="appliedProperty">Shotcrete conditions, may be null</param>
        /// <param name="initializeLater">Do not update the bounding box and other data upon construction if true</param>
        public ShotcreteGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, ShotcreteConditions appliedProperty, bool initializeLater) :
            base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            //to keep track of the filenames inside the HSD document
            FileLabel = NodeFileLabel;

            //Set AppliedOn based on applies BC type:
            if ((AppliedOn != EntityLevel.Surface && AppliedOn != EntityLevel.SurfaceRegion && AppliedOn != EntityLevel.Face))
                AppliedOn = EntityLevel.None;

            //handle role
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// Load-path constructor, which rebuilds the node from stored entities and keeps AppliedOn
        /// exactly as it is passed in.
        /// </summary>
        public ShotcreteGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, 
            List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = NodeFileLabel;
            //handle role
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// Raises a property-changed notification for the given name, with an optional conditions
        /// object as the event payload.
        /// </summary>
        public void Call(string name, ShotcreteConditions tempProp = null)
        {
            RaisePropertyChanged(name, tempProp);
        }
        #endregion
        /// <summary>
        /// Returns the first ShotcreteConditions among the applied properties, so any further
        /// entries of that type are ignored.
        /// </summary>
        public ShotcreteConditions GetShotcreteConditions()
        {
            return AppliedProperties.GetFirstOfType<ShotcreteConditions>();
        }
    }



}
