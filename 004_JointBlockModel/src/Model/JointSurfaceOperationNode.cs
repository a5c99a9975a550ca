/*
 * Operation that turns each input geometry node into a joint surface child. It converts the
 * input's clean entity to a mesh, wraps it in a JointSurfaceGeometryNode with a unique name and
 * its own copy of the joint property, and links input, operation and child in the graph. perform
 * clears and rebuilds the children on every call.
 */
using System;
using System.Collections.Generic;
using RFC;

namespace JointBlock_Model.Model
{
    public class JointSurfaceOperationNode : OperationNode
    {
        public JointSurfaceOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, JointData interfaceProperty, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "JointSurfaceOperationNode";
            FileLabel = "JointSurfaceOperationNode";
            Geoms = gns;
            InterfaceProperty = interfaceProperty;
        }

        public JointData JointProperty => InterfaceProperty as JointData;

        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }

        public InterfaceData InterfaceProperty { get; set; }

        public override bool perform()
        {
            if (Geoms == null || Geoms.Count == 0)
            {
                return false;
            }

            clearChildren();

            // Node-list batching is requested for an estimate of two nodes per input, and the
            // matching end call below runs only when the begin call did.
            bool should_begin_mass_change = GeomGraph.getShouldBeginLongNodeListOperation(Geoms.Count * 2);
            if (should_begin_mass_change)
            {
                GeomGraph.beginLongNodeListOperation();
            }

            foreach (GeometryNode geom in Geoms)
            {
                if (geom == null)
                {
                    continue;
                }


                var geomentity = geom.CleanEntity;
                var mesh = geomentity.ConvertToMesh(null, false);
                if (mesh != null)
                {
                    string jointsfaceuid = Guid.NewGuid().ToString();
                    string newname = GeomGraph.NodeNames.AddOrMakeUniqueName(jointsfaceuid, "Joint Surface");
                    JointSurfaceGeometryNode jsgeom = new JointSurfaceGeometryNode(jointsfaceuid, newname, mesh, GeomGraph, false);

                    // Cloned so each child can change its property without touching the
                    // operation's copy or its siblings' copies.
                    JointData interfaceProp = (JointData) JointProperty.Clone();
                    jsgeom.ApplyPropertyForAllStages(interfaceProp);

                    geom.attachOperation(this);
                    jsgeom.addParent(this);
                    addChild(jsgeom);
                    this.addParent(geom);

                }

            }
            if (should_begin_mass_change)
            {
                GeomGraph.endLongNodeListOperation();
            }
            // True only if at least one input was linked and produced a child; for example, when
            // every input is null or fails to convert, the result is false.
            return Parents.Count > 0 && Children.Count > 0;
        }
    }
}
