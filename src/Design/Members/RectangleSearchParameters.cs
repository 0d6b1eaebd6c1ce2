/*
 * Sets up a rectangle search that sweeps depth around the given rectangle's value and keeps width
 * fixed, under keys "d" and "b". Replacing a range yields a new instance, and the ranges are
 * persisted behind a version tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members
{
    public class RectangleSearchParameters : ParametricSearchParameters<RectangleShape>
    {
        public Range Depth => Ranges["d"];

        public Range Width => Ranges["b"];

        public RectangleSearchParameters WithDepth(Range range)
        {
            return InternalReplace("d", range);
        }

        public RectangleSearchParameters WithWidth(Range range)
        {
            return InternalReplace("b", range);
        }

        public RectangleSearchParameters(IRectangle shape) : this(MakeDictionary(shape)) { }

        private RectangleSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

        private static ImmutableDictionary<string, Range> MakeDictionary(IRectangle shape)
        {
            // A depth of 300 gives a sweep from 150 to 450 in steps of 30, each paired with the
            // one starting width.
            var result = ImmutableDictionary<string, Range>.Empty.Add("d", Default(shape.Depth)).Add("b", new Range(shape.Width));
            return result;
        }

        protected override IEnumerable<Pair> Dimensions()
        {
            // Each setter writes the property matching its key, depth first.
            return new Pair[]
            {
                Join(Depth, (i, d) => i.Depth = d),
                Join(Width, (i, w) => i.Width = w)
            }.Enumerate();
        }

        /// <summary>
        /// Any key is accepted by name; "d" and "b" are the ones Dimensions reads.
        /// </summary>
        public override ParametricSearchParameters Replace(string name, Range newRange)
        {
            return InternalReplace(name, newRange);
        }

        /// <summary>
        /// Shared by WithDepth, WithWidth and Replace; this instance is left unchanged.
        /// </summary>
        private RectangleSearchParameters InternalReplace(string name, Range newRange)
        {
            return new RectangleSearchParameters(SetItem(name, newRange));
        }

        public override void Write(BinaryWriter stream)
        {
            WriteTypical(stream, 20161007);
        }

        public static RectangleSearchParameters Read(BinaryReader stream)
        {
            // Reads the opening version tag, then the dictionary, then checks the closing tag.
            int version = ReadFile.CheckVersion(stream, "RectangleSearchParameters", 20161007);
            var ranges = ReadDictionary(stream);
            ReadFile.DoubleCheckVersion(stream, version);
            return new RectangleSearchParameters(ranges);
        }
    }
}
