using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members
{
	/// <summary>
	/// Runs a member's limit states at the check level the parameters ask for.
	/// </summary>
	public static class DesignUtilities
	{
		/// <summary>
		/// All keeps every result. EachLimitState keeps the worst result of each limit state.
		/// ToFailure keeps the worst result of each limit state until one fails, keeps that failing
		/// result and stops, so the later limit states are not evaluated.
		/// </summary>
		public static IEnumerable<CheckResult> Check(IEnumerable<IEnumerable<CheckResult>> limitStates, CheckLevel level,
		                                             double unitySuccessLimit, CancellationToken cancel)
		{
			foreach (var limitState in limitStates)
			{
				cancel.ThrowIfCancellationRequested();
				var results = limitState.Where(r => r != null);
				if (level == CheckLevel.All)
				{
					foreach (var result in results)
						yield return result;
					continue;
				}

				CheckResult worst = null;
				foreach (var result in results)
				{
					if (level == CheckLevel.ToFailure && Fails(result, unitySuccessLimit))
					{
						yield return result;
						yield break;
					}
					if (worst == null || CheckUnityComparer.Instance.Compare(result.Unity, worst.Unity) > 0)
						worst = result;
				}
				if (worst != null)
					yield return worst;
			}
		}

		/// <summary>
		/// The limit states are only evaluated as the check level needs them.
		/// </summary>
		public static MemberCheck CheckLimitStates(IEnumerable<Func<IEnumerable<CheckResult>>> limitStates, CheckLevel level,
		                                           double unitySuccessLimit, int memberID, CancellationToken cancel)
		{
			return new MemberCheck(memberID, Check(limitStates.Select(limitState => limitState()), level, unitySuccessLimit, cancel));
		}

		private static bool Fails(CheckResult result, double unitySuccessLimit)
			=> result.Unity.Error != null || result.Unity.Ratio > unitySuccessLimit;
	}
}
