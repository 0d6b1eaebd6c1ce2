using IXRARIX.Design.Plates.Concrete;
using Xunit;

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
    }
}
