using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Validation;

using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// Validation action that would allow to get maximum result from the beam due to force or displacement
    /// </summary>
    public class BeamResultAction : BaseResultAction
    {
        /// <summary>
        /// Creates a new beam result action
        /// </summary>
        public BeamResultAction() : base("BeamResult") { }

        /// <summary>
        /// Check the token to ensure validity. Check that all tokens are available
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            // Seven tokens: BeamResult, validate or set, beam, result case, result type, max or
            // min, then the expected value or variable name.
            var error = CheckNumberOfTokens(tokens, 7);
            if (!string.IsNullOrEmpty(error)) return error;

            var wantValidation = CheckTrueFalseInput(tokens[1], "validate", "set");
            if (wantValidation == null) return Fail($"Unknown parameter. Expecting Validate or Set but got {tokens[1]} instead.");

            // Max or min is checked before any project lookup, so a bad direction fails even for a
            // missing beam.
            var wantMax = CheckTrueFalseInput(tokens[5], "max", "min");
            if (wantMax == null) return Fail($"Unknown parameter. Expecting Max or Min but got {tokens[5]} instead.");

            var beam = ObjectByName<Data.Structure.Member>(tokens[2]);
            if (beam == null) return Fail($"Beam '{tokens[2]}' does not exist in project.");

            var resultCase = GetResultCase(tokens[3]);
            if (resultCase == null) return Fail($"Result case for '{beam.Name}' in '{tokens[3]}' is missing.");

            // The result type decides the summary kind, force or displacement, before the value
            // key is read from the same token.
            var wantForceResult = WantForceResult(tokens[4]);
            if (wantForceResult == null) return Fail($"Unable to match Result Type token ({tokens[4]}). Expecting Axial, Shear, Moment, Torsion, or Displacement.");

            // Null here means the beam has no member result in this result case.
            var result = GetResultSummary(resultCase, beam, wantForceResult.Value);
            if (result == null) return Fail($"Unable to get the result summary from the result case and member result.");

            // The result type token is used again as the value key, so Axial, Shear, Moment,
            // Torsion and Displacement each pick one component.
            var actual = GetActualValue(tokens[4], wantForceResult.Value, result, wantMax.Value);
            if (actual == null) return Fail($"Unable to get '{tokens[4]}' member result from the result case");

            if (wantValidation.Value)
            {
                var expectedValue = DoubleUtility.TryParse(tokens[6]);
                if (expectedValue == null) return Fail($"Unable to parse the expected value ({tokens[6]}).");
                return ValidateValue(expectedValue.Value, actual.Value);
            }
            else
            {
                // In set mode the value is stored under the variable name instead of being
                // compared.
                if (Validator.Process.IsVariableNameInvalid(tokens[6]))
                    return Fail($"Invalid variable name ({tokens[6]})");

                Validator.Process.StoreVariable(tokens[6], actual.Value);
                return null;
            }
            
        }

        /// <summary>
        /// Return TRUE if the given token is destined for force result. If Displacement is the token, we return FALSE, 
        /// else we return null.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private static bool? WantForceResult(string token)
        {
            // Matching is case-insensitive under the current culture, so "moment" and "MOMENT"
            // both count as a force.
            var displacement = new[] { "Displacement" };
            var forces = new[] { "Axial", "Shear", "Moment", "Torsion" };

            bool wantDisplacement = displacement.Any(s => s.Equals(token, StringComparison.CurrentCultureIgnoreCase));
            bool wantForce = forces.Any(s => s.Equals(token, StringComparison.CurrentCultureIgnoreCase));

            // The two lists share no word, so the flags differ only when exactly one matched; an
            // unknown token sets neither flag and returns null.
            if (wantDisplacement != wantForce) return wantForce;

            return null;
        }

        /// <summary>
        /// If wantForceResult is TRUE, MemberForceSummary is returned, else MemberDisplacementSummary is returned.
        /// </summary>
        /// <param name="resultCase"></param>
        /// <param name="beam"></param>
        /// <param name="wantForceResult"></param>
        /// <returns></returns>
        private ResultSummary GetResultSummary(ResultCase resultCase, Data.Structure.Member beam, bool wantForceResult)
        {
            MemberResult mr = GetMemberResult(resultCase, beam);
            if (mr == null) return null;

            // The cast lets both summary types fit the single ResultSummary return type; the
            // caller casts back.
            return wantForceResult ? new MemberForceSummary(new IMemberResult[] { mr }, r => mr.Name) : new MemberDisplacementSummary(new IMemberResult[] { mr }, r => mr.Name);
        }

        /// <summary>
        /// Gets the member results <see cref="Data.Results.MemberResult"/> from the given beam member.
        /// </summary>
        /// <param name="resultCase"></param>
        /// <param name="beam"></param>
        /// <returns></returns>
        private static MemberResult GetMemberResult(ResultCase resultCase, Data.Structure.Member beam)
        {
            // The first member result that refers to this beam object is used; null if the case
            // has none.
            return resultCase.MemberResults.FirstOrDefault(mr => mr.DataObject == beam);
        }

        /// <summary>
        /// Gets the actual value result from the user input. sKey specifies the exact result, wantForce tells us 
        /// whether the exact value is a force value or displacement and wantMax tells us whether to get the extreme 
        /// maximum or minimum value.
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="wantForceResult"></param>
        /// <param name="result"></param>
        /// <param name="wantMax"></param>
        /// <returns></returns>
        private double? GetActualValue(string sKey, bool wantForceResult, ResultSummary result, bool wantMax)
        {
            // The as casts give null on a summary of the wrong kind, which the getters turn into a
            // null result.
            if (!wantForceResult)
                return GetDisplacementResult(sKey, result as MemberDisplacementSummary, wantMax);
            else
                return GetForceResult(sKey, result as MemberForceSummary, wantMax);
        }

        /// <summary>
        /// Gets the force result from the given MemberForceSummary
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private double? GetForceResult(string sKey, MemberForceSummary result, bool wantMax)
        {
            if (result == null) return null;

            switch (sKey?.ToLower())
            {
                #region Force
                case "axial":
                    return GetExtremeResult(result.Fx, wantMax);

                case "shear":
                    // Shear, moment and torsion map to Vy, Mz and Mx only; other local components
                    // cannot be asked for.
                    return GetExtremeResult(result.Vy, wantMax);

                case "moment":
                    return GetExtremeResult(result.Mz, wantMax);

                case "torsion":
                    return GetExtremeResult(result.Mx, wantMax);
                #endregion
                
                default: return null;
            }
        }

        /// <summary>
        /// Gets the displacement result from the given MemberDisplacementSummary
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private double? GetDisplacementResult(string sKey, MemberDisplacementSummary result, bool wantMax)
        {
            if (result == null) return null;

            switch (sKey?.ToLower())
            {

                #region Displacement
                case "displacement":
                    // Only the Dy displacement can be read.
                    return GetExtremeResult(result.Dy, wantMax);
                #endregion

                default: return null;
            }
        }
    }
}
