/*
 * Extension methods that read values from an ILineResult, whose values are stored at indexed
 * locations along a length. The generic overloads check the result and turn a direction into a
 * Func<int, double> through ToFunc. They then pass it to the non-generic helpers, which work on
 * any ILineResult with that function. A ratio is turned into an offset by multiplying it by
 * Length. SetupInterpolation finds the two stored offsets on either side of an offset and the
 * fraction between them, and Interpolate blends the two values linearly. The When lookups do not
 * interpolate; they snap to the nearest stored location.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Engineering.Results
{
    public static class LineResultExtensions
    {
        #region Value At Location
        public static double ValueAtOffset<TResult>(this ILineResult<TResult> result, TResult direction, double offset)
        {
            result.AssertObject("result sent to LineResultExtensions.ValueAtOffset");
            // The direction is bound into a per-index reader, so interpolation runs over the
            // result's own stored offsets through GetOffsets.
            return ValueAtOffset(result, result.ToFunc(direction), offset);
        }

        public static double ValueAtRatio<TResult>(this ILineResult<TResult> result, TResult direction, double ratio)
        {
            result.AssertObject("result sent to LineResultExtensions.ValueAtOffset");
            return ValueAtRatio(result, result.ToFunc(direction), ratio);
        }

        public static double ValueAtRatio<TResult>(this ILineResult<TResult> result, TResult direction, int location, int totalLocations)
        {
            result.AssertObject("result sent to LineResultExtensions.ValueAtOffset");
            return ValueAtRatio(result, result.ToFunc(direction), location, totalLocations);
        }

        /// <summary>
        /// If the requested grid has as many points as the result, the location index is used
        /// directly. Otherwise the grid is taken as evenly spaced over Length and the nearest
        /// stored location is used, with no interpolation.
        /// </summary>
        public static IWhen WhenAtRatio<TResult>(this ILineResult<TResult> result, TResult type, int location, int totalLocations)
        {
            if (totalLocations == result.Locations)
                return result.When(type, location);

            // This is the step between points of an evenly spaced grid. For example, Length 10 and
            // totalLocations 5 give a step of 2.5, so location 3 maps to offset 7.5.
            double offset = ((double)1 / (totalLocations - 1)) * result.Length;
            return result.WhenAtOffset(type, location * offset);
        }

        public static IWhen WhenAtOffset<TResult>(this ILineResult<TResult> result, TResult type, double offset)
        {
            // The offset goes through DoubleUtility.CorrectForRange against 0..Length with
            // tolerance 1e-08 before the bounds are asserted.
            DoubleUtility.CorrectForRange(ref offset, 0, result.Length, 1e-08);
            (offset >= 0).AssertCondition("negative offset sent to LineResultExtensions.WhenAtOffset");
            (offset <= result.Length).AssertCondition("offset greater than length sent to LineResultExtensions.WhenAtOffset");
            // This picks the stored location index whose offset is closest to the requested
            // offset.
            int index = MoreLinq.MinBy(Enumerable.Range(0, result.Locations), i => Math.Abs(offset - result.Offset(i)));

            return result.When(type, index);
        }
        #endregion

        #region Values
        public static IReadOnlyList<double> Values<TResult>(this ILineResult<TResult> result, TResult direction)
        {
            result.AssertObject("result sent to LineResultExtensions.Values");
            return Values(result, result.ToFunc(direction));
        }

        public static IReadOnlyList<double> Values<TResult>(this ILineResult<TResult> result, TResult direction, int locations)
        {
            result.AssertObject("result sent to LineResultExtensions.Values");
            return Values(result, result.ToFunc(direction), locations);
        }

        public static IReadOnlyList<double> Values<TResult>(this ILineResult<TResult> result, TResult direction, IReadOnlyList<double> ratios)
        {
            result.AssertObject("result sent to LineResultExtensions.Values");
            return Values(result, result.ToFunc(direction), ratios);
        }

        public static ResultRange GetRange<TResult>(this ILineResult<TResult> result, TResult direction, ETUnit unit, string modelName)
        {
            result.AssertObject("result sent to LineResultExtensions.Values");
            return GetRange(result, result.ToFunc(direction), unit, modelName);
        }

        public static bool HasNanOrInfinity<TResult>(this ILineResult<TResult> result, IEnumerable<TResult> directions)
        {
            result.AssertObject("result sent to LineResultExtensions.HasNanOrInfinity");
            directions.AssertObject("directions sent to LineResultExtensions.HasNanOrInfinity");

            // Only stored values are scanned, and Any stops at the first direction that has a NaN
            // or infinite value.
            return directions.Any(d => result.Values(d).Any(v => v.IsNanOrInfinity()));
        }
        #endregion

        #region Inflections
        public static IEnumerable<double> Inflections<TResult>(this ILineResult<TResult> result, TResult direction, double? zeroOverride)
        {
            result.AssertObject("result sent to LineResultExtension.Inflections");
            return Inflections(result, result.ToFunc(direction), zeroOverride);
        }
        #endregion

        public static double EvenlySpacedOffset(this ILineResult result, int location)
        {
            result.AssertObject("result sent to LineResultExtensions.Offset");
            return EvenlySpacedOffset(result.Length, result.Locations, location);
        }

        #region Helpers
        private static Func<int, double> ToFunc<TResult>(this ILineResult<TResult> result, TResult direction)
        {
            result.AssertObject("result sent to LineResultExtensions.Func");
            // The lambda captures the result and the direction, so each call reads the indexer
            // result[direction, i] at the time it runs.
            return new Func<int, double>(i => result[direction, i]);
        }

        public static double ValueAtOffset(ILineResult result, Func<int, double> func, double offset)
        {
            result.AssertObject("result in LineResultExtensions.Value");
            func.AssertObject("func in LineResultExtensions.Value");
            // This interpolates over the actual stored offsets, so uneven spacing of the result's
            // locations is respected.
            return Interpolate(func, offset, result.GetOffsets());
        }

        public static double ValueAtRatio(ILineResult result, Func<int, double> func, double ratio)
        {
            result.AssertObject("result in LineResultExtensions.ValuetAtRatio");
            func.AssertObject("func in LineResultExtensions.ValueAtRatio");
            DoubleUtility.CorrectForRange(ref ratio, 0, 1, -1);
            (0 <= ratio && ratio <= 1).AssertCondition("ratio out of range LineResultExtensions.ValuetAtRatio");

            // A ratio of 0 maps to the start of the line and 1 maps to Length. For example, 0.25
            // on a length of 8 gives offset 2.
            double offset = ratio * result.Length;
            return ValueAtOffset(result, func, offset);
        }

        public static double ValueAtRatio(ILineResult result, Func<int, double> func, int location, int totalLocations)
        {
            result.AssertObject("result in LineResultExtensions.ValueAtRatio");
            func.AssertObject("func in LineResultExtensions.ValueAtRatio");
            (totalLocations > 1).AssertCondition("bad number of result locations in LineResultExtensions.ValueAtRatio");
            (0 <= location && location < totalLocations).AssertCondition("location out of bounds in LineResultExtensions.ValueAtRatio");

            // When the grid sizes match, the stored value is returned without going through
            // interpolation.
            if (totalLocations == result.Locations)
                return func(location);

            double maxLocation = totalLocations - 1;
            // The location is turned into a ratio of the last index. For example, location 2 of 5
            // gives 2 / 4 = 0.5.
            double ratio = location / maxLocation;
            return ValueAtRatio(result, func, ratio);
        }

        public static IReadOnlyList<double> Values(ILineResult result, Func<int, double> func)
        {
            result.AssertObject("result in LineResultExtensions.Values");
            func.AssertObject("func in LineResultExtensions.Values");
            // The list is built eagerly, with one value per stored location in index order.
            return Enumerable.Range(0, result.Locations).Select(i => func(i)).ToList();
        }

        public static IReadOnlyList<double> Values(ILineResult result, Func<int, double> func, int locations)
        {
            result.AssertObject("result in LineResultExtensions.Values");
            func.AssertObject("func in LineResultExtensions.Value");
            (locations > 1).AssertCondition("bad number of result locations in LineResultExtensions.Values");

            // This resamples the result onto an evenly spaced grid of the given size, which may
            // differ from the stored count.
            return Enumerable.Range(0, locations).Select(l => ValueAtRatio(result, func, l, locations)).ToList();
        }

        public static IReadOnlyList<double> Values(ILineResult result, Func<int, double> func, IReadOnlyList<double> ratios)
        {
            result.AssertObject("result in LineResultExtensions.Values");
            func.AssertObject("func in LineResultExtensions.Value");
            ratios.AssertObject("ratios LineResultExtensions.Values");

            return ratios.Select(r => ValueAtRatio(result, func, r)).ToList();
        }

        public static ResultRange GetRange(ILineResult result, Func<int, double> func, ETUnit unit, string modelName)
        {
            result.AssertObject("result in LineResultExtensions.GetRange");
            IReadOnlyList<double> values = Values(result, func);

            // Max and Min come from stored values only, with no interpolated points. An empty
            // result makes LINQ's Max throw.
            return new ResultRange(values.Max(), values.Min(), unit, modelName);
        }

        /// <summary>
        /// This lazily yields the offsets where the values reach or cross zero. The function is
        /// only called while the sequence is being enumerated.
        /// </summary>
        public static IEnumerable<double> Inflections(ILineResult result, Func<int, double> func, double? zeroOverride)
        {
            // When no override is given, DoubleUtility.Tolerance is the threshold for counting a
            // value as zero.
            double zero = zeroOverride ?? DoubleUtility.Tolerance;
            for (int i = 0; i < result.Locations; i++)
            {
                double value = func(i);
                // A value within tolerance of zero is reported at its own stored offset.
                if (value.IsZeroWithTolerance(zero))
                    yield return result.Offset(i);
                else if (i > 0)
                {
                    double priorValue = func(i - 1);
                    // A sign change between neighbours is reported only when the earlier value is
                    // not itself near zero. That earlier value was already yielded, so this avoids
                    // reporting it twice. The two (value, offset) pairs and a target of 0 are
                    // passed to LinearInterpolateY3.
                    if (!priorValue.IsZeroWithTolerance(zero) && value * priorValue < 0)
                        yield return DoubleUtility.LinearInterpolateY3(priorValue, result.Offset(i - 1), value, result.Offset(i), 0);
                }
            }
        }

        public static double Interpolate(Func<int, double> func, double offset, int locations, double length)
        {
            // This builds an evenly spaced offset grid from 0 to length and interpolates over it.
            IReadOnlyList<double> locs = Enumerable.Range(0, locations).Select(i => EvenlySpacedOffset(length, locations, i)).ToList();
            return Interpolate(func, offset, locs);
        }

        public static double Interpolate(Func<int, double> func, double offset, IReadOnlyList<double> locations)
        {
            func.AssertObject("func sent to LineResultExtensions.Interpolate");

            InterpolationData data = SetupInterpolation(offset, locations);
            double val1 = func(data.Loc1);
            // With Percent 0 the offset sits on Loc1, so the function is never called for Loc2.
            if (data.Percent > 0)
            {
                double val2 = func(data.Loc2);

                // This is a linear blend. For example, val1 4, val2 8 and Percent 0.25 give 5.
                return (val2 - val1) * data.Percent + val1;
            }
            else
                return val1;
        }

        private static InterpolationData SetupInterpolation(double offset, IReadOnlyList<double> locations)
        {
            // The last location is taken as the total length, so the locations are expected in
            // ascending order starting from 0.
            double length = locations.Last();
            (locations.Count > 1).AssertCondition("locations sent to LineResultExtensions.Interpolate");
            (length > 0).AssertCondition("length sent to LineResultExtensions.Interpolate");

            DoubleUtility.CorrectForRange(ref offset, 0, length, 1e-08);
            (offset >= 0).AssertCondition("negative offset sent to LineResultExtensions.Interpolate");
            (offset <= length).AssertCondition("offset greater than length sent to LineResultExtensions.Interpolate");

            // This counts the locations strictly below the offset, minus one. For [0, 2, 4, 6] and
            // offset 3 it gives loc1 1; offset 0 gives -1, which is raised to 0.
            int loc1 = locations.TakeWhile(l => l < offset).Count() - 1;
            if (loc1 == -1)
                loc1++;
            else if (loc1 == locations.Count - 1)
                loc1--;
            // Loc2 is always the neighbour just after Loc1. An offset exactly on an interior point
            // uses the lower segment with percent 1, so offset 2 gives loc1 0, loc2 1.
            int loc2 = loc1 + 1;
            double distance = locations[loc2] - locations[loc1];
            // For example, with locations [0, 2, 4, 6] and offset 3: (3 - 2) / (4 - 2) = 0.5.
            double percent = (offset - locations[loc1]) / distance;
            DoubleUtility.CorrectForRange(ref percent, 0, 1, -1);

            return new InterpolationData(loc1, loc2, percent);
        }

        /// <summary>
        /// This gives the offset of a point in an evenly spaced grid, including both ends.
        /// </summary>
        private static double EvenlySpacedOffset(double length, int locations, int location)
        {
            (location >= 0 && location < locations).AssertCondition("location out of range in LineResultExtensions.Offset");

            double maxLocation = locations - 1;
            // For example, length 10 with 5 locations gives location 3 an offset of 3 / 4 × 10 =
            // 7.5.
            double result = location / maxLocation * length;
            DoubleUtility.CorrectForRange(ref result, 0, length, -1);

            return result;
        }

        private static IReadOnlyList<double> GetOffsets(this ILineResult result)
        {
            // The list is materialized, so SetupInterpolation can index it and call Last on it
            // without calling Offset again.
            return Enumerable.Range(0, result.Locations).Select(i => result.Offset(i)).ToList();
        }

        /// <summary>
        /// This holds the two adjacent location indices that bracket an offset, and Percent, the
        /// fraction of the way from Loc1 to Loc2.
        /// </summary>
        private class InterpolationData
        {
            public readonly int Loc1;
            public readonly int Loc2;
            public readonly double Percent;

            public InterpolationData(int i1, int i2, double percent)
            {
                this.Loc1 = i1;
                this.Loc2 = i2;
                this.Percent = percent;
            }
        }
        #endregion
    }
}
