/*
 * Builds an in-memory model of a wedge slope project from a keyed text file, reading it section by
 * section from the constructor. Project settings come first, because their analysis type decides
 * whether the later steps also read orientation methods, standard deviations, distributions,
 * limits and correlation data. Sections are found with SeekToItem on marker strings such as "input
 * data start:". Values are then fetched by key with Item calls, and the enum overloads here turn
 * the fetched string into the target enum. m_project_settings, m_slope and m_joints are created by
 * the steps that fill them.
 */
using System;
using System.Linq;

namespace RFCFileReader.SWedge
{
	public class SWedgeFileReader : StreamReaderBase
	{
		/// <summary>
		/// These fields are null until assigned. m_project_settings is created at the start of
		/// ReadProjectSettings, but m_slope and m_joints are created only when "input data start:"
		/// is found. Any later step that writes into m_joints therefore depends on that section
		/// having been read.
		/// </summary>
		public SWedgeProjectSettingsInfo m_project_settings = default;
		public SWedgeSlopeInfo m_slope = default;
		public SWedgeJointInfo m_joints = default;
		public SWedgePersistenceInfo m_persistence = default;
		public SWedgeScalingInfo m_scaling = default;

		/// <summary>
		/// Unit-system codes of pre-6.0 files. The metric code has the same value, 1, as
		/// eUnits.UNITS_METRIC. Code 2 has no eUnits member and is recognised only by casting it to
		/// eUnits in ReadProjectSettings.
		/// </summary>
		private const int OLD_METRIC_UNIT_SYSTEM = 1;
		private const int OLD_IMPERIAL_UNIT_SYSTEM = 2;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SWedgeFileReader(string filename) : base (filename)
		{
			// The order matters. The analysis type set by ReadProjectSettings steers the three
			// later steps, and ReadInputData creates m_joints, which ReadJointStrength and
			// ReadJointWaviness write into. ReadProjectSettings also tests m_file_version, so the
			// version must already be set when the constructor body runs.
			ReadProjectSettings();
			ReadInputData();
			ReadJointStrength();
			ReadJointWaviness();
		}

		/// <summary>
		/// Reads "version" only if the header marker is found; otherwise m_file_version keeps the
		/// value it already had.
		/// </summary>
		protected override void ReadFileVersion()
		{
			bool read_version = SeekToItem("SWedge to RocSlope file:");
			if (read_version)
			{
				Item("version", out m_file_version);
			}
		}

		/// <summary>
		/// Fills a fresh m_project_settings from keys read in a fixed order; only the unit block
		/// depends on the file version.
		/// </summary>
		protected void ReadProjectSettings()
		{
			m_project_settings = new SWedgeProjectSettingsInfo();

			bool read_settings = true;
			read_settings = Item("unit system", out m_project_settings.m_units);
			// Older files store only a unit system, so they are not searched for a unit type (the
			// search would consume the rest of the file) and a default unit type is chosen for it:
			// metric becomes tonnes and code 2 becomes imperial tons. Values of 6.0 and above are
			// left as read.
			if (m_file_version >= 6.0)
			{
				// From version 6.0 on, the unit system and unit type both come straight from the
				// file through the eUnits and eUnitType Item overloads.
				read_settings = Item("unit type", out m_project_settings.m_unit_type);
			}
			else
			{
				// v6.0 allows more unit types. So this handles the v5.x files
				if (m_project_settings.m_units == eUnits.UNITS_METRIC)
				{
					m_project_settings.m_units = eUnits.UNITS_METRIC;
					m_project_settings.m_unit_type = eUnitType.UNIT_TYPE_METRIC_TONNES;
				}
				else if (m_project_settings.m_units == (eUnits)OLD_IMPERIAL_UNIT_SYSTEM)
				{
					// Example: a 5.x file whose unit system reads "2" gets the unnamed value
					// (eUnits)2 from the eUnits overload. Here it is rewritten to UNITS_IMPERIAL,
					// so later code sees only named members. A value of "0" matches neither
					// branch: it stays UNITS_IMPERIAL and no unit type is set here.
					m_project_settings.m_units = eUnits.UNITS_IMPERIAL;
					m_project_settings.m_unit_type = eUnitType.UNIT_TYPE_IMPERIAL_TONS;
				}
			}
			// These keys are read the same way for every version. m_analysis_type is the value
			// that the three later steps compare with ANALYSIS_TYPE_PROBABILISTIC.
			read_settings = Item("analysis type", out m_project_settings.m_analysis_type);
			read_settings = Item("basal failure plane", out m_project_settings.m_basal_failure_plane);
			read_settings = Item("socket wedges", out m_project_settings.m_socket_wedges);
			read_settings = Item("design_selection", out m_project_settings.m_design_selection);
			read_settings = Item("design_factor_safety", out m_project_settings.m_design_fos);
		}

