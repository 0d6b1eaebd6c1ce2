using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// Functions on chains of points (polygon outlines and open polylines).
	/// </summary>
	public static partial class ChainUtilities
	{
		/// <summary>
		/// The points without those that lie within the tolerance of the point kept before them.
		/// For a closed chain, a last point within the tolerance of the first is dropped too.
		/// </summary>
		public static List<IPoint3D> RemoveDuplicatePoints(IList<IPoint3D> points, double tolerance, bool closed = false)
		{
			var result = new List<IPoint3D>();
			foreach (var p in points)
			{
				if (result.Count == 0 || !result[result.Count - 1].IsClose(p, tolerance))
					result.Add(p);
			}
			if (closed && result.Count > 1 && result[result.Count - 1].IsClose(result[0], tolerance))
				result.RemoveAt(result.Count - 1);
			return result;
		}
	}
}
