/*
 * Tracks the running high and low of a series of values for a report's extreme rows. Consider
 * folds each new value into an immutable pair according to the Included mode and returns either a
 * new pair or the same one. IsHigh and IsLow then test a value against the finished pair. When
 * considerZero is false, most steps skip zero values through the shared SkipZero check.
 */
using System;

namespace IXRARIX.Data.Report
{
    public class ExtremePair
    {
        private readonly double? mMax;
        private readonly double? mMin;

        public double? Max { get { return mMax; } }
        public double? Min { get { return mMin; } }

        public ExtremePair(double? max, double? min)
        {
            mMax = max;
            mMin = min;
        }

        /// <summary>
        /// Pairs are never mutated, so the caller must keep the returned pair. current must not be
        /// null because every case reads it; a fold can start from a pair whose Max and Min are
        /// both null.
        /// </summary>
        public static ExtremePair Consider(ExtremePair current, double newValue, Included method, bool considerZero)
        {
            switch (method)
            {
                case Included.MaxAndMin:
                    // CurrentMax and CurrentMin substitute newValue for a missing side, so the
                    // first value fills both Max and Min.
                    return SkipZero(newValue, considerZero) ? current : new ExtremePair(Core.Utility.DoubleUtility.Max(CurrentMax(current, newValue), CurrentMin(current, newValue), newValue), Core.Utility.DoubleUtility.Min(CurrentMax(current, newValue), CurrentMin(current, newValue), newValue));
                case Included.Max:
                    // Max mode keeps only Max. Min is always null in the result, even when a zero
                    // is skipped.
                    return SkipZero(newValue, considerZero) ? new ExtremePair(current.Max, null) : Core.Utility.FunctionalExtensions.Map(Core.Utility.DoubleUtility.Max(CurrentMax(current, newValue), newValue), d => new ExtremePair(d, null));
                case Included.Min:
                    return SkipZero(newValue, considerZero) ? new ExtremePair(null, current.Min) : Core.Utility.FunctionalExtensions.Map(Core.Utility.DoubleUtility.Min(CurrentMin(current, newValue), newValue), d => new ExtremePair(null, d));
                case Included.MaxAndMinIfSignChanges:
                    // Max and Min are kept together only while they have opposite signs. A zero
                    // cannot extend either side: with considerZero it fills an empty side with 0,
                    // otherwise that side becomes null. Comparisons against a null side are false.
                    if (Core.Utility.DoubleUtility.IsZero(newValue))
                    {
                        if (current.Max > 0 && current.Min < 0)
                            return current;
                        if (current.Max > 0)
                            return new ExtremePair(current.Max, ZeroIfConsidered(considerZero));
                        if (current.Min < 0)
                            return new ExtremePair(ZeroIfConsidered(considerZero), current.Min);
                        return new ExtremePair(ZeroIfConsidered(considerZero), null);
                    }
                    // Example: current (null, null) and newValue 5. ExtendOrStart gives
                    // Math.Max(-5, 5) = 5. KeepUnless takes the sign of -5, which is negative, so
                    // the null Min stays, giving (5, null). A later -2 sets Min to -2 and keeps
                    // Max 5 because it is positive.
                    return new ExtremePair(newValue > 0 ? ExtendOrStart(current.Max, newValue, System.Math.Max) : KeepUnless(current.Max, newValue, considerZero, i => i < 0),
                        newValue > 0 ? KeepUnless(current.Min, newValue, considerZero, i => i > 0) : ExtendOrStart(current.Min, newValue, System.Math.Min));
                case Included.Extreme:
                    // Here the pair is treated as one signed value, with each null side read as 0.
                    double tmp = Core.Utility.DoubleUtility.ExtremeWithSign(current.Max ?? 0, current.Min ?? 0);
                    // The result goes into Max with Min null. A skipped zero is dropped only when
                    // the extreme so far is zero; otherwise it passes into ExtremeWithSign like
                    // any other value.
                    return Core.Utility.FunctionalExtensions.Map(SkipZero(newValue, considerZero) && Core.Utility.DoubleUtility.IsZero(tmp) ? null : (double?)Core.Utility.DoubleUtility.ExtremeWithSign(tmp, newValue), d => new ExtremePair(d, null));
                default:
                    // Reached only for an Included value that has no case above.
                    throw new Core.Utility.IXRARIXException("Added a new Included value");
            }
        }

        private static double CurrentMax(ExtremePair current, double newValue)
        {
            return current.Max ?? newValue;
        }

        private static double CurrentMin(ExtremePair current, double newValue)
        {
            return current.Min ?? newValue;
        }

        private static double? ZeroIfConsidered(bool considerZero)
        {
            return considerZero ? 0.0 : null;
        }

        /// <summary>
        /// Seeding a missing side with -newValue makes func return newValue, e.g. Math.Max(-5, 5) =
        /// 5 or Math.Min(4, -4) = -4.
        /// </summary>
        private static double ExtendOrStart(double? d, double newValue, Func<double, double, double> func)
        {
            return func(d ?? -newValue, newValue);
        }

        private static double? KeepUnless(double? d, double newValue, bool considerZero, Func<int, bool> func)
        {
            // Returns null when d's sign satisfies func, or when d is zero and zeros are skipped.
            // A null d is replaced by -newValue, whose sign never satisfies func here, so null
            // stays null.
            return Core.Utility.FunctionalExtensions.Map(Math.Sign(d ?? -newValue), i => func(i) || SkipZero(i, considerZero) ? null : d);
        }

        /// <summary>
        /// False when no Max exists. In Extreme mode magnitudes are compared because Max holds a
        /// signed extreme.
        /// </summary>
        public static bool IsHigh(ExtremePair pair, double value, Included method, bool considerZero)
        {
            if (!pair.Max.HasValue)
                return false;
            double max = pair.Max.Value;
            if (method == Included.Extreme)
                return IsAtLeast(Math.Abs(value), Math.Abs(max), considerZero);
            else
                return IsAtLeast(value, max, considerZero);
        }

        public static bool IsLow(ExtremePair pair, double value, Included method, bool considerZero)
        {
            // Extreme mode never reports a low. A null Min makes the lifted sum null and the
            // comparison false.
            return method != Included.Extreme && !SkipZero(value, considerZero) && value <= pair.Min + Core.Utility.DoubleUtility.Tolerance;
        }
    
        private static bool IsAtLeast(double v, double m, bool considerZero)
        {
            // Tolerance lets a value that matches the extreme within rounding count as reaching
            // it.
            return !SkipZero(v, considerZero) && v >= m - Core.Utility.DoubleUtility.Tolerance;
        }

        private static bool SkipZero(double d, bool considerZero) => !considerZero && Core.Utility.DoubleUtility.IsZero(d);
    }
}
