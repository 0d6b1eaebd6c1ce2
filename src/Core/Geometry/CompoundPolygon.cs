using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// An outer boundary with holes cut out of it and embedded areas lying inside it. Holes and
	/// embeds are kept as their own polygons; the embeds are seen from outside as TIEmbed.
	/// </summary>
	public class CompoundPolygon<TEmbed, TIEmbed>
		where TEmbed : class, IPolygon3D, TIEmbed
	{
		public CompoundPolygon()
		{
			mBoundary = new Polygon3D();
			mHoles = new List<Polygon3D>();
			mEmbeds = new List<TEmbed>();
		}

		public CompoundPolygon(IPolygon3D boundary)
		{
			Debugging.AssertObject(boundary, "boundary sent to CompoundPolygon");
			mBoundary = new Polygon3D(boundary);
			mHoles = new List<Polygon3D>();
			mEmbeds = new List<TEmbed>();
		}

		/// <summary>
		/// Copies the boundary and holes; the embeds are copied when TEmbed can copy itself
		/// (through Copy), otherwise shared.
		/// </summary>
		public CompoundPolygon(CompoundPolygon<TEmbed, TIEmbed> toCopy)
		{
			Debugging.AssertObject(toCopy, "toCopy sent to CompoundPolygon");
			mBoundary = new Polygon3D(toCopy.mBoundary);
			mHoles = toCopy.mHoles.Select(h => new Polygon3D(h)).ToList();
			mEmbeds = toCopy.mEmbeds.Select(e => ((e as Polygon3D)?.Copy() as TEmbed) ?? e).ToList();
		}

		public IPolygon3D Boundary => mBoundary;

		public IReadOnlyList<IPolygon3D> Holes => mHoles;

		public IReadOnlyList<TIEmbed> EmbeddedAreas => mEmbeds.Cast<TIEmbed>().ToList();

		/// <summary>
		/// The distance within which points of the boundary count as one.
		/// </summary>
		public double Tolerance => mBoundary.CloseTolerance;

		public void SetBoundary(IPolygon3D boundary)
		{
			mBoundary = new Polygon3D(boundary);
		}

		/// <summary>
		/// Adds a hole that must lie inside the boundary.
		/// </summary>
		public void AddHole(IPolygon3D hole)
		{
			Debugging.AssertObject(hole, "hole sent to CompoundPolygon.AddHole");
			if (!mBoundary.IsPolygonContained(hole, true))
				throw new IXRARIXException("A hole must lie inside the boundary.");
			mHoles.Add(new Polygon3D(hole));
		}

		/// <summary>
		/// Adds a hole known to fit (one that a clipper cut), without checking it.
		/// </summary>
		public void AddTrustWorthyHole(IPolygon3D hole)
		{
			Debugging.AssertObject(hole, "hole sent to CompoundPolygon.AddTrustWorthyHole");
			mHoles.Add(new Polygon3D(hole));
		}

		public bool RemoveHole(IPolygon3D hole)
		{
			var match = mHoles.FirstOrDefault(h => h.IsSameLocation(hole));
			return match != null && mHoles.Remove(match);
		}

		/// <summary>
		/// Adds an embed that lies inside the boundary and overlaps no hole or other embed. A
		/// misfit throws, or with throwException off returns false.
		/// </summary>
		public bool AddEmbed(TEmbed embed, bool throwException = true)
		{
			Debugging.AssertObject(embed, "embed sent to CompoundPolygon.AddEmbed");
			bool fits = mBoundary.IsPolygonContained(embed, true) &&
			            !mHoles.Any(h => h.Overlaps(embed)) &&
			            !mEmbeds.Any(e => e.Overlaps(embed));
			if (!fits)
			{
				if (throwException)
					throw new IXRARIXException("The embedded area must lie inside the boundary and overlap no other.");
				return false;
			}
			mEmbeds.Add(embed);
			return true;
		}

		public bool RemoveEmbed(TEmbed embed)
		{
			return mEmbeds.Remove(embed);
		}

		public void RemoveEmbeds()
		{
			mEmbeds.Clear();
		}

		/// <summary>
		/// True when the polygon lies inside the boundary (touching it is allowed).
		/// </summary>
		public bool BoundaryContains(IPolygon3D polygon)
		{
			return mBoundary.IsPolygonContained(polygon, true);
		}

		/// <summary>
		/// What a point hits: a hole, the area (an embed counts as area) or nothing.
		/// </summary>
		public ETAreaHit HitTest(IPoint3D point, double? toleranceOverride = null)
		{
			if (!mBoundary.IsPointContained(point, true, toleranceOverride))
				return ETAreaHit.NO_HIT;
			if (mHoles.Any(h => h.IsPointContained(point, false, toleranceOverride)))
				return ETAreaHit.HOLE_HIT;
			return ETAreaHit.AREA_HIT;
		}

		/// <summary>
		/// True when the point is inside the boundary (holes not counted), or on it when
		/// includeSides; details tell which side or corner of the boundary was hit.
		/// </summary>
		public bool IsPointInArea(IPoint3D point, bool includeSides, double tolerance, out HitDetails details)
		{
			return IsPointIn(mBoundary, -1, point, includeSides, tolerance, out details);
		}

		public bool IsPointInHole(IPoint3D point, bool includeSides)
		{
			HitDetails details;
			return IsPointInHole(point, includeSides, mBoundary.CloseTolerance, out details);
		}

		/// <summary>
		/// True when the point is inside a hole, or on its boundary when includeSides; details give
		/// the first such hole's index and the side or corner hit.
		/// </summary>
		public bool IsPointInHole(IPoint3D point, bool includeSides, double tolerance, out HitDetails details)
		{
			for (int i = 0; i < mHoles.Count; i++)
			{
				if (IsPointIn(mHoles[i], i, point, includeSides, tolerance, out details))
					return true;
			}
			details = new HitDetails();
			return false;
		}

		static bool IsPointIn(IPolygon3D polygon, int itemIndex, IPoint3D point, bool includeSides, double tolerance, out HitDetails details)
		{
			bool side, corner;
			int index;
			bool inside = polygon.IsPointContained(point, includeSides, out side, out corner, out index, tolerance);
			details = new HitDetails { ItemIndex = itemIndex, SideIndex = index, HitCorner = corner, HitBoundary = side || corner };
			return inside;
		}

		public TEmbed Embed(int index)
		{
			return index >= 0 && index < mEmbeds.Count ? mEmbeds[index] : null;
		}

		#region Advanced queries

		public IPolygon3D Hole(int index)
		{
			return index >= 0 && index < mHoles.Count ? mHoles[index] : null;
		}

		/// <summary>
		/// The net area: the boundary's less its holes'.
		/// </summary>
		public double area()
		{
			return mBoundary.Area - mHoles.Sum(h => h.Area);
		}

		public Point3D Centroid()
		{
			return new Point3D(mBoundary.Centroid);
		}

		/// <summary>
		/// True for the hits that land on solid material inside the boundary: inside it, or on or
		/// inside an embedded area (a corridor).
		/// </summary>
		public static bool AdvancedHitIsInsideOverSolidMaterial(ETAdvancedAreaHit hit)
		{
			return hit == ETAdvancedAreaHit.INSIDE_BOUNDARY_HIT ||
			       hit == ETAdvancedAreaHit.INSIDE_CORRIDOR_HIT ||
			       hit == ETAdvancedAreaHit.ON_CORRIDOR_BOUNDARY_HIT ||
			       hit == ETAdvancedAreaHit.CORRIDOR_CORNER_HIT;
		}

		public ETAdvancedAreaHit AdvancedHitTest(IPoint3D point)
		{
			int index;
			return AdvancedHitTest(point, out index);
		}

		/// <summary>
		/// Where a point lies: off the plane, outside, at a corner or on a side of the boundary,
		/// of a hole or of an embedded area (corridor), inside a hole or corridor, or inside the
		/// boundary. The index is that of the hole or corridor hit, else -1.
		/// </summary>
		public ETAdvancedAreaHit AdvancedHitTest(IPoint3D point, out int index)
		{
			index = -1;
			var plane = mBoundary.Plane;
			double tol = mBoundary.CloseTolerance;
			if (plane == null || plane.DistanceTo(point) > tol)
				return ETAdvancedAreaHit.NOT_ON_PLANE;

			bool side, corner;
			int hit;
			if (!mBoundary.IsPointContained(point, true, out side, out corner, out hit, tol))
				return ETAdvancedAreaHit.OUTSIDE_AREA;
			if (corner)
				return ETAdvancedAreaHit.BOUNDARY_CORNER_HIT;
			if (side)
				return ETAdvancedAreaHit.ON_BOUNDARY_HIT;

			for (int i = 0; i < mHoles.Count; i++)
			{
				if (mHoles[i].IsPointContained(point, true, out side, out corner, out hit, tol))
				{
					index = i;
					return corner ? ETAdvancedAreaHit.HOLE_CORNER_HIT : side ? ETAdvancedAreaHit.ON_HOLE_BOUNDARY_HIT : ETAdvancedAreaHit.INSIDE_HOLE_HIT;
				}
			}
			for (int i = 0; i < mEmbeds.Count; i++)
			{
				if (mEmbeds[i].IsPointContained(point, true, out side, out corner, out hit, tol))
				{
					index = i;
					return corner ? ETAdvancedAreaHit.CORRIDOR_CORNER_HIT : side ? ETAdvancedAreaHit.ON_CORRIDOR_BOUNDARY_HIT : ETAdvancedAreaHit.INSIDE_CORRIDOR_HIT;
				}
			}
			return ETAdvancedAreaHit.INSIDE_BOUNDARY_HIT;
		}

		/// <summary>
		/// Adds to the list every point where the segment crosses the boundary, a hole or an
		/// embedded area, in order along the segment, each with its ratio along the segment and
		/// what it hits there; returns how many were added.
		/// </summary>
		public int AdvancedCrossingData(ILine3D line, List<PointInformation> data)
		{
			var ratios = new List<double>();
			foreach (var loop in new[] { mBoundary }.Concat(mHoles).Concat(mEmbeds.Select(e => e as Polygon3D ?? new Polygon3D(e))))
			{
				foreach (double ratio in loop.GetAllBoundaryCrossings(line, true))
				{
					if (ratio < -DoubleUtility.Tolerance || ratio > 1.0 + DoubleUtility.Tolerance)
						continue;
					if (!ratios.Any(r => Math.Abs(r - ratio) * line.Length <= Tolerance))
						ratios.Add(ratio);
				}
			}
			ratios.Sort();
			foreach (double ratio in ratios)
			{
				var point = line.PointAtRatio(ratio);
				int index;
				var status = AdvancedHitTest(point, out index);
				data.Add(new PointInformation { ratio = ratio, point = point, status = status, holeIndex = index });
			}
			return ratios.Count;
		}

		/// <summary>
		/// The line where the planes of the two boundaries meet, reaching maxLength each way from
		/// a point on it; false when the planes are parallel.
		/// </summary>
		public bool Intersect(CompoundPolygon<TEmbed, TIEmbed> other, double maxLength, out Line3D line)
		{
			line = null;
			var mine = mBoundary.Plane;
			var theirs = other.mBoundary.Plane;
			if (mine == null || theirs == null)
				return false;
			var meet = mine.PlaneIntersection(theirs);
			if (meet == null)
				return false;
			var direction = new Vector3D(meet.EndPoint, meet.StartPoint, true);
			// centre the line on the point of it nearest this boundary's centroid
			var center = meet.InfiniteLineIntersectionPoint(mBoundary.Centroid);
			line = new Line3D(center.WithOffset(-maxLength, direction), center.WithOffset(maxLength, direction));
			return true;
		}

		/// <summary>
		/// True when a side of this boundary (index1) and a side of the other's (index2) lie on
		/// each other, one holding the other whole; the line is set to the shorter of the two.
		/// </summary>
		public bool BoundariesCompletelyTouch(CompoundPolygon<TEmbed, TIEmbed> other, ref Line3D line, out int index1, out int index2)
		{
			for (index1 = 0; index1 < mBoundary.SideCount; index1++)
			{
				var mine = mBoundary.Side(index1);
				for (index2 = 0; index2 < other.mBoundary.SideCount; index2++)
				{
					var theirs = other.mBoundary.Side(index2);
					if (!mine.IsCollinear(theirs))
						continue;
					if (mine.Contains(theirs) || theirs.Contains(mine))
					{
						line = new Line3D(mine.Length <= theirs.Length ? mine : theirs);
						return true;
					}
				}
			}
			index1 = -1;
			index2 = -1;
			return false;
		}

		#endregion

		protected Polygon3D mBoundary;
		protected readonly List<Polygon3D> mHoles;
		protected readonly List<TEmbed> mEmbeds;
	}
}
