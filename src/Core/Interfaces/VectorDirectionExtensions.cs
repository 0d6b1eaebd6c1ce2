using System;
using System.Globalization;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Interfaces
{
	/// <summary>
	/// Text and component helpers for vectors and their global directions.
	/// </summary>
	public static class VectorDirectionExtensions
	{
		/// <summary>
		/// "+X", "-Z" and so on; a skewed direction has no text of its own and prints empty.
		/// </summary>
		public static string PrintDirection(this VectorDirection dir)
		{
			switch (dir)
			{
				case VectorDirection.PlusX: return "+X";
				case VectorDirection.PlusY: return "+Y";
				case VectorDirection.PlusZ: return "+Z";
				case VectorDirection.MinusX: return "-X";
				case VectorDirection.MinusY: return "-Y";
				case VectorDirection.MinusZ: return "-Z";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Reads the text PrintDirection writes ("+X", "-z", "X" meaning "+X"); anything else is
		/// Skewed.
		/// </summary>
		public static VectorDirection ParseDirection(this string text)
		{
			string t = (text ?? string.Empty).Trim().ToUpperInvariant();
			bool minus = t.StartsWith("-");
			t = t.TrimStart('+', '-');
			switch (t)
			{
				case "X": return minus ? VectorDirection.MinusX : VectorDirection.PlusX;
				case "Y": return minus ? VectorDirection.MinusY : VectorDirection.PlusY;
				case "Z": return minus ? VectorDirection.MinusZ : VectorDirection.PlusZ;
				default: return VectorDirection.Skewed;
			}
		}

		public static double Component(this IVector3D v, Cartesian dir)
		{
			switch (dir)
			{
				case Cartesian.X: return v.X;
				case Cartesian.Y: return v.Y;
				default: return v.Z;
			}
		}

		/// <summary>
		/// True when the vector lies in one of the global planes XY, YZ or ZX.
		/// </summary>
		public static bool IsInGlobalPlane(this IVector3D v)
		{
			return v.IsOrthogonal(Vector3D.GlobalX) || v.IsOrthogonal(Vector3D.GlobalY) || v.IsOrthogonal(Vector3D.GlobalZ);
		}
	}
}
