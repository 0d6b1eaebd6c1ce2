using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Interfaces
{
	public static class PointSetExtensions
	{
		/// <summary>
		/// A point that is there and has real coordinates.
		/// </summary>
		public static bool Exists(this IPoint3D p)
		{
			return p != null && !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsNaN(p.Z);
		}

		/// <summary>
		/// True when the point lies in the XY plane.
		/// </summary>
		public static bool AreXYOnly(this IPoint3D p)
		{
			return p.Z == 0.0;
		}
	}
}
