/*
 * Point3D is a mutable 3D point that can be written to and read from a binary stream or an XML
 * element, and whose coordinates can be set directly, by 0–2 index or Cartesian value, or by
 * in-place arithmetic. Rotation and cylindrical or spherical setters get a finished point from
 * helper methods and then copy it into this instance with MoveTo. Binary Read must consume exactly
 * what binary Write produced: the version number, then X, Y and Z doubles.
 */
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.Diagnostics;
using System.IO;
	

namespace	IXRARIX.Core.Geometry
{
	[DebuggerDisplay("({X}, {Y}, {Z})")]
	public class Point3D : IPoint3D
	{
		#region Serialization
		public void	Write(BinaryWriter stream)
		{
			// The version goes first so that ReadFile.CheckVersion in Read can match it before any
			// coordinate is read; the field order here must stay identical to Read's.
			stream.Write(20120120); // class version
			
			stream.Write (mX);
			stream.Write (mY);
			stream.Write (mZ);
		}
		
		public void	Read(BinaryReader stream)
		{
			// Reads in the same order Write wrote, so reordering either method breaks every stored
			// point.
			ReadFile.CheckVersion(stream, "Point3D", 20120120);
			mX = stream.ReadDouble();
			mY = stream.ReadDouble();
			mZ = stream.ReadDouble();
		}
		
		public XElement Write(string name)
		{
			var xPoint = new XElement(name);
			// Read(XElement) never looks at this version element; only X, Y and Z are read back.
			xPoint.Add(new XElement("CurrentVersion", 20120120)); // class version
			xPoint.Add(new XElement("X", mX));
			xPoint.Add(new XElement("Y", mY));
			xPoint.Add(new XElement("Z", mZ));
			
			return xPoint;
		}

		public void Read(XElement xPoint)
		{
			// Casting a missing element to double? gives null instead of throwing, so absent
			// coordinates can be detected one by one.
			var xValues = new
			{
				X = (double?) xPoint.Element("X"),
				Y = (double?) xPoint.Element("Y"),
				Z = (double?) xPoint.Element("Z")
			};

			// All three are reset first, so a missing element yields 0 rather than the old value;
			// an element holding only X=5 reads as (5, 0, 0).
			mX = mY = mZ = 0;
			if (xValues.X.HasValue) mX = xValues.X.Value;
			if (xValues.Y.HasValue) mY = xValues.Y.Value;
			if (xValues.Z.HasValue) mZ = xValues.Z.Value;
		}
		#endregion

		#region Construction
		/// <summary>
		/// These return IPoint3D objects from ImmutablePoint3D, not Point3D; copy one through the
		/// IPoint3D constructor to get a Point3D.
		/// </summary>
		public static IPoint3D Origin
		{
			get { return ImmutablePoint3D.Origin; }
		}

		public static IPoint3D Undefined
		{
			get { return ImmutablePoint3D.Undefined; }
		}

		public static IPoint3D MinimumPoint
		{
			get { return ImmutablePoint3D.MinimumPoint; }
		}

		public static IPoint3D MaximumPoint
		{
			get { return ImmutablePoint3D.MaximumPoint; }
		}

