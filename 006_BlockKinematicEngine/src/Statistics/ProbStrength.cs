/*
 * Turns each joint strength model's parameters into per-sample value lists for probabilistic runs.
 * Every class follows one pattern. For each parameter it asks the model for a distribution by the
 * parameter's name, then passes that, the deterministic value, the sampling method and the sample
 * count to ProbPropertyHelper.GetStatsValues. It stores the returned list and ORs the out flags
 * into the inherited AnyStats, which is therefore true when at least one parameter reported
 * statistics.
 */
using System.Collections.Generic;
using KinematicEngine.Statistics;

namespace BlockKinematicEngine.Statistics
{
    /// <summary>
    /// Sample lists for the Jrc, Jcs and Phir parameters of a Barton-Bandis strength.
    /// </summary>
    public class ProbBartonBandisStrength : ProbStrength
    {
        public ProbBartonBandisStrength(ProbPropertyHelper probPropertyHelper, KinematicEngine.Data.BartonBandisStrength bb_strength, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            bool anyJrc, anyJcs, anyPhir;
            // The distribution is looked up by a string key, so renaming a property does not
            // update this lookup.
            this.Jrc = probPropertyHelper.GetStatsValues(out anyJrc, bb_strength.GetStatsDistribution("Jrc"), bb_strength.Jrc, samplingMethod, numSamples);
            this.Jcs = probPropertyHelper.GetStatsValues(out anyJcs, bb_strength.GetStatsDistribution("Jcs"), bb_strength.Jcs, samplingMethod, numSamples);
            this.Phir = probPropertyHelper.GetStatsValues(out anyPhir, bb_strength.GetStatsDistribution("Phir"), bb_strength.Phir, samplingMethod, numSamples);
            // All three calls have already run, so using | instead of || changes nothing here.
            this.AnyStats = anyJrc | anyJcs | anyPhir;
        }

        /// <summary>
        /// Get-only auto-properties can only be assigned in the constructor, so each list reference
        /// is fixed once it is built.
        /// </summary>
        public IList<double> Jrc { get; }
        public IList<double> Jcs { get; }
        public IList<double> Phir { get; }
    }

    /// <summary>
    /// Sample lists for the intact compressive strength, MbParameter and SParameter of a Hoek-Brown
    /// strength.
    /// </summary>
    public class ProbHoekBrownStrength : ProbStrength
    {
        public ProbHoekBrownStrength(ProbPropertyHelper probPropertyHelper, KinematicEngine.Data.HoekBrownStrength hb_strength, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            bool anyUcs, anyMb, anyS;
            this.IntactCompressiveStrength = probPropertyHelper.GetStatsValues(out anyUcs, hb_strength.GetStatsDistribution("IntactCompressiveStrength"), hb_strength.IntactCompressiveStrength, samplingMethod, numSamples);
            this.MbParameter = probPropertyHelper.GetStatsValues(out anyMb, hb_strength.GetStatsDistribution("MbParameter"), hb_strength.MbParameter, samplingMethod, numSamples);
            this.SParameter = probPropertyHelper.GetStatsValues(out anyS, hb_strength.GetStatsDistribution("SParameter"), hb_strength.SParameter, samplingMethod, numSamples);
            this.AnyStats = anyUcs | anyMb | anyS;
        }

        public IList<double> IntactCompressiveStrength { get; }

        public IList<double> MbParameter { get; }

        public IList<double> SParameter { get; }
    }

    /// <summary>
    /// Generalized Hoek-Brown in its mb form. It samples the same three parameters as
    /// ProbHoekBrownStrength plus AParameter, so four flags feed AnyStats.
    /// </summary>
    public class ProbGeneralizedHoekBrownMBStrength : ProbStrength
    {
        public ProbGeneralizedHoekBrownMBStrength(ProbPropertyHelper probPropertyHelper, KinematicEngine.Data.GeneralizedHoekBrownMbStrength ghb_strength, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            bool anyUcs, anyMb, anyS, anyA;
            this.IntactCompressiveStrength = probPropertyHelper.GetStatsValues(out anyUcs, ghb_strength.GetStatsDistribution("IntactCompressiveStrength"), ghb_strength.IntactCompressiveStrength, samplingMethod, numSamples);
            this.MbParameter = probPropertyHelper.GetStatsValues(out anyMb, ghb_strength.GetStatsDistribution("MbParameter"), ghb_strength.MbParameter, samplingMethod, numSamples);
            this.SParameter = probPropertyHelper.GetStatsValues(out anyS, ghb_strength.GetStatsDistribution("SParameter"), ghb_strength.SParameter, samplingMethod, numSamples);
            this.AParameter = probPropertyHelper.GetStatsValues(out anyA, ghb_strength.GetStatsDistribution("AParameter"), ghb_strength.AParameter, samplingMethod, numSamples);
            this.AnyStats = anyUcs | anyMb | anyS | anyA;
        }

