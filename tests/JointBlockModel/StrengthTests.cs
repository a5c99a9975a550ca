using System.IO;
using JointBlock_Model;
using KinematicEngine.Statistics;
using RFC;
using Xunit;
using Engine = KinematicEngine.Data;

namespace JointBlockModel.Tests
{
    /// <summary>Joint shear strength at a normal stress, and generalized Hoek–Brown mb, s, a from GSI, against hand values.</summary>
    public class StrengthTests
    {
        static readonly StatsMapHandler NoStats = new StatsMapHandler();

        [Fact]
        public void MohrCoulomb_CohesionPlusStressTimesTanPhi()
        {
            // 10 + 100·tan 30°
            Assert.Equal(67.735027, new Engine.MohrCoulombStrength(10, 30, NoStats).ComputeShearStrength(100), 6);
        }

        [Fact]
        public void BartonBandis_FrictionAngleGrowsWithJrcLogJcsOverStress()
        {
            // φ = 30° + 10·log10(100/10) = 40°; τ = 10·tan 40°
            Assert.Equal(8.390996, new Engine.BartonBandisStrength(10, 100, 30, NoStats).ComputeShearStrength(10), 6);
        }

        [Fact]
        public void HoekBrown_PointOfTheBalmerEnvelope()
        {
            // σci 100, mb 1, s 0.001: at σ3 = 1, σ1 = 11.488, k = 5.7673, so σn = 2.549816 and τ = 3.721918
            Assert.Equal(3.721918, new Engine.HoekBrownStrength(100, 1, 0.001, NoStats).ComputeShearStrength(2.549816), 5);
        }

        [Fact]
        public void PowerCurve_APowerOfStressPlusBPlusD()
        {
            // 2·(8 + 1)^0.5 + 3
            Assert.Equal(9.0, new Engine.PowerCurveStrength(2, 1, 0.5, 3, NoStats).ComputeShearStrength(8), 9);
        }

        [Fact]
        public void GeneralizedHoekBrown_MbSAFromGsiMiD()
        {
            // Switching from GSI to mb, s, a seeds mb, s and a from GSI 60, mi 12, D 0.7:
            // mb = 12·e^(−40/18.2), s = e^(−40/6.9), a = 1/2 + (e^(−4) − e^(−20/3))/6
            var ghb = new GeneralizedHoekBrownStrength();
            ghb.GsiParameters.GSI = 60;
            ghb.GsiParameters.IntactRockConstantMI = 12;
            ghb.GsiParameters.DisturbanceFactorD = 0.7;
            ghb.defineType = GeneralizedHoekBrownStrength.eGHBDefineType.DEFINE_USING_MB;
            Assert.Equal(1.33256340, ghb.MbParameter, 7);
            Assert.Equal(0.00303634, ghb.SParameter, 7);
            Assert.Equal(0.50284050, ghb.AParameter, 7);

            // Copied into a strength defined by GSI, the source's own mb, s and a stay.
            var copy = new GeneralizedHoekBrownStrength();
            ghb.MbParameter = 2.5;
            copy.copyFrom(ghb);
            Assert.Equal(2.5, copy.MbParameter);
            Assert.Equal(ghb.SParameter, copy.SParameter);
        }
    
        [Fact]
        public void MohrCoulomb_SavedToAFileAndReadBack()
        {
            var saved = new MohrCoulombStrength { Cohesion = 12.5, Phi = 33 };
            var stream = new MemoryStream();
            new XDocumentWithMetadata().Save(stream, saved.toXML(new XObjectElement("Strength", saved.GetType()), new XDocumentWithMetadata()));
            stream.Position = 0;
            var doc = new XDocumentWithMetadata();
            var read = new MohrCoulombStrength();
            read.fromXML(doc.Load(stream, out _), doc);
            Assert.Equal(12.5, read.Cohesion);
            Assert.Equal(33, read.Phi);
        }

        [Fact]
        public void MohrCoulomb_CohesionConvertsAsStressPhiStays()
        {
            // 0.05 MPa is 50 kPa
            var mc = new MohrCoulombStrength { Cohesion = 0.05, Phi = 35 };
            mc.ConvertToUnit(new Units { Unit_System = Units.UnitSystem.MN }, new Units { Unit_System = Units.UnitSystem.kN });
            Assert.Equal(50, mc.Cohesion, 9);
            Assert.Equal(35, mc.Phi);
        }
    }
}