		public Point3D(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		/// <summary>
		/// Places the point in the z = 0 plane.
		/// </summary>
		public Point3D(double x, double y)
		{
			mX = x;
			mY = y;
			mZ = 0.0;
		}

		public Point3D()
		{
			mX = mY = mZ = 0;
		}

		public Point3D(IPoint3D p)
		{
			mX = p.X;
			mY = p.Y;
			mZ = p.Z;
		}

		public Point3D(Vector3D v)
		{
			mX = v.X;
			mY = v.Y;
			mZ = v.Z;
		}
		#endregion

		#region Public

		public double X
		{
			set { mX = value; }
			get	{ return mX; }
		}

		public double Y
		{
			set { mY = value; }
			get	{ return mY; }
		}

		public double Z
		{
			set	{ mZ = value; }
			get { return mZ; }
		}

		public double this[int index]		// 0, 1, 2 element form
		{
			set
			{
				// If the assertion does not stop an index outside 0..2, no case matches and
				// nothing is changed.
				Debugging.AssertRangeCondition(index >= 0, index <= 2, "index is out of range");
				switch (index)
				{
				case 0:
					mX = value;
					break;
				case 1:
					mY = value;
					break;
				case 2:
					mZ = value;
					break;
				}
			}
			get
			{
				Debugging.AssertRangeCondition(index >= 0, index <= 2, "index is out of range");
				switch (index)
				{
				case 0:
					return mX;
				case 1:
					return mY;
				case 2:
					return mZ;
				// Reached only for an index outside 0..2 that got past the assertion.
				default:
					return double.NaN;
				}
			}
		}

		public double this[Cartesian dir]		// 0, 1, 2 element form
		{
			// The Cartesian value is cast to int and sent through the integer indexer, so the same
			// range check applies.
			set { this[(int)dir] = value; }
			get { return this[(int)dir]; }
		}

		// point conversion and direct access
		public void MoveTo(IPoint3D p)
		{
			Debugging.AssertObject(p, "null point passed");

			MoveTo(p.X, p.Y, p.Z);
		}

		public void MoveTo(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		public void MoveBy(double dx, double dy, double dz)
		{
			mX += dx;
			mY += dy;
			mZ += dz;
		}

		public void MoveBy(IPoint3D p)
		{
			mX += p.X;
			mY += p.Y;
			mZ += p.Z;
		}

		public void MoveBy(Cartesian dir, double distance)
		{
			switch (dir)
			{
			// A Cartesian value other than X, Y or Z leaves the point unchanged.
			case Cartesian.X: mX += distance; break;
			case Cartesian.Y: mY += distance; break;
			case Cartesian.Z: mZ += distance; break;
			}
		}

		public void Add(IPoint3D p)
		{
			mX += p.X;
			mY += p.Y;
			mZ += p.Z;
		}

		public void Subtract(IPoint3D p)
		{
			mX -= p.X;
			mY -= p.Y;
			mZ -= p.Z;
		}

		/// <summary>
		/// Multiplies component by component: (1, 2, 3) times (2, 0, -1) gives (2, 0, -3).
		/// </summary>
		public void Multiply(IPoint3D p)
		{
			mX *= p.X;
			mY *= p.Y;
			mZ *= p.Z;
		}

		/// <summary>
		/// multiply factor with the point
		/// </summary>
		/// <param name="factor">non-negative factor</param>
		public void Multiply(double factor)
		{
			mX *= factor;
			mY *= factor;
			mZ *= factor;
		}

		/// <summary>
		/// divide the point by the factor
		/// </summary>
		/// <param name="factor">non-zero factor</param>
		public void Divide(double factor)
		{
			// The assertion runs before any component is divided.
			Debugging.AssertCondition(DoubleUtility.NotZero(factor), "factor is zero in Divide");

			mX /= factor;
			mY /= factor;
			mZ /= factor;
		}

		//rotate  about an arbitrary point
		public void RotateAbout(IPoint3D p, double angle, IVector3D axis)
		{
			// The rotated result is computed in full before MoveTo overwrites this point's
			// coordinates.
			var temp = this.WithRotateAbout(p, angle, axis);
			MoveTo(temp);
		}

		//rotate about the origin using given transformation
		public void RotateUsingTransformation(double[,] t)
		{
			var temp = this.WithRotateAbout(t);
			MoveTo(temp);
		}

		//rotate about an arbitrary point using a transformation
		public void RotateAboutWithTransformation(IPoint3D p, double[,] t)
		{
			var temp = this.WithRotateAbout(p, t);
			MoveTo(temp);
		}

		public void SetCylindrical(Cartesian axis, double radius, double theta, double axial)
		{
			// All three coordinates are replaced; the point's previous values play no part in the
			// result.
			var temp = IPoint3DExtensions.SetCylindrical(axis, radius, theta, axial);
			MoveTo(temp);
		}

		public void SetSpherical(double radius, double theta, double phi)
		{
			var temp = IPoint3DExtensions.SetSpherical(radius, theta, phi);
			MoveTo(temp);
		}

		/// <summary>
		/// Each operator passes p1 to its matching With helper and returns that helper's Point3D.
		/// </summary>
		public static Point3D operator +(Point3D p1, IPoint3D p2)
		{
			return p1.WithAdd(p2);
		}

		public static Point3D operator -(Point3D p1, IPoint3D p2)
		{
			return p1.WithSubtract(p2);
		}

		public static Point3D operator *(Point3D p1, IPoint3D p2)
		{
			return p1.WithMultiply(p2);
		}

		/// <summary>
		/// multiply the point by the factor
		/// </summary>
		public static Point3D operator *(Point3D p1, double factor)
		{
			return p1.WithMultiply(factor);
		}

		/// <summary>
		/// multiply the point by the factor
		/// </summary>
		public static Point3D operator *(double factor, Point3D p1)
		{
			return p1.WithMultiply(factor);
		}

		/// <summary>
		/// divide the point by the factor
		/// </summary>
		/// <param name="factor">non-zero factor</param>
		public static Point3D operator /(Point3D p1, double factor)
		{
			return p1.WithDivide(factor);
		}

		public override string ToString()
		{
			return this.Print();
		}
		#endregion
	
		/// <summary>
		/// The only state; every member reads or writes these three values.
		/// </summary>
		double	mX;
		double	mY;
		double	mZ;
	};
}
