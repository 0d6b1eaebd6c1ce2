using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Results;
using Xunit;
using Concrete = IXRARIX.Data.Materials.Concrete;

namespace ConcreteBending.Tests.Design
{
    public class PunchingShearTests
    {
        // 4 ksi normal-weight concrete (150 pcf in kip/in³)
        private static readonly Concrete FourKsi = new Concrete(3605, 0.17, 5.5e-6, 8.68e-5, "4 ksi", 4.0, true);

        // A 16 in square interior column through a slab with d = 6 in: bo = 4 (16 + 6) = 88 in,
        // β = 1. ACI 318-19 22.6.5.2: the least of 4, 2 + 4/β and 2 + αs d/bo times
        // λs λ √f'c bo d, with λs = 1 for d ≤ 10 in; here 4 controls.
        private static SpecCapacity InteriorColumnCapacity(double vu)
            => ACI2019SlabSpec.Instance.PhiVnPunchingInner(new TwoWayShearInput(PunchingLocation.Interior, 88.0, 1.0, null),
                                                           new TwoWayShearSlab(FourKsi, 7.5, 6.0), false, false, vu);

        [Fact]
        public void Aci2019PunchingCapacityOfInteriorColumnFollowsTheCodeFormula()
        {
            double sqrtFc = System.Math.Sqrt(4000.0)/1000.0;
            double expected = 0.75*4.0*sqrtFc*88.0*6.0; // 100.2 kips

            var capacity = InteriorColumnCapacity(80.0);

            Assert.Null(capacity.Error);
            Assert.Equal("22.6.5.2a", capacity.Reference);
            Assert.Equal(expected, capacity.Capacity, 6);
        }
    }
}
