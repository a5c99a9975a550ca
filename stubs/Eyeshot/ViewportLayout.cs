// Stand-in for devDept.Eyeshot.ViewportLayout of the Eyeshot CAD component (not served): it holds
// entities for the file writers and each entity's selected state, raises SelectionChanged as the
// real component does on a pick, and draws nothing: in place of a drawing it gives its entities as
// the lines of a list, where a click picks or unpicks, and where the pointer over a line is the view's hit.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Environment;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public partial class ViewportLayout
    {
        public List<Entity> Entities { get; } = new List<Entity>();

        /// <summary>Raised after a pick changed which entities are selected.</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>The parts of an entity that a pick takes in its place (its faces, edges or vertices, each an entity); null: the entity itself.</summary>
        public Func<Entity, IList<Entity>> PickableParts { get; set; }

        /// <summary>Raised when what the view holds or has picked changed: the list is made anew.</summary>
        public event EventHandler Invalidated;

        public void Invalidate() => Invalidated?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// What the stand-in shows in place of a drawing, as the lines of a list: the entities under their owner's name (their
        /// EntityData: their node), and their pickable parts under them; each line with its depth and the entity a click on it
        /// picks (null for a heading).
        /// </summary>
        public IEnumerable<(int Depth, string Text, Entity Entity)> ListItems()
        {
            foreach (var owner in Entities.GroupBy(e => e.EntityData))
            {
                yield return (0, owner.Key?.ToString() ?? "", null);
                int n = 0;
                foreach (Entity e in owner)
                {
                    var parts = PickableParts?.Invoke(e);
                    yield return (1, e.GetType().Name + " " + ++n, parts == null ? e : null);
                    foreach (Entity part in parts ?? new Entity[0])
                        yield return (2, Describe(part), part);
                }
            }
        }

        /// <summary>A part as listed: an edge by its ends, a vertex by its point, a face by the mean of its vertices.</summary>
        static string Describe(Entity part) => part is Point point ? "vertex (" + point.Position + ")"
            : part is LinearPath path ? "edge (" + string.Join(") - (", path.Vertices.Select(v => v.ToString())) + ")"
            : "face (" + new Point3D(part.Vertices.Average(v => v.X), part.Vertices.Average(v => v.Y), part.Vertices.Average(v => v.Z)) + ")";

        /// <summary>Raised when the pointer is over a listed entity (moved over or clicked), or over none (null): in place of the drawing's hit test.</summary>
        public event EventHandler<Entity> Hit;

        /// <summary>The pointer moved over a listed entity, or off them (null).</summary>
        public void MoveOver(Entity entity) => Hit?.Invoke(this, entity);

        /// <summary>A click on a listed entity: picks it, or unpicks it when it is picked; the entity is then the hit.</summary>
        public void Click(Entity entity)
        {
            if (entity == null)
                return;
            Select(new[] { entity }, !entity.Selected);
            MoveOver(entity);
        }

        /// <summary>
        /// A pick (a click in the list, or a caller's): sets the entities' selected state,
        /// then raises SelectionChanged with those whose state changed.
        /// </summary>
        public void Select(IEnumerable<Entity> entities, bool selected)
        {
            var changed = entities.Where(e => e.Selected != selected).Distinct().ToList<object>();
            if (changed.Count == 0)
                return;
            foreach (Entity e in changed)
                e.Selected = selected;
            SelectionChanged?.Invoke(this, selected ? new SelectionChangedEventArgs(changed, null) : new SelectionChangedEventArgs(null, changed));
        }
    }
}

namespace devDept.Eyeshot.Entities
{
    public abstract partial class Entity
    {
        /// <summary>Whether the entity is picked in the view.</summary>
        public bool Selected { get; set; }
    }
}
