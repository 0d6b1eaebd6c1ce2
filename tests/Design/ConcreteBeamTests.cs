using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;
using Xunit;
using Concrete = IXRARIX.Data.Materials.Concrete;

namespace ConcreteBending.Tests.Design
{
    public class ConcreteBeamTests
    {
        private static readonly Concrete FourKsi = new Concrete(3605, 0.17, 5.5e-6, 8.68e-5, "4 ksi", 4.0, true);

        // The checks write bar and stirrup text in the current units.
        public ConcreteBeamTests() => ConcreteBending.Tests.Data.Databases.InitializeUnits();

        // 12 in wide, 24 in deep, 3 #8 bottom and 2 #4 top, #3 closed stirrups with 2 legs at
        // 10 in, 1.5 in cover to the stirrups, fy = fyt = 60 ksi. d = 24 - 1.5 - 0.375 - 1.0/2.
        private const double D = 21.625;

        private static ConcreteBeamSection Beam()
            => new ConcreteBeamSection(new RectangleShape(24.0, 12.0), FourKsi,
                                       new[] { new RebarSet(2, RebarSize.REBAR_4) },
                                       new[] { new RebarSet(3, RebarSize.REBAR_8) },
                                       RebarSet.Empty, 60.0, ConcreteBeamCover.Default.WithTop(1.5).WithBottom(1.5).WithSide(1.5),
                                       new Stirrup(RebarSize.REBAR_3, 2, 60.0, true), 10.0, true);

        [Fact]
        public void Aci2019BeamFlexureUnityUsesPhiMnOfTheTensionSteel()
        {
            var beam = Beam();
            double As = beam.BottomBarArea;
            double a = As*60.0/(0.85*4.0*12.0);
            double expected = 0.9*As*60.0*(D - a/2); // about 2545 kip-in

            var phiMn = ACI2019Spec.Instance.PhiMn(beam, true);
            var unity = new CheckUnity(2000.0, 1.0, phiMn);

            Assert.Null(phiMn.Error);
            Assert.Equal(expected, phiMn.Capacity, 0);
            Assert.Equal(2000.0/expected, unity.Ratio, 3);
            Assert.True(new CheckUnity(3000.0, 1.0, phiMn).Ratio > 1.0);
        }

        [Fact]
        public void Aci2019BeamShearUnityAddsConcreteAndStirrups()
        {
            var beam = Beam();
            double vc = 2.0*System.Math.Sqrt(4000.0)/1000.0*12.0*D; // 22.5.5.1(a) controls over (b)
            double vs = 2*0.11*60.0*D/10.0;
            double expected = 0.75*(vc + vs); // about 46.0 kips

            var phiVn = ACI2019Spec.Instance.PhiVn(beam, 40.0, 1000.0, 0.0, 0.0, false);

            Assert.Null(phiVn.Error);
            Assert.Equal(expected, phiVn.Capacity, 2);
            Assert.True(new CheckUnity(40.0, 1.0, phiVn).Ratio < 1.0);
            Assert.True(new CheckUnity(60.0, 1.0, phiVn).Ratio > 1.0);
        }

        // Torsion counts from φTth = 0.75 λ √f'c Acp²/pcp √(1 + Nu/(4 Ag λ √f'c)) up, either sense (ACI 318-19 22.7.4.1(a)); compression raises it.
        [Fact]
        public void Aci2019BeamTorsionThresholdRisesWithAxialCompression()
        {
            var beam = Beam();
            double sqrtFc = System.Math.Sqrt(4000.0)/1000.0;
            double phiTth = 0.75*sqrtFc*288.0*288.0/72.0; // about 54.6 kip-in
            double phiTthCompressed = phiTth*System.Math.Sqrt(1 + 100.0/(4*288.0*sqrtFc)); // Nu = 100 kips (fx = -100), about 84.2 kip-in

            Assert.False(ACI2019Spec.Instance.AboveTorsionThreshold(beam, 0.0, 0.99*phiTth));
            Assert.True(ACI2019Spec.Instance.AboveTorsionThreshold(beam, 0.0, 1.01*phiTth));
            Assert.True(ACI2019Spec.Instance.AboveTorsionThreshold(beam, 0.0, -1.01*phiTth));
            Assert.False(ACI2019Spec.Instance.AboveTorsionThreshold(beam, -100.0, 0.99*phiTthCompressed));
            Assert.True(ACI2019Spec.Instance.AboveTorsionThreshold(beam, -100.0, 1.01*phiTthCompressed));
        }

        // A tee keeps its flange width when the effective width is narrowed, so Acp and pcp still see the flange (ACI 318-19 9.2.4.4).
        [Fact]
        public void Aci2019TeeTorsionThresholdKeepsTheFlangeAfterEffectiveWidth()
        {
            // 24 in deep, 48 in flange 6 in thick, 12 in web: flange width min(12 + 2*18, 12 + 8*6, 48) = 48,
            // Acp = 24*12 + 6*(48 - 12) = 504, pcp = 2*(24 + 48) = 144.
            var tee = new ConcreteBeamSection(new TeeShape(24.0, 48.0, 6.0, 12.0), FourKsi,
                                              new[] { new RebarSet(2, RebarSize.REBAR_4) },
                                              new[] { new RebarSet(3, RebarSize.REBAR_8) },
                                              RebarSet.Empty, 60.0, ConcreteBeamCover.Default.WithTop(1.5).WithBottom(1.5).WithSide(1.5),
                                              new Stirrup(RebarSize.REBAR_3, 2, 60.0, true), 10.0, true).WithEffectiveWidth(40.0);
            double phiTth = 0.75*System.Math.Sqrt(4000.0)/1000.0*504.0*504.0/144.0; // about 83.7 kip-in

            Assert.False(ACI2019Spec.Instance.AboveTorsionThreshold(tee, 0.0, 0.99*phiTth));
            Assert.True(ACI2019Spec.Instance.AboveTorsionThreshold(tee, 0.0, 1.01*phiTth));
        }
    }
}
