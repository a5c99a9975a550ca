/*
 * Splits the nodes into connected parts by breadth-first search over an adjacency list in which
 * each undirected edge is linked both ways; each node lands in exactly one part.
 */
using System.Collections.Generic;
using System.Linq;

namespace EntityOperators
{
    public static class GraphAlgo
    {
        /// <summary>The connected parts of the graph of the nodes and the (undirected) edges, each node once.</summary>
        public static bool FindDisjoint<T>(IEnumerable<T> nodes, IEnumerable<(T, T)> edges, out List<List<T>> disjoints)
        {
            disjoints = null;
            if (nodes == null || edges == null)
                return false;
            var adj = new Dictionary<T, List<T>>();
            void link(T a, T b) { if (!adj.TryGetValue(a, out var l)) adj[a] = l = new List<T>(); l.Add(b); }
            // Nodes go in first with empty lists so isolated ones form parts of their own; an edge
            // endpoint not among the nodes still becomes a key and shows up in a part.
            foreach (var n in nodes) if (!adj.ContainsKey(n)) adj[n] = new List<T>();
            foreach (var (a, b) in edges) { link(a, b); link(b, a); }
            var seen = new HashSet<T>();
            disjoints = new List<List<T>>();
            foreach (var s in adj.Keys)
            {
                if (!seen.Add(s)) continue;
                var part = new List<T> { s };
                // Indexed rather than foreach because the part grows while it is read; seen.Add as
                // the filter admits each neighbour once, so repeated edges and self-loops add no
                // duplicates.
                for (int k = 0; k < part.Count; k++)
                    part.AddRange(adj[part[k]].Where(seen.Add));
                disjoints.Add(part);
            }
            return true;
        }
    }
}
