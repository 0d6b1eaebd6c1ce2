/*
 * A mutable three-component vector. It offers in-place operations (MoveTo, Normalize, Reverse,
 * Multiply, Add, Subtract) that change this instance, and operators that build and return a new
 * Vector3D each time. The static Global... members return the shared vectors of ImmutableVector
 * typed as IVector3D, so a caller that needs a changeable copy builds a Vector3D from one, as
 * Canonical in Polygon3DClipper does. Write and Read must stay in step: a version int, then the X,
 * Y and Z doubles in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A mutable 3D vector. Constructors that take two points give the vector from the second
	/// point (start) to the first (end); the normalize flag makes it unit length.
	/// </summary>
	[DebuggerDisplay("<{X}, {Y}, {Z}>")]
	public class Vector3D : IVector3D
	{
		#region Construction

		public static IVector3D GlobalX => ImmutableVector.GlobalX;
		public static IVector3D GlobalY => ImmutableVector.GlobalY;
		public static IVector3D GlobalZ => ImmutableVector.GlobalZ;
		public static IVector3D ZeroVector => ImmutableVector.Zero;

		public static IVector3D GlobalVector(Cartesian direction)
		{
			// Any Cartesian value other than X, Y and Z leaves this switch and reaches the throw
			// below.
			switch (direction)
			{
			case Cartesian.X: return GlobalX;
			case Cartesian.Y: return GlobalY;
			case Cartesian.Z: return GlobalZ;
			}
			throw new IXRARIXException("Add new Cartesian?");
		}

		public static IVector3D GlobalVector(VectorDirection direction)
		{
			return new Vector3D(direction);
		}

		public Vector3D()
		{
		}

		public Vector3D(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		/// <summary>
		/// The chained constructor has already set all three fields, so normalizing here works on
		/// the full vector.
		/// </summary>
		public Vector3D(double x, double y, double z, bool normalize) : this(x, y, z)
		{
			if (normalize)
				Normalize();
		}

		/// <summary>
		/// A call with only a vector argument binds to this overload and not the one with optional
		/// flags, so both give a plain copy.
		/// </summary>
		public Vector3D(IVector3D v) : this(v.X, v.Y, v.Z)
		{
		}

		/// <summary>
		/// A copy of v; with constrainZTo0 its Z is made zero before any normalizing.
		/// </summary>
		public Vector3D(IVector3D v, bool normalize = false, bool constrainZTo0 = false) : this(v.X, v.Y, constrainZTo0 ? 0.0 : v.Z, normalize)
		{
		}

		/// <summary>
		/// The position vector of a point.
		/// </summary>
		public Vector3D(IPoint3D p, bool normalize) : this(p.X, p.Y, p.Z, normalize)
		{
		}

		/// <summary>
		/// The vector from start to end.
		/// </summary>
		public Vector3D(IPoint3D end, IPoint3D start, bool normalize = false, bool foldZero = true)
			: this(end.X - start.X, end.Y - start.Y, end.Z - start.Z, normalize)
		{
			// components within the double tolerance of zero are made exactly zero
			if (foldZero)
			{
				// Folding runs after any normalizing done by the chained constructor, so it trims
				// the unit components. A later component that folds to zero leaves the vector
				// slightly shorter than unit.
				if (DoubleUtility.IsZero(mX)) mX = 0.0;
				if (DoubleUtility.IsZero(mY)) mY = 0.0;
				if (DoubleUtility.IsZero(mZ)) mZ = 0.0;
			}
		}

		public Vector3D(VectorDirection direction)
		{
			switch (direction)
			{
			case VectorDirection.PlusX: mX = 1; break;
			case VectorDirection.PlusY: mY = 1; break;
			case VectorDirection.PlusZ: mZ = 1; break;
			case VectorDirection.MinusX: mX = -1; break;
			case VectorDirection.MinusY: mY = -1; break;
			case VectorDirection.MinusZ: mZ = -1; break;
			// Any VectorDirection other than the six axis values throws here.
			default: throw new IXRARIXException("a skewed direction has no fixed vector");
			}
		}

		#endregion

		#region Serialization

		public void Write(BinaryWriter stream)
		{
			// Read checks for this same number, so a change to the layout has to change both
			// methods.
			stream.Write(20120120); // class version
			stream.Write(mX);
			stream.Write(mY);
			stream.Write(mZ);
		}

		public void Read(BinaryReader stream)
		{
			ReadFile.CheckVersion(stream, "Vector3D", 20120120);
			mX = stream.ReadDouble();
			mY = stream.ReadDouble();
			mZ = stream.ReadDouble();
		}

		#endregion

		#region Public

		public double X
		{
			get { return mX; }
			set { mX = value; }
		}

		public double Y
		{
			get { return mY; }
			set { mY = value; }
		}

		public double Z
		{
			get { return mZ; }
			set { mZ = value; }
		}

		public double Length => Math.Sqrt(mX * mX + mY * mY + mZ * mZ);

		public double this[Cartesian dir]
		{
			// The getter treats any value other than X or Y as Z. The setter only writes for X, Y
			// and Z.
			get { return dir == Cartesian.X ? mX : dir == Cartesian.Y ? mY : mZ; }
			set
			{
				switch (dir)
				{
				case Cartesian.X: mX = value; break;
				case Cartesian.Y: mY = value; break;
				case Cartesian.Z: mZ = value; break;
				}
			}
		}

		public void MoveTo(double x, double y, double z, bool normalize = false)
		{
			mX = x;
			mY = y;
			mZ = z;
			if (normalize)
				Normalize();
		}

		public void MoveTo(IVector3D v, bool normalize = false)
		{
			MoveTo(v.X, v.Y, v.Z, normalize);
		}

		/// <summary>
		/// Makes the vector unit length; a zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			// A length within DoubleUtility's tolerance of zero returns early. Such a very short
			// vector keeps its length instead of becoming unit, and no division by a near-zero
			// length happens.
			double length = Length;
			if (DoubleUtility.IsZero(length))
				return;
			mX /= length;
			mY /= length;
			mZ /= length;
		}

		public void Reverse()
		{
			mX = -mX;
			mY = -mY;
			mZ = -mZ;
		}

		public void Multiply(double factor)
		{
			mX *= factor;
			mY *= factor;
			mZ *= factor;
		}

		/// <summary>
		/// Same result as Multiply: every component is scaled in place.
		/// </summary>
		public void Scale(double factor)
		{
			Multiply(factor);
		}

		public void Add(IVector3D v)
		{
			mX += v.X;
			mY += v.Y;
			mZ += v.Z;
		}

		public void Subtract(IVector3D v)
		{
			mX -= v.X;
			mY -= v.Y;
			mZ -= v.Z;
		}

		public static Vector3D Cross(IVector3D a, IVector3D b)
		{
			return IVector3DExtensions.Cross(a, b);
		}

		/// <summary>
		/// These operators leave both operands unchanged and return a new vector, unlike Add and
		/// Subtract.
		/// </summary>
		public static Vector3D operator +(Vector3D a, IVector3D b)
		{
			return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3D operator -(Vector3D a, IVector3D b)
		{
			return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3D operator -(Vector3D a)
		{
			return new Vector3D(-a.X, -a.Y, -a.Z);
		}

		public static Vector3D operator *(double factor, Vector3D a)
		{
			return new Vector3D(a.X * factor, a.Y * factor, a.Z * factor);
		}

		public static Vector3D operator *(Vector3D a, double factor)
		{
			return factor * a;
		}

		public static Vector3D operator /(Vector3D a, double factor)
		{
			return new Vector3D(a.X / factor, a.Y / factor, a.Z / factor);
		}

		public override string ToString()
		{
			return "<" + mX + ", " + mY + ", " + mZ + ">";
		}

		#endregion

		/// <summary>
		/// The fields start at zero, so the parameterless constructor and the VectorDirection
		/// constructor only need to set the components they change.
		/// </summary>
		double mX;
		double mY;
		double mZ;
	}
}
