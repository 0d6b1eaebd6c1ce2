using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A planar polygon given by its corners in order. Side(i) runs from Corner(i) to the next
	/// corner, the last side closing back to the first corner. Area, containment and crossings are
	/// worked out in the polygon's own plane.
	/// </summary>
	[DebuggerDisplay("Polygon3D {CornerCount} corners")]
	public class Polygon3D : IPolygon3D
	{
		#region Construction

		public Polygon3D()
		{
			mCorners = new List<Point3D>();
		}

		public Polygon3D(IEnumerable<IPoint3D> corners)
		{
			Debugging.AssertObject(corners, "corners sent to Polygon3D");
			mCorners = corners.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
		}

		public Polygon3D(params IPoint3D[] corners) : this((IEnumerable<IPoint3D>)corners)
		{
		}

		public Polygon3D(IPoly polygon) : this(polygon.CornerPoints)
		{
		}

		/// <summary>
		/// The polygon through a chain of arcs: each straight arc gives its start, each curved arc
		/// its start and points along it, at least predictedSize segments per curve and no chord
		/// further than maximumError from the arc (10 degree steps when neither is given). An open
		/// chain also gets the end of its last arc.
		/// </summary>
		public Polygon3D(IEnumerable<IArc2D> arcs, int? predictedSize = null, double? maximumError = null, bool isClosed = true, bool ignoreZeroLengthSegments = false)
		{
			Debugging.AssertObject(arcs, "arcs sent to Polygon3D");
			mCorners = new List<Point3D>();
			IArc2D last = null;
			foreach (var arc in arcs)
			{
				last = arc;
				if (ignoreZeroLengthSegments && arc.ArcLength <= DoubleUtility.Tolerance)
					continue;
				mCorners.Add(new Point3D(arc.StartPoint.X, arc.StartPoint.Y, arc.StartPoint.Z));
				if (arc.IsStraightLine)
					continue;
				double sweep = arc.SweepAngle;
				int segments = (int)Math.Ceiling(sweep / (10.0 * Math.PI / 180.0));
				if (maximumError.HasValue && maximumError.Value > 0 && maximumError.Value < arc.Radius)
					segments = (int)Math.Ceiling(sweep / (2.0 * Math.Acos(1.0 - maximumError.Value / arc.Radius)));
				segments = Math.Max(segments, predictedSize ?? 1);
				var center = arc.CenterPoint;
				double start = Math.Atan2(arc.StartPoint.Y - center.Y, arc.StartPoint.X - center.X);
				double step = (arc.SweepDirection == Sweep.CounterClockwise ? sweep : -sweep) / segments;
				for (int i = 1; i < segments; i++)
					mCorners.Add(new Point3D(center.X + arc.Radius * Math.Cos(start + i * step), center.Y + arc.Radius * Math.Sin(start + i * step), arc.StartPoint.Z));
			}
			if (!isClosed && last != null && (mCorners.Count == 0 || !mCorners[0].IsSameLocation(last.EndPoint)))
				mCorners.Add(new Point3D(last.EndPoint.X, last.EndPoint.Y, last.EndPoint.Z));
		}

		/// <summary>
		/// A regular polygon of the given number of sides around a center, in the plane normal to
		/// the given vector; its corners lie on the circle of the given radius.
		/// </summary>
		public Polygon3D(double radius, int sides, IPoint3D center, IVector3D normal = null)
		{
			Debugging.AssertCondition(sides >= 3, "a polygon needs at least three sides");
			var n = new Vector3D(normal ?? Vector3D.GlobalZ, true);
			// any vector not parallel to the normal gives the in plane axes
			IVector3D trial = Math.Abs(n.Dot(Vector3D.GlobalX)) < 0.9 ? Vector3D.GlobalX : Vector3D.GlobalY;
			var u = n.Cross(trial);
			u.Normalize();
			var v = n.Cross(u);
			mCorners = new List<Point3D>(sides);
			for (int i = 0; i < sides; i++)
			{
				double angle = 2.0 * Math.PI * i / sides;
				double a = radius * Math.Cos(angle);
				double b = radius * Math.Sin(angle);
				mCorners.Add(new Point3D(center.X + a * u.X + b * v.X, center.Y + a * u.Y + b * v.Y, center.Z + a * u.Z + b * v.Z));
			}
		}

		/// <summary>
		/// A polygon of the points, or null when they don't make a well defined polygon.
		/// </summary>
		public static Polygon3D TryConstructPolygon(IEnumerable<IPoint3D> corners)
		{
			if (corners == null)
				return null;
			var polygon = new Polygon3D(corners);
			return polygon.IsWellDefined ? polygon : null;
		}

		/// <summary>
		/// A rectangle in the XY plane (z = 0), corners counterclockwise from the minimum; null
		/// for a rectangle without area.
		/// </summary>
		public static Polygon3D TryConstructPolygon3D(IEnumerable<IPoint3D> corners)
		{
			return TryConstructPolygon(corners);
		}

		/// <summary>
		/// As TryConstructPolygon3D, and null as well when two neighbouring corners are within
		/// closeTolerance (when given) of each other.
		/// </summary>
		public static Polygon3D TryConstructPolygon3D(IEnumerable<IPoint3D> corners, double? closeTolerance)
		{
			var polygon = TryConstructPolygon(corners);
			if (polygon == null || closeTolerance == null)
				return polygon;
			var c = polygon.mCorners;
			for (int i = 0; i < c.Count; i++)
			{
				if (c[i].DistanceTo(c[(i + 1) % c.Count]) <= closeTolerance.Value)
					return null;
			}
			return polygon;
		}

		public static Polygon3D TryConstructRectangle(double xmin, double xmax, double ymin, double ymax)
		{
			return TryConstructPolygon(new IPoint3D[]
			{
				new Point3D(xmin, ymin), new Point3D(xmax, ymin), new Point3D(xmax, ymax), new Point3D(xmin, ymax)
			});
		}

		#endregion

		#region Serialization

		public void Write(BinaryWriter stream)
		{
			stream.Write(20120120); // class version
			stream.Write(mCorners.Count);
			foreach (var corner in mCorners)
				corner.Write(stream);
		}

		public void Read(BinaryReader stream)
		{
			ReadFile.CheckVersion(stream, "Polygon3D", 20120120);
			int count = stream.ReadInt32();
			mCorners = new List<Point3D>(count);
			for (int i = 0; i < count; i++)
			{
				var p = new Point3D();
				p.Read(stream);
				mCorners.Add(p);
			}
			Changed();
		}

		#endregion

		#region Editing

		public void AddCorner(IPoint3D p)
		{
			mCorners.Add(new Point3D(p.X, p.Y, p.Z));
			Changed();
		}

		/// <summary>
		/// The plane and the other derived values are worked out lazily, so whether this is the
		/// last corner changes nothing.
		/// </summary>
		public void AddCorner(IPoint3D p, bool isLastCorner)
		{
			AddCorner(p);
		}

		public void InsertCorner(int index, IPoint3D p)
		{
			mCorners.Insert(index, new Point3D(p.X, p.Y, p.Z));
			Changed();
		}

		public void RemoveCorner(int index)
		{
			mCorners.RemoveAt(index);
			Changed();
		}

		public void MoveCorner(int index, IPoint3D p)
		{
			mCorners[index].MoveTo(p);
			Changed();
		}

		public void SetCorners(IEnumerable<IPoint3D> corners)
		{
			mCorners = corners.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
			Changed();
		}

		public void Clear()
		{
			mCorners.Clear();
			Changed();
		}

		/// <summary>
		/// Reverses the corner order, which flips the normal and the winding.
		/// </summary>
		public void ReverseCorners()
		{
			mCorners.Reverse();
			Changed();
		}

		public void MoveBy(double dx, double dy, double dz)
		{
			foreach (var p in mCorners)
				p.MoveBy(dx, dy, dz);
			Changed();
		}

		public void RotateAbout(IPoint3D p, double angle, IVector3D axis)
		{
			foreach (var corner in mCorners)
				corner.RotateAbout(p, angle, axis);
			Changed();
		}

		/// <summary>
		/// Drops corners that repeat the previous one (and a last corner repeating the first).
		/// </summary>
		public void RemoveDuplicateCorners(double? toleranceOverride = null)
		{
			double tol = toleranceOverride ?? CloseTolerance;
			for (int i = mCorners.Count - 1; i >= 0 && mCorners.Count > 1; i--)
			{
				var next = mCorners[(i + 1) % mCorners.Count];
				if (mCorners[i].IsSameLocation(next, tol))
					mCorners.RemoveAt(i);
			}
			Changed();
		}

		public void MoveTo(IEnumerable<IPoint3D> corners)
		{
			SetCorners(corners);
		}

		public void MoveTo(IPoly polygon)
		{
			SetCorners(polygon.CornerPoints);
		}

		/// <summary>
		/// The polygon in the plane's local coordinates, flattened onto it (z = 0).
		/// </summary>
		public Polygon3D SquashOnPlane(Plane3D plane)
		{
			Debugging.AssertObject(plane, "plane sent to Polygon3D.SquashOnPlane");
			return new Polygon3D(mCorners.Select(p =>
			{
				var local = plane.GlobalToLocal(p);
				local.Z = 0.0;
				return (IPoint3D)local;
			}));
		}

		/// <summary>
		/// Adds the point as a corner when it lies inside one of the sides (not at a corner), which
		/// keeps the outline the same; true when a corner was added.
		/// </summary>
		public bool SplitEdgeAt(IPoint3D point, double tolerance)
		{
			if (mCorners.Any(c => c.IsClose(point, tolerance)))
				return false;
			for (int i = 0; i < SideCount; i++)
			{
				if (Side(i).IsOnSegment(point, false, tolerance))
				{
					mCorners.Insert(i + 1, new Point3D(point.X, point.Y, point.Z));
					Changed();
					return true;
				}
			}
			return false;
		}

		void Changed()
		{
			mPlane = null;
			mPlaneKnown = false;
		}

		#endregion

		#region IPoly / IPolygon3D

		public IReadOnlyList<IPoint3D> CornerPoints => mCorners;

		public int CornerCount => mCorners.Count;

		public int SideCount => mCorners.Count < 2 ? 0 : mCorners.Count;

		public IPoint3D Corner(int index)
		{
			return mCorners[index];
		}

		public ILine3D Side(int index)
		{
			return new Line3D(mCorners[index], mCorners[(index + 1) % mCorners.Count]);
		}

		public IEnumerable<ILine3D> Sides
		{
			get
			{
				for (int i = 0; i < SideCount; i++)
					yield return Side(i);
			}
		}

		/// <summary>
		/// At least three corners, no two neighbours at one place, a plane through them all and
		/// an area.
		/// </summary>
		public bool IsWellDefined
		{
			get
			{
				if (mCorners.Count < 3)
					return false;
				for (int i = 0; i < mCorners.Count; i++)
				{
					if (mCorners[i].IsSameLocation(mCorners[(i + 1) % mCorners.Count], CloseTolerance))
						return false;
				}
				var plane = Plane;
				if (plane == null)
					return false;
				double tol = Math.Max(CloseTolerance * 10.0, 1e-6);
				if (!mCorners.All(p => plane.DistanceTo(p) <= tol))
					return false;
				return Area > CloseTolerance * CloseTolerance;
			}
		}

		/// <summary>
		/// The plane through the corners (Newell's average plane), its normal following the
		/// corner order by the right hand rule; null when the corners don't span a plane.
		/// </summary>
		public Plane3D Plane
		{
			get
			{
				if (!mPlaneKnown)
				{
					mPlane = mCorners.Count >= 3 ? Plane3D.TryConstructAveragePlane(mCorners) : null;
					if (mPlane != null && (double.IsNaN(mPlane.Normal.X) || mPlane.Normal.IsZeroLength()))
						mPlane = null;
					mPlaneKnown = true;
				}
				return mPlane;
			}
		}

		public IVector3D Normal
		{
			get
			{
				var plane = Plane;
				return plane == null ? Vector3D.ZeroVector : plane.Normal;
			}
		}

		/// <summary>
		/// Clockwise as seen from +Z (from +X or +Y for a polygon standing in a vertical plane).
		/// </summary>
		public bool HasClockwiseOrdering
		{
			get
			{
				var n = Normal;
				if (!DoubleUtility.IsZero(n.Z))
					return n.Z < 0;
				if (!DoubleUtility.IsZero(n.X))
					return n.X < 0;
				return n.Y < 0;
			}
		}

		public double Area => Math.Abs(VectorArea().Length);

		/// <summary>
		/// Half the sum of the cross products of successive corners: its length is the area and its
		/// direction the normal.
		/// </summary>
		Vector3D VectorArea()
		{
			var sum = new Vector3D();
			int n = mCorners.Count;
			if (n < 3)
				return sum;
			var o = mCorners[0];
			for (int i = 1; i < n - 1; i++)
			{
				var a = new Vector3D(mCorners[i], o);
				var b = new Vector3D(mCorners[i + 1], o);
				sum.Add(a.Cross(b));
			}
			sum.Multiply(0.5);
			return sum;
		}

		public double Perimeter => Sides.Sum(s => s.Length);

		public double MaximumLengthX => mCorners.Count == 0 ? 0.0 : mCorners.Max(p => p.X) - mCorners.Min(p => p.X);
		public double MaximumLengthY => mCorners.Count == 0 ? 0.0 : mCorners.Max(p => p.Y) - mCorners.Min(p => p.Y);
		public double MaximumLengthZ => mCorners.Count == 0 ? 0.0 : mCorners.Max(p => p.Z) - mCorners.Min(p => p.Z);

		/// <summary>
		/// The largest X, Y and Z of the corners (the maximum of the bounding box).
		/// </summary>
		public IPoint3D ExtremeMaximum => mCorners.Count == 0 ? ImmutablePoint3D.Undefined : new ImmutablePoint3D(mCorners.Max(p => p.X), mCorners.Max(p => p.Y), mCorners.Max(p => p.Z));

		/// <summary>
		/// The smallest X, Y and Z of the corners (the minimum of the bounding box).
		/// </summary>
		public IPoint3D ExtremeMinimum => mCorners.Count == 0 ? ImmutablePoint3D.Undefined : new ImmutablePoint3D(mCorners.Min(p => p.X), mCorners.Min(p => p.Y), mCorners.Min(p => p.Z));

		public double ShortestSide => SideCount == 0 ? 0.0 : Sides.Min(s => s.Length);
		public double LongestSide => SideCount == 0 ? 0.0 : Sides.Max(s => s.Length);

		/// <summary>
		/// The area centroid, from the triangles fanned out of the first corner; the corner average
		/// for a polygon without area.
		/// </summary>
		public IPoint3D Centroid
		{
			get
			{
				int n = mCorners.Count;
				if (n == 0)
					return ImmutablePoint3D.Undefined;
				var normal = VectorArea();
				double total = 0.0;
				double cx = 0, cy = 0, cz = 0;
				if (!normal.IsZeroLength())
				{
					normal.Normalize();
					var o = mCorners[0];
					for (int i = 1; i < n - 1; i++)
					{
						var a = new Vector3D(mCorners[i], o);
						var b = new Vector3D(mCorners[i + 1], o);
						// signed area, so a concave polygon's reflex triangles subtract
						double area = 0.5 * a.Cross(b).Dot(normal);
						total += area;
						cx += area * (o.X + mCorners[i].X + mCorners[i + 1].X) / 3.0;
						cy += area * (o.Y + mCorners[i].Y + mCorners[i + 1].Y) / 3.0;
						cz += area * (o.Z + mCorners[i].Z + mCorners[i + 1].Z) / 3.0;
					}
				}
				if (DoubleUtility.IsZero(total))
					return mCorners.Cast<IPoint3D>().Average();
				return new Point3D(cx / total, cy / total, cz / total);
			}
		}

		/// <summary>
		/// A millionth of the polygon's size, floored at the double tolerance.
		/// </summary>
		public double CloseTolerance
		{
			get
			{
				if (mCorners.Count == 0)
					return DoubleUtility.Tolerance;
				double size = Math.Max(MaximumLengthX, Math.Max(MaximumLengthY, MaximumLengthZ));
				return Math.Max(size / 1000000.0, DoubleUtility.Tolerance);
			}
		}

		public bool IsPointOnBoundary(IPoint3D point, double? toleranceOverride = null)
		{
			double tol = toleranceOverride ?? CloseTolerance;
			return Sides.Any(s => s.IsOnSegment(point, true, tol));
		}

		public bool IsPointContained(IPoint3D pt, bool includeSides, double? toleranceOverride = null)
		{
			bool side, corner;
			int index;
			return IsPointContained(pt, includeSides, out side, out corner, out index, toleranceOverride ?? CloseTolerance);
		}

		/// <summary>
		/// Containment in the polygon's plane: a point off the plane is outside. A point on a
		/// side or corner counts as inside only when includeSides is set; the side or corner hit
		/// is reported either way.
		/// </summary>
		public bool IsPointContained(IPoint3D point, bool includeSides, out bool wasSideHit, out bool wasCornerHit, out int hitIndex, double lineHitTolerance)
		{
			wasSideHit = false;
			wasCornerHit = false;
			hitIndex = -1;

			var plane = Plane;
			if (plane == null)
				return false;

			double tol = lineHitTolerance > DoubleUtility.Tolerance ? lineHitTolerance : CloseTolerance;

			if (plane.DistanceTo(point) > tol)
				return false;

			for (int i = 0; i < mCorners.Count; i++)
			{
				if (mCorners[i].DistanceTo(point) <= tol)
				{
					wasCornerHit = true;
					hitIndex = i;
					return includeSides;
				}
			}
			for (int i = 0; i < SideCount; i++)
			{
				if (Side(i).ShortestDistanceToSegment(point) <= tol)
				{
					wasSideHit = true;
					hitIndex = i;
					return includeSides;
				}
			}

			return ContainsLocal(plane.GlobalToLocal(point), plane);
		}

		/// <summary>
		/// Even-odd ray test in the plane's local coordinates.
		/// </summary>
		bool ContainsLocal(IPoint3D local, Plane3D plane)
		{
			var pts = mCorners.Select(plane.GlobalToLocal).ToList();
			bool inside = false;
			for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
			{
				var pi = pts[i];
				var pj = pts[j];
				if ((pi.Y > local.Y) != (pj.Y > local.Y))
				{
					double x = (pj.X - pi.X) * (local.Y - pi.Y) / (pj.Y - pi.Y) + pi.X;
					if (local.X < x)
						inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// True when every corner of the other polygon is inside this one and no side of it
		/// crosses a side of this one.
		/// </summary>
		public bool IsPolygonContained(IPolygon3D polygon, bool includeSides)
		{
			if (!polygon.CornerPoints.All(p => IsPointContained(p, includeSides)))
				return false;
			foreach (var side in polygon.Sides)
			{
				if (SegmentIntersection(side, false, false) != null)
					return false;
				// a side that runs between two boundary points may still pass outside
				if (!IsPointContained(side.MidPoint(), includeSides))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The crossing of the segment with the boundary nearest the segment's start; null when
		/// there is none. Touching at the segment's ends counts when includeSides is set, and
		/// passing through a corner when includeCorners is set.
		/// </summary>
		public Point3D SegmentIntersection(ILine3D line, bool includeSides, bool includeCorners)
		{
			Point3D best = null;
			double bestDistance = double.MaxValue;
			double tol = CloseTolerance;
			foreach (var side in Sides)
			{
				var hit = side.SegmentIntersection(line, true, tol);
				if (hit == null)
					continue;
				if (!includeSides && line.IsPointOnEndPoints(hit))
					continue;
				if (!includeCorners && mCorners.Any(c => c.IsSameLocation(hit, tol)))
					continue;
				double d = hit.DistanceTo(line.StartPoint);
				if (d < bestDistance)
				{
					bestDistance = d;
					best = hit;
				}
			}
			return best;
		}

		/// <summary>
		/// The crossing of the infinite line with the boundary nearest the line's start.
		/// </summary>
		public Point3D InfiniteIntersection(ILine3D line, bool includeSides)
		{
			Point3D best = null;
			double bestDistance = double.MaxValue;
			double tol = CloseTolerance;
			foreach (var side in Sides)
			{
				var hit = line.InfiniteIntersection(side, tol);
				if (hit == null || !side.IsOnSegment(hit, includeSides, tol))
					continue;
				double d = hit.DistanceTo(line.StartPoint);
				if (d < bestDistance)
				{
					bestDistance = d;
					best = hit;
				}
			}
			return best;
		}

		/// <summary>
		/// The ratios (0 at the start, 1 at the end) along the line where it crosses the boundary,
		/// in ascending order and without repeats.
		/// </summary>
		public List<double> GetAllBoundaryCrossings(ILine3D line, bool includeSides = true)
		{
			var ratios = new List<double>();
			double tol = CloseTolerance;
			foreach (var side in Sides)
			{
				var hit = line.InfiniteIntersection(side, tol);
				if (hit == null || !side.IsOnSegment(hit, includeSides, tol))
					continue;
				double ratio = line.RatioFromStart(hit, true);
				if (!ratios.Any(r => Math.Abs(r - ratio) * line.Length <= tol))
					ratios.Add(ratio);
			}
			ratios.Sort();
			return ratios;
		}

		/// <summary>
		/// The same corners in the same cyclic order, from any starting corner and either way
		/// round.
		/// </summary>
		public bool IsSameLocation(IPolygon3D polygon)
		{
			if (polygon == null || polygon.CornerCount != CornerCount)
				return false;
			int n = CornerCount;
			if (n == 0)
				return true;
			double tol = Math.Max(CloseTolerance, polygon.CloseTolerance);
			for (int start = 0; start < n; start++)
			{
				if (!mCorners[0].IsSameLocation(polygon.Corner(start), tol))
					continue;
				bool forward = true, backward = true;
				for (int i = 0; i < n && (forward || backward); i++)
				{
					forward &= mCorners[i].IsSameLocation(polygon.Corner((start + i) % n), tol);
					backward &= mCorners[i].IsSameLocation(polygon.Corner((start - i + n) % n), tol);
				}
				if (forward || backward)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The axis aligned box around the corners.
		/// </summary>
		public IBox3D Bounds => this.GetBounds();

		/// <summary>
		/// True when the polygons touch or share area (see Overlaps).
		/// </summary>
		public bool Intersects(IPolygon3D polygon)
		{
			return Overlaps(polygon);
		}

		/// <summary>
		/// True when the polygons share some area: one holds a corner of the other, or their sides
		/// cross.
		/// </summary>
		public bool Overlaps(IPolygon3D polygon)
		{
			if (polygon.CornerPoints.Any(p => IsPointContained(p, false)) || CornerPoints.Any(p => polygon.IsPointContained(p, false)))
				return true;
			foreach (var mine in Sides)
			{
				foreach (var theirs in polygon.Sides)
				{
					if (mine.SegmentCompare(theirs) == SegmentRelation.Intersect && theirs.SegmentCompare(mine) == SegmentRelation.Intersect)
						return true;
				}
			}
			return IsSameLocation(polygon) || polygon.IsPolygonContained(this, true) || IsPolygonContained(polygon, true);
		}

		/// <summary>
		/// True when the polygons share more than areaTol of area.
		/// </summary>
		public bool Overlaps(IPolygon3D polygon, double areaTol)
		{
			if (!Polygon3DClipper.Default.Intersect(this, polygon, out List<Polygon3D> shared))
				return false;
			// holes run the other way round, so their areas come off along the common normal
			var normal = new Vector3D(VectorArea(), true);
			return Math.Abs(shared.Sum(p => p.VectorArea().Dot(normal))) > areaTol;
		}

		/// <summary>
		/// Where a ray from an inside point, at an angle (radians) from +X counterclockwise in the
		/// XY plane, leaves the polygon; null when it never crosses the boundary.
		/// </summary>
		public IPoint3D OutwardRayCrossing(IPoint3D insidePoint, double angleWFromXCCWPositive)
		{
			double reach = 2.0 * (MaximumLengthX + MaximumLengthY + MaximumLengthZ) + 1.0;
			var end = new Point3D(insidePoint.X + reach * Math.Cos(angleWFromXCCWPositive), insidePoint.Y + reach * Math.Sin(angleWFromXCCWPositive), insidePoint.Z);
			var ray = new Line3D(insidePoint, end);
			double tol = CloseTolerance;
			IPoint3D best = null;
			double bestDistance = double.MaxValue;
			foreach (var side in Sides)
			{
				var hit = side.SegmentIntersection(ray, true, tol);
				if (hit == null)
					continue;
				double d = hit.DistanceTo(insidePoint);
				if (d > tol && d < bestDistance)
				{
					bestDistance = d;
					best = hit;
				}
			}
			return best;
		}

		/// <summary>
		/// Distance along the boundary from the first corner to the point; -1 when the point is
		/// not on the boundary.
		/// </summary>
		public double S(IPoint3D pointOnBoundary)
		{
			double s = 0.0;
			double tol = CloseTolerance;
			foreach (var side in Sides)
			{
				if (side.IsOnSegment(pointOnBoundary, true, tol))
					return s + side.StartPoint.DistanceTo(pointOnBoundary);
				s += side.Length;
			}
			return -1.0;
		}

		public IPolygon3D Clone()
		{
			return Copy();
		}

		/// <summary>
		/// A copy of the same kind as this polygon; derived polygons return their own copy.
		/// </summary>
		public virtual Polygon3D Copy()
		{
			return new Polygon3D(mCorners);
		}

		#endregion

		public override string ToString()
		{
			return string.Join(", ", mCorners.Select(c => c.Print()));
		}

		List<Point3D> mCorners;
		Plane3D mPlane;
		bool mPlaneKnown;
	}
}
