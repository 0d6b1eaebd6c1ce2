using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using IXRARIX.Core.Utility;
using info.lundin.math;

namespace IXRARIX.Core.Units.Support {
/// <summary>
/// The InputParser class provides functionality to read a string value
/// containing units and convert it into a legitimate value.
/// It can interpret our units plus the metric units, with ranges.
/// </summary>
    class InputParser {
        
        private ETUnitError mLastError;
        private string mLastErrorString;

        private UnitStyleCollection mAvailableUnitStyles;
        private UnitMap mUnitMap;

/// <summary>
/// Constructor
/// </summary>
/// <param name="availableUnitStyles">The collection of styles available to the caller.</param>
/// <param name="unitMap">The unit map that this input parser is to operate on.</param>
/// <remarks>Access: Assembly Access Only.</remarks>
/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">
/// Thrown if the availableUnitStyles is null.
/// Thrown if the availableUnitStyles is empty.
/// Thrown if the unitMap is null.
/// </exception>
        internal InputParser( UnitStyleCollection availableUnitStyles, UnitMap unitMap ) {
            Debugging.AssertObject(
                availableUnitStyles, "The unit styles passed to the InputParser constructor were null."
            ); // @EXCEPTION@
            Debugging.AssertCondition(
                availableUnitStyles.UnitStyleList.Count() > 0, "The unit styles passed to the InputParser constructor were empty."
            ); // @EXCEPTION@
            Debugging.AssertObject(
                unitMap, "The unit map passed to the InputParser constructor was null."
            ); // @EXCEPTION@
            this.mAvailableUnitStyles = availableUnitStyles;
            this.mUnitMap = unitMap;
							
            this.mLastError = ETUnitError.NO_UNIT_ERROR;
            this.mLastErrorString = null;
        }
        

/// <summary>
/// This function returns the last error code the parse function encountered.
/// </summary>
/// <returns>The ETUnitError code of the last parse function call, or NO_ERROR
/// if the last call was a success.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal ETUnitError LastError {
            get {
                return mLastError;
            }
        }

/// <summary>
/// Returns the error message of the last parse function call.
/// </summary>
/// <returns>The error string set after the call to Parse.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
        internal string LastErrorString {
            get {
                return mLastErrorString;
            }
        }
        
/// <summary>
/// Parses a string unit and returns a numeric value converted into
/// the units passed in. The type of range checking can be passed in also.
/// </summary>
/// <param name="u">The unit that will be associated with this value.</param>
/// <param name="s">The string that is to be parsed.</param>
/// <param name="r">The type of range checking to perform.</param>
/// <returns>The value double in inch or via the ETUnit argument.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">
/// Thrown if an unknown ETUnit or ETRange is passed in.
/// Thrown if a null string is passed in.
/// </exception>
        internal double Parse( ETUnit u, string s, ETUnitRange r=ETUnitRange.ANY_VALUE ) {
            Debugging.AssertCondition(
                Enum.IsDefined(typeof(ETUnit), u), "Unknow ETUnit was passed to the Parse function."
            ); // @EXCEPTION@
            Debugging.AssertCondition(
                Enum.IsDefined( typeof(ETUnitRange), r ), "Unknow ETUnitRange was passed to the Parse function."
            ); // @EXCEPTION@
            Debugging.AssertObject(
                s, "Null string was passed to the Parse function."
            ); // @EXCEPTION@
            
            double value = 0;
            // Parse resets the error state itself, so LastError and LastErrorString always
            // describe this call only, not a previous one.
            mLastError = ETUnitError.NO_UNIT_ERROR;
            mLastErrorString = "";

            switch (r) {
				default:
        			Debugging.CheckCondition( false ); // @EXCEPTION@
        	        // Unreachable while the enum check above holds; the fallback still parses with
        	        // the widest range so a value is returned if the check is relaxed.
        	        value = ParseRange( u, s, -1e30, 1e30 );
                	break;
			
			case ETUnitRange.ANY_VALUE:
                value = ParseRange(u, s, -1e30, 1e30);
                break;
                
            case ETUnitRange.NOT_ZERO_VALUE:
                 value = ParseRange(u, s, -1e30, 1e30);
                // Zero is tested only after a clean parse, so a parse error is never overwritten;
                // values within 1e-7 of zero count as zero.
                if (mLastError == ETUnitError.NO_UNIT_ERROR && Math.Abs(value) < 1e-7) {
                    mLastError = ETUnitError.LIMIT_UNIT_ERROR;
                    mLastErrorString = "Please enter a non-zero value.";
                }
                break;
                
            case ETUnitRange.NOT_NEGATIVE_VALUE:
                value = ParseRange(u, s, 0, 1e30);
                // ParseRange already wrote a generic range message; this replaces it with a
                // plainer one for the same LIMIT error.
                if (ETUnitError.LIMIT_UNIT_ERROR == mLastError) {
                    mLastErrorString = "Please enter a non-negative value.";
                }
                break;
                
            case ETUnitRange.POSITIVE_VALUE:
                // 1e-30 stands in for an exclusive zero bound, since checkRangeLimits treats both
                // limits as inclusive.
                value = ParseRange(u, s, 1e-30, 1e30);
                if (ETUnitError.LIMIT_UNIT_ERROR == mLastError) {
                    mLastErrorString = "Please enter a positive value.";
                }
                break;
            }
            return value;
        }

/// <summary>
/// Parses a string and returns a numeric value within the given range converted into
/// the unit passed in. The type of range checking can be passed in also.
/// </summary>
/// <param name="u">The unit associated with this value.</param>
/// <param name="s">The string that is to be parsed.</param>
/// <param name="lower">The lower limit on the range check.</param>
/// <param name="upper">The higher limit on the range check.</param>
/// <returns>The converted numeric value.</returns>
/// <remarks>Access: Assembly Access Only.</remarks>
/// <exception cref="IXRARIX.Core.Utility.IXRARIXException">
/// Thrown if an unknown ETUnit or ranges are passed in.
/// Thrown if a null string is passed in.
/// </exception>
        internal double ParseRange( ETUnit u, string s, double lower, double upper ) {
            Debugging.AssertCondition(
                Enum.IsDefined(typeof(ETUnit), u), "Unknown ETUnit was passed to the ParseRange function."
            ); // @EXCEPTION@
            Debugging.AssertObject( s, "Null string was passed to the ParseRange function." ); // EXCEPTION
            Debugging.AssertCondition(
                lower < upper, "Backwards limits were passed to the ParseRange function."
            ); // @EXCEPTION@
            double value = 0;

            try {
                // Error state is reset here too, because ParseRange can be called directly without
                // going through Parse.
                mLastError = ETUnitError.NO_UNIT_ERROR; mLastErrorString = "";
                
                bool parsed = false;
                // First try to parse it as a value or equation followed by units.
                parsed = parseFeetInchesFraction(u, s, ref value);
                if (!parsed) {
	                parsed = parseValueOrEquationWithUnit( u, s, ref value );
	                // A unit was matched but the text before it was bad; return at once so the
	                // unitless attempt does not replace the more specific message.
	                if (mLastError != ETUnitError.NO_UNIT_ERROR) return value;
    	            if (!parsed) {
        	            // Try to parse it as a standalone value or equation without units.
            	        parsed = parseValueOrEquationOnly(u, s, ref value);
                	    if (mLastError != ETUnitError.NO_UNIT_ERROR) return value;
	                }
                }
                
                // Reaching here means one of the three parsers succeeded, since each failure path
                // above either returns or sets an error.
                Debugging.CheckCondition( parsed ); // @EXCEPTION@
                
                checkRangeLimits(u, value, lower, upper);
	        } catch ( IXRARIX.Core.Utility.IXRARIXException ) {
                // Any assertion thrown by the helpers or the unit map becomes a LABEL error with
                // value 0, so callers only need to check LastError.
                mLastError = ETUnitError.LABEL_UNIT_ERROR;
                mLastErrorString = "Unable to parse input.";
                value = 0;
		}
		return value;
        }
        

/// <summary>
/// Parse a string of the form value {whitespace} units.
/// </summary>
/// <param name="u">The unit that is to be looked for in the string.</param>
/// <param name="s">The input string to be parsed.</param>
/// <param name="v">The comverted value returned.</param>
/// <returns>A boolean representing whether the string was in the correct format.</returns>
/// <remarks>Access: Private Access Only.</remarks>
        private bool parseValueOrEquationWithUnit( ETUnit u, string s, ref double v ) {
            string tempValueString = "";
            QuantityUnit tempQU = null;
            bool isNumberType = false;
            bool isFormulaType = false;
            bool foundUnit = false;

            // Unitless values have no suffix to strip, so the whole string must be a number or
            // formula.
            if (u == ETUnit.UNITLESS_UNIT) {
                 tempValueString = s;

                isNumberType = stringIsNumberFormat(tempValueString);
                if (!isNumberType) {
                	isFormulaType = stringIsFormulaFormat(tempValueString,ref v);
                } // EndIf either number or formula was found.

                if (tempValueString.Length < 1 || (!isNumberType && !isFormulaType)) {
                    mLastError = ETUnitError.VALUE_UNIT_ERROR;
                    mLastErrorString = "No value found, please enter a number.";
                } else {
                    // A formula already set v, but TryParse overwrites it; for a formula like
                    // "2*3" TryParse fails and the method returns false, so the unitless fallback
                    // evaluates it again.
                    if (Double.TryParse(s, out v)) {
                        foundUnit = true;
                    }
                }
            } else {
                IEnumerable<QuantityUnit> physQuantList = this.mUnitMap.QuantityUnits(u);
                foreach (QuantityUnit tempUnit in physQuantList) {
                    string unitString = tempUnit.SpecificUnit;
                    int tempIndex = s.Length - unitString.Length;
                    // The suffix test takes exactly the last unitString.Length characters,
                    // case-insensitive; tempIndex > 0 requires at least one character before the
                    // unit. Units are tried in map order and the first match wins, so a unit that
                    // ends another (e.g. "m" in "mm") must not come before it.
                    if (tempIndex > 0 && s.Substring(tempIndex).ToUpper().Contains(unitString.ToUpper())) {
                        tempQU = tempUnit;
                        foundUnit = true;

                        int unitStrLength = s.Length - unitString.Length;
                        tempValueString = s.Substring(0, unitStrLength);
                        // String.Trim returns a new string, so this line leaves tempValueString
                        // unchanged; trailing spaces before the unit stay in the value text.
                        tempValueString.Trim();
                        isNumberType = stringIsNumberFormat(tempValueString);
                        if (!isNumberType) {
                        	isFormulaType = stringIsFormulaFormat(tempValueString, ref v);
                        }
                        break;
                    }
                }
                
                if (foundUnit) {
                	Debugging.AssertObject( tempQU, "quantityUnit was never set, and needed to before calculating the internal value." ); // @EXCEPTION@
                	
                     if (tempValueString.Length < 1 || (!isFormulaType && !isNumberType)) {
	                    mLastError = ETUnitError.VALUE_UNIT_ERROR;
	                    mLastErrorString = "Unrecognized expression or value, please check.";
	                } else if (isFormulaType) {
	                    // The formula result is in the typed unit; InternalValue converts it using
	                    // the matched QuantityUnit.
	                    v = this.mUnitMap.InternalValue(tempQU, v);
	                } else { // It's a number
	                	if (!double.TryParse( tempValueString, out v)) {
	                	    mLastError = ETUnitError.VALUE_UNIT_ERROR;
	                	    mLastErrorString = "Unrecognized expression or value, please check.";
	                	}
	                	v = this.mUnitMap.InternalValue(tempQU, v);
	                }
                }
            }
            return foundUnit;
        }


/// <summary>
/// Attempts to see if the string is in feet-inch-fraction format:
/// [["  ]-][ftNft]["  ]["  "][inNin][n[/m]in] where brackets indicate optional syntax elements
/// and all characters that are not in brackets are tokens.  "zft" means one or more digits followed by
/// the string "ft".  "n[/m]in" means n/m followed by the string "in", and where n/m evaluates to
/// a fraction with a denominator that is a power of two.
/// </summary>
/// <param name="u">The unit that is to be looked for in the string.</param>
/// <param name="s">The input string to be parsed.</param>
/// <param name="v">The comverted value returned.</param>
/// <returns>A boolean representing whether the string was in the correct format.</returns>
/// <remarks>Access: Private Access Only.</remarks>
       private bool parseFeetInchesFraction(ETUnit u, string s, ref double v) {
       	bool bIsFFI = false;
       	// Relies on the ETUnit order: every member from LENGTH_SMALL_UNIT through LENGTH_LARGE_UNIT
       	// is taken as a length that feet-inch-fraction text can express.
       	if (u >= ETUnit.LENGTH_SMALL_UNIT && u <= ETUnit.LENGTH_LARGE_UNIT) {
       		bIsFFI = FeetInchesFraction.Instance.Parse(s,ref v);
       	}
       	return bIsFFI;
       }
        

/// <summary>
/// Parse a string of the form value only with no units.
/// </summary>
/// <param name="u">The unit that is to be looked for in the string.</param>
/// <param name="s">The input string to be parsed.</param>
/// <param name="v">The converted value returned.</param>
/// <returns>A boolean representing whether the string was in the correct format.</returns>
/// <remarks>Access: Private Access Only.</remarks>
        private bool parseValueOrEquationOnly( ETUnit u, string s, ref double v ) {
            bool foundUnit = false;
            bool isFormulaType = stringIsFormulaFormat(s,ref v);

            if (stringIsNumberFormat(s) || isFormulaType) {
                if (!isFormulaType) {
                	if (!double.TryParse( s, out v )) {
                	    mLastError = ETUnitError.VALUE_UNIT_ERROR;
                	    mLastErrorString = "No value found, please enter a number.";
                	    return false;
                	}
                }
                // With no unit typed, the value is read in the unit of the current display style,
                // then converted to internal units.
                v = mAvailableUnitStyles.CurrentStyle.InternalValue(u, v);
                foundUnit = true;
            } else {
                mLastError = ETUnitError.LABEL_UNIT_ERROR;
                mLastErrorString = "Please use one of these units: { ";
                int counter = 0;
                // The message lists every accepted suffix for u, e.g. "Please use one of these
                // units: { in, ft }".
                foreach (QuantityUnit quantityU in this.mUnitMap.QuantityUnits(u)) {
                    string unitString = quantityU.SpecificUnit;
                    if (counter > 0) mLastErrorString += ", ";
                    mLastErrorString += unitString;
                    counter++;
                }
                mLastErrorString += " }";
            }

            return foundUnit;
        }
        
/// <summary>
/// Checks the bounds checking on range types. Sets the error values
/// appropriately.
/// </summary>
/// <param name="u">The unit to perform the check for.</param>
/// <param name="value">The value to check in internal units.</param>
/// <param name="lower">The lower limit for the range check.</param>
/// <param name="upper">The upper limit for the range check.</param>
/// <remarks>
/// All units in the function are as internal values.
/// Exceptions: None.
/// Access: Private Access Only.
/// </remarks>
        private void checkRangeLimits(ETUnit u, double value, double lower, double upper) {
            // Both limits are inclusive: value equal to lower or upper passes.
            if (value < lower) {
                mLastError = ETUnitError.LIMIT_UNIT_ERROR;
            }
            if (value > upper) {
                mLastError = ETUnitError.LIMIT_UNIT_ERROR;
            }
            if (mLastError == ETUnitError.LIMIT_UNIT_ERROR) {
                // Limits are converted back to display units so the message matches what the user
                // typed in.
                double displayLow = mAvailableUnitStyles.CurrentStyle.DisplayValue(u, lower);
                double displayHigh = mAvailableUnitStyles.CurrentStyle.DisplayValue(u, upper);
                string unitName = mAvailableUnitStyles.CurrentStyle.UnitName(u);
                if (u != ETUnit.UNITLESS_UNIT) mLastErrorString = string.Format("Please enter a value within ({0:g} to {1:g} {2})", displayLow, displayHigh, unitName);
                else mLastErrorString = string.Format("Please enter a value within ({0:g} to {1:g})", displayLow, displayHigh);
            }
        }
        
/// <summary>
/// Checks the string its sent to verify it is of correct
/// number format (negative or positive with no unit type.
/// </summary>
/// <param name="s">The string to check the format.</param>
/// <returns>A bool of whether the string was in number format or not.</returns>
/// <remarks>Access: Private Access Only.</remarks>
        private bool stringIsNumberFormat(string s) {
            // 'e' and 'E' are left out so exponent forms like 1e5 pass, and '/' and '*' are listed
            // so fractions and products go to the formula parser.
            string specialChars = "abcdfghijklmnopqrstuvwxyzABCDFGHIJKLMNOPQRSTUVWXYZ,?!@#$%`;:,<>*/^"; // @NOTE@ Includes ^ for powers of units.
            if (-1 == s.IndexOfAny(specialChars.ToCharArray())) {
                // At most one '-' and one '+' are allowed, and only at index 0; a sign inside, as
                // in "1e-5", makes this return false.
                if (s.Length - s.Replace("-", "").Length > 1) {
                    return false;
                }
                if (s.Length - s.Replace("+", "").Length > 1) {
                    return false;
                }
                if (s.IndexOf("+") > 0 || s.IndexOf("-") > 0) {
                    return false;
                }
                return true;
            } // EndIf no special characters found.
            return false;
        } // EndFunction.
        
/// <summary>
/// This function removes the 'PI' term from the string, as it is parsed.
/// </summary>
/// <param name="s">The string to remove from</param>
/// <remarks>Access: Private Access Only.</remarks>
         private void stringRemovePI(ref string s) {
            // Pi is inserted as fixed-point text with 11 decimals, so formulas see about
            // 3.14159265359, not full double precision. The text uses the current culture's
            // decimal separator.
            string PIString = Math.PI.ToString("F11");
            s = Regex.Replace(s, "(?<=[0-9])(PI|pi|Pi)", "*$1");
            if (s.IndexOf("PI") >= 0) {
                // Only the three spellings PI, pi and Pi are replaced; "pI" is left for the
                // expression parser.
                s = s.Replace("PI", PIString);
            }
            if (s.IndexOf("pi") >= 0) {
                s = s.Replace("pi", PIString);
            }
            if (s.IndexOf("Pi") >= 0) {
                s = s.Replace("Pi", PIString);
            }
        }
/// <summary>
/// This function takes a string and connects it to the
/// ExpressionParser for parsing
/// </summary>
/// <param name="s">The string to remove from.</param>
/// <param name="v">The double to output to.</param>
/// <returns>Whether the string was in the correct format.</returns>
/// <remarks>Access: Private Access Only.</remarks>
        private bool stringIsFormulaFormat( string s, ref double v ) {
            string modifiedString = s;
            modifiedString.Trim();

            stringRemovePI(ref modifiedString);

            bool returnBool = true;
            double tempValue = 0;
            ExpressionParser ep = new ExpressionParser();

            try {
                tempValue = ep.Parse(modifiedString);
            } catch (Exception) {
                returnBool = false;
            }

            if (returnBool) {
                v = tempValue;
                return true;
            }
            return false;
        }
    } // EndClass InputParser.
} // EndNameSpace IXRARIX.Core.Units.Support
