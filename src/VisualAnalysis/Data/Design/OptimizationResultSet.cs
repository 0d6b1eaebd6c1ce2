using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Design.Members;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    /// <summary>
    /// The sections checked by an optimization of a design group, best first, or the error that
    /// stopped the optimization. An empty set with no error means that no section passed.
    /// </summary>
    public class OptimizationResultSet
    {
        public OptimizationResultSet(string error)
        {
            Error = error;
            Results = ImmutableList<OptimizationResult>.Empty;
        }

        public OptimizationResultSet(IEnumerable<OptimizationResult> results)
        {
            Error = null;
            Results = results.ToImmutableList();
        }

        /// <summary>
        /// Null when the optimization ran.
        /// </summary>
        public string Error { get; }

        public IReadOnlyList<OptimizationResult> Results { get; }
    }
}
