/*
 * Tracks per-property extreme values over Monte Carlo samples of block results, and turns mean
 * joint and material properties into sampled ones. ProbabilisticHelper is built once from the mean
 * properties; it wraps each distinct joint property and each material in a probabilistic object
 * that holds one value list per input, sized to the sample count. For a given sample number,
 * GetJointID2SampleJointProperty and GetSampleMaterialStrengths then build Sample* objects whose
 * values are read at that index, so every joint or material built for one sample uses the same
 * draw. BlockStatsExtremes gathers the extremes of those per-sample block results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.Statistics;

namespace BlockKinematicEngine.Statistics
{
    /// <summary>
    /// Keeps, for each statistical property, the largest or smallest value seen over all runs
    /// added, plus counts of runs where the block was removable or failing.
    /// </summary>
    public class BlockStatsExtremes
    {
        /// <summary>
        /// Keyed by property name; an entry exists only after the first run that carried the
        /// property with a StatisticalResultAttribute, or after ReadBlockStatsExtremes.Add.
        /// </summary>
        protected Dictionary<string, double> propNameToExtreme = new Dictionary<string, double>();

        /// <summary>
        /// Call once per sample; sampleNum indexes each property's all_data list, so it must be
        /// within that list's range.
        /// </summary>
        public void AddRun(SingleObjectStatsSamples samplesCollection, BlockResults block, int sampleNum)
        {
            foreach (var propName in samplesCollection.PropNames)
            {
                // Every name in PropNames must match a property of BlockResults; GetProperty
                // returns null for an unknown name, and GetCustomAttribute then throws
                // ArgumentNullException.
                var statAttribute = (StatisticalResultAttribute)Attribute.GetCustomAttribute(typeof(BlockResults).GetProperty(propName), typeof(StatisticalResultAttribute));
                // Properties without the attribute are skipped and never appear in PropNames or
                // Get.
                if (statAttribute != null)
                {
                    double statValue = samplesCollection.Get(propName).all_data[sampleNum];
                    // First run stores the value as is; later runs fold it in. For example, runs
                    // giving 3.0 then 5.0 keep 5.0 when IsMax is set and 3.0 otherwise.
                    if(propNameToExtreme.TryGetValue(propName, out double oldExtremeValue))
                    {
                        // we already have data
                        if (statAttribute.IsMax)
                        {
                            propNameToExtreme[propName] = Math.Max(oldExtremeValue, statValue);
                        }
                        else
                        {
                            propNameToExtreme[propName] = Math.Min(oldExtremeValue, statValue);
                        }
                    }
                    else
                    {
                        propNameToExtreme[propName] = statValue;
                    }
                }
            }
            // These counters rise once per AddRun call, independent of which properties were
            // present.
            if(block.IsRemovable)
            {
                numRemovable++;
            }
            if (block.IsFailing)
            {
                numFailing++;
            }
        }

        /// <summary>
        /// Returns -1 for a property never recorded, so a stored extreme of -1 looks the same as an
        /// absent one.
        /// </summary>
        public double Get(string propName)
        {
            if (propNameToExtreme.TryGetValue(propName, out double value))
            {
                return value;
            }
            return -1;
        }

        /// <summary>
        /// Live view of the dictionary keys, so it reflects runs added after it was taken.
        /// </summary>
        public IEnumerable<string> PropNames
        {
            get { return propNameToExtreme.Keys; }
        }

        public int numRemovable { get; protected set; }
        public int numFailing { get; protected set; }

    }

    /// <summary>
    /// Lets extremes and counts be filled in directly, without AddRun, through the protected
    /// dictionary and setters.
    /// </summary>
    public class ReadBlockStatsExtremes : BlockStatsExtremes
    {
        public void Add(string propName, double extreme)
        {
            // Overwrites any existing extreme for the name rather than comparing against it.
            propNameToExtreme[propName] = extreme;
        }

        public void SetNumRemovable(int numRemovable_)
        {
            numRemovable = numRemovable_;
        }

        public void SetNumFailing(int numFailing_)
        {
            numFailing = numFailing_;
        }

    }

    /// <summary>
    /// Holds the probabilistic joint and material properties for one analysis and hands out
    /// per-sample concrete properties built from them.
    /// </summary>
    public class ProbabilisticHelper : ProbProperty
    {
        private eSamplingMethod _sampling_method;
        private int _num_samples;

        /// <summary>
        /// Maps joint ID to its mean property; several joints may share one PropertyID, and that
        /// shared ID is what the probabilistic list is keyed on.
        /// </summary>
        private Dictionary<string, MaterialDependentJointProperty> _jointID2MeanJointProperties;
        private List<ProbJointProperty> _probJointStrengths;

        private IEnumerable<GroundwaterMaterialProperty> _meanMaterialProperties;
        private ProbMaterialProperty[] _probMaterialStrengths;

        /// <summary>
        /// AnyStats ends up true when at least one joint property or material has a statistical
        /// distribution on any input.
        /// </summary>
        public ProbabilisticHelper(eSamplingMethod sampling_method,
                                   int num_samples,
                                   Dictionary<string, MaterialDependentJointProperty> jointID2MeanJointProperties,
                                   IEnumerable<GroundwaterMaterialProperty> meanMaterialProperties)
        {
            _sampling_method = sampling_method;
            _num_samples = num_samples;

            _jointID2MeanJointProperties = jointID2MeanJointProperties;
            _meanMaterialProperties = meanMaterialProperties;

            AnyStats = false;

            // One helper instance is shared by every probabilistic property built here, so all
            // draw values through the same generator settings.
            ProbPropertyHelper probPropertyHelper = new ProbPropertyHelper(true, true);

            // Joints sharing a PropertyID yield a single probabilistic entry, so a shared property
            // is sampled once and reused by every joint carrying it.
            var propIDs = ProbPropertyHelper.GetDistinctJointPropIDs<MaterialDependentJointProperty, IJointShearStrength, JointWaterPressure>(jointID2MeanJointProperties.Values);

            _probJointStrengths = new List<ProbJointProperty>(propIDs.Count());
            foreach (var propID in propIDs)
            {
                ProbJointProperty probJointStrength = new ProbJointProperty(probPropertyHelper, propID, _sampling_method, _num_samples);
                _probJointStrengths.Add(probJointStrength);
                AnyStats |= probJointStrength.AnyStats;
            }

            // Count() and the loop below each enumerate meanMaterialProperties, so the sequence
            // must give the same items both times; array order follows enumeration order.
            _probMaterialStrengths = new ProbMaterialProperty[meanMaterialProperties.Count()];
            int i = 0;
            foreach (var meanMaterialDatum in meanMaterialProperties)
            {
                ProbMaterialProperty materialDatum = new ProbMaterialProperty(probPropertyHelper, meanMaterialDatum, _sampling_method, _num_samples);
                _probMaterialStrengths[i] = materialDatum;
                // OR-accumulates, so one material with statistics is enough to set AnyStats.
                AnyStats |= materialDatum.AnyStats;
                ++i;
            }
        }

        /// <summary>
        /// Builds a fresh dictionary for one sample: every joint ID from the mean map appears,
        /// keyed as before.
        /// </summary>
        public Dictionary<string, MaterialDependentJointProperty> GetJointID2SampleJointProperty(int sample_num)
        {

            Dictionary<string, MaterialDependentJointProperty> retval = new Dictionary<string, MaterialDependentJointProperty>();

            List<SampleMaterialDependentJointProperty> sampleJointProperty = new List<SampleMaterialDependentJointProperty>(_probJointStrengths.Count);
            foreach (var probJointStrength in _probJointStrengths)
            {
                // The first mean property with the matching ID serves as the template for the
                // sampled copy; First throws InvalidOperationException if none matches.
                var forProp = _jointID2MeanJointProperties.Values.First(s => s.PropertyID == probJointStrength.PropertyID);
                sampleJointProperty.Add(new SampleMaterialDependentJointProperty(forProp, probJointStrength, sample_num));
            }

            // Joints with a PropertyID get the one shared sampled object for that ID, so joints
            // sharing an ID also share the instance.
            foreach (var id_strength_pair in _jointID2MeanJointProperties)
            {
                if (id_strength_pair.Value.PropertyID != null)
                {
                    // Relies on a sampled property having been built above for every non-null
                    // PropertyID; First throws otherwise.
                    var newProp = sampleJointProperty.First(s => s.PropertyID == id_strength_pair.Value.PropertyID);
                    retval[id_strength_pair.Key] = newProp;
                }
                else
                {
                    // Joints without a PropertyID have no probabilistic entry and keep their mean
                    // property object unchanged.
                    retval[id_strength_pair.Key] = id_strength_pair.Value;
                }
            }

            return retval;
        }

        /// <summary>
        /// Result order matches the order materials were enumerated in the constructor; each entry
        /// pairs a mean material with its probabilistic data by ID.
        /// </summary>
        public GroundwaterMaterialProperty[] GetSampleMaterialStrengths(int sample_num)
        {
            GroundwaterMaterialProperty[] retval = new GroundwaterMaterialProperty[_probMaterialStrengths.Length];
            int i = 0;
            foreach (var prob_mat_data in _probMaterialStrengths)
            {
                // With duplicate PropertyIDs, the first matching mean material is always the one
                // used as the template.
                var mat_data = _meanMaterialProperties.First(s => s.PropertyID == prob_mat_data.ID);

                retval[i] = new SampleMaterialProperty(mat_data, prob_mat_data, sample_num);
                ++i;
            }

            return retval;
        }
    }


    /// <summary>
    /// A joint property copied from the mean one, with water pressure, waviness and shear strength
    /// replaced by the values at sample_num.
    /// </summary>
    public class SampleMaterialDependentJointProperty : MaterialDependentJointProperty
    {
        public SampleMaterialDependentJointProperty(MaterialDependentJointProperty jointProperty,
                                                    ProbJointProperty probProperty,
                                                    int sample_num) : base(jointProperty)
        {
            ConstantWaterPressure = ProbPropertyHelper.GetSampleValue(probProperty.ConstantWaterPressure, sample_num);

            Waviness = ProbPropertyHelper.GetSampleValue(probProperty.Waviness, sample_num);

            ProbStrength probStrength = probProperty.Strength;
            // Matches exact runtime types, so a strength whose type is a subclass of one of these
            // falls through every branch and ShearStrength stays as the base constructor set it.
            if (probStrength.GetType() == typeof(ProbMohrCoulombStrength))
            {
                ShearStrength = new SampleMohrCoulombStrength(probStrength as ProbMohrCoulombStrength, sample_num);
            }
            else if(probStrength.GetType() == typeof(ProbBartonBandisStrength))
            {
                ShearStrength = new SampleBartonBandisStrength(probStrength as ProbBartonBandisStrength, sample_num);
            }
            else if(probStrength.GetType() == typeof(ProbHoekBrownStrength))
            {
                ShearStrength = new SampleHoekBrownStrength(probStrength as ProbHoekBrownStrength, sample_num);
            }
            else if (probStrength.GetType() == typeof(ProbGeneralizedHoekBrownMBStrength))
            {
                ShearStrength = new SampleGeneralizedHoekBrownStrengthMb(probStrength as ProbGeneralizedHoekBrownMBStrength, sample_num);
            }
            else if(probStrength.GetType() == typeof(ProbGeneralizedHoekBrownGSIStrength))
            {
                ShearStrength = new SampleGeneralizedHoekBrownStrengthGSI(probStrength as ProbGeneralizedHoekBrownGSIStrength, sample_num);
            }
            else if (probStrength.GetType() == typeof(ProbPowerCurveStrength))
            {
                ShearStrength = new SamplePowerCurveStrength(probStrength as ProbPowerCurveStrength, sample_num);
            }
        }
    }

    /// <summary>
    /// Builds Mohr-Coulomb strength from the cohesion and phi values drawn for sample_num.
    /// </summary>
    public class SampleMohrCoulombStrength : MohrCoulombStrength
    {
        public SampleMohrCoulombStrength(ProbMohrCoulombStrength mc_strength,
                                          int sample_num) : base(ProbPropertyHelper.GetSampleValue(mc_strength.Cohesion, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(mc_strength.Phi, sample_num),
                                                                 null)
        {
        }
    }

    /// <summary>
    /// Builds Barton-Bandis strength from the JRC, JCS and residual friction values drawn for
    /// sample_num.
    /// </summary>
    public class SampleBartonBandisStrength : BartonBandisStrength
    {
        public SampleBartonBandisStrength(ProbBartonBandisStrength bb_strength,
                                          int sample_num) : base(ProbPropertyHelper.GetSampleValue(bb_strength.Jrc, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(bb_strength.Jcs, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(bb_strength.Phir, sample_num),
                                                                 null)
        {
        }
    }

    /// <summary>
    /// Builds Hoek-Brown strength from intact compressive strength, mb and s drawn for sample_num.
    /// </summary>
    public class SampleHoekBrownStrength : HoekBrownStrength
    {
        public SampleHoekBrownStrength(ProbHoekBrownStrength hb_strength,
                                      int sample_num) : base(ProbPropertyHelper.GetSampleValue(hb_strength.IntactCompressiveStrength, sample_num),
                                                              ProbPropertyHelper.GetSampleValue(hb_strength.MbParameter, sample_num),
                                                              ProbPropertyHelper.GetSampleValue(hb_strength.SParameter, sample_num),
                                                              null)
        {
        }
    }

    /// <summary>
    /// Same as the Hoek-Brown sample, with the a parameter also drawn for sample_num.
    /// </summary>
    public class SampleGeneralizedHoekBrownStrengthMb : GeneralizedHoekBrownMbStrength
    {
        public SampleGeneralizedHoekBrownStrengthMb(ProbGeneralizedHoekBrownMBStrength probMbStrength,
                                                    int sample_num) : base(ProbPropertyHelper.GetSampleValue(probMbStrength.IntactCompressiveStrength, sample_num),
                                                                           ProbPropertyHelper.GetSampleValue(probMbStrength.MbParameter, sample_num),
                                                                           ProbPropertyHelper.GetSampleValue(probMbStrength.SParameter, sample_num),
                                                                           ProbPropertyHelper.GetSampleValue(probMbStrength.AParameter, sample_num),
                                                                           null)
        {
        }
    }

    /// <summary>
    /// Builds the GSI form from intact compressive strength, disturbance factor, GSI and mi, each
    /// drawn for sample_num.
    /// </summary>
    public class SampleGeneralizedHoekBrownStrengthGSI : GeneralizedHoekBrownGSIStrength
    {
        public SampleGeneralizedHoekBrownStrengthGSI(ProbGeneralizedHoekBrownGSIStrength probGsiStrength,
                                                     int sample_num) : base(ProbPropertyHelper.GetSampleValue(probGsiStrength.IntactCompressiveStrength, sample_num),
                                                                            ProbPropertyHelper.GetSampleValue(probGsiStrength.DisturbanceFactorD, sample_num),
                                                                            ProbPropertyHelper.GetSampleValue(probGsiStrength.GSI, sample_num),
                                                                            ProbPropertyHelper.GetSampleValue(probGsiStrength.IntactRockConstantMI, sample_num),
                                                                            null)
        {
        }
    }
    
    /// <summary>
    /// Builds power-curve strength from the four coefficients a to d drawn for sample_num.
    /// </summary>
    public class SamplePowerCurveStrength : PowerCurveStrength
    {
        public SamplePowerCurveStrength(ProbPowerCurveStrength pc_strength,
                                          int sample_num) : base(ProbPropertyHelper.GetSampleValue(pc_strength.PC_a, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(pc_strength.PC_b, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(pc_strength.PC_c, sample_num),
                                                                 ProbPropertyHelper.GetSampleValue(pc_strength.PC_d, sample_num),
                                                                 null)
        {
        }
    }

    /// <summary>
    /// Probabilistic form of one joint property: a value list per input and a strength object
    /// chosen by the shear strength's type.
    /// </summary>
    public class ProbJointProperty : ProbProperty
    { 
        public ProbJointProperty(ProbPropertyHelper probPropertyHelper,
                                 MaterialDependentJointProperty jointProperty,
                                  eSamplingMethod sampling_method,
                                  int num_samples)
        {
            PropertyID = jointProperty.PropertyID;

            IJointShearStrength shearStrength = jointProperty.ShearStrength;

            // The is checks run in order and the first match wins, so a strength that passes more
            // than one check gets the earliest branch.
            if (shearStrength is MohrCoulombStrength)
            {
                Strength = new ProbMohrCoulombStrength(probPropertyHelper, shearStrength as MohrCoulombStrength, sampling_method, num_samples);
            }
            else if (shearStrength is BartonBandisStrength)
            {
                Strength = new ProbBartonBandisStrength(probPropertyHelper, shearStrength as BartonBandisStrength, sampling_method, num_samples);
            }
            else if (shearStrength is HoekBrownStrength)
            {
                Strength = new ProbHoekBrownStrength(probPropertyHelper, shearStrength as HoekBrownStrength, sampling_method, num_samples);
            }
            else if (shearStrength is GeneralizedHoekBrownMbStrength)
            {
                Strength = new ProbGeneralizedHoekBrownMBStrength(probPropertyHelper, shearStrength as GeneralizedHoekBrownMbStrength, sampling_method, num_samples);
            }
            else if (shearStrength is GeneralizedHoekBrownGSIStrength)
            {
                Strength = new ProbGeneralizedHoekBrownGSIStrength(probPropertyHelper, shearStrength as GeneralizedHoekBrownGSIStrength, sampling_method, num_samples);
            }
            else if(shearStrength is PowerCurveStrength)
            {
                Strength = new ProbPowerCurveStrength(probPropertyHelper, shearStrength as PowerCurveStrength, sampling_method, num_samples);
            }

            bool waviness_has_stats;
            // GetStatsValues returns the value list for the sampled input and reports through the
            // out flag whether that input has a statistical distribution.
            Waviness = probPropertyHelper.GetStatsValues(out waviness_has_stats,
                                                         jointProperty.GetStatsDistribution(nameof(MaterialDependentJointProperty.Waviness)),
                                                         jointProperty.Waviness,
                                                         sampling_method,
                                                         num_samples);

            bool constWaterPressure_has_stats;
            ConstantWaterPressure = probPropertyHelper.GetStatsValues(out constWaterPressure_has_stats,
                                                                      jointProperty.GetStatsDistribution(nameof(MaterialDependentJointProperty.ConstantWaterPressure)),
                                                                      jointProperty.ConstantWaterPressure,
                                                                      sampling_method,
                                                                      num_samples);

            // True if the strength or either scalar input carries statistics; a joint with all
            // inputs deterministic reports false.
            AnyStats = Strength.AnyStats || waviness_has_stats || constWaterPressure_has_stats;
        }

        public string PropertyID { get; }
        public ProbStrength Strength { get; }
        public IList<double> ConstantWaterPressure { get; }
        public IList<double> Waviness { get; }
    }

    /// <summary>
    /// Common base so a joint can hold any probabilistic strength type and read its AnyStats.
    /// </summary>
    public class ProbStrength : ProbProperty
    {

    }

    /// <summary>
    /// Holds sampled cohesion and friction angle lists for a Mohr-Coulomb strength.
    /// </summary>
    public class ProbMohrCoulombStrength : ProbStrength
    {
        public ProbMohrCoulombStrength(ProbPropertyHelper probPropertyHelper,
                                        MohrCoulombStrength mc_strength,
                                        eSamplingMethod samplingMethod,
                                        int numSamples)
        {
            bool cohesion_has_stats;
            Cohesion = probPropertyHelper.GetStatsValues(out cohesion_has_stats, mc_strength.GetStatsDistribution(nameof(MohrCoulombStrength.Cohesion)), mc_strength.Cohesion, samplingMethod, numSamples);

            bool phi_has_stats;
            Phi = probPropertyHelper.GetStatsValues(out phi_has_stats, mc_strength.GetStatsDistribution(nameof(MohrCoulombStrength.Phi)), mc_strength.Phi, samplingMethod, numSamples);

            // True if either parameter has a distribution.
            AnyStats = cohesion_has_stats || phi_has_stats;
        }

        public IList<double> Cohesion { get; }
        public IList<double> Phi { get; }
    }
}
