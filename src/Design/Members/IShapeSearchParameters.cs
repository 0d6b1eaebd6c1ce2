/*
 * Holds the four dimension ranges of an I-shape search in an immutable dictionary keyed by short
 * codes: tf, bf, d and tw. Each With method and Replace build a new instance with one key set, so
 * the original instance keeps its ranges. Dimensions pairs each range with a setter that writes a
 * chosen value onto a candidate shape. Serialization uses the base class's typical layout, framed
 * by this class's version.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members
{
	public class IShapeSearchParameters : ParametricSearchParameters<IShape>
	{
		private const int VERSION = 20161007;

		/// <summary>
		/// Each key looked up here must be one added in MakeDictionary.
		/// </summary>
		public Range FlangeThickness => Ranges["tf"];
		public Range FlangeWidth     => Ranges["bf"];
		public Range Depth           => Ranges["d"];
		public Range WebThickness    => Ranges["tw"];

		public IShapeSearchParameters WithFlangeThickness(Range range) => InternalReplace("tf", range);
		public IShapeSearchParameters WithFlangeWidth(Range range)     => InternalReplace("bf", range);
		public IShapeSearchParameters WithDepth(Range range)           => InternalReplace("d",  range);
		public IShapeSearchParameters WithWebThickness(Range range)    => InternalReplace("tw", range);

		public IShapeSearchParameters(I_IShape shape) : this(MakeDictionary(shape)) { }

		private IShapeSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

		private static ImmutableDictionary<string, Range> MakeDictionary(I_IShape shape)
		{
			// Flange thickness and depth start from Default of the shape's value. Width and web
			// thickness start from a Range of the exact value.
			return ImmutableDictionary<string, Range>.Empty
			                                         .Add("tf", Default(shape.FlangeThickness))
			                                         .Add("bf", new Range(shape.Width))
			                                         .Add("d",  Default(shape.Depth))
			                                         .Add("tw", new Range(shape.WebThickness));
		}

		protected override System.Collections.Generic.IEnumerable<Pair> Dimensions()
		{
			return new[]
			{
				Join(FlangeThickness, (i, tf) => i.FlangeThickness = tf),
				Join(FlangeWidth, (i, bf) => i.Width            = bf),
				Join(Depth, (i, d) => i.Depth              = d),
				Join(WebThickness, (i, tw) => i.WebThickness          = tw)
			}.Enumerate();
		}

		/// <summary>
		/// Returns the concrete type through the base signature, so callers holding the base type
		/// still get an I-shape search back.
		/// </summary>
		public override ParametricSearchParameters Replace(string name, Range newRange) => InternalReplace(name, newRange);

		private IShapeSearchParameters InternalReplace(string name, Range newRange)
			=> new IShapeSearchParameters(SetItem(name, newRange));

		public override void Write(BinaryWriter stream) { WriteTypical(stream, VERSION); }

		public static IShapeSearchParameters Read(BinaryReader stream)
		{
			int    version = stream.CheckVersion(nameof(IShapeSearchParameters), VERSION);
			// The dictionary sits between the leading version check and the trailing one, so it
			// must be read before DoubleCheckVersion runs.
			var dictionary = ReadDictionary(stream);
			stream.DoubleCheckVersion(version);
			return new IShapeSearchParameters(dictionary);
		}
	}
}
