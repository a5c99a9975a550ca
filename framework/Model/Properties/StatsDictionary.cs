using System.Collections.Generic;

namespace RFC
{
    /// <summary>A property whose members may vary statistically; its map holds their distributions by member name.</summary>
    public interface IRFCStatsProperty
    {
        StatsDictionary GetStatsMap();
    }

    /// <summary>A property whose orientation may be drawn from a Fisher distribution about a mean dip and dip direction.</summary>
    public interface iFisherDistributionProperty
    {
        /// <summary>Whether the Fisher spread is given as the constant K or as a standard deviation (degrees).</summary>
        public enum fisherDistOption
        {
            [DescriptionWithFileLabel("Fisher K", "FisherK")] FisherK,
            [DescriptionWithFileLabel("Standard Deviation", "StandardDeviation")] StandardDeviation
        }

        bool useFisherDistribution { get; set; }
        double FisherDip { get; set; }
        double FisherDipDirection { get; set; }
        double FisherK { get; set; }
        double FisherStDv { get; set; }
        fisherDistOption FisherDistOption { get; set; }
    }

    /// <summary>Distributions by member name. A copy holds copies of the distributions.</summary>
    public class StatsDictionary : Dictionary<string, StatsDistribution>
    {
        public StatsDictionary() { }

        public StatsDictionary(StatsDictionary other)
        {
            foreach (var kv in other)
                Add(kv.Key, new StatsDistribution(kv.Value) { prop_name = kv.Value.prop_name, backing_class = kv.Value.backing_class, unitType = kv.Value.unitType });
        }

        /// <summary>Writes one child element per distribution, named label, with its member name as Key.</summary>
        public XObjectElement toXML(XObjectElement xMap, XDocumentWithMetadata xDoc, string label)
        {
            foreach (var kv in this)
            {
                var x = new XObjectElement(label, typeof(StatsDistribution));
                x.Item("Key", kv.Key);
                x.Item("mean", kv.Value.mean);
                x.Item("dist", kv.Value.dist);
                x.Item("stdv", kv.Value.stdv);
                x.Item("relative_min", kv.Value.relative_min);
                x.Item("relative_max", kv.Value.relative_max);
                xMap.Add(x);
            }
            return xMap;
        }

        /// <summary>Reads the distributions written by toXML into this map, into the entries already there where the key exists.</summary>
        public void fromXML(XObjectElement xMap, XDocumentWithMetadata xDoc, string label)
        {
            foreach (XObjectElement x in xMap.ObjectElements(label))
            {
                string key = x.Item("Key", "");
                if (!TryGetValue(key, out StatsDistribution d))
                    this[key] = d = new StatsDistribution();
                d.set_all_values(x.Item("mean", d.mean), x.Item("dist", d.dist), x.Item("stdv", d.stdv),
                    x.Item("relative_min", d.relative_min), x.Item("relative_max", d.relative_max), true);
            }
        }
    }
}
