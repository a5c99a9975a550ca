using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RFC.UserInterface
{
    /// <summary>Shows the wait cursor until disposed.</summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }

    /// <summary>The colours of the current theme, by name.</summary>
    public static class ThemeControl
    {
        private static readonly Dictionary<string, System.Drawing.Color> ViewportColors = new Dictionary<string, System.Drawing.Color>
        {
            ["ViewportBackgroundColor"] = System.Drawing.Color.White,
            ["NodeTextColor"] = System.Drawing.Color.Black,
            ["ViewCubeText"] = System.Drawing.Color.DimGray
        };

        /// <summary>A viewport colour of the theme (black for a name the theme doesn't have).</summary>
        public static System.Drawing.Color GetViewportColor(string name) =>
            ViewportColors.TryGetValue(name, out System.Drawing.Color c) ? c : System.Drawing.Color.Black;
    }

    public static class VisualTreeExtensions
    {
        /// <summary>The first descendant of the given type (depth first), or null.</summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace RFC
{
    public static class CollectionAddExtensions
    {
        /// <summary>Adds each of the items to the collection.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
    }
}
