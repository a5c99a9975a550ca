/*
 * Adds one flag to the base slope-limit data, stating whether non-terrain is considered invalid,
 * with a default of true. The copy constructor copies the flag, and XML stores it alongside the
 * base fields.
 */
using RFC;
using System.Windows.Media;

namespace SolveTor
{
    public class SolveTorSlopeLimitData : RFC.SlopeLimitData
    {
        public const bool DEFAULT_NON_TERRAIN_CONSIDERED_INVALID = true;

        public bool isNonTerrainConsideredInvalid { get; set; } = DEFAULT_NON_TERRAIN_CONSIDERED_INVALID;

        public SolveTorSlopeLimitData()
        {
        }

        public SolveTorSlopeLimitData(string name, Color color, RFC.SlopeLimitData.SlopeLimitType limit_type, bool _isNonTerrainConsideredInvalid) : base(name, color, limit_type)
        {
            isNonTerrainConsideredInvalid = _isNonTerrainConsideredInvalid;
        }

        public SolveTorSlopeLimitData(SolveTorSlopeLimitData w) : base(w)
        {
            isNonTerrainConsideredInvalid = w.isNonTerrainConsideredInvalid;
        }

        public override void fromXML(RFC.XObjectElement xUDSData, RFC.XDocumentWithMetadata xDoc)
        {
            // The current value is passed as the fallback, so a file without this item keeps the
            // flag as it was, which is true for a new object.
            isNonTerrainConsideredInvalid = xUDSData.Item("isNonTerrainConsideredInvalid", isNonTerrainConsideredInvalid);
            base.fromXML(xUDSData, xDoc);
        }

        public override RFC.XObjectElement toXML(RFC.XObjectElement xUDSData, RFC.XDocumentWithMetadata xDoc)
        {
            // The flag is written before the base fields, and callers get back the element the
            // base returns.
            xUDSData.Item("isNonTerrainConsideredInvalid", isNonTerrainConsideredInvalid);
            return base.toXML(xUDSData, xDoc);
        }
    }

}
