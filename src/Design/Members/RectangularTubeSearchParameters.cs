/*
 * Sets up a rectangular tube search that sweeps both depth and width around the given tube's
 * values while holding wall thickness fixed, under keys "d", "b" and "t". Updates return new
 * instances, and Write and Read persist the ranges with a version tag.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members
{
    public class RectangularTubeSearchParameters : ParametricSearchParameters<RectangularTubeShape>
    {
        public Range Depth => Ranges["d"];

        public Range Width => Ranges["b"];

        public Range Thickness => Ranges["t"];

        public RectangularTubeSearchParameters WithDepth(Range range)
        {
            return InternalReplace("d", range);
        }

        public RectangularTubeSearchParameters WithWidth(Range range)
        {
            return InternalReplace("b", range);
        }

        public RectangularTubeSearchParameters WithThickness(Range range)
        {
            return InternalReplace("t", range);
        }

        public RectangularTubeSearchParameters(IRectangularTube shape) : this(MakeDictionary(shape)) { }

        private RectangularTubeSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

        private static ImmutableDictionary<string, Range> MakeDictionary(IRectangularTube shape)
        {
            // With two default sweeps the combinations multiply: depth 200 and width 100 give 100
            // to 300 by 20 and 50 to 150 by 10, so about 121 candidates before invalid ones are
            // dropped.
            var result = ImmutableDictionary<string, Range>.Empty.Add("d", Default(shape.Depth)).Add("b", Default(shape.Width)).Add("t", new Range(shape.Thickness));
            return result;
        }

        protected override IEnumerable<Pair> Dimensions()
        {
            // Setters run depth, width, then thickness on each cloned tube.
            return new Pair[]
            {
                Join(Depth, (i, d) => i.Depth = d),
                Join(Width, (i, w) => i.Width = w),
                Join(Thickness, (i, t) => i.Thickness = t)
            }.Enumerate();
        }

        /// <summary>
        /// Lets callers holding the base type swap a range by key and still get a tube search back.
        /// </summary>
        public override ParametricSearchParameters Replace(string name, Range newRange)
        {
            return InternalReplace(name, newRange);
        }

        private RectangularTubeSearchParameters InternalReplace(string name, Range newRange)
        {
            return new RectangularTubeSearchParameters(SetItem(name, newRange));
        }

        public override void Write(BinaryWriter stream)
        {
            WriteTypical(stream, 20161007);
        }

        public static RectangularTubeSearchParameters Read(BinaryReader stream)
        {
            // Reads the opening version tag, the dictionary, then checks the closing tag.
            int version = ReadFile.CheckVersion(stream, "RectangularTubeSearchParameters", 20161007);
            var ranges = ReadDictionary(stream);
            ReadFile.DoubleCheckVersion(stream, version);
            return new RectangularTubeSearchParameters(ranges);
        }
    }
}
