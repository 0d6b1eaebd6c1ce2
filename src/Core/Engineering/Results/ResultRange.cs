using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// The extremes of one result quantity: its maximum and minimum, each with the name of the
	/// object where it occurs, in one unit. Enveloping keeps the larger maximum and the smaller
	/// minimum with their names.
	/// </summary>
	public class ResultRange
	{
		#region Construction

		/// <summary>
		/// An unset range, for derived classes that assign their values later.
		/// </summary>
		protected ResultRange()
		{
			mMax = 0.0;
			mMin = 0.0;
			mUnit = ETUnit.UNITLESS_UNIT;
			mMaxID = string.Empty;
			mMinID = string.Empty;
		}

		/// <summary>
		/// A range holding a single value, which is both its maximum and minimum.
		/// </summary>
		public ResultRange(double value, ETUnit unit, string id) : this(value, value, unit, id)
		{
		}

		public ResultRange(double max, double min, ETUnit unit, string id) : this(max, id, min, id, unit)
		{
		}

		public ResultRange(double max, string maxID, double min, string minID, ETUnit unit)
		{
			mMax = max;
			mMin = min;
			mMaxID = maxID ?? string.Empty;
			mMinID = minID ?? string.Empty;
			mUnit = unit;
		}

		public ResultRange(ResultRange toCopy)
		{
			Debugging.AssertObject(toCopy, "toCopy sent to ResultRange");
			AssignValues(toCopy);
		}

		protected void AssignValues(ResultRange from)
		{
			mMax = from.Max;
			mMin = from.Min;
			mMaxID = from.MaxID;
			mMinID = from.MinID;
			mUnit = from.Unit;
		}

		#endregion

		#region Values

		public virtual double Max => mMax;
		public virtual double Min => mMin;
		public virtual ETUnit Unit => mUnit;
		public virtual string MaxID => mMaxID;
		public virtual string MinID => mMinID;

		/// <summary>
		/// Whichever of the maximum and minimum is larger in size, with its sign; the maximum wins
		/// a tie.
		/// </summary>
		public double MostExtreme => Math.Abs(Min) > Math.Abs(Max) ? Min : Max;

		public string MostExtremeID => Math.Abs(Min) > Math.Abs(Max) ? MinID : MaxID;

		/// <summary>
		/// Max - Min.
		/// </summary>
		public double Spread => Max - Min;

		public bool Contains(double value)
		{
			return value >= Min && value <= Max;
		}

		#endregion

		#region Enveloping

		/// <summary>
		/// The range covering both: the larger maximum and the smaller minimum, each keeping the
		/// name of where it came from. On a tie this range's name is kept.
		/// </summary>
		public ResultRange Envelope(ResultRange other)
		{
			Debugging.AssertObject(other, "other sent to ResultRange.Envelope");
			Debugging.AssertCondition(Unit == other.Unit, "ResultRange.Envelope needs ranges in the same unit");

			bool otherMax = other.Max > Max || double.IsNaN(Max);
			bool otherMin = other.Min < Min || double.IsNaN(Min);
			return new ResultRange(otherMax ? other.Max : Max, otherMax ? other.MaxID : MaxID,
			                       otherMin ? other.Min : Min, otherMin ? other.MinID : MinID,
			                       Unit);
		}

		/// <summary>
		/// The envelope of all the ranges; there must be at least one.
		/// </summary>
		public static ResultRange Envelope(IEnumerable<ResultRange> ranges)
		{
			Debugging.AssertObject(ranges, "ranges sent to ResultRange.Envelope");
			ResultRange result = null;
			foreach (var range in ranges)
				result = result == null ? new ResultRange(range) : result.Envelope(range);
			if (result == null)
				throw new IXRARIXException("ResultRange.Envelope needs at least one range");
			return result;
		}

		/// <summary>
		/// The envelope of the ranges, or a zero range named "empty" in the given unit when there
		/// are none.
		/// </summary>
		public static ResultRange EnvelopeOrEmpty(IEnumerable<ResultRange> ranges, ETUnit unit)
		{
			var list = ranges.ToList();
			return list.Any() ? Envelope(list) : new ResultRange(0.0, unit, "empty");
		}

		#endregion

		#region Display

		/// <summary>
		/// "min to max" in the current units; a single value when both are the same.
		/// </summary>
		public string Show(ETUnitFormat format, int decimals, ETShowUnit showUnit)
		{
			string max = Units.Unit.show(Unit, Max, format, decimals, showUnit);
			if (DoubleUtility.Equals(Max, Min))
				return max;
			string min = Units.Unit.show(Unit, Min, format, decimals, showUnit);
			return min + " to " + max;
		}

		public override string ToString()
		{
			return Show(ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
		}

		#endregion

		double mMax;
		double mMin;
		ETUnit mUnit;
		string mMaxID;
		string mMinID;
	}
}
