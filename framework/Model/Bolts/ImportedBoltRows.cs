using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RFC.ViewModel.ImportBoltsFromCSVWizardVM;

namespace RFC.ViewModel.ImportBoltsFromCSVWizardVM
{
    /// <summary>How the rows of a bolt table give each bolt: start and end points; start, trend, plunge and length; or start, direction vector and length.</summary>
    public enum CSVImportOptionType
    {
        DEFINE_BY_START_END,
        DEFINE_BY_START_ORIENTATION_TRP,
        DEFINE_BY_START_ORIENTATION_DIRECTION_VECTOR
    }
}

namespace RFC.CSVControls
{
    /// <summary>A column the importer asks for.</summary>
    public class CSVImportOptionColumn
    {
        public CSVImportOptionColumn(string name, bool isSelected = true)
        {
            Name = name;
            IsSelected = isSelected;
        }

        public string Name { get; }
        public bool IsSelected { get; set; }
    }

    /// <summary>A named set of columns to import.</summary>
    public class CSVImportOption
    {
        public CSVImportOption(IEnumerable<CSVImportOptionColumn> columns, string name)
        {
            Columns = columns.ToList();
            Name = name;
        }

        public string Name { get; }
        public List<CSVImportOptionColumn> Columns { get; }

        public IEnumerable<string> GetSelectedOptionNames() => Columns.Where(c => c.IsSelected).Select(c => c.Name);
    }
}

namespace RFC.Bolts
{
    /// <summary>
    /// One row of a bolt table: its cells by column title (Start X, Trend, Bolt Property, Installation Stage ...).
    /// Columns a table lacks read as empty; the bolt property and stages then come from the defaults given.
    /// </summary>
    public class ImportedBoltDataRow
    {
        public ImportedBoltDataRow(int rowNumber, IDictionary<string, string> cells)
        {
            RowNumber = rowNumber;
            Cells = new Dictionary<string, string>(cells);
        }

        public int RowNumber { get; }
        public Dictionary<string, string> Cells { get; }
        public string this[string title] => Cells.TryGetValue(title, out string s) ? s ?? "" : "";

        public bool IsRowValid => ErrorMsg == null;
        /// <summary>Why the row can't be imported (null: it can).</summary>
        public string ErrorMsg { get; set; }

        public ImportedBoltGeometryData Geometry { get; set; }
        public BoltDataLE BoltData { get; set; }
        public Stage InstallStage { get; set; }
        public Stage RemovalStage { get; set; }
    }

    /// <summary>Turns the rows of a bolt table into bolts, grouped by bolt property and staging.</summary>
    public class ImportedBoltsGroupsCreator
    {
        public const string StartX = "Start X", StartY = "Start Y", StartZ = "Start Z", EndX = "End X", EndY = "End Y", EndZ = "End Z",
            Trend = "Trend", Plunge = "Plunge", Length = "Length", DirX = "Direction X", DirY = "Direction Y", DirZ = "Direction Z",
            BoltProperty = "Bolt Property", InstallStage = "Installation Stage", RemovalStage = "Removal Stage";

        private readonly CSVImportOptionType _optionType;

        public ImportedBoltsGroupsCreator(CSVImportOptionType optionType)
        {
            _optionType = optionType;
        }

