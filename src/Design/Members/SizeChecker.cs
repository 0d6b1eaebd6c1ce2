/*
 * Checks a section's depth and width against the optional minimum and maximum limits of a
 * SizeConstraint and reports each applicable limit as a CheckResult. The public static Check
 * builds a short-lived instance that copies the limits into a dictionary keyed by the private
 * Constraint enum. Results then walks each enum value, skips those with no limit, and turns each
 * remaining pair of dimension and limit into a result with its demand, capacity, titles and
 * reference text. When only failures are wanted, the other results are filtered out.
 */
namespace IXRARIX.Design.Members
{
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using IXRARIX.Design.Members.Results;
	using IXRARIX.Design.Results;
	using Core.Units;
	using Core.Utility;

	public class SizeChecker
	{
		/// <summary>
		/// Results is a deferred LINQ query, so the checks run when the caller enumerates the
		/// returned sequence, and run again on each enumeration.
		/// </summary>
		public static IEnumerable<CheckResult> Check(SizeConstraint limits, double depth, double width, bool onlyFailures)
		{
			return new SizeChecker(limits, depth, width, onlyFailures).Results;
		}

		private SizeChecker(SizeConstraint limits, double depth, double width, bool onlyFailures)
		{
			Debugging.AssertObject(limits, "limits sent to SizeChecker");
			// IsValid returns null only when every present limit is positive and each maximum is
			// at least its minimum.
			Debugging.AssertCondition(limits.IsValid() == null, "Invalid limits sent to SizeChecker");
			Debugging.AssertCondition(depth > 0, "depth sent to SizeChecker");
			Debugging.AssertCondition(width > 0, "width sent to SizeChecker");

			mLimits = SetLimits(limits);
			mDepth = depth;
			mWidth = width;
			mOnlyFailures = onlyFailures;
		}

		private enum Constraint
		{
			MaxDepth,
			MinDepth,
			MaxWidth,
			MinWidth
		}

		/// <summary>
		/// Results walks this list in order, so its order sets the order of the returned results.
		/// </summary>
		private static readonly IReadOnlyList<Constraint> Constraints = EnumHelpers.BuildLazyCollection<Constraint>().Value;

		/// <summary>
		/// A constraint with a null limit yields no result at all, so SizeConstraint.None yields an
		/// empty sequence.
		/// </summary>
		private IEnumerable<CheckResult> Results { get { return Constraints.Where(constraint => Limit(constraint).HasValue).Select(constraint => Result(constraint, Dimension(constraint), Limit(constraint).Value)).Where(IsDesiredResult); } }

		private double Dimension(Constraint constraint)
		{
			return IsWidth(constraint) ? mWidth : mDepth;
		}

		private double?Limit(Constraint constraint)
		{
			return mLimits[constraint];
		}

		private bool IsDesiredResult(CheckResult result)
		{
			// With mOnlyFailures false every result is kept; otherwise only results whose unity
			// exceeds 1 remain.
			return !mOnlyFailures || result.Unity > 1;
		}

		private static CheckResult Result(Constraint constraint, double dimension, double limit)
		{
			return new CheckResult(Type(constraint), null, Unity(constraint, dimension, limit)).WithTitles(Title(constraint), DemandTitle(constraint), CapacityTitle(constraint));
		}

		private static CheckUnity Unity(Constraint constraint, double dimension, double limit)
		{
			return new CheckUnity(Demand(constraint, dimension, limit), Capacity(constraint, dimension, limit), ETUnit.LENGTH_SMALL_UNIT, Reference(constraint));
		}

		private static bool IsWidth(Constraint constraint)
		{
			return constraint == Constraint.MaxWidth || constraint == Constraint.MinWidth;
		}

		private static bool IsMaximum(Constraint constraint)
		{
			return constraint == Constraint.MaxDepth || constraint == Constraint.MaxWidth;
		}

		private static string Reference(Constraint constraint)
		{
			return (IsMaximum(constraint) ? "Maximum" : "Minimum") + " " + (IsWidth(constraint) ? "Width" : "Depth") + " Constraint";
		}

		/// <summary>
		/// Both limits of a direction come from one constraint object in SizeConstraint, so for
		/// each direction they are either both null or both set.
		/// </summary>
		private static ImmutableDictionary<Constraint, double?> SetLimits(SizeConstraint limits)
		{
			return ImmutableDictionary<Constraint, double?>.Empty.Add(Constraint.MaxDepth, limits.MaximumDepth).Add(Constraint.MinDepth, limits.MinimumDepth).Add(Constraint.MaxWidth, limits.MaximumWidth).Add(Constraint.MinWidth, limits.MinimumWidth);
		}

		/// <summary>
		/// Demand and Capacity swap roles by bound type, so demand exceeds capacity exactly when
		/// the limit is broken: a maximum depth of 12 with depth 14 gives demand 14 over capacity
		/// 12, and a minimum width of 6 with width 4 gives demand 6 over capacity 4.
		/// </summary>
		private static double Demand(Constraint constraint, double dimension, double limit)
		{
			return IsMaximum(constraint) ? dimension : limit;
		}

		private static double Capacity(Constraint constraint, double dimension, double limit)
		{
			return IsMaximum(constraint) ? limit : dimension;
		}

		private static CheckType Type(Constraint constraint)
		{
			return IsMaximum(constraint) ? CheckType.MaxSizeConstraint : CheckType.MinSizeConstraint;
		}

		private static string Title(Constraint constraint)
		{
			return IsMaximum(constraint) ? "Maximum Size Constraint" : "Minimum Size Constraint";
		}

		private static string DemandTitle(Constraint constraint)
		{
			return IsMaximum(constraint) ? "Section Dimension" : "Minimum Allowed";
		}

		private static string CapacityTitle(Constraint constraint)
		{
			return IsMaximum(constraint) ? "Maximum Allowed" : "Section Dimension";
		}

		private readonly ImmutableDictionary<Constraint, double?> mLimits;
		private readonly double mDepth;
		private readonly double mWidth;
		private readonly bool mOnlyFailures;
	}
}
