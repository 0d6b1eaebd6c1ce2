using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	public class Plane3D
	{
		class AveragePlane
		{
			const int X = 0;
			const int D = 3;

			public static Plane3D Create(IEnumerable<IPoint3D> points)
			{
				Vector3D normal;
				double perpendicular;
				Point3D point;

				// compute the average plane for the set of coplanar points
				NewellsAveragePlane(points, out normal, out perpendicular, out point);

				// choose a direction from this point to an arbritray point on the set of points
				var random = points.FirstOrDefault(p => !p.IsSameLocation(point));

				Debugging.AssertObject(random, "failed to create a plane, all points have the same location");

				Vector3D connector = new Vector3D(point, random, false);

				// project to the normal vector
				var dotProduct = connector.Dot(normal);
				IVector3D projectionVector = dotProduct == 0.0 ? Vector3D.ZeroVector : (dotProduct * normal);

				// find the component perpendicular to normal
				IVector3D component = connector - projectionVector;

				return new Plane3D(normal, component, point);
			}

		}

		#region Serialization

		public void Write(BinaryWriter stream)
		{
			// The write order and this version stamp must match Read exactly.
			stream.Write(20120309);			// class version

			mNormalVector.Write(stream);
			mXVector.Write(stream);
			mYVector.Write(stream);
			stream.Write(mPerpendicular);
		}

		public void Read(BinaryReader stream)
		{
			// Fields are read in the order Write wrote them.
			ReadFile.CheckVersion(stream, "Plane3D", 20120309);

			mNormalVector.Read(stream);
			mXVector.Read(stream);
			mYVector.Read(stream);
			mPerpendicular = stream.ReadDouble();
		}

		#endregion

		#region Construction

		public Plane3D()
		{
			// Each constructor starts with fresh vectors, so the plane never shares vector
			// instances with its inputs.
			mNormalVector = new Vector3D(Vector3D.GlobalY, false);		// make normal a local copy
			mXVector = new Vector3D();
			mYVector = new Vector3D();
		}

		/// <summary>
		/// create a plane that is a copy of the given plane
		/// </summary>
		public Plane3D(Plane3D plane)
		{
			mNormalVector = new Vector3D(Vector3D.GlobalY, false);	// make normal a local copy
			mXVector = new Vector3D();
			mYVector = new Vector3D();

			Debugging.AssertObject(plane, "plane");

			// copy the normal
			mNormalVector.MoveTo(plane.Normal.X, plane.Normal.Y, plane.Normal.Z, true);
			mPerpendicular = plane.mPerpendicular;

			mXVector.MoveTo(plane.mXVector.X, plane.mXVector.Y, plane.mXVector.Z, true);
			mYVector.MoveTo(plane.mYVector.X, plane.mYVector.Y, plane.mYVector.Z, true);
		}

		/// <summary>
		/// create a plane from 3 points
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="p3"></param>
		public Plane3D(IPoint3D p1, IPoint3D p2, IPoint3D p3)
		{
			mNormalVector = new Vector3D(Vector3D.GlobalY, false);	// make normal a local copy
			mXVector = new Vector3D();
			mYVector = new Vector3D();

			// determine the normal vector
			mNormalVector = GetNormal(p1, p2, p3);
			// GetNormal returns null for coincident or collinear points.
			if (mNormalVector == null)
			{
				throw new IXRARIXException("Plane is invalid");
			}

			// The plane equation is normal · p = D, taken through p1.
			mPerpendicular = mNormalVector.X * p1.X + mNormalVector.Y * p1.Y + mNormalVector.Z * p1.Z;

			// create the x & y axis
			mXVector = new Vector3D(p2, p1, true);
			// The Y axis completes a right-handed local frame from normal × X.
			mYVector = IVector3DExtensions.Cross(mNormalVector, mXVector);
			mYVector.Normalize();
		}

		public static Vector3D GetNormal(IPoint3D p1, IPoint3D p2, IPoint3D p3)
		{
			Vector3D v1 = new Vector3D(p2, p1, false);
			Vector3D v2 = new Vector3D(p3, p1, false);
			Vector3D cross = v1.Cross(v2);

			// validate the normal vector
			if (cross.IsZeroLength())
			{
				// A zero cross product means the three points do not span a plane. Callers get
				// null rather than a zero-length normal.
				return null;
			}

			cross.Normalize();
			return cross;
		}

		/// <summary>
		/// This returns null instead of throwing when the points do not define a plane.
		/// </summary>
		public static Plane3D TryConstructPlane3D(IPoint3D p1, IPoint3D p2, IPoint3D p3)
		{
			try
			{
				return new Plane3D(p1, p2, p3);
			}
			catch (IXRARIXException)
			{
			}

			return null;
		}

		/// <summary>
		/// Computes the average plane for a set of coplanar points
		/// </summary>
		/// <param name="points">set of coplanar points</param>
		/// <returns></returns>
		public static Plane3D TryConstructAveragePlane(IEnumerable<IPoint3D> points)
		{
			// Any failure, including the assert on coincident points, results in null.
			try
			{
				return AveragePlane.Create(points);
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// create a plane from normal vector and a point
		/// </summary>
		/// <param name="normal">normal vector</param>
		/// <param name="xaxis">xaxis vector</param>
		/// <param name="p">an arbitrary point</param>
		public Plane3D(IVector3D normal, IVector3D xaxis, IPoint3D p)
		{
			mNormalVector = new Vector3D(Vector3D.GlobalY, false);	// make normal a local copy
			mXVector = new Vector3D();
			mYVector = new Vector3D();

			// The in-plane X axis must be perpendicular to the normal, or the local frame would be
			// skewed.
			if (!DoubleUtility.IsZero(normal.Dot(xaxis)))
			{
				throw new IXRARIXException("normal and parallel are not orthogonal");
			}

			mNormalVector = new Vector3D(normal, true);
			mXVector = new Vector3D(xaxis, true);
			// Y is computed here from the stored normal and X copies.
			mYVector = IVector3DExtensions.Cross(mNormalVector, mXVector);

			mPerpendicular = mNormalVector.X * p.X + mNormalVector.Y * p.Y + mNormalVector.Z * p.Z;
		}

		#endregion

		#region Public

		public IVector3D X
		{
			get { return mXVector; }
		}
		public IVector3D Y
		{
			get { return mYVector; }
		}
		public double D
		{
			get { return mPerpendicular; }
		}

		public double DistanceToOrigin
		{
			get { return mPerpendicular; }
		}

		public Vector3D Normal
		{
			get { return mNormalVector; }
		}

		public double DistanceTo(IPoint3D point)
		{
			Debugging.AssertObject(point, "point");

			// The local Z is the signed offset from the plane, so its absolute value is the
			// distance.
			return Math.Abs(GlobalToLocal(point).Z);  // if we just use a dot product to check, then we will miss it in planes have the same perp
		}

		public bool IsParallelPlane(Plane3D plane)
		{
			return IsParallelPlane(plane, DoubleUtility.Tolerance);
		}

		public bool IsParallelPlane(Plane3D plane, double tolerance)
		{
			Debugging.AssertObject(plane, "plane");
			Debugging.AssertCondition(tolerance > 1e-15, "tolerance must be postive and not too small");

			// Opposite normals give a dot product of -1 and still count as parallel.
			return DoubleUtility.EqualsWithTolerance(Math.Abs(Normal.Dot(plane.Normal)), 1.0, tolerance);
		}

		public bool IsParallelLine(ILine3D line)
		{
			return IsParallelLine(line, DoubleUtility.Tolerance);
		}

		public bool IsParallelLine(ILine3D line, double tolerance)
		{
			Debugging.AssertObject(line, "line");
			Debugging.AssertCondition(tolerance > 1e-15, "tolerance must be positive and not too small");

			Vector3D lineVector = new Vector3D(line.EndPoint, line.StartPoint, true);
			double dot = mNormalVector.Dot(lineVector);

			return DoubleUtility.EqualsWithTolerance(dot, 0.0, tolerance);
		}

		public bool IsPointInPlane(IPoint3D point)
		{
			return IsPointInPlane(point, DoubleUtility.Tolerance);
		}

		public bool IsPointInPlane(IPoint3D point, double tolerance)
		{
			Debugging.AssertObject(mNormalVector, "normal vector sent to IsPointInPlane");
			Debugging.AssertObject(point, "point");
			Debugging.AssertCondition(tolerance > 1e-15, "tolerance must be positive and not too small");

			return DoubleUtility.EqualsWithTolerance(mNormalVector.X * point.X + mNormalVector.Y * point.Y + mNormalVector.Z * point.Z, mPerpendicular, tolerance);
		}

		public bool AllInPlane(IEnumerable<IPoint3D> points, double tolerance)
		{
			return points.All(pt => IsPointInPlane(pt, tolerance));
		}

		public bool IsLineInPlane(ILine3D line, double tolerance)
		{
			Debugging.AssertObject(line, "line");
			Debugging.AssertCondition(tolerance > 1e-15, "tolerance must be positive and not too small");

			return IsPointInPlane(line.StartPoint, tolerance) && IsPointInPlane(line.EndPoint, tolerance);
		}


		/// <summary>
		/// find the intersection between two planes
		/// </summary>
		/// <param name="other">the other plane</param>
		/// <returns>a line representating the intersection of the two planes</returns>
		public Line3D PlaneIntersection(Plane3D other)
		{
			Vector3D d = Normal.Cross(other.Normal);
			double e1 = Math.Abs(d.X);
			double e2 = Math.Abs(d.Y);
			double e3 = Math.Abs(d.Z);

			// Parallel or coincident planes have a near-zero cross product, so they give no line.
			// The 1e-05 limit applies to the sum of the absolute components.
			if (e1 + e2 + e3 < 1e-05)
			{
				return null;
			}

			// The start point sets the coordinate of the largest direction component to zero and
			// divides by that component. This keeps the divisor as far from zero as possible.
			int dxIndex = e1 > e2 ? (e1 > e3 ? 1 : 3) : (e2 > e3 ? 2 : 3);
			Point3D startPoint = new Point3D();

			double myD = -mPerpendicular;
			double otherD = -other.mPerpendicular;

			switch (dxIndex)
			{
			case 1:
			{
				startPoint.X = 0;
				startPoint.Y = (otherD * Normal.Z - myD * other.Normal.Z) / d.X;
				startPoint.Z = (myD * other.Normal.Y - otherD * Normal.Y) / d.X;
				break;
			}
			case 2:
			{
				startPoint.X = (myD * other.Normal.Z - otherD * Normal.Z) / d.Y;
				startPoint.Y = 0;
				startPoint.Z = (otherD * Normal.X - myD * other.Normal.X) / d.Y;
				break;
			}
			case 3:
			{
				startPoint.X = (otherD * Normal.Y - myD * other.Normal.Y) / d.Z;
				startPoint.Y = (myD * other.Normal.X - otherD * Normal.X) / d.Z;
				startPoint.Z = 0;
				break;
			}
			}

			// The line runs along the cross product of the two normals, with its end one direction
			// length away from the start.
			Point3D endPoint = new Point3D(startPoint.X + d.X, startPoint.Y + d.Y, startPoint.Z + d.Z);
			return new Line3D(startPoint, endPoint);
		}

		/// <summary>
		/// find point of intersection between line segment and plane
		/// </summary>
		/// <param name="line">line segment</param>
		/// <returns>if an intersection exists, a point is returned, otherwise null is returned</returns>
		public Point3D LineSegmentIntersection(ILine3D line)
		{
			Point3D result = InfiniteLineIntersection(line);
			if (result != null)
			{
				if (line.IsOnSegment(result))
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// find point of intersection between infinite line and plane
		/// </summary>
		/// <param name="line">line</param>
		/// <returns>if an intersection exists, a point is returned, otherwise null is returned</returns>
		public Point3D InfiniteLineIntersection(ILine3D line)
		{
			// This swaps the ends when StartPoint sits at the origin, so the start position vector
			// used in the T formula below is not the zero vector.
			if (DoubleUtility.IsZero(line.StartPoint.DistanceTo(new Point3D(0, 0, 0))))
			{
				var temp = line.StartPoint;
				line = new Line3D(line.EndPoint, temp);
			}

			bool istart = IsPointInPlane(line.StartPoint);
			bool iend = IsPointInPlane(line.EndPoint);

			// the line lies in the plane, return null
			if (istart && iend)
			{
				return null;
			}

			// either one of the points lies in the plane
			if (istart)
			{
				return new Point3D(line.StartPoint);
			}

			if (iend)
			{
				return new Point3D(line.EndPoint);
			}

			Vector3D vector = new Vector3D(line.EndPoint, line.StartPoint, true);
			double dot = Normal.Dot(vector);
			// A line parallel to the plane, or one of zero length, would divide by zero below.
			if (DoubleUtility.IsZero(dot) || DoubleUtility.IsZero(line.Length))
			{
				return null;
			}

			// T is the signed distance from StartPoint along the line to the plane, so T / Length
			// is the ratio PointAtRatio expects. For example, a line from (0,0,1) to (0,0,5)
			// against the plane z = 3 gives T = 2 and a ratio of 0.5.
			double T = -(Normal.Dot(new Vector3D(line.StartPoint, false)) - DistanceToOrigin) / dot;
			return line.PointAtRatio(T / line.Length);
		}


		/// <summary>
		/// The local X and Y are projections onto the in-plane axes, and Z is the signed distance
		/// from the plane. For example, with normal (0,0,1) and D = 2, the point (1,1,5) maps to a
		/// local Z of 3.
		/// </summary>
		public Point3D GlobalToLocal(IPoint3D globalPoint)
		{
			return new Point3D
			{
				X = mXVector.X * globalPoint.X + mXVector.Y * globalPoint.Y + mXVector.Z * globalPoint.Z,
				Y = mYVector.X * globalPoint.X + mYVector.Y * globalPoint.Y + mYVector.Z * globalPoint.Z,
				Z = mNormalVector.X * globalPoint.X + mNormalVector.Y * globalPoint.Y + mNormalVector.Z * globalPoint.Z - mPerpendicular,
			};
		}

		public Point3D LocalToGlobal(IPoint3D localPoint)
		{
			Debugging.CheckCondition(DoubleUtility.IsZero(localPoint.Z));

			return LocalToGlobal(localPoint.X, localPoint.Y);
		}

		public Point3D LocalToGlobal(double x, double y)
		{
			Point3D globalPoint = new Point3D(x, y, 0.0);
			MoveToGlobal(globalPoint);

			return globalPoint;
		}

		public void MoveToGlobal(Point3D pt)
		{
			double x = pt.X;
			double y = pt.Y;

			// Any local Z is ignored, so the result always lies on the plane. The local origin is
			// D * normal, which is the foot of the perpendicular from the global origin.
			pt.X = x * mXVector.X + y * mYVector.X + mPerpendicular * mNormalVector.X;
			pt.Y = x * mXVector.Y + y * mYVector.Y + mPerpendicular * mNormalVector.Y;
			pt.Z = x * mXVector.Z + y * mYVector.Z + mPerpendicular * mNormalVector.Z;
		}

		public Point3D Mirror(IPoint3D point)
		{
			Point3D up = GlobalToLocal(point);

			// This steps back twice the signed distance along the normal. A point with local Z = 3
			// moves by -6 along the normal.
			double t = -2.0 * up.Z;

			return new Point3D(point.X + t * Normal.X, point.Y + t * Normal.Y, point.Z + t * Normal.Z);
		}

		public bool IsSamePlane(Plane3D plane)
		{
			if (IsParallelPlane(plane))
			{
				double dot = Normal.Dot(plane.Normal);

				if (DoubleUtility.Equals(DistanceToOrigin, plane.DistanceToOrigin) && DoubleUtility.Equals(dot, 1.0))
				{
					return true;
				}

				// A flipped normal together with a negated D describes the same set of points.
				if (DoubleUtility.Equals(-1.0 * DistanceToOrigin, plane.DistanceToOrigin) && DoubleUtility.Equals(dot, -1.0))
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Internal

		/// <summary>
		/// The points are treated as a closed polygon in list order. Reversing the order flips the
		/// normal, and a zero-area loop makes the divisor zero.
		/// </summary>
		static void NewellsAveragePlane(IEnumerable<IPoint3D> _points, out Vector3D vNormal, out double perpendicular, out Point3D point)
		{
			var points = _points.ToList();
			int nNumVerts = points.Count;

			double[][] Vertex = new double[nNumVerts][];

			for (int i = 0; i < nNumVerts; i++)
			{
				IPoint3D vert = points[i];
				Vertex[i] = new double[3] { vert.X, vert.Y, vert.Z };
			}

			double[] normal = new double[3];
			double[] vSumPos = new double[3];

			for (int i = 0; i < nNumVerts; i++)
			{
				var v1 = Vertex[i];
				var v2 = Vertex[(i + 1) % nNumVerts];

				normal[0] += (v1[1] - v2[1]) * (v1[2] + v2[2]);
				normal[1] += (v1[2] - v2[2]) * (v1[0] + v2[0]);
				normal[2] += (v1[0] - v2[0]) * (v1[1] + v2[1]);

				VINCR(vSumPos, v1);
			}

			double vDivisor = VNORM(normal);

			double[] fvAveragePlane = new double[4];
			fvAveragePlane[0] = normal[0] / vDivisor;
			fvAveragePlane[1] = normal[1] / vDivisor;
			fvAveragePlane[2] = normal[2] / vDivisor;

			// Dividing by |normal| * count turns the summed positions into centroid · unit normal,
			// which is the plane's D.
			vDivisor *= nNumVerts;

			fvAveragePlane[3] = VDOT(vSumPos, normal) / vDivisor;

			vSumPos[0] /= nNumVerts;
			vSumPos[1] /= nNumVerts;
			vSumPos[2] /= nNumVerts;

			vNormal = new Vector3D(fvAveragePlane[0], fvAveragePlane[1], fvAveragePlane[2]);
			perpendicular = fvAveragePlane[3];
			point = new Point3D(vSumPos[0], vSumPos[1], vSumPos[2]);
		}

		private static double VNORM(double[] v)           /* length of vector v */
		{
			return (Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]));
		}

		private static double VDOT(double[] u, double[] v)  /* dot product of vectors u, v */
		{
			return (u[0] * v[0] + u[1] * v[1] + u[2] * v[2]);
		}

		private static void VINCR(double[] u, double[] v)  /* add vector v to vector u */
		{
			u[0] += v[0];
			u[1] += v[1];
			u[2] += v[2];
		}

		#endregion

		Vector3D mNormalVector;
		Vector3D mXVector;
		Vector3D mYVector;
		double mPerpendicular;
	}
}
