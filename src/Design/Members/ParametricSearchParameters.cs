/*
 * Sweeps the dimensions of a parametric shape type over ranges to produce candidate sections.
 * Subclasses list each searched dimension as a Pair of a Range and a setter. Options builds a
 * default shape and forms every combination of one setter per Pair. It applies each combination to
 * a fresh clone of the default and keeps shapes whose ValidateDimensions returns null. The result
 * is lazy, so shapes are built, progress is reported and cancellation is checked only while the
 * caller enumerates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members
{
    public abstract class ParametricSearchParameters<T> : ParametricSearchParameters where T : BaseParametricShape
    {
        public override Type ParametricType => typeof (T);

        public override IEnumerable<ISection> Options(TaskProgress progress, System.Threading.CancellationToken cancel)
        {
            return Shapes(MakeDefault(), Dimensions(), progress, cancel);
        }

        /// <summary>
        /// Spans half to one and a half times the value in steps of a tenth of it; for 200 that is
        /// 100 to 300 in steps of 20.
        /// </summary>
        protected static Range Default(double value)
        {
            return new Range(value/2, value*1.5, 0.1*value);
        }

        /// <summary>
        /// Yields null if the manager returns a shape that is not a T, since the as cast does not
        /// throw.
        /// </summary>
        private T MakeDefault()
        {
            // ReSharper disable once PossibleNullReferenceException
            return ParametricShapeManager.NewParametricShape(ParametricType) as T;
        }

        protected static Pair Join(Range range, Action<T, double> update)
        {
            return new Pair(range, update);
        }

        protected abstract IEnumerable<Pair> Dimensions();

        protected ParametricSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

        /// <summary>
        /// Enumerating yields one setter per value in Range; each closure holds its own loop value,
        /// so a deferred call still applies the value it was created for.
        /// </summary>
        protected class Pair : IEnumerable<Action<T>>
        {
            public Range Range;
            public Action<T, double> Update;

            public Pair(Range range, Action<T, double> update)
            {
                Range = range;
                Update = update;
            }

            public IEnumerator<Action<T>> GetEnumerator()
            {
                foreach (var d in Range.Values)
                {
                    yield return s => Update(s, d);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private IEnumerable<T> Shapes(T original, IEnumerable<Pair> dimensions, TaskProgress progress, System.Threading.CancellationToken cancel)
        {
            return dimensions.CartesianProduct().Select(combination => CreateShape(combination, original, progress, cancel)).Where(shape => shape.ValidateDimensions() == null).Select(FinishedShape);
        }

        private T CreateShape(IEnumerable<Action<T>> dimensionCombo, T original, TaskProgress progress, System.Threading.CancellationToken cancel)
        {
            // Runs once per combination as the sequence is enumerated, so a cancellation surfaces
            // as an exception inside the caller's loop.
            NextShapeCheckIn(progress, cancel);
            // Cloning keeps the default untouched across combinations; setters run in the order
            // the subclass listed its Pairs.
            return dimensionCombo.Aggregate(Copy(original), UpdateShape);
        }

        private void NextShapeCheckIn(TaskProgress progress, System.Threading.CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            // Product of the value counts of all ranges, e.g. 11 diameters and 1 thickness give
            // 11.
            int count = Ranges.Aggregate(1, (total, r) => total*r.Value.Values.Count());
            progress.ProgressMessage = string.Format("Creating {0} shapes", count);
            progress.IncrementProgress(count);
        }

        private static T Copy(T original)
        {
            // ReSharper disable PossibleNullReferenceException
            return original.Clone() as T;
            // ReSharper restore PossibleNullReferenceException
        }

        private static T UpdateShape(T shape, Action<T> dimensionUpdater)
        {
            dimensionUpdater(shape);
            return shape;
        }

        private static T FinishedShape(T shape)
        {
            var area = shape.Area;
            return shape;
        }
    }
}
