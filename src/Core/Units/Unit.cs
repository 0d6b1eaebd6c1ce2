using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units.Support;

namespace IXRARIX.Core.Units
{
    /// <summary>
    /// This is the public API for this namespace.
    /// </summary>
    public static class Unit
    {
        /// <summary>
        /// Stays null until InitializeUnitsStystem runs, and is replaced wholesale by
        /// ReplaceStyles. Every member that reads it depends on initialization having happened
        /// first.
        /// </summary>
        internal static UnitStyleCollection mAvailableUnitStyles;
        internal static UnitMap mUnitMap;

        /// <summary>
        /// Built only when no loaded data file reports ProgramNeedsToClose. After a fatal load
        /// error it stays null, so parse calls and LastParseError will throw even though
        /// SystemIsInitialized is true.
        /// </summary>
        private static InputParser mInputParser;

        private static bool mDisplayFeetInches;
        private static bool mSystemIsInitialized = false;

        /// <summary>
        /// Before you use any of the Unit methods you must call this method to initialise the Units system
        /// </summary>
        public static List<DataFileError> InitializeUnitsStystem()
        {
            //this won't remove old stuff.
            mSystemIsInitialized = true;
            // Each loader's report is added even when it is null, and the nulls are filtered out
            // on return. An empty list therefore means no data file raised any error.
            var errors = new List<DataFileError>();
            mUnitMap = new UnitMap();
            errors.Add(mUnitMap.ErrorReport);

            // check if this is error state and we need to quit!
            if (mUnitMap.ErrorReport == null || !mUnitMap.ErrorReport.ProgramNeedsToClose)
            {
                // The style collection reads its conversion data from the unit map, so the map has
                // to be loaded and free of fatal errors before this point.
                mAvailableUnitStyles = new UnitStyleCollection(mUnitMap);
                errors.Add(mAvailableUnitStyles.UserErrorReport);
                errors.Add(mAvailableUnitStyles.IXRARIXErrorReport);

                // check if this is error state and we need to quit!
                if (mAvailableUnitStyles.UserErrorReport == null
                    || !mAvailableUnitStyles.UserErrorReport.ProgramNeedsToClose)
                {
                    // just check both, there may be a polite error that the user data needs to be generated
                    if (mAvailableUnitStyles.IXRARIXErrorReport == null
                        || !mAvailableUnitStyles.IXRARIXErrorReport.ProgramNeedsToClose)
                    {
                        // The parser takes the styles and map built above, which is why it is the
                        // last step and is skipped when either style report is fatal.
                        mInputParser = new InputParser(mAvailableUnitStyles, mUnitMap);
                    }
                }
            }
            // Only non-null reports are returned. A non-fatal report can appear here even though
            // the whole system finished initializing.
            return errors.Where(e => e != null).ToList();
        }

        /// <summary>
        /// A public way of checking if the unit system has been initialized.
        /// </summary>
        public static bool SystemIsInitialized => mSystemIsInitialized;

        /// <summary>
        /// This sets the string for the style of units to be used for displaying, and parsing user entered values.
        /// </summary>
        public static string UnitStyle
        {
            get
            {
                // Asserts only that initialization was called, not that it succeeded. A fatal map
                // error leaves mAvailableUnitStyles null, and the next line would then throw.
                Debugging.CheckCondition(mSystemIsInitialized);
                return mAvailableUnitStyles.CurrentStyle.StyleName;
            }
            set
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                mAvailableUnitStyles.SetCurrentStyle(value);
            }
        }

