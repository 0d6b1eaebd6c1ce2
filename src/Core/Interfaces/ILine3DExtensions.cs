using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Interfaces
{
	//--------------------------------------------------------------
	/// <summary>
	/// This contains a bunch of ILine3D functions.  None of these functions retain or change the current value of the line, so no locking is required (or would do any good because this is strictly a set of utility functions)	
	/// </summary>
	public static class ILine3DExtensions
	{
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true if the length of this line is ~0
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsZeroLength(this ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.IsZeroLength");
			return DoubleUtility.IsZero(line.Length);
		}//end IsZeroLine
		//--------------------------------------------------------------
		/// <summary>
		/// Returns the start (if index==0) or end (if index==1) point of the line
		/// </summary>
		//--------------------------------------------------------------
		public static IPoint3D Point(this ILine3D line, int index)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.Point");
			Debugging.AssertCondition(index >= 0, "index cannot be negative");

			switch (index)
			{
				case 0:
					return line.StartPoint;
				case 1:
					return line.EndPoint;
				default:
					throw new IXRARIXException("Lines only have two points");
			}
		}//end Point
		//--------------------------------------------------------------
		/// <summary>
		/// Returns an IEnumerable of the start and end point of the line, allowing you to quickly iterate over the points
		/// </summary>
		//--------------------------------------------------------------
		public static IEnumerable<IPoint3D> BothPoints(this ILine3D line)
		{
			yield return line.StartPoint;
			yield return line.EndPoint;
		}//end BothPoints
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true if the point is on the segment, within the line tolerance
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsOnSegment(this ILine3D line, IPoint3D point, bool includeEndPoints = true, double? toleranceOverride = null)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.IsOnSegment");
			Debugging.AssertObject(point, "point sent to ILine3DExtensions.IsOnSegment");

			// The tolerance grows with segment length, so longer segments accept points
			// proportionally farther away. See LineTolerance for the worked numbers.
			double tol = line.LineTolerance();

			// An override is honoured only when it exceeds DoubleUtility.Tolerance. A null, zero,
			// negative or tiny override falls back to the length-based tolerance.
			if (toleranceOverride != null && toleranceOverride > DoubleUtility.Tolerance)
				tol = toleranceOverride.Value;

			//do a quick bounding box test
			if (point.X > Math.Max(line.StartPoint.X, line.EndPoint.X) + tol)
				return false;
			// Each axis is tested against the segment's box grown by tol. A point outside on any
			// axis is rejected before the more costly distance calculation.
			if (point.X < Math.Min(line.StartPoint.X, line.EndPoint.X) - tol)
				return false;
			if (point.Y > Math.Max(line.StartPoint.Y, line.EndPoint.Y) + tol)
				return false;
			if (point.Y < Math.Min(line.StartPoint.Y, line.EndPoint.Y) - tol)
				return false;
			if (point.Z > Math.Max(line.StartPoint.Z, line.EndPoint.Z) + tol)
				return false;
			if (point.Z < Math.Min(line.StartPoint.Z, line.EndPoint.Z) - tol)
				return false;

			//not on the end points?
			if (includeEndPoints == false && line.IsPointOnEndPoints(point))
				return false;

			//final check
			if (line.ShortestDistanceToSegment(point) < tol)
				return true;

			// The distance must be strictly below tol, so a point exactly tol away is treated as
			// off the segment.
			return false;
		}//end IsOnSegment
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true if the point is on the end points of the segment, within the line tolerance
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsPointOnEndPoints(this ILine3D line, IPoint3D point)
		{
			// NearSegmentEndPoint returns 1 for the start, 2 for the end and 0 for neither, so any
			// positive value means one of the ends.
			int which = line.NearSegmentEndPoint(point, line.LineTolerance());
			return which > 0;
		}//end IsPointOnEndPoints
		//--------------------------------------------------------------
		/// <summary>
		/// Returns 0 if point is not near the end points of the line, 1 of it is near the start, and 2 if near the end
		/// </summary>
		//--------------------------------------------------------------
		public static int NearSegmentEndPoint(this ILine3D line, IPoint3D point, double distanceTolerance)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.NearSegmentEndPoint");
			Debugging.AssertObject(point, "point sent to ILine3DExtensions.NearSegmentEndPoint");
			// The comparisons below are strict, so a zero tolerance could never match and is
			// rejected here.
			Debugging.AssertCondition(distanceTolerance > 0, "distanceTolerance sent to ILine3DExtensions.NearSegmentEndPoint");

			// The start is tested first. When both ends are within tolerance, as on a very short
			// segment, the result is 1.
			if (line.StartPoint.DistanceTo(point) < distanceTolerance)
				return 1;

			if (line.EndPoint.DistanceTo(point) < distanceTolerance)
				return 2;

			return 0;
		}//end NearSegmentEndPoint
		//--------------------------------------------------------------
		/// <summary>
		/// Returns the shortest distance between the point and an infinite, one dimensional line in space which contains this IVector3D. 
		/// You may wish to use the ShortestDistanceToSegment if you are using finite lines in space
		/// </summary>
		//--------------------------------------------------------------
		public static double ShortestDistanceToInfiniteLine(this ILine3D line, IPoint3D point)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.ShortestDistanceToInfiniteLine");
			Debugging.AssertObject(point, "point sent to ILine3DExtensions.ShortestDistanceToInfiniteLine");

			// A zero-length line has no direction, and dividing by its length below would fail.
			// The start point stands in for the whole line.
			if (line.IsZeroLength())
				return line.StartPoint.DistanceTo(point);

			// A point at either end is reported as exactly 0 rather than the small cross-product
			// residue.
			if (line.IsPointOnEndPoints(point))
				return 0;

			Vector3D tempVector = new Vector3D(point, line.StartPoint, foldZero: false);
			// The cross product's magnitude equals the line length times the perpendicular
			// distance, so dividing by the length leaves the distance. For example, a line of
			// length 10 and a cross length of 30 give a distance of 3.
			return line.Cross(tempVector).Length / line.Length;
		}//end ShortestDistanceToInfiniteLine
		//--------------------------------------------------------------
		/// <summary>
		/// returns true if the point is on the infinite, one dimensional line defined by my points
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsOnInfiniteLine(this ILine3D line, IPoint3D point)
		{
			double tol = line.LineTolerance();
			return line.ShortestDistanceToInfiniteLine(point) < tol;
		}//end IsOnInfiniteLine
		//--------------------------------------------------------------
		/// <summary>
		/// Returns the point in space which is the closest point on an  infinite, one dimensional line which contains my points to the point sent in 
		/// </summary>
		//--------------------------------------------------------------
		public static IPoint3D InfiniteLineIntersectionPoint(this ILine3D line, IPoint3D point)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.InfiniteLineIntersectionPoint");
			Debugging.AssertObject(point, "point sent to ILine3DExtensions.InfiniteLineIntersectionPoint");

			if (line.IsZeroLength())
				return line.StartPoint;

			// A point already within the line tolerance is returned unchanged instead of being
			// projected.
			if (line.IsOnInfiniteLine(point))
				return point;

			//compute percent distance along segment. 
			//perpendicular 3D vector from start point to near point in the case where normal from near point to line is vertical
			//see http://www.codeguru.com/forum/archive/index.php/t-194400.html
			Vector3D tempVector = new Vector3D(point, line.StartPoint, foldZero: false);
			// delta is the projected length of the point's offset along the line. Dividing by the
			// length once more below turns it into a ratio. For example, a projected length of 4
			// on a line of length 10 gives a ratio of 0.4.
			double delta = tempVector.Dot(line) / line.Length;

			// The ratio is not clamped, so the returned point can lie beyond either end on the
			// infinite line.
			return line.PointAtRatio(delta / line.Length);
		}//end InfiniteLineIntersectionPoint
		//--------------------------------------------------------------
		/// <summary>
		/// Returns the shortest distance between the point and this segment. If the perpendicular from the point to the IVector3D does not intersect this segment,
		/// then the closest end point of the segment is used for distance calculation
		/// </summary>
		//--------------------------------------------------------------
		public static double ShortestDistanceToSegment(this ILine3D line, IPoint3D point)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.ShortestDistanceToSegment");
			Debugging.AssertObject(point, "point sent to ILine3DExtensions.ShortestDistanceToSegment");

			if (line.IsZeroLength())
				return line.StartPoint.DistanceTo(point);

			if (line.IsPointOnEndPoints(point))
				return 0;

			//see http://www.codeguru.com/forum/archive/index.php/t-194400.html
			Vector3D tempVector = new Vector3D(point, line.StartPoint, foldZero: false);
			// delta is the dot product, which equals the projection length times the line length.
			// Comparing it with 0 and with Length squared tells whether the perpendicular foot
			// lies before the start, past the end, or in between. For example, a line of length 10
			// and a delta of 100 or more uses the end point.
			double result = double.PositiveInfinity;
			double delta = line.Dot(tempVector);
			if (delta <= 0)
				result = line.StartPoint.DistanceTo(point);
			else if (delta >= Math.Pow(line.Length, 2))
				result = line.EndPoint.DistanceTo(point);
			else
				result = line.Cross(tempVector).Length / line.Length;
			return result;
		}//end ShortestDistanceToIVector3D
		//--------------------------------------------------------------
		/// <summary>
		/// Returns the distance from the start point of the line to the sent in point on the line
		/// </summary>
		//--------------------------------------------------------------
		public static double OffsetFromStart(this ILine3D line, IPoint3D pointOnSegment)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.OffsetFromStart");
			// Distance is measured straight from the start. It is never signed, so it only means
			// an offset along the line when the point lies on the segment.
			Debugging.AssertCondition(line.IsOnSegment(pointOnSegment, true), "point must be on the segment");
			return line.StartPoint.DistanceTo(pointOnSegment);
		}//end DistanceFromStartTo
		//-------------------------------------------------------------
		/// <summary>
		/// Returns a point on the line at the sent in ratio along the line 
		/// </summary>
		//-------------------------------------------------------------
		public static Point3D PointAtRatio(this ILine3D line, double ratio)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.PointAtRatio");

			// The line's X, Y and Z components are used as its direction scaled by length. A ratio
			// of 0 gives the start, 1 gives the end, and values outside 0..1 extrapolate.
			double x = line.X * ratio + line.StartPoint.X;
			double y = line.Y * ratio + line.StartPoint.Y;
			double z = line.Z * ratio + line.StartPoint.Z;
			return new Point3D(x, y, z);
		}//end UnitDirection
		//-------------------------------------------------------------
		/// <summary>
		/// Returns an enumerator of IPoint3Ds, which will be every location along the length of the line that is evenly divided by divisions
		/// </summary>
		//-------------------------------------------------------------
		public static IEnumerable<IPoint3D> DivisionPoints(this ILine3D line, int divisions, bool wantEnds = true)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.DivisionPoints");
			Debugging.AssertObject(!IsZeroLength(line), "zero length line sent to ILine3DExtensions.DivisionPoints");
			Debugging.AssertCondition(divisions > 0, "divisions must be greater than zero in ILine3DExtensions.DivisionPoints");

			// The checks sit in this non-iterator method so they run at call time. An iterator
			// body would defer them until the first enumeration.
			return DivisionPoints_Internal(line, divisions, wantEnds);
		}//end DivisionPoints
		//-------------------------------------------------------------
		private static IEnumerable<IPoint3D> DivisionPoints_Internal(ILine3D line, int divisions, bool wantEnds)
		{
			// With wantEnds, divisions + 1 points are produced. For divisions = 4 these are the
			// ratios 0, 0.25, 0.5, 0.75 and 1. Without ends, only the divisions - 1 interior
			// points are produced.
			for (int i = 0; i <= divisions; i++)
			{
				if (wantEnds)
					yield return line.PointAtRatio((double)i / divisions);
				else
				{
					if (i == 0 || i == divisions)
						continue;
					yield return line.PointAtRatio((double)i / divisions);
				}
			}
		}//end DivisionPoints_Internal
		//-------------------------------------------------------------
		/// <summary>
		/// Breaks down the segment into sub segments based on the divisions sent in
		/// </summary>
		//-------------------------------------------------------------
		public static IReadOnlyList<ILine3D> SubLines(this ILine3D line, int divisions)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.SubLines");
			Debugging.AssertObject(!IsZeroLength(line), "zero length line sent to ILine3DExtensions.SubLines");
			Debugging.AssertCondition(divisions > 0, "divisions must be greater than zero in ILine3DExtensions.SubLines");

			return SubLines_Internal(line, divisions);
		}//end SubSegments
		//-------------------------------------------------------------
		private static IReadOnlyList<ILine3D> SubLines_Internal(ILine3D line, int divisions)
		{
			// The ends are included, so consecutive points yield exactly 'divisions' sub-lines
			// that together span the whole line.
			List<IPoint3D> pts = line.DivisionPoints(divisions).ToList();
			List<Line3D> subSegments = new List<Line3D>();
			for (int i = 1; i < pts.Count; i++)
			{
				subSegments.Add(new Line3D(pts[i - 1], pts[i]));
			}
			return subSegments;
		}//end SubLines_Internal
		//-------------------------------------------------------------
		/// <summary>
		/// Returns a point on the line at the mid point of the line
		/// </summary>
		//-------------------------------------------------------------
		public static Point3D MidPoint(this ILine3D line)
		{
			return line.PointAtRatio(0.5);
		}//end MidPoint
		//-------------------------------------------------------------
		/// <summary>
		/// Computes a ratio of distance from start to point / total distance and returns it.  It will not go negative unless canReturnNegative is true
		/// </summary>
		//-------------------------------------------------------------
		public static double RatioFromStart(this ILine3D line, IPoint3D pointOnLine, bool canReturnNegative = false)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.RatioFromStart");
			Debugging.AssertObject(pointOnLine, "pointOnLine sent to ILine3DExtensions.RatioFromStart");

			// The ratio divides by Length, so a zero-length line cannot be measured.
			Debugging.AssertCondition(line.Length > 0, "invalid length in RatioOfLengthFromStart");

			double q = line.StartPoint.DistanceTo(pointOnLine);
			double r = line.EndPoint.DistanceTo(pointOnLine);
			double p = 1;

			// A negative result is given only when the point is closer to the start than to the
			// end and also farther from the end than the whole length, which places it behind the
			// start. For example, a line from 0 to 10 and a point at -2 give q = 2 and r = 12, for
			// a result of -0.2. A point past the end stays positive, for example 1.2.
			if (canReturnNegative && q < r && r > line.Length)
				p = -1;

			// Distances are unsigned, so a point off the line still gets a ratio based on its
			// straight distance from the start.
			return (q / line.Length) * p;
		}//end RatioFromStart
		//-------------------------------------------------------------
		/// <summary>
		/// Computes the point on the line which is closest to point pt and returns that point.
		/// </summary>
		//-------------------------------------------------------------
		public static IPoint3D NearestPoint(this ILine3D line, IPoint3D pt)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.NearestPoint");
			Debugging.AssertObject(pt, "pt sent to ILine3DExtensions.NearestPoint");

			// The projection onto the infinite line is tried first. It is kept only if it lies
			// within the segment, and otherwise the nearer end wins.
			IPoint3D ptOnInfinite = line.InfiniteLineIntersectionPoint(pt);

			//See if the infinite line point is between our edges
			if (line.IsOnSegment(ptOnInfinite, includeEndPoints: true))
				return ptOnInfinite;

			//If not, find closest end point
			double distStart2 = pt.DistanceSquaredTo(line.StartPoint);
			double distEnd2 = pt.DistanceSquaredTo(line.EndPoint);
			// When both ends are equally distant, the end point is returned.
			if (distStart2 < distEnd2)
				return line.StartPoint;
			else
				return line.EndPoint;

		}//end ClosestIVector3D
		//-------------------------------------------------------------
		/// <summary>
		/// Returns an infinite line relationship of me compared to line
		/// </summary>
		//-------------------------------------------------------------
		public static InfiniteLineRelation LineCompare(this ILine3D me, ILine3D line, Point3D intersectionPointOut)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.LineCompare");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.LineCompare");

			// These checks only report the problem. The explicit returns below still give Separate
			// for zero-length input.
			Debugging.CheckCondition(!me.IsZeroLength());
			Debugging.CheckCondition(!line.IsZeroLength());

			if (me.IsZeroLength())
				return InfiniteLineRelation.Separate;

			if (line.IsZeroLength())
				return InfiniteLineRelation.Separate;

			// Collinear is tested before Parallel because collinear lines are also parallel and
			// would otherwise be reported as Parallel.
			if (me.IsCollinear(line))
				return InfiniteLineRelation.Collinear;

			if (me.IsParallel(line))
				return InfiniteLineRelation.Parallel;

			// otherwise, find the intersection point of the lines of extension of the given segments, if they exist
			Point3D ptIntersection = me.InfiniteIntersection(line, me.LineTolerance());
			// intersectionPointOut is moved only in the Intersect case. For every other result the
			// caller's point is left untouched.
			if (ptIntersection != null)
			{
				if (intersectionPointOut != null)
					intersectionPointOut.MoveTo(ptIntersection);

				return InfiniteLineRelation.Intersect;
			}

			return InfiniteLineRelation.Separate;
		}//end LineCompare
		//-------------------------------------------------------------
		/// <summary>
		/// Returns true if me is colinear with (on top of) line. This uses both an angular tolerance to first determine if this IVector3D is parallel and a separation 
		/// distance to determine if they are on top of each other.
		/// </summary>
		//-------------------------------------------------------------
		public static bool IsCollinear(this ILine3D me, ILine3D line, double? parallelToleranceOverride = null)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsCollinear");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.IsCollinear");

			if (me.IsZeroLength())
				return false;

			if (line.IsZeroLength())
				return false;

			// Parallel directions alone are not enough. The start of 'line' must also lie on this
			// line's infinite extension, within this line's length-based tolerance.
			if (!me.IsParallel(line, parallelToleranceOverride))
				return false;

			if (!me.IsOnInfiniteLine(line.StartPoint))
				return false;

			return true;
		}//end IsCollinear
		//-------------------------------------------------------------
		/// <summary>
		/// Computes the shortest segment between two lines, the start point is on this IVector3D, and the end point is on the line sent in.  
		/// Returns null if the lines are parallel or collinear
		/// </summary>
		//-------------------------------------------------------------
		public static Line3D ShortestLineBetween(this ILine3D me, ILine3D line)
		{
			//based on: http://softsurfer.com/Archive/algorithm_0106/algorithm_0106.htm#Distance%20Line-Line

			Debugging.AssertObject(me, "me sent to ILine3DExtensions.ShortestLineBetween");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.ShortestLineBetween");

			if (me.IsZeroLength())
				return null;

			if (line.IsZeroLength())
				return null;

			// Parallel lines have no single closest pair of points, so null is returned rather
			// than an arbitrary pair.
			if (me.IsParallel(line))
				return null;

			//first we determine if the IVector3Ds are skewed or intersecting.
			//Do this with a regression

			//1. form an equation Pa = P1 + s (P2 - P1)    For Segment 1
			//                    Pb = P3 + t (P4 - P3)    For Segment 2
			//minimize | Pb - Pa |^2, i.e., solve for s and t

			IPoint3D P1 = me.StartPoint;
			Point3D P2_P1 = me.EndPoint.WithSubtract(P1);
			IPoint3D P3 = line.StartPoint;
			IPoint3D P4 = line.EndPoint;
			Point3D P1_P3 = P1.WithSubtract(P3);
			Point3D P4_P3 = P4.WithSubtract(P3);

			// A zero-length second segment would make the P4_P3 dot products zero and leave t
			// undefined.
			if (P4_P3.IsSameLocation(Point3D.Origin))
				return null;

			double P1_P3_DOT_P4_P3 = P1_P3.MultiplyAndSum(P4_P3);
			double P4_P3_DOT_P2_P1 = P4_P3.MultiplyAndSum(P2_P1);
			double P1_P3_DOT_P2_P1 = P1_P3.MultiplyAndSum(P2_P1);
			double P4_P3_DOT_P4_P3 = P4_P3.MultiplyAndSum(P4_P3);
			double P2_P1_DOT_P2_P1 = P2_P1.MultiplyAndSum(P2_P1);
			// This is the determinant of the 2x2 system for s and t. It approaches zero as the
			// directions become parallel.
			double denominator = P2_P1_DOT_P2_P1 * P4_P3_DOT_P4_P3 - P4_P3_DOT_P2_P1 * P4_P3_DOT_P2_P1;
			double numerator1 = P1_P3_DOT_P4_P3 * P4_P3_DOT_P2_P1 - P1_P3_DOT_P2_P1 * P4_P3_DOT_P4_P3;

			// When the numerator is zero, s stays 0 without dividing. This keeps a zero
			// determinant from producing NaN in that case.
			double solution1 = 0;
			if (numerator1.NotZero())
			{
				if (denominator.IsZero())
					return null;          //the lines are skewed

				// solution1 is s, the parameter along this line from P1. It is not clamped, so the
				// closest point may lie outside the segment.
				solution1 = numerator1 / denominator;
			}

			double numerator2 = P1_P3_DOT_P4_P3 + P4_P3_DOT_P2_P1 * solution1;

			double solution2 = 0;
			if (numerator2.NotZero())
			{
				if (P4_P3_DOT_P4_P3.IsZero())
					return null;      //the lines are skewed.

				// solution2 is t, the parameter along 'line' from P3. Like s, it is unclamped.
				solution2 = numerator2 / P4_P3_DOT_P4_P3;
			}

			//OK, now we know that we have intersections somewhere
			Point3D P2 = new Point3D()
			{
				X = P1.X + solution1 * P2_P1.X,
				Y = P1.Y + solution1 * P2_P1.Y,
				Z = P1.Z + solution1 * P2_P1.Z
			};
			Point3D P3_New = new Point3D()
			{
				X = P3.X + solution2 * P4_P3.X,
				Y = P3.Y + solution2 * P4_P3.Y,
				Z = P3.Z + solution2 * P4_P3.Z
			};

			// The start lies on this line and the end on 'line', both on the infinite lines. The
			// length of the result is the gap between the lines.
			return new Line3D(P2, P3_New);
		}//end ShortestLineBetween
		//-------------------------------------------------------------
		/// <summary>
		/// Returns the point on me which defines the closest two points between me and line.  Returns null if me and line are parallel
		/// </summary>
		//-------------------------------------------------------------
		public static Point3D NearestPoint(this ILine3D me, ILine3D line)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.NearestPoint");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.NearestPoint");

			Line3D shortest = me.ShortestLineBetween(line);
			if (shortest != null)
			{
				Debugging.CheckCondition(me.IsOnInfiniteLine(shortest.StartPoint));
				// A copy is returned so that callers cannot alter the returned segment through it.
				return new Point3D(shortest.StartPoint);
			}
			else
				return null;
		}//end NearestPoint
		//--------------------------------------------------------------
		/// <summary>
		/// returns an intersection point on the infinite IVector3Ds of me and line.  Returns null if the lines are parallel or skewed
		/// </summary>
		//--------------------------------------------------------------
		public static Point3D InfiniteIntersection(this ILine3D me, ILine3D line, double distanceTolerance = 1E-10)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.InfiniteIntersection");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.InfiniteIntersection");
			// Callers must supply a meaningful positive tolerance, because a near-zero tolerance
			// would almost never accept a closest-approach gap as zero.
			Debugging.AssertCondition(distanceTolerance > 0.000000000000001, "distanceTolerance must be positive and not too small!");

			Line3D shortest = me.ShortestLineBetween(line);
			if (shortest == null)
				return null; //parallel

			// The lines count as intersecting only if their closest approach is within the
			// tolerance. The point on 'me' is returned as the intersection.
			if (shortest.Length.IsZeroWithTolerance(distanceTolerance))
				return new Point3D(shortest.StartPoint);

			return null;

		}//end InfiniteIntersection
		//---------------------------------------------------------------
		/// <summary>
		/// Returns the distance between the two lines.  This is the shortest connecting segment between the lines.  If you are using line segements, then you probably
		/// want ShortestDistanceBetweenSegments instead.
		/// </summary>
		//---------------------------------------------------------------
		public static double ShortestDistanceTo(this ILine3D me, ILine3D line)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.ShortestDistanceTo");
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.ShortestDistanceTo");

			// The result is a dot product with the unit normal, so it is signed and can be
			// negative depending on side and order.
			Vector3D W_minus_V = new Vector3D(line.StartPoint, me.StartPoint, foldZero: false);
			Vector3D cross = me.Cross(line);
			// For parallel lines the cross product is zero and cannot give a direction, so the
			// separation is measured from the start of 'line' to this infinite line instead.
			if (me.IsParallel(line))
				return me.ShortestDistanceToInfiniteLine(line.StartPoint);
			cross.Normalize();
			return W_minus_V.Dot(cross);
		}//end ShortestDistanceTo
		//-------------------------------------------------------------
		/// <summary>
		/// Returns the segment relation of 'me' to 'segment'
		/// </summary>
		//-------------------------------------------------------------
		public static SegmentRelation SegmentCompare(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.SegmentCompare");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.SegmentCompare");

			Debugging.CheckCondition(!me.IsZeroLength());
			Debugging.CheckCondition(!segment.IsZeroLength());

			if (me.IsZeroLength())
				return SegmentRelation.Separate;

			if (segment.IsZeroLength())
				return SegmentRelation.Separate;

			// The order matters. Identical and Reversed must come before TouchChain and
			// TouchInterior, and those must come before the general overlap and intersection
			// tests, or a more specific relation would be reported as a broader one.
			if (me.IsIdenticalSegment(segment))
				return SegmentRelation.Identical;

			if (me.IsReversedSegment(segment))
				return SegmentRelation.Reversed;

			if (me.IsTouchingChained(segment))
				return SegmentRelation.TouchChain;

			if (me.IsTouchingInterior(segment))
				return SegmentRelation.TouchInterior;

			// triPt receives the intersection point only when LineCompare returns Intersect.
			Point3D triPt = new Point3D();
			switch (me.LineCompare(segment, triPt))
			{
				//test parallel and collinear first because 
				//they return an intercept at "0" which is
				//always on the line
				case InfiniteLineRelation.Parallel:
				case InfiniteLineRelation.Collinear:
					if (me.IsOverlapping(segment))
						return SegmentRelation.Overlap;
					break;

				case InfiniteLineRelation.Intersect:
					// The infinite lines meet, but the point must lie on both finite segments,
					// ends included, to count as an intersection.
					if (me.IsOnSegment(triPt, includeEndPoints: true) && segment.IsOnSegment(triPt, includeEndPoints: true))
						return SegmentRelation.Intersect;
					break;
			}

			return SegmentRelation.Separate;
		}//end SegmentCompare
		//--------------------------------------------------------------
		/// <summary>
		/// returns an intercept point of me with segment.  Returns null if the segments are parallel or do not intersect
		/// </summary>
		//--------------------------------------------------------------
		public static Point3D SegmentIntersection(this ILine3D me, ILine3D segment, bool includeEndPoints = true, double? distToleranceOverride = null)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.SegmentIntersection");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.SegmentIntersection");

			if (me.IsZeroLength())
				return null;

			if (segment.IsZeroLength())
				return null;

			double tol = me.LineTolerance();
			// Unlike IsOnSegment, any positive override is accepted here.
			if (distToleranceOverride != null && distToleranceOverride > 0)
				tol = distToleranceOverride.Value;

			// A cheap bounds test with tolerance rules out distant segments before any line
			// algebra.
			if (me.GetBounds().Intersects(segment.GetBounds(), tol) == false)
				return null;

			// Overlapping segments share a range of points rather than a single point, so no one
			// intersection is returned.
			if (me.IsOverlapping(segment))
				return null;

			//parallel doesn't mean no intersection in D, so we see if there is a two dimensional intersect first
			Point3D D = me.InfiniteIntersection(segment, tol);
			if (D != null)
			{
				//we have an intersect, but the problem is the Segments may not be on the D Plane, so
				//we figure out if we have an actual intersection below
				if (me.IsOnSegment(D, includeEndPoints, tol) && segment.IsOnSegment(D, includeEndPoints, tol))
					return D;
				else
					return null;
			}

			//OK, we only have an intersection if one of the lines has an endpoint on the other line.  Otherwise, there is
			//no intersection
			if (me.IsOnSegment(segment.StartPoint, includeEndPoints))
				return new Point3D(segment.StartPoint);

			if (me.IsOnSegment(segment.EndPoint, includeEndPoints))
				return new Point3D(segment.EndPoint);

			return null;	//no intersection
		}//end LineIntersection
		//--------------------------------------------------------------
		public static IBox3D GetBounds(this ILine3D line)
		{
			// Bounds cached by an IBoundsProvider are preferred. Otherwise a box is built from the
			// two end points on every call.
			IBoundsProvider b = line as IBoundsProvider;
			if (b == null)
			{
				//compute bounds
				IBox3D ret = new Box3D(line.StartPoint, line.EndPoint);
				return ret;
			}
			else
				//return the cached from the provider
				return b.Bounds;
		}//end GetBounds
		//--------------------------------------------------------------
		public static bool IsIdenticalSegment(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsIdenticalSegment");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.IsIdenticalSegment");

			if (me.IsZeroLength())
				return false;

			if (segment.IsZeroLength())
				return false;

			// Each end is matched only to the corresponding end, using this line's length-based
			// tolerance. The comparison is therefore not symmetric when the lengths differ a lot.
			if (!me.StartPoint.IsClose(segment.StartPoint, me.LineTolerance()))
				return false;

			if (!me.EndPoint.IsClose(segment.EndPoint, me.LineTolerance()))
				return false;

			return true;
		}//end IsIdentical
		//--------------------------------------------------------------
		public static bool IsReversedSegment(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsReversedSegment");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.IsReversedSegment");

			if (me.IsZeroLength())
				return false;

			if (segment.IsZeroLength())
				return false;

			if (!me.StartPoint.IsClose(segment.EndPoint, me.LineTolerance()))
				return false;

			if (!me.EndPoint.IsClose(segment.StartPoint, me.LineTolerance()))
				return false;

			return true;
		}//end IsReversedSegment
		//--------------------------------------------------------------
		public static bool IsClose(this ILine3D me, ILine3D line, bool allowReversed)
		{
			if (me.IsIdenticalSegment(line) == true)
				return true;

			// Reversed matching is tried only when the caller allows it.
			if (allowReversed == true && me.IsReversedSegment(line) == true)
				return true;

			return false;
		}//end IsClose
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true when the sent in segment overlaps this one in any way.  It will also detect if it's identical
		/// or reversed.
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsOverlapping(this ILine3D me, ILine3D segment, double? tolerance = null)
		{
			//step one - see if the segments are zero length
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsOverlapping");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.IsOverlapping");

			if (me.IsZeroLength())
				return false;

			if (segment.IsZeroLength())
				return false;

			//check bounds
			if (!me.BoundsIntersect(segment, tolerance))
				return false;

			//next - make sure the segments are parallel
			if (tolerance.HasValue ? !me.IsParallel(segment, tolerance.Value) : !me.IsParallel(segment))
				return false;

			//good - now we know the segments are all in the same direction - the next 
			//step is to see if the points overlap
			if (me.IsOnSegment(segment.StartPoint, includeEndPoints: false, toleranceOverride: tolerance))
				return true;

			if (me.IsOnSegment(segment.EndPoint, includeEndPoints: false, toleranceOverride: tolerance))
				return true;

			if (segment.IsOnSegment(me.StartPoint, includeEndPoints: false, toleranceOverride: tolerance))
				return true;

			if (segment.IsOnSegment(me.EndPoint, includeEndPoints: false, toleranceOverride: tolerance))
				return true;

			//final test
			if (me.IsIdenticalSegment(segment))
				return true;

			if (me.IsReversedSegment(segment))
				return true;

			return false;
		}//end IsOverlapping
		//---------------------------------------------------------------
		/// <summary>
		/// Returns true when this segment is within the tolerance of the sent in segment
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsContained(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsContained");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.IsContained");

			if (me.IsZeroLength())
				return false;

			if (segment.IsZeroLength())
				return false;

			//optimized
			if (segment.IsOnSegment(me.StartPoint, false) && segment.IsOnSegment(me.EndPoint, false))
				return true;

			return false;
		}//end IsContained
		//---------------------------------------------------------------
		/// <summary>
		/// Returns true when the sent in segment is within the tolerance of this segment
		/// </summary>
		//--------------------------------------------------------------
		public static bool Contains(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.Contains");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.Contains");

			if (me.IsZeroLength())
				return false;

			if (segment.IsZeroLength())
				return false;

			//optimized
			if (me.IsOnSegment(segment.StartPoint, false) && me.IsOnSegment(segment.EndPoint, false))
				return true;

			return false;
		}//end Contains
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true if me is touching line, but only at the chained end points of the IVector3Ds.  
		/// They will be:
		/// Separate, Reversed, Identical, Overlapping or Intersecting if this returns false
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsTouchingChained(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.IsTouchingChained");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.IsTouchingChained");

			Debugging.AssertCondition(me.IsZeroLength() == false, "segment has zero length");
			Debugging.AssertCondition(segment.IsZeroLength() == false, "segment has zero length");

			//contained or contains is not touching
			if (me.IsContained(segment) == true)
				return false;

			//same with overlapping
			if (me.IsOverlapping(segment) == true)
				return false;

			//now the only option left is touching at end point
			if (me.StartPoint.IsClose(segment.StartPoint, me.LineTolerance()))
				return true;

			if (me.EndPoint.IsClose(segment.EndPoint, me.LineTolerance()))
				return true;

			if (me.StartPoint.IsClose(segment.EndPoint, me.LineTolerance()))
				return true;

			if (me.EndPoint.IsClose(segment.StartPoint, me.LineTolerance()))
				return true;

			return false;
		}//end IsTouchingChained
		//--------------------------------------------------------------
		/// <summary>
		/// Returns true if me is touching the interior of segment.  This is a way of determining whether
		/// a chain of IVector3Ds is broken, or a canditate for pucker
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsTouchingInterior(this ILine3D me, ILine3D segment)
		{
			Debugging.AssertObject(me, "me sent to ILine3DExtensions.SegmentCompare");
			Debugging.AssertObject(segment, "segment sent to ILine3DExtensions.SegmentCompare");

			Debugging.AssertCondition(me.IsZeroLength() == false, "segment has zero length");
			Debugging.AssertCondition(segment.IsZeroLength() == false, "segment has zero length");

			//contained or contains is not touching
			if (me.IsContained(segment) == true)
				return false;

			//same with overlapping
			if (me.IsOverlapping(segment) == true)
				return false;

			//now the only option left is touching at interior
			if (me.IsOnSegment(segment.StartPoint, includeEndPoints: false))
				return true;

			if (me.IsOnSegment(segment.EndPoint, includeEndPoints: false))
				return true;

			return false;
		}//end IsTouchingBoundary
		//---------------------------------------------------------------
		public static Line3D WithExpand(this ILine3D me, double newLength)
		{
			Debugging.AssertObject(me, "segment sent to ILine3DExtensions.SegmentCompare");
			Debugging.AssertCondition(newLength > me.Length, "new length must expand line");

			Line3D ret = new Line3D(me);
			// A zero-length line has no direction to extend along, so it is returned unchanged.
			if (ret.Length > 0)
			{
				// Half of the extra length is added at each end. For example, stretching length 10
				// to 14 gives 0.2, so the new start is at ratio -0.2 and the new end at 1.2.
				double percChange = (newLength - me.Length) / 2.0 / me.Length;
				Point3D newStart = ret.PointAtRatio(-percChange);
				Point3D newEnd = ret.PointAtRatio(1 + percChange);
				ret.StartPoint = newStart;
				ret.EndPoint = newEnd;
			}

			return ret;
		}//end WithExpand
		//---------------------------------------------------------------
		/// <summary>
		/// Returns a copy of this line3D, but offset "distance" along the sent in direction
		/// </summary>
		//---------------------------------------------------------------
		public static Line3D WithOffset(this ILine3D line, double distance, IVector3D direction)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.WithOffset");
			Debugging.AssertObject(direction, "direction sent to ILine3DExtensions.WithOffset");
			Debugging.AssertCondition(direction.Length.NotZero(), "zero direction sent to ILine3DExtensions.WithOffset");
			Debugging.AssertCondition(distance.NotZero(), "zero distance sent to ILine3DExtensions.WithOffset");

			// Both ends move by the same offset, so the copy keeps the original length and
			// direction.
			Point3D start = line.StartPoint.WithOffset(distance, direction);
			Point3D end = line.EndPoint.WithOffset(distance, direction);
			return new Line3D(start, end);
		}//end WithOffset
		//---------------------------------------------------------------
		/// <summary>
		/// Returns a rectangle which is an extension of this line, with 'width' and a normal of 'normal'
		/// </summary>
		//--------------------------------------------------------------
		public static Polygon3D ToRectangle(this ILine3D line, double width, IVector3D normal)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.ToRectangle");
			Debugging.AssertCondition(line.Length > 0, "zero length line sent to ILine3DExtensions.ToRectangle");
			Debugging.AssertObject(normal, "normal sent to ILine3DExtensions.ToRectangle");
			Debugging.AssertCondition(normal.Length.NotZero(), "zero normal sent to ILine3DExtensions.ToRectangle");
			Debugging.AssertCondition(width > 0, "width sent to ILine3DExtensions.ToRectangle needs to be positive");

			//offset direction
			Vector3D dir = line.Cross(normal);

			//two offsets
			Line3D off1 = line.WithOffset(width / 2.0, dir);
			Line3D off2 = line.WithOffset(-width / 2.0, dir);

			// The corners run along one side and back along the other, forming a loop without
			// crossing.
			Polygon3D poly = new Polygon3D(new IPoint3D[] { off1.StartPoint, off1.EndPoint, off2.EndPoint, off2.StartPoint });
			// If the winding gives a normal not parallel to the requested one within 0.001, the
			// corners are reversed so the polygon faces 'normal'.
			if (poly.Normal.IsParallel(normal, 0.001) == false)
				poly.ReverseCorners();

			return poly;
		}//end ToRectangle
		//---------------------------------------------------------------
		/// <summary>
		/// Returns (x1,y1,z1)-->(x2,y2,z2)
		/// </summary>
		//---------------------------------------------------------------
		public static string PrintLine(this ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.Print");
			string ptStart = line.StartPoint.Print();
			string ptEnd = line.EndPoint.Print();
			return string.Format("{0}-->{1}", ptStart, ptEnd);
		}//end Print
		//---------------------------------------------------------------
		//For ShortestDistanceBetweenSegments we need a distance tolerance that takes into account the length of the line itself!  Otherwise
		//we'll get into some floating point problems
		public static double LineTolerance(this ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.LineTolerance");

			// One hundred-thousandth of the length, floored at DoubleUtility.Tolerance. For
			// example, a 5000-long line gets 0.05, while very short lines get the floor.
			double val = line.Length / 100000.0;
			if (val < DoubleUtility.Tolerance)
				val = DoubleUtility.Tolerance;

			return val;
		}//end LineTolerance
		//---------------------------------------------------------------
		public static double CalculateLength(ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.CalculateLength");

			return line.StartPoint.DistanceTo(line.EndPoint);
		}//end CalculateLength
		//---------------------------------------------------------------
		public static double CalculateDeltaX(ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.CalculateDeltaX");

			return line.EndPoint.X - line.StartPoint.X;
		}//end CalculateDeltaX
		//---------------------------------------------------------------
		public static double CalculateDeltaY(ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.CalculateDeltaY");

			return line.EndPoint.Y - line.StartPoint.Y;
		}//end CalculateDeltaY
		//---------------------------------------------------------------
		public static double CalculateDeltaZ(ILine3D line)
		{
			Debugging.AssertObject(line, "line sent to ILine3DExtensions.CalculateDeltaZ");

			return line.EndPoint.Z - line.StartPoint.Z;
		}//end CalculateDeltaZ
		//---------------------------------------------------------------
		/// <summary>
		/// Converts the global referance line3D to a local referance within the plane
		/// </summary>
		//---------------------------------------------------------------
		public static Line3D ToLocal(this ILine3D line, Plane3D plane)
		{
			return new Line3D(plane.GlobalToLocal(line.StartPoint), plane.GlobalToLocal(line.EndPoint));
		}//end ToLocal
		//-------------------------------------------------------------
		private static bool BoundsIntersect(this ILine3D a, ILine3D b, double? tolerance)
		{
			IBox3D aBox = a.GetBounds();
			IBox3D bBox = b.GetBounds();
			return aBox.Intersects(bBox, tolerance ?? Math.Max(a.LineTolerance(), b.LineTolerance()));
		}//end BoundsIntersect
		//--------------------------------------------------------------
		/// <summary>
		/// True when the lines, in their given order, join end to start and the last does not end
		/// where the first starts. An empty sequence is no chain.
		/// </summary>
		//--------------------------------------------------------------
		public static bool IsOpenChain(this IEnumerable<ILine3D> lines)
		{
			Debugging.AssertObject(lines, "lines sent to ILine3DExtensions.IsOpenChain");

			var list = lines.ToList();
			if (list.Count == 0)
				return false;

			for (int i = 1; i < list.Count; i++)
			{
				if (!list[i - 1].EndPoint.IsSameLocation(list[i].StartPoint))
					return false;
			}
			return !list[list.Count - 1].EndPoint.IsSameLocation(list[0].StartPoint);
		}//end IsOpenChain
	}//end class ILine3DExtensions
}
