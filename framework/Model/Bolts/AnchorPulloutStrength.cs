using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RFC
{
    /// <summary>A bolt whose grout-to-ground strength is an adhesion with a friction angle.</summary>
    public interface IAdhesion
    {
        double Adhesion { get; set; }
        double FrictionAngle { get; set; }
    }

    /// <summary>
    /// The pull-out strength of an anchor in one material (instead of the bolt's own values there): bond strength,
    /// or adhesion and friction angle, with the material kept by ID and shown by its index in the material list.
    /// </summary>
    public class AnchorPulloutStrength
    {
        /// <summary>The column headers the pull-out table shows.</summary>
        public static readonly IReadOnlyList<string> AllowedEntries = new[] { "Material", "Bond Strength", "Adhesion", "Friction Angle", "Friction Factor", "Coefficient of Interaction" };

        public AnchorPulloutStrength(double bondStrength, double adhesion, double frictionAngle, double frictionFactor, double coefficientOfInteraction)
            : this(bondStrength, adhesion, frictionAngle, 0, frictionFactor, coefficientOfInteraction) { }

        public AnchorPulloutStrength(double bondStrength, double adhesion, double frictionAngle, int soilIndex, double frictionFactor, double coefficientOfInteraction)
        {
            BondStrength = bondStrength;
            Adhesion = adhesion;
            FrictionAngle = frictionAngle;
            soil_index = soilIndex;
            FrictionFactor = frictionFactor;
            CoefficientOfInteraction = coefficientOfInteraction;
        }

        /// <summary>The material's index in the list shown.</summary>
        [DisplayName("Material")]
        public int soil_index { get; set; }
        /// <summary>The material's ID (what is kept).</summary>
        [Browsable(false)]
        public string MaterialID { get; set; }
        [DisplayName("Bond Strength")]
        public double BondStrength { get; set; }
        [DisplayName("Adhesion")]
        public double Adhesion { get; set; }
        [DisplayName("Friction Angle")]
        public double FrictionAngle { get; set; }
        [DisplayName("Friction Factor")]
        public double FrictionFactor { get; set; }
        [DisplayName("Coefficient of Interaction")]
        public double CoefficientOfInteraction { get; set; }

        /// <summary>Finds the index of the kept material in the list; false when it is not there (none kept: the index stays).</summary>
        public bool SyncIDWithSoilIndex(List<PropertyData> materials)
        {
            if (MaterialID == null)
                return soil_index >= 0 && soil_index < materials.Count;
            int i = materials.FindIndex(m => m.ID == MaterialID);
            if (i < 0)
                return false;
            soil_index = i;
            return true;
        }

        /// <summary>Keeps the ID of the material at the shown index; false when the index is outside the list.</summary>
        public bool SyncSoilIndexWithID(List<PropertyData> materials)
        {
            if (soil_index < 0 || soil_index >= materials.Count)
                return false;
            MaterialID = materials[soil_index].ID;
            return true;
        }
    }

    public abstract partial class BoltDataLE
    {
        /// <summary>Pull-out strengths that replace the bolt's own in given materials.</summary>
        public List<AnchorPulloutStrength> anchor_pullout_strengths { get; } = new List<AnchorPulloutStrength>();

        public double GetBondStrength() => (BoltTypeProps as IBondStrength)?.BondStrength ?? 0;

        public double GetAdhesion() => (BoltTypeProps as IAdhesion)?.Adhesion ?? 0;

        public double GetFrictionAngle() => (BoltTypeProps as IAdhesion)?.FrictionAngle ?? 0;

        public bool ShowAdhesionOrFrictionAngle() => BoltTypeProps is IAdhesion;

        public bool ShowBondStrength() => BoltTypeProps is IBondStrength;
    }
}
