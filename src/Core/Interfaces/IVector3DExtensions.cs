using System;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Interfaces
{
	public static class IVector3DExtensions
	{
		public static double Dot(this IVector3D v1, IVector3D v2)
		{
			return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
		}

		public static Vector3D Cross(this IVector3D v1, IVector3D v2)
		{
			return new Vector3D(v1.Y * v2.Z - v1.Z * v2.Y,
			                    v1.Z * v2.X - v1.X * v2.Z,
			                    v1.X * v2.Y - v1.Y * v2.X);
		}

		public static bool IsZeroLength(this IVector3D v)
		{
			return DoubleUtility.IsZero(v.Length);
		}

		public static Vector3D Normalized(this IVector3D v)
		{
			return new Vector3D(v, true);
		}

		public static Vector3D WithMultiply(this IVector3D v, double factor)
		{
			return new Vector3D(v.X * factor, v.Y * factor, v.Z * factor);
		}

		public static Vector3D WithAdd(this IVector3D v1, IVector3D v2)
		{
			return new Vector3D(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
		}

		public static Vector3D WithSubtract(this IVector3D v1, IVector3D v2)
		{
			return new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
		}

		public static Vector3D WithReverse(this IVector3D v)
		{
			return new Vector3D(-v.X, -v.Y, -v.Z);
		}

		/// <summary>
		/// The angle between two vectors in radians, 0 to pi.
		/// </summary>
		public static double AngleTo(this IVector3D v1, IVector3D v2)
		{
			double lengths = v1.Length * v2.Length;
			if (DoubleUtility.IsZero(lengths))
				return 0.0;
			double cos = DoubleUtility.Bound(v1.Dot(v2) / lengths, -1.0, 1.0);
			return Math.Acos(cos);
		}

		/// <summary>
		/// True when the vectors point along the same line, in either sense.
		/// </summary>
		public static bool IsParallel(this IVector3D v1, IVector3D v2, double? toleranceOverride = null)
		{
			double tolerance = toleranceOverride ?? 1e-8;
			double lengths = v1.Length * v2.Length;
			if (DoubleUtility.IsZero(lengths))
				return false;
			return v1.Cross(v2).Length / lengths <= tolerance;
		}

		/// <summary>
		/// True when the vectors point the same way.
		/// </summary>
		public static bool IsSameDirection(this IVector3D v1, IVector3D v2, double tolerance = 1e-8)
		{
			return v1.IsParallel(v2, tolerance) && v1.Dot(v2) > 0;
		}

		public static bool IsOrthogonal(this IVector3D v1, IVector3D v2, double tolerance = 1e-8)
		{
			double lengths = v1.Length * v2.Length;
			if (DoubleUtility.IsZero(lengths))
				return false;
			return Math.Abs(v1.Dot(v2)) / lengths <= tolerance;
		}

		public static bool IsSame(this IVector3D v1, IVector3D v2)
		{
			return DoubleUtility.Equals(v1.X, v2.X) && DoubleUtility.Equals(v1.Y, v2.Y) && DoubleUtility.Equals(v1.Z, v2.Z);
		}

		/// <summary>
		/// The global direction the vector points along, or Skewed.
		/// </summary>
		public static VectorDirection Direction(this IVector3D v)
		{
			if (v.IsSameDirection(Vector3D.GlobalX)) return VectorDirection.PlusX;
			if (v.IsSameDirection(Vector3D.GlobalY)) return VectorDirection.PlusY;
			if (v.IsSameDirection(Vector3D.GlobalZ)) return VectorDirection.PlusZ;
			if (v.IsSameDirection(ImmutableVector.MinusGlobalX)) return VectorDirection.MinusX;
			if (v.IsSameDirection(ImmutableVector.MinusGlobalY)) return VectorDirection.MinusY;
			if (v.IsSameDirection(ImmutableVector.MinusGlobalZ)) return VectorDirection.MinusZ;
			return VectorDirection.Skewed;
		}

		public static string PrintDirection(this IVector3D v)
		{
			switch (v.Direction())
			{
			case VectorDirection.PlusX: return "+X";
			case VectorDirection.PlusY: return "+Y";
			case VectorDirection.PlusZ: return "+Z";
			case VectorDirection.MinusX: return "-X";
			case VectorDirection.MinusY: return "-Y";
			case VectorDirection.MinusZ: return "-Z";
			default: return "<" + v.X + ", " + v.Y + ", " + v.Z + ">";
			}
		}

		/// <summary>
		/// The components as text, e.g. "(1, 0, 0)" (here, in Core.Interfaces, where every caller
		/// of the short form looks).
		/// </summary>
		public static string PrintVector(this IVector3D vector, int decimals = -1)
			=> AxisExtensions.PrintVector(vector, Units.ETUnitFormat.NICE_UNIT, decimals, Units.ETShowUnit.NO_UNIT);

		public static ImmutableVector ToImmutable(this IVector3D v)
		{
			return v as ImmutableVector ?? new ImmutableVector(v);
		}

		/// <summary>
		/// The point at the vector's tip from the origin.
		/// </summary>
		public static Point3D ToPoint3D(this IVector3D v)
		{
			return new Point3D(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// The angle between two vectors in radians, 0 to pi.
		/// </summary>
		public static double Angle(this IVector3D v1, IVector3D v2)
		{
			return v1.AngleTo(v2);
		}

		/// <summary>
		/// True when the vector lies along none of the global axes, that is it has more than one
		/// component that is not zero compared with its length.
		/// </summary>
		public static bool IsSkewedDirection(this IVector3D v)
		{
			double tolerance = v.Length * 1e-8;
			int components = 0;
			if (Math.Abs(v.X) > tolerance) components++;
			if (Math.Abs(v.Y) > tolerance) components++;
			if (Math.Abs(v.Z) > tolerance) components++;
			return components > 1;
		}

		/// <summary>
		/// True when the vector points along a global axis, in either sense.
		/// </summary>
		public static bool IsGlobalDirection(this IVector3D v)
		{
			return v.Direction() != VectorDirection.Skewed;
		}

		/// <summary>
		/// The global axis of the vector's largest component; isPositive tells whether the vector
		/// points along that axis or against it.
		/// </summary>
		public static Cartesian CartesianDirection(this IVector3D v, out bool isPositive)
		{
			Cartesian axis = Cartesian.X;
			if (Math.Abs(v.Y) > Math.Abs(v.Component(axis))) axis = Cartesian.Y;
			if (Math.Abs(v.Z) > Math.Abs(v.Component(axis))) axis = Cartesian.Z;
			isPositive = v.Component(axis) > 0;
			return axis;
		}

}
}
