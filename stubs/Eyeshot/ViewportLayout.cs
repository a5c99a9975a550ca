// Stand-in for devDept.Eyeshot.ViewportLayout of the Eyeshot CAD component (not served): it holds
// entities for the file writers and each entity's selected state, raises SelectionChanged as the
// real component does on a pick, and draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Environment;

namespace devDept.Eyeshot
{
    public partial class ViewportLayout
    {
        public List<Entity> Entities { get; } = new List<Entity>();

        /// <summary>Raised after a pick changed which entities are selected.</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// A pick (nothing is drawn, so the mouse picks nothing here): sets the entities' selected state,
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
