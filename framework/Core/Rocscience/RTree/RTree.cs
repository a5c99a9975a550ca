/*
 * Indexes axis-aligned 3D boxes, each paired with a value, so that overlap queries visit only
 * subtrees whose covers meet the query box. Add copies the caller's box and descends by least
 * enlargement. A node past eight entries is split quadratically, the new sibling is passed up, and
 * a root split adds a level. Every node's Box covers its Boxes list, and each parent's entry for a
 * child equals that child's Box.
 */
using System;
using System.Collections.Generic;

namespace Rocscience.RTree
{
    /// <summary>An axis-aligned 3D box.</summary>
    public class Rectangle
    {
        /// <summary>
        /// Index 0, 1 and 2 are x, y and z; Set orders each pair, so min[d] ≤ max[d] holds after
        /// construction and after Add.
        /// </summary>
        internal readonly double[] min = new double[3], max = new double[3];

        /// <summary>
        /// Arguments come as an x pair, a y pair, then a z pair, and each pair may be given in
        /// either order.
        /// </summary>
        public Rectangle(double x1, double y1, double x2, double y2, double z1, double z2)
        {
            Set(0, x1, x2); Set(1, y1, y2); Set(2, z1, z2);
        }

        internal Rectangle(Rectangle r)
        {
            // Copies the arrays, so later edits to the caller's rectangle do not change a box
            // stored in the tree.
            r.min.CopyTo(min, 0); r.max.CopyTo(max, 0);
        }

        void Set(int d, double a, double b)
        {
            min[d] = Math.Min(a, b); max[d] = Math.Max(a, b);
        }

        public bool Intersects(Rectangle r)
        {
            for (int d = 0; d < 3; d++)
                if (r.max[d] < min[d] || r.min[d] > max[d]) return false;
            return true;
        }

        internal void Add(Rectangle r)
        {
            for (int d = 0; d < 3; d++) { min[d] = Math.Min(min[d], r.min[d]); max[d] = Math.Max(max[d], r.max[d]); }
        }

        internal double Volume() => (max[0] - min[0]) * (max[1] - min[1]) * (max[2] - min[2]);

        /// <summary>
        /// For example, the unit cube enlarged to cover [1,2]×[0,1]×[0,1] becomes
        /// [0,2]×[0,1]×[0,1], so this returns 2 − 1 = 1.
        /// </summary>
        internal double Enlargement(Rectangle r)
        {
            var u = new Rectangle(this); u.Add(r);
            return u.Volume() - Volume();
        }
    }

    /// <summary>
    /// A 3D R-tree of boxes, each holding a value: inserts choose the subtree that grows least and
    /// split full nodes quadratically; queries return the values whose boxes meet a box.
    /// </summary>
    public class RTree<T>
    {
        const int MaxEntries = 8, MinEntries = 3;

        class Node
        {
            public Rectangle Box;
            /// <summary>
            /// Capacity is one above MaxEntries because a node briefly holds nine entries before
            /// Insert splits it.
            /// </summary>
            public readonly List<Rectangle> Boxes = new List<Rectangle>(MaxEntries + 1);
            /// <summary>
            /// Only one of Children and Values is created, so IsLeaf can test Values for null;
            /// Boxes[i] belongs to Children[i] or Values[i].
            /// </summary>
            public readonly List<Node> Children;
            public readonly List<T> Values;
            public Node(bool leaf)
            {
                if (leaf) Values = new List<T>(MaxEntries + 1); else Children = new List<Node>(MaxEntries + 1);
            }
            public bool IsLeaf => Values != null;
        }

        Node root = new Node(true);

        public int Count { get; private set; }

        public void Add(Rectangle r, T value)
        {
            var box = new Rectangle(r);
            var split = Insert(root, box, value);
            if (split != null)
            {
                // The old root and its sibling become children of a fresh internal root, so all
                // leaves stay at the same depth.
                var top = new Node(false);
                foreach (var n in new[] { root, split }) { top.Children.Add(n); top.Boxes.Add(n.Box); }
                top.Box = Cover(top.Boxes);
                root = top;
            }
            Count++;
        }

        /// <summary>The values whose boxes meet r (touching counts).</summary>
        public List<T> Intersects(Rectangle r)
        {
            var found = new List<T>();
            // An empty tree's root has no Box yet, so Count is checked first.
            if (Count > 0 && root.Box.Intersects(r)) Search(root, r, found);
            return found;
        }

