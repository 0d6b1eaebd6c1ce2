/*
 * Checks analysis statics using a command whose token count picks the form. One or two tokens test
 * every result case's statics check for percent errors beyond a fixed threshold. Four tokens
 * compare one case's self-weight with an expected value. Five tokens compare one applied or
 * reaction component of a case with an expected value. Each form returns a message string on
 * failure, and the one-or-two-token form returns null when the outcome matches what was expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Results;

namespace IXRARIX.ConcreteBending.Validation
{
    public class CheckStaticsAction : BaseResultAction
    {
        public CheckStaticsAction() : base("CheckStatics")
        { }

        /// <summary>
        /// Dispatches on the token count alone; a count of 0, 3 or more than 5 falls to the syntax
        /// failure.
        /// </summary>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            switch (tokens.Count)
            {
                // A second token of any text turns the expectation around, so the command passes
                // only if some statics check fails; see ExpectedFailure.
                case 1:
                case 2:
                    return Validate(GetChecks(), tokens);
                case 4:
                    return ValidateFour(tokens);
                case 5:
                    return ValidateFive(tokens);
                default:
                    return Fail("The CheckStatics Command could not recoginize the input string.  Check the syntax.");
            }
        }

        /// <summary>
        /// When no result case carries a statics check, the message is returned directly rather
        /// than through Fail, and neither expectation is tested.
        /// </summary>
        private static string Validate(IEnumerable<StaticsCheck> checks, IReadOnlyList<string> tokens)
        {
            if (!checks.Any())
            {
                return "No statics checks to validate.";
            }
            return ValidateMsg(Failed(checks), ExpectedFailure(tokens));
        }

        /// <summary>
        /// Failed without being expected gives "Statics check failed.", expected without failing
        /// gives the other message, and a match in either direction gives null, meaning pass.
        /// </summary>
        private static string ValidateMsg(bool failed, bool expecedFailure)
        {
            if (failed != expecedFailure)
            {
                if (!failed)
                {
                    return "Statics check was expected to fail but didn't";
                }
                return "Statics check failed.";
            }
            return null;
        }

        /// <summary>
        /// Result cases without a statics check are dropped. The query is deferred, so Any and
        /// Failed each enumerate the project results again.
        /// </summary>
        private static IEnumerable<StaticsCheck> GetChecks()
        {
            return CB.Controller.Project.Results.Select(r => r.StaticsCheck).Where(check => check != null);
        }

        /// <summary>
        /// Fails if any degree of freedom in any check is beyond the threshold; Any stops at the
        /// first such error.
        /// </summary>
        private static bool Failed(IEnumerable<StaticsCheck> checks)
        {
            return checks.SelectMany(check => PercentErrors(check)).Any(error => BeyondThreshold(error));
        }

        private static IEnumerable<double> PercentErrors(StaticsCheck check)
        {
            return DegreesOfFreedom.DOFs.Select(dof => check.PercentError(dof));
        }

        /// <summary>
        /// The comparison is strict: an error of exactly 0.05 passes, while 0.0501 fails.
        /// </summary>
        private static bool BeyondThreshold(double error)
        {
            return error > 0.05;
        }

        /// <summary>
        /// Only the count is read, never the text of the second token.
        /// </summary>
        private static bool ExpectedFailure(IReadOnlyList<string> tokens)
        {
            return tokens.Count > 1;
        }

        /// <summary>
        /// The expected tokens are case name, degree of freedom, Applied or Reaction, and expected
        /// value, at positions 1 to 4; each is checked in that order and the first problem is
        /// returned.
        /// </summary>
        private string ValidateFive(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 5);

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            var rc = GetResultCase(tokens[1]);

            if (rc == null)
            {
                return Fail($"Unable to locate the result case '{tokens[1]}' in the project.");
            }

            // The case exists but has no statics check, so Applied and Reaction below would have
            // nothing to read.
            if (rc.StaticsCheck == null)
            {
                return Fail($"The result case '{tokens[1]}' has no statics check.");
            }

            var dof = MapDOF(tokens[2]);

            if (dof == null)
            {                
                return Fail($"Could not parse GlobalDOF token ({tokens[2]})");
            }

            // True selects the applied load and false the reaction; any other text gives null.
            var wantApplied = CheckTrueFalseInput(tokens[3], "Applied", "Reaction");

            if (wantApplied == null)
            {
                return Fail($"Expecting Applied or Reaction, but got {tokens[3]}.");
            }

            // For example, the tokens Dz and Reaction read rc.StaticsCheck.Reaction(GlobalDOF.DZ).
            var value = wantApplied.Value ? Applied(rc, dof.Value) : Reaction(rc, dof.Value);
            var expected = DoubleUtility.TryParse(tokens[4]);

            if (!expected.HasValue)
            {
                return Fail($"Unable to parse the expected value ({tokens[4]}).");
            }
            return ValidateValue(expected.Value, value);
        }

        private static double Applied(ResultCase rc, GlobalDOF dof)
        {
            return rc.StaticsCheck.Applied(dof);
        }

        private static double Reaction(ResultCase rc, GlobalDOF dof)
        {
            return rc.StaticsCheck.Reaction(dof);
        }

        /// <summary>
        /// Matching ignores case through ToLower, so "Rz" and "RZ" both map to GlobalDOF.RZ;
        /// anything else gives null, which ValidateFive reports as a parse failure.
        /// </summary>
        private static GlobalDOF? MapDOF(string dof)
        {
            switch (dof.ToLower())
            {
                case "dx":
                    return GlobalDOF.DX;
                case "dy":
                    return GlobalDOF.DY;
                case "dz":
                    return GlobalDOF.DZ;
                case "rx":
                    return GlobalDOF.RX;
                case "ry":
                    return GlobalDOF.RY;
                case "rz":
                    return GlobalDOF.RZ;
               default:
                    return null;
            }
        }

        /// <summary>
        /// The expected tokens are case name, the word selfweight in any letter case, and expected
        /// value. Unlike the five-token form, this one does not require the case to have a statics
        /// check.
        /// </summary>
        private string ValidateFour(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 4);

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            var rc = GetResultCase(tokens[1]);

            if (rc == null)
            {
                return Fail($"Unable to locate the result case '{tokens[1]}' in the project.");
            }

            if (tokens[2].ToLower() != "selfweight")
            {
                return Fail($"Unrecogonized token '{tokens[2]}'");
            }

            var expected = DoubleUtility.TryParse(tokens[3]);

            if (!expected.HasValue)
            {
                return Fail($"Unable to parse the expected value ({tokens[3]}).");
            }
            // Compares the Length of the case's SelfWeight, not the object itself, with the parsed
            // expected value.
            return ValidateValue(expected.Value, rc.SelfWeight.Length);
        }
    }
}
