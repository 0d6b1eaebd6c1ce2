using IXRARIX.Core.Utility;
using IXRARIX.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Members.Concrete
{
	// MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
	using IXRARIX.Core.Utility;
	public static class Rebar
	{
		public enum ETFindRebar
		{
			EVEN_ONLY,
			TWO_MINIMUM,
			NO_MINIMUM,
			FOUR_MINIMUM_ADD_BY_TWO,
			FOUR_MINIMUM_ADD_BY_FOUR,
			SIX_MINIMUM,
		}

		public enum ETBarMat
		{
			TOP,
			BOTTOM
		}

		public enum ETBarDirection
		{
			X,
			Y,
		}


		/// <summary>
		/// Every table below is indexed by the integer value of RebarSize. The enum order must
		/// match the order of these rows: eleven imperial sizes, then eight metric ones.
		/// </summary>
		private static readonly Lazy<IReadOnlyList<RebarSize>> mSizes = EnumHelpers.BuildLazyCollection<RebarSize>();
		private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSizeMap = UIObject.MakeLazyMap(Sizes, s => RebarSizeName(s));
		private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mImperialSizeMap = UIObject.MakeLazyMap(ImperialSizes, s => RebarSizeName(s));
		private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mMetricSizeMap = UIObject.MakeLazyMap(MetricSizes, s => RebarSizeName(s));

		public static IEnumerable<RebarSize> Sizes { get { return mSizes.Value; } }
		/// <summary>
		/// These filters rely on IsMetric, which throws for a size it does not list, so a new enum
		/// value must also be added there.
		/// </summary>
		public static IEnumerable<RebarSize> ImperialSizes { get { return Sizes.Where(s => !IsMetric(s)); } }
		public static IEnumerable<RebarSize> MetricSizes { get { return Sizes.Where(s => IsMetric(s)); } }
		public static IReadOnlyDictionary<string, Enum> SizeMap { get { return mSizeMap.Value; } }
		public static IReadOnlyDictionary<string, Enum> ImperialSizeMap { get { return mImperialSizeMap.Value; } }
		public static IReadOnlyDictionary<string, Enum> MetricSizeMap { get { return mMetricSizeMap.Value; } }
		public static string[] mRebarSizeName = {
			"#3", "#4", "#5", "#6", "#7", "#8", "#9", "#10", "#11", "#14", "#18",
			"10M", "15M", "20M", "25M", "30M", "35M", "45M", "55M"
		};
		/// <summary>
		/// Metric rows use the same units as the imperial rows. Diameters are compared across both
		/// sets in ClosestSize and LargeEnoughForWidth.
		/// </summary>
		static double[] mRebarDiameter = {
			0.375, 0.5, 0.625, 0.75, 0.875, 1.00, 1.128, 1.270, 1.410, 1.693, 2.257,
			0.44488189, 0.62992126, 0.7677165335, 0.992125984, 1.177165354, 1.405511811, 1.7202472441, 2.220472441
		};
		static double[] mRebarArea = {
			0.11, 0.20, 0.31, 0.44, 0.60, 0.79, 1.00, 1.27, 1.56, 2.25, 4.00,
			0.15500031, 0.31000062, 0.46500093, 0.77500155, 1.08500217, 1.55000310, 2.32500465, 3.87500775
		};

		static readonly IComparer<RebarSize> mCompareByDiameter = new CompareByDiameter();
		class CompareByDiameter : IComparer<RebarSize>
		{
			public int Compare(RebarSize x, RebarSize y)
			{
				return Rebar.RebarDiameter(x).CompareTo(Rebar.RebarDiameter(y));
			}
		}


		// return a string representation of the given rebarsize
		public static string RebarSizeName(RebarSize size) { return mRebarSizeName[(int)size]; }

		//
		// get the rebar diameter for the given bar size
		//
		public static double RebarDiameter(RebarSize size) { return mRebarDiameter[(int)size]; }

		//
		// get the rebar cross sectional area for the given bar size
		//
		public static double RebarArea(RebarSize size) { return mRebarArea[(int)size]; }

		//
		// determine number of bars of type 'size' required to have Areqd area
		//
		public static int RebarRequired(RebarSize size, double Areqd)
		{
			Debugging.AssertCondition(Areqd >= 0.0, "Area < 0 in RebarRequired");
			if (Areqd < 0.0)
				return 0;

			// Counting starts at one, so a required area of zero still returns one bar. For #5
			// (0.31) and Areqd 1.0: 3 × 0.31 = 0.93 is too little and 4 × 0.31 = 1.24 is enough,
			// so it returns 4.
			int nbars = 1;
			for (; RebarArea(size) * nbars < Areqd; nbars++)
				;

			return nbars;
		}

		//
		// return the maximum size rebar for a given beam's
		// width per ACI 10.6.1
		//
		public static RebarSize maxRebarSizeForBeamWidth(double width, bool useMetric)
		{
			// Bands are upper-inclusive. A width of 12 falls in the "<= 13" band and gives
			// REBAR_8. Anything over 25 gives REBAR_14.
			RebarSize largest_bar = RebarSize.REBAR_3;
			if (width <= 7.000)
				largest_bar = RebarSize.REBAR_5;
			else if (width <= 11.00)
				largest_bar = RebarSize.REBAR_7;
			else if (width <= 13.00)
				largest_bar = RebarSize.REBAR_8;
			else if (width <= 15.00)
				largest_bar = RebarSize.REBAR_9;
			else if (width <= 19.00)
				largest_bar = RebarSize.REBAR_10;
			else if (width <= 25.00)
				largest_bar = RebarSize.REBAR_11;
			else
				largest_bar = RebarSize.REBAR_14;

			// The limit is always chosen from imperial sizes and then mapped to the nearest metric
			// diameter.
			return useMetric ? ClosestMetricRebar(largest_bar) : largest_bar;
		}

		//
		// return the minimum size rebar for a given beam's
		// width
		//
		public static RebarSize minRebarSizeForBeamWidth(double width, bool useMetric)
		{
			// Uses the same width bands as maxRebarSizeForBeamWidth, one or more sizes smaller in
			// each band.
			RebarSize smallest_bar = RebarSize.REBAR_3;
			if (width <= 7.000)
				smallest_bar = RebarSize.REBAR_3;
			else if (width <= 11.00)
				smallest_bar = RebarSize.REBAR_4;
			else if (width <= 13.00)
				smallest_bar = RebarSize.REBAR_5;
			else if (width <= 15.00)
				smallest_bar = RebarSize.REBAR_6;
			else if (width <= 19.00)
				smallest_bar = RebarSize.REBAR_7;
			else if (width <= 25.00)
				smallest_bar = RebarSize.REBAR_8;
			else
				smallest_bar = RebarSize.REBAR_9;

			return useMetric ? ClosestMetricRebar(smallest_bar) : smallest_bar;
		}

		public static bool LargeEnoughForWidth(RebarSize bar, double width)
		{
			// Always compares against the imperial minimum, so the result does not depend on which
			// unit system the bar belongs to.
			return RebarDiameter(minRebarSizeForBeamWidth(width, false)) <= RebarDiameter(bar);
		}

		public static bool IsMetric(RebarSize bar)
		{
			switch (bar)
			{
				case RebarSize.REBAR_3:
				case RebarSize.REBAR_4:
				case RebarSize.REBAR_5:
				case RebarSize.REBAR_6:
				case RebarSize.REBAR_7:
				case RebarSize.REBAR_8:
				case RebarSize.REBAR_9:
				case RebarSize.REBAR_10:
				case RebarSize.REBAR_11:
				case RebarSize.REBAR_14:
				case RebarSize.REBAR_18:
					return false;
				case RebarSize.REBAR_10M:
				case RebarSize.REBAR_15M:
				case RebarSize.REBAR_20M:
				case RebarSize.REBAR_25M:
				case RebarSize.REBAR_30M:
				case RebarSize.REBAR_35M:
				case RebarSize.REBAR_45M:
				case RebarSize.REBAR_55M:
					return true;
				default:
					throw new IXRARIXException("bad bar size in IsMetric");
			}
		}

		public static RebarSize ClosestMetricRebar(RebarSize currentSize) { return ClosestSize(currentSize, MetricSizes); }
		public static RebarSize ClosestUSRebar(RebarSize currentSize) { return ClosestSize(currentSize, ImperialSizes); }
		/// <summary>
		/// Picks the option whose diameter is nearest to currentSize. A size already in the option
		/// set maps to itself.
		/// </summary>
		private static RebarSize ClosestSize(RebarSize currentSize, IEnumerable<RebarSize> options) { return options.MinBy(otherSize => Math.Abs(Rebar.RebarDiameter(otherSize) - Rebar.RebarDiameter(currentSize))); }

		//
		// return the smallest (or metric equivalent) rebar size
		//
		public static RebarSize FirstBar(bool useMetric)
		{
			return useMetric ? RebarSize.REBAR_10M : RebarSize.REBAR_3;
		}

		//
		// return the largest (or metric equivalent) rebar size
		//
		public static RebarSize LastBar(bool useMetric)
		{
			return useMetric ? RebarSize.REBAR_55M : RebarSize.REBAR_18;
		}

		//
		// determine a valid rebar option for As_required based on
		// find technique ETFindRebar. If As_required is greater than the
		// maximum rebar option, then return maximum rebar option and
		// we can assume that you need a larger section or stirrups
		//
		public static RebarSet FindRebarOption(double As_required, ETFindRebar find, bool useMetric, double width, bool bIsColumn = false)
		{
			int nBars = -1, increment = -1;
			getBarPatternValues(find, out nBars, out increment);
			// The starting set uses the pattern's minimum count. When a width is given, it uses
			// the smallest bar allowed for that width.
			RebarSet bars = new RebarSet(nBars, FirstBar(useMetric));

			if (width > 0)
			{
				bars = bars.WithSize(minRebarSizeForBeamWidth(width, useMetric));
			}

			// If the starting set already covers the required area, it is returned unchanged.
			// Otherwise the search below runs.
			if (As_required > bars.Area)
			{
				RebarSize maxRebar = LastBar(useMetric);
				RebarSize minRebar = FirstBar(useMetric);

				if (width > 0)
				{
					maxRebar = maxRebarSizeForBeamWidth(width, useMetric);
					minRebar = minRebarSizeForBeamWidth(width, useMetric);
				}

				// If no count up to nLimit is enough, the result is the pattern's minimum count of
				// the largest allowed bar.
				bars = bars.WithSize(maxRebar);

				Debugging.AssertCondition(As_required >= 0, "As_required < 0 in FindRebarOption");
				if (As_required < 0.0) return bars;

				int nLimit = 10;
				if (bIsColumn)
				{
					nLimit = 40;
				}

				// Counts step through the pattern. FOUR_MINIMUM_ADD_BY_TWO tries 4, 6, 8 and 10
				// for beams, or continues to 40 for columns.
				for (int b = nBars; b <= nLimit; b += increment)
				{
					if (bIsColumn == false)
					{
						// For beams, the fewest bars are tried first, using the largest size that
						// works. The size loop relies on enum order between minRebar and maxRebar.
						for (var size = maxRebar; size >= minRebar; --size)
						{
							if (RebarArea(size) * b >= As_required)
							{
								return new RebarSet(b, size);
							}
						}
					}
					else
					{
						// For columns, sizes ascend, so the smallest bar that covers the area at
						// each count is returned.
						for (var size = minRebar; size <= maxRebar; ++size)
						{
							if (RebarArea(size) * b >= As_required)
							{
								return new RebarSet(b, size);
							}
						}
					}

				}
			}

			return bars;
		}

		//
		// returns an integer array for the number of rebars for
		// a given area As_required for each rebar size
		//
		public static void GetRebarOptions(double As_required, out int[] nBarsRequired)
		{
			// One entry per table row, indexed by the integer value of RebarSize.
			nBarsRequired = new int[19];
			for (int x = 0; x < 19; ++x)
			{
				// Rounds up and never goes below two bars. For As 1.0: #8 gives ceil(1.0 / 0.79) =
				// 2, and #18 gives ceil(0.25) = 1, which is raised to 2.
				nBarsRequired[x] = (int)Math.Ceiling(As_required / RebarArea((RebarSize)x));
				if (nBarsRequired[x] < 2)
					nBarsRequired[x] = 2;
			}
		}

		//
		// return how to ascend through rebar options to find bar
		// eg. 2 to 10 by 2
		//
		public static void getBarPatternValues(ETFindRebar find, out int nBars, out int increment)
		{
			// Initialize output parameters
			nBars = 0;
			// An enum value not listed below leaves both outputs at zero.
			increment = 0;

			// Switch on enum and return the corresponding values
			switch (find)
			{
				case ETFindRebar.EVEN_ONLY: nBars = 2; increment = 2; break;
				case ETFindRebar.TWO_MINIMUM: nBars = 2; increment = 1; break;
				case ETFindRebar.NO_MINIMUM: nBars = 0; increment = 1; break;
				case ETFindRebar.FOUR_MINIMUM_ADD_BY_TWO: nBars = 4; increment = 2; break;
				case ETFindRebar.FOUR_MINIMUM_ADD_BY_FOUR: nBars = 4; increment = 4; break;
				case ETFindRebar.SIX_MINIMUM: nBars = 6; increment = 1; break;
			}
		}

		//
		// parse a string and return the RebarSize value that matches
		//
		public static RebarSize? Parse(string name)
		{
			// Matching ignores case, so "#5" and "10m" both match. Returns null if no name
			// matches.
			return Sizes.FirstOrNull(s => string.Equals(RebarSizeName(s), name, StringComparison.InvariantCultureIgnoreCase));
		}

		public static IComparer<RebarSize> CompareBySize { get { return mCompareByDiameter; } }
	}
}
