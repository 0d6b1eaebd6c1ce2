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
using Xunit;
using Concrete = IXRARIX.Data.Materials.Concrete;

namespace ConcreteBending.Tests.Design
{
    public class Issue34DTests
    {
        private static readonly Concrete FourKsi = new Concrete(3605, 0.17, 5.5e-6, 8.68e-5, "4 ksi", 4.0, true);

        public Issue34DTests() => ConcreteBending.Tests.Data.Databases.InitializeUnits();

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
