/*
 * Defines rock joint and material property records and several shear strength models. Each model
 * turns a normal stress on a joint into a shear strength through ComputeShearStrength. Every
 * constructor passes the StatsMapHandler to the StatsMapObject base, and values marked
 * RandomVariable sit beside plain ones such as IDs. The three Hoek–Brown models differ only in how
 * they get mb, s and a. All of them hand these to HoekBrownEnvelope, which turns the
 * principal-stress envelope into a shear strength at a given normal stress by bisection.
 */
using System;
using KinematicEngine.Statistics;
using RFC;

namespace KinematicEngine.Data
{
    /// <summary>
    /// Only RuMaterialProperty stores this choice, beside its RuValue; nothing here reads it.
    /// </summary>
    public enum eGroundwaterMethod
    {
        Groundwater,
        Ru,
        PressureGrid,
        Dry
    }

    /// <summary>A joint property: its strength model, waviness angle (degrees) and water pressure.</summary>
    public class JointShearStrengthProperty<TShearStrength, TWaterPressure> : StatsMapObject
        where TShearStrength : IJointShearStrength
        where TWaterPressure : IJointWaterPressure
    {
        public JointShearStrengthProperty(string id, TShearStrength shearStrength, double waviness, TWaterPressure waterPressure, StatsMapHandler statsMapHandler)
            : base(statsMapHandler)
        {
            PropertyID = id;
            ShearStrength = shearStrength;
            Waviness = waviness;
            WaterPressure = waterPressure;
        }

        public string PropertyID { get; }
        public TShearStrength ShearStrength { get; protected set; }
        [RandomVariable]
        public double Waviness { get; protected set; }
        public TWaterPressure WaterPressure { get; }
    }

    /// <summary>A rock material: unit weight, groundwater method and pore pressure ratio Ru.</summary>
    public class RuMaterialProperty : StatsMapObject, IMaterialProperty
    {
        public RuMaterialProperty(string propertyID, double unitWeight, eGroundwaterMethod groundwaterMethod, double ruValue, StatsMapHandler statsMapHandler)
            : base(statsMapHandler)
        {
            PropertyID = propertyID;
            UnitWeight = unitWeight;
            GroundwaterMethod = groundwaterMethod;
            RuValue = ruValue;
        }

        public string PropertyID { get; }
        [RandomVariable]
        public double UnitWeight { get; protected set; }
        public eGroundwaterMethod GroundwaterMethod { get; }
        [RandomVariable]
        public double RuValue { get; protected set; }
    }

    /// <summary>τ = c + σ·tan φ (φ in degrees).</summary>
    public class MohrCoulombStrength : StatsMapObject, IJointShearStrength
    {
        public MohrCoulombStrength(double cohesion, double phi, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            Cohesion = cohesion;
            Phi = phi;
        }

        [RandomVariable] public double Cohesion { get; }
        [RandomVariable] public double Phi { get; }

        /// <summary>
        /// There is no floor at zero, so a negative (tensile) normal stress gives less than the
        /// cohesion. Example: c = 10, φ = 30°, σ = 100 gives 10 + 100·0.577 ≈ 67.7.
        /// </summary>
        public double ComputeShearStrength(double normalStress) => Cohesion + normalStress * Math.Tan(Phi.ToRadians());
    }

    /// <summary>Barton–Bandis: τ = σ·tan(φr + JRC·log10(JCS/σ)), the angle kept within 0 .. 70°.</summary>
    public class BartonBandisStrength : StatsMapObject, IJointShearStrength
    {
        public BartonBandisStrength(double jrc, double jcs, double phir, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            Jrc = jrc;
            Jcs = jcs;
            Phir = phir;
        }

        [RandomVariable] public double Jrc { get; }
        [RandomVariable] public double Jcs { get; }
        [RandomVariable] public double Phir { get; }