        public IList<double> IntactCompressiveStrength { get; }

        public IList<double> MbParameter { get; }

        public IList<double> SParameter { get; }

        public IList<double> AParameter { get; }
    }

    /// <summary>
    /// Generalized Hoek-Brown in its GSI form. It samples intact compressive strength,
    /// DisturbanceFactorD, GSI and IntactRockConstantMI instead of MbParameter, SParameter and
    /// AParameter.
    /// </summary>
    public class ProbGeneralizedHoekBrownGSIStrength : ProbStrength
    {
        public ProbGeneralizedHoekBrownGSIStrength(ProbPropertyHelper probPropertyHelper, KinematicEngine.Data.GeneralizedHoekBrownGSIStrength ghb_strength, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            bool anyUcs, anyD, anyGsi, anyMi;
            this.IntactCompressiveStrength = probPropertyHelper.GetStatsValues(out anyUcs, ghb_strength.GetStatsDistribution("IntactCompressiveStrength"), ghb_strength.IntactCompressiveStrength, samplingMethod, numSamples);
            this.DisturbanceFactorD = probPropertyHelper.GetStatsValues(out anyD, ghb_strength.GetStatsDistribution("DisturbanceFactorD"), ghb_strength.DisturbanceFactorD, samplingMethod, numSamples);
            this.GSI = probPropertyHelper.GetStatsValues(out anyGsi, ghb_strength.GetStatsDistribution("GSI"), ghb_strength.GSI, samplingMethod, numSamples);
            this.IntactRockConstantMI = probPropertyHelper.GetStatsValues(out anyMi, ghb_strength.GetStatsDistribution("IntactRockConstantMI"), ghb_strength.IntactRockConstantMI, samplingMethod, numSamples);
            this.AnyStats = anyUcs | anyD | anyGsi | anyMi;
        }

        public IList<double> IntactCompressiveStrength { get; }

        public IList<double> DisturbanceFactorD { get; }

        public IList<double> GSI { get; }

        public IList<double> IntactRockConstantMI { get; }
    }

    /// <summary>
    /// Power-curve strength, which samples its four coefficients PC_a to PC_d with the same
    /// pattern.
    /// </summary>
    public class ProbPowerCurveStrength : ProbStrength
    {
        public ProbPowerCurveStrength(ProbPropertyHelper probPropertyHelper, KinematicEngine.Data.PowerCurveStrength pc_strength, KinematicEngine.Statistics.eSamplingMethod samplingMethod, int numSamples) : base()
        {
            bool anyA, anyB, anyC, anyD;
            this.PC_a = probPropertyHelper.GetStatsValues(out anyA, pc_strength.GetStatsDistribution("PC_a"), pc_strength.PC_a, samplingMethod, numSamples);
            this.PC_b = probPropertyHelper.GetStatsValues(out anyB, pc_strength.GetStatsDistribution("PC_b"), pc_strength.PC_b, samplingMethod, numSamples);
            this.PC_c = probPropertyHelper.GetStatsValues(out anyC, pc_strength.GetStatsDistribution("PC_c"), pc_strength.PC_c, samplingMethod, numSamples);
            this.PC_d = probPropertyHelper.GetStatsValues(out anyD, pc_strength.GetStatsDistribution("PC_d"), pc_strength.PC_d, samplingMethod, numSamples);
            this.AnyStats = anyA | anyB | anyC | anyD;
        }

        public IList<double> PC_a { get; }

        public IList<double> PC_b { get; }

        public IList<double> PC_c { get; }

        public IList<double> PC_d { get; }
    }
}
