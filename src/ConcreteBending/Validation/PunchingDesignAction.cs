using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;
using IXRARIX.Design.Results;
using IXRARIX.Core.Utility;

using System.Collections.Generic;
using System;
using System.Linq;

using IXRARIX.UI.Validation;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// Validation action to get punching shear design results. This is different from the base validation action since
    /// punching is performed on groups, not on members.
    /// </summary>
    public class PunchingDesignAction : BaseDesignAction
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public PunchingDesignAction() : base("PunchingDesign") { }

        /// <summary>
        /// Verify the given set of user inputs to ensure validity. Values are taken from the worst punching check.
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            // Five tokens: PunchingDesign, validate or set, group name, result key, then the
            // expected value or variable name.
            string error = CheckNumberOfTokens(tokens, 5); // PunchingDesign valueSet groupName token expected
            if (!string.IsNullOrEmpty(error)) return error;

            // The flag is named set, but true means validate: the expected value is parsed when it
            // is true.
            var set = CheckTrueFalseInput(tokens[1], "validate", "set");
            if (set == null) return Fail($"Unknown parameter. Expecting Validate or Set but got {tokens[1]} instead.");

            // Punching results belong to a design group, so the name is matched against groups,
            // not members.
            var group = GetPunchingDesignGroup(tokens[2]);
            if (group == null) return Fail($"Cannot match the input name of '{tokens[2]}' to a Design Punching Group in the project.");

            // All values come from the group's worst check, so the result is not tied to one load
            // case.
            var phyResult = GetValueFromPunchingCheck(group.Check, tokens[3]);
            if (phyResult == null) return Fail($"Unknown parameter: {tokens[3]}. Verify that the requested item is present in the worst check Details.");

            if (set.Value)
            {
                var expected = DoubleUtility.TryParse(tokens[4]);
                if (expected == null) return Fail($"Unable to parse the expected value ({tokens[4]}).");

                return ValidateValue(expected.Value, phyResult.Value);
            }
            else
            {
                if (Validator.Process.IsVariableNameInvalid(tokens[4]))
                    return Fail($"Invalid variable name ({tokens[4]})");

                Validator.Process.StoreVariable(tokens[4], phyResult.Value);
                return null;
            }
        }

        /// <summary>
        /// Gets the punching shear design group from the user input.
        /// </summary>
        /// <param name="expectedName"></param>
        /// <returns></returns>
        private static DesignPunchingGroup GetPunchingDesignGroup(string expectedName)
        {
            // Group names match case-insensitively; if two groups share a name ignoring case, the
            // first one wins.
            return CB.Controller.Project.Design.DesignPunchingGroups.FirstOrDefault(group => group.Name.Equals(expectedName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Gets the value from the punching check result
        /// </summary>
        /// <param name="check"></param>
        /// <param name="desiredCheckResultToken"></param>
        /// <returns></returns>
        private static double? GetValueFromPunchingCheck(PunchingCheck check, string desiredCheckResultToken)
        {
            // This throws on a null token; unknown keys return null.
            switch (desiredCheckResultToken.ToLower())
            {
                // Detail names are matched exactly and case-sensitively, so these strings must
                // match the detail names given by the check.
                case "av/s":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "Av/s");

                case "alpha":
                    // Alpha is tried as interior, then edge, then corner, and the first detail
                    // that is present is returned.
                    return FilterDetailes(check.WorstCheck.Unity.Details, $"αs ({EnumHelpers.GetNiceName(PunchingLocation.Interior)})")
                        ?? FilterDetailes(check.WorstCheck.Unity.Details, $"αs ({EnumHelpers.GetNiceName(PunchingLocation.Edge)})")
                        ?? FilterDetailes(check.WorstCheck.Unity.Details, $"αs ({EnumHelpers.GetNiceName(PunchingLocation.Corner)})");

                case "beta":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "β");

                case "d":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "d");

                case "bo":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "bo");

                case "boinner":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "boInner");

                case "boouter":
                    return FilterDetailes(check.WorstCheck.Unity.Details, "boOuter");

                case "appliedload":
                    return check.WorstCheck.Demand.AppliedLoadResultant;

                case "supportreaction":
                    // The support reaction is read from PileForceResultant and the concrete weight
                    // from FootingWeight.
                    return check.WorstCheck.Demand.PileForceResultant;

                case "concreteweight":
                    return check.WorstCheck.Demand.FootingWeight;


                case "vu":
                    return check.WorstCheck.Demand.Vu;

                case "phivn":
                    return check.WorstCheck.Unity.Capacity;

                case "unity":
                    // Unity reads the check's own WorstCaseUnity, not a detail entry.
                    return check.WorstCaseUnity;

                default: return null;
            }
        }

        /// <summary>
        /// Process the list of physical details from Punching Shear Design to extract out the exact value from the check
        /// </summary>
        /// <param name="details"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static double? FilterDetailes(IReadOnlyCollection<Detail> details, string name)
        {
            // Details that are not PhysicalDetail become null and are skipped; the first one with
            // a matching name wins, and no match gives null.
            return details.Select(d => d as PhysicalDetail).FirstOrDefault(d => d?.Name == name)?.Value;
        }
    }
}
