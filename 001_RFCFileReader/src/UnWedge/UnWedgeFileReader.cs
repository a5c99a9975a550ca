/*
 * Reads an UnWedge export into project settings, tunnel geometry and joint data in one forward
 * pass over the file. The base constructor opens the file and finds the version. This constructor
 * then reads settings, tunnel faces, joint materials, joint orientations and joint polygons in a
 * fixed order, which must match the file because each lookup consumes the lines it passes. Joint
 * materials depend on the analysis type from the settings, so settings must come first. A missing
 * section header exhausts the stream, which leaves that section's containers and every later one
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RFCFileReader.UnWedge
{
    public class UnWedgeFileReader : StreamReaderBase
    {
        public UnWedgeProjectSettingsInfo m_project_settings;
        public UnWedgeTunnelInfo m_tunnel;
        public UnWedgeJointInfo m_joints;

        public UnWedgeFileReader(string filename) : base(filename)
        {
            ReadProjectSettings();
            ReadTunnel();
            ReadJointProperties();
            ReadJointOrientations();
            ReadJointPolygons();
        }

        /// <summary>
        /// Reads the version only if the header line is found. Otherwise the whole file is consumed
        /// here and m_file_version stays 0.
        /// </summary>
        protected override void ReadFileVersion()
        {
            if (SeekToItem("UnWedge to SolveTor3 file:"))
            {
                Item("version", out m_file_version);
            }
        }

        /// <summary>
        /// No section header is sought; each key is searched forward from after the version line,
        /// so the keys must appear in exactly this order. A missing key consumes the rest of the
        /// file and leaves that field and every later one at its default.
        /// </summary>
        protected void ReadProjectSettings()
        {
            m_project_settings = new UnWedgeProjectSettingsInfo();
            Item("unit system", out m_project_settings.m_units);
            Item("unit type", out m_project_settings.m_unit_type);
            Item("analysis type", out m_project_settings.m_analysis_type);
            Item("analysis mode", out m_project_settings.m_analysis_mode);
            Item("design selection", out m_project_settings.m_design_selection);
            Item("design factor of safety", out m_project_settings.m_design_fos);
            Item("gamma rock", out m_project_settings.m_rock_unit_weight);
            Item("gamma water", out m_project_settings.m_water_unit_weight);
            Item("custom tunnel length", out m_project_settings.m_custom_tunnel_length);
            Item("tunnel length", out m_project_settings.m_tunnel_length);
            Item("tunnel trend", out m_project_settings.m_tunnel_trend);
            Item("tunnel plunge", out m_project_settings.m_tunnel_plunge);
        }

        protected void ReadTunnel()
        {
            m_tunnel = new UnWedgeTunnelInfo();
            // Without the geometry header, both face lists stay null and the stream is at its end.
            if (SeekToItem("tunnel geometry start:") == false) { return; }

            // near/start face
            if (SeekToItem("tunnel geometry near end start:") == true)
            {
                // A missing numvert gives 0 and an empty list. A negative count makes the List
                // constructor throw ArgumentOutOfRangeException.
                Item("numvert", out int numvert);
                m_tunnel.m_opening_section_start = new List<(double, double, double)>(numvert);
                for (int vert_idx = 0; vert_idx < numvert; vert_idx++)
                {
                    // Vertex keys run from "vertex 0" upward and must follow in order. A vertex
                    // that fails to parse is still added, as the all-MinValue point.
                    Item("vertex " + vert_idx.ToString(), out (double x, double y, double z) pt);
                    m_tunnel.m_opening_section_start.Add(pt);
                }
            }

            // far/end face
            if (SeekToItem("tunnel geometry far end start:") == true)
            {
                Item("numvert", out int numvert);
                m_tunnel.m_opening_section_end = new List<(double, double, double)>(numvert);
                for (int vert_idx = 0; vert_idx < numvert; vert_idx++)
                {
                    Item("vertex " + vert_idx.ToString(), out (double x, double y, double z) pt);
                    m_tunnel.m_opening_section_end.Add(pt);
                }
            }
        }

        protected void ReadJointStrength(string joint_property_name, out string name, out ShearStrength shearStrength, out StatsVar waviness)
        {
            name = null;
            shearStrength = null;
            waviness = null;
            // Only an exact PROBABILISTIC setting reads spread values. Any other type, including
            // ANALYSIS_TYPE_INVALID, reads only the mean of each parameter.
            var isProbabilistic = (m_project_settings.m_analysis_type == UnWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC);
            if (SeekToItem(joint_property_name + " start:") == true)
            {
                Item("name", out name);
                Item("strength type", out eShearStrengthType strengthType);
                // Waviness is read before the strength sub-section, so its header must come before
                // the model's header in the file.
                ReadStatsParam("waviness", out waviness, isProbabilistic);
                // ShearStrength
                if (strengthType == eShearStrengthType.SHEAR_MOHR_COULOMB && SeekToItem("mohr-coulomb start:") == true)
                {
                    // Reached only when the type is Mohr-Coulomb and its header is found.
                    // Hoek-Brown, generalised Hoek-Brown and unknown types match no branch and
                    // leave shearStrength null.
                    shearStrength = new MohrCoulomb();
                    shearStrength.m_shear_strength_type = strengthType;
                    ReadStatsParam("cohesion", out (shearStrength as MohrCoulomb).m_mc_cohesion, isProbabilistic);
                    ReadStatsParam("friction", out (shearStrength as MohrCoulomb).m_mc_phi, isProbabilistic);
                    ReadStatsParam("tensile strength", out (shearStrength as MohrCoulomb).m_tensile_strength, isProbabilistic);
                }
                else if (strengthType == eShearStrengthType.SHEAR_BARTON_BANDIS && SeekToItem("barton-bandis start:") == true)
                {
                    shearStrength = new BartonBandis();
                    shearStrength.m_shear_strength_type = strengthType;
                    ReadStatsParam("jrc", out (shearStrength as BartonBandis).m_bb_jrc, isProbabilistic);
                    ReadStatsParam("jcs", out (shearStrength as BartonBandis).m_bb_jcs, isProbabilistic);
                    // m_bb_phir is read from the section named "phib".
                    ReadStatsParam("phib", out (shearStrength as BartonBandis).m_bb_phir, isProbabilistic);
                }
                else if (strengthType == eShearStrengthType.SHEAR_POWER_CURVE && SeekToItem("power curve start:") == true)
                {
                    shearStrength = new PowerCurve();
                    shearStrength.m_shear_strength_type = strengthType;
                    ReadStatsParam("power a", out (shearStrength as PowerCurve).m_pc_a, isProbabilistic);
                    ReadStatsParam("power b", out (shearStrength as PowerCurve).m_pc_b, isProbabilistic);
                    ReadStatsParam("power c", out (shearStrength as PowerCurve).m_pc_c, isProbabilistic);
                    ReadStatsParam("power d", out (shearStrength as PowerCurve).m_pc_d, isProbabilistic);
                }
            }
        }

        protected void ReadJointProperties()
        {
            if (m_joints == null)
            {
                m_joints = new UnWedgeJointInfo();
            }
            if (SeekToItem("joint properties start:") == true)
            {
                // Materials are read as "material 0" through "material num-1". Each one produces a
                // JointProperty even when its header is missing, in which case name, strength and
                // waviness are all null.
                Item("num", out int num);
                m_joints.m_joint_properties = new List<JointProperty>(num);
                for (int idx = 0; idx < num; ++idx)
                {
                    ReadJointStrength("material " + idx.ToString(), out string name, out ShearStrength strength, out StatsVar waviness);
                    m_joints.m_joint_properties.Add(new JointProperty(name, strength, waviness));
                }
            }
        }

        protected void ReadJointOrientation(string joint_name, out int joint_id, out JointOrientation joint)
        {
            joint_id = -1;
            joint = null;
            if (SeekToItem(joint_name + " start:") == true)
            {
                joint = new JointOrientation();
                // The id comes from the file, not the loop index, so the dictionary keys need not
                // run from 0 to num-1.
                Item("joint id", out joint_id);
                Item("dip", out joint.m_dip);
                Item("dip direction", out joint.m_dip_direction);
                Item("joint material name", out joint.m_joint_prop_name);
            }
        }

        protected void ReadJointOrientations()
        {
            if (m_joints == null)
            {
                m_joints = new UnWedgeJointInfo();
            }
            if (SeekToItem("joint orientations start:") == true)
            {
                Item("num", out int num);
                // Dictionary.Add throws ArgumentException on a repeated joint id. That includes
                // two joints whose sections are missing, because each reports -1 with a null
                // orientation.
                m_joints.m_jointID2JointOrientations = new Dictionary<int, JointOrientation>(num);
                for (int idx = 0; idx < num; ++idx)
                {
                    ReadJointOrientation("joint " + idx.ToString(), out int joint_id, out JointOrientation orientation);
                    m_joints.m_jointID2JointOrientations.Add(joint_id, orientation);
                }
            }
        }

        protected void ReadJointPolygon(string poly_name, out int joint_id, out string wedge_name, out JointPolygon poly)
        {
            joint_id = -1;
            wedge_name = null;
            poly = null;
            if (SeekToItem(poly_name + " start:") == true)
            {
                Item("joint id", out joint_id);
                Item("wedge name", out wedge_name);
                // ReadPolygon continues from the current position, so numvert and the vertices
                // must follow the wedge name.
                poly = ReadPolygon();
            }
        }

        protected JointPolygon ReadPolygon()
        {
            // A missing numvert gives 0 and an empty polygon. Vertices that fail to parse are
            // still added as all-MinValue points.
            Item("numvert", out int numvert);
            var poly = new JointPolygon();
            for (int idx = 0; idx < numvert; ++idx)
            {
                Item("vertex " + idx.ToString(), out (double x, double y, double z) pt);
                poly.Add(pt);
            }
            return poly;
        }

        protected void ReadJointPolygons()
        {
            if (m_joints == null)
            {
                m_joints = new UnWedgeJointInfo();
            }
            if (SeekToItem("joint polygons start:") == true)
            {
                Item("num", out int num);
                // Each polygon is indexed twice: by joint id alone, and by the pair of wedge name
                // and joint id. A missing section is still passed to Add with id -1, a null wedge
                // name and a null polygon.
                m_joints.m_jointID2JointPolygons = new EntityOperators.Map.KeyedHashset<int, JointPolygon>();
                m_joints.m_wedgeNameJointID2JointPolygons = new EntityOperators.Map.KeyedHashset<(string wedge_name, int joint_id), JointPolygon>();
                for (int idx = 0; idx < num; ++idx)
                {
                    ReadJointPolygon("poly " + idx.ToString(), out int joint_id, out string wedge_name, out JointPolygon poly);
                    m_joints.m_jointID2JointPolygons.Add(joint_id, poly);
                    m_joints.m_wedgeNameJointID2JointPolygons.Add((wedge_name, joint_id), poly);
                }
            }
        }

        public bool Item(string key, out eUnits value)
        {
            value = eUnits.UNITS_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            return Enum.TryParse(value_str, out value);
        }

        public bool Item(string key, out eUnitType value)
        {
            value = eUnitType.UNIT_TYPE_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            return Enum.TryParse(value_str, out value);
        }

        public bool Item(string key, out eShearStrengthType value)
        {
            value = eShearStrengthType.SHEAR_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            // Maps the file's lowercase spellings to the enum. Any other text returns false with
            // SHEAR_INVALID, and ReadJointStrength then builds no model.
            if (value_str == "mohr-coulomb")
            {
                value = eShearStrengthType.SHEAR_MOHR_COULOMB;
            }
            else if (value_str == "barton-bandis")
            {
                value = eShearStrengthType.SHEAR_BARTON_BANDIS;
            }
            else if (value_str == "power curve")
            {
                value = eShearStrengthType.SHEAR_POWER_CURVE;
            }
            else if (value_str == "hoek-brown")
            {
                value = eShearStrengthType.SHEAR_HOEK_BROWN;
            }
            else if (value_str == "gen. hoek-brown")
            {
                value = eShearStrengthType.SHEAR_GHOEK_BROWN;
            }
            return (value != eShearStrengthType.SHEAR_INVALID);
        }

        public bool Item(string key, out UnWedgeProjectSettingsInfo.eAnalysisType value)
        {
            value = UnWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            // Enum.TryParse is case-sensitive and expects either the member name, such as
            // ANALYSIS_TYPE_PROBABILISTIC, or its numeric value.
            return Enum.TryParse(value_str, out value);
        }

        public bool Item(string key, out UnWedgeProjectSettingsInfo.eAnalysisMode value)
        {
            value = UnWedgeProjectSettingsInfo.eAnalysisMode.ANALYSIS_MODE_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            return Enum.TryParse(value_str, out value);
        }

        public bool Item(string key, out SWedge.ePlaneID value)
        {
            value = SWedge.ePlaneID.JOINT_INVALID;
            if (!Item(key, out string value_str)) { return false; }
            return Enum.TryParse(value_str, out value);
        }

        public bool Item(string key, out (double x, double y, double z) pt)
        {
            // The all-MinValue point is what the caller gets back whenever false is returned.
            pt = (double.MinValue, double.MinValue, double.MinValue);
            List<string> pt_list = null;
            // The value must be exactly three non-empty comma-separated parts, such as "1.5,2,-3".
            // Two or four parts, or a missing key, return false.
            if (!Item(key, out string value_str) || !ParseStrings(value_str, ',', out pt_list) || pt_list.Count != 3) { return false; }
            // Parsing uses the invariant culture, so '.' is the decimal mark. A part that is not a
            // number makes double.Parse throw FormatException instead of returning false.
            pt = (double.Parse(pt_list[0], CultureInfo.InvariantCulture), double.Parse(pt_list[1], CultureInfo.InvariantCulture), double.Parse(pt_list[2], CultureInfo.InvariantCulture));
            return true;
        }

    } // end class UnWedgeFileReader
} // end RFCFileReader.UnWedge
