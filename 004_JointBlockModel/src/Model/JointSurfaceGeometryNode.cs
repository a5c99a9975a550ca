/*
 * Concrete joint surface node built from a single surface entity, either standalone or under an
 * operation, that can also rebuild itself from an edited mesh.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using RFC;

namespace JointBlock_Model.Model
{
    public class JointSurfaceGeometryNode : JointSurfaceBase, IPersistentSurface
    {
        public const string NodeFileLabel = "JointSurfaceGeometryNode";

        /// <summary>
        /// Each constructor sets the file label, seeds AppliedProperties with the graph's dummy
        /// property as the default, and marks the node as able to generate a mesh from its inputs.
        /// </summary>
        public JointSurfaceGeometryNode(string uid, string name, Entity surface, CAD3DGraph graph, bool initializeLater = true)
          : base(uid, name, surface, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
            this.AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
            canGenerateMeshFromInputs = true;
        }

        public JointSurfaceGeometryNode(string uid, string name, Entity surface, InterfaceData interfaceData,  CAD3DGraph graph, bool initializeLater = true)
            : base(uid, name, surface, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
            this.AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
            // Runs after the default is seeded, and it also sets the local interface property that
            // InterfaceProperty returns.
            ApplyPropertyForAllStages(interfaceData);
            canGenerateMeshFromInputs = true;
        }

        public JointSurfaceGeometryNode(string uid, string name, Entity orig, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater = true)
            : base(uid, name, orig, surface, parent, graph, initializeLater)
        {
            FileLabel = NodeFileLabel;
            this.AppliedProperties.SetDefaultValue(graph.StagedProject.DummyPropOb());
            canGenerateMeshFromInputs = true;
        }

        /// <summary>
        /// Returns null unless prev is a JointSurfaceGeometryNode and the mesh has both triangles
        /// and vertices. Otherwise it orients the triangles in place and builds a fresh node with a
        /// new GUID, carrying this node's name and interface property, initialized immediately.
        /// </summary>
        public IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev)
        {
            if (prev is JointSurfaceGeometryNode && m?.Triangles != null && m.Triangles.Any() && m.Vertices != null && m.Vertices.Any())
            {
                MeshUtility.OrientTriangles(m.Triangles, 0);

                return new JointSurfaceGeometryNode(Guid.NewGuid().ToString(), Name, new Mesh(m.Vertices, m.Triangles), InterfaceProperty, GeomGraph, false);
            }
            return null;
        }
    }
}
