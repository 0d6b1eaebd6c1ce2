using System;
using System.Collections.Generic;

namespace IXRARIX.Core.Units.Support
{
    // builds up the number format strings
    // for displaying values

    public static class MetricUtility
    {
        // this should only get used in displaying numbers
        // not for any internal calculations!
        public static double ToMPa(this double ksi)
        {
            // These factors are for display conversions only. 1 ksi = 6.89475729 MPa, 1 in = 25.4
            // mm and 1 kip = 4448.22162 N.
            return ksi * 6.89475729;
        }
        
        public static double ToKSI(this double mpa)
        {
            return mpa / 6.89475729;
        }

        public static double ToMM(this double inches)
        {
            return 25.4 * inches;
        }

        public static double ToInches(this double mm)
        {
            return mm / 25.4;
        }

        public static double ToNewtons(this double kips)
        {
            return kips * 4448.22162;
        }

        public static double ToKips(this double newtons)
        {
            return newtons / 4448.22162;
        }

        public static double ToMM2(this double inches2)
        {
            return Math.Pow(25.4, 2) * inches2;
        }

        public static double ToInches2(this double mm2)
        {
            return mm2 / Math.Pow(25.4, 2);
        }
        
        public static double ToKipInches(this double Nmm)
        {
            // Converts N·mm to kip·in by dividing by the force factor and by 25.4. For example,
            // 112984.8 N·mm gives about 1 kip·in.
            return (Nmm / 4448.22162) / 25.4;
        }

        public static double ToKipPerInch(this double NPerMM)
        {
            // A per-length value scales the opposite way. For example, 1 N/mm × 25.4 / 4448.22
            // gives 0.00571 kip/in.
            return (NPerMM * 25.4) / 4448.22162;
        }
    }

    public static class DisplayPrecision
    {
        // because any object that uses the UnitsSystem, references this, then
        // all the other reference the DecimalPlaces
        #region static option storage
        private static int mDecimalPlaces = 4;
        private static int mMaxDecimals = 7;
        private static int mMinDecimals = 1;
        /// <summary>
        /// These defaults match DecimalPlaces = 4 as setupDecValues would compute them, so Nice
        /// works before the setter is ever called.
        /// </summary>
        private static string mDec1 = "4";
        private static string mDec2 = "3";
        private static string mDec3 = "2";
        private static string mDec4 = "1";
        private static string mDec5 = "0";
        private static string mDec6 = "0";
        private static string mDec1Plus1 = "5";
        private static double mZeroLimit = .00001;
        private static char[] numberChars = "123456789".ToCharArray();
        #endregion
        #region properties
        internal static int DecimalPlaces
        {
            get { return mDecimalPlaces; }
            set 
            {
                // note that the result is that precision is minimized
                // when it gets set too high (implicit check)
                if (value >= 0 && value <= mMaxDecimals)
                { 
                    mDecimalPlaces = value;
                }
                else 
                {
                    // Out-of-range values wrap around: anything below 0 becomes MaxDecimals, and
                    // anything above becomes 0. The value 0 itself is accepted by the first
                    // branch.
                    if (value <= 0)
                    {
                        mDecimalPlaces = mMaxDecimals;
                    }
                    else
                    {
                        mDecimalPlaces = 0;
                    }
                }
                // this calculates the values that get applied in the nice function
                setupDecValues(); 
            }
        }

        public static int MaxDecimals
        {
            get { return mMaxDecimals; }
        }

        private static int MinDecimals
        {
            get { return mMinDecimals; }
        }

        public static string PrecisionTooltip => "Increase the number of decimal places shown.\r\nCycles between [0-7].\r\nShift to decrease.\r\nControl jumps to the max.\r\nShift + Control jumps to the min.";

