/*
 * Describes a search over angle shapes as three ranges keyed "d", "b" and "t" in the base class's
 * dictionary. The public constructor seeds them from an existing IAngle. Each With method and
 * Replace returns a new instance and leaves this one unchanged. Dimensions pairs every range with
 * a setter onto the candidate shape, and Write and Read carry the dictionary through the stream
 * between version checks.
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
  public class AngleSearchParameters : ParametricSearchParameters<AngleShape>
  {
    public Range Depth
    {
      get { return Ranges["d"]; }
    }

    public Range Width
    {
      get { return Ranges["b"]; }
    }

    public Range Thickness
    {
      get { return Ranges["t"]; }
    }

    public AngleSearchParameters WithDepth(Range range)
    {
      return InternalReplace("d", range);
    }

    public AngleSearchParameters WithWidth(Range range)
    {
      return InternalReplace("b", range);
    }

    public AngleSearchParameters WithThickness(Range range)
    {
      return InternalReplace("t", range);
    }

    public AngleSearchParameters(IAngle shape) : this(MakeDictionary(shape)) { }

    private AngleSearchParameters(ImmutableDictionary<string, Range> ranges)
      : base(ranges) { }

    private static ImmutableDictionary<string, Range> MakeDictionary(IAngle shape)
    {
      return ImmutableDictionary<string, Range>.Empty
        .Add("d", Default(shape.Depth))
        .Add("b", Default(shape.Width))
        .Add("t", new Range(shape.Thickness));
    }

    protected override IEnumerable<Pair> Dimensions()
    {
      return new Pair[]
      {
        Join(Depth, (i, d) => i.Depth = d),
        Join(Width, (i, w) => i.Width = w),
        Join(Thickness, (i, t) => i.Thickness = t)
      }.Enumerate();
    }

    public override ParametricSearchParameters Replace(string name, Range newRange)
    {
      return InternalReplace(name, newRange);
    }

    /// <summary>
    /// Returns the concrete type so the With methods keep their return type, while Replace widens
    /// it to meet the override.
    /// </summary>
    private AngleSearchParameters InternalReplace(string name, Range newRange)
    {
      return new AngleSearchParameters(SetItem(name, newRange));
    }

    public override void Write(BinaryWriter stream)
    {
      WriteTypical(stream, 20161007);
    }

    public static AngleSearchParameters Read(BinaryReader stream)
    {
      // The version read here is checked again after the dictionary, so the name and constant must
      // stay in step with what Write passes to WriteTypical.
      int num = ReadFile.CheckVersion(stream, "AngleSearchParameters", 20161007);
      ImmutableDictionary<string, Range> items = ReadDictionary(stream);
      ReadFile.DoubleCheckVersion(stream, num);
      return new AngleSearchParameters(items);
    }
  }
}
