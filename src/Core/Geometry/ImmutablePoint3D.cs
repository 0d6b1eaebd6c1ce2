/*
 * Holds three coordinates fixed at construction, with every constructor funnelling into the
 * three-value one, plus shared static points for the origin, an undefined point and the extreme
 * corners.
 */
using System.Diagnostics;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A point whose coordinates never change after construction, so it can be shared freely.
	/// </summary>
	[DebuggerDisplay("({X}, {Y}, {Z})")]
	public sealed class ImmutablePoint3D : IPoint3D
	{
		public static readonly ImmutablePoint3D Origin = new ImmutablePoint3D(0, 0, 0);
		/// <summary>
		/// Every coordinate is NaN, and NaN compares unequal even to itself, so test for this point
		/// with double.IsNaN rather than ==.
		/// </summary>
		public static readonly ImmutablePoint3D Undefined = new ImmutablePoint3D(double.NaN, double.NaN, double.NaN);
		public static readonly ImmutablePoint3D MinimumPoint = new ImmutablePoint3D(double.MinValue, double.MinValue, double.MinValue);
		public static readonly ImmutablePoint3D MaximumPoint = new ImmutablePoint3D(double.MaxValue, double.MaxValue, double.MaxValue);

		readonly double mX;
		readonly double mY;
		readonly double mZ;

		public ImmutablePoint3D(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		/// <summary>
		/// A point given only x and y lies at z = 0.
		/// </summary>
		public ImmutablePoint3D(double x, double y) : this(x, y, 0.0)
		{
		}

		public ImmutablePoint3D(IPoint3D p) : this(p.X, p.Y, p.Z)
		{
		}

		public double X => mX;
		public double Y => mY;
		public double Z => mZ;

		public override string ToString()
		{
			return this.Print();
		}
	}
}