        public double ComputeShearStrength(double normalStress)
        {
            // Returns 0 here because log10(JCS/σ) has no value at zero or negative stress, so a
            // joint in tension carries no shear.
            if (normalStress <= 0)
                return 0;
            // Example: φr = 30, JRC = 10, JCS = 100 and σ = 1 give 30 + 10·2 = 50°, so τ ≈ 1.19.
            // At σ = 0.01 the sum reaches the 70° cap, and once σ is far above JCS it falls to the
            // 0° floor.
            double angle = Math.Max(0, Math.Min(70, Phir + Jrc * Math.Log10(Jcs / normalStress)));
            return normalStress * Math.Tan(angle.ToRadians());
        }
    }

    /// <summary>The Hoek–Brown envelope σ1 = σ3 + σci·(mb·σ3/σci + s)^0.5 as a shear strength.</summary>
    public class HoekBrownStrength : StatsMapObject, IJointShearStrength
    {
        public HoekBrownStrength(double intactCompressiveStrength, double mbParameter, double sParameter, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            IntactCompressiveStrength = intactCompressiveStrength;
            MbParameter = mbParameter;
            SParameter = sParameter;
        }

        [RandomVariable] public double IntactCompressiveStrength { get; }
        [RandomVariable] public double MbParameter { get; }
        [RandomVariable] public double SParameter { get; }

        /// <summary>
        /// The fixed exponent 0.5 gives the original (non-generalized) criterion.
        /// </summary>
        public double ComputeShearStrength(double normalStress) =>
            HoekBrownEnvelope.ShearStrength(normalStress, IntactCompressiveStrength, MbParameter, SParameter, 0.5);
    }

    /// <summary>The generalized Hoek–Brown envelope σ1 = σ3 + σci·(mb·σ3/σci + s)^a as a shear strength.</summary>
    public class GeneralizedHoekBrownMbStrength : StatsMapObject, IJointShearStrength
    {
        public GeneralizedHoekBrownMbStrength(double intactCompressiveStrength, double mbParameter, double sParameter, double aParameter, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            IntactCompressiveStrength = intactCompressiveStrength;
            MbParameter = mbParameter;
            SParameter = sParameter;
            AParameter = aParameter;
        }

        [RandomVariable] public double IntactCompressiveStrength { get; }
        [RandomVariable] public double MbParameter { get; }
        [RandomVariable] public double SParameter { get; }
        [RandomVariable] public double AParameter { get; }

        public double ComputeShearStrength(double normalStress) =>
            HoekBrownEnvelope.ShearStrength(normalStress, IntactCompressiveStrength, MbParameter, SParameter, AParameter);
    }

    /// <summary>
    /// The generalized Hoek–Brown envelope with mb, s and a from GSI, mi and the disturbance D (Hoek, Carranza-Torres
    /// and Corkum 2002): mb = mi·e^((GSI−100)/(28−14D)), s = e^((GSI−100)/(9−3D)), a = 1/2 + (e^(−GSI/15) − e^(−20/3))/6.
    /// </summary>
    public class GeneralizedHoekBrownGSIStrength : StatsMapObject, IJointShearStrength
    {
        public GeneralizedHoekBrownGSIStrength(double intactCompressiveStrength, double disturbanceFactorD, double gsi, double intactRockConstantMI, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            IntactCompressiveStrength = intactCompressiveStrength;
            DisturbanceFactorD = disturbanceFactorD;
            GSI = gsi;
            IntactRockConstantMI = intactRockConstantMI;
        }

        [RandomVariable] public double IntactCompressiveStrength { get; }
        [RandomVariable] public double DisturbanceFactorD { get; }
        [RandomVariable] public double GSI { get; }
        [RandomVariable] public double IntactRockConstantMI { get; }

        public double ComputeShearStrength(double normalStress)
        {
            // Example: GSI = 100 and D = 0 give mb = mi, s = 1 and a = 0.5, because the two
            // exponentials in a cancel; the envelope is then that of intact rock.
            double mb = IntactRockConstantMI * Math.Exp((GSI - 100) / (28 - 14 * DisturbanceFactorD));
            double s = Math.Exp((GSI - 100) / (9 - 3 * DisturbanceFactorD));
            double a = 0.5 + (Math.Exp(-GSI / 15) - Math.Exp(-20.0 / 3)) / 6;
            return HoekBrownEnvelope.ShearStrength(normalStress, IntactCompressiveStrength, mb, s, a);
        }
    }

