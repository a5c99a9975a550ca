/*
 * Applies a support pressure property to a set of geometry. Each time perform runs, it rebuilds
 * one SupportPressureGeometryNode child per applied geometry piece. Before creating the children
 * it records the property's greatest magnitude in the graph's magnitude table under this node's
 * UID. After creating them it asks the graph to recompute scale factors. The imprint and wizard
 * parameters are only stored by the constructor; perform never reads them.
 */
using RFC;
using System;
using System.Collections.Generic;
using RFC.UserDefSupport;
using devDept.Eyeshot.Entities;
using Rocscience.RTree;
using SurfaceReconstruction;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using System.Windows.Forms;
using JointBlock_Model.Model;

namespace JointBlock_Model.Model
{
    ///<summary>
    ///  A subclass of <see cref="RFC.PropertyApplicatorNode"/>, representing a
    ///  support pressure operation node. Its
    ///  direct children are <see cref="SupportPressureGeometryNode"/> objects,
    ///  which represent geometry to apply the support pressure to.
    ///</summary>
    public class SupportPressureOperationNode : PropertyApplicatorNode, IBCApplicationProvider
    {
        #region Members
        /// <summary>
        /// Stored as given by the constructor and not used by perform.
        /// </summary>
        public GeometryNode imprint_operand;
        public List<GeometryNode> imprint_nodes; // care: not a deep copy!
        public BCApplicationWizardParameters bc_application_parameters { get; set; }
        #endregion

        #region Serial/Document IO
        new public const string NodeFileLabel = "SupportPressureOperationNode";
        #endregion

        #region Constructor
        public SupportPressureOperationNode(string uid, string name, IList<GeometryNode> geometryNodes,
          IList<EntityPiece> subEntities, PropertyData appliedProperty,
          BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null,
          BCApplicationWizardParameters params_ = null)
          : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = NodeFileLabel;
            imprint_operand = imprint_operand_;
            imprint_nodes = imprint_nodes_;
            bc_application_parameters = params_;
        }
        #endregion

        #region PropertyNodeInterface implementation
        /// <summary>
        /// Perform this support pressure OperationNode.
        /// </summary>
        public override bool perform()
        {
            // Clearing first means repeated perform calls replace the children instead of adding
            // to them.
            clearChildren();

            // AppliedProperty must be SupportPressureConditions; for any other type spc is null
            // and the greatestMagnitude call throws.
            SupportPressureConditions spc = AppliedProperty as SupportPressureConditions;

            //See DetermineGraphScaleFactors BoundFunc
            GeomGraph.Magnitudes[UID] = spc.greatestMagnitude(true);

            // One child per geometry tuple; with no applied geometry the node ends with no
            // children, but its magnitude is still recorded.
            foreach (Tuple<Entity, EntityLevel, List<int>> tup in AppliedGeometry)
            {
                // Every run gives each child a fresh GUID, so child IDs differ between runs, while
                // all children share the property's name.
                string uid = Guid.NewGuid().ToString();
                string name = AppliedProperty.Name;
                // initializeLater is true, so the children skip the bounding box and other data
                // update at construction.
                SupportPressureGeometryNode child = new SupportPressureGeometryNode(uid, name, this, tup, spc, true);
                this.addChild(child);
            }

            // Runs after the magnitude is stored, so the new value takes part in the scale
            // factors.
            GeomGraph.computeScaleFactors(true);

            // Always reports success.
            return true;
        }
        #endregion
    }
}
