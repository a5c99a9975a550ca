using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RFC
{
    /// <summary>Mouse events of a project's 3D view, for commands that pick points in it (the host attaches its viewport).</summary>
    public class CADViewInteractionEvents
    {
        public event MouseEventHandler MouseClick;
        public event MouseEventHandler MouseMove;

        /// <summary>The viewport's clicks and moves are raised here.</summary>
        public void Attach(Control viewport)
        {
            viewport.MouseClick += (s, e) => MouseClick?.Invoke(s, e);
            viewport.MouseMove += (s, e) => MouseMove?.Invoke(s, e);
        }
    }

    /// <summary>One set of view events per project.</summary>
    public static class CADViewInteractionAttachmentSource
    {
        private static readonly ConditionalWeakTable<CAD3DProject, CADViewInteractionEvents> _events = new ConditionalWeakTable<CAD3DProject, CADViewInteractionEvents>();

        public static CADViewInteractionEvents GetInteractionEvents(CAD3DProject project) => _events.GetValue(project, p => new CADViewInteractionEvents());
    }
}
