/*
 * Extension methods that pass each call unchanged to DoubleUtility, so a double can be tested as
 * value.IsZero(); the two tolerance methods default to 1E-10 when no tolerance is given.
 */
namespace IXRARIX.Core.Utility
{
	/// <summary>
	/// DoubleUtility's comparisons in the form value.IsZero().
	/// </summary>
	public static class DoubleExtensions
	{
		public static bool IsZero(this double a)
		{
			return DoubleUtility.IsZero(a);
		}

		public static bool NotZero(this double a)
		{
			return DoubleUtility.NotZero(a);
		}

		public static bool IsZeroWithTolerance(this double a, double tolerance = 1E-10)
		{
			return DoubleUtility.IsZeroWithTolerance(a, tolerance);
		}

		public static bool EqualsWithTolerance(this double a, double b, double hardTolerance = 1E-10)
		{
			return DoubleUtility.EqualsWithTolerance(a, b, hardTolerance);
		}
	}
}
