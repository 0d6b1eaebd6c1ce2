using System;
using System.Diagnostics;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A line segment that never changes after construction; as an ILine3D its X, Y, Z and Length
	/// describe the vector from start to end.
	/// </summary>
	[DebuggerDisplay("{StartPoint} -> {EndPoint}")]
	public class ImmutableLine : ILine3D
	{
		readonly ImmutablePoint3D mStart;
		readonly ImmutablePoint3D mEnd;
		readonly double mLength;

		public ImmutableLine(IPoint3D start, IPoint3D end)
		{
			Debugging.AssertObject(start, "start sent to ImmutableLine");
			Debugging.AssertObject(end, "end sent to ImmutableLine");
			mStart = new ImmutablePoint3D(start);
			mEnd = new ImmutablePoint3D(end);
			mLength = Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public ImmutableLine(ILine3D line) : this(line.StartPoint, line.EndPoint)
		{
		}

		public IPoint3D StartPoint => mStart;
		public IPoint3D EndPoint => mEnd;
		public double X => mEnd.X - mStart.X;
		public double Y => mEnd.Y - mStart.Y;
		public double Z => mEnd.Z - mStart.Z;
		public double Length => mLength;

		public override string ToString()
		{
			return this.PrintLine();
		}
	}
}
