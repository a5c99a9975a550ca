// The maker's viewport wrappers over the Eyeshot stand-in: the base of the layouts, with the mouse actions
// they take and their rotation settings (nothing is drawn, so the actions only stand listed, and the
// entities held are shown as a list where a click picks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace Render
{
    /// <summary>A mouse action a layout may take.</summary>
    public abstract class ViewportAction
    {
        public bool Enabled { get; set; }
    }

    /// <summary>Makes the viewport under the mouse the active one.</summary>
    public class ActivateViewportUnderMouse : ViewportAction { }

    /// <summary>Maximizes a viewport of the layout (double click).</summary>
    public class MaximizeViewport : ViewportAction { }

    /// <summary>Resizes the layout's cells by dragging their borders.</summary>
    public class ResizeLayout : ViewportAction { }

    /// <summary>The mouse actions of a layout, one of each kind.</summary>
    public class ViewportActionList
    {
        private readonly List<ViewportAction> _actions = new List<ViewportAction>();

        public IReadOnlyList<ViewportAction> Actions => _actions;

        /// <summary>Adds the action (replacing one of its kind), enabled or not.</summary>
        public T add<T>(bool enabled) where T : ViewportAction, new()
        {
            _actions.RemoveAll(a => a is T);
            var action = new T { Enabled = enabled };
            _actions.Add(action);
            return action;
        }
    }

    /// <summary>A WinForms control laying out viewports in a grid; in place of a drawing, it lists what its layout holds.</summary>
    public abstract class BaseViewportLayout : UserControl
    {
        /// <summary>
        /// The list of the layout's lines (ListItems), made anew when the layout is invalidated; a click on a line picks or unpicks its
        /// entity. The pointer moving over a line's entity, or clicking it, makes it the view's hit and raises the layout's MouseMove
        /// (and MouseClick), as the drawing would; off the lines there is no hit. It stands at the left, so a click beside it still
        /// reaches the layout (a polyline being drawn takes those).
        /// </summary>
        protected BaseViewportLayout()
        {
            var list = new TreeView { Dock = DockStyle.Left, Width = 320 };
            Controls.Add(list);
            list.NodeMouseClick += (s, e) => BeginInvoke((Action)(() =>
            {
                ViewportLayout.Click(e.Node.Tag as Entity);
                if (e.Node.Tag is Entity)
                {
                    OnMouseMove(e);
                    OnMouseClick(e);
                }
            }));
            list.MouseMove += (s, e) =>
            {
                var entity = list.GetNodeAt(e.Location)?.Tag as Entity;
                ViewportLayout.MoveOver(entity);
                if (entity != null)
                    OnMouseMove(e);
            };
            list.MouseLeave += (s, e) => ViewportLayout.MoveOver(null);
            ViewportLayout.Invalidated += (s, e) =>
            {
                list.BeginUpdate();
                list.Nodes.Clear();
                var last = new TreeNode[3];
                foreach (var (depth, text, entity) in ViewportLayout.ListItems())
                    (depth == 0 ? list.Nodes : last[depth - 1].Nodes).Add(last[depth] = new TreeNode((entity == null ? "" : entity.Selected ? "[x] " : "[ ] ") + text) { Tag = entity });
                list.ExpandAll();
                list.EndUpdate();
            };
        }

        /// <summary>The Eyeshot layout holding the entities and settings.</summary>
        public ViewportLayout ViewportLayout { get; } = new ViewportLayout();
        public ViewportActionList ActionList { get; } = new ViewportActionList();
        public RotateSettings Rotate => ViewportLayout.Rotate;
        public abstract GridLayout Layout { get; set; }
        public abstract Viewport3D add_viewport3d();
    }
}
