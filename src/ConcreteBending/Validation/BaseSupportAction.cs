using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;

using System.Collections.Generic;
using System;

using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// Base Support Action class for deriving point support and line support. The set of specific support actions 
    /// differs for each support type.
    /// </summary>
    /// <typeparam name="S">Support Structure Object</typeparam>
    /// <typeparam name="R">Result reaction value. Displacement and Support Reaction</typeparam>
    public abstract class BaseSupportAction<S, R> : BaseResultAction where S : StructureObject where R : Result
    {
        #region Abstract Methods

        /// <summary>
        /// Parse support actions based on the user input
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected abstract double? ParseResultValue(string sKey, R result);
        #endregion

        #region ctor
        /// <summary>
        /// Creates a new base support action from the specified name
        /// </summary>
        /// <param name="name"></param>
        protected BaseSupportAction(string name) : base(name) { }
        #endregion

        #region Validation
        /// <summary>
        /// Verify that the user input expected (exact) and the actual (result case value) is equal.
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        protected override string Validate(IReadOnlyList<string> tokens)
        {
            // The command has exactly five tokens: command name, support name, result case, result
            // key and expected value. Anything else stops here before a lookup is made.
            var error = CheckNumberOfTokens(tokens, 5);
            if (!string.IsNullOrEmpty(error)) return error;

            // The support is looked up before the result case, so a bad support name is reported
            // even when the case name is also wrong.
            var support = ObjectByName<S>(tokens[1]);
            if (support == null) return Fail($"Support '{tokens[1]}' does not exist in project.");

            var resultCase = GetResultCase(tokens[2]);
            if (resultCase == null) return Fail($"Result case for '{support.Name}' in '{tokens[2]}' is missing.");

            var result = GetResult<R>(resultCase, support);
            if (result == null) return Fail($"Cannot match support '{support.Name}' to the result case {resultCase.FullName}.");

            // A null from the derived class means the key is not known for this support type; it
            // is reported as a failure rather than compared as zero.
            var actual = ParseResultValue(tokens[3], result);
            if (actual == null) return Fail($"Unable to get '{tokens[3]}' from the desired result case.");

            // Support commands only validate; there is no set form that stores a variable.
            var expected = DoubleUtility.TryParse(tokens[4]);
            if (expected == null) return Fail($"Unable to parse the expected value ({tokens[4]}).");

            return ValidateValue(expected.Value, actual.Value);
        }
        #endregion
    }
}
