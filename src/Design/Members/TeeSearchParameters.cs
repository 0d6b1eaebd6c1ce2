/*
 * Searches tee sections over four dimension ranges seeded from an existing tee. Dimensions pairs
 * each range with a setter that writes one value into a candidate TeeShape. Replace and Read both
 * go through the private constructor, so the keys come either from MakeDictionary or from the
 * stream. Write and Read share the base layout, with this class's version marker on both sides of
 * the ranges.
 */
using System.Collections.Immutable;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members
{
	/// <summary>
	/// Tee search over four dimension ranges keyed "tf", "bf", "d" and "tw", as the I-shape search.
	/// </summary>
	public class TeeSearchParameters : ParametricSearchParameters<TeeShape>
	{
		private const int VERSION = 20161007;

		/// <summary>
		/// These throw KeyNotFoundException when a map built by Replace or Read lacks the key.
		/// </summary>
		public Range FlangeThickness => Ranges["tf"];
		public Range FlangeWidth     => Ranges["bf"];
		public Range Depth           => Ranges["d"];
		public Range WebThickness    => Ranges["tw"];

		public TeeSearchParameters(ITee shape) : this(MakeDictionary(shape)) { }

		private TeeSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges) { }

		private static ImmutableDictionary<string, Range> MakeDictionary(ITee shape)
		{
			// Flange thickness and depth go through Default, while width and web thickness are
			// passed straight to the Range constructor.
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
				Join(FlangeThickness, (t, tf) => t.FlangeThickness = tf),
				Join(FlangeWidth, (t, bf) => t.Width = bf),
				Join(Depth, (t, d) => t.Depth = d),
				Join(WebThickness, (t, tw) => t.WebThickness = tw)
			}.Enumerate();
		}

		public override ParametricSearchParameters Replace(string name, Range newRange)
			=> new TeeSearchParameters(SetItem(name, newRange));

		public override void Write(BinaryWriter stream) { WriteTypical(stream, VERSION); }

		public static TeeSearchParameters Read(BinaryReader stream)
		{
			int    version = stream.CheckVersion(nameof(TeeSearchParameters), VERSION);
			var dictionary = ReadDictionary(stream);
			// Reads the trailing marker that WriteTypical put after the ranges.
			stream.DoubleCheckVersion(version);
			return new TeeSearchParameters(dictionary);
		}
	}
}
