using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using IXRARIX.UI.Validation;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// Process the PlateResult command that expects to generate plate result extremes
    /// or verify the plate extreme
    /// </summary>
    public class PlateResultAction : BaseResultAction
    {
        /// <summary>
        /// Creates a new Plate Results
        /// </summary>
        public PlateResultAction() : base("PlateResult") { }

        /// <summary>
        /// Validates the plate reuslts commands. First tokens is always PlateResult
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            // Six tokens: PlateResult, validate or set, result case, result key, max or min, then
            // the expected value or variable name.
            var error = CheckNumberOfTokens(tokens, 6);
            if (!string.IsNullOrEmpty(error)) return error;
            
            // Make sure it's either validate or set
            var wantValidation = CheckTrueFalseInput(tokens[1], "validate", "set");
            // True means validate and false means set; null means the token matched neither word.
            if (wantValidation == null) return Fail($"Unknown parameter. Expecting Validate or Set but got {tokens[1]} instead.");
            
            // Make sure result case name exists
            var resultCase = GetResultCase(tokens[2]);
            if (resultCase == null) return Fail($"Result case name '{tokens[2]}' does not exist.");

            // Make sure min or max is input
            var wantMax = CheckTrueFalseInput(tokens[4], "max", "min");
            // The extreme direction is parsed before the key so the value lookup can pick the max
            // or min directly.
            if (wantMax == null) return Fail($"Unknown parameter. Expected Max or Min but got {tokens[4]} instead.");

            // Grab the input result here
            var reaction = ParseResultValue(tokens[3], resultCase.Extremes.Plates, wantMax.Value);
            // Plate values come from the result case extremes, not from one plate, so no plate
            // name is needed.
            if (reaction == null) return Fail($"Unable to get '{tokens[3]}' plate extreme from result case");

            if (wantValidation.Value)
            {
                var expectedValue = DoubleUtility.TryParse(tokens[5]);
                if (expectedValue == null) return Fail($"Unable to parse the expected value ({tokens[5]}).");

                // In validate mode the last token must be a number; in set mode the same position
                // holds a variable name.
                return ValidateValue(expectedValue.Value, reaction.Value);
            }
            else
            {
                // The name is checked before storing so a bad name fails the command instead of
                // creating a variable.
                if (Validator.Process.IsVariableNameInvalid(tokens[5]))
                    return Fail($"Invalid variable name ({tokens[5]})");

                Validator.Process.StoreVariable(tokens[5], reaction.Value);
                return null;
            }
        }

        /// <summary>
        /// For each user input string, converts it to a matching result value
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="extremes"></param>
        /// <param name="wantMax"></param>
        /// <returns></returns>
        private double? ParseResultValue(string sKey, PlateExtremes extremes, bool wantMax)
        {
            // Forces and displacement are read from the global axes, so mx and my are global
            // moments, not local ones.
            switch (sKey?.ToLower())
            {
                #region Plate Forces
                case "mx":
                    return GetExtremeResult(extremes.GlobalForces.MomentX,wantMax);

                case "my":
                    return GetExtremeResult(extremes.GlobalForces.MomentY, wantMax);

                case "vx":
                    return GetExtremeResult(extremes.GlobalForces.ShearX, wantMax);

                case "vy":
                    return GetExtremeResult(extremes.GlobalForces.ShearY, wantMax);
                #endregion

                #region Plate Displacement
                case "dz":
                    return GetExtremeResult(extremes.GlobalDisplacements.DZ, wantMax);
                #endregion

                default: return null;
            }
        }
    }
}
