using System;
using System.Diagnostics;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A mutable line segment; as an ILine3D its X, Y, Z and Length describe the vector from start
	/// to end.
	/// </summary>
	[DebuggerDisplay("{StartPoint} -> {EndPoint}")]
	public class Line3D : ILine3D
	{
		readonly Point3D mStart;
		readonly Point3D mEnd;

		public Line3D()
		{
			mStart = new Point3D();
			mEnd = new Point3D();
		}

		public Line3D(IPoint3D start, IPoint3D end)
		{
			Debugging.AssertObject(start, "start sent to Line3D");
			Debugging.AssertObject(end, "end sent to Line3D");
			mStart = new Point3D(start.X, start.Y, start.Z);
			mEnd = new Point3D(end.X, end.Y, end.Z);
		}

		public Line3D(double x1, double y1, double z1, double x2, double y2, double z2)
		{
			mStart = new Point3D(x1, y1, z1);
			mEnd = new Point3D(x2, y2, z2);
		}

		public Line3D(ILine3D line) : this(line.StartPoint, line.EndPoint)
		{
		}

		/// <summary>
		/// The line from start along direction for the given length.
		/// </summary>
		public Line3D(IVector3D direction, IPoint3D start, double length)
			: this(start, start.WithOffset(length, direction))
		{
		}

		public IPoint3D StartPoint
		{
			get { return mStart; }
			set { mStart.MoveTo(value); }
		}

		public IPoint3D EndPoint
		{
			get { return mEnd; }
			set { mEnd.MoveTo(value); }
		}

		/// <summary>
		/// The start point (as the line files name it).
		/// </summary>
		public IPoint3D P0
		{
			get { return StartPoint; }
		}

		/// <summary>
		/// The end point (as the line files name it).
		/// </summary>
		public IPoint3D P1
		{
			get { return EndPoint; }
		}

		public double X => mEnd.X - mStart.X;
		public double Y => mEnd.Y - mStart.Y;
		public double Z => mEnd.Z - mStart.Z;
		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

		public void MoveStartTo(IPoint3D p)
		{
			mStart.MoveTo(p);
		}

		public void MoveEndTo(IPoint3D p)
		{
			mEnd.MoveTo(p);
		}

		public void MoveTo(IPoint3D start, IPoint3D end)
		{
			mStart.MoveTo(start);
			mEnd.MoveTo(end);
		}

		public void MoveBy(double dx, double dy, double dz)
		{
			mStart.MoveBy(dx, dy, dz);
			mEnd.MoveBy(dx, dy, dz);
		}

		public void Reverse()
		{
			var temp = new Point3D(mStart.X, mStart.Y, mStart.Z);
			mStart.MoveTo(mEnd);
			mEnd.MoveTo(temp);
		}

		public void Write(BinaryWriter stream)
		{
			stream.Write(20120120);
			mStart.Write(stream);
			mEnd.Write(stream);
		}

		public void Read(BinaryReader stream)
		{
			ReadFile.CheckVersion(stream, "Line3D", 20120120);
			mStart.Read(stream);
			mEnd.Read(stream);
		}

		public override string ToString()
		{
			return this.PrintLine();
		}
	}
}
