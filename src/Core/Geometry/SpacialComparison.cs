/*
 * Finds pairs of bounded items that may overlap along one axis by sweeping a sorted list.
 * SortByMinimum orders items by their minimum coordinate on that axis. For each item, the Iterate
 * methods then walk through the sorted neighbours, passing each one to the caller's compare
 * delegate. The walk stops at the first neighbour whose minimum exceeds the item's maximum plus
 * tolerance. The serial and parallel entry points run this scan for every index, or for every item
 * of a first list against a second sorted list, and compare runs only as results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry;

public static class SpacialComparison
{
    /// <summary>
    /// Orders bounds by their minimum on one axis, the same key SortByMinimum uses, so lists sorted
    /// with it suit the sweep.
    /// </summary>
    private class BoundsComparer : IComparer<IBoundsProvider>
    {
        private readonly Cartesian mSort;

        public BoundsComparer(Cartesian sort)
        {
            mSort = sort;
        }

        public int Compare(IBoundsProvider x, IBoundsProvider y)
        {
            return Minimum(x, mSort).CompareTo(Minimum(y, mSort));
        }
    }

    public static IEnumerable<TResult> IterateSerial<T, TResult>(
        this IReadOnlyList<T> sorted,
        Cartesian sortDirection,
        double tolerance,
        Func<T, T, TResult> compare,
        CancellationToken? cancelToken = null)
        where T : IBoundsProvider
    {
        // Each scan looks only at later indices, so each qualifying pair is produced once, with
        // the earlier-sorted item as the first compare argument; n items yield at most n(n-1)/2
        // results.
        return Enumerable.Range(0, sorted.Count).SelectMany(i =>
            Iterate(i, sorted, sortDirection, tolerance, compare, cancelToken)
        );
    }

    public static IEnumerable<TResult> IterateParallel<T, TResult>(
        this IReadOnlyList<T> sorted,
        Cartesian sortDirection,
        double tolerance,
        Func<T, T, TResult> compare,
        CancellationToken cancelToken,
        int maxDegreeOfParallelism)
        where T : IBoundsProvider
    {
        // PLINQ spreads the indices over threads, so result order is not kept and compare may be
        // called concurrently.
        return Enumerable.Range(0, sorted.Count).AsParallel().WithCancellation(cancelToken)
            .WithDegreeOfParallelism(maxDegreeOfParallelism).SelectMany(i =>
                Iterate(i, sorted, sortDirection, tolerance, compare, cancelToken)
            );
    }

    public static IEnumerable<TResult> Iterate<T, TResult>(int index,
        IReadOnlyList<T> sorted,
        Cartesian sortDirection,
        double tolerance,
        Func<T, T, TResult> compare,
        CancellationToken? cancelToken = null)
        where T : IBoundsProvider
    {
        var item = sorted[index];
        // Example: with tolerance 0.5 and the item's maximum at 2.0, a neighbour starting at 2.5
        // is still compared, while one starting at 3.0 ends the loop.
        for (var i = index + 1; i < sorted.Count; i++)
        {
            cancelToken?.ThrowIfCancellationRequested();
            var other = sorted[i];
            // The break relies on ascending minima along sortDirection: once one neighbour starts
            // past the limit, every later one does too.
            if (Minimum(other, sortDirection) > (Maximum(item, sortDirection) + tolerance))
                break;
            yield return compare(item, other);
        }
    }

    public static IEnumerable<TResult> IterateFromStart<T, TResult>(int index,
        IReadOnlyList<T> sorted,
        Cartesian sortDirection,
        double tolerance,
        Func<T, T, TResult> compare,
        CancellationToken? cancelToken = null)
        where T : IBoundsProvider
    {
        var item = sorted[index];
        // Starts at index 0, so entries before the item are compared as well; only the item itself
        // is skipped.
        for (var i = 0; i < sorted.Count; i++)
        {
            if (index == i) continue;

            cancelToken?.ThrowIfCancellationRequested();
            var other = sorted[i];
            if (Minimum(other, sortDirection) > (Maximum(item, sortDirection) + tolerance))
                break;
            yield return compare(item, other);
        }
    }

    public static IEnumerable<TResult> IterateSerial<T1, T2, TResult>(IReadOnlyList<T1> sortedOne,
        IReadOnlyList<T2> sortedTwo,
        Cartesian sortDirection,
        double tolerance,
        Func<T1, T2, TResult> compare,
        CancellationToken? cancelToken = null)
        where T1 : IBoundsProvider
        where T2 : IBoundsProvider
    {
        // Both lists must be sorted by minimum on the same axis, and results always put
        // sortedOne's item first.
        return sortedOne.SelectMany(item =>
            Iterate(item, sortedTwo, sortDirection, tolerance, compare, cancelToken)
        );
    }

    public static IEnumerable<TResult> IterateParallel<T1, T2, TResult>(this IReadOnlyList<T1> sortedOne,
        IReadOnlyList<T2> sortedTwo,
        Cartesian sortDirection,
        double tolerance,
        Func<T1, T2, TResult> compare,
        CancellationToken cancelToken,
        int maxDegreeOfParallelism)
        where T1 : IBoundsProvider
        where T2 : IBoundsProvider
    {
        return sortedOne.AsParallel().WithCancellation(cancelToken).WithDegreeOfParallelism(maxDegreeOfParallelism)
            .SelectMany(item =>
                Iterate(item, sortedTwo, sortDirection, tolerance, compare, cancelToken)
            );
    }

    public static IEnumerable<TResult> Iterate<T1, T2, TResult>(T1 item,
        IEnumerable<T2> sortedCollection,
        Cartesian sortDirection,
        double tolerance,
        Func<T1, T2, TResult> compare,
        CancellationToken? cancelToken = null)
        where T1 : IBoundsProvider
        where T2 : IBoundsProvider
    {
        // The scan starts again at the beginning of sortedCollection for every item.
        foreach (var other in sortedCollection)
        {
            cancelToken?.ThrowIfCancellationRequested();
            if (Minimum(other, sortDirection) > (Maximum(item, sortDirection) + tolerance))
                break;
            yield return compare(item, other);
        }
    }

    public static IReadOnlyList<T> SortByMinimum<T>(this IEnumerable<T> items, Cartesian direction)
        where T : IBoundsProvider
    {
        // Returns a sorted array; OrderBy is stable, so items with equal minima keep their input
        // order.
        return items.OrderBy(m => Minimum(m, direction)).ToArray();
    }

    /// <summary>
    /// Reads the coordinate on the given axis from the minimum point of the item's bounds.
    /// </summary>
    private static double Minimum(IBoundsProvider bounded, Cartesian direction)
    {
        return bounded.Bounds.MinimumPoint.XYZ(direction);
    }

    private static double Maximum(IBoundsProvider bounded, Cartesian direction)
    {
        return bounded.Bounds.MaximumPoint.XYZ(direction);
    }

    // ReSharper disable once UnusedMember.Global
    // part of library
    public static IComparer<IBoundsProvider> MinimumComparer(Cartesian dir)
    {
        return new BoundsComparer(dir);
    }
}