        #endregion
        // this is what displays the value nicely, or at the number of decimal places set
        // in the system
        public static string Nice(double v)
        {
            string result = string.Empty;
            double absVal = Math.Abs(v);
            if (absVal <= mZeroLimit)
            {
                result = "0";
                return result;
            }

            if (absVal >= int.MaxValue)
            {
                result = v.ToString("F0");
                return result;
            }

            // Near-integers below 1e5 print with no decimals. For example, 12.000001 shows as "12"
            // when mZeroLimit is 1e-5.
            if (Math.Abs((int)absVal - absVal) < mZeroLimit && absVal < 1e5)
            {
                result = v.ToString("F0");
                return result;
            }

            string formatting = "F";

            // The number of decimals shrinks as the magnitude grows, keeping roughly constant
            // significant digits. With 4 places, 0.5 uses F5, 5 uses F4, 50 uses F3, and so on
            // down to F0 at 10000 and above.
            if (absVal < 1)
            {
                formatting += mDec1Plus1;
            }
            else if (absVal < 10)
            {
                formatting += mDec1;
            }
            else if (absVal < 100)
            {
                formatting += mDec2;
            }
            else if (absVal < 1000)
            {
                formatting += mDec3;
            }
            else if (absVal < 10000)
            {
                formatting += mDec4;
            }
            else if (absVal < 100000)
            {
                formatting += mDec5;
            }
            else if (absVal < 1e6)
            {
                formatting += mDec6;
            }
            else if (absVal < 1e7)
            {
                formatting += "0";
            }
            else
            {
                // Values of 1e7 and more switch to general format with DecimalPlaces significant
                // digits, and those may include an exponent.
                formatting = "G" + mDec1;
            }
            result = v.ToString(formatting);
            // there's a bug in the system where, if you ask for decimal places that are not available, it puts
            // a period at the end of a string even when no digits are left over
            int firstNumberIndex = result.LastIndexOf('.');
            int zeroIndex = result.LastIndexOf("0");
            if (firstNumberIndex >= 0 && zeroIndex > firstNumberIndex)
            {
                // Trailing zeros after the decimal point are trimmed. If no nonzero digit is left
                // after the point, the point itself is also removed, so "2.500" becomes "2.5" and
                // "3.000" becomes "3".
                int lastChar = result.LastIndexOfAny(numberChars);
                if (lastChar < result.Length - 1)
                {
                    if (lastChar < firstNumberIndex)
                    {
                        lastChar = firstNumberIndex - 1;
                    }
                    result = result.Remove(lastChar + 1);
                }
            }
            return result;
        }

        internal static string NiceWithDecimals(double v, int decimals)
        {
            int? originalDecimal = null;
            // This temporarily changes the global DecimalPlaces and restores it afterwards. It is
            // not thread-safe, and an exception in Nice would leave the changed value in place.
            if (-1 != decimals && decimals != DecimalPlaces)
            {
                originalDecimal = DecimalPlaces;
                DecimalPlaces = decimals;
            }
            
            string val = Nice(v);
            if (originalDecimal != null)
            {
                DecimalPlaces = (int)originalDecimal;
            }
            return val;
        }

        // these are used for the nice rounding where, since we are storing as double always,
        // we have to to a "%G" type of representation, but do not want no-trailing zeros always, so
        // we set these up as the user sets decimals.
        private static void setupDecValues()
        {
            mDec1Plus1 = (mDecimalPlaces + 1).ToString();
            mDec1 = (mDecimalPlaces + 0).ToString();
            mDec2 = (mDecimalPlaces > 1) ? (mDecimalPlaces - 1).ToString() : "0";
            mDec3 = (mDecimalPlaces > 2) ? (mDecimalPlaces - 2).ToString() : "0";
            mDec4 = (mDecimalPlaces > 3) ? (mDecimalPlaces - 3).ToString() : "0";
            mDec5 = (mDecimalPlaces > 4) ? (mDecimalPlaces - 4).ToString() : "0";
            mDec6 = (mDecimalPlaces > 5) ? (mDecimalPlaces - 5).ToString() : "0";
            double zeroTest = Math.Pow(10, mDecimalPlaces + 1);
            // The zero threshold is one digit past the shown precision. For example, 4 places
            // gives 1e-5. Zero places gives zeroTest = 10, which is not above 10, so it falls back
            // to 1e-5.
            mZeroLimit = (zeroTest > 10) ? 1.0 / zeroTest : .00001;
        }
    }
}
