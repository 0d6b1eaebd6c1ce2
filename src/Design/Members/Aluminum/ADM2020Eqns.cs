using System;

namespace IXRARIX.Design.Members.Aluminum
{
	/// <summary>
	/// Aluminum Design Manual 2020 buckling stress equations of curved elements supported on both
	/// edges (B.5.4.5), with λ = Rb/t.
	/// </summary>
	public static class ADM2020Eqns
	{
		/// <summary>
		/// Elastic buckling stress π²E / (16 λ (1 + √λ / 35)²).
		/// </summary>
		public static double CurvedElastic(double lambda, double E)
		{
			double f = 1.0 + Math.Sqrt(lambda) / 35.0;
			return Math.PI * Math.PI * E / (16.0 * lambda * f * f);
		}

		/// <summary>
		/// Inelastic buckling stress Bt − Dt √λ.
		/// </summary>
		public static double CurvedInelastic(double B, double D, double lambda)
		{
			return B - D * Math.Sqrt(lambda);
		}
	}
}
