using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Preferences
{
	public class PhysicalPreference : IPhysicalPreference
	{
		/// <summary>
		/// Physical preference with specific range of values
		/// </summary>
		/// <param name="name">name of the preference</param>
		/// <param name="defaultValue">value a double, in the inner unit</param>
		/// <param name="unit">the ETUnit for the parsing</param>
		/// <param name="minValue">the minimum for the valid range</param>
		/// <param name="maxValue">the maximum for the valid range</param>
		/// <param name="displayDecimals">number of decimals to display</param>
		public PhysicalPreference(string name, double defaultValue, ETUnit unit, double minValue, double maxValue, int displayDecimals = -1)
		{

			Debugging.AssertString(name, "name is required");
			Debugging.AssertCondition(minValue < maxValue, "minValue is not less than maxValue");
			Debugging.AssertRangeCondition(defaultValue >= minValue, defaultValue <= maxValue, "defaultValue is out of range");

			Name = name;
			UnitType = unit;
			DefaultDouble = mDouble = defaultValue;
			// Minimum and Maximum are used only when Range is SPECIFIED_RANGE.
			Range = ETUnitRange.SPECIFIED_RANGE;
			Minimum = minValue;
			Maximum = maxValue;
			mDisplayDecimals = displayDecimals;
		}

		/// <summary>
		/// Physical preference with ranged defined by enumeration
		/// </summary>
		/// <param name="name">name of the preference</param>
		/// <param name="defaultValue">value a double, in the inner unit</param>
		/// <param name="unit">the ETUnit for the parsing</param>
		/// <param name="range">the enumeration for the allowed range</param>
		/// <param name="displayDecimals">number of decimals to display</param>
		public PhysicalPreference(string name, double defaultValue, ETUnit unit, ETUnitRange range, int displayDecimals = -1)
		{

			Debugging.AssertString(name, "name is required");
			Debugging.AssertCondition(ETUnitRange.SPECIFIED_RANGE != range, "use the other constructor!");

			Name = name;
			UnitType = unit;
			Range = range;
			DefaultDouble = mDouble = defaultValue;
			Minimum = Maximum = 0;
			mDisplayDecimals = displayDecimals;
		}

		/// <summary>
		/// Inner unit value of the preference
		/// </summary>
		public double DoubleValue
		{
			get { return mDouble; }
			// A value outside the allowed range is ignored without notice, and the previous value
			// stays. Callers cannot tell whether the assignment took effect.
			set
			{
				switch (Range)
				{
					// A Range value not listed here is treated as ANY_VALUE.
					default:
					case ETUnitRange.ANY_VALUE:
						mDouble = value;
						break;
					case ETUnitRange.NOT_NEGATIVE_VALUE:
						if (value >= 0.0)
							mDouble = value;
						break;
					case ETUnitRange.NOT_ZERO_VALUE:
						// NotZero is used rather than comparing with 0.0, so a value that counts
						// as zero under that test is refused.
						if (value.NotZero())
							mDouble = value;
						break;
					case ETUnitRange.POSITIVE_VALUE:
						if (value > 0.0)
							mDouble = value;
						break;
					case ETUnitRange.SPECIFIED_RANGE:
						// Both limits are inclusive.
						if (value >= Minimum && value <= Maximum)
							mDouble = value;
						break;
				}
			}
		}

		/// <summary>
		/// Default value to reset
		/// </summary>
		public double DefaultDouble { get; private set; }

		/// <summary>
		/// Minimum value for range checking
		/// </summary>
		public double Minimum { get; private set; }

		/// <summary>
		/// Maximum value for range checking
		/// </summary>
		public double Maximum { get; private set; }

		/// <summary>
		/// Enumeration of unit for parsing
		/// </summary>
		public ETUnit UnitType { get; private set; }

		/// <summary>
		/// Enumeration of the range to check parsed value against
		/// </summary>
		public ETUnitRange Range { get; private set; }

		/// <summary>
		/// Name of the preference item
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Reset the value back to the default
		/// </summary>
		public void ResetDefault()
		{
			mDouble = DefaultDouble;
		}
		#region IPreferenceItem Members

		public string ValueText
		{
			// The value is shown in a display unit with its unit text. A decimals setting of -1 is
			// passed straight through to Unit.show.
			get
			{
				return Unit.show(UnitType, mDouble, ETUnitFormat.NICE_UNIT, mDisplayDecimals, ETShowUnit.SHOW_UNIT);
			}
		}

		/// <summary>
		/// The text is parsed in UnitType, with the range check done by the parser. On any parse or
		/// range error, the current value is kept and false is returned.
		/// </summary>
		public bool SetValue(string text)
		{
			Debugging.AssertString(text, "text is null?");
			ETUnitError error = ETUnitError.NO_UNIT_ERROR;
			double parsed = 0.0;
			if (ETUnitRange.SPECIFIED_RANGE == Range)
				parsed = Unit.parseRange(UnitType, text, Minimum, Maximum, ref error);
			else
				parsed = Unit.parse(UnitType, text, ref error, Range);

			if (ETUnitError.NO_UNIT_ERROR == error)
			{
				mDouble = parsed;
				return true;
			}
			return false;
		}
		public string ToolTip { get; set; }
		#endregion

		private double mDouble;
		private int mDisplayDecimals;
	}
}
