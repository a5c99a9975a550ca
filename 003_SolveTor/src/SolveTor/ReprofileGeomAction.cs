/*
 * Undoable action that adds a reprofile node, built from a parent geometry node and a Solid, to
 * the CAD graph. Do builds the node once through addReprofile and keeps it. A repeated Do re-adds
 * the kept node, and Undo removes it with its subtree, so undo and redo cycle the same node
 * object.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace SolveTor
{
    public class ReprofileGeomAction : UndoableAction
    {
        public ReprofileGeomAction(CAD3DGraph graph, GeometryNode parent, Solid reprofile) : base("Reprofile " + parent.Name)
        {
            _graph = graph;
            _newNode = null;
            _parent = parent;
            _reprofile = reprofile;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";
            // No successful build has happened yet, so a failed first Do leaves this null and the
            // build is retried next time.
            if (_newNode == null)
            {
                _newNode = _graph.addReprofile(_parent, _reprofile);

                if (_newNode == null)
                {
                    Log = "Failed to path between\n";
                }
                else
                    success = true;
            }
            else//we've done once before so we'll just re-add
            {
                success = _graph.addExistingNode(_newNode);
                if (!success)
                    Log = "Failed to add " + _newNode.Name;
            }
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            bool removedFromGraph = _graph.removeSubTreeFromGraph(_newNode);
            if (!removedFromGraph)
                Log = "Failed to remove " + _newNode.Name;
            return removedFromGraph;
        }

        private CAD3DGraph _graph;
        private Solid _reprofile;
        private ReprofileNode _newNode;
        private GeometryNode _parent;
    }
}