    /// <summary>Power curve: τ = a·(σ + b)^c + d.</summary>
    public class PowerCurveStrength : StatsMapObject, IJointShearStrength
    {
        public PowerCurveStrength(double pc_a, double pc_b, double pc_c, double pc_d, StatsMapHandler statsMapHandler) : base(statsMapHandler)
        {
            PC_a = pc_a;
            PC_b = pc_b;
            PC_c = pc_c;
            PC_d = pc_d;
        }

        [RandomVariable] public double PC_a { get; }
        [RandomVariable] public double PC_b { get; }
        [RandomVariable] public double PC_c { get; }
        [RandomVariable] public double PC_d { get; }

        /// <summary>
        /// The base is clamped at zero so a fractional exponent cannot give NaN; at and below σ =
        /// −b the result is just d. Example: a = 2, b = 1, c = 0.5, d = 0 and σ = 3 give 2·√4 = 4.
        /// </summary>
        public double ComputeShearStrength(double normalStress) => PC_a * Math.Pow(Math.Max(0, normalStress + PC_b), PC_c) + PC_d;
    }

    /// <summary>
    /// Shear strength at a normal stress on a Hoek–Brown envelope (Balmer 1952): for a σ3 with k = dσ1/dσ3,
    /// σn = σ3 + (σ1 − σ3)/(k + 1) and τ = (σ1 − σ3)·√k/(k + 1); σ3 is found from σn by bisection.
    /// </summary>
    internal static class HoekBrownEnvelope
    {
        public static double ShearStrength(double normalStress, double sigci, double mb, double s, double a)
        {
            // σ3 at which mb·σ3/σci + s reaches zero, the envelope's tensile limit. Example: σci =
            // 100, mb = 10, s = 1 give −10. Any normal stress at or beyond it has zero strength.
            double tension = -s * sigci / mb;
            if (normalStress <= tension)
                return 0;

            // Maps a trial σ3 to its (σn, τ) pair on the envelope; σ1 − σ3 is diff.
            void Point(double sigma3, out double sn, out double tau)
            {
                double q = Math.Max(0, mb * sigma3 / sigci + s);
                double diff = sigci * Math.Pow(q, a);
                // k is dσ1/dσ3 = 1 + a·mb·q^(a−1). At q = 0 the slope is taken as infinite, which
                // collapses the point to (σ3, 0) and avoids 0 raised to a negative power.
                double k = q > 0 ? 1 + a * mb * Math.Pow(q, a - 1) : double.PositiveInfinity;
                sn = double.IsInfinity(k) ? sigma3 : sigma3 + diff / (k + 1);
                tau = double.IsInfinity(k) ? 0 : diff * Math.Sqrt(k) / (k + 1);
            }

            // lo sits at the tensile limit, where σn equals that limit and so lies below the
            // target normal stress. hi starts at the larger of |σn| and σci.
            double lo = tension, hi = Math.Max(Math.Abs(normalStress), sigci);
            Point(hi, out double snHi, out _);
            // Doubles hi until its σn reaches the target, so the target lies between the σn values
            // at lo and hi. The bisection treats σn as rising with σ3.
            while (snHi < normalStress)
            {
                hi *= 2;
                Point(hi, out snHi, out _);
            }
            double t = 0;
            // Runs at most 200 halvings. t always holds the τ of the last midpoint tried, so a
            // value is returned even if the tolerance is never met.
            for (int i = 0; i < 200; i++)
            {
                double mid = 0.5 * (lo + hi);
                Point(mid, out double sn, out t);
                // The tolerance is relative, 1e-12·|σn|, for stresses above 1 in magnitude and
                // absolute (1e-12) below that.
                if (Math.Abs(sn - normalStress) <= 1e-12 * Math.Max(1, Math.Abs(normalStress)))
                    break;
                // The side is chosen by comparing σn with the target: a midpoint whose σn falls
                // short replaces lo, otherwise it replaces hi.
                if (sn < normalStress) lo = mid; else hi = mid;
            }
            return t;
        }
    }
}