        /// <summary>
        /// Reads the row's bolt (trend clockwise from +Y, plunge downwards, in degrees), property and
        /// stages (by name; a missing cell takes the default), and sets its error when it has none.
        /// </summary>
        public void ReadRow(ImportedBoltDataRow row, IEnumerable<Stage> stages, System.Collections.IEnumerable boltLibrary,
            BoltDataLE defaultBolt, Stage defaultInstall, Stage defaultRemoval)
        {
            row.ErrorMsg = null;
            row.Geometry = ReadGeometry(row, out string error);
            row.BoltData = row[BoltProperty] == "" ? defaultBolt : boltLibrary.OfType<BoltDataLE>().FirstOrDefault(b => b.Name == row[BoltProperty]);
            var stageList = stages.ToList();
            row.InstallStage = row[InstallStage] == "" ? defaultInstall : stageList.FirstOrDefault(s => s.Name == row[InstallStage]);
            row.RemovalStage = row[RemovalStage] == "" ? defaultRemoval : stageList.Append(Stage.AFTER_LAST).FirstOrDefault(s => s.Name == row[RemovalStage]);
            if (error == null && row.BoltData == null)
                error = row[BoltProperty] == "" ? "no bolt property" : $"unknown bolt property '{row[BoltProperty]}'";
            if (error == null && row.InstallStage == null)
                error = $"unknown installation stage '{row[InstallStage]}'";
            if (error == null && row.RemovalStage == null)
                error = $"unknown removal stage '{row[RemovalStage]}'";
            if (error == null && row.RemovalStage != Stage.AFTER_LAST && stageList.IndexOf(row.RemovalStage) <= stageList.IndexOf(row.InstallStage))
                error = "removal stage is not after installation stage";
            if (error != null)
                row.ErrorMsg = $"Row {row.RowNumber}: {error}.";
        }

        /// <summary>The bolt's start and end; null with the error when a number is missing or the bolt has no length.</summary>
        public ImportedBoltGeometryData ReadGeometry(ImportedBoltDataRow row, out string error)
        {
            error = null;
            var titles = _optionType == CSVImportOptionType.DEFINE_BY_START_END ? new[] { StartX, StartY, StartZ, EndX, EndY, EndZ }
                : _optionType == CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP ? new[] { StartX, StartY, StartZ, Trend, Plunge, Length }
                : new[] { StartX, StartY, StartZ, DirX, DirY, DirZ, Length };
            var v = new double[titles.Length];
            for (int i = 0; i < titles.Length; i++)
                if (!double.TryParse(row[titles[i]], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    error = $"'{row[titles[i]]}' is not a number ({titles[i]})";
                    return null;
                }
            double dx, dy, dz;
            switch (_optionType)
            {
                case CSVImportOptionType.DEFINE_BY_START_END:
                    dx = v[3] - v[0]; dy = v[4] - v[1]; dz = v[5] - v[2];
                    break;
                case CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP:
                    var d = new LinearDirection { DirectionType = LinearDirectionType.TrendPlunge, DegTrend = v[3], DegPlunge = v[4] }.Vector;
                    dx = v[5] * d.X; dy = v[5] * d.Y; dz = v[5] * d.Z;
                    break;
                default:
                    double n = Math.Sqrt(v[3] * v[3] + v[4] * v[4] + v[5] * v[5]);
                    if (n == 0)
                    {
                        error = "the direction vector is zero";
                        return null;
                    }
                    dx = v[6] * v[3] / n; dy = v[6] * v[4] / n; dz = v[6] * v[5] / n;
                    break;
            }
            if (Math.Sqrt(dx * dx + dy * dy + dz * dz) <= 0)
            {
                error = "the bolt has no length";
                return null;
            }
            return new ImportedBoltGeometryData(v[0], v[1], v[2], v[0] + dx, v[1] + dy, v[2] + dz);
        }

        /// <summary>The valid rows' bolts, one group per bolt property, installation and removal stage.</summary>
        public Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> GetBoltsGroupsFromDataRows(IEnumerable<ImportedBoltDataRow> rows,
            IEnumerable<Stage> stages, System.Collections.IEnumerable boltLibrary)
        {
            var groups = new Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>>();
            foreach (var g in rows.Where(r => r.IsRowValid && r.Geometry != null).GroupBy(r => (r.BoltData, r.InstallStage, r.RemovalStage)))
                groups.Add(new ImportedBoltProperty(g.Key.BoltData, new StagingSettings(stages, g.Key.InstallStage, g.Key.RemovalStage)), g.Select(r => r.Geometry).ToList());
            return groups;
        }
    }
}
