using System.Collections.Generic;
using System.Linq;


namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// A load case that references multiple other load cases that are superpositioned (multiplied by factors and added together)
    /// </summary>
    public class SuperpositionLoadCase : LoadCase
    {
        private readonly IReadOnlyList<DependentCase> mCases;
        /// <summary>
        /// The cases being superpositioned
        /// </summary>
        public IReadOnlyList<DependentCase> Cases { get { return mCases; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Load case ID</param>
        /// <param name="cases">List of cases being superpositioned</param>
        public SuperpositionLoadCase(string id, IEnumerable<DependentCase> cases) : base(id)
        {
            // The input is copied into an immutable list, so later changes to the caller's
            // sequence do not alter this case's references. A null sequence is not handled here.
            mCases = System.Collections.Immutable.ImmutableList.ToImmutableList<DependentCase>(cases);
        }

        /// <summary>
        /// Indicate whether this case requires an envelope analysis
        /// </summary>
        public bool RequiresEnvelope
        {
            get
            {
                // Only when at least one dependent case is dynamic response, moving-load envelope
                // or time-history envelope does the superposition need an envelope; an empty case
                // list returns false.
                return Enumerable.Any(Enumerable.Select(Cases, c => c.Type), type =>
                {
                    switch (type)
                    {
                        case SuperpositionCaseType.DynamicResponse:
                        case SuperpositionCaseType.MovingLoadEnvelope:
                        case SuperpositionCaseType.TimeHistoryEnvelope:
                            return true;
                        default:
                            return false;
                    }
                });

            }
        }
    }
}
