using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KinematicEngine;
using RFC;

// Kept in Framework.Model rather than next to KinematicEngine.DesignStandards: a namespace named DesignStandards
// in an assembly the engine references would hide that class's name in the engine's files.
namespace DesignStandards
{
    public enum DesignStandardType
    {
        [DescriptionWithFileLabel("None", "NONE")] NONE,
        [DescriptionWithFileLabel("Eurocode 7 DA1 Combination 1", "EUROCODE1")] EUROCODE1,
        [DescriptionWithFileLabel("Eurocode 7 DA1 Combination 2", "EUROCODE2")] EUROCODE2,
        [DescriptionWithFileLabel("Eurocode 7 DA2", "EUROCODE3")] EUROCODE3,
        [DescriptionWithFileLabel("Eurocode 7 DA3", "EUROCODE4")] EUROCODE4,
        [DescriptionWithFileLabel("Eurocode 7 (User Defined)", "EUROCODE6")] EUROCODE6,
        [DescriptionWithFileLabel("JTC1", "JTC1")] JTC1,
        [DescriptionWithFileLabel("BS 8081", "BS8081")] BS8081,
        [DescriptionWithFileLabel("BS 8008", "BS8008")] BS8008
    }

    /// <summary>
    /// A named set of partial factors (by KinematicEngine.eDesignFactor) applied in the analysis; a factor not given is 1.
    /// Built-in standards are not editable; user-defined ones are, and only those are saved with a project.
    /// </summary>
    public partial class DesignStandard : IXMLConvertible
    {
        public DesignStandard()
        {
            GUID = Guid.NewGuid().ToString();
            Name = "None";
        }

        public string Name { get; set; }
        public string GUID { get; set; }
        public DesignStandardType DesignType { get; set; } = DesignStandardType.NONE;
        public bool editable { get; set; }
        public Dictionary<eDesignFactor, double> PartialFactors { get; } = new Dictionary<eDesignFactor, double>();

        public override string ToString() => Name;

        public virtual void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            Name = x.Item("Name", Name);
            GUID = x.Item("GUID", GUID);
            editable = x.Item("editable", editable);
            PartialFactors.Clear();
            foreach (eDesignFactor f in Enum.GetValues(typeof(eDesignFactor)))
            {
                double v = x.Item(f.ToString(), double.NaN);
                if (!double.IsNaN(v))
                    PartialFactors[f] = v;
            }
        }

        public virtual XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("Name", Name);
            x.Item("GUID", GUID);
            x.Item("editable", editable);
            foreach (var kv in PartialFactors)
                x.Item(kv.Key.ToString(), kv.Value);
            return x;
        }
    }

    public class EurocodeDesignStandard : DesignStandard { }

    public class BSDesignStandard : DesignStandard { }

    public static partial class ManageDesignStandards
    {
        /// <summary>
        /// The built-in standards, "None" first. The Eurocode 7 design approaches factor the unfavourable
        /// (driving) self weight by their γG (1.35 in DA1-1 and DA2, 1.0 in DA1-2 and DA3); favourable weight by 1.0.
        /// </summary>
        public static List<DesignStandard> CreateDefaultDesignStandards()
        {
            DesignStandard Make(DesignStandard s, string name, DesignStandardType type, double selfWeight)
            {
                s.Name = name;
                s.GUID = "DEFAULT_" + type.ToString();
                s.DesignType = type;
                if (type != DesignStandardType.NONE)
                {
                    s.PartialFactors[eDesignFactor.SELF_WEIGHT] = selfWeight;
                    s.PartialFactors[eDesignFactor.STABILIZING_UNIT_WEIGHT] = 1.0;
                }
                return s;
            }

            return new List<DesignStandard>
            {
                Make(new DesignStandard(), "None", DesignStandardType.NONE, 1.0),
                Make(new EurocodeDesignStandard(), "Eurocode 7 DA1 Combination 1", DesignStandardType.EUROCODE1, 1.35),
                Make(new EurocodeDesignStandard(), "Eurocode 7 DA1 Combination 2", DesignStandardType.EUROCODE2, 1.0),
                Make(new EurocodeDesignStandard(), "Eurocode 7 DA2", DesignStandardType.EUROCODE3, 1.35),
                Make(new EurocodeDesignStandard(), "Eurocode 7 DA3", DesignStandardType.EUROCODE4, 1.0),
                Make(new BSDesignStandard(), "BS 8081", DesignStandardType.BS8081, 1.0),
                Make(new BSDesignStandard(), "JTC1", DesignStandardType.JTC1, 1.0),
            };
        }
    }
}
