/*
 * Sets up a pipe search that varies the outer diameter over a range around the given pipe's value
 * while holding thickness fixed, stored under keys "d" and "t". Changing a range returns a new
 * instance rather than altering this one, and Write and Read persist the ranges with a version
 * tag.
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
    public class PipeSearchParameters : ParametricSearchParameters<PipeShape>
    {
        public Range Diameter => Ranges["d"];

        public Range Thickness => Ranges["t"];

        public PipeSearchParameters WithDiameter(Range range)
        {
            return InternalReplace("d", range);
        }

        public PipeSearchParameters WithThickness(Range range)
        {
            return InternalReplace("t", range);
        }

        public PipeSearchParameters(IPipe shape) : this(MakeDictionary(shape)) { }

        private PipeSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

        private static ImmutableDictionary<string, Range> MakeDictionary(IPipe shape)
        {
            // For a 100 diameter the default sweep is 50 to 150 in steps of 10; thickness starts
            // as a single-value Range.
            var result = ImmutableDictionary<string, Range>.Empty.Add("d", Default(shape.OuterDiameter)).Add("t", new Range(shape.Thickness));
            return result;
        }

        protected override IEnumerable<Pair> Dimensions()
        {
            // Diameter is set before thickness on each clone.
            return new Pair[]
            {
                Join(Diameter, (i, d) => i.OuterDiameter = d),
                Join(Thickness, (i, t) => i.Thickness = t)
            }.Enumerate();
        }

        public override ParametricSearchParameters Replace(string name, Range newRange)
        {
            return InternalReplace(name, newRange);
        }

        /// <summary>
        /// Each With method and Replace goes through here, so callers must keep the returned
        /// object.
        /// </summary>
        private PipeSearchParameters InternalReplace(string name, Range newRange)
        {
            return new PipeSearchParameters(SetItem(name, newRange));
        }

        public override void Write(BinaryWriter stream)
        {
            WriteTypical(stream, 20161007);
        }

        public static PipeSearchParameters Read(BinaryReader stream)
        {
            // The opening version tag, the range dictionary and the closing tag are read in this
            // order.
            int version = ReadFile.CheckVersion(stream, "PipeSearchParameters", 20161007);
            var ranges = ReadDictionary(stream);
            ReadFile.DoubleCheckVersion(stream, version);
            return new PipeSearchParameters(ranges);
        }
    }
}
