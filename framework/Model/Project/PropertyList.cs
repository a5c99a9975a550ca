using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace RFC
{
    /// <summary>A list of properties being edited, in order, also found by ID.</summary>
    public class PropertyList : ObservableCollection<PropertyData>
    {
        public PropertyList() { }

        public PropertyList(IEnumerable<PropertyData> properties) : base(properties) { }

        /// <summary>The property with that ID (null when there is none).</summary>
        public PropertyData this[string id] => this.FirstOrDefault(p => p.ID == id);

        /// <summary>
        /// The default colour of the index-th property of a kind: the kind's colours in turn; each further round
        /// of them is blended blendStep more toward white, up to blendMax.
        /// </summary>
        public static Color getDefaultPropertyColor(int index, IReadOnlyList<Color> colours, double blendMax, double blendStep)
        {
            Color c = colours[index % colours.Count];
            double f = Math.Min(blendMax, (index / colours.Count) * blendStep);
            byte Blend(byte v) => (byte)Math.Round(v + (255 - v) * f);
            return Color.FromArgb(c.A, Blend(c.R), Blend(c.G), Blend(c.B));
        }
    }
}
