using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// Points and vectors against a set of axes.
	/// </summary>
	public static class AxisExtensions
	{
		/// <summary>
		/// The points in the coordinates of the given axes: each coordinate is the dot product of
		/// the point with one axis, so unit, perpendicular axes give a rigid rotation.
		/// </summary>
		public static IEnumerable<IPoint3D> Trasform(this IEnumerable<IPoint3D> points, IVector3D xAxis, IVector3D yAxis, IVector3D zAxis)
			=> points.Select(p => (IPoint3D)new Point3D(Dot(p, xAxis), Dot(p, yAxis), Dot(p, zAxis)));

		/// <summary>
		/// True when the vector points along the global axis; with eitherSense the opposite
		/// direction counts too. A zero vector is aligned with no axis.
		/// </summary>
		public static bool IsAligned(this IVector3D vector, Cartesian axis, bool eitherSense)
		{
			double length = Math.Sqrt(vector.X*vector.X + vector.Y*vector.Y + vector.Z*vector.Z);
			if (DoubleUtility.IsZero(length))
				return false;
			double along = (axis == Cartesian.X ? vector.X : axis == Cartesian.Y ? vector.Y : vector.Z)/length;
			return DoubleUtility.Equals(eitherSense ? Math.Abs(along) : along, 1.0);
		}

		/// <summary>
		/// True for four corners with a right angle at each.
		/// </summary>
		public static bool IsARectangle(this IPolygon3D polygon)
		{
			if (polygon.CornerCount != 4)
				return false;
			for (int i = 0; i < 4; i++)
			{
				var a = polygon.Corner(i);
				var b = polygon.Corner((i + 1)%4);
				var c = polygon.Corner((i + 2)%4);
				double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
				double vx = c.X - b.X, vy = c.Y - b.Y, vz = c.Z - b.Z;
				double cos = (ux*vx + uy*vy + uz*vz)/Math.Sqrt((ux*ux + uy*uy + uz*uz)*(vx*vx + vy*vy + vz*vz));
				if (!DoubleUtility.IsZero(cos))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when the two vectors have the same components within DoubleUtility's tolerance.
		/// </summary>
		public static bool IsSameVector(this IVector3D a, IVector3D b)
			=> ReferenceEquals(a, b) ||
			   a != null && b != null && DoubleUtility.Equals(a.X, b.X) && DoubleUtility.Equals(a.Y, b.Y) && DoubleUtility.Equals(a.Z, b.Z);

		/// <summary>
		/// The components as text, e.g. "(1, 0, 0)".
		/// </summary>
		public static string PrintVector(this IVector3D vector, ETUnitFormat format, int decimals, ETShowUnit showUnit)
			=> "(" + string.Join(", ", new[] { vector.X, vector.Y, vector.Z }.Select(c => Unit.show(ETUnit.UNITLESS_UNIT, c, format, decimals, showUnit))) + ")";

		private static double Dot(IPoint3D p, IVector3D v) => p.X*v.X + p.Y*v.Y + p.Z*v.Z;
	}
}
