using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.Results
{
	/// <summary>
	/// The sums of the applied loads and of the loads carried by the supports of one result case,
	/// per global degree of freedom; moments are taken about the origin. At equilibrium the two
	/// are equal and the balance is zero.
	/// </summary>
	public class StaticsCheck
	{
		private readonly double[] mApplied;
		private readonly double[] mReaction;

		public StaticsCheck(double[] applied, double[] reaction)
		{
			mApplied = (double[])applied.Clone();
			mReaction = (double[])reaction.Clone();
		}

		public double Applied(GlobalDOF dof) => mApplied[(int)dof];

		public double Reaction(GlobalDOF dof) => mReaction[(int)dof];

		public double Balance(GlobalDOF dof) => Applied(dof) - Reaction(dof);

		/// <summary>
		/// The balance as a percent of the larger of the two sums; 0 when both are zero.
		/// </summary>
		public double PercentError(GlobalDOF dof)
		{
			double scale = System.Math.Max(System.Math.Abs(Applied(dof)), System.Math.Abs(Reaction(dof)));
			return scale > 0 ? 100.0 * System.Math.Abs(Balance(dof)) / scale : 0.0;
		}
	}
}
