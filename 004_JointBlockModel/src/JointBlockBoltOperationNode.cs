/*
 * Bolt operation for the joint block model: perform rebuilds the child list with one
 * JointBlockBoltGeometryNode per applied geometry entry, each given a fresh id and a unique name.
 */
using RFC;

namespace JointBlock_Model
{
    public class JointBlockBoltOperationNode : RFC.BoltOperationNode
    {



        /// <summary>
        /// The base receives null for the imprint operand, imprint nodes and wizard parameters; the
        /// given values are assigned to the fields only after the base constructor has run.
        /// </summary>
        public JointBlockBoltOperationNode(string uid, string name, System.Collections.Generic.IList<GeometryNode> geometryNodes, System.Collections.Generic.IList<EntityPiece> pieces, System.Collections.Generic.List<devDept.Geometry.Point3D> locations, System.Collections.Generic.Dictionary<int, int> location_to_subEntityIdx, PropertyData appliedProperty, BoltApplicationProperties boltAppProps, BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprint_operand_ = null, System.Collections.Generic.List<GeometryNode> imprint_nodes_=null, BCApplicationWizardParameters params_=null) : base(uid, name, geometryNodes, pieces, locations, location_to_subEntityIdx, appliedProperty, boltAppProps, duration, graph, null, null, null)
        {
            imprint_operand = imprint_operand_;
            imprint_nodes = imprint_nodes_;
            bc_application_parameters = params_;

        }


    

        public override bool perform()
        {
            // Earlier children are removed first, so calling perform again does not add a second
            // set.
            clearChildren();

            foreach (System.Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, System.Collections.Generic.List<int>> ent in AppliedGeometry)
            {

                var id = System.Guid.NewGuid().ToString();
                // The prefix depends on the location count, e.g. a single location gives names
                // built from Bolt.
                var name = GeomGraph.NodeNames.AddOrMakeUniqueName(id, prefix);
                var geomBolt = new JointBlockBoltGeometryNode(id,name,this, ent,false);
                addChild(geomBolt);
            }

            return true;
        }


        protected string prefix
        {
            get
            {
                // A null Locations also gives Bolt Pattern, because null?.Count is not equal to 1.
                if (Locations?.Count == 1) { return "Bolt"; }
                return "Bolt Pattern";
            }
        }
    }
}
