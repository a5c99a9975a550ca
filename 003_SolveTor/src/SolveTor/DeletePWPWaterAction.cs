/*
 * Deletes a water node through the base node-delete action while keeping the project's material
 * water settings: Do saves them from the affected geometry before the base deletion, and Undo
 * restores them after the base undo.
 */
using System.Collections.Generic;
using RFC;
using JointBlock_Model;

namespace SolveTor
{
	internal class DeletePWPWaterAction : DeleteNodeAction
	{
		public AlroRioGraph SolveTorGraph
		{ 
			get { return _graph as AlroRioGraph; }
		}
		private List<MaterialData> to_save;

		public DeletePWPWaterAction(AlroRioGraph graph, CAD3DNode node) : base(graph, node)
		{
			// The base affects are replaced so that results are flagged only when the node's water
			// is active in some stage.
			base.Affects.Clear();
			base.Affects.Add("Mesh", false);
            base.Affects.Add("Results", SolveTorGraph.SolveTorProj.isWaterActiveInAnyStage(node)); // This node may represent PWP water
            base.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

		public override bool Do()
		{
			if (_node is OperationNode)
			{
				WaterManager.SaveMaterials(this.SolveTorGraph.SolveTorProj, out this.to_save, _node.Children[0] as GeometryNode);
			}
			else
			{
				WaterManager.SaveMaterials(this.SolveTorGraph.SolveTorProj, out this.to_save, _node as GeometryNode);
			}

			return base.Do();
		}

		public override bool Undo()
		{ 
			bool result = base.Undo();

			WaterManager.RestoreMaterials(this.SolveTorGraph.SolveTorProj, this.to_save);

			return result;
		}
	}
}
