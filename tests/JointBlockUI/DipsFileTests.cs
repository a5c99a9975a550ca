/*
 * Writes a small text file with a [SETS] and a [GRID] section, loads it through DipsFile.LoadFile
 * and reads it back through DipsDataHelper. It checks a set's two poles turned into plane dip and
 * dip direction, the grid's dip, dip direction and X columns, and a column kept as extra text. A
 * second file with a cut-short set line must fail to load.
 */
using System.Collections.Generic;
using System.IO;
using DipsFileReader;
using Xunit;

namespace Tests.JointBlockUI
{
    public class DipsFileTests
    {
        /// <summary>A set's mean pole becomes its plane's dip and dip direction; grid columns and a bad cell read as 002's Dips import expects.</summary>
        [Fact]
        public void ReadsSetsAndGridColumns()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "[SETS]", "1 200 30 25 210 -20 30",
                "[GRID]", "Dip\tDip Direction\tX\tRock", "60\t20\t1.5\tgranite", "45\t300\t\tschist"
            });
            Assert.True(DipsFile.LoadFile(path, out DipsData data));
            var helper = new DipsDataHelper(data);

            SetData set = helper.GetSets()[0];
            DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, set.m_set_u.m_trend, set.m_set_u.m_plunge, out double dip, out double dipDir);
            Assert.Equal(60, dip, 9);
            Assert.Equal(20, dipDir, 9);
            DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, set.m_set_w.m_trend, set.m_set_w.m_plunge, out dip, out dipDir);
            Assert.Equal(70, dip, 9);
            Assert.Equal(210, dipDir, 9);

            Assert.True(helper.GetGridDataDipDipDirection(out List<double> dips, out List<double> dirs));
            Assert.Equal(new[] { 60.0, 45 }, dips);
            Assert.Equal(new[] { 20.0, 300 }, dirs);
            Assert.True(helper.GetGridDataXColumn(out List<double> xs));
            // The second grid row leaves its X cell empty, and that empty cell reads as
            // double.MaxValue instead of failing the whole column.
            Assert.Equal(double.MaxValue, xs[1]);
            // The grid has no Y column, so asking for one returns false.
            Assert.False(helper.GetGridDataYColumn(out _));
            Assert.True(helper.GetExtraColumns(out var extra));
            Assert.Equal(new[] { "granite", "schist" }, extra["Rock"]);

            // A set line with only two fields is too short to be a set, so loading fails.
            File.WriteAllLines(path, new[] { "[SETS]", "1 200" });
            Assert.False(DipsFile.LoadFile(path, out _));
            File.Delete(path);
        }
    }
}
