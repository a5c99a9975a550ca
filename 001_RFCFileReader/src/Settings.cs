/*
 * Holds the value types for joint strength and statistics, plus a forward-only line reader that
 * the file readers build on. StreamReaderBase opens a text file and has the derived class read its
 * version. It then offers Item overloads that scan ahead for a "key: value" line and convert its
 * text, and SeekToItem, which skips to a section header line. Every lookup consumes the lines it
 * passes, so a missed key leaves the stream at its end and every later lookup fails; callers must
 * ask for keys in file order. ReadStatsParam combines these to fill a StatsVar or StatsVarFisher
 * from a named "start:" section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RFCFileReader
{
    /// <summary>
    /// Fisher inputs filled by the second ReadStatsParam overload. All fields start at zero and
    /// stay zero when the analysis is not probabilistic or the section is missing.
    /// </summary>
    public class StatsVarFisher
    {
        public double m_mean_dip;
        public double m_mean_dip_direction;
        public double m_fisher_k;
        public double m_fisher_std_dev;

        public StatsVarFisher()
        {
            m_mean_dip = 0.0;
            m_mean_dip_direction = 0.0;
            m_fisher_k = 0.0;
            m_fisher_std_dev = 0.0;
        }
    }

    /// <summary>
    /// Base settings with sentinels: INVALID units and unit type and a design selection of -1 mark
    /// values the file did not supply, while the design factor of safety starts at 1.0.
    /// </summary>
    public class ProjectSettingsInfo
    {
        public eUnits m_units;
        public eUnitType m_unit_type;
        public int m_design_selection;
        public double m_design_fos;

        public ProjectSettingsInfo()
        {
            m_units = eUnits.UNITS_INVALID;
            m_unit_type = eUnitType.UNIT_TYPE_INVALID;
            m_design_selection = -1;
            m_design_fos = 1.0;
        }
    }

    /// <summary>
    /// Each subclass passes its own tag to this constructor, so m_shear_strength_type matches the
    /// concrete class unless a caller reassigns it.
    /// </summary>
    public abstract class ShearStrength
    {
        public ShearStrength(eShearStrengthType shear_strength_type)
        {
            m_shear_strength_type = shear_strength_type;
        }

        public eShearStrengthType m_shear_strength_type;
    }

    public class MohrCoulomb : ShearStrength
    {
        public MohrCoulomb() : base(eShearStrengthType.SHEAR_MOHR_COULOMB)
        {
            m_mc_cohesion = new StatsVar();
            m_mc_phi = new StatsVar();
            m_tensile_strength = new StatsVar();
            m_correlate_cphi = false;
            m_correlation_coeff = 0.0;
        }

        public StatsVar m_mc_cohesion;
        public StatsVar m_mc_phi;
        public StatsVar m_tensile_strength;
        public bool m_correlate_cphi;
        public double m_correlation_coeff;
    }

    public class BartonBandis : ShearStrength
    {
        public BartonBandis() : base(eShearStrengthType.SHEAR_BARTON_BANDIS)
        {
            m_bb_jrc = new StatsVar();
            m_bb_jcs = new StatsVar();
            m_bb_phir = new StatsVar();
        }

        public StatsVar m_bb_jrc;
        public StatsVar m_bb_jcs;
        public StatsVar m_bb_phir;
    }

    public class PowerCurve : ShearStrength
    {
        public PowerCurve() : base(eShearStrengthType.SHEAR_POWER_CURVE)
        {
            m_pc_a = new StatsVar();
            m_pc_b = new StatsVar();
            m_pc_c = new StatsVar();
            m_pc_d = new StatsVar();
        }

        public StatsVar m_pc_a;
        public StatsVar m_pc_b;
        public StatsVar m_pc_c;
        public StatsVar m_pc_d;
    }

    /// <summary>
    /// One statistical input. Deterministic reads fill only m_mean; m_distribution stays
    /// DISTRIBUTION_INVALID and the other fields stay zero unless a probabilistic read finds them.
    /// </summary>
    public class StatsVar
    {
        public eStatisticalDistribution m_distribution;
        public double m_mean;
        public double m_std_dev;
        public double m_rel_min;
        public double m_rel_max;
        public StatsVar()
        {
            m_distribution = eStatisticalDistribution.DISTRIBUTION_INVALID;
            m_mean = 0.0;
            m_std_dev = 0.0;
            m_rel_min = 0.0;
            m_rel_max = 0.0;
        }
    };

    /// <summary>
    /// Extends StreamReader so all Item and Seek helpers share its single read position.
    /// </summary>
    public abstract class StreamReaderBase : StreamReader
    {
        protected double m_file_version;

        protected abstract void ReadFileVersion();

        public StreamReaderBase(string filename) : base(filename)
        {
            // This runs from the base constructor, so an override executes before the derived
            // class's constructor body. Whatever lines it consumes are skipped for all later
            // reads.
            ReadFileVersion();
        }

        /// <summary>
        /// Reads line by line until one equals key after trimming whitespace, leaving the stream
        /// just past that header. The match is exact and case-sensitive. When nothing matches, the
        /// rest of the file is consumed and false is returned.
        /// </summary>
        public bool SeekToItem(string key)
        {
            string record = null;
            while (EndOfStream == false)
            {
                record = ReadLine();
                if (record != null)
                {
                    record = record.Trim();
                    if (record == key)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the next line that contains key followed by ": ", drops leading whitespace and the
        /// key's length, then strips double quotes from both ends; for example '  name: "Joint A"'
        /// gives Joint A. On no match, value is empty and the stream is at its end.
        /// </summary>
        public bool Item(string key, out string value)
        {
            value = "";
            var item_key = key + ": ";
            while (EndOfStream == false)
            {
                var record = ReadLine();
                if (record != null && record.Contains(item_key))
                {
                    record = record.TrimStart();
                    record = record.Substring(item_key.Length);
                    value = record.Trim('"');
                    return true;
                }
            }
            return false;
        }

        public bool Item(string key, out int value)
        {
            value = 0;
            if (!Item(key, out string value_str)) { return false; }
            // Parses with the current culture. A found key with non-numeric text returns false,
            // but its line is still consumed.
            return int.TryParse(value_str, out value);
        }

        public bool Item(string key, out bool value)
        {
            value = false;
            if (!Item(key, out string value_str)) { return false; }
            // Only these exact spellings are accepted; anything else, such as "true", returns
            // false with value false.
            if (value_str == "0" || value_str == "no" || value_str == "No" || value_str == "NO")
            {
                value = false;
                return true;
            }
            else if (value_str == "1" || value_str == "yes" || value_str == "Yes" || value_str == "YES")
            {
                value = true;
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Parses with the invariant culture, so a file that writes "1.5" reads the same under any
        /// regional settings.
        /// </summary>
        public bool Item(string key, out double value)
        {
            value = 0.0;
            if (!Item(key, out string value_str)) { return false; }
            return double.TryParse(value_str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Skips null or empty lines, because ParseStrings rejects them, and returns the first
        /// non-blank line split. Meeting a line equal to end_of_file stops with false after that
        /// sentinel line has been consumed.
        /// </summary>
        public bool ReadLineAndParseStrings(char delim, out List<string> split_strings, bool remove_empty = true, string end_of_file = null)
        {
            split_strings = new List<string>();
            while (EndOfStream == false)
            {
                var record = ReadLine();
                if (string.IsNullOrEmpty(end_of_file) == false && record == end_of_file)
                {
                    return false;
                }
                if (ParseStrings(record, delim, out split_strings, remove_empty)) { return true; }
            }
            return false;
        }


        public bool ReadLineAndParseStrings(char[] delims, out List<string> split_strings, bool remove_empty = true, string end_of_file = null)
        {
            // Unlike the single-delimiter overload, split_strings is null rather than empty when
            // the stream is already at its end or the sentinel line comes first.
            split_strings = null;
            while (EndOfStream == false)
            {
                var record = ReadLine();
                if (string.IsNullOrEmpty(end_of_file) == false && record == end_of_file)
                {
                    return false;
                }
                if (ParseStrings(record, delims, out split_strings, remove_empty)) { return true; }
            }
            return false;
        }


        /// <summary>
        /// With remove_empty, empty pieces are dropped, so "1,,2" split on ',' gives 1 and 2 rather
        /// than 1, an empty string and 2; pieces are not trimmed. A null or empty line returns
        /// false with an empty list.
        /// </summary>
        public bool ParseStrings(string line, char delim, out List<string> split_strings, bool remove_empty = true)
        {
            split_strings = new List<string>();
            if (string.IsNullOrEmpty(line) == false)
            {
                var arr = line.Split(delim);
                if (remove_empty)
                {
                    foreach (var str in arr)
                    {
                        if (string.IsNullOrEmpty(str) == false)
                        {
                            split_strings.Add(str);
                        }
                    }
                }
                else
                {
                    split_strings = arr.ToList();
                }
                return true;
            }
            return false;
        }

        public bool ParseStrings(string line, char[] delims, out List<string> split_strings, bool remove_empty = true)
        {
            split_strings = new List<string>();
            if (string.IsNullOrEmpty(line) == false)
            {
                var arr = line.Split(delims);
                if (remove_empty)
                {
                    foreach (var str in arr)
                    {
                        if (string.IsNullOrEmpty(str) == false)
                        {
                            split_strings.Add(str);
                        }
                    }
                }
                else
                {
                    split_strings = arr.ToList();
                }
                return true;
            }
            return false;
        }

        public bool Item(string key, out eStatisticalDistribution value)
        {
            value = eStatisticalDistribution.DISTRIBUTION_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            // Enum.TryParse is case-sensitive and also accepts a numeric string in place of a
            // member name.
            return Enum.TryParse(value_str, out value);
        }

        /// <summary>
        /// Seeks the "&lt;param_name&gt; start:" header and reads mean. Only for probabilistic
        /// input does it go on to read stdv, min, max and dist, which must follow in that order. A
        /// missing header returns a fresh StatsVar and leaves the stream at its end.
        /// </summary>
        protected void ReadStatsParam(string param_name, out StatsVar stats_var, bool isProbabilistic)
        {
            stats_var = new StatsVar();
            if (SeekToItem(param_name + " start:") == true)
            {
                Item("mean", out stats_var.m_mean);
                if (isProbabilistic)
                {
                    Item("stdv", out stats_var.m_std_dev);
                    Item("min", out stats_var.m_rel_min);
                    Item("max", out stats_var.m_rel_max);
                    Item("dist", out stats_var.m_distribution);
                }
            }
        }

        protected void ReadStatsParam(string param_name, out StatsVarFisher stats_var, bool isProbabilistic)
        {
            stats_var = new StatsVarFisher();
            // Unlike the StatsVar overload, this one does not even seek the header for
            // deterministic input, so no lines are consumed and all fields stay zero.
            if (isProbabilistic && SeekToItem(param_name + " start:") == true)
            {
                Item("mean dip", out stats_var.m_mean_dip);
                Item("mean dipdir", out stats_var.m_mean_dip_direction);
                Item("fisher stdv", out stats_var.m_fisher_std_dev);
                Item("fisher K", out stats_var.m_fisher_k);
            }
        }
    } // End class StreamReaderBase
} // End namespace RFCFileReader
