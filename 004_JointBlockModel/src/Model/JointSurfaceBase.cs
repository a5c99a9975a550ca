/*
 * Shared base for joint surface nodes that hold one interface property, either their own or,
 * failing that, the one held by a parent JointSurfaceOperationNode. Each of the three
 * property-apply overrides runs the base staging logic first. It then stores the value locally as
 * InterfaceData and writes the same value to the parent operation when there is one. Afterwards,
 * reading InterfaceProperty on the node or on that operation gives the same object. JointProperty
 * is a typed view of that value.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;

namespace JointBlock_Model.Model
{
    public abstract class JointSurfaceBase : DerivedGeometryNode, IJointsNodeInterface, IAmRequiredImmediately
    {
        /// <summary>
        /// Set by the apply overrides. It is null when nothing has been applied yet or when the
        /// applied property is not InterfaceData; in that case InterfaceProperty falls back to the
        /// parent operation.
        /// </summary>
        private InterfaceData _localInterfaceProperty;
        public bool canGenerateMeshFromInputs { get; protected set; }

        PropertyData IJointsNodeInterface.jointsData => JointProperty;

        /// <summary>
        /// Returns a list with at most one entry: the clean mesh itself, when it is a Mesh and
        /// SplitDisjoint yields at least one piece. The pieces are used only for that check, and a
        /// non-mesh clean entity gives an empty list.
        /// </summary>
        public List<Mesh> JointsNodeDisjointMeshes()
        {
            List<Mesh> jointsNodeDisjointMeshes = new List<Mesh>();
            if (CleanEntity is Mesh cleanMesh)
            {
                Mesh[] dominoMeshes = cleanMesh.SplitDisjoint();
                if (dominoMeshes != null && dominoMeshes.Any())
                {
                    jointsNodeDisjointMeshes.AddRange(new[] { cleanMesh });
                }
            }
            return jointsNodeDisjointMeshes;
        }

        public JointSurfaceBase(string uid, string name, Entity surface, CAD3DGraph graph, bool initializeLater = true)
            : base(uid, name, null, surface, null, graph, true, initializeLater)
        {
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
        }

        public JointSurfaceBase(string uid, string name, Entity orig, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater = true)
            : base(uid, name, orig, surface, parent, graph, true, initializeLater)
        {
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
        }

        public JointData JointProperty => InterfaceProperty as JointData;

        /// <summary>
        /// The local value wins. For example, a node with no local property under a
        /// JointSurfaceOperationNode returns that operation's property, and a node with neither
        /// returns null.
        /// </summary>
        public InterfaceData InterfaceProperty
        {
            get
            {
                var interfaceProperty = _localInterfaceProperty;
                if (interfaceProperty != null)
                {
                    return interfaceProperty;
                }

                if (ParentOperation is JointSurfaceOperationNode jsoParent)
                {
                    return jsoParent.InterfaceProperty;
                }

                return null;
            }
        }

        public override void ApplyPropertyForAllStages(PropertyData p)
        {
            base.ApplyPropertyForAllStages(p);
            _localInterfaceProperty = p as InterfaceData;

            if (ParentOperation != null)
            {
                if (ParentOperation is JointSurfaceOperationNode jsoParent)
                {
                    jsoParent.InterfaceProperty = p as InterfaceData;
                }
            }
        }

        public override void ApplyProperty(Stage s, PropertyData p)
        {
            base.ApplyProperty(s, p);
            _localInterfaceProperty = p as InterfaceData;

            if (ParentOperation != null)
            {
                if (ParentOperation is JointSurfaceOperationNode jsoParent)
                {
                    jsoParent.InterfaceProperty = p as InterfaceData;
                }
            }
        }

        public override void ApplyPropertyForStages(PropertyData p, Stage start_stage, Stage end_stage)
        {
            base.ApplyPropertyForStages(p, start_stage, end_stage);
            _localInterfaceProperty = p as InterfaceData;

            if (ParentOperation != null)
            {
                if (ParentOperation is JointSurfaceOperationNode jsoParent)
                {
                    jsoParent.InterfaceProperty = p as InterfaceData;
                }
            }
        }
    }
}
