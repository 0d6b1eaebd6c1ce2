using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Interfaces
{
	/// <summary>
	/// Point functions that never change the point they are given; the With... forms return new
	/// points.
	/// </summary>
	public static class IPoint3DExtensions
	{
		public static double DistanceTo(this IPoint3D p1, IPoint3D p2)
		{
			return Math.Sqrt(DistanceSquaredTo(p1, p2));
		}

		public static double DistanceSquaredTo(this IPoint3D p1, IPoint3D p2)
		{
			if (p1 == null || p2 == null)
				return double.MaxValue;
			double dx = p2.X - p1.X;
			double dy = p2.Y - p1.Y;
			double dz = p2.Z - p1.Z;
			return dx * dx + dy * dy + dz * dz;
		}

		public static double DistanceTo2D(this IPoint3D p1, IPoint3D p2)
		{
			double dx = p2.X - p1.X;
			double dy = p2.Y - p1.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static bool IsSameLocation(this IPoint3D p1, IPoint3D p2)
		{
			return IsSameLocation(p1, p2, DoubleUtility.Tolerance);
		}

		public static bool IsSameLocation(this IPoint3D p1, IPoint3D p2, double tolerance)
		{
			if (p1 == null || p2 == null)
				return false;
			return DoubleUtility.EqualsWithTolerance(p1.X, p2.X, tolerance) &&
			       DoubleUtility.EqualsWithTolerance(p1.Y, p2.Y, tolerance) &&
			       DoubleUtility.EqualsWithTolerance(p1.Z, p2.Z, tolerance);
		}

		/// <summary>
		/// True when the points are no farther apart than the tolerance.
		/// </summary>
		public static bool IsClose(this IPoint3D p1, IPoint3D p2, double tolerance)
		{
			return p1.DistanceTo(p2) <= tolerance;
		}

		public static bool IsSameLocation2D(this IPoint3D p1, IPoint3D p2, double tolerance)
		{
			return DoubleUtility.EqualsWithTolerance(p1.X, p2.X, tolerance) &&
			       DoubleUtility.EqualsWithTolerance(p1.Y, p2.Y, tolerance);
		}

		public static bool IsUndefined(this IPoint3D p)
		{
			return double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z);
		}

		public static double XYZ(this IPoint3D p, Cartesian dir)
		{
			switch (dir)
			{
			case Cartesian.X: return p.X;
			case Cartesian.Y: return p.Y;
			default: return p.Z;
			}
		}

		public static Point3D ToPoint3D(this IPoint3D p)
		{
			return new Point3D(p.X, p.Y, p.Z);
		}

		public static ImmutablePoint3D ToImmutable(this IPoint3D p)
		{
			return p as ImmutablePoint3D ?? new ImmutablePoint3D(p);
		}

		public static Point3D WithAdd(this IPoint3D p1, IPoint3D p2)
		{
			return new Point3D(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
		}

		public static Point3D WithAdd(this IPoint3D p1, IVector3D v)
		{
			return new Point3D(p1.X + v.X, p1.Y + v.Y, p1.Z + v.Z);
		}

		public static Point3D WithAdd(this IPoint3D p1, double dx, double dy, double dz)
		{
			return new Point3D(p1.X + dx, p1.Y + dy, p1.Z + dz);
		}

		public static Point3D WithAdd(this IPoint3D p1, double dx, double dy)
		{
			return new Point3D(p1.X + dx, p1.Y + dy, p1.Z);
		}

		/// <summary>
		/// The sum of the products of the coordinates: the dot product of the position vectors.
		/// </summary>
		public static double MultiplyAndSum(this IPoint3D p1, IPoint3D p2)
		{
			return p1.X * p2.X + p1.Y * p2.Y + p1.Z * p2.Z;
		}

		public static Point3D WithSubtract(this IPoint3D p1, IPoint3D p2)
		{
			return new Point3D(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
		}

		/// <summary>
		/// Component by component product, not a dot product.
		/// </summary>
		public static Point3D WithMultiply(this IPoint3D p1, IPoint3D p2)
		{
			return new Point3D(p1.X * p2.X, p1.Y * p2.Y, p1.Z * p2.Z);
		}

		public static Point3D WithMultiply(this IPoint3D p1, double factor)
		{
			return new Point3D(p1.X * factor, p1.Y * factor, p1.Z * factor);
		}

		public static Point3D WithDivide(this IPoint3D p1, double factor)
		{
			Debugging.AssertCondition(DoubleUtility.NotZero(factor), "factor is zero in WithDivide");
			return new Point3D(p1.X / factor, p1.Y / factor, p1.Z / factor);
		}

		/// <summary>
		/// The point moved along a direction by a distance.
		/// </summary>
		public static Point3D WithOffset(this IPoint3D p, double distance, IVector3D direction)
		{
			double length = direction.Length;
			Debugging.AssertCondition(DoubleUtility.NotZero(length), "zero direction in WithOffset");
			return new Point3D(p.X + direction.X / length * distance, p.Y + direction.Y / length * distance, p.Z + direction.Z / length * distance);
		}

		public static Point3D MidPoint(this IPoint3D p1, IPoint3D p2)
		{
			return new Point3D((p1.X + p2.X) / 2.0, (p1.Y + p2.Y) / 2.0, (p1.Z + p2.Z) / 2.0);
		}

		/// <summary>
		/// Rotation by an angle (radians, right hand rule) about an axis through a point (Rodrigues).
		/// </summary>
		public static Point3D WithRotateAbout(this IPoint3D point, IPoint3D p, double angle, IVector3D axis)
		{
			return WithRotateAbout(point, p, RotationMatrix(angle, axis));
		}

		/// <summary>
		/// Rotation about the origin by a 3x3 transformation.
		/// </summary>
		public static Point3D WithRotateAbout(this IPoint3D point, double[,] t)
		{
			return new Point3D(
				t[0, 0] * point.X + t[0, 1] * point.Y + t[0, 2] * point.Z,
				t[1, 0] * point.X + t[1, 1] * point.Y + t[1, 2] * point.Z,
				t[2, 0] * point.X + t[2, 1] * point.Y + t[2, 2] * point.Z);
		}

		public static Point3D WithRotateAbout(this IPoint3D point, IPoint3D p, double[,] t)
		{
			// a null point rotates about the origin
			if (p == null)
				return point.WithRotateAbout(t);
			var local = point.WithSubtract(p);
			var rotated = local.WithRotateAbout(t);
			return rotated.WithAdd(p);
		}

		/// <summary>
		/// The 3x3 rotation matrix for an angle (radians) about an axis.
		/// </summary>
		public static double[,] RotationMatrix(double angle, IVector3D axis)
		{
			var u = new Vector3D(axis, true);
			double c = Math.Cos(angle);
			double s = Math.Sin(angle);
			double t = 1.0 - c;
			return new double[,]
			{
				{ t * u.X * u.X + c,       t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y },
				{ t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c,       t * u.Y * u.Z - s * u.X },
				{ t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c }
			};
		}

		/// <summary>
		/// A point from cylindrical coordinates about an axis: theta (radians) is measured in the
		/// plane normal to the axis from the next axis (X-&gt;Y, Y-&gt;Z, Z-&gt;X).
		/// </summary>
		public static Point3D SetCylindrical(this Cartesian axis, double radius, double theta, double axial = 0)
		{
			double a = radius * Math.Cos(theta);
			double b = radius * Math.Sin(theta);
			switch (axis)
			{
			case Cartesian.X: return new Point3D(axial, a, b);
			case Cartesian.Y: return new Point3D(b, axial, a);
			default: return new Point3D(a, b, axial);
			}
		}

		/// <summary>
		/// A point from spherical coordinates: theta (radians) from X in the XY plane, phi
		/// (radians) from the Z axis.
		/// </summary>
		public static Point3D SetSpherical(this double radius, double theta, double phi)
		{
			return new Point3D(radius * Math.Sin(phi) * Math.Cos(theta), radius * Math.Sin(phi) * Math.Sin(theta), radius * Math.Cos(phi));
		}

		/// <summary>
		/// The distance from the origin, the radius of SetSpherical.
		/// </summary>
		public static double SphericalRho(this IPoint3D p)
		{
			return Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
		}

		/// <summary>
		/// The angle (radians) from X in the XY plane, the theta of SetSpherical.
		/// </summary>
		public static double SphericalTheta(this IPoint3D p)
		{
			return Math.Atan2(p.Y, p.X);
		}

		public static string Print(this IPoint3D p)
		{
			return "(" + p.X + ", " + p.Y + ", " + p.Z + ")";
		}

		public static string PrintXY(this IPoint3D p)
		{
			return "(" + p.X + ", " + p.Y + ")";
		}

		/// <summary>
		/// "(x, y)" rounded to the given decimals unless they are negative.
		/// </summary>
		public static string PrintXY(this IPoint3D p, int decimals)
		{
			return decimals < 0 ? p.PrintXY() : "(" + Math.Round(p.X, decimals) + ", " + Math.Round(p.Y, decimals) + ")";
		}

		/// <summary>
		/// True when any two of the points lie within the tolerance of each other.
		/// </summary>
		/// <summary>
		/// The first point of the set that lies within tolerance of pt; null (default) when none does.
		/// </summary>
		public static T FirstAt<T>(this IEnumerable<T> points, IPoint3D pt, double tolerance) where T : IPoint3D
		{
			foreach (T p in points)
			{
				if (p != null && p.IsClose(pt, tolerance))
					return p;
			}
			return default(T);
		}

		public static bool AnyAt<T>(this IEnumerable<T> points, IPoint3D pt) where T : IPoint3D
		{
			return points.AnyAt(pt, DoubleUtility.Tolerance);
		}

		public static bool AnyAt<T>(this IEnumerable<T> points, IPoint3D pt, double tolerance) where T : IPoint3D
		{
			return points.Any(p => p != null && p.IsClose(pt, tolerance));
		}

		public static bool NoneAt<T>(this IEnumerable<T> points, IPoint3D pt, double tolerance) where T : IPoint3D
		{
			return !points.AnyAt(pt, tolerance);
		}

		public static bool HasClosePoints(this IEnumerable<IPoint3D> points, double tolerance)
		{
			var list = points.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				for (int j = i + 1; j < list.Count; j++)
				{
					if (list[i].DistanceTo(list[j]) <= tolerance)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The point of the set nearest to the target; null for an empty set.
		/// </summary>
		public static IPoint3D Closest(this IEnumerable<IPoint3D> points, IPoint3D target)
		{
			IPoint3D best = null;
			double bestDistance = double.MaxValue;
			foreach (var p in points)
			{
				double d = p.DistanceSquaredTo(target);
				if (d < bestDistance)
				{
					bestDistance = d;
					best = p;
				}
			}
			return best;
		}

		public static ImmutableBox Bounds(this IEnumerable<IPoint3D> points)
		{
			return new ImmutableBox(points);
		}

		public static Point3D Average(this IEnumerable<IPoint3D> points)
		{
			var list = points.ToList();
			Debugging.AssertCondition(list.Count > 0, "no points sent to IPoint3DExtensions.Average");
			return new Point3D(list.Average(p => p.X), list.Average(p => p.Y), list.Average(p => p.Z));
		}

		/// <summary>
		/// An equality comparer that treats points within the tolerance as equal. Its hash is
		/// constant, so it suits Distinct and small dictionaries.
		/// </summary>
		public static IEqualityComparer<IPoint3D> GetComparer(double tolerance)
		{
			return new PointComparer(tolerance);
		}

		class PointComparer : IEqualityComparer<IPoint3D>
		{
			readonly double mTolerance;

			public PointComparer(double tolerance)
			{
				mTolerance = tolerance;
			}

			public bool Equals(IPoint3D a, IPoint3D b)
			{
				if (ReferenceEquals(a, b))
					return true;
				if (a == null || b == null)
					return false;
				return a.IsSameLocation(b, mTolerance);
			}

			public int GetHashCode(IPoint3D p)
			{
				return 0;
			}
		}

		/// <summary>
		/// The distance from the axis, the radius of SetCylindrical.
		/// </summary>
		public static double CylindricalRadius(this IPoint3D p, Cartesian axis)
		{
			CylindricalPlane(p, axis, out double a, out double b);
			return Math.Sqrt(a * a + b * b);
		}

		/// <summary>
		/// The angle about the axis (radians, -pi to pi), the theta of SetCylindrical.
		/// </summary>
		public static double CylindricalTheta(this IPoint3D p, Cartesian axis)
		{
			CylindricalPlane(p, axis, out double a, out double b);
			return Math.Atan2(b, a);
		}

		/// <summary>
		/// The six values a report shows for a location: X, Y, Z, then R and Theta (the distance
		/// from the origin and the angle from X in the XY plane in the spherical system, else the
		/// cylindrical ones about the system's polar axis, X for the Cartesian system) and Phi, the
		/// angle from the Z axis (0 at the origin).
		/// </summary>
		public static IEnumerable<double> ReportXYZRTP(this IPoint3D p, DefaultCoordinateSystem system)
		{
			Cartesian axis = system == DefaultCoordinateSystem.PolarY ? Cartesian.Y : system == DefaultCoordinateSystem.PolarZ ? Cartesian.Z : Cartesian.X;
			bool spherical = system == DefaultCoordinateSystem.Spherical;
			double rho = p.SphericalRho();
			yield return p.X;
			yield return p.Y;
			yield return p.Z;
			yield return spherical ? rho : p.CylindricalRadius(axis);
			yield return spherical ? p.SphericalTheta() : p.CylindricalTheta(axis);
			yield return DoubleUtility.IsZero(rho) ? 0.0 : Math.Acos(Math.Max(-1.0, Math.Min(1.0, p.Z / rho)));
		}

		private static void CylindricalPlane(IPoint3D p, Cartesian axis, out double a, out double b)
		{
			switch (axis)
			{
			case Cartesian.X: a = p.Y; b = p.Z; break;
			case Cartesian.Y: a = p.Z; b = p.X; break;
			default: a = p.X; b = p.Y; break;
			}
		}

		/// <summary>
		/// The extent of the points along each axis (maximum minus minimum); zero for no points.
		/// </summary>
		public static IPoint3D Size(this IEnumerable<IPoint3D> points)
		{
			if (!points.Any())
				return new ImmutablePoint3D(0, 0, 0);
			var box = points.Bounds();
			return new ImmutablePoint3D(box.MaximumPoint.X - box.MinimumPoint.X, box.MaximumPoint.Y - box.MinimumPoint.Y, box.MaximumPoint.Z - box.MinimumPoint.Z);
		}

		/// <summary>
		/// Orders the points by their distance from the given point, nearest first.
		/// </summary>
		public static void SortByDistance(this List<Point3D> points, IPoint3D from)
		{
			Debugging.AssertObject(points, "points sent to IPoint3DExtensions.SortByDistance");
			points.Sort((a, b) => a.DistanceTo(from).CompareTo(b.DistanceTo(from)));
		}

		/// <summary>
		/// The points in their order, leaving out each point within the tolerance of one already
		/// kept.
		/// </summary>
		public static IEnumerable<Point3D> DistinctByLocation(this IEnumerable<Point3D> points, double tolerance)
		{
			Debugging.AssertObject(points, "points sent to IPoint3DExtensions.DistinctByLocation");
			var kept = new List<Point3D>();
			foreach (var p in points)
			{
				if (!kept.Any(k => k.IsSameLocation(p, tolerance)))
					kept.Add(p);
			}
			return kept;
		}
}
}
