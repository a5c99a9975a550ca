/*
 * Holds a user-defined support function as a list of force-displacement points, along with a name
 * and a UUID. Copying through the copy constructor or clone keeps the UUID but duplicates every
 * point. Unit conversion rescales the points in place. XML writing and reading round-trip the
 * points as "Point" child elements.
 */
using System;
using System.Collections.Generic;

namespace RFC.UserDefSupport
{
    /// <summary>One point of a support function: the force the support gives at a displacement.</summary>
    public class UserDefSupportPoints
    {
        public double Displacement { get; set; }
        public double Force { get; set; }
    }

    /// <summary>A support function defined by the user (force against displacement), which user-defined bolts refer to by UUID.</summary>
    public partial class UserDefinedSupport : IXMLConvertible, IUnitConvertable
    {
        public UserDefinedSupport()
        {
            Name = "Support Function";
            // A new GUID gives each freshly made function its own identifier, while the copy
            // constructor keeps the existing one.
            UUID = Guid.NewGuid().ToString();
        }

        /// <summary>A copy with the same UUID.</summary>
        public UserDefinedSupport(UserDefinedSupport other)
        {
            Name = other.Name;
            // Because the UUID is kept, a lookup by UUID treats the copy and the original as the
            // same function.
            UUID = other.UUID;
            // Each point becomes a new object, so editing the copy's points leaves the original's
            // unchanged.
            foreach (UserDefSupportPoints p in other.Points)
                Points.Add(new UserDefSupportPoints { Displacement = p.Displacement, Force = p.Force });
        }

        public string Name { get; set; }
        public string UUID { get; set; }
        public List<UserDefSupportPoints> Points { get; } = new List<UserDefSupportPoints>();

        public object clone() => new UserDefinedSupport(this);

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (UserDefSupportPoints p in Points)
            {
                // Displacement converts as a length and force as a force, so each value scales by
                // its own factor.
                p.Displacement = Units.SpecialConversions(p.Displacement, oldUnit, newUnit, Unit.UnitType.LENGTH);
                p.Force = Units.SpecialConversions(p.Force, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE);
            }
        }

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            Name = x.Item("Name", Name);
            UUID = x.Item("UUID", UUID);
            // Clearing first leaves only the file's points, not any added earlier.
            Points.Clear();
            foreach (XObjectElement xp in x.ObjectElements("Point"))
                Points.Add(new UserDefSupportPoints { Displacement = xp.Item("Displacement", 0.0), Force = xp.Item("Force", 0.0) });
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("Name", Name);
            x.Item("UUID", UUID);
            foreach (UserDefSupportPoints p in Points)
            {
                // Each point becomes its own "Point" element, which fromXML reads back in the same
                // order.
                var xp = new XObjectElement("Point", typeof(UserDefSupportPoints));
                xp.Item("Displacement", p.Displacement);
                xp.Item("Force", p.Force);
                x.Add(xp);
            }
            return x;
        }
    }
}
