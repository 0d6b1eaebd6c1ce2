using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// A validation action that provides ability to get worst design values for a member.
    /// </summary>
    public class BeamDesignAction : BaseDesignAction
    {
        /// <summary>
        /// Registered as ValBeamDesign when validating and as GetBeamDesign when only reporting.
        /// </summary>
        public BeamDesignAction(bool validate) : base(validate ? "ValBeamDesign" : "GetBeamDesign") { }

        /// <summary>
        /// Verify that the user input is properly formatted. Allows for multiple syntax. See below.
        /// GetBeamDesign GravityBeam Unity Test
        /// ValBeamDesign GravityBeam Unity 0.5
        /// ValBeamDesign GravityBeam Unity Ratio 0.5
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            // The token count picks the syntax: four tokens read the unity ratio, five tokens add
            // a qualifier for an intermediate value.
            switch (tokens.Count)
            {
                case 4:
                    return ValidateDesign(tokens);
                case 5:
                    return ValidateIntermediateDesign(tokens);
                default:
                    // This message is returned directly, not through Fail.
                    return "The BeamDesign Command could not recoginize the input string. Check the syntax.";
            }
        }

        /// <summary>
        /// Verify that an intermediate worst design values from the results. Allows specific intermediate calculation (say moment demand) result value by providing a qualifier.
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        private string ValidateIntermediateDesign(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 5);
            if (!string.IsNullOrEmpty(error)) return error;

            // The command name itself sets the mode: ValBeamDesign validates and GetBeamDesign
            // stores a variable.
            var wantValidation = CheckTrueFalseInput(tokens[0], "ValBeamDesign", "GetBeamDesign");
            if (wantValidation == null) return Fail("Unrecogonized command in Validate Member Command.");

            var member = ObjectByName<Data.Structure.Member>(tokens[1]);
            if (member == null) return Fail($"Unable to locate the member '{tokens[1]}' in the project.");

            error = CheckUnityTokenForError(tokens[2]);
            if (!string.IsNullOrEmpty(error)) return error;

            // A missing design result for the member, or no check of the requested kind, gives
            // null here.
            var check = GetSingleCheckResult(member, tokens[2]);
            if (check == null) return Fail("Unable to locate the check result.");

            var actual = GetIntermediateValue(check, tokens[3]);
            if (actual == null) return Fail("Unable to located the intermediate value based on the given string token.");

            // The last token is an expected number or a variable name, depending on the mode.
            return ValidateOrStore(tokens[4], wantValidation.Value, actual.Value);
        }

        /// <summary>
        /// Verify that the user input design attributes are properly formatted. Simply gets the worst cases (unity) as possible, does not get any intermediates items.
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        private string ValidateDesign(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 4);
            if (!string.IsNullOrEmpty(error)) return error;

            var wantValidation = CheckTrueFalseInput(tokens[0], "ValBeamDesign", "GetBeamDesign");
            if (wantValidation == null) return Fail("Unrecogonized command in Validate BeamDesign Command.");

            var member = ObjectByName<Data.Structure.Member>(tokens[1]);
            if (member == null) return Fail($"Unable to locate the member '{tokens[1]}' in the project.");

            error = CheckUnityTokenForError(tokens[2]);
            if (!string.IsNullOrEmpty(error)) return error;

            // A missing check or unity falls back to a ratio of 10, so a validate fails on the
            // value rather than on a missing result, and a get stores 10.
            double actual = GetSingleCheckResult(member, tokens[2])?.Unity?.Ratio ?? 10d;
            return ValidateOrStore(tokens[3], wantValidation.Value, actual);
        }

        /// <summary>
        /// <para>
        /// Gets a single check result based on the given unity token. We allow to get the worst case check (unity).
        /// </para>
        /// Unity => The worst unity check from all check cases (interal, serviceability, etc)
        /// Internal => The worst unity on internal checks
        /// </summary>
        /// <param name="member"></param>
        /// <param name="unityToken"></param>
        /// <returns></returns>
        private CheckResult GetSingleCheckResult(Data.Structure.Member member, string unityToken)
        {
            // The unity token is stripped before it is compared, so only the remaining part
            // decides between the worst overall check and a named check kind.
            string strippedToken = StripUnityFromToken(unityToken);
            
            bool wantWorstCheck = string.Equals(strippedToken, "Unity", StringComparison.InvariantCultureIgnoreCase);
            // The list is built only to see whether the member has a design result; the return
            // value then calls GetMemberCheck again.
            var checks = GetMemberCheck(member)?.Checks.ToList();
            if (checks == null) return null;

            // Return the worst case if asking for unity
            return wantWorstCheck ? GetMemberCheck(member)?.WorstCheck() : GetMemberCheck(member)?.WorstCheck(strippedToken);
        }

        /// <summary>
        /// Gets the design result associated with the given member. Note, that member is Line Element, not Physical Line.
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        private static MemberCheck GetMemberCheck(Data.Structure.Member member)
        {
            // ** The member is actually in the Analysis Model
            return CB.Controller.Project.Design.DesignMembers.FirstOrDefault(m => m.Member == member)?.Check;
        }
    }
}
