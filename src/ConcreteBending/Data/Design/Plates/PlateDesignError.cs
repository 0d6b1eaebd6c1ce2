/*
 * Carries one plate design failure: the full message, the message used for repeated occurrences,
 * whether reinforcement was specified, and the closest reinforcement found.
 */
using IXRARIX.Design.Plates.Concrete;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
	public class PlateDesignError
	{
		private readonly string mCompleteMessage;
		private readonly string mRepeatedErrorMessage;
		private readonly bool mSpecifiedReinf;
		private readonly ISlabReinforcement mClosestReinf;

		public string FullMessage => mCompleteMessage;
		public string RepeatedError => mRepeatedErrorMessage;
		public bool SpecifiedReinf => mSpecifiedReinf;
		public ISlabReinforcement Closest => mClosestReinf;

		/// <summary>
		/// All four values are fixed at construction and exposed read-only.
		/// </summary>
		public PlateDesignError(string message, string repeatedError, bool specifiedReinf, ISlabReinforcement closest)
		{
			mCompleteMessage = message;
			mRepeatedErrorMessage = repeatedError;
			mSpecifiedReinf = specifiedReinf;
			mClosestReinf = closest;
		}
	}
}
