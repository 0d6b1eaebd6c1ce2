/*
 * Stores an immutable color as four bytes and converts it to and from a packed 32-bit ARGB int and
 * an HTML hex code. Every factory, including the hex parser and the named colors, ends in
 * FromArgb. Equality and hashing both use the packed int, so two instances with the same channels
 * are equal and hash alike. KnownColors reuses the named instances in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IXRARIX.Core.Utility
{
	/// <summary>
	/// An immutable ARGB color that the non-graphical parts keep; the views convert it to their
	/// own color types through ToArgb.
	/// </summary>
	public class IXRARIXColor : IEquatable<IXRARIXColor>
	{
		private readonly byte mA, mR, mG, mB;

		private IXRARIXColor(byte a, byte r, byte g, byte b)
		{
			mA = a;
			mR = r;
			mG = g;
			mB = b;
		}

		public byte A => mA;
		public byte R => mR;
		public byte G => mG;
		public byte B => mB;

		/// <summary>
		/// Packed as 0xAARRGGBB, the same layout as System.Drawing.Color.ToArgb.
		/// </summary>
		public int ToArgb()
		{
			// Each channel moves into its own byte, and alpha lands in the sign bit: A=255 with
			// R=G=B=0 packs to 0xFF000000, which is -16777216 as an int.
			return (mA << 24) | (mR << 16) | (mG << 8) | mB;
		}

		public static IXRARIXColor FromArgb(int argb)
		{
			// The byte casts are unchecked by default and keep only the low 8 bits of each shift,
			// so any int, including a negative one, splits back into the channels that ToArgb
			// packed.
			return new IXRARIXColor((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}

		public static IXRARIXColor FromArgb(int a, int r, int g, int b)
		{
			// The checked casts make any component outside 0..255 throw OverflowException instead
			// of wrapping; r = 256 throws rather than becoming 0.
			return new IXRARIXColor(checked((byte)a), checked((byte)r), checked((byte)g), checked((byte)b));
		}

		/// <summary>
		/// Reads "#rrggbb" or "#aarrggbb".
		/// </summary>
		public static IXRARIXColor FromHTMLCode(string code)
		{
			Debugging.AssertString(code, "code sent to FromHTMLCode");
			// TrimStart removes every leading '#', so a code written without '#' is accepted as
			// well.
			var hex = code.TrimStart('#');
			if (hex.Length != 6 && hex.Length != 8)
				throw new FormatException("Not an HTML color code: " + code);
			uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			// A six-digit code carries no alpha, so it is made opaque: "#336699" parses to
			// 0x00336699, and OR-ing in the alpha gives 0xFF336699.
			if (hex.Length == 6)
				value |= 0xFF000000;
			// The unchecked cast reinterprets the bits, so a value at or above 0x80000000 becomes
			// a negative int instead of overflowing.
			return FromArgb(unchecked((int)value));
		}

		public bool Equals(IXRARIXColor other)
		{
			// Null is never equal.
			return other is not null && ToArgb() == other.ToArgb();
		}

		public override bool Equals(object obj) => Equals(obj as IXRARIXColor);

		public override int GetHashCode() => ToArgb();

		/// <summary>
		/// Writes alpha first in upper case as "#AARRGGBB", which FromHTMLCode reads back to an
		/// equal color.
		/// </summary>
		public override string ToString() => $"#{mA:X2}{mR:X2}{mG:X2}{mB:X2}";

		/// <summary>
		/// Uint literals allow alpha 0xFF to be written, and unchecked turns them into the int that
		/// FromArgb takes.
		/// </summary>
		private static IXRARIXColor Named(uint argb) => FromArgb(unchecked((int)argb));

		/// <summary>
		/// These fields are initialized in textual order before KnownColors, which reads them.
		/// Moving KnownColors above them would fill it with nulls.
		/// </summary>
		public static readonly IXRARIXColor Aqua = Named(0xFF00FFFF);
		public static readonly IXRARIXColor Aquamarine = Named(0xFF7FFFD4);
		public static readonly IXRARIXColor Beige = Named(0xFFF5F5DC);
		public static readonly IXRARIXColor Bisque = Named(0xFFFFE4C4);
		public static readonly IXRARIXColor Black = Named(0xFF000000);
		public static readonly IXRARIXColor Blue = Named(0xFF0000FF);
		public static readonly IXRARIXColor Brown = Named(0xFFA52A2A);
		public static readonly IXRARIXColor BurlyWood = Named(0xFFDEB887);
		public static readonly IXRARIXColor CadetBlue = Named(0xFF5F9EA0);
		public static readonly IXRARIXColor Chartreuse = Named(0xFF7FFF00);
		public static readonly IXRARIXColor Chocolate = Named(0xFFD2691E);
		public static readonly IXRARIXColor DarkBlue = Named(0xFF00008B);
		public static readonly IXRARIXColor DarkGoldenrod = Named(0xFFB8860B);
		public static readonly IXRARIXColor DarkGray = Named(0xFFA9A9A9);
		public static readonly IXRARIXColor DarkGreen = Named(0xFF006400);
		public static readonly IXRARIXColor DarkRed = Named(0xFF8B0000);
		public static readonly IXRARIXColor DeepSkyBlue = Named(0xFF00BFFF);
		public static readonly IXRARIXColor DimGray = Named(0xFF696969);
		public static readonly IXRARIXColor Gray = Named(0xFF808080);
		public static readonly IXRARIXColor Green = Named(0xFF008000);
		public static readonly IXRARIXColor GreenYellow = Named(0xFFADFF2F);
		public static readonly IXRARIXColor IndianRed = Named(0xFFCD5C5C);
		public static readonly IXRARIXColor LightGray = Named(0xFFD3D3D3);
		public static readonly IXRARIXColor LightSalmon = Named(0xFFFFA07A);
		public static readonly IXRARIXColor MediumVioletRed = Named(0xFFC71585);
		public static readonly IXRARIXColor Orange = Named(0xFFFFA500);
		public static readonly IXRARIXColor Red = Named(0xFFFF0000);
		public static readonly IXRARIXColor SaddleBrown = Named(0xFF8B4513);
		public static readonly IXRARIXColor SandyBrown = Named(0xFFF4A460);
		public static readonly IXRARIXColor Sienna = Named(0xFFA0522D);
		public static readonly IXRARIXColor Silver = Named(0xFFC0C0C0);
		/// <summary>The red-brown of primed structural steel.</summary>
		public static readonly IXRARIXColor SteelRed = Named(0xFFA0372D);
		public static readonly IXRARIXColor Teal = Named(0xFF008080);
		public static readonly IXRARIXColor Turquoise = Named(0xFF40E0D0);
		public static readonly IXRARIXColor Violet = Named(0xFFEE82EE);
		public static readonly IXRARIXColor White = Named(0xFFFFFFFF);
		public static readonly IXRARIXColor Yellow = Named(0xFFFFFF00);

		/// <summary>
		/// Distinct colors in the order offered for lists of colored items.
		/// </summary>
		public static IReadOnlyList<IXRARIXColor> KnownColors { get; } = new[]
		{
			Red, Blue, Green, Orange, Violet, Teal, Brown, DeepSkyBlue, DarkGoldenrod, MediumVioletRed,
			CadetBlue, Chartreuse, IndianRed, SaddleBrown, Turquoise, DimGray, Black
		};
	}
}
