/*
 * Wraps adding a derived path node to the CAD graph as an undoable action. The first successful Do
 * asks the graph to build a PathNode from the parent and the LinearPath, and keeps that node.
 * Later Do calls re-add the same node, so redo restores the original object instead of building a
 * new one. Undo removes the node together with its subtree.
 */
using System.Linq;
using devDept.Geometry;
using RFC;
using devDept.Eyeshot.Entities;

namespace SolveTor
{
    /**
     * Let's you create a path based on the UI Gather data to work with
     */
    public class PathGeomAction : UndoableAction
    {
        public PathGeomAction(CAD3DGraph graph, GeometryNode parent, LinearPath path, string name) : base("Derive Path from " + parent.Name)
        {
            _graph = graph;
            _path = path;
            _newNode = null;
            _parent = parent;
            _name = name;
            // Adds Mesh and Results entries to Affects, both set to false.
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";
            // A null _newNode means no build has succeeded yet. A failed first attempt leaves it
            // null, so the next Do tries to build again.
            if (_newNode == null)
            {
                _newNode = _graph.addPath(_parent, _path, _name);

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
        private LinearPath _path;
        private PathNode _newNode;
        private GeometryNode _parent;
        private string _name;

    }
}