        /// <summary>
        /// This is how you find out what the available unit styles are.  Start by getting the names of the available
        /// styles.  Then you can pick one and set the active style.
        /// </summary>
        public static IEnumerable<string> UnitStyleNames
        {
            get
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                return mAvailableUnitStyles.UnitStyleNames;
            }
        }

        /// <summary>
        /// With this you can store any value you need to internally in the program in the current style,
        /// by putting in the ETUnit value the quantity it should be in (for example Length_Large_Unit).
        /// </summary>
        /// <param name="u"><see cref="IXRARIX.Core.Units.ETUnit"></see>Use one of the ETUnits.</param>
        /// <param name="a">This is a value that is in the currently chosen unit style.</param>
        /// <returns></returns>
        public static double ToInternal(ETUnit u, double a)
        {
            // There is no initialization check here, unlike the neighbouring members. Calling this
            // before InitializeUnitsStystem throws on the null collection.
            return mAvailableUnitStyles.CurrentStyle.InternalValue(u, a);
        }

        /// <summary>
        /// This takes the internal value, converts it to the local unit style chosen and returns a string for you display.
        /// </summary>
        /// <param name="unit"><see cref="IXRARIX.Core.Units.ETUnit"></see>Use one of the available ETUnits.</param>
        /// <param name="value">This is the value to be shown.  It should have been placed into the correct unit by calling this.ToInternal().</param>
        /// <param name="format"><see cref="ETUnitFormat"></see>Use one of the formatting options, and NICE_UNIT for nicely formatted as we generally do.</param>
        /// <param name="decimals">Use the value passed via this property, unless it is less than zero, in which case the Prefereeces will be used.
        /// Default value is -1, so if you leave this out it will use the current <see cref="DisplayDecimalPlaces"/>.</param>
        /// <param name="showU"><see cref="ETShowUnit"></see>Use this value to show or not show the unit.</param>
        /// <returns></returns>
        public static string show(ETUnit unit, double value, ETUnitFormat format = ETUnitFormat.NICE_UNIT, int decimals = -1, ETShowUnit showU = ETShowUnit.NO_UNIT)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            string r = string.Empty;
            // Magnitudes above 1e30 are clamped with their sign kept, so 5e40 becomes 1e30 and
            // -5e40 becomes -1e30. This keeps later formatting and Pow comparisons finite.
            if (System.Math.Abs(value) > 1.0e30)
            {
                value = System.Math.Sign(value) * 1.0e30;
            }
            double temp = mAvailableUnitStyles.CurrentStyle.DisplayValue(unit, value);
            if (decimals < 0)
            {
                // A negative value means "use the global setting". Values above MaxDecimals are
                // capped to 7 so the F and E format strings stay within the range the display
                // supports.
                decimals = DisplayPrecision.DecimalPlaces;
            }
            if (decimals > DisplayPrecision.MaxDecimals)
            {
                decimals = DisplayPrecision.MaxDecimals;
            }
            // These two values bound the plain-display window for the small-magnitude quantities.
            // With decimals = 4, recip is 1e-5 and recip2 is 1e5, and anything outside that range
            // is switched to scientific.
            double recip = System.Math.Pow(10, -(decimals + 1));
            double recip2 = System.Math.Pow(10, (decimals + 1));
            double absTemp = System.Math.Abs(temp);
            // these quantities have such small values that we must usually use scientific notation to display them
            if (unit == ETUnit.STEEL_X2_UNIT || unit == ETUnit.THERMAL_COEFFICIENT_UNIT || unit == ETUnit.WARPING_CONSTANT_UNIT || unit == ETUnit.PRESSURE_UNIT)
            {
                if (absTemp < recip || absTemp > recip2)
                {
                    format = ETUnitFormat.SCIENTIFIC_UNIT;
                }
            }
            else if (ETUnitFormat.NICE_UNIT == format && 0 == string.Compare("0", DisplayPrecision.Nice(temp)))
            {
                // This compares the raw value against recip, not the converted one. For example
                // 3e-7 with decimals = 4 has Nice() give "0" but is above 1e-5 only if the value
                // is larger, so tiny values that really are zero stay as "0".
                if (System.Math.Abs(value) > recip)
                {
                    // this forces scientific display if it otherwise might display 0 instead.
                    format = ETUnitFormat.SCIENTIFIC_UNIT;
                    decimals = 2;
                }
            }
            // The feet-inches display takes the raw internal value and ignores format and
            // decimals. Relational comparison relies on every length quantity lying between
            // LENGTH_SMALL_UNIT and LENGTH_LARGE_UNIT in the enum order.
            if (DisplayFeetInches16ths && unit >= ETUnit.LENGTH_SMALL_UNIT && unit <= ETUnit.LENGTH_LARGE_UNIT)
            {
                r = FeetInchesFraction.Display(value);
            }
            else
            {
                switch (format)
                {
                    case ETUnitFormat.NICE_UNIT:
                        r = DisplayPrecision.NiceWithDecimals(temp, decimals);
                        break;
                    case ETUnitFormat.FIXED_UNIT:
                        r = temp.ToString("F" + decimals.ToString());
                        break;
                    case ETUnitFormat.SCIENTIFIC_UNIT:
                        r = temp.ToString("E" + decimals.ToString());
                        // If the E-format result contains no nonzero digit (for example
                        // "0.00E+000"), it falls back to fixed notation so a true zero doesn't
                        // read as exponent noise.
                        if (r.IndexOfAny(Convert.ToString("123456789").ToCharArray()) == -1)
                        {
                            r = temp.ToString("F" + decimals.ToString());
                        }
                        break;
                    default:
                        break;
                }
            }
            // No unit suffix is added to feet-inches lengths, because FeetInchesFraction.Display
            // output is already unit-bearing text.
            if (unit != ETUnit.UNITLESS_UNIT && ETShowUnit.SHOW_UNIT == showU && !(DisplayFeetInches16ths && unit >= ETUnit.LENGTH_SMALL_UNIT && unit <= ETUnit.LENGTH_LARGE_UNIT))
            {
                r = r + " " + showUnit(unit);
            }
            return r;
        }

        /// <summary>
        /// Retrieves the unit name in the current unit style from the ETUnit value
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static string showUnit(this ETUnit u)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            return mAvailableUnitStyles.CurrentStyle.UnitName(u);
        }

        /// <summary>
        /// This method will convert the given value stored in ETUnit to the current local unit value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static double ConvertToCurrent(double value, ETUnit unit)
        {
            return mAvailableUnitStyles.CurrentStyle.DisplayValue(unit, value);
        }

        /// <summary>
        /// Warning, this is kind of a hack only where we display a 1/itomlinarea value as if it's 1/(global display unit)area
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string showLinearArea(double value, bool displayUnits = true)
        {
            // The display converts from the area-per-length quantity by dividing the small-area
            // factor by the large-length factor, then formats it as unitless so that show() does
            // no further conversion.
            string r = show(ETUnit.UNITLESS_UNIT, value * unitFactor(ETUnit.AREA_SMALL_UNIT) / unitFactor(ETUnit.LENGTH_LARGE_UNIT),
                ETUnitFormat.FIXED_UNIT, DisplayDecimalPlaces);
            // should be 0.8mm2/mm = 800, 0.8/(1in2 = 645.16mm2)/(in)  = 1.0635
            if (!displayUnits)
            {
                return r;
            }
            return r + " " + showUnit(ETUnit.AREA_SMALL_UNIT) + "/" + showUnit(ETUnit.LENGTH_LARGE_UNIT);
        }

        /// <summary>
        /// This returns the value of the conversion factor, so that if you are working in internal units and need to show them in terms
        /// of a factor of the current unit style, you can.  
        /// 
        /// Note that internal - conversionFactor).../(current unit display name) is the display number.
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static double unitFactor(ETUnit u)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            // Single throws if the current style has no entry, or more than one entry, for this
            // quantity. Each style must therefore define exactly one unit per ETUnit.
            return mAvailableUnitStyles.CurrentStyle.StyleQuantityUnits.Single(unit => unit.Quantity == u).ConversionValue;
        }

        /// <summary>
        /// This is an override method mostly used in testing, it allows you to enter a specific unit name.
        /// For example if you were to call unitFactor with ETUnit.Length_Large_Unit, this
        /// would return the same value as Convert.MMtoCurrentDistance(1.0, true);
        /// However if you call this method as such:
        /// double factor = Unit.unitFactor(ETUnit.Length_Large_Unit, "cm"),
        /// you will get back a value of 100 equivalent to 100cm = 1m.
        /// </summary>
        /// <param name="u"></param>
        /// <param name="particularUnit"></param>
        /// <returns></returns>
        public static double unitFactor(ETUnit u, string particularUnit)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            // Returns -1 as a sentinel when the unit name is not an option for this quantity.
            // Callers must check for a negative result before using it as a factor.
            var result = -1.0;
            if (mUnitMap.UnitOptionNames(u).Contains(particularUnit))
            {
                result = mUnitMap.ConversionValue(u, particularUnit);
            }
            return result;
        }

        /// <summary>
        /// This is a method mostly for debugging, which gives the available options for shown units for a given ETUnit.
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static IEnumerable<string> unitOptionNames(ETUnit u)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            return mUnitMap.UnitOptionNames(u);
        }

        /// <summary>
        /// This is a handy way to display a double with some unit, using the defaults for others.
        /// 
        /// You can add this to any double as a short hand to print it out with a bare minimum of fuss,
        /// like the internal value is: 0.0048778.ShowWithUnit(ETUnit.SteelStrengthUnit);
        /// </summary>
        /// <param name="d"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string ShowWithUnit(this double d, ETUnit unit)
        {
            return show(unit, d, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
        }

        public static string ShowNoUnit(this double d, ETUnit unit)
        {
            return show(unit, d, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
        }

        /// <summary>
        /// This method is useful for generating strings of a specific size for printing.
        /// </summary>
        /// <param name="unit">The quantity being displayed.</param>
        /// <param name="value"></param>
        /// <param name="width">Width in characters.</param>
        /// <param name="format">Has noting to do with padding, unit format being displayed, nice, fixed or scientific.</param>
        /// <param name="decimals"></param>
        /// <param name="showU"></param>
        /// <returns></returns>
        public static string report(ETUnit unit, double value, int width = 0, ETUnitFormat format = ETUnitFormat.FIXED_UNIT, int decimals = -1, ETShowUnit showU = ETShowUnit.NO_UNIT)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            if (decimals < 0)
            {
                decimals = DisplayPrecision.DecimalPlaces;
            }
            if (decimals > DisplayPrecision.MaxDecimals)
            {
                decimals = DisplayPrecision.MaxDecimals;
            }
            string s = string.Empty;
            // Values at or beyond ±1e30 return a fixed marker, padded to the requested width,
            // before any formatting. The marker text reads 1.0E20 even though the threshold is
            // 1e30.
            if (value >= 1e30)
            {
                s = ">1.0E20".PadLeft(width);
                return s;
            }
            if (value <= -1e30)
            {
                s = "<-1.0E20".PadLeft(width);
                return s;
            }
            if (decimals < 0)
            {
                decimals = DisplayPrecision.DecimalPlaces;
            }
            if (decimals > DisplayPrecision.MaxDecimals)
            {
                decimals = DisplayPrecision.MaxDecimals;
            }
            bool trimLeadingSpace = false;
            // A width of 0 (the default) means "no fixed width". Padding still happens at 50
            // characters, then the leading spaces are stripped again at the end.
            if (width < 1)
            {
                trimLeadingSpace = true;
            }
            if (width < 2)
            {
                width = 50;
            }
            s = show(unit, value, format, decimals, showU);
            while (s.Length < width)
            {
                s = " " + s;
            }
            // Only reachable when the text is wider than the width, because shorter text was
            // already padded. Truncation is kept only if the cut text parses to within 1e-5 of the
            // full text. For example, "123.4567" cut to "123.45" differs by 0.0067, so the full
            // string is kept instead.
            if (s.Length > width && width > 0)
            {
                var unTouchedValue = 0.0;
                double.TryParse(s, out unTouchedValue);
                var truncated = s.Substring(0, width);
                // The sentinel keeps the comparison failing if TryParse leaves an odd value.
                // TryParse does write 0 on failure, though, so two unparseable strings compare as
                // equal.
                var untouchedTruncated = -1.123e83;
                double.TryParse(truncated, out untouchedTruncated);
                if (System.Math.Abs(unTouchedValue - untouchedTruncated) < 1e-5)
                {
                    s = truncated;
                }
            }

            if (trimLeadingSpace)
            {
                s = s.TrimStart(' ');
            }
            return s;
        }

        public static ETUnitError LastParseError
        {
            get
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                return mInputParser.LastError;
            }
        }

        public static string LastParseMessage
        {
            get
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                return mInputParser.LastErrorString;
            }
        }

        /// <summary>
        /// This method will accept user input as a string and then try to convert it to an internal value. You will get back whatever it has decided the value is and may want to check CheckParseError to and see if everything has gone successfully, because I don't feel like going back to throwing InvalidCastExceptions.
        /// </summary>
        /// <param name="_u"></param>
        /// <param name="_s"></param>
        /// <param name="_e"></param>
        /// <param name="_r"></param>
        /// <returns></returns>
        public static double parse(ETUnit _u, string _s, ref ETUnitError _e, ETUnitRange _r = ETUnitRange.ANY_VALUE)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            // This overload copies LastError into _e. Overloads without the ref parameter leave
            // the error readable only through LastParseError afterwards.
            var result = mInputParser.Parse(_u, _s, _r);
            _e = mInputParser.LastError;
            return result;
        }

        public static double parse(ETUnit _u, string _s, ETUnitRange _r = ETUnitRange.ANY_VALUE )
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            var result = mInputParser.Parse(_u, _s, _r);
            return result;
        }

        public static double parseRange(ETUnit _u, string _s, double _lower, double _upper, ref ETUnitError _e)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            var result = mInputParser.ParseRange(_u, _s, _lower, _upper);
            _e = mInputParser.LastError;
            return result;
        }

        public static double parseRange(ETUnit _u, string _s, double _lower, double _upper)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            var result = mInputParser.ParseRange(_u, _s, _lower, _upper);
            return result;
        }

        /// <summary>
        /// Paramterers as ordered in the grid code
        /// </summary>
        /// <param name="_u"></param>
        /// <param name="s"></param>
        /// <param name="pErrorOut"></param>
        /// <param name="_r"></param>
        /// <returns></returns>
        public static double grid_parse(ETUnit _u, string s, ref ETUnitError pErrorOut, ETUnitRange _r)
        {
            Debugging.CheckCondition(mSystemIsInitialized);
            var result = mInputParser.Parse(_u, s, _r);
            pErrorOut = mInputParser.LastError;
            return result;
        }

        // Checks if a string is a unit (could be moved to a string extension method file somewhere.
        public static bool isAUnit(string s, bool useCurrentUnitsOnly = true)
        {
            s = s.ToLower();
            var units = Enum.GetValues(typeof(ETUnit)).Cast<ETUnit>();
            foreach (var u in units)
            {
                // Compares case-insensitively against the current style's name for every quantity.
                // With useCurrentUnitsOnly false, it also checks every named option in the unit
                // map.
                if (showUnit(u).ToLower() == s)
                {
                    return true;
                }
                else
                {
                    if (!useCurrentUnitsOnly)
                    {
                        var qus = mUnitMap.QuantityUnits(u);
                        foreach (var q in qus)
                        {
                            if (q.SpecificUnit != null && q.SpecificUnit.ToLower() == s)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        // What's weird here is we stored the internal values in the UnitStyle list
        // in this implementation we'll just assume that the style list is the complete
        // set of new defaults.
        internal static void ReplaceStyles(IEnumerable<UnitStyle> unitStyles, string styleName)
        {
            // so we'll clear out the old, write out
            // add in the new
            mAvailableUnitStyles.ClearStyles();
            foreach (var style in unitStyles)
            {
                mAvailableUnitStyles.AddStyle(style);
            }
            // The styles are written out before the current style is reselected. styleName must
            // therefore exist in the new set, and the parser is rebuilt afterwards so it sees the
            // new styles.
            mAvailableUnitStyles.WriteToXML(false);

            UnitStyle = styleName;

            mInputParser = new InputParser(mAvailableUnitStyles, mUnitMap);
        }

        public static bool DisplayFeetInches16ths
        {
            get
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                return mDisplayFeetInches;
            }
            set
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                mDisplayFeetInches = value;
            }
        }

        /// <summary>
        /// How many digits after the decimal point are displayed.
        /// </summary>
        public static int DisplayDecimalPlaces
        {
            get
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                return DisplayPrecision.DecimalPlaces;
            }
            set
            {
                Debugging.CheckCondition(mSystemIsInitialized);
                DisplayPrecision.DecimalPlaces = value;
            }
        }

        public static void IncrementDecimals(bool down, bool extreme)
        {
            if (down)
            {
                if (extreme)
                {
                    Unit.DisplayDecimalPlaces = 0;
                }
                else
                {
                    Unit.DisplayDecimalPlaces--;
                }
            }
            else
            {
                if (extreme)
                {
                    // Setting -1 is outside 0..MaxDecimals, and the DecimalPlaces setter maps any
                    // value ≤ 0 outside that range to MaxDecimals. That is how "extreme up" jumps
                    // to 7.
                    Unit.DisplayDecimalPlaces = -1;
                }
                else
                {
                    // Going past 7 becomes 0 in the setter, and going below 0 becomes 7. The
                    // result is that stepping wraps around the 0..7 cycle described in
                    // PrecisionTooltip.
                    Unit.DisplayDecimalPlaces++;
                }
            }
        }

        internal static string PhysicalQuantityName(ETUnit u)
        {
            // Turns the enum name into words. For example, LENGTH_LARGE_UNIT becomes "Length
            // Large": the "unit" token is blanked, the joined text is trimmed, and single-letter
            // tokens are left lowercase.
            var result = Enum.GetName(typeof(ETUnit), u).ToLowerInvariant();
            var splitStrings = result.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i=splitStrings.Length-1; i>=0; i--)
            {
                if (splitStrings[i] == "unit")
                {
                    splitStrings[i]=string.Empty;
                }
                else if (splitStrings[i].Length>1)
                {
                    splitStrings[i] = char.ToUpper(splitStrings[i][0]).ToString() + splitStrings[i].Substring(1);
                }
            }
            result = string.Join(" ", splitStrings);
            return result.Trim();
        }
        public static List<DataFileError> InitializeUnitsStystem(Stream s, Stream sStyle)
        {
            //this won't remove old stuff.
            mSystemIsInitialized = true;
            var errors = new List<DataFileError>();
            mUnitMap = new UnitMap(s);
            errors.Add(mUnitMap.ErrorReport);

            // check if this is error state and we need to quit!
            if (mUnitMap.ErrorReport == null || !mUnitMap.ErrorReport.ProgramNeedsToClose)
            {
                mAvailableUnitStyles = new UnitStyleCollection(mUnitMap, sStyle);
                errors.Add(mAvailableUnitStyles.UserErrorReport);
                errors.Add(mAvailableUnitStyles.IXRARIXErrorReport);

                // check if this is error state and we need to quit!
                if (mAvailableUnitStyles.UserErrorReport == null
                    || !mAvailableUnitStyles.UserErrorReport.ProgramNeedsToClose)
                {
                    // just check both, there may be a polite error that the user data needs to be generated
                    if (mAvailableUnitStyles.IXRARIXErrorReport == null
                        || !mAvailableUnitStyles.IXRARIXErrorReport.ProgramNeedsToClose)
                    {
                        mInputParser = new InputParser(mAvailableUnitStyles, mUnitMap);
                    }
                }
            }
            return errors.Where(e => e != null).ToList();
        }
    }
}
