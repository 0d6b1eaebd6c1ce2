/*
 * Property attributes carry display and validation metadata for properties: unit type and range,
 * number format, integer limits, true/false captions, and plain marker flags, plus class-level
 * lists of summary property names. Reflection reads them back. GetSummaryProperties gathers the
 * summary names of a type and its bases. UnitsExtensions.Parse turns a string into a double under
 * a property's UnitsAttribute and returns the parser's message. Most of these attributes hold only
 * readonly values that are set once in a constructor.
 */
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Core.Utility.Reflection
{
    /// <summary>
    /// It has no AttributeUsage, so the defaults apply and it can mark any target.
    /// </summary>
    public class SummaryAttribute : System.Attribute
    {
        public readonly string[] SummaryProperties;

        public SummaryAttribute(params string[] summaryProperties)
        {
            SummaryProperties = summaryProperties;
        }

        /// <summary>
        /// An empty array rather than null lets GetSummaryProperties flatten every attribute with
        /// SelectMany.
        /// </summary>
        public SummaryAttribute()
        {
            SummaryProperties = new string[0];
        }
        /// <summary>
        /// A null type yields an empty sequence. Otherwise the names from every SummaryAttribute
        /// found on the type and its base classes are concatenated in the order reflection returns
        /// them.
        /// </summary>
        public static IEnumerable<string> GetSummaryProperties(System.Type derivedType)
        {
            if (derivedType == null)
                return Enumerable.Empty<string>();

            return derivedType.GetCustomAttributes(typeof(SummaryAttribute), true)
                              .OfType<SummaryAttribute>().SelectMany(s => s.SummaryProperties);
        }
    }

    /* attribute containing unit information */
    [System.AttributeUsage(
   System.AttributeTargets.Property,
   Inherited = false,
   AllowMultiple = false)]
    public class UnitsAttribute : System.Attribute
    {
        /// <summary>
        /// With the single-argument constructor, mUnitRange keeps the enum's default value and both
        /// limits stay null.
        /// </summary>
        private readonly ETUnit mUnitType;
        private readonly ETUnitRange mUnitRange;
        /// <summary>
        /// These are nullable so Parse can tell a limit that was never given from a real one and
        /// swap in the matching double extreme.
        /// </summary>
        private readonly double? mMinValue;
        private readonly double? mMaxValue;

        ///<summary>The unit type for the value</summary> 
        public ETUnit UnitType => mUnitType;

        ///<summary>The unit range for the value</summary> 
        public ETUnitRange UnitRange => mUnitRange;

        ///<summary>Minimum value if Unit Range = SPECIFIED_RANGE</summary>
        public double? MinValue => mMinValue;

        ///<summary>Maximum value if Unit Range = SPECIFIED_RANGE</summary>
        public double? MaxValue => mMaxValue;


        /* ctor to specify unit type only */
        public UnitsAttribute(ETUnit _unitType)
        {
            mUnitType = _unitType;
        }

        /* ctor to do specify unit type and valid unit range */
        public UnitsAttribute(ETUnit _unitType, ETUnitRange _range)
        {
            mUnitType = _unitType;
            mUnitRange = _range;
        }

        /* ctor to do specify unit type, valid unit range and range limits */
        public UnitsAttribute(ETUnit _unitType, ETUnitRange _range, double _min, double _max)
        {
            mUnitType = _unitType;
            mUnitRange = _range;
            mMinValue = _min;
            mMaxValue = _max;
        }
    }


    /* attribute containing format information */
    [System.AttributeUsage(
    System.AttributeTargets.Property,
    Inherited = false,
    AllowMultiple = false)]
    public class FormatAttribute : System.Attribute
    {
        /// <summary>
        /// The format and decimal count are fixed once, in the only constructor.
        /// </summary>
        private readonly ETUnitFormat mFormat;
        private readonly int mDecimals;

        /// <summary>Format to be used for a double</summary> 
        public ETUnitFormat Format => mFormat;

        /// <summary>Number of decimal places to show for a double</summary> 
        public int Decimals => mDecimals;

        /* ctor to specify a format and a number of decimals*/
        public FormatAttribute(ETUnitFormat format, int decimals)
        {
            mFormat = format;
            mDecimals = decimals;
        }
    }

    public static class UnitsExtensions
    {
        /// <summary>
        /// Parse uses Unit.parseRange only when UnitRange is SPECIFIED_RANGE. A missing MinValue or
        /// MaxValue becomes double.MinValue or double.MaxValue, so a range built without limits is
        /// open on that side. Any other range goes to Unit.parse with the range itself.
        /// </summary>
        public static double Parse(this UnitsAttribute units, string val, out string error)
        {
            var result =
                units.UnitRange == ETUnitRange.SPECIFIED_RANGE
                    ? IXRARIX.Core.Units.Unit.parseRange(units.UnitType, val,
                                                     units.MinValue ?? double.MinValue,
                                                     units.MaxValue ?? double.MaxValue)
                    : IXRARIX.Core.Units.Unit.parse(units.UnitType, val, units.UnitRange);

            // The message is read from the static Unit.LastParseMessage once the parse call has
            // returned.
            error = IXRARIX.Core.Units.Unit.LastParseMessage;

            return result;
        }
    }


    /// <summary>
    /// Default, with maximum int.MaxValue and minimum int.MinValue, spans every int value.
    /// </summary>
    public class IntValueRange : System.Attribute
    {
        private static readonly IntValueRange mDefault = new IntValueRange(int.MaxValue, int.MinValue);

        readonly int mMaximumValue;
        readonly int mMinimumValue;

        public static IntValueRange Default => mDefault;
        public int Maximum => mMaximumValue;
        public int Minimum => mMinimumValue;

        /// <summary>
        /// A literal bool as the second argument selects this overload. For example, (10, true)
        /// gives maximum 10 and minimum int.MinValue, while (10, false) gives minimum 10 and
        /// maximum int.MaxValue.
        /// </summary>
        public IntValueRange(int value, bool bIsMax)
        {
            mMaximumValue = bIsMax ? value : int.MaxValue;
            mMinimumValue = bIsMax ? int.MinValue : value;
        }

        public IntValueRange(int maxValue, int minValue)
        {
            // Equal limits fail the assertion, since the maximum must be strictly greater. (5, 5)
            // asserts, while (6, 5) passes.
            Debugging.AssertCondition(maxValue > minValue, "max value must be greater than min value");

            mMaximumValue = maxValue;
            mMinimumValue = minValue;
        }
    }

    /// <summary>
    /// DialogControl, InspectorOnly and StringComboBox carry no data, so only their presence on a
    /// member can convey anything.
    /// </summary>
    public class DialogControl : System.Attribute
    {
    }

    public class InspectorOnly : System.Attribute
    {
    }

    public class StringComboBox : System.Attribute
    {
    }

    public class BooleanTextAttribute : System.Attribute
    {
        /// <summary>
        /// Default supplies the captions "True" and "False".
        /// </summary>
        private static readonly BooleanTextAttribute mDefault = new BooleanTextAttribute("True", "False");
        readonly string mTrueText;
        readonly string mFalseText;

        public static BooleanTextAttribute Default => mDefault;

        public string TrueText => mTrueText;

        public string FalseText => mFalseText;

        public BooleanTextAttribute(string truetext, string falsetext)
        {
            mTrueText = truetext;
            mFalseText = falsetext;
        }
    }
}
