using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

#pragma warning disable SA1649

namespace IXRARIX.Core.Utility {

    /// <summary>
    /// Extensions to LINQ to Objects functionality, provided by extension methods in the standard System.Linq style.
    /// </summary>
    public static class MoreLinq {
        /// <summary>
        /// Returns distinct elements from a sequence by using a specified key comparer.
        /// </summary>
        /// <remarks>
        /// The DistinctBy operator causes deferred execution of the source sequence. When the sequence is enumerated, the
        /// DistinctBy operator enumerates the source sequence and yields each element that has a unique key. The key for
        /// each element is computed using the specified keySelector. In addition, the keys are compared as specified by
        /// the comparer. For example:
        /// IEnumerable&lt;Foo&gt; distinct = foos.DistinctBy(f => f.Key, StringComparer.OrdinalIgnoreCase);
        /// Here, 'foos' is a sequence of objects of some 'Foo' type that has a key of a string type. The results will be
        /// evaluated against the case-insensitive value of that key and duplicates will be thrown away.
        /// </remarks>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of the projected key for each element</typeparam>
        /// <param name="source">Sequence to filter</param>
        /// <param name="keySelector">Projection for determining "distinctness"</param>
        /// <param name="comparer">The equality comparer to use to determine whether or not keys are equal.</param>
        /// <returns>A sequence consisting of distinct elements from the source sequence, comparing them by the specified key projection.</returns>
        /// <seealso cref="System.Linq.Enumerable.Distinct{TSource}(IEnumerable{TSource})"/>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer) {
            var knownKeys = new HashSet<TKey>(comparer);
            foreach (var element in source) {
                if (knownKeys.Add(keySelector(element)))
                    yield return element;
            }
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using the default equality comparer to compare key values.
        /// </summary>
        /// <remarks>
        /// The DistinctBy operator causes deferred execution of the source sequence. When the sequence is enumerated, the
        /// DistinctBy operator enumerates the source sequence and yields each element that has a unique key. The key for
        /// each element is computed using the specified keySelector. For example:
        /// IEnumerable&lt;Foo&gt; distinct = foos.DistinctBy(f => f.Key);
        /// Here, 'foos' is a sequence of objects of some 'Foo' type that has a key of a string type. The results will be
        /// evaluated against the value of that key and duplicates will be thrown away. Duplicate detection is performed
        /// using the default equality semantics of the key type.
        /// </remarks>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of the projected key for each element</typeparam>
        /// <param name="source">Sequence to filter</param>
        /// <param name="keySelector">Projection for determining "distinctness"</param>
        /// <returns>A sequence consisting of distinct elements from the source sequence, comparing them by the specified key projection.</returns>
        /// <seealso cref="System.Linq.Enumerable.Distinct{TSource}(IEnumerable{TSource})"/>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector) {
            return DistinctBy(source, keySelector, EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Returns the minimum value in a generic sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <param name="source">Sequence to find minimal element in.</param>
        /// <param name="comparer">The comparer to use to check for minimum values</param>
        /// <returns>The minimum value in the sequence.</returns>
        [System.Diagnostics.Contracts.Pure]
        public static TSource Min<TSource>(this IEnumerable<TSource> source, IComparer<TSource> comparer) {
            return MinBy(source, item => item, comparer);
        }

        /// <summary>
        /// Returns the minimum value in a generic sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of selected item used to compare items</typeparam>
        /// <param name="source">Sequence to find minimal element in.</param>
        /// <param name="selector">The selector to use to pick the items to compare for equality.</param>
        /// <returns>The minimum valueu in the sequence</returns>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
            where TKey : IComparable {
            return MinBy(source, selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Returns the minimum value in a generic sequence.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of selected item used to compare items</typeparam>
        /// <param name="source">Sequence to find minimal element in.</param>
        /// <param name="selector">The selector to use to pick the items to compare for equality.</param>
        /// <param name="comparer">The comparer to use to check for minimum values</param>
        /// <returns>The minimum valueu in the sequence</returns>
        /// <seealso cref="System.Linq.Enumerable.Min{TSource}(IEnumerable{TSource})"/>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer) {
            Debugging.AssertObject(source, "source sent to MinBy");
            Debugging.AssertObject(selector, "selector sent to MinBy");
            Debugging.AssertObject(comparer, "comparer sent to MinBy");
            using (var it = source.GetEnumerator()) {
                if (!it.MoveNext())
                    throw new InvalidOperationException("Sequence was empty");

                TSource min = it.Current;
                var minKey = selector(min);

                while (it.MoveNext()) {
                    var candidate = it.Current;
                    var candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, minKey) < 0) {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }

                return min;
            }
        }

        /// <summary>
        /// Returns the maximum value in a generic sequence using the specified comparer.
        /// Throws if the sequence is empty.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <param name="source">Sequence to find maximal element in.</param>
        /// <param name="comparer">Comparer to use to check for maximum values</param>
        /// <returns>The maximum value in the sequnce.</returns>
        /// <seealso cref="System.Linq.Enumerable.Max{T}(System.Collections.Generic.IEnumerable{T})"/>
        [System.Diagnostics.Contracts.Pure]
        public static TSource Max<TSource>(this IEnumerable<TSource> source, IComparer<TSource> comparer) {
            return MaxBy(source, item => item, comparer);
        }

        /// <summary>
        /// Returns the element of a generic sequence with the maximum selected value using the default
        /// <see cref="Comparer{T}"/>. Throws if the sequence is empty.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <typeparam name="TKey">Type of selected item used to compare items</typeparam>
        /// <param name="source">Sequence to find maximal element in.</param>
        /// <param name="selector">The selector to use to pick the items to compare for equality.</param>
        /// <returns>The maximum value in the sequence</returns>
        /// <seealso cref="System.Linq.Enumerable.Max{T}(IEnumerable{T})"/>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
            where TKey : IComparable {
            return MaxBy(source, selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Returns the element of a generic sequence with the maximum selected value using the specified comparer.
        /// Throws if the sequence is empty.
        /// </summary>
        /// <typeparam name="TSource">Type of the source sequence</typeparam>
        /// <param name="source">Sequence to find maximal element in.</param>
        /// <param name="comparer">The comparer to use to check for maximum values</param>
        /// <typeparam name="TKey">Type of selected item used to compare items</typeparam>
        /// <param name="selector">The selector to use to pick the items to compare for equality.</param>
        /// <returns>The maximum value in the sequence</returns>
        /// <seealso cref="System.Linq.Enumerable.Max{T}(IEnumerable{T})"/>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector,
                                                   IComparer<TKey> comparer) {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            using (var it = source.GetEnumerator()) {
                if (!it.MoveNext())
                    throw new InvalidOperationException("Sequence contains no elements");

                TSource max = it.Current;
                var maxKey = selector(max);

                while (it.MoveNext()) {
                    var candidate = it.Current;
                    var candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, maxKey) > 0) {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// Returns the element in the sequence where the 'transform' returns the maximum value. If
        /// the maximum value produced by transform is equal to or below zero, null is returned.
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public static T PositiveExtreme<T>(this IEnumerable<T> items, Func<T,double> transform, double zeroTol) {
            var max     = items.MaxBy(transform);
            double maxValue = transform(max);
            if (maxValue is > 0 && !DoubleUtility.IsZeroWithTolerance(maxValue, zeroTol))
                return max;
            return default;
        }

        /// <summary>
        /// Returns the element in the sequence where the 'transform' returns the minimum value. If
        /// the minimum value produced by transform is equal to or above zero, null is returned.
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public static T NegativeExtreme<T>(this IEnumerable<T> items, Func<T,double> transform, double zeroTol) {
            var min     = items.MinBy(transform);
            double minValue = transform(min);
            if (minValue is < 0 && !DoubleUtility.IsZeroWithTolerance(minValue, zeroTol))
                return min;
            return default;
        }

        /// <summary>Return the index of the maximum value</summary>
        [System.Diagnostics.Contracts.Pure]
        public static int MaxIndex(this IReadOnlyList<double> values) =>
            values.Select((x,i) => (x,i)).MaxBy(pair => pair.x).i;

        /// <summary>Return the index of the minimum value</summary>
        [System.Diagnostics.Contracts.Pure]
        public static int MinIndex(this IReadOnlyList<double> values) =>
            values.Select((x,i) => (x,i)).MinBy(pair => pair.x).i;

    #region PORTFOLIO

        /// <summary>
        /// Returns elements from a sequence up until a specified condition is true,
        /// including the matching element.
        /// </summary>
        /// <remarks>
        /// The TakeUntilInclusive operator is a hybrid of TakeWhile and SkipWhile. It yields elements from the source
        /// sequence until a matching element is encountered. That matching element is also yielded from the resulting
        /// sequence, after which no further elements are yielded.
        /// </remarks>
        /// <typeparam name="T">Type of the source sequence</typeparam>
        /// <param name="source">Sequence to return elements from</param>
        /// <param name="predicate">Condition indicating when to stop returning elements</param>
        /// <returns>
        /// A sequence containing the elements from the source sequence up until the specified
        /// condition is true, including the matching element.
        /// </returns>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> TakeUntilInclusive<T>(this IEnumerable<T> source, Func<T, bool> predicate) {
            foreach (var element in source) {
                yield return element;
                if (predicate(element))
                    break;
            }
        }

        /// <summary>Take a series and if it has one element exactly return it, otherwise false.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static bool SingleOrFalse<TSource>(this IEnumerable<TSource> series, out TSource single) =>
             series.SingleOrFalse(_ => true, out single);

        /// <summary>Take a series and if it has one element exactly return it, otherwise false.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static bool SingleOrFalse<TSource>(this IEnumerable<TSource> series, Func<TSource, bool> predicate, out TSource single) {
            var matches = series.Where(predicate).ToList();
            if (matches.Count != 1) { single = default; return false; }
            single = matches[0];
            return true;
        }

        /// <summary>Take a series and if it has one element exactly return it, otherwise
        /// return the default value</summary>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MatchOneOrDefault<TSource>(this IEnumerable<TSource> series, Func<TSource, bool> predicate) =>
            series.SingleOrFalse(predicate, out var single) ? single : default;

        /// <summary>Take a series and if it has one element exactly return it, otherwise
        /// return the default value</summary>
        [System.Diagnostics.Contracts.Pure]
        public static TSource MatchOneOrDefault<TSource>(this IEnumerable<TSource> series) =>
            series.MatchOneOrDefault(_ => true);

        [System.Diagnostics.Contracts.Pure]
        public static double MaxOrZero(this IEnumerable<double> source) => source.MaxOrValue(0.0);

        [System.Diagnostics.Contracts.Pure]
        public static double MaxOrZero<T>(this IEnumerable<T> source, Func<T, double> transform) => source.MaxOrValue(transform, 0.0);

        [System.Diagnostics.Contracts.Pure]
        public static double MaxOrValue(this IEnumerable<double> source, double defaultValue) => source.MaxOrValue(current => current, defaultValue);

        [System.Diagnostics.Contracts.Pure]
        public static double MaxOrValue<T>(this IEnumerable<T> source, Func<T, double> transform, double defaultValue) {
            return source.CompareOrValue(transform, defaultValue, Enumerable.Max);
        }

        [System.Diagnostics.Contracts.Pure]
        public static double MinOrZero(this IEnumerable<double> source) => source.MinOrValue(0.0);

        [System.Diagnostics.Contracts.Pure]
        public static double MinOrZero<T>(this IEnumerable<T> source, Func<T, double> transform) => source.MinOrValue(transform, 0.0);

        [System.Diagnostics.Contracts.Pure]
        public static double MinOrValue(this IEnumerable<double> source, double defaultValue) => source.MinOrValue(current => current, defaultValue);

        [System.Diagnostics.Contracts.Pure]
        public static double MinOrValue<T>(this IEnumerable<T> source, Func<T, double> transform, double defaultValue)
            => source.CompareOrValue(transform, defaultValue, Enumerable.Min);

        /// <summary>
        /// If empty return default, otherwise do compare
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        static double CompareOrValue<T>(this IEnumerable<T> source, Func<T, double> transform, double defaultValue, Func<IEnumerable<T>, Func<T, double>, double> extreme) {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (transform == null) throw new ArgumentNullException(nameof(transform));
            if (extreme == null) throw new ArgumentNullException(nameof(extreme));

            return !source.Any() ? defaultValue : extreme(source, transform);
        }

    #endregion

        /// <summary>True if it has at least 2 distinct elements</summary>
        [System.Diagnostics.Contracts.Pure]
        public static bool Varies<T>(this IEnumerable<T> items) => items.Distinct().Skip(1).Any();
        [System.Diagnostics.Contracts.Pure]
        public static bool Varies<T>(this IEnumerable<T> items, IEqualityComparer<T> comparer) => items.Distinct(comparer).Skip(1).Any();

        /// <summary>
        /// The first of each group of elements that the test calls equal, in the order of the source.
        /// The test needs no hash code, so it may compare with a tolerance.
        /// </summary>
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Func<T, T, bool> equal) {
            var kept = new List<T>();
            foreach (var item in source) {
                if (kept.Any(k => equal(k, item))) continue;
                kept.Add(item);
                yield return item;
            }
        }

        /// <summary>Tests if a list has duplicates using the default comparer</summary>
        [System.Diagnostics.Contracts.Pure]
        public static bool HasDuplicates<T>(this IEnumerable<T> items) {
            var hash = new HashSet<T>();
            return items.Any(i => !hash.Add(i));
        }

        /// <summary>Add a range of items to a collection (a HashSet doesn't care if they are already there)</summary>
        public static void AddRange<T>(this ICollection<T> set, IEnumerable<T> range) {
            foreach (var i in range) set.Add(i);
        }

        /// <summary>
        /// Support better lambda definition by changing type inference scenarios
        /// By default the compiler will always choose System.Object as the resulting type
        /// So this gives type resolution much closer to the way its used
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(params T[] objects) => objects;

        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> SequenceOne<T>(this T input) {
           yield return input;
        }

        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> Enumerate2D<T>(int icount, int jcount, Func<int, int, T> func)
            => Enumerable.Range(0, icount).SelectMany(i => Enumerable.Range(0, jcount).Select(j => func(i, j)));

        /// <summary>Get each of the inclusive steps from start to end given step rate
        /// If stepCount does not exactly include end, the last step will be less than the step rate</summary>
        /// <remarks>
        /// The arguments are checked immediately; the sequence itself is produced with deferred execution.
        /// For example: InclusiveRange_Step(21.5,25.5,2.0) evaluates to {21.5,23.5,25.5}.
        /// </remarks>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<double> InclusiveRange_Step(double start, double end, double stepIncrement) {
            if (start > end)
                throw new ArgumentException("start cannot be greater than end", nameof(start));

            if (stepIncrement <= 0)
                throw new ArgumentOutOfRangeException(nameof(stepIncrement), "stepIncrement must be positive");

            return InternalInclusiveRange_Step(start, end, stepIncrement);
        }
        [System.Diagnostics.Contracts.Pure]
        private static IEnumerable<double> InternalInclusiveRange_Step(double start, double end, double stepIncrement) {
            // not going to fix precision because we want to be faithful to the user input
            // however, always want to return the end value
            while (start < end) {
                yield return start;
                start += stepIncrement;
            }
            yield return end;
        }

