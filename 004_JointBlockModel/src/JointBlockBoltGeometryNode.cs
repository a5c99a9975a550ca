/*
 * Bolt geometry node for the joint block model, built on the bolt force diagram node. The first
 * constructor, given a bolt operation parent, builds bolt start and end points from that
 * operation's locations, location-to-piece map and bolt properties. The second receives start and
 * end locations ready-made and passes everything to the base.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;

namespace JointBlock_Model
{
    public class JointBlockBoltGeometryNode : RFC.BoltForceDiagramGeometryNode
    {
        public JointBlockBoltGeometryNode(string uid, string name, RFC.PropertyApplicatorNode parent, Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater) : base(uid, name, parent, appliedGeometry, initializeLater)
        {
               // With a null parent or one that is not a bolt operation, no locations are
               // generated here.
               if((parent !=null) && (parent is RFC.BoltOperationNode))
                {
                    var operation_node = (ParentOperation as BoltOperationNode);
                    generate_start_and_end_locations(operation_node.Locations, operation_node.LocationToPieceIndex, operation_node.BoltAppProps);

                }
        }
        public JointBlockBoltGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent, List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToFace, bool initializeLater) : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, parent, startLocations, endLocations, boltToFace, initializeLater) 
        { 

        
        
        
        }
    }
}
