/*
 * Box measurements and tests built only from MinimumPoint and MaximumPoint. Width, Height and
 * Depth are the extents along X, Y and Z, and the centre lies halfway between the corners on each
 * axis.
 */
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Interfaces
{
	public static class IBox3DExtensions
	{
		public static double Width(this IBox3D box) => box.MaximumPoint.X - box.MinimumPoint.X;
		public static double Height(this IBox3D box) => box.MaximumPoint.Y - box.MinimumPoint.Y;
		public static double Depth(this IBox3D box) => box.MaximumPoint.Z - box.MinimumPoint.Z;
		public static double CenterX(this IBox3D box) => (box.MaximumPoint.X + box.MinimumPoint.X) / 2.0;
		public static double CenterY(this IBox3D box) => (box.MaximumPoint.Y + box.MinimumPoint.Y) / 2.0;
		public static double CenterZ(this IBox3D box) => (box.MaximumPoint.Z + box.MinimumPoint.Z) / 2.0;

		public static IPoint3D Center(this IBox3D box)
		{
			return new ImmutablePoint3D(box.CenterX(), box.CenterY(), box.CenterZ());
		}

		/// <summary>
		/// The length of the box diagonal.
		/// </summary>
		public static double Diagonal(this IBox3D box)
		{
			return box.MinimumPoint.DistanceTo(box.MaximumPoint);
		}

		/// <summary>
		/// Both bounds are inclusive, and the tolerance widens the box on every side. A point
		/// exactly on a face, with tolerance 0, counts as contained.
		/// </summary>
		public static bool Contains(this IBox3D box, IPoint3D p, double tolerance = 0.0)
		{
			return p.X >= box.MinimumPoint.X - tolerance && p.X <= box.MaximumPoint.X + tolerance &&
			       p.Y >= box.MinimumPoint.Y - tolerance && p.Y <= box.MaximumPoint.Y + tolerance &&
			       p.Z >= box.MinimumPoint.Z - tolerance && p.Z <= box.MaximumPoint.Z + tolerance;
		}

		/// <summary>
		/// The boxes overlap when each axis range reaches the other's. Because the test is
		/// inclusive, boxes that only touch intersect: X ranges 0..1 and 1..2 give 0 &lt;= 2 and 1
		/// &lt;= 1, so the result is true.
		/// </summary>
		public static bool Intersects(this IBox3D box, IBox3D other, double tolerance = 0.0)
		{
			return box.MinimumPoint.X <= other.MaximumPoint.X + tolerance && other.MinimumPoint.X <= box.MaximumPoint.X + tolerance &&
			       box.MinimumPoint.Y <= other.MaximumPoint.Y + tolerance && other.MinimumPoint.Y <= box.MaximumPoint.Y + tolerance &&
			       box.MinimumPoint.Z <= other.MaximumPoint.Z + tolerance && other.MinimumPoint.Z <= box.MaximumPoint.Z + tolerance;
		}
	}
}
