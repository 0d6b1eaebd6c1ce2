using System;
using System.Linq;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class ASCE7SeismicTests
	{
		// Three 12 ft stories of 100 each, site class D, Ss = 2.0, S1 = 0.6, R = 8, risk II, the
		// period from Eqn 12.8-7 with Ct = 0.02 and x = 0.75 (PeriodInfo.Default).
		[Fact]
		public void BaseShearFollowsTheStandardsFormulas()
		{
			var criteria = new SeismicCriteria(1.0, SeismicDesignCategory.D,
				new SiteInfo(SiteClass.D, 2.0, 0.6, 8, false, null, null),
				new SFRSInfo(false, false, 8, 5.5, new double[] { 1, 1, 1 }, new double[] { 1, 1, 1 }),
				new BuildingInfo(3, new double[] { 144, 144, 144 }, new double[] { 100, 100, 100 }),
				PeriodInfo.Default);

			var calc = ASCE716Spec.Instance.SeismicCalculations(RiskCategory.II, criteria);

			Assert.Null(calc.Error);
			// Ta = Ct hn^x with hn = 36 ft.
			double ta = 0.02 * Math.Pow(36, 0.75);
			Assert.Equal(ta, calc.T.Ta, 9);
			// Fa = 1.0 and Fv = 1.7 (Tables 11.4-1, 11.4-2): SDS = 2/3 Fa Ss, SD1 = 2/3 Fv S1.
			Assert.Equal(2.0 / 3 * 2.0, calc.SDC.SDS, 9);
			Assert.Equal(SeismicDesignCategory.D, calc.SDC.SDC);
			// Regular, 3 stories, T <= 0.5 s: Cs may use SDS = 1.0, not less than 0.7 SDS
			// (12.8.1.3); Cs = SDS / (R / Ie) = 0.125, within CsMax = SD1 / (T R / Ie).
			Assert.True(calc.Cs.UseReducedSDS);
			Assert.Equal(0.125, calc.V.Cs, 9);
			Assert.Equal(0.125 * 300, calc.V.V, 9);
			// k = 1 for T <= 0.5 s: the roof takes w h / sum(w h) = 36 / (12 + 24 + 36) of V.
			Assert.Equal(37.5 * 36 / 72, calc.Fx.Forces.Max(f => f.F), 9);
		}
	}
}
