using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// Chains of lines joined end to start, and point lists cleaned of repeats.
	/// </summary>
	public static class ChainUtilities
	{
		/// <summary>
		/// The lines sorted into one open chain, each starting where the one before ends; null
		/// when they have a gap, a branch or a loop, or when there are none.
		/// </summary>
		public static List<T> GetOpenChain<T>(IEnumerable<T> lines) where T : ILine3D
		{
			var rest = lines.ToList();
			if (rest.Count == 0)
				return null;
			// The chain starts at the only line whose start point no other line ends at.
			var heads = rest.Where(l => !rest.Any(o => !ReferenceEquals(o, l) && o.EndPoint.IsSameLocation(l.StartPoint))).ToList();
			if (heads.Count != 1)
				return null;
			var chain = new List<T> { heads[0] };
			rest.Remove(heads[0]);
			while (rest.Count > 0)
			{
				var end = chain[chain.Count - 1].EndPoint;
				var next = rest.Where(l => l.StartPoint.IsSameLocation(end)).ToList();
				if (next.Count != 1)
					return null;
				chain.Add(next[0]);
				rest.Remove(next[0]);
			}
			return chain;
		}

		/// <summary>
		/// The distance along the chain to the start of line.
		/// </summary>
		public static double Start<T>(T line, IEnumerable<T> chain) where T : ILine3D
		{
			return chain.TakeWhile(l => !ReferenceEquals(l, line)).Sum(l => l.Length);
		}

		/// <summary>
		/// True when the distance along the chain falls on line, its ends included.
		/// </summary>
		public static bool IsOn<T>(double offset, T line, IEnumerable<T> chain) where T : ILine3D
		{
			double start = Start(line, chain);
			return offset >= start - DoubleUtility.Tolerance && offset <= start + line.Length + DoubleUtility.Tolerance;
		}

		/// <summary>
		/// The points without those that lie within tolerance of the point kept before them; for a
		/// closed outline also without a last point that repeats the first.
		/// </summary>
		public static List<IPoint3D> RemoveDuplicatePoints(IList<IPoint3D> points, double tolerance, bool closed = false)
		{
			var result = new List<IPoint3D>();
			foreach (var p in points)
			{
				if (result.Count == 0 || !result[result.Count - 1].IsClose(p, tolerance))
					result.Add(p);
			}
			if (closed)
			{
				while (result.Count > 1 && result[result.Count - 1].IsClose(result[0], tolerance))
					result.RemoveAt(result.Count - 1);
			}
			return result;
		}
	}
}
