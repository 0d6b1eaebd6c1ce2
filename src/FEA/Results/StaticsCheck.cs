using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;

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

		/// <summary>
		/// The percent error, with a message that gives the absolute imbalance (a force for DX-DZ,
		/// a moment about the origin for RX-RZ).
		/// </summary>
		public double PercentError(GlobalDOF dof, out string message)
		{
			ETUnit unit = dof <= GlobalDOF.DZ ? ETUnit.FORCE_UNIT : ETUnit.MOMENT_UNIT;
			message = "The absolute imbalance is " + Unit.show(unit, System.Math.Abs(Balance(dof)), ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".";
			return PercentError(dof);
		}
	}
}
