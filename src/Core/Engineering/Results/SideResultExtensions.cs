using System;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	public static class SideResultExtensions
	{
		/// <summary>
		/// The unit (per length) result along the side: its largest and smallest value over the
		/// result points, named for the side; zero when the side has no result points.
		/// </summary>
		public static ResultRange Range(this ISideResult result, SideUnitResult type)
		{
			var unit = type == SideUnitResult.FlexuralMoment ? ETUnit.LINEAR_MOMENT_UNIT : ETUnit.LINEAR_FORCE_UNIT;
			var values = result.UnitResults.Select(l => l[type]).ToList();
			if (!values.Any())
				return new ResultRange(0.0, unit, result.SideName);
			return new ResultRange(values.Max(), values.Min(), unit, result.SideName);
		}

		/// <summary>
		/// True when any unit result or displacement at any result point is NaN or infinite.
		/// </summary>
		public static bool HasNanOrInfinity(this ISideResult result)
		{
			Debugging.AssertObject(result, "result sent to SideResultExtensions.HasNanOrInfinity");
			var types = (SideUnitResult[])Enum.GetValues(typeof(SideUnitResult));
			return result.UnitResults.Any(l => types.Any(t => l[t].IsNanOrInfinity())
				|| l.Displacement.X.IsNanOrInfinity() || l.Displacement.Y.IsNanOrInfinity() || l.Displacement.Z.IsNanOrInfinity());
		}
	}
}
