using IXRARIX.Core.Geometry;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using Xunit;
using Concrete = IXRARIX.Data.Materials.Concrete;

namespace ConcreteBending.Tests.Design
{
    public class SlabFlexureTests
    {
        [Fact]
        public void Aci2019SlabSteelForMomentMatchesHandCalculation()
        {
            // 3 kip-in/in on d = 5 in, f'c = 4 ksi, fy = 60 ksi, per inch of width:
            // Mu/0.9 = As fy (d - As fy / (2 * 0.85 f'c))  =>  529.41 As² - 300 As + 3.3333 = 0
            double mu = 3.0, d = 5.0, fc = 4.0, fy = 60.0;
            double a = fy*fy/(1.7*fc), b = fy*d, c = mu/0.9;
            double expected = (b - System.Math.Sqrt(b*b - 4*a*c))/(2*a); // 0.01134 in²/in

            double? required = ACI2019SlabSpec.Instance.AsPerUnitLength_Required(mu, d, fc, fy);

            Assert.NotNull(required);
            Assert.Equal(expected, required.Value, 5);
            Assert.Equal(0.01134, required.Value, 4);
        }

        [Fact]
        public void Aci2019SlabNeedsNoSteelForNegligibleMoment()
        {
            Assert.Equal(0.0, ACI2019SlabSpec.Instance.AsPerUnitLength_Required(0.01, 5.0, 4.0, 60.0));
        }

        // A centred single mat of #4 and #6 bars in an 8 in slab leaves (8 - 0.5 - 0.75)/2 = 3.375 in on each face.
        [Fact]
        public void CenteredSingleMatHasEqualCoversWithUnequalBars()
        {
            var reinf = SingleMatReinforcement.Default
                .WithMat(ReinforcingMat.FoursAtTwelve.WithYBars(new SlabRebarSet(RebarSize.REBAR_6, 12.0)))
                .WithCenteredMat(8.0);

            Assert.Equal(3.375, reinf.BottomCover, 6);
            Assert.Equal(3.375, reinf.GetTopCover(8.0), 6);
        }

        [Fact]
        public void SingleMatToTwoLayersKeepsFy()
        {
            Assert.Equal(75.0, SingleMatReinforcement.Default.WithFy(75.0).ToTwoLayers().Fy);
        }

        // One-way slab shear without stirrups is ACI 318-19 22.5.5.1(c), 8 λs λ ρw^(1/3) √f'c b d, with the size effect λs of 22.5.5.1.3.
        [Fact]
        public void Aci2019SlabOneWayShearTakesTheSizeEffectWithoutStirrups()
        {
            ConcreteBending.Tests.Data.Databases.InitializeUnits();
            var concrete = new Concrete(3605, 0.17, 5.5e-6, 8.68e-5, "4 ksi", 4.0, true);
            var parameters = new ConcreteSlabParameters(ConcreteCodes.Specification.ACI2019, 1.0, false, false, false, MinimumSteelOption.SlabST, true,
                SpacingCheckOption.ONEWAYSLAB, false, 0.0018, 0.0018, MinimumSteelPlacement.Split, SingleMatReinforcement.Default, ImmutableVector.GlobalX, null, false);
            // 16 in slab, one mat of #4 @ 12 in, 1 in cover, X bars over Y bars: bottom tension (mu < 0) gives d = 16 - 1 - 0.5 - 0.25.
            double d = 14.25, rho = 0.2/12/d;
            double lambdaS = System.Math.Sqrt(2/(1 + d/10)); // 0.908, d > 10 in
            double expected = 0.75*8*lambdaS*System.Math.Pow(rho, 1.0/3)*System.Math.Sqrt(4000.0)/1000.0*d; // kip per inch of width

            var unity = ACI2019SlabSpec.Instance.CheckFlexuralShear(0.4, -10.0, true, 16.0, concrete, parameters);

            Assert.Equal(expected, unity.Capacity, 6);
            Assert.Equal(0.4/expected, unity.Ratio, 6);
        }
    }
}
