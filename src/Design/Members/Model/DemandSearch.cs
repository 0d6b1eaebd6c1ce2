using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Model;
using Debugging = IXRARIX.Core.Utility.Debugging;

namespace IXRARIX.Design.Members.Model
{
	public static class DemandSearch
	{
		public static IEnumerable<MemberDemands> WithLevel(this IEnumerable<MemberDemands> results, SpecificationLevel level)
		{
			Debugging.AssertObject(results, "results sent to WithLevel");
			return results.WithParent(parent => parent != null && MatchLevel(parent.CombinationType, level));
		}

		/// <summary>
		/// AllowableAndDeflections counts as Allowable here and also passes WithDeflectionCases, so
		/// one combination can appear under both filters. NoDesign and unknown types never match.
		/// </summary>
		private static bool MatchLevel(CombinationType type, SpecificationLevel level)
		{
			switch (type)
			{
				case CombinationType.Strength:
					return level == SpecificationLevel.Strength;
				case CombinationType.Allowable:
				case CombinationType.AllowableAndDeflections:
					return level == SpecificationLevel.Allowable;
				case CombinationType.NoDesign:
				default:
					return false;
			}
		}

		public static IEnumerable<MemberDemands> WithDeflectionCases(this IEnumerable<MemberDemands> results)
		{
			Debugging.AssertObject(results, "results sent to WithDeflectionCases");
			return results.WithParent(parent => parent?.CombinationType == CombinationType.Deflections || parent?.CombinationType == CombinationType.AllowableAndDeflections);
		}

		public static IEnumerable<MemberDemands> WithSeismicType(this IEnumerable<MemberDemands> results, bool useOverStrength) 
		{
			Debugging.AssertObject(results, "results sent to WithSeismicType");
			// Combinations without seismic load pass whichever overstrength setting is asked for.
			return results.WithParent(p => p != null && (!p.ContainsSeismic || p.IsSeismicOS == useOverStrength));
		}

		public static IEnumerable<MemberDemands> WithLiveLoadMatch(this IEnumerable<MemberDemands> results, double? liveLoadReduction)
		{
			Debugging.AssertObject(results, "results sent to WithLiveLoadMatch");
			return results.WithParent(p => SameLiveLoad(p, liveLoadReduction));
		}

