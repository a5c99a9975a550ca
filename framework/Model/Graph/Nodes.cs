using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>A geometry node the user made or imported (not derived from other nodes).</summary>
    public class PrimitiveGeomNode : GeometryNode
    {
        public PrimitiveGeomNode(string uid, string name, Entity original, Entity clean, CAD3DGraph graph, bool requires_subentities, bool initializeLater)
            : base(uid, name, original, clean, graph, false, initializeLater)
        {
            if (requires_subentities)
                Sub = new SubEntityList { Owner = this };
        }
    }

    /// <summary>A path (polyline) derived from a parent geometry node.</summary>
    public class PathNode : GeometryNode
    {
        public PathNode(string uid, string name, LinearPath path, GeometryNode parent, CAD3DGraph graph)
            : base(uid, name, null, path, graph, true, false)
        {
            Role = CAD3DGraph.CONSTRUCTION_ROLE;
            if (parent != null)
                addParent(parent);
        }
    }

    /// <summary>A parent's geometry reshaped into a new solid (a reprofile).</summary>
    public class ReprofileNode : GeometryNode
    {
        public ReprofileNode(string uid, string name, Entity reprofile, GeometryNode parent, CAD3DGraph graph)
            : base(uid, name, null, reprofile, graph, true, false)
        {
            // Read from a file, it has no parent yet: its role and properties are read with it.
            if (parent == null)
                return;
            Role = parent.Role;
            addParent(parent);
            AppliedProperties.SetDefaultValue(parent.AppliedProperties.DefaultValue);
            AppliedProperties.AddRange(parent.AppliedProperties.StageValues);
        }
    }

    public partial class CAD3DGraph
    {
        /// <summary>
        /// Adds a primitive node holding the entity (clean: the entity as used; null makes a copy of the
        /// original) in the role, with the property in every stage (none: the role's default).
        /// </summary>
        public PrimitiveGeomNode addPrimitive(Entity original, Entity clean, string name, string role, PropertyData property, bool requires_subentities, bool initializeLater)
        {
            if (original == null && clean == null)
                return null;
            var node = new PrimitiveGeomNode(Guid.NewGuid().ToString(), name, original, clean ?? (Entity)original.Clone(), this, requires_subentities, initializeLater) { Role = role };
            if (property != null)
                node.ApplyPropertyForAllStages(property);
            return addExistingNode(node) ? node : null;
        }

        /// <summary>Adds the node of a PWP point set (its marker mesh), with the point set in every stage.</summary>
        public PWPPointSetNode addWP_InterpolationSet(Entity original, Entity clean, string name, string role, PropertyData property)
        {
            var node = new PWPPointSetNode(Guid.NewGuid().ToString(), name, original, clean ?? (Entity)original?.Clone(), this) { Role = role };
            node.ApplyPropertyForAllStages(property);
            return addExistingNode(node) ? node : null;
        }

        /// <summary>Adds a water surface made from the parent surface; null, with the reason in log, when it can't be made.</summary>
        public WaterSurfaceOperationNode addWaterSurface(GeometryNode parent, WaterSurfaceData property, bool isParentTempGeometry, ref string log)
        {
            if (parent?.CleanEntity == null)
            {
                log += "The surface has no geometry.\n";
                return null;
            }
            var op = new WaterSurfaceOperationNode(Guid.NewGuid().ToString(), property.Name, this, property) { IsParentDeletable = isParentTempGeometry };
            op.addParent(parent);
            if (!op.perform())
            {
                log += "The water surface could not be made.\n";
                return null;
            }
            parent.attachOperation(op);
            return op;
        }

        /// <summary>Adds the path as a node below the parent.</summary>
        public PathNode addPath(GeometryNode parent, LinearPath path, string name)
        {
            if (parent == null || path == null)
                return null;
            var node = new PathNode(Guid.NewGuid().ToString(), name, path, parent, this);
            parent.addChild(node);
            return Contains(node) ? node : null;
        }

        /// <summary>Adds the reprofiled solid as a node below the parent.</summary>
        public ReprofileNode addReprofile(GeometryNode parent, Entity reprofile)
        {
            if (parent == null || reprofile == null)
                return null;
            var node = new ReprofileNode(Guid.NewGuid().ToString(), parent.Name + " Reprofile", reprofile, parent, this);
            parent.addChild(node);
            return Contains(node) ? node : null;
        }
    }

    public partial class Geometer
    {
        /// <summary>
        /// The solid a closed convex profile (its last point repeating its first) sweeps out when moved along the path,
        /// from the path's first point on: its copies at the path's points, joined side to side and capped at both ends.
        /// </summary>
        public static Solid Sweep(Curve profile, IList<Point3D> path)
        {
            Point3D[] ring = profile.ControlPoints.Take(profile.ControlPoints.Length - 1).ToArray();
            int k = ring.Length, last = (path.Count - 1) * k;
            var vertices = path.SelectMany(q => ring.Select(p => new Point3D(p.X + q.X - path[0].X, p.Y + q.Y - path[0].Y, p.Z + q.Z - path[0].Z))).ToList();
            var triangles = new List<IndexTriangle>();
            for (int i = 0; i < last; i += k)
                for (int j = 0; j < k; j++)
                {
                    int a = i + j, b = i + (j + 1) % k;
                    triangles.Add(new IndexTriangle(a, b, b + k));
                    triangles.Add(new IndexTriangle(a, b + k, a + k));
                }
            for (int j = 1; j + 1 < k; j++)
            {
                triangles.Add(new IndexTriangle(0, j + 1, j));
                triangles.Add(new IndexTriangle(last, last + j, last + j + 1));
            }
            return new Solid(vertices, triangles);
        }
    }
}
