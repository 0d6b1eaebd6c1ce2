/*
 * Base for validation commands that are matched to text lines by a case-insensitive prefix and
 * then check that line's tokens asynchronously. Subclasses implement ValidateAsync and build their
 * result from the protected helpers. The helpers share one convention: null means the check
 * passed, and any other string is a failure message, usually prefixed with the command name.
 * Numeric comparisons use either relative or absolute tolerance from the shared validator
 * settings, depending on the size of the expected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXRARIX.UI.Validation
{
    using Core.Units;
    using Core.Utility;

    public abstract class ActionCommand
    {
        /// <summary>
        /// Serves both as the prefix IsMatch tests for and as the name quoted in failure messages.
        /// </summary>
        public readonly string Command;

        public ActionCommand( string command )
        {
            Debugging.AssertString( command, "command" );
            Command = command;
        }

        /// <summary>
        /// Case-insensitive prefix test using the current culture, since the culture passed is
        /// null; a null or empty line never matches. A command named "Check" also matches "CheckAll
        /// ...", so commands with overlapping names both match the same line.
        /// </summary>
        public bool IsMatch( string line )
        {
            if( !string.IsNullOrEmpty( line ) &&
                 line.StartsWith( Command, ignoreCase: true, culture: null ) == true )
            {
                return true;
            }

            return false;
        }

        public abstract Task<string> ValidateAsync( IReadOnlyList<string> tokens );

        /// <summary>
        /// Turns an unexpected success into a failure message when a failure was expected.
        /// Otherwise the error passes through unchanged, including a real error when failure was
        /// expected.
        /// </summary>
        protected string ErrorWithFailure( string error, bool expectFailure )
        {
            if( expectFailure && string.IsNullOrEmpty( error ) )
                return "Expected failure for " + Command + ", but got success.";

            return error;
        }

        /// <summary>
        /// Keeps null (success) as null and wraps any other message, including an empty one, with
        /// Fail.
        /// </summary>
        protected string FailOrNull( string msg )
        {
            if( msg == null )
            {
                return null;
            }
            else
            {
                return Fail( msg );
            }
        }


        protected string Fail( string msg )
        {
            return "Failed " + Command + ": " + msg;
        }

        /// <summary>
        /// Returns null when the count matches exactly; otherwise returns a failure naming both
        /// counts.
        /// </summary>
        protected string CheckNumberOfTokens( IReadOnlyList<string> tokens, int expectedTokenCount )
        {
            if( tokens.Count != expectedTokenCount )
                return Fail( $"Expecting {expectedTokenCount} tokens but received {tokens.Count} instead." );

            return null;
        }

        /// <summary>
        /// Values of magnitude 1 or more are checked by relative error and smaller ones by absolute
        /// error, so the relative path never divides by an expected value near zero.
        /// </summary>
        protected string ValidateValue( double expected, double actual )
        {
            if( Math.Abs( expected ) >= 1.0 )
            {
                return ValidateValueRelative( expected, actual );
            }
            else
            {
                return ValidateValueAbsolute( expected, actual );
            }
        }

        protected string ValidateValueRelative( double expected, double actual )
        {
            // Fractional error: expected 200 and actual 202 give 0.01, which is compared directly
            // with TolerancePercent.
            var error = Math.Abs( actual / expected - 1.0 );
            if( error > Validator.Process.TolerancePercent )
                return ValidateValueErrorString( expected, actual );

            return null;
        }

        protected string ValidateValueAbsolute( double expected, double actual )
        {
            // Expected 0.5 and actual 0.503 give 0.003, which is compared with ToleranceHard.
            var error = Math.Abs( actual - expected );
            if( error > Validator.Process.ToleranceHard )
                return ValidateValueErrorString( expected, actual );

            return null;
        }

        protected string ValidateTimeSpan( TimeSpan actual, TimeSpan maxAllowed )
        {
            // A zero or negative limit turns the check off. The message returned here is not
            // passed through Fail, so it carries no command prefix.
            if ( maxAllowed > TimeSpan.Zero && actual > maxAllowed )
                return $"The Analysis duration was {actual}, which exceeds the maximum time allowed of {maxAllowed}.";

            return null;
        }

        protected string CheckSingleInputToken( string checkString, IEnumerable<string> validStrings )
        {
            // An empty list is reported as a failure instead of rejecting every token. This also
            // keeps BuildString from running on an empty sequence.
            if( !validStrings.Any() )
            {
                return Fail("No valid string parameters available to check.");
            }
            // Matching ignores case using the current culture, so "MAX" is accepted where "max" is
            // listed.
            if( !validStrings.Any( s => s.Equals( checkString, StringComparison.CurrentCultureIgnoreCase ) ) )
            {
                return Fail( "Unknown parameter. Expected " + BuildString( validStrings ) +
                              " but got " + checkString + " instead." );
            }

            return null;
        }

        protected string CheckSingleInputToken(string checkString, params string[] validStrings)
        {
            return CheckSingleInputToken(checkString, validStrings.ToList());
        }


        private string ValidateValueErrorString( double expected, double actual )
        {
            // Both values are shown without units through the unit formatter. The error part gives
            // absolute error to four decimals and relative error as a percentage.
            string expectedShow = Unit.show( ETUnit.UNITLESS_UNIT, expected, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT );
            string actualShow = Unit.show( ETUnit.UNITLESS_UNIT, actual, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT );

            var absError = Math.Abs( actual - expected );
            var relError = Math.Abs( actual / expected - 1.0 );
            string errorShow = string.Format( "{0:F4} or {1:F3}%", absError, relError * 100.0 );

            return Fail( $"Expected = {expectedShow}, Actual = {actualShow}, Error = {errorShow}" );
        }

        /// <summary>
        /// Builds a parenthesized, comma-separated list. For a and b the loop yields "(a, b, ", the
        /// trailing two characters are removed, and ")" closes it as "(a, b)".
        /// </summary>
        private string BuildString( IEnumerable<string> s )
        {
            string sReturn = "(";
            foreach ( string val in s )
            {
                sReturn += val + ", ";
            }
            sReturn = sReturn.Remove( sReturn.Count() - 2 );

            return sReturn + ")";
        }
    }
}
