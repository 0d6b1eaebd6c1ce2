/*
 * Converts length text written as feet, inches and inch fractions into a signed count of inches,
 * and formats inches back into that notation. A single shared instance holds an ordered list of
 * regex patterns. Parsing runs the input through them in order and keeps the first value any
 * pattern yields. Each pattern maps its captured groups onto feet, whole inches and a
 * numerator/denominator pair, and a shared converter sums these as inches.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Immutable;
using System.Linq;

using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Units.Support
{
	internal class FeetInchesFraction
	{
		public static FeetInchesFraction Instance { get { return _instance; } }

		private FeetInchesFraction()
		{
			// Order matters because the first pattern to succeed wins. For example, "12/16\"" also
			// matches InchesFraction as 1 and 2/16, so Fraction is listed ahead of it to read the
			// input as 12/16 inch.
			mPatterns = ImmutableList.Create<LengthPattern>(
				Fraction.Instance,
				FeetFraction.Instance,
				FeetInchFraction.Instance,
				FeetInches.Instance,
				Feet.Instance,
				InchesFraction.Instance,
				Inches.Instance);
		}

		private abstract class LengthPattern
		{
			private readonly Regex mRegex;

			protected abstract double Convert(GroupCollection groups);

			protected LengthPattern(string pattern)
			{
				mRegex = new Regex(pattern, RegexOptions.IgnoreCase);
			}

			/// <summary>
			/// Returns null when the regex fails or any step throws, such as double.Parse on a
			/// group that caught extra text, so the caller moves on to the next pattern.
			/// </summary>
			public double? Parse(string input)
			{
				try
				{
					var m = mRegex.Match(input);

					if (m.Success)
					{
						return Sign(input) * Convert(m.Groups);
					}
				}
				catch { }

				return null;
			}

			/// <summary>
			/// The patterns accept leading dashes before the digits, so the sign comes only from
			/// the first character and is applied to the converted amount.
			/// </summary>
			int Sign(string input)
			{
				if (Regex.IsMatch(input, "^-"))
				{
					return -1;
				}

				return +1;
			}

			protected double Convert(Group feet, Group inches, Group numerator, Group denominator)
			{
				return Convert(Parse(feet), Parse(inches), Parse(numerator), Parse(denominator));
			}

			double? Parse(Group g)
			{
				if (g?.Value == null)
				{
					return null;
				}

				return double.Parse(g.Value.Trim());
			}

			double Convert(double? feet, double? inches, double? numerator, double? denominator)
			{
				// Lifted nullable arithmetic gives null for an absent part, and ?? turns that into
				// 0. For example, 5 ft, 3 in and 1/2 sum to 60 + 3 + 0.5 = 63.5 inches.
				double totalFeet = (feet * 12.0) ?? 0.0;
				double fractionalInches = inches ?? 0.0;
				double fractionOfInch = (numerator / denominator) ?? 0.0;

				return totalFeet + fractionalInches + fractionOfInch;
			}
		}

		private class FeetInchFraction : LengthPattern
		{
			public static readonly FeetInchFraction Instance = new FeetInchFraction();

			private FeetInchFraction() : base(@"^-*\s*(\d+)\s*(?:feet|ft|')(?:\s*|\s*-\s*)(\d+)(?:\s*|\s*-\s*)(\d+)\/(\d+)\s*(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(groups[1], groups[2], groups[3], groups[4]);
			}
		}

		private class FeetInches : LengthPattern
		{
			public static readonly FeetInches Instance = new FeetInches();

			/// <summary>
			/// The inch group is greedy and can capture text such as "3 1/2 ". double.Parse then
			/// throws, and the pattern yields null.
			/// </summary>
			private FeetInches() : base(@"^-*\s*(\d+)\s*(?:feet|ft|')(?:\s*|\s*-\s*)(\d+.*\s*)(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(groups[1], groups[2], null, null);
			}
		}

		private class FeetFraction : LengthPattern
		{
			public static readonly FeetFraction Instance = new FeetFraction();

			private FeetFraction() : base(@"^-*\s*(\d+)\s*(?:feet|ft|')(?:\s*|\s*-\s*)(\d+)\/(\d+)\s*(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(groups[1], null, groups[2], groups[3]);
			}
		}

		private class Feet : LengthPattern
		{
			public static readonly Feet Instance = new Feet();

			private Feet() : base(@"^-*\s*(\d+.*\s*)(?:feet|ft|')$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(groups[1], null, null, null);
			}
		}

		private class InchesFraction : LengthPattern
		{
			public static readonly InchesFraction Instance = new InchesFraction();

			private InchesFraction() : base(@"^-*\s*(\d+)(?:\s*|\s*-\s*)(\d+)\/(\d+)\s*(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(null, groups[1], groups[2], groups[3]);
			}
		}

		private class Inches : LengthPattern
		{
			public static readonly Inches Instance = new Inches();

			private Inches() : base(@"^-*\s*(\d+.*\s*)(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(null, groups[1], null, null);
			}
		}

		private class Fraction : LengthPattern
		{
			public static readonly Fraction Instance = new Fraction();

			private Fraction() : base(@"^-*\s*(\d+)\/(\d+)\s*(?:inches|in|"")$")
			{
			}

			protected override double Convert(GroupCollection groups)
			{
				return Convert(null, null, groups[1], groups[2]);
			}
		}

		internal static string Display(double _v)
		{
			bool isNegative = (_v < 0);
			_v = Math.Abs(_v);

			// Anything under a sixteenth of an inch prints as zero whatever its sign, with no
			// minus.
			if (_v < 0.0625) return @"0' 0""";

			double ft = Math.Floor(_v / 12.0);
			double _in = Math.Floor(_v - ft * 12.0);
			// Example: 63.3 gives ft 5 and _in 3, leaving 0.3; 0.3 * 16 + 0.5 = 5.3 floors to 5
			// sixteenths, printed as 5' 3 5/16".
			int fraction = (int)Math.Floor((_v - ft * 12.0 - _in) * 16.0 + 0.5);
			int denominator = 16;

			// Even sixteenths are reduced, e.g. 12/16 to 3/4 and 8/16 to 1/2; odd counts stay over
			// 16.
			switch (fraction)
			{
				case 2:
				case 6:
				case 10:
				case 14:
					fraction /= 2;
					denominator = 8;
					break;

				case 4:
				case 12:
					fraction /= 4;
					denominator = 4;
					break;

				case 8:
					fraction = 1;
					denominator = 2;
					break;
			}

			string ret = string.Empty;

			if (isNegative)
			{
				ret += "-";
			}

			// With no whole feet this part is dropped, so 3.5 prints as 3 1/2".
			if (ft > 0)
			{
				string feet = string.Format(@"{0:g}' ", ft);
				ret += feet;
			}

			string inches = string.Format("{0:g}", _in);
			ret += inches;

			if (fraction > 0)
			{
				string fractionStr = string.Format(@" {0}/{1}", fraction, denominator);
				ret += fractionStr;
			}

			ret += "\"";

			return ret;
		}

		internal bool Parse(string input, ref double internalValue)
		{
			Debugging.CheckCondition(input != null);

			try
			{
				// Select is lazy, so patterns after the first one that yields a value never run.
				// FirstOrDefault gives null when none match.
				var parsedValue = mPatterns.Select((p => p.Parse(input))).FirstOrDefault((l => l.HasValue));
				
				if (parsedValue.HasValue)
				{
					internalValue = parsedValue.Value;
				}

				// On failure internalValue keeps the value the caller passed in.
				return parsedValue.HasValue;
			}
			catch { }

			return false;
		}

		static readonly FeetInchesFraction _instance = new FeetInchesFraction();
		readonly ImmutableList<LengthPattern> mPatterns;
	}
}