        static void Search(Node n, Rectangle r, List<T> found)
        {
            for (int i = 0; i < n.Boxes.Count; i++)
            {
                if (!n.Boxes[i].Intersects(r)) continue;
                if (n.IsLeaf) found.Add(n.Values[i]); else Search(n.Children[i], r, found);
            }
        }

        /// <summary>Inserts below n; returns the new sibling when n had to split.</summary>
        static Node Insert(Node n, Rectangle box, T value)
        {
            if (n.IsLeaf)
            {
                n.Boxes.Add(box); n.Values.Add(value);
            }
            else
            {
                int best = 0;
                double bestGrow = double.MaxValue, bestVol = double.MaxValue;
                for (int i = 0; i < n.Boxes.Count; i++)
                {
                    double grow = n.Boxes[i].Enlargement(box), vol = n.Boxes[i].Volume();
                    // Least growth wins, and on a tie the smaller box wins.
                    if (grow < bestGrow || (grow == bestGrow && vol < bestVol)) { best = i; bestGrow = grow; bestVol = vol; }
                }
                var child = n.Children[best];
                var split = Insert(child, box, value);
                // The child's cover may have grown, or shrunk if it split, so its entry here is
                // refreshed before this node's cover is computed.
                n.Boxes[best] = child.Box;
                if (split != null) { n.Children.Add(split); n.Boxes.Add(split.Box); }
            }
            // Split sets both covers itself, so the Cover call below is skipped.
            if (n.Boxes.Count > MaxEntries) return Split(n);
            n.Box = Cover(n.Boxes);
            return null;
        }

        static Rectangle Cover(List<Rectangle> boxes)
        {
            var c = new Rectangle(boxes[0]);
            for (int i = 1; i < boxes.Count; i++) c.Add(boxes[i]);
            return c;
        }

        /// <summary>Quadratic split: the two entries that waste most start two groups, the rest go where they grow least.</summary>
        static Node Split(Node n)
        {
            int count = n.Boxes.Count, s1 = 0, s2 = 1;
            // Starting at the lowest double lets any pair become the seeds, even one whose overlap
            // gives negative waste.
            double worst = double.MinValue;
            for (int i = 0; i < count; i++)
                for (int j = i + 1; j < count; j++)
                {
                    var u = new Rectangle(n.Boxes[i]); u.Add(n.Boxes[j]);
                    double waste = u.Volume() - n.Boxes[i].Volume() - n.Boxes[j].Volume();
                    if (waste > worst) { worst = waste; s1 = i; s2 = j; }
                }
            var group = new int[count];
            group[s2] = 1;
            var cover = new[] { new Rectangle(n.Boxes[s1]), new Rectangle(n.Boxes[s2]) };
            var size = new[] { 1, 1 };
            for (int i = 0; i < count; i++)
            {
                if (i == s1 || i == s2) continue;
                // left counts entries not yet placed, this one included; a group that needs all of
                // them to reach MinEntries takes them. For example, with nine entries and sizes 1
                // and 6, left is 2, so both go to group 0, which ends at 3.
                int left = count - size[0] - size[1], g;
                if (size[0] + left <= MinEntries) g = 0;
                else if (size[1] + left <= MinEntries) g = 1;
                else g = cover[0].Enlargement(n.Boxes[i]) <= cover[1].Enlargement(n.Boxes[i]) ? 0 : 1;
                group[i] = g; size[g]++; cover[g].Add(n.Boxes[i]);
            }
            var sibling = new Node(n.IsLeaf);
            // Walking backward keeps unvisited indices valid through RemoveAt, and Insert(0) keeps
            // the moved entries in their original order.
            for (int i = count - 1; i >= 0; i--)
            {
                if (group[i] == 0) continue;
                sibling.Boxes.Insert(0, n.Boxes[i]); n.Boxes.RemoveAt(i);
                if (n.IsLeaf) { sibling.Values.Insert(0, n.Values[i]); n.Values.RemoveAt(i); }
                else { sibling.Children.Insert(0, n.Children[i]); n.Children.RemoveAt(i); }
            }
            n.Box = cover[0]; sibling.Box = cover[1];
            return sibling;
        }
    }
}