		/// <summary>
		/// When "input data start:" is absent this does nothing and leaves m_slope and m_joints
		/// null. Otherwise it creates both objects and reads slope geometry, unit weights and the
		/// mean orientation of six planes. For probabilistic analyses it also reads orientation
		/// methods, statistics and strength variability.
		/// </summary>
		protected void ReadInputData()
		{
			bool read_input_data = SeekToItem("input data start:");
			if (read_input_data)
			{
				m_slope = new SWedgeSlopeInfo();
				m_joints = new SWedgeJointInfo();

				// The tension crack flag, method and distance are stored on m_slope, not on
				// m_joints.m_tc, even though that object has fields of the same names.
				read_input_data = Item("slope height", out m_slope.m_slope.m_height);
				read_input_data = Item("no overhang", out m_slope.m_slope.m_no_overhanging);
				read_input_data = Item("is tension crack", out m_slope.m_tension_crack);
				read_input_data = Item("tension crack method", out m_slope.m_tension_crack_method);
				read_input_data = Item("tension crack length", out m_slope.m_tension_crack_distance_from_crest);
				read_input_data = Item("rock unit weight", out m_slope.m_rock_unit_weight);
				read_input_data = Item("water unit weight", out m_slope.m_water_unit_weight);

				if (m_project_settings.m_analysis_type == SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC)
				{
					// Outside probabilistic analyses each plane keeps ORIENTATION_METHOD_INVALID
					// from its field initialiser. The "TC" suffix is the tension crack.
					read_input_data = Item("orientation method 1", out m_joints.m_j1.m_orientation_method);
					read_input_data = Item("orientation method 2", out m_joints.m_j2.m_orientation_method);
					read_input_data = Item("orientation method 6", out m_joints.m_bfp.m_orientation_method);
					read_input_data = Item("orientation method TC", out m_joints.m_tc.m_orientation_method);
				}

				// Key suffixes map to planes: 1 is J1, 2 is J2, 3 the upper face, 4 the slope
				// face, 5 the tension crack and 6 the basal plane. For example, "mean dipdir4"
				// lands in m_slope.m_slope.m_dip_direction.m_mean.
				read_input_data = Item("mean dip1", out m_joints.m_j1.m_dip.m_mean);
				read_input_data = Item("mean dipdir1", out m_joints.m_j1.m_dip_direction.m_mean);
				read_input_data = Item("mean dip2", out m_joints.m_j2.m_dip.m_mean);
				read_input_data = Item("mean dipdir2", out m_joints.m_j2.m_dip_direction.m_mean);
				read_input_data = Item("mean dip3", out m_slope.m_upper_face.m_dip.m_mean);
				read_input_data = Item("mean dipdir3", out m_slope.m_upper_face.m_dip_direction.m_mean);
				read_input_data = Item("mean dip4", out m_slope.m_slope.m_dip.m_mean);
				read_input_data = Item("mean dipdir4", out m_slope.m_slope.m_dip_direction.m_mean);
				read_input_data = Item("mean dip5", out m_joints.m_tc.m_dip.m_mean);
				read_input_data = Item("mean dipdir5", out m_joints.m_tc.m_dip_direction.m_mean);
				read_input_data = Item("mean dip6", out m_joints.m_bfp.m_dip.m_mean);
				read_input_data = Item("mean dipdir6", out m_joints.m_bfp.m_dip_direction.m_mean);

				if (m_project_settings.m_analysis_type == SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC)
				{
					// only load if probabilistic
					read_input_data = Item("stdv dip1", out m_joints.m_j1.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir1", out m_joints.m_j1.m_dip_direction.m_std_dev);
					read_input_data = Item("stdv dip2", out m_joints.m_j2.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir2", out m_joints.m_j2.m_dip_direction.m_std_dev);
					read_input_data = Item("stdv dip3", out m_slope.m_upper_face.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir3", out m_slope.m_upper_face.m_dip_direction.m_std_dev);
					read_input_data = Item("stdv dip4", out m_slope.m_slope.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir4", out m_slope.m_slope.m_dip_direction.m_std_dev);
					read_input_data = Item("stdv dip5", out m_joints.m_tc.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir5", out m_joints.m_tc.m_dip_direction.m_std_dev);
					read_input_data = Item("stdv dip6", out m_joints.m_bfp.m_dip.m_std_dev);
					read_input_data = Item("stdv dipdir6", out m_joints.m_bfp.m_dip_direction.m_std_dev);

					read_input_data = Item("distribution dip1", out m_joints.m_j1.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir1", out m_joints.m_j1.m_dip_direction.m_distribution);
					read_input_data = Item("distribution dip2", out m_joints.m_j2.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir2", out m_joints.m_j2.m_dip_direction.m_distribution);
					read_input_data = Item("distribution dip3", out m_slope.m_upper_face.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir3", out m_slope.m_upper_face.m_dip_direction.m_distribution);
					read_input_data = Item("distribution dip4", out m_slope.m_slope.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir4", out m_slope.m_slope.m_dip_direction.m_distribution);
					read_input_data = Item("distribution dip5", out m_joints.m_tc.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir5", out m_joints.m_tc.m_dip_direction.m_distribution);
					read_input_data = Item("distribution dip6", out m_joints.m_bfp.m_dip.m_distribution);
					read_input_data = Item("distribution dipdir6", out m_joints.m_bfp.m_dip_direction.m_distribution);

					read_input_data = Item("min dip1", out m_joints.m_j1.m_dip.m_rel_min);
					read_input_data = Item("min dipdir1", out m_joints.m_j1.m_dip_direction.m_rel_min);
					read_input_data = Item("min dip2", out m_joints.m_j2.m_dip.m_rel_min);
					read_input_data = Item("min dipdir2", out m_joints.m_j2.m_dip_direction.m_rel_min);
					read_input_data = Item("min dip3", out m_slope.m_upper_face.m_dip.m_rel_min);
					read_input_data = Item("min dipdir3", out m_slope.m_upper_face.m_dip_direction.m_rel_min);
					read_input_data = Item("min dip4", out m_slope.m_slope.m_dip.m_rel_min);
					read_input_data = Item("min dipdir4", out m_slope.m_slope.m_dip_direction.m_rel_min);
					read_input_data = Item("min dip5", out m_joints.m_tc.m_dip.m_rel_min);
					read_input_data = Item("min dipdir5", out m_joints.m_tc.m_dip_direction.m_rel_min);
					read_input_data = Item("min dip6", out m_joints.m_bfp.m_dip.m_rel_min);
					read_input_data = Item("min dipdir6", out m_joints.m_bfp.m_dip_direction.m_rel_min);

					read_input_data = Item("max dip1", out m_joints.m_j1.m_dip.m_rel_max);
					read_input_data = Item("max dipdir1", out m_joints.m_j1.m_dip_direction.m_rel_max);
					read_input_data = Item("max dip2", out m_joints.m_j2.m_dip.m_rel_max);
					read_input_data = Item("max dipdir2", out m_joints.m_j2.m_dip_direction.m_rel_max);
					read_input_data = Item("max dip3", out m_slope.m_upper_face.m_dip.m_rel_max);
					read_input_data = Item("max dipdir3", out m_slope.m_upper_face.m_dip_direction.m_rel_max);
					read_input_data = Item("max dip4", out m_slope.m_slope.m_dip.m_rel_max);
					read_input_data = Item("max dipdir4", out m_slope.m_slope.m_dip_direction.m_rel_max);
					read_input_data = Item("max dip5", out m_joints.m_tc.m_dip.m_rel_max);
					read_input_data = Item("max dipdir5", out m_joints.m_tc.m_dip_direction.m_rel_max);
					read_input_data = Item("max dip6", out m_joints.m_bfp.m_dip.m_rel_max);
					read_input_data = Item("max dipdir6", out m_joints.m_bfp.m_dip_direction.m_rel_max);
				}

				// Read for every analysis type. The bench values go to the upper face and the
				// width values go to the slope face.
				read_input_data = Item("bench analysis", out m_slope.m_upper_face.m_bench_width_analysis);
				read_input_data = Item("bench width", out m_slope.m_upper_face.m_bench_width);
				read_input_data = Item("slopewidth analysis", out m_slope.m_slope.m_length_analysis);
				read_input_data = Item("slope width", out m_slope.m_slope.m_length);

				// Correlation and strength keys exist for joints 1, 2 and the basal plane (suffix
				// 6) only.
				if (m_project_settings.m_analysis_type == SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC)
				{
					// only load if probabilistic
					read_input_data = Item("cphi correlation1 flag", out m_joints.m_j1.m_shear_strength_mc.m_correlate_cphi);
					read_input_data = Item("cphi correlation1 value", out m_joints.m_j1.m_shear_strength_mc.m_correlation_coeff);
					read_input_data = Item("cphi correlation2 flag", out m_joints.m_j2.m_shear_strength_mc.m_correlate_cphi);
					read_input_data = Item("cphi correlation2 value", out m_joints.m_j2.m_shear_strength_mc.m_correlation_coeff);
					read_input_data = Item("cphi correlation6 flag", out m_joints.m_bfp.m_shear_strength_mc.m_correlate_cphi);
					read_input_data = Item("cphi correlation6 value", out m_joints.m_bfp.m_shear_strength_mc.m_correlation_coeff);
					read_input_data = Item("strength method1", out m_joints.m_j1.m_strength_method);
					read_input_data = Item("strength method2", out m_joints.m_j2.m_strength_method);
					read_input_data = Item("strength method6", out m_joints.m_bfp.m_strength_method);
					read_input_data = Item("strength cv1", out m_joints.m_j1.m_coeff_variation);
					read_input_data = Item("strength cv2", out m_joints.m_j2.m_coeff_variation);
					read_input_data = Item("strength cv6", out m_joints.m_bfp.m_coeff_variation);
					read_input_data = Item("strength distribution1", out m_joints.m_j1.m_strength_distribution);
					read_input_data = Item("strength distribution2", out m_joints.m_j2.m_strength_distribution);
					read_input_data = Item("strength distribution6", out m_joints.m_bfp.m_strength_distribution);
				}
			}
		}

		/// <summary>
		/// Reads one joint's strength block. It seeks "&lt;joint_name&gt; start:" (for example
		/// "joint 1 start:"), reads the strength type, then seeks the marker of the matching model
		/// only, because &amp;&amp; skips SeekToItem when the type differs. Mohr-Coulomb fills two
		/// parameters, Barton-Bandis three and power curve four, all under "param 1" to "param 4".
		/// These keys repeat for every joint, so the markers found just before decide which joint
		/// they belong to. An unrecognised type or a missing marker reads no parameters.
		/// </summary>
		protected void ReadJointStrength(string joint_name, JointData joint_data)
		{
			bool read_joints = SeekToItem(joint_name + " start:");
			if (read_joints)
			{
				// Computed once per joint and passed unchanged to every ReadStatsParam call below.
				bool getting_probabilistic = m_project_settings.m_analysis_type == SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC;
				read_joints = Item("strength type", out joint_data.m_shear_strength_type);
				if ((joint_data.m_shear_strength_type == eShearStrengthType.SHEAR_MOHR_COULOMB) &&
					SeekToItem("mohr-coulomb start:"))
				{
					ReadStatsParam("param 1", out joint_data.m_shear_strength_mc.m_mc_cohesion, getting_probabilistic);
					ReadStatsParam("param 2", out joint_data.m_shear_strength_mc.m_mc_phi, getting_probabilistic);
				}
				else if ((joint_data.m_shear_strength_type == eShearStrengthType.SHEAR_BARTON_BANDIS) &&
					SeekToItem("barton-bandis start:"))
				{
					ReadStatsParam("param 1", out joint_data.m_shear_strength_bb.m_bb_jrc, getting_probabilistic);
					ReadStatsParam("param 2", out joint_data.m_shear_strength_bb.m_bb_jcs, getting_probabilistic);
					ReadStatsParam("param 3", out joint_data.m_shear_strength_bb.m_bb_phir, getting_probabilistic);
				}
				else if ((joint_data.m_shear_strength_type == eShearStrengthType.SHEAR_POWER_CURVE) &&
					SeekToItem("power curve start:"))
				{
					ReadStatsParam("param 1", out joint_data.m_shear_strength_pc.m_pc_a, getting_probabilistic);
					ReadStatsParam("param 2", out joint_data.m_shear_strength_pc.m_pc_b, getting_probabilistic);
					ReadStatsParam("param 3", out joint_data.m_shear_strength_pc.m_pc_c, getting_probabilistic);
					ReadStatsParam("param 4", out joint_data.m_shear_strength_pc.m_pc_d, getting_probabilistic);
				}
			}
		}

		/// <summary>
		/// Reads the three strength blocks in order. The basal plane is named "joint 3" here,
		/// although its input-data keys use suffix 6. The tension crack has no strength block.
		/// </summary>
		protected void ReadJointStrength()
		{
			bool read_joints = SeekToItem("joint strength start:");
			if (read_joints)
			{
				ReadJointStrength("joint 1", m_joints.m_j1);
				ReadJointStrength("joint 2", m_joints.m_j2);
				ReadJointStrength("joint 3", m_joints.m_bfp);
			}
		}

		/// <summary>
		/// Reads one waviness value for each of J1, J2 and the basal plane, under "joint 1" to
		/// "joint 3" as in ReadJointStrength.
		/// </summary>
		protected void ReadJointWaviness()
		{
			bool read_waviness = SeekToItem("waviness start:");
			if (read_waviness)
			{
				bool getting_probabilistic = m_project_settings.m_analysis_type == SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_PROBABILISTIC;
				ReadStatsParam("joint 1", out m_joints.m_j1.m_waviness, getting_probabilistic);
				ReadStatsParam("joint 2", out m_joints.m_j2.m_waviness, getting_probabilistic);
				ReadStatsParam("joint 3", out m_joints.m_bfp.m_waviness, getting_probabilistic);
			}
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eUnits.UNITS_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eUnits value)
		{
			// Returns false with UNITS_INVALID, without parsing, when the key's string cannot be
			// fetched. Enum.TryParse accepts a case-sensitive member name or numeric text. Numeric
			// text that matches no member, such as "2", still succeeds and gives that raw value.
			value = eUnits.UNITS_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return Enum.TryParse<eUnits>(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eUnitType.UNIT_TYPE_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eUnitType value)
		{
			// Same pattern as the eUnits overload: a name or number is accepted, and a failed
			// lookup returns false with UNIT_TYPE_INVALID.
			value = eUnitType.UNIT_TYPE_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return Enum.TryParse<eUnitType>(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eAnalysisType.ANALYSIS_TYPE_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out SWedgeProjectSettingsInfo.eAnalysisType value)
		{
			// For example, both "2" and "ANALYSIS_TYPE_PROBABILISTIC" give the member that the
			// read steps test for.
			value = SWedgeProjectSettingsInfo.eAnalysisType.ANALYSIS_TYPE_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return Enum.TryParse<SWedgeProjectSettingsInfo.eAnalysisType>(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value from string. eTensionCrackMethod.TENSION_CRACK_METHOD_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eTensionCrackMethod value)
		{
			// Same name-or-number parsing, used for the "tension crack method" key.
			value = eTensionCrackMethod.TENSION_CRACK_METHOD_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return Enum.TryParse<eTensionCrackMethod>(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eStrengthMethod.STRENGTH_RANDOM_VARIABLE_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eStrengthMethod value)
		{
			// Same name-or-number parsing, used for the three "strength method" keys.
			value = eStrengthMethod.STRENGTH_RANDOM_VARIABLE_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return Enum.TryParse<eStrengthMethod>(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eShearStrengthType.SHEAR_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eShearStrengthType value)
		{
			// Unlike the other overloads, this one expects descriptive text. Only the exact,
			// case-sensitive strings "mohr-coulomb", "barton-bandis" and "power curve" map to a
			// member. Anything else, including text naming a Hoek-Brown model, returns false with
			// SHEAR_INVALID, and ReadJointStrength then reads no parameters.
			value = eShearStrengthType.SHEAR_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			if (temp_string == "mohr-coulomb")
			{
				value = eShearStrengthType.SHEAR_MOHR_COULOMB;
			}
			else if (temp_string == "barton-bandis")
			{
				value = eShearStrengthType.SHEAR_BARTON_BANDIS;
			}
			else if (temp_string == "power curve")
			{
				value = eShearStrengthType.SHEAR_POWER_CURVE;
			}
			return value != eShearStrengthType.SHEAR_INVALID;
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. PersistenceJointHeight.JOINT_HEIGHT_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out PersistenceJointHeight.ePersistenceJointHeight value)
		{
			// Delegates to PersistenceJointHeight.TryParse, so only its three phrases succeed.
			value = PersistenceJointHeight.ePersistenceJointHeight.JOINT_HEIGHT_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return PersistenceJointHeight.TryParse(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. PersistenceJointLength.SPATIAL_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out PersistenceJointLength.ePersistenceJointLength value)
		{
			// Delegates to PersistenceJointLength.TryParse, which accepts only "persistence" or
			// "trace length".
			value = PersistenceJointLength.ePersistenceJointLength.SPATIAL_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return PersistenceJointLength.TryParse(temp_string, out value);
		}

		/// <summary>
		/// Extraction of enum.
		/// </summary>
		/// <param name="key">Key for data lookup.</param>
		/// <param name="value">Enum value converted from string. eOrientationMethod.ORIENTATION_METHOD_INVALID returned if failure.</param>
		/// <returns>True if sucessful. Check value for actual read status.</returns>
		public bool Item(string key, out eOrientationMethod value)
		{
			// Uses the static TryParse below rather than Enum.TryParse, because the file stores
			// display text.
			value = eOrientationMethod.ORIENTATION_METHOD_INVALID;
			string temp_string;
			if (!Item(key, out temp_string))
			{
				return false;
			}
			return TryParse(temp_string, out value);
		}

		/// <summary>
		/// Exact, case-sensitive match on the two display strings. Any other text, including null,
		/// matches no case and returns false with ORIENTATION_METHOD_INVALID.
		/// </summary>
		public static bool TryParse(string s, out eOrientationMethod orientation_method)
		{
			orientation_method = eOrientationMethod.ORIENTATION_METHOD_INVALID;
			switch (s)
			{
				case "Dip/Direction":
					{
						orientation_method = eOrientationMethod.ORIENTATION_METHOD_DIP_DIPDIRECTION;
						return true;
					}
				case "Fisher Distribution":
					{
						orientation_method = eOrientationMethod.ORIENTATION_METHOD_FISHER_DISTRIBUTION;
						return true;
					}
			}
			return false;
		}
	}
}
