using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace RFC
{
    /// <summary>Checks the numeric members shown in a property tree against the ranges their DisplayProperty gives.</summary>
    public static class RFCPropertyValidator
    {
        /// <summary>True when every shown number lies in its range; otherwise errorMsg lists the ones that don't, a line each.</summary>
        public static bool CheckIsTreeValid(object owner, RFCPropertyTree tree, out string errorMsg)
        {
            var errors = new List<string>();
            Check(tree.GetRootNode(), errors);
            errorMsg = string.Join(Environment.NewLine, errors);
            return errors.Count == 0;
        }

        private static void Check(RFCTreeNode node, List<string> errors)
        {
            foreach (RFCTreeNode child in node.Children)
            {
                if (child is RFCPropertyNode pn && pn.Name != null && pn.Owner != null)
                {
                    PropertyInfo pi = pn.Owner.GetType().GetProperty(pn.Name);
                    DisplayPropertyAttribute attr = pi?.GetCustomAttribute<DisplayPropertyAttribute>();
                    object value = attr?.rangeString != null ? pi.GetValue(pn.Owner) : null;
                    if ((value is double || value is int || value is float) && !IsInRange(Convert.ToDouble(value), attr.rangeString))
                        errors.Add(string.Format("{0} must be in {1}.", attr.displayString, attr.rangeString));
                }
                Check(child, errors);
            }
        }

        /// <summary>Whether v lies in a range written "[a,b]", "(a,b)", "[a,inf)" …; square brackets include the end.</summary>
        public static bool IsInRange(double v, string range)
        {
            string r = range.Trim();
            string[] ends = r.Substring(1, r.Length - 2).Split(',');
            double min = ParseRangeEnd(ends[0]), max = ParseRangeEnd(ends[1]);
            bool aboveMin = r[0] == '[' ? v >= min : v > min;
            bool belowMax = r[r.Length - 1] == ']' ? v <= max : v < max;
            return aboveMin && belowMax;
        }

        /// <summary>One end of a range: a number, "inf", "+inf" or "-inf".</summary>
        public static double ParseRangeEnd(string s)
        {
            s = s.Trim();
            if (s == "inf" || s == "+inf")
                return double.PositiveInfinity;
            if (s == "-inf")
                return double.NegativeInfinity;
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
