using System.Linq;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Interfaces
{
	public static class IPolygon3DExtensions
	{
		/// <summary>
		/// The axis aligned box around the corners.
		/// </summary>
		public static IBox3D GetBounds(this IPoly polygon)
		{
			return polygon.CornerPoints.Bounds();
		}

		/// <summary>
		/// True when the polygons have the same corners in the same cyclic order.
		/// </summary>
		public static bool LocationEqual(this IPolygon3D a, IPolygon3D b)
		{
			return a.IsSameLocation(b);
		}
	}
}
