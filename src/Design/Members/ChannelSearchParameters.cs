/*
 * Describes a search over channel shapes as four ranges keyed "tf", "bf", "d" and "tw" in the base
 * class's dictionary. The public constructor seeds them from an existing IChannel. Each With
 * method and Replace returns a new instance built from the updated dictionary. Dimensions pairs
 * every range with a setter onto the candidate shape, and Write and Read carry the dictionary
 * through the stream between version checks, in the same layout as the other search parameter
 * classes.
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
  public class ChannelSearchParameters : ParametricSearchParameters<ChannelShape>
  {
    public Range FlangeThickness
    {
      get { return Ranges["tf"]; }
    }
    /// <summary>
    /// The "bf" range is read from the shape's Width in MakeDictionary and written back to Width in
    /// Dimensions, so renaming this key means changing both places.
    /// </summary>
    public Range FlangeWidth
    {
      get { return Ranges["bf"]; }
    }
    public Range Depth
    {
      get { return Ranges["d"]; }
    }
    public Range WebThickness
    {
      get { return Ranges["tw"]; }
    }

    public ChannelSearchParameters WithFlangeThickness(Range range)
    {
      return InternalReplace("tf", range);
    }
    public ChannelSearchParameters WithFlangeWidth(Range range)
    {
      return InternalReplace("bf", range);
    }
    public ChannelSearchParameters WithDepth(Range range)
    {
      return InternalReplace("d", range);
    }
    public ChannelSearchParameters WithWebThickness(Range range)
    {
      return InternalReplace("tw", range);
    }

    public ChannelSearchParameters(IChannel shape) : this(MakeDictionary(shape)) { }

    private ChannelSearchParameters(ImmutableDictionary<string, Range> ranges)
      : base(ranges) { }

    private static ImmutableDictionary<string, Range> MakeDictionary(IChannel shape)
    {
      // Flange thickness and depth pass through Default, while flange width and web thickness are
      // built directly from the shape's values.
      return ImmutableDictionary<string, Range>.Empty
        .Add("tf", Default(shape.FlangeThickness))
        .Add("bf", new Range(shape.Width))
        .Add("d", Default(shape.Depth))
        .Add("tw", new Range(shape.WebThickness));
    }

    protected override IEnumerable<Pair> Dimensions()
    {
      return new Pair[]
      {
        Join(FlangeThickness, (i, tf) => i.FlangeThickness = tf),
        Join(FlangeWidth, (i, bf) => i.Width = bf),
        Join(Depth, (i, d) => i.Depth = d),
        Join(WebThickness, (i, tw) => i.WebThickness = tw)
      }.Enumerate();
    }

    public override ParametricSearchParameters Replace(string name, Range newRange)
    {
      return InternalReplace(name, newRange);
    }

    private ChannelSearchParameters InternalReplace(string name, Range newRange)
    {
      return new ChannelSearchParameters(SetItem(name, newRange));
    }

    public override void Write(BinaryWriter stream)
    {
      WriteTypical(stream, 20161007);
    }

    public static ChannelSearchParameters Read(BinaryReader stream)
    {
      // The version read here is passed to DoubleCheckVersion after the dictionary, so any change
      // to what Write emits must be mirrored in this order.
      int num = ReadFile.CheckVersion(stream, "ChannelSearchParameters", 20161007);
      ImmutableDictionary<string, Range> items = ReadDictionary(stream);
      ReadFile.DoubleCheckVersion(stream, num);
      return new ChannelSearchParameters(items);
    }
  }
}
