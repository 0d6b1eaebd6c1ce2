namespace IXRARIX.Design.Members
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.IO;
	using Core.Interfaces;
	using Core.Utility;
	using Data.Shapes;
	using Data.Shapes.Parametric;

	/// <summary>
	/// Ranges are keyed "tf", "bf", "d" and "tw"; every accessor, With method and MakeDictionary
	/// must use the same keys or lookups will throw.
	/// </summary>
	public class ZeeSearchParameters : ParametricSearchParameters<ZeeShape>
	{
		/// <summary>
		/// Gets the min-max range for Z-Shape flange thickness.
		/// </summary>
		public Range FlangeThickness
		{
			get { return Ranges["tf"]; }
		}

		/// <summary>
		/// Gets the min-max range for Z-Shape flange width.
		/// </summary>
		public Range FlangeWidth
		{
			get { return Ranges["bf"]; }
		}

		/// <summary>
		/// Gets the min-max range for Z-Shape depth.
		/// </summary>
		public Range Depth
		{
			get { return Ranges["d"]; }
		}

		/// <summary>
		/// Gets the min-max range for Z-Shape web thickness.
		/// </summary>
		public Range WebThickness
		{
			get { return Ranges["tw"]; }
		}

		/// <summary>
		/// Creates a new <c>ZeeSearchParameters</c> with its <c>FlangeThickness</c> 
		/// replaced with <paramref name="range"/>.
		/// </summary>
		/// <param name="range">Replacement range.</param>
		public ZeeSearchParameters WithFlangeThickness(Range range)
		{
			return InternalReplace("tf", range);
		}

		/// <summary>
		/// Creates a new <c>ZeeSearchParameters</c> with its <c>FlangeWidth</c> 
		/// replaced with <paramref name="range"/>.
		/// </summary>
		/// <param name="range">Replacement range.</param>
		public ZeeSearchParameters WithFlangeWidth(Range range)
		{
			return InternalReplace("bf", range);
		}

		/// <summary>
		/// Creates a new <c>ZeeSearchParameters</c> with its <c>Depth</c> 
		/// replaced with <paramref name="range"/>.
		/// </summary>
		/// <param name="range">Replacement range.</param>
		public ZeeSearchParameters WithDepth(Range range)
		{
			return InternalReplace("d", range);
		}

		/// <summary>
		/// Creates a new <c>ZeeSearchParameters</c> with its <c>WebThickness</c> 
		/// replaced with <paramref name="range"/>.
		/// </summary>
		/// <param name="range">Replacement range.</param>
		public ZeeSearchParameters WithWebThickness(Range range)
		{
			return InternalReplace("tw", range);
		}

		/// <summary>
		/// Private so instances come only from Read or the With/Replace methods, each producing a
		/// new object over a new dictionary.
		/// </summary>
		public ZeeSearchParameters(IZee shape) : this(MakeDictionary(shape)) { }

		private ZeeSearchParameters(ImmutableDictionary<string, Range> ranges) : base(ranges)
		{

		}

		/// <summary>
		/// Thicknesses start as a Range built from the shape's single value, while width and depth
		/// go through Default.
		/// </summary>
		private static ImmutableDictionary<string, Range> MakeDictionary(IZee shape)
		{
			return ImmutableDictionary<string, Range>.Empty
				.Add("tf", new Range(shape.FlangeThickness))
				.Add("bf", Default(shape.Width))
				.Add("d", Default(shape.Depth))
				.Add("tw", new Range(shape.WebThickness));
		}

		/// <summary>
		/// Each pair binds a range to the shape property it sets when candidate shapes are
		/// generated.
		/// </summary>
		protected override IEnumerable<Pair> Dimensions()
		{
			return MoreLinq.Enumerate
			(
				Join(FlangeThickness, (i, tf) => i.FlangeThickness = tf),
				Join(FlangeWidth, (i, bf) => i.Width = bf),
				Join(Depth, (i, d) => i.Depth = d),
				Join(WebThickness, (i, tw) => i.WebThickness = tw)
			);
		}

		/// <summary>
		/// Any key string is accepted here; a name outside the four keys is passed straight to
		/// SetItem.
		/// </summary>
		public override ParametricSearchParameters Replace(string name, Range newRange)
		{
			return InternalReplace(name, newRange);
		}

		private ZeeSearchParameters InternalReplace(string name, Range newRange)
		{
			return new ZeeSearchParameters(SetItem(name, newRange));
		}

		/// <summary>
		/// The version number written here must equal the one Read checks, or saved files will not
		/// load.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			WriteTypical(stream, 20161007);
		}

		public static ZeeSearchParameters Read(BinaryReader stream)
		{
			// The version is checked before and after the dictionary to catch a read that consumed
			// the wrong number of bytes.
			int expected = ReadFile.CheckVersion(stream, nameof(ZeeSearchParameters), 20161007);

			var dictionary = ReadDictionary(stream);

			ReadFile.DoubleCheckVersion(stream, expected);

			return new ZeeSearchParameters(dictionary);
		}
	}
}
