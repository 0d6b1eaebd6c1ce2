/*
 * Gathers a plate's check results and answers the concrete-specific questions about them: the
 * minimum-steel and bar-spacing results for a given moment sign and direction, the largest shear
 * unity ratio, and the required steel area. AsReqd combines the minimum-steel demand with the
 * largest flexural requirement through AreaOfSteelComparer. In that comparer a missing value ranks
 * above any number, so a null on either side makes the result null. WithWarning builds a new
 * instance rather than altering this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Results;

namespace IXRARIX.Design.Plates.Concrete
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public class ConcretePlateCheck : PlateCheck
    {

		public ConcretePlateCheck(int plateID, IEnumerable<CheckResult> checks) : base(plateID, checks)
		{
		}

		public ConcretePlateCheck(int plateID, string error) : base(plateID, error)
		{
		}

		private ConcretePlateCheck(int plateID, IEnumerable<CheckResult> checks, string warning) : base(plateID, checks, warning)
		{
		}

		public override PlateCheck WithWarning(string warning)
			=> new ConcretePlateCheck(PlateID, Checks, warning);

		#region Details

		public MinimumSteelCheckResult MinSteelCheck(bool isPositiveM, bool isX)
		{
			// Gives null when no result has this sign and direction, which AsReqd absorbs with its
			// null-conditional access.
			return Checks.OfType<MinimumSteelCheckResult>().FirstOrDefault(c => c.IsPositiveM == isPositiveM && c.IsXDirection == isX);
		}
		public BarSpacingCheckResult BarSpacingCheck(bool isPositiveM, bool isX)
		{
			return Checks.OfType<BarSpacingCheckResult>().FirstOrDefault(c => c.IsPositiveM == isPositiveM && c.IsXDirection == isX);
		}

		public double MaxShearUnity => Checks.OfType<ConcreteShearCheckResult>().MaxOrZero(check => check.Unity.Ratio);

		/// <summary>
		/// A null isPositiveM takes flexure results of both moment signs for the given direction.
		/// </summary>
		public double? AsRequiredForFlexure(bool? isPositiveM, bool isXDirection) =>
			Checks.OfType<ConcreteFlexureCheckResult>()
				.Select(check => check.Details)
				.Where(detail => LocationMatches(isPositiveM, isXDirection, detail))
				.Select(detail => detail.AsFlexRequired)
				.Map(areas => MaxRequired(areas));

		public double? AsReqd(bool? isPositiveM, bool isXDirection)
		{
			// With no sign given, the positive-moment minimum-steel result is used. For example, a
			// demand of 3.2 with no flexure results gives Max(3.2, 0), which is 3.2.
			return AreaOfSteelComparer.Instance.Max(
				MinSteelCheck(isPositiveM ?? true, isXDirection)?.Unity.Demand,
				AsRequiredForFlexure(isPositiveM, isXDirection));
		}

		class AreaOfSteelComparer : IComparer<double?>
		{
			public static readonly AreaOfSteelComparer Instance = new AreaOfSteelComparer();
			public int Compare(double? x, double? y)
			{
				if (!x.HasValue && !y.HasValue) return 0;
				// A missing value counts as larger, so Max(null, 5) and Max(5, null) both return
				// null.
				if (!x.HasValue) return 1;
				if (!y.HasValue) return -1;
				return x.Value.CompareTo(y.Value);
			}
			public double? Max(double? x, double? y)
			{
				return (Compare(x, y) >= 0) ? x : y;
			}
		}

		private static bool LocationMatches(bool? isPositiveM, bool isXDirection, FlexureDetails details)
		{
			if (isPositiveM.HasValue && isPositiveM != details.IsPositiveMoment) return false;
			return isXDirection == details.IsXDirection;
		}
		private static double? MaxRequired(IEnumerable<double?> asRequired)
		{
			// With no matching flexure results this gives 0, not null, so the minimum-steel demand
			// alone decides AsReqd.
			if (!asRequired.Any()) return 0;
			return asRequired.MaxBy(a => a, AreaOfSteelComparer.Instance);
		}

		#endregion Details
	}
}
