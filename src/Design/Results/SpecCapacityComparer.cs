/*
 * Orders check unities and specification capacities so the governing one can be picked.
 * CheckUnityComparer ranks higher as worse: an errored unity sits above a valid one, then the
 * larger ratio wins, with null lowest. SpecCapacityComparer ranks lower as controlling: an errored
 * capacity sits below a valid one, then the smaller capacity wins, with null highest so it never
 * controls over a real value.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public class CheckUnityComparer : IComparer<CheckUnity>
    {
        private static readonly CheckUnityComparer _instance = new CheckUnityComparer();

        public static CheckUnityComparer Instance => _instance;

        public int Compare(CheckUnity x, CheckUnity y) => InternalCompare(x, y);

        private static int InternalCompare(CheckUnity x, CheckUnity y)
        {
            // Unities that are identical or equal under == compare as 0 before the null checks.
            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            return ByError(x.Error, y.Error).Map(errorState => errorState == 0 ? ByRatio(x.Ratio, y.Ratio) : errorState);
        }

        // both good is the same, one bad is more than the other good, both bad is equal
        private static int ByError(string xError, string yError) =>
            xError != null ? (yError != null ? 0 : 1) : (yError != null ? -1 : 0);

        private static int ByRatio(double xRatio, double yRatio) =>
            DoubleUtility.Equals(xRatio, yRatio) ? 0 : (xRatio > yRatio ? 1 : -1);

        /// <summary>
        /// Ties return x, so y is returned only when it is strictly worse. For example, ratios 0.7
        /// and 0.9 without errors give y.
        /// </summary>
        public static CheckUnity Worst(CheckUnity x, CheckUnity y) =>
            InternalCompare(x, y).Map(state => state == -1 ? y : x);

        /// <summary>
        /// Empty input gives null rather than calling Max.
        /// </summary>
        public static CheckUnity Worst(params CheckUnity[] unities) =>
            unities.Any() ? unities.Max(Instance) : null;
    }

    public class SpecCapacityComparer : IComparer<SpecCapacity>
    {
        private static readonly SpecCapacityComparer _instance = new SpecCapacityComparer();

        public static SpecCapacityComparer Instance => _instance;

        public int Compare(SpecCapacity x, SpecCapacity y) => InternalCompare(x, y);

        private static int InternalCompare(SpecCapacity x, SpecCapacity y)
        {
            if (x == y) return 0;
            if (x == null) return 1;
            if (y == null) return -1;

            return ByError(x.Error, y.Error).Map(errorComp =>
                    errorComp == 0 ? ByCapacity(x.Capacity, y.Capacity) : errorComp);
        }

        // both good is the same, one bad is worse than the other good, both bad is equal
        private static int ByError(string xError, string yError) =>
            xError != null ? (yError != null ? 0 : -1) : (yError != null ? 1 : 0);

        private static int ByCapacity(double xCapacity, double yCapacity) =>
            DoubleUtility.Equals(xCapacity, yCapacity) ? 0 : (xCapacity > yCapacity ? 1 : -1);

        /// <summary>
        /// Returns y only when x compares greater, so ties keep x. Capacities 120 and 95 give 95,
        /// and any errored capacity wins over a valid one.
        /// </summary>
        public static SpecCapacity Controlling(SpecCapacity x, SpecCapacity y) =>
            InternalCompare(x, y).Map(comp => comp == 1 ? y : x);

        /// <summary>
        /// Min under this comparer picks the controlling capacity; empty input gives null.
        /// </summary>
        public static SpecCapacity Controlling(params SpecCapacity[] capacities) =>
            capacities.Any() ? capacities.Min(Instance) : null;
    }
}
