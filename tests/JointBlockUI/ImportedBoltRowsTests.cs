/*
 * Builds bolt rows from CSV text, then checks how ImportedBoltsGroupsCreator turns a row into a
 * bolt's start and end under three definitions: start with trend, plunge and length; start with a
 * direction vector and length; and start and end. A row the creator cannot use gives a null bolt
 * and an error message instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RFC;
using RFC.Bolts;
using RFC.ViewModel.ImportBoltsFromCSVWizardVM;
using Xunit;

namespace Tests.JointBlockUI
{
    public class ImportedBoltRowsTests
    {
        /// <summary>
        /// Writes the text to a temporary file and reads it back with the first line skipped as a
        /// header. The given titles are mapped in order onto each row's cells, so they must be the
        /// column names the creator looks up.
        /// </summary>
        static List<ImportedBoltDataRow> Rows(string csv, params string[] titles)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, csv);
            var reader = new ReadCSVDataAsStringArray(path, 0, 1000, int.MaxValue) { NumberOfLinesToSkip = 1 };
            reader.AssignColumnByOrder(Enumerable.Range(0, titles.Length).ToArray());
            var cells = new List<string[]>();
            reader.GetDataFromFile(cells);
            File.Delete(path);
            // Rows are numbered from 2, one past the skipped header line.
            return cells.Select((r, i) => new ImportedBoltDataRow(i + 2, titles.Select((t, k) => (t, k)).ToDictionary(x => x.t, x => r[x.k]))).ToList();
        }

        /// <summary>Trend/plunge rows give the end at length along the bearing (clockwise from +Y), plunging down; a non-number is the row's error.</summary>
        [Fact]
        public void TrendPlungeRowsGiveEndPoints()
        {
            var rows = Rows("x,y,z,trend,plunge,length\n1,2,3,90,0,4\n0,0,10,0,90,2\n0,0,0,abc,0,1\n",
                ImportedBoltsGroupsCreator.StartX, ImportedBoltsGroupsCreator.StartY, ImportedBoltsGroupsCreator.StartZ,
                ImportedBoltsGroupsCreator.Trend, ImportedBoltsGroupsCreator.Plunge, ImportedBoltsGroupsCreator.Length);
            var creator = new ImportedBoltsGroupsCreator(CSVImportOptionType.DEFINE_BY_START_ORIENTATION_TRP);

            var east = creator.ReadGeometry(rows[0], out string e0);
            var down = creator.ReadGeometry(rows[1], out string e1);
            var bad = creator.ReadGeometry(rows[2], out string e2);

            Assert.Null(e0);
            // Trend 90 points along +X and plunge 0 stays level, so the end is the start (1, 2, 3)
            // moved 4 along X, giving (5, 2, 3).
            Assert.Equal(new[] { 1, 2, 3, 5, 2, 3.0 }, new[] { east.StartX, east.StartY, east.StartZ, east.EndX, east.EndY, east.EndZ }.Select(v => Math.Round(v, 9)));
            Assert.Null(e1);
            // Plunge 90 points straight down, so a length of 2 from z 10 ends at z 8.
            Assert.Equal(new[] { 0, 0, 10, 0, 0, 8.0 }, new[] { down.StartX, down.StartY, down.StartZ, down.EndX, down.EndY, down.EndZ }.Select(v => Math.Round(v, 9)));
            Assert.Null(bad);
            // The error names the column whose cell is not a number.
            Assert.Contains("Trend", e2);
        }

        /// <summary>A direction vector is scaled to the length; a zero vector and a start-end bolt of no length are errors.</summary>
        [Fact]
        public void DirectionVectorAndZeroLength()
        {
            var vec = Rows("h\n0,0,0,0,3,4,10\n0,0,0,0,0,0,10\n", "Start X", "Start Y", "Start Z", "Direction X", "Direction Y", "Direction Z", "Length");
            var creator = new ImportedBoltsGroupsCreator(CSVImportOptionType.DEFINE_BY_START_ORIENTATION_DIRECTION_VECTOR);
            var b = creator.ReadGeometry(vec[0], out _);
            // The vector (0, 3, 4) has length 5, so scaling it to length 10 reaches (0, 6, 8).
            Assert.Equal(new[] { 0, 6, 8.0 }, new[] { b.EndX, b.EndY, b.EndZ }.Select(v => Math.Round(v, 9)));
            Assert.Null(creator.ReadGeometry(vec[1], out string zero));
            Assert.NotNull(zero);

            var se = Rows("h\n1,1,1,1,1,1\n", "Start X", "Start Y", "Start Z", "End X", "End Y", "End Z");
            // Start and end are the same point, so the bolt would have no length.
            Assert.Null(new ImportedBoltsGroupsCreator(CSVImportOptionType.DEFINE_BY_START_END).ReadGeometry(se[0], out string none));
            Assert.NotNull(none);
        }
    }
}
