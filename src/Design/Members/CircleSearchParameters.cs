/*
 * Describes a search over circle shapes as a single diameter range keyed "d" in the base class's
 * dictionary. It follows the same pattern as the other search parameter classes. It is seeded from
 * an ICircle and changed by building new instances. Dimensions pairs the range with a setter, and
 * the dictionary is serialised between version checks.
 */
using System;
using System.IO;
using System.Collections.Immutable;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members
{
  public class CircleSearchParameters : ParametricSearchParameters<CircleShape>
  {
    public Range Diameter
    {
      get { return Ranges["d"]; }
    }

    public CircleSearchParameters WithDiameter(Range range)
    {
      return InternalReplace("d", range);
    }

    public CircleSearchParameters(ICircle shape) : this(MakeDictionary(shape)) { }

    private CircleSearchParameters(ImmutableDictionary<string, Range> ranges)
      : base(ranges) { }

    private static ImmutableDictionary<string, Range> MakeDictionary(ICircle shape)
    {
      return ImmutableDictionary<string, Range>.Empty
        .Add("d", Default(shape.Diameter));
    }

    /// <summary>
    /// The single pair links the diameter range to a setter that writes each candidate value onto
    /// the shape's Diameter.
    /// </summary>
    protected override IEnumerable<Pair> Dimensions()
    {
      return MoreLinq.SequenceOne(
        Join(Diameter, (i, d) => i.Diameter = d));
    }

    public override ParametricSearchParameters Replace(string name, Range newRange)
    {
      return InternalReplace(name, newRange);
    }

    /// <summary>
    /// Builds a new instance from SetItem's dictionary, so a Replace or WithDiameter call leaves
    /// this one unchanged.
    /// </summary>
    private CircleSearchParameters InternalReplace(string name, Range newRange)
    {
      return new CircleSearchParameters(SetItem(name, newRange));
    }

    public override void Write(BinaryWriter stream)
    {
      WriteTypical(stream, 20161007);
    }

    public static CircleSearchParameters Read(BinaryReader stream)
    {
      int num = ReadFile.CheckVersion(stream, "CircleSearchParameters", 20161007);
      ImmutableDictionary<string, Range> items = ReadDictionary(stream);
      ReadFile.DoubleCheckVersion(stream, num);
      return new CircleSearchParameters(items);
    }
  }
}
