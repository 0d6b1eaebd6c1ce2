using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Pair of calculated Gfactors at the end of a member
    /// </summary>
    public class GPair
    {
        private readonly double mGStart;
        private readonly double mGEnd;

        /// <summary>
        /// Initialize the g factor pair
        /// </summary>
        /// <param name="gStart">G at the start node</param>
        /// <param name="gEnd">G at the end node</param>
        public GPair(double gStart, double gEnd)
        {
            // Each G is a stiffness ratio, or the fixed values 1 or 50, so it is never negative;
            // KCalculator asserts the same.
            Debugging.AssertCondition(gStart >= 0, "gStart sent to GPair");
            Debugging.AssertCondition(gEnd >= 0, "gEnd sent to GPair");
            mGStart = gStart;
            mGEnd = gEnd;
        }

        /// <summary>
        /// G at the start node
        /// </summary>
        public double GStart
        {
            get { return mGStart; }
        }

        /// <summary>
        /// G at the end node
        /// </summary>
        public double GEnd
        {
            get { return mGEnd; }
        }

    }
}
