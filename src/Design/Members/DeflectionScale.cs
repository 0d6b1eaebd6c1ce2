using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// The ratio to scale member deformation to get in the units of deflection and details about how it was calculated.
    /// </summary>
    public class DeflectionScale
    {
        /// <summary>
        /// Shared scale of one with no details, for callers that need no conversion.
        /// </summary>
        private static readonly DeflectionScale sOne = new DeflectionScale(1.0, Enumerable.Empty<Detail>());

        public static DeflectionScale One => sOne;

        public double Scale => mScale;
        public IReadOnlyList<Detail> Details => mDetails;

        public DeflectionScale(double ratio, IEnumerable<Detail> details)
        {
            // The ratio must not be negative; zero is allowed and makes every scaled demand zero.
            Debugging.AssertCondition(ratio >= 0.0, "ratio sent to " + nameof(DeflectionScale));

            mScale = ratio;
            mDetails = details.ToImmutableOrEmpty();
        }

        private readonly double mScale;
        private readonly IReadOnlyList<Detail> mDetails;
    }
}
