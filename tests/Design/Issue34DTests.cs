using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Concrete.Column;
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
    }
}