        /// <summary>Get count evenly spaced values from start to end inclusive.
        /// Hence, count equal to 1 gives the start value only.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<double> InclusiveRange_Count(this double start, double end, int count) {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), "count must be positive");

            // no segments - treat as start only
            if (count == 1)
                return start.SequenceOne();

            // linear interpolation & return in one step
            return Enumerable.Range(0, count).Select(i => Line(start, end, count, i));
        }

        /// <summary>Get exclusive ends of all segments of a discretized range.
        /// Hence, count equal to 1 gives an empty series</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<double> ExclusiveRange_Count(double start, double end, int count) {
            return InclusiveRange_Count(start, end, count).TrimEnds();
        }

        [System.Diagnostics.Contracts.Pure]
        public static double Line(double start, double end, int locations, int x) => ((end-start) / (locations-1) * x) + start;

        /// <summary>Return tuples of all segments of a discretized range.
        /// Hence, count equal to 1 gives one segment and a tuple of the start and end values</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<Tuple<double,double>> Segments(double start, double end, int count) => Segments(start,end,count, Tuple.Create);

        /// <summary>Call resultSelector for all segments of a discretized range. Hence, count equal to 1 gives
        /// one segment from the start and end values.
        /// All values are raw.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> Segments<T>(double start, double end, int count, Func<double,double,T> resultSelector) =>
            InclusiveRange_Count(start, end, count + 1).ToList().Map(offsets => {
                return offsets.Zip(offsets.Skip(1), (s, e) => resultSelector(s, e));
            });

        #region Sequence Extensions: new functional interoperability on sequences

        /// <summary>Cast an IEnumerable to ImmutableList. Or produce empty list of source is null</summary>
        [System.Diagnostics.Contracts.Pure]
        public static ImmutableList<T> ToImmutableOrEmpty<T>(this IEnumerable<T> source) =>
            (source == null ? null : ImmutableList.ToImmutableList(source)) ?? ImmutableList<T>.Empty;

        /// <summary>Cast an IEnumerable to ImmutableArray. Or produce empty array of source is null</summary>
        [System.Diagnostics.Contracts.Pure]
        public static ImmutableArray<T> ToImmutableArrayOrEmpty<T>(this IEnumerable<T> source) =>
            source == null ? ImmutableArray<T>.Empty : ImmutableArray.ToImmutableArray(source);

        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> cons<T>(this T head, IEnumerable<T> tail) {
            yield return head;
            if (tail != null) foreach (var t in tail) yield return t;
        }

        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> cons<T>(this T head, T tail) => head.cons(tail.SequenceOne());

        /// <summary>List Subtract: The set of items in the sequence that do not exist in the remove list</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item) =>
            source.Except(item.SequenceOne());

        /// <summary>Cartesian Product of elements in sets. Types are unchecked</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
            => sequences.Aggregate(SequenceOne(Enumerable.Empty<T>()),
                (accumulator, sequence) => from accseq in accumulator
                                           from item in sequence
                                           select accseq.Append(item)
             );

        /// <summary>Product of all the terms in a sequence.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static double Product(this IEnumerable<double> terms) =>
            terms.Aggregate(1.0, (prod, t) => prod * t);

        /// <summary>Product of specific terms in a sequence.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static double Product<T>(this IEnumerable<T> items, Func<T,double> transform)
            => items.Select(transform).Product();

        /// <summary>
        /// Calculates the power set of a sequence. Items are assumed to be unique.
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T[]> PowerSet<T>(this IEnumerable<T> source) {
            if (source == null) throw new ArgumentNullException(nameof(source));
            var data = source.ToArray();
            return from index in Enumerable.Range(1, (1 << (data.Length)) - 1)
                   select data.Where((v, i) => (index & (1 << i)) != 0).ToArray();
        }

        /// <summary>
        /// Compare these items with themselves and potentially return a result. E.g. generate all unique postition pairs in a model.
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<TResult> SelfCompare<TInput, TResult>(this IReadOnlyList<TInput> items, Func<TInput, TInput, TResult> selector) {
            for (int i = 0; i < items.Count - 1; i++) {
                for (int j = i + 1; j < items.Count; j++) {
                    yield return selector(items[i],items[j]); // they've got (a,b), (a,c), (a,d), (b,c), (b,d), (c,d)
                }
            }
        }

        /// <summary>
        /// Compare these items with themselves and potentially return a result. E.g. generate all unique postition pairs in a model.
        /// </summary>
        public static void SelfCompareExecute<TInput>(this IEnumerable<TInput> items, Action<TInput, TInput> action) =>

            // the ToArray commits the selection to execution
            items.Execute().SelfCompare((a,b) => { action(a,b); return true; }).ToArray();

        /// <summary>
        /// Given a list, return the item at the index. If index is out of range, return null
        /// </summary>
        public static T IndexOrNull<T>(this IReadOnlyList<T> list, int index)
            where T : class
            => index >= 0 && index < list.Count ? list[index] : null;

        /// <summary>
        /// Insert item into sorted list at appropriate position.
        /// "comparer.Compare(pair.Item1, pair.Item2) <= 0" Means items will be result in ascending values in list.
        /// "comparer.Compare(pair.Item1, pair.Item2) >= 0" Means items will be result in descending values in list.
        /// </summary>
        public static void AddSorted<T>(this List<T> sortedList, T item, IComparer<T> comparer) {
            // Do special addition cases because they're almost certainly going to happen.
            if (sortedList.Count == 0) {
                sortedList.Add(item);
                return;
            }

            if (comparer.Compare(sortedList[sortedList.Count - 1],item) <= 0) {
                sortedList.Add(item);
                return;
            }

            if (comparer.Compare(sortedList[0],item) >= 0) {
                sortedList.Insert(0, item);
                return;
            }

            // OK, we're not trivially adding outside our range, so do a binary search.
            int b = sortedList.BinarySearch(item, comparer);
            int v = b >= 0 ? b : ~b;
            sortedList.Insert(v, item);
        }

        public static List<List<T>> Blob<T>(this IReadOnlyList<T> items, Func<T, T, bool> test) {
            var ret  = new List<List<T>>();
            var todo = items.ToList();
            while (todo.Any()) ret.Add(Next());
            return ret;
            List<T> Next() {
                var hits = new List<T>();
                void use(T item) { hits.Add(item); todo.Remove(item); }
                use(todo[0]);
                bool done = false;
                while (!done) {
                    done = true;
                    for (int i = todo.Count - 1; i >= 0; i--) {
                        var item = todo[i];
                        if (hits.Any(h => test(h, item))) { done = false; use(item); }
                    }
                }
                return hits;
            }
        }


        /// <summary>
        /// The extensions that take the items in 'IEnumerable' return pure IEnumerables indicating deferred execution.
        /// These can then be used to implement other functions that don't take IEnumerables. But, including a function call
        /// that DOES take an IEnumerable in such a function will cause multiple enumerations. Therefore, it will run slowly
        /// and only appear to "fix" the problem. I have also experienced cases where the collection is null at the time
        /// of execution despite the null checking at the top of the collection code.
        /// Hence, collections that may be run multiple times should be committed to an IReadOnlyList containing the results of processing the enum.
        /// </summary>
        public static IReadOnlyList<T> Execute<T>(this IEnumerable<T> items) =>
            items is IReadOnlyList<T> l ? l : items?.ToArray();

        /// <summary>Safely peek at a stack in the case it might be empty</summary>
        [System.Diagnostics.Contracts.Pure]
        public static T TryPeek<T>(this Stack<T> stack) => !stack.Any() ? default(T) : stack.Peek();

        /// <summary>Create a stack from an enumerable. Beware of reversing the order</summary>
        [System.Diagnostics.Contracts.Pure]
        public static Stack<T> ToStack<T>(this IEnumerable<T> items) => new Stack<T>(items);

        /// <summary>Create a queue from an enumerable. </summary>
        [System.Diagnostics.Contracts.Pure]
        public static Queue<T> ToQueue<T>(this IEnumerable<T> items) => new Queue<T>(items);

        /// <summary>Remove a start and end value from a sequence.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> TrimEnds<T>(this IEnumerable<T> items) =>
            items.TeeAssertObject("items sent to TrimEnds").Skip(1).DropLast();

        /// <summary>Remove the last element from an enumeration.</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> DropLast<T>(this IEnumerable<T> items) {
            Debugging.AssertObject(items, "items sent to DropLast");
            return _(); IEnumerable<T> _() {
                using (var en = items.GetEnumerator()) {
                    if (!en.MoveNext()) yield break;
                    var comingUp = en.Current;
                    while (en.MoveNext()) {
                        var value = comingUp;
                        comingUp = en.Current;
                        yield return value;
                    }
                }
            }
        }

        // cannot provide overload for IEnumable of self-unwrapped type that can return null if
        // that overload would conflict with the existing (T? overload, Predicate<T?>)
        // so use a different function name
        [System.Diagnostics.Contracts.Pure]
        public static T? FirstOrNull<T>(this IEnumerable<T> items, Predicate<T> test) where T : struct {
            foreach (var item in items) if (test(item)) return item;
            return null;
        }

        [System.Diagnostics.Contracts.Pure]
        public static T? LastOrNull<T>(this IEnumerable<T> items, Predicate<T> test) where T : struct =>
            items.Reverse().FirstOrNull(test);

        [System.Diagnostics.Contracts.Pure]
        public static T? LastOrNull<T>(this IEnumerable<T> items) where T : struct => items.LastOrNull(x => true);

        /// <summary>Provide a sequence as either forward or reverse</summary>
        [System.Diagnostics.Contracts.Pure]
        public static IEnumerable<T> ReverseIf<T>(this IEnumerable<T> source, bool reverse) =>
            reverse ? source.Reverse() : source;

        /// <summary>Remove a range of values from a List.
        /// The gaps are filled with trailing values coming forward</summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> toRemove) {
            foreach (var t in toRemove) list.Remove(t);
        }

        #endregion
    }

    /// <summary>
    /// An array as a sequence, for the same type inference as MoreLinq.Enumerate: new[] { a, b }.Enumerate().
    /// </summary>
    public static class ArrayEnumerate {
        public static IEnumerable<T> Enumerate<T>(this T[] objects) => objects;
    }
}
