using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Data.Load;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.Design.Members.KFactors;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Model;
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

        // A 12 in square non-sway column, kl = 240 in: kl/r = 240/3.6 = 67 is past every ACI 318-19 6.2.5.1 limit,
        // so with no end moments (pure axial load) it is still slender, as ACI 2014 finds.
        [Fact]
        public void Aci2019NonSwayColumnWithoutEndMomentsIsSlender()
        {
            var column = new ConcreteColumnShape(new RectangleShape(12.0, 12.0), FourKsi, RectangularPattern.FourNumberSixes, 1.5);

            Assert.True(ACI2014Spec.Instance.CheckForSlenderColumn(column, 240.0, 0.0, 0.0, -100.0, false, false));
            Assert.True(ACI2019Spec.Instance.CheckForSlenderColumn(column, 240.0, 0.0, 0.0, -100.0, false, false));
        }

        // A 20 ft beam, 12 x 24 in, hogging at the ends and sagging in the middle, checked with CheckAll:
        // each point is checked once, on the steel of its moment sign, and an ignored side is not checked.
        [Fact]
        public void CheckAllChecksEachBendingPointOnceOnItsOwnSide()
        {
            var member = BeamWithMoments(100.0, 0.0, -150.0, 0.0, 100.0); // geometric Mx is -Mz
            var parameters = new ConcreteBeamParameters(1.0, false, null, null, null, SizeConstraint.None, ConcreteCodes.Specification.ACI2019, false, false,
                ConcreteBeamCover.Default, 12.0, 0.0, 0.0, false, false,
                BeamReinforcement.Empty.With(BeamBarLocation.TopContinuous, 2, RebarSize.REBAR_6).With(BeamBarLocation.BottomContinuous, 3, RebarSize.REBAR_8),
                ShearReinforcement.Empty, CheckLevel.All);

            var all = ConcreteBeamCheckProcess.TryConstruct(member, parameters, default, out var error).CalculateUnity();
            var topOnly = ConcreteBeamCheckProcess.TryConstructTopOnly(member, parameters, default, out error).CalculateUnity();
            var flexure = all.Checks.Where(c => c.Type == CheckType.StrongFlexure).ToList();

            Assert.Null(error);
            Assert.Equal(3, flexure.Count);
            Assert.Equal(3, all.Checks.Count(c => c.Type == CheckType.MinLongSteel));
            Assert.Equal(2, topOnly.Checks.Count(c => c.Type == CheckType.StrongFlexure));
        }

        private static DesignMember BeamWithMoments(params double[] mz)
        {
            var result = new ImmutableMemberResult.Builder("B1", mz.Length, new Line3D(new Point3D(0, 0), new Point3D(240.0, 0)));
            for (int i = 0; i < mz.Length; i++)
                result[MemberForce.Mz, i] = mz[i];
            var parent = new DemandParent("1.4D", 1, false, false, false, null, DeflectionCaseType.Other, CombinationType.Strength, false);
            return new DesignMember(1, FourKsi, new RectangleShape(24.0, 12.0), 240.0, null, Bracing.MakeUnbraced(240.0), new KPair(1, false, 1, false, 1),
                                    Framing.Beam, new[] { new MemberDemands(false, false, false, parent, result.ToImmutable(), 1) });
        }
    }
}
