// The maker's reader of Dips data files (.dip, .dips6/7/8), in the plain text form worked out from its
// callers (002's Dips imports); the program's own binary layouts are not reproduced. The form:
//   lines that are blank or start with '#' are skipped; a line "[PLANES]", "[SETS]" or "[GRID]" starts a section;
//   [PLANES]  one user plane a line: trend plunge                      (its pole, degrees)
//   [SETS]    one joint set a line: id trend plunge fisherK trend plunge fisherK
//             (mean pole unweighted, then weighted; degrees)
//   [GRID]    a line of tab-separated column names, then tab-separated rows. Columns Dip and DipDirection
//             give the orientation; X, Y, Z and Persistence are read as numbers; any other column is an
//             extra column kept as text. A numeric cell that is empty or no number reads as double.MaxValue.
// Numbers use the invariant culture ('.' decimal point).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DipsFileReader
{
    /// <summary>A pole given by trend and plunge (degrees); a set pole also has its Fisher K.</summary>
    public class PoleData
    {
        public double m_trend;
        public double m_plunge;
        public double m_fisher_k;
    }

    /// <summary>A joint set: its id and mean pole, unweighted (m_set_u) and weighted (m_set_w).</summary>
    public class SetData
    {
        public int m_plane_id;
        public PoleData m_set_u = new PoleData();
        public PoleData m_set_w = new PoleData();
    }

    /// <summary>The content of a Dips file.</summary>
    public class DipsData
    {
        public List<PoleData> Planes { get; } = new List<PoleData>();
        public List<SetData> Sets { get; } = new List<SetData>();
        public List<string> GridColumns { get; } = new List<string>();
        public List<string[]> GridRows { get; } = new List<string[]>();
    }

    public static class DipsFile
    {
        /// <summary>Reads the file; false when it can't be read or a line doesn't fit its section.</summary>
        public static bool LoadFile(string fileName, out DipsData data)
        {
            data = null;
            try
            {
                data = Parse(File.ReadAllLines(fileName));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }

        private static DipsData Parse(IEnumerable<string> lines)
        {
            var data = new DipsData();
            string section = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim().ToUpperInvariant();
                    continue;
                }
                switch (section)
                {
                    case "PLANES":
                        double[] p = Numbers(line, 2);
                        data.Planes.Add(new PoleData { m_trend = p[0], m_plunge = p[1] });
                        break;
                    case "SETS":
                        double[] s = Numbers(line, 7);
                        data.Sets.Add(new SetData
                        {
                            m_plane_id = (int)s[0],
                            m_set_u = new PoleData { m_trend = s[1], m_plunge = s[2], m_fisher_k = s[3] },
                            m_set_w = new PoleData { m_trend = s[4], m_plunge = s[5], m_fisher_k = s[6] }
                        });
                        break;
                    case "GRID":
                        string[] cells = raw.Split('\t').Select(c => c.Trim()).ToArray();
                        if (data.GridColumns.Count == 0)
                            data.GridColumns.AddRange(cells);
                        else
                            data.GridRows.Add(cells);
                        break;
                    default:
                        throw new FormatException("Data outside a section: " + line);
                }
            }
            return data;
        }

        private static double[] Numbers(string line, int count)
        {
            string[] parts = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < count)
                throw new FormatException("Too few values: " + line);
            return parts.Take(count).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    /// <summary>Gives the planes, sets and grid columns of Dips data as the importers use them.</summary>
    public class DipsDataHelper
    {
        private static readonly string[] KnownColumns = { "DIP", "DIPDIRECTION", "X", "Y", "Z", "PERSISTENCE" };
        private readonly DipsData _data;

        public DipsDataHelper(DipsData data)
        {
            _data = data;
        }

        public List<PoleData> GetPlanes() => _data.Planes;

        public List<SetData> GetSets() => _data.Sets;

        public bool GetGridDataDipDipDirection(out List<double> dips, out List<double> dipDirections)
        {
            dipDirections = null;
            return GetNumberColumn("DIP", out dips) & GetNumberColumn("DIPDIRECTION", out dipDirections);
        }

        public bool GetGridDataXColumn(out List<double> xs) => GetNumberColumn("X", out xs);

        public bool GetGridDataYColumn(out List<double> ys) => GetNumberColumn("Y", out ys);

        public bool GetGridDataZColumn(out List<double> zs) => GetNumberColumn("Z", out zs);

        public bool GetGridDataPersistenceColumn(out List<double> ps) => GetNumberColumn("PERSISTENCE", out ps);

        /// <summary>The grid's other columns by name, their cells as text; false when there are none.</summary>
        public bool GetExtraColumns(out Dictionary<string, List<string>> extraColumns)
        {
            extraColumns = new Dictionary<string, List<string>>();
            for (int c = 0; c < _data.GridColumns.Count; c++)
            {
                if (KnownColumns.Contains(Key(_data.GridColumns[c])))
                    continue;
                int col = c;
                extraColumns[_data.GridColumns[c]] = _data.GridRows.Select(r => col < r.Length ? r[col] : "").ToList();
            }
            return extraColumns.Count > 0;
        }

        private bool GetNumberColumn(string key, out List<double> values)
        {
            values = null;
            int col = _data.GridColumns.FindIndex(n => Key(n) == key);
            if (col < 0)
                return false;
            values = _data.GridRows.Select(r => col < r.Length && double.TryParse(r[col], NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.MaxValue).ToList();
            return true;
        }

        private static string Key(string columnName) => columnName.Replace(" ", "").ToUpperInvariant();
    }

    /// <summary>How a pair of angles gives a plane: POLE_RIGHT, the trend and plunge of its pole (right-hand rule).</summary>
    public enum eDipsConvention
    {
        POLE_RIGHT
    }

    public static class DipsUtility
    {
        /// <summary>
        /// The dip and dip direction (degrees) of the plane whose pole has the given trend and plunge; a pole
        /// pointing upwards (negative plunge) is first turned to the lower hemisphere.
        /// </summary>
        public static void ConvertToDipDipDirection(eDipsConvention convention, double trend, double plunge, out double dip, out double dipDirection)
        {
            if (plunge < 0)
            {
                plunge = -plunge;
                trend += 180;
            }
            dip = 90 - plunge;
            dipDirection = ((trend + 180) % 360 + 360) % 360;
        }
    }
}