		private static bool SameLiveLoad(DemandParent parent, double? reduction)
		{
			// Combinations without live load pass for any reduction value.
			return parent != null && (!parent.ContainsLive || DoubleUtility.Equals(parent.LiveLoadReduction, reduction));
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public static IEnumerable<MemberDemands> WithParent(this IEnumerable<MemberDemands> results, Predicate<DemandParent> predicate)
		{
			Debugging.AssertObject(results, "results sent to WithParent");
			Debugging.AssertObject(predicate, "predicate sent to WithParent");
			// A null parent is handed to the predicate, and each filter above rejects it.
			return results.Where(c => predicate(c.Parent));
		}

		/// <summary>
		/// Provides a list of check points for all the member results.
		/// </summary>
		/// <param name="results">The results.</param>
		public static IEnumerable<CheckPoint> CheckPoints(this IEnumerable<MemberDemands> results)
		{
			Debugging.AssertObject(results, "results sent to CheckPoints");
			return CheckPoints(results, c => c.Locations());
		}

		/// <summary>
		/// Provides a list of check points within the specified segment.
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="segment">The segment.</param>
		public static IEnumerable<CheckPoint> CheckPoints(this IEnumerable<MemberDemands> results, BraceBay segment)
		{
			Debugging.AssertObject(segment, "segment sent to CheckPoints");
			return results.CheckPoints(segment.StartOffset, segment.EndOffset);
		}

		/// <summary>
		/// Provides a list of check points within the specified region.
		/// </summary>
		/// <param name="results">The results.</param>
		/// <param name="xStart">The start offset.</param>
		/// <param name="xEnd">The end offset.</param>
		public static IEnumerable<CheckPoint> CheckPoints(this IEnumerable<MemberDemands> results, double xStart, double xEnd)
		{
			Debugging.AssertObject(results, "results sent to CheckPoints");
			return CheckPoints(results, mr => mr.Locations(xStart, xEnd));
		}

		/// <summary>
		/// Each result gets its check points from its own locations, so the output is grouped by
		/// result in input order.
		/// </summary>
		private static IEnumerable<CheckPoint> CheckPoints(IEnumerable<MemberDemands> results, Func<MemberDemands, IEnumerable<DemandLocation>> getLocations)
		{
			return results.SelectMany(result => CheckPoints(result, getLocations));
		}

		private static IEnumerable<CheckPoint> CheckPoints(MemberDemands result, Func<MemberDemands, IEnumerable<DemandLocation>> getLocations)
		{
			return getLocations(result).Select(loc => new CheckPoint(result, loc));
		}

		/// <summary>
		/// Gets all of the demand locations for the member.
		/// </summary>
		/// <param name="memberResult">The memberResult.</param>
		public static IEnumerable<DemandLocation> Locations(this MemberDemands memberResult)
		{
			// The check runs here, when the method is called. The iterator below does not start
			// until it is enumerated.
			Debugging.AssertObject(memberResult, "memberResult sent to Locations");
			return Internal_Locations(memberResult);
		}

		private static IEnumerable<DemandLocation> Internal_Locations(this MemberDemands memberResult)
		{
			foreach (var i in Enumerable.Range(0, memberResult.Locations))
			{
				yield return DemandLocation.FromIndex(i, memberResult.Offset(i));
			}
		}

		/// <summary>
		/// Gets the demand locations for the specified offset range.
		/// </summary>
		/// <param name="memberResult">The memberResult.</param>
		/// <param name="xStart">The x start.</param>
		/// <param name="xEnd">The x end.</param>
		public static IEnumerable<DemandLocation> Locations(this MemberDemands memberResult, double xStart, double xEnd)
		{
			// This method is not an iterator, so these corrections and checks run when it is
			// called rather than on first enumeration.
			Debugging.AssertObject(memberResult, "memberResult sent to Locations");
			DoubleUtility.CorrectForRange(ref xStart, 0, memberResult.MemberLength);
			Debugging.AssertCondition(xStart >= 0 && xStart <= memberResult.MemberLength, "xStart out of range");
			DoubleUtility.CorrectForRange(ref xEnd, 0, memberResult.MemberLength);
			Debugging.AssertCondition(xEnd >= 0 && xEnd <= memberResult.MemberLength, "xEnd out of range");
			// The 1e-05 allowance accepts a start slightly past the end. Both ends are still
			// yielded.
			Debugging.AssertCondition(xStart <= xEnd + 1e-05, "xStart cannot be greater than xEnd");
			return Internal_Locations(memberResult, xStart, xEnd);
		}

		private static IEnumerable<DemandLocation> Internal_Locations(MemberDemands mr, double xStart, double xEnd)
		{
			// Both ends are always yielded, even when they are equal. Only stations strictly
			// between them come from the loop, so a station exactly at an end is not repeated.
			yield return IndexOrOffset(xStart, mr);
			foreach (var i in Enumerable.Range(0, mr.Locations))
			{
				var offset = mr.Offset(i);
				if (xStart >= offset || offset >= xEnd) continue;
				yield return DemandLocation.FromIndex(i, mr.Offset(i));
			}
			yield return IndexOrOffset(xEnd, mr);
		}

		/// <summary>
		/// An end that matches a station offset within tolerance is reported by that station's
		/// index, keeping the requested offset. Otherwise it becomes an offset-only location.
		/// </summary>
		private static DemandLocation IndexOrOffset(double offset, MemberDemands result)
		{
			foreach (var i in Enumerable.Range(0, result.Locations))
			{
				if (result.Offset(i).EqualsWithTolerance(offset))
				{
					return DemandLocation.FromIndex(i, offset);
				}
			}
			return DemandLocation.FromOffset(offset);
		}

		/// <summary>
		/// Gets the extreme value of the collection of demands.
		/// </summary>
		/// <param name="demands">The demands.</param>
		/// <param name="forceScaleFactor">The force scale factor.</param>
		/// <param name="method">The method.</param>
		public static Demand Extreme(this IEnumerable<Demand> demands, Func<MemberDemands, double> forceScaleFactor, ExtremeMethod method)
		{
			Debugging.AssertObject(demands, "demands sent to Extreme");
			Debugging.AssertObject(forceScaleFactor, "forceScaleFactor sent to Extreme");
			// Candidates are compared after scaling, but the stored extreme stays unscaled and its
			// own scale is kept beside it. The sentinel starts with scale 1, so it is compared as
			// is. Example for Maximum: 10 at scale 1 against 8 at scale 1.5 gives 10 against 12,
			// so 8 wins and is returned as 8, not 12.
			var extreme = InitExtreme(method);
			var extremeScale = 1.0;
			CheckPoint extremeLoc = null;
			foreach (var d in demands)
			{
				var curScale = forceScaleFactor(d.Point.Result);
				if (IsExtreme(d.Value, extreme, curScale, extremeScale, method))
				{
					extreme = d.Value;
					extremeScale = curScale;
					extremeLoc = d.Point;
				}
			}
			// With Negative or Positive, no demand of the right sign leaves this null and the
			// method returns null. With Absolute and the sentinel 0, any non-empty input gives a
			// result.
			if (extremeLoc != null)
			{
				CheckExtreme(extreme, method);
				return new Demand(extreme, extremeLoc);
			}
			return null;
		}

		private static void CheckExtreme(double extreme, ExtremeMethod method)
		{
			if (method == ExtremeMethod.Negative)
			{
				Debugging.CheckCondition(extreme < 0);
			}
			else if (method == ExtremeMethod.Positive)
			{
				Debugging.CheckCondition(extreme > 0);
			}
		}

		/// <summary>
		/// Determines whether the specified value, with its associated scale, is an extreme, given the current extreme and its associated factor.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="currentExtreme">The current extreme.</param>
		/// <param name="factor">The scale factor.</param>
		/// <param name="currentExtremeFactor">The scale factor for the current extreme.</param>
		/// <param name="method">The method for determining the extreme.</param>
		public static bool IsExtreme(double value, double currentExtreme, double factor, double currentExtremeFactor, ExtremeMethod method)
		{
			// The factors must be positive because a negative factor would reverse the ordering
			// that Minimum and Maximum rely on.
			Debugging.AssertCondition(factor > 0,  "factor sent to IsExtreme must be positive");
			Debugging.AssertCondition(currentExtremeFactor > 0, "currentExtremeFactor sent to IsExtreme must be positive");
			return IsExtreme(value * factor, currentExtreme * currentExtremeFactor, method);
		}

		/// <summary>
		/// Determines whether the specified value is an extreme, given the current extreme.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="currentExtreme">The current extreme.</param>
		/// <param name="method">The method.</param>
		/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">extreme method not recognized</exception>
		public static bool IsExtreme(double value, double currentExtreme, ExtremeMethod method)
		{
			switch (method)
			{
				case ExtremeMethod.Minimum:
					return value < currentExtreme;
				case ExtremeMethod.Negative:
					return value < currentExtreme && value < 0;
				case ExtremeMethod.Maximum:
					return value > currentExtreme;
				case ExtremeMethod.Positive:
					return value > currentExtreme && value > 0;
				case ExtremeMethod.Absolute:
					// Using >= means a tie goes to the later demand, and a first demand of 0 still
					// replaces the sentinel.
					return Math.Abs(value) >= Math.Abs(currentExtreme);
				default:
					throw new IXRARIXException("extreme method not recognized");
			}
		}

		private static double InitExtreme(ExtremeMethod method)
		{
			switch (method)
			{
				case ExtremeMethod.Minimum:
				case ExtremeMethod.Negative:
					return double.MaxValue;
				case ExtremeMethod.Maximum:
				case ExtremeMethod.Positive:
					return double.MinValue;
				case ExtremeMethod.Absolute:
					return 0;
				default:
					throw new IXRARIXException("extreme method not recognized");
			}
		}
	}
}
