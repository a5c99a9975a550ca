/*
 * Writes SWedge and UnWedge export text to temporary files and reads it back through
 * SWedgeFileReader and UnWedgeFileReader, checking the typed fields each reader fills. The SWedge
 * builder varies version, analysis type and the waviness block, so one template covers the
 * deterministic, probabilistic, pre-6 and missing-section cases. The UnWedge builder is a fixed
 * listing that tests truncate or edit. Each reader sits in a using block while its fields are
 * checked. One test swaps the current culture and restores it in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RFCFileReader;
using RFCFileReader.SWedge;
using RFCFileReader.UnWedge;
using Xunit;

namespace Tests.RFCFileReader
{
    public class ExportReaderTests
    {
        static string Write(IEnumerable<string> lines)
        {
            // GetTempFileName creates an empty file with a unique name, and WriteAllLines then
            // replaces its contents, so no two tests share an input file.
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Expands one key template per suffix. For example, ("strength cv{0}: 0.1", "1", "2")
        /// gives "strength cv1: 0.1" and "strength cv2: 0.1".
        /// </summary>
        static IEnumerable<string> Keys(string format, params string[] suffixes) => suffixes.Select(s => string.Format(format, s));

        /// <summary>An SWedge export; probabilistic files carry the statistics of every value.</summary>
        static List<string> SWedge(string version, bool probabilistic, bool waviness = true)
        {
            // Plane p gets mean dip 40 + p and dip direction 100 + p, so each value can be traced.
            // The assertions show suffix 1 read as joint 1, 3 as the upper face, 4 as the slope, 5
            // as the tension crack and 6 as the basal plane.
            var planes = new[] { "1", "2", "3", "4", "5", "6" };
            // Probabilistic values get a five-line statistics block joined by newlines, which are
            // split into separate lines at the end.
            string Stats(double mean) => probabilistic ? $"mean: {mean}\nstdv: 2\nmin: 4\nmax: 5\ndist: 2" : $"mean: {mean}";
            var l = new List<string> { "SWedge to RocSlope file:", $"version: {version}", "unit system: 1" };
            // Version 5.0 exports have no unit type line, so the reader must work it out from the
            // unit system.
            if (version != "5.0") l.Add("unit type: 2");
            l.AddRange(new[] { $"analysis type: {(probabilistic ? 2 : 1)}", "basal failure plane: 1", "socket wedges: no",
                "design_selection: 0", "design_factor_safety: 1.5", "input data start:", "slope height: 20", "no overhang: 1",
                "is tension crack: 1", "tension crack method: 1", "tension crack length: 5", "rock unit weight: 0.026",
                "water unit weight: 0.00981" });
            // Orientation methods are written only for planes 1, 2, 6 and the tension crack, and
            // all four are expected to read as Fisher.
            if (probabilistic) l.AddRange(Keys("orientation method {0}: Fisher Distribution", "1", "2", "6", "TC"));
            foreach (var p in planes) { l.Add($"mean dip{p}: {40 + int.Parse(p)}"); l.Add($"mean dipdir{p}: {100 + int.Parse(p)}"); }
            // Every statistic is written for every plane, so plane 2's dip direction reads as mean
            // 102, stdv 3, min 6 and max 7.
            if (probabilistic)
                foreach (var (key, value) in new[] { ("stdv", "3"), ("distribution", "2"), ("min", "6"), ("max", "7") })
                    foreach (var p in planes) { l.Add($"{key} dip{p}: {value}"); l.Add($"{key} dipdir{p}: {value}"); }
            l.AddRange(new[] { "bench analysis: 0", "bench width: 0", "slopewidth analysis: 1", "slope width: 30" });
            // These keys appear only in probabilistic exports. Plane 1 turns correlation on with
            // -0.5, and plane 2 has it off but still carries the value 0.3.
            if (probabilistic)
                l.AddRange(new[] { "cphi correlation1 flag: 1", "cphi correlation1 value: -0.5", "cphi correlation2 flag: 0",
                    "cphi correlation2 value: 0.3", "cphi correlation6 flag: 0", "cphi correlation6 value: 0" }
                    .Concat(Keys("strength method{0}: 0", "1", "2", "6")).Concat(Keys("strength cv{0}: 0.1", "1", "2", "6"))
                    .Concat(Keys("strength distribution{0}: 2", "1", "2", "6")));
            // Strength blocks come in a fixed order: joint 1 is Mohr-Coulomb, joint 2 is
            // Barton-Bandis and joint 3 is a power curve. The assertions read joint 3 as the basal
            // plane.
            l.AddRange(new[] { "joint strength start:", "joint 1 start:", "strength type: mohr-coulomb", "mohr-coulomb start:",
                "param 1 start:", Stats(0.01), "param 2 start:", Stats(35),
                "joint 2 start:", "strength type: barton-bandis", "barton-bandis start:",
                "param 1 start:", Stats(10), "param 2 start:", Stats(100), "param 3 start:", Stats(30),
                "joint 3 start:", "strength type: power curve", "power curve start:",
                "param 1 start:", Stats(1), "param 2 start:", Stats(0.5), "param 3 start:", Stats(0), "param 4 start:", Stats(0) });
            // Leaving out this block lets a test check that waviness stays at its default.
            if (waviness)
                l.AddRange(new[] { "waviness start:", "joint 1 start:", Stats(5), "joint 2 start:", Stats(6), "joint 3 start:", Stats(7) });
            // Splits the multi-line statistics strings so that each key lands on its own line.
            return l.SelectMany(s => s.Split('\n')).ToList();
        }

        [Fact]
        public void SWedgeDeterministicExportIsReadIntoTypedObjects()
        {
            using (var r = new SWedgeFileReader(Write(SWedge("7.0", false))))
            {
                // Unit system 1 with unit type 2 reads as metric MPa.
                Assert.Equal(eUnits.UNITS_METRIC, r.m_project_settings.m_units);
                Assert.Equal(eUnitType.UNIT_TYPE_METRIC_MPA, r.m_project_settings.m_unit_type);
                Assert.Equal(SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_DETERMINISTIC, r.m_project_settings.m_analysis_type);
                Assert.True(r.m_project_settings.m_basal_failure_plane);
                Assert.Equal(1.5, r.m_project_settings.m_design_fos);
                Assert.Equal(20, r.m_slope.m_slope.m_height);
                Assert.True(r.m_slope.m_tension_crack);
                // Tension crack method 1 maps to specifying the location.
                Assert.Equal(eTensionCrackMethod.TENSION_CRACK_METHOD_SPECIFY_LOCATION, r.m_slope.m_tension_crack_method);
                Assert.Equal(0.026, r.m_slope.m_rock_unit_weight);
                Assert.Equal((41, 101), (r.m_joints.m_j1.m_dip.m_mean, r.m_joints.m_j1.m_dip_direction.m_mean));
                // Suffix 3 is read into the upper face and suffix 4 into the slope face.
                Assert.Equal((43, 103), (r.m_slope.m_upper_face.m_dip.m_mean, r.m_slope.m_upper_face.m_dip_direction.m_mean));
                Assert.Equal(44, r.m_slope.m_slope.m_dip.m_mean);
                Assert.Equal(45, r.m_joints.m_tc.m_dip.m_mean);
                Assert.Equal((46, 106), (r.m_joints.m_bfp.m_dip.m_mean, r.m_joints.m_bfp.m_dip_direction.m_mean));
                Assert.True(r.m_slope.m_slope.m_length_analysis);
                Assert.Equal(30, r.m_slope.m_slope.m_length);
                Assert.Equal(eShearStrengthType.SHEAR_MOHR_COULOMB, r.m_joints.m_j1.m_shear_strength_type);
                Assert.Equal(35, r.m_joints.m_j1.m_shear_strength_mc.m_mc_phi.m_mean);
                Assert.Equal(100, r.m_joints.m_j2.m_shear_strength_bb.m_bb_jcs.m_mean);
                Assert.Equal(eShearStrengthType.SHEAR_POWER_CURVE, r.m_joints.m_bfp.m_shear_strength_type);
                Assert.Equal(0.5, r.m_joints.m_bfp.m_shear_strength_pc.m_pc_b.m_mean);
                // Waviness blocks numbered joint 1 to 3 land on j1, j2 and the basal plane.
                Assert.Equal(new double[] { 5, 6, 7 }, new[] { r.m_joints.m_j1, r.m_joints.m_j2, r.m_joints.m_bfp }.Select(j => j.m_waviness.m_mean));
                // A deterministic export has no stdv, so the standard deviation stays 0.
                Assert.Equal(0, r.m_joints.m_j1.m_dip.m_std_dev);
            }
        }

        /// <summary>The exports write a dot for the decimal mark; both readers read them the same where the culture's mark is a comma.</summary>
        [Fact]
        public void ExportsReadTheSameUnderACommaDecimalCulture()
        {
            // The UnWedge vertex gets a fractional value, so that a comma-culture misreading would
            // show up.
            string swedge = Write(SWedge("7.0", false)), unwedge = Write(UnWedge().Select(l => l == "vertex 2: 0,0,5" ? "vertex 2: 0,0,5.5" : l));
            var culture = CultureInfo.CurrentCulture;
            // German uses a comma as the decimal mark, so a culture-sensitive parse would read 1.5
            // as 15.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var r = new SWedgeFileReader(swedge))
                    Assert.Equal((1.5, 0.026), (r.m_project_settings.m_design_fos, r.m_slope.m_rock_unit_weight));
                using (var r = new UnWedgeFileReader(unwedge))
                    Assert.Equal((0.0, 0.0, 5.5), r.m_tunnel.m_opening_section_start[2]);
            }
            finally
            {
                // The culture is restored in finally, so a failing assertion does not leave it
                // changed for later tests on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SWedgeProbabilisticExportReadsOrientationMethodAndStatistics()
        {
            using (var r = new SWedgeFileReader(Write(SWedge("7.0", true))))
            {
                Assert.Equal(SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC, r.m_project_settings.m_analysis_type);
                Assert.All(new SWedgePlaneProbabilistic[] { r.m_joints.m_j1, r.m_joints.m_j2, r.m_joints.m_bfp, r.m_joints.m_tc },
                    j => Assert.Equal(eOrientationMethod.ORIENTATION_METHOD_FISHER_DISTRIBUTION, j.m_orientation_method));
                var dip = r.m_joints.m_j2.m_dip_direction;
                // dist 2 maps to the normal distribution. Min and max are kept as m_rel_min and
                // m_rel_max.
                Assert.Equal((102.0, 3.0, eStatisticalDistribution.DISTRIBUTION_NORMAL, 6.0, 7.0),
                    (dip.m_mean, dip.m_std_dev, dip.m_distribution, dip.m_rel_min, dip.m_rel_max));
                // Correlation flag 1 on plane 1 turns cphi correlation on.
                Assert.True(r.m_joints.m_j1.m_shear_strength_mc.m_correlate_cphi);
                Assert.Equal(-0.5, r.m_joints.m_j1.m_shear_strength_mc.m_correlation_coeff);
                // Plane 2's flag is 0, yet its value 0.3 is still stored.
                Assert.Equal(0.3, r.m_joints.m_j2.m_shear_strength_mc.m_correlation_coeff);
                // Strength method 0 maps to random-variable parameters.
                Assert.Equal(eStrengthMethod.STRENGTH_RANDOM_VARIABLE_PARAMETERS, r.m_joints.m_bfp.m_strength_method);
                Assert.Equal(0.1, r.m_joints.m_j2.m_coeff_variation);
                var phi = r.m_joints.m_j1.m_shear_strength_mc.m_mc_phi;
                Assert.Equal((35.0, 2.0, 4.0, 5.0, eStatisticalDistribution.DISTRIBUTION_NORMAL),
                    (phi.m_mean, phi.m_std_dev, phi.m_rel_min, phi.m_rel_max, phi.m_distribution));
                Assert.Equal(7, r.m_joints.m_bfp.m_waviness.m_mean);
                // The std dev comes from the shared "stdv: 2" line in Stats.
                Assert.Equal(2, r.m_joints.m_bfp.m_waviness.m_std_dev);
            }
        }

        [Fact]
        public void SWedgeOlderThan6RemapsUnitsAndReadsOnWithoutAUnitType()
        {
            var lines = SWedge("5.0", false);
            using (var r = new SWedgeFileReader(Write(lines)))
            {
                Assert.Equal(eUnits.UNITS_METRIC, r.m_project_settings.m_units);
                // With no unit type line, unit system 1 yields metric tonnes.
                Assert.Equal(eUnitType.UNIT_TYPE_METRIC_TONNES, r.m_project_settings.m_unit_type);
                Assert.Equal(SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_DETERMINISTIC, r.m_project_settings.m_analysis_type);
                Assert.Equal(20, r.m_slope.m_slope.m_height);
            }
            // Index 2 of the list is the unit system entry. Setting it to 2 should give imperial
            // tons.
            lines[2] = "unit system: 2";
            using (var r = new SWedgeFileReader(Write(lines)))
            {
                Assert.Equal(eUnits.UNITS_IMPERIAL, r.m_project_settings.m_units);
                Assert.Equal(eUnitType.UNIT_TYPE_IMPERIAL_TONS, r.m_project_settings.m_unit_type);
            }
        }

        [Fact]
        public void MissingSectionsLeaveFieldsNullOrAtDefaults()
        {
            using (var r = new SWedgeFileReader(Write(SWedge("7.0", false, waviness: false))))
            {
                // Strength parsing does not depend on the waviness block that would follow it.
                Assert.Equal(35, r.m_joints.m_j1.m_shear_strength_mc.m_mc_phi.m_mean);
                // With no waviness block, the mean stays at 0.
                Assert.Equal(0, r.m_joints.m_j1.m_waviness.m_mean);
            }
            // Keeps the entries up to tunnel trend, so the geometry, joint property and polygon
            // sections never start and stay null.
            using (var r = new UnWedgeFileReader(Write(UnWedge().Take(13))))
            {
                Assert.Equal(50, r.m_project_settings.m_tunnel_length);
                Assert.Null(r.m_tunnel.m_opening_section_start);
                Assert.Null(r.m_joints.m_joint_properties);
                Assert.Null(r.m_joints.m_jointID2JointPolygons);
            }
        }

        /// <summary>
        /// A UnWedge export with a triangular opening at both tunnel ends, one Mohr-Coulomb
        /// material shared by two joint orientations, and one polygon on joint 1 tied to a named
        /// wedge.
        /// </summary>
        static IEnumerable<string> UnWedge() => new[] {
            "UnWedge to SolveTor3 file:", "version: 5.0", "unit system: 1", "unit type: 2", "analysis type: 0", "analysis mode: 0",
            "design selection: 0", "design factor of safety: 1.5", "gamma rock: 0.026", "gamma water: 0.00981",
            "custom tunnel length: no", "tunnel length: 50", "tunnel trend: 30", "tunnel plunge: 0",
            "tunnel geometry start:", "tunnel geometry near end start:", "numvert: 3",
            "vertex 0: -3,0,0", "vertex 1: 3,0,0", "vertex 2: 0,0,5",
            "tunnel geometry far end start:", "numvert: 3", "vertex 0: -3,50,0", "vertex 1: 3,50,0", "vertex 2: 0,50,5",
            "joint properties start:", "num: 1", "material 0 start:", "name: \"Joint 1\"", "strength type: mohr-coulomb",
            "waviness start:", "mean: 2", "mohr-coulomb start:", "cohesion start:", "mean: 0.1", "friction start:", "mean: 30",
            "tensile strength start:", "mean: 0",
            "joint orientations start:", "num: 2",
            "joint 0 start:", "joint id: 1", "dip: 45", "dip direction: 90", "joint material name: \"Joint 1\"",
            "joint 1 start:", "joint id: 2", "dip: 60", "dip direction: 210", "joint material name: \"Joint 1\"",
            "joint polygons start:", "num: 1", "poly 0 start:", "joint id: 1", "wedge name: \"Roof wedge\"", "numvert: 3",
            "vertex 0: 0,10,5", "vertex 1: 1,10,5", "vertex 2: 0,11,5" };

        [Fact]
        public void UnWedgeExportIsReadIntoTypedObjects()
        {
            using (var r = new UnWedgeFileReader(Write(UnWedge())))
            {
                var s = r.m_project_settings;
                Assert.Equal((eUnits.UNITS_METRIC, eUnitType.UNIT_TYPE_METRIC_MPA), (s.m_units, s.m_unit_type));
                Assert.Equal(UnWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_DETERMINISTIC, s.m_analysis_type);
                // Analysis mode 0 reads as tunnel mode.
                Assert.Equal(UnWedgeProjectSettingsInfo.eAnalysisMode.ANALYSIS_MODE_TUNNEL, s.m_analysis_mode);
                Assert.False(s.m_custom_tunnel_length);
                Assert.Equal((50.0, 30.0, 0.026), (s.m_tunnel_length, s.m_tunnel_trend, s.m_rock_unit_weight));
                // Comma-separated x,y,z vertices become tuples in file order.
                Assert.Equal(new[] { (-3.0, 0.0, 0.0), (3.0, 0.0, 0.0), (0.0, 0.0, 5.0) }, r.m_tunnel.m_opening_section_start);
                Assert.Equal((0.0, 50.0, 5.0), r.m_tunnel.m_opening_section_end[2]);
                var material = Assert.Single(r.m_joints.m_joint_properties);
                Assert.Equal("Joint 1", material.m_joint_prop_name);
                Assert.Equal(2, material.m_waviness.m_mean);
                var mc = Assert.IsType<MohrCoulomb>(material.m_shear_strength);
                Assert.Equal((0.1, 30.0), (mc.m_mc_cohesion.m_mean, mc.m_mc_phi.m_mean));
                Assert.Equal(2, r.m_joints.m_jointID2JointOrientations.Count);
                // Orientations are keyed by joint id, not by their 0-based block index.
                var j2 = r.m_joints.m_jointID2JointOrientations[2];
                Assert.Equal((60.0, 210.0), (j2.m_dip, j2.m_dip_direction));
                // The lookup goes from plane id to that orientation's material name.
                Assert.Equal("Joint 1", r.m_joints.GetJointPropertyNameFromPlaneID(2));
                var poly = Assert.Single(r.m_joints.m_jointID2JointPolygons[1]);
                Assert.Equal((1.0, 10.0, 5.0), poly[1]);
                // The wedge-keyed map holds the very same polygon instance as the id-keyed map,
                // keyed by wedge name and joint id.
                Assert.Same(poly, r.m_joints.m_wedgeNameJointID2JointPolygons[("Roof wedge", 1)].Single());
            }
        }
    }
}
