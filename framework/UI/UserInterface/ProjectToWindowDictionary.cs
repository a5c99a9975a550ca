using System.Collections.Generic;
using System.Windows;

namespace RFC
{
    /// <summary>At most one window of a kind per project: subclasses add it, RemoveWindow forgets it (when it closes).</summary>
    public class ProjectToWindowDictionary<T> where T : Window
    {
        protected Dictionary<CAD3DProject, T> _collections = new Dictionary<CAD3DProject, T>();

        public void RemoveWindow(CAD3DProject project) => _collections?.Remove(project);
    }
}
