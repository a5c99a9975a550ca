// Stand-in for devDept.Eyeshot.Entities.Entity and ICurve of the Eyeshot CAD component (not
// served): an entity with a colour and a bounding box. The drawing hooks are no-ops: it draws
// nothing.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A curve: a polyline or a closed contour.</summary>
    public interface ICurve
    {
        bool IsClosed { get; }
    }

    /// <summary>Where an entity takes its colour (or line weight) from.</summary>
    public enum colorMethodType { byLayer, byEntity, byParent }

    /// <summary>What kind of entity a custom entity is.</summary>
    public enum entityNatureType { Polyline, Mesh, Point, Curve, Surface, Solid }

    public abstract partial class Entity
    {
        protected Entity() { }

        protected Entity(entityNatureType nature)
        {
            EntityNature = nature;
        }

        public entityNatureType EntityNature { get; }

        /// <summary>The entity's points (mesh vertices, polyline or cloud points); empty for entities without any.</summary>
        public Point3D[] Vertices { get; set; } = new Point3D[0];

        public colorMethodType ColorMethod { get; set; } = colorMethodType.byLayer;
        public string LayerName { get; set; }
        public float LineWeight { get; set; } = 1;
        public colorMethodType LineWeightMethod { get; set; } = colorMethodType.byLayer;

        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;

        /// <summary>Whatever the application attaches to the entity.</summary>
        public object EntityData { get; set; }

        /// <summary>The corners of the axis-aligned box; null until UpdateBoundingBox or Regen runs.</summary>
        public Point3D BoxMin { get; protected set; }
        public Point3D BoxMax { get; protected set; }

        /// <summary>The points whose box is the entity's box.</summary>
        protected virtual IList<Point3D> BoxPoints => Vertices;

        public void UpdateBoundingBox(object data)
        {
            Utility.BoundingBox(BoxPoints, out var min, out var max);
            BoxMin = min;
            BoxMax = max;
        }

        /// <summary>Refreshes the derived data (here the bounding box); the tolerance is for curved entities.</summary>
        public virtual void Regen(double chordalErr) => UpdateBoundingBox(null);

        /// <summary>A mesh of the entity; null for entities without a surface.</summary>
        public virtual Mesh ConvertToMesh(Model model = null, bool weld = false) => null;

        public virtual object Clone() => MemberwiseClone();

        /// <summary>The form the entity is saved in.</summary>
        public virtual devDept.Serialization.EntitySurrogate ConvertToSurrogate() => new devDept.Serialization.EntitySurrogate(this);

        /// <summary>The corners (min, max) of the entity's box.</summary>
        public virtual Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
        {
            UpdateBoundingBox(null);
            return new[] { BoxMin, BoxMax };
        }

        public virtual void Translate(double dx, double dy, double dz)
        {
            foreach (var p in BoxPoints) { p.X += dx; p.Y += dy; p.Z += dz; }
        }

        public void Translate(Vector3D delta) => Translate(delta.X, delta.Y, delta.Z);

        /// <summary>Turns the entity by angle radians about the axis through center (right-handed).</summary>
        public virtual void Rotate(double angle, Vector3D axis, Point3D center)
        {
            var rotation = new Rotation(angle, axis, center);
            foreach (var p in BoxPoints) p.TransformBy(rotation);
        }

        /// <summary>Refreshes the derived data after the entity was moved (here the bounding box).</summary>
        public virtual void RegenNoChanges(double chordalErr) => UpdateBoundingBox(null);

        protected virtual void SetShader(DrawParams data) { }
        protected virtual void Render(RenderParams data) { }
        protected virtual void Draw(DrawParams data) { }
        protected virtual void DrawForSelection(GfxDrawForSelectionParams data) { }
        protected virtual void DrawSelected(DrawParams data) { }
        protected virtual void DrawFlat(DrawParams data) { }
        protected virtual void DrawFlatSelected(DrawParams data) { }
        protected virtual void DrawWireframe(DrawParams data) { }
        protected virtual void DrawForSelectionWireframe(GfxDrawForSelectionParams data) { }
        protected virtual void DrawWireframeSelected(DrawParams data) { }
        protected virtual void DrawEdges(DrawParams data) { }
        protected virtual void DrawIsocurves(DrawParams data) { }
        protected virtual void DrawSilhouettes(DrawSilhouettesParams data) { }
    }

    /// <summary>A cloud of points drawn with the given point size.</summary>
    public class PointCloud : Entity
    {
        public float PointSize { get; set; }

        public PointCloud(IList<Point3D> points, float pointSize = 1)
        {
            Vertices = points.ToArray();
            PointSize = pointSize;
        }
    }
}
