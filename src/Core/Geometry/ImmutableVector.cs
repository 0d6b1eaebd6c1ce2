/*
 * Holds three vector components fixed at construction, offers shared unit vectors along each
 * global axis and their negatives, and round trips through a binary stream as three doubles.
 * Length is worked out on every call rather than stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A vector whose components never change after construction.
	/// </summary>
	[DebuggerDisplay("<{X}, {Y}, {Z}>")]
	public sealed class ImmutableVector : IVector3D
	{
		public static readonly ImmutableVector Zero = new ImmutableVector(0, 0, 0);
		public static readonly ImmutableVector GlobalX = new ImmutableVector(1, 0, 0);
		public static readonly ImmutableVector GlobalY = new ImmutableVector(0, 1, 0);
		public static readonly ImmutableVector GlobalZ = new ImmutableVector(0, 0, 1);
		public static readonly ImmutableVector MinusGlobalX = new ImmutableVector(-1, 0, 0);
		public static readonly ImmutableVector MinusGlobalY = new ImmutableVector(0, -1, 0);
		public static readonly ImmutableVector MinusGlobalZ = new ImmutableVector(0, 0, -1);

		readonly double mX;
		readonly double mY;
		readonly double mZ;

		public ImmutableVector(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		/// <summary>
		/// Copies the other vector's components at construction, so later changes to a mutable
		/// source don't reach this vector.
		/// </summary>
		public ImmutableVector(IVector3D v) : this(v.X, v.Y, v.Z)
		{
		}

		/// <summary>
		/// Reads the three components in the order Write puts them.
		/// </summary>
		public ImmutableVector(BinaryReader stream) : this(stream.ReadDouble(), stream.ReadDouble(), stream.ReadDouble())
		{
		}

		/// <summary>
		/// Writes X, Y, Z in that order, 24 bytes in all, with no version mark, which the
		/// BinaryReader constructor relies on.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			stream.Write(mX);
			stream.Write(mY);
			stream.Write(mZ);
		}

		public double X => mX;
		public double Y => mY;
		public double Z => mZ;
		public double Length => Math.Sqrt(mX * mX + mY * mY + mZ * mZ);

		public override string ToString()
		{
			return "<" + mX + ", " + mY + ", " + mZ + ">";
		}
	}
}
