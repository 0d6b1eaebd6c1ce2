/*
 * Holds a parametric section search as an immutable map from dimension name to value range.
 * Subclasses supply the shape type, the candidate sections, one-range replacement and writing.
 * SetItem gives a subclass a copy of the map with one range swapped, for its Replace to wrap in a
 * new instance. WriteTypical and ReadDictionary share one layout: a version, the count, then name
 * and range pairs, then the version again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// A search over parametric shapes: one range of values for each named dimension. The ranges
    /// set the sizes, so no size constraint applies on top of them.
    /// </summary>
    public abstract class ParametricSearchParameters : ISectionSearchParameters
    {
        protected ParametricSearchParameters(ImmutableDictionary<string, Range> ranges)
        {
            Debugging.AssertObject(ranges, "ranges sent to ParametricSearchParameters");
            Ranges = ranges;
        }

        public ImmutableDictionary<string, Range> Ranges { get; }

        public abstract Type ParametricType { get; }

        public abstract IEnumerable<ISection> Options(TaskProgress progress, CancellationToken cancel);

        public abstract ParametricSearchParameters Replace(string name, Range newRange);

        public abstract void Write(BinaryWriter stream);

        /// <summary>
        /// Gives the first range error in the dictionary's enumeration order, or null when every
        /// range is valid or there are none.
        /// </summary>
        public string IsValid() => Ranges.Values.Select(r => r.IsValid()).FirstOrDefault(error => error != null);

        public SizeConstraint SizeConstraintOverride => SizeConstraint.None;

        /// <summary>
        /// The constraint is ignored and this same instance comes back, so the ranges stay the only
        /// size limit.
        /// </summary>
        public ISectionSearchParameters With(SizeConstraint constraint) => this;

        protected ImmutableDictionary<string, Range> SetItem(string name, Range range) => Ranges.SetItem(name, range);

        /// <summary>
        /// The version marker goes before and after the ranges, as Read expects.
        /// </summary>
        protected void WriteTypical(BinaryWriter stream, int version)
        {
            stream.Write(version);
            stream.Write(Ranges.Count);
            foreach (var pair in Ranges)
            {
                stream.Write(pair.Key);
                pair.Value.Write(stream);
            }
            stream.Write(version);
        }

        protected static ImmutableDictionary<string, Range> ReadDictionary(BinaryReader stream)
        {
            int count = stream.ReadInt32();
            var builder = ImmutableDictionary.CreateBuilder<string, Range>();
            for (int i = 0; i < count; i++)
            {
                string name = stream.ReadString();
                // A name that repeats in the stream makes the builder's Add throw
                // ArgumentException.
                builder.Add(name, new Range(stream));
            }
            return builder.ToImmutable();
        }
    }
}
