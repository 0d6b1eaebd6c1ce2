using System;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
    /// <summary>
    /// This interface represents an arc in 2d cartesian space.
    /// An arc that has a radius anchored at a center with a certain sweep angle.
    /// An arc that does not bend, but is a chord is a straight line.
    ///
    /// The center point is defined by the local Z-axis (by the right hand rule) from
    /// the start point to the end point.
    /// </summary>
    public interface IArc2D
    {
        /// <summary>
        /// For a straight arc, length equals chord length and the radius and center have no finite
        /// meaning.
        /// </summary>
        double ArcLength { get; }
        bool IsStraightLine { get; }
        double Radius { get; }
        IPoint3D CenterPoint { get; }
        IPoint3D StartPoint { get; }
        IPoint3D EndPoint { get; }
        IPoint3D MidPoint { get; }
        ILine3D Chord { get; }
        /// <summary>
        /// Angle subtended at the center from start to end; ThetaAngle and Height describe the same
        /// bend otherwise.
        /// </summary>
        double SweepAngle { get; }
        double ThetaAngle { get; }
        double Height { get; }
        /// <summary>
        /// Together with the start to end order this fixes which side of the chord the center lies
        /// on.
        /// </summary>
        Sweep SweepDirection { get; }
    }

    /// <summary>
    /// An arc in the XY plane from a start point to an end point about a center, swept in the
    /// given direction. Without a center it is the straight line between its ends.
    /// </summary>
    public class Arc2D : IArc2D
    {
        private Point3D mStart;
        private Point3D mEnd;
        private Point3D mCenter;
        private Sweep mSweep;

        public Arc2D()
        {
            mStart = new Point3D();
            mEnd = new Point3D();
        }

        public Arc2D(IPoint3D start, IPoint3D end)
        {
            mStart = new Point3D(start.X, start.Y);
            mEnd = new Point3D(end.X, end.Y);
        }

        public Arc2D(IPoint3D start, IPoint3D end, IPoint3D center, Sweep sweep)
            : this(start, end)
        {
            mCenter = new Point3D(center.X, center.Y);
            mSweep = sweep;
        }

        public Arc2D(IArc2D arc)
            : this(arc.StartPoint, arc.EndPoint)
        {
            if (!arc.IsStraightLine)
            {
                mCenter = new Point3D(arc.CenterPoint.X, arc.CenterPoint.Y);
                mSweep = arc.SweepDirection;
            }
        }

        public bool IsStraightLine => mCenter == null;
        public double Radius => IsStraightLine ? double.PositiveInfinity : Distance(mCenter, mStart);
        public IPoint3D CenterPoint => IsStraightLine ? Point3D.Undefined : mCenter;
        public IPoint3D StartPoint => mStart;
        public IPoint3D EndPoint => mEnd;
        public ILine3D Chord => new Line3D(mStart, mEnd);
        public Sweep SweepDirection => mSweep;

        public double ArcLength => IsStraightLine ? Distance(mStart, mEnd) : Radius * SweepAngle;

        /// <summary>
        /// From 0 up to 2 pi, measured from the start about the center in the sweep direction; 0
        /// for a straight line.
        /// </summary>
        public double SweepAngle
        {
            get
            {
                if (IsStraightLine)
                    return 0;
                double a0 = Math.Atan2(mStart.Y - mCenter.Y, mStart.X - mCenter.X);
                double a1 = Math.Atan2(mEnd.Y - mCenter.Y, mEnd.X - mCenter.X);
                double sweep = mSweep == Sweep.CounterClockwise ? a1 - a0 : a0 - a1;
                while (sweep < 0)
                    sweep += 2 * Math.PI;
                return sweep;
            }
        }

        /// <summary>
        /// Half the sweep angle: the angle at the center between the radius to an end and the
        /// radius through the middle of the chord.
        /// </summary>
        public double ThetaAngle => SweepAngle / 2;

        /// <summary>
        /// The rise of the arc's middle above the middle of its chord.
        /// </summary>
        public double Height => IsStraightLine ? 0 : Radius * (1 - Math.Cos(ThetaAngle));

        public IPoint3D MidPoint
        {
            get
            {
                if (IsStraightLine)
                    return new Point3D((mStart.X + mEnd.X) / 2, (mStart.Y + mEnd.Y) / 2);
                double a0 = Math.Atan2(mStart.Y - mCenter.Y, mStart.X - mCenter.X);
                double mid = a0 + (mSweep == Sweep.CounterClockwise ? ThetaAngle : -ThetaAngle);
                return new Point3D(mCenter.X + Radius * Math.Cos(mid), mCenter.Y + Radius * Math.Sin(mid));
            }
        }

        /// <summary>
        /// The same arc run from its end back to its start.
        /// </summary>
        public Arc2D ReversedClone()
        {
            if (IsStraightLine)
                return new Arc2D(mEnd, mStart);
            return new Arc2D(mEnd, mStart, mCenter,
                mSweep == Sweep.CounterClockwise ? Sweep.Clockwise : Sweep.CounterClockwise);
        }

        public void MoveBy(double dx, double dy)
        {
            mStart.MoveBy(dx, dy, 0);
            mEnd.MoveBy(dx, dy, 0);
            mCenter?.MoveBy(dx, dy, 0);
        }

        public void Write(BinaryWriter stream)
        {
            stream.Write(20210318); // class version
            mStart.Write(stream);
            mEnd.Write(stream);
            stream.Write(!IsStraightLine);
            if (!IsStraightLine)
            {
                mCenter.Write(stream);
                stream.Write((int)mSweep);
            }
        }

        public void Read(BinaryReader stream)
        {
            ReadFile.CheckVersion(stream, "Arc2D", 20210318);
            mStart.Read(stream);
            mEnd.Read(stream);
            mCenter = null;
            mSweep = Sweep.CounterClockwise;
            if (stream.ReadBoolean())
            {
                mCenter = new Point3D();
                mCenter.Read(stream);
                mSweep = (Sweep)stream.ReadInt32();
            }
        }

        /// <summary>
        /// One element with the coordinates as children; a straight line has no center.
        /// </summary>
        public XElement WriteFlat(string name)
        {
            var xArc = new XElement(name);
            xArc.Add(new XElement("StartX", mStart.X), new XElement("StartY", mStart.Y));
            xArc.Add(new XElement("EndX", mEnd.X), new XElement("EndY", mEnd.Y));
            if (!IsStraightLine)
            {
                xArc.Add(new XElement("CenterX", mCenter.X), new XElement("CenterY", mCenter.Y));
                XML.WriteEnum(xArc, "Sweep", mSweep);
            }
            return xArc;
        }

        public void ReadFlat(XElement xArc)
        {
            mStart = new Point3D(XML.ParseDouble(xArc, "StartX"), XML.ParseDouble(xArc, "StartY"));
            mEnd = new Point3D(XML.ParseDouble(xArc, "EndX"), XML.ParseDouble(xArc, "EndY"));
            var cx = XML.ParseNullDouble(xArc, "CenterX");
            var cy = XML.ParseNullDouble(xArc, "CenterY");
            mCenter = cx.HasValue && cy.HasValue ? new Point3D(cx.Value, cy.Value) : null;
            mSweep = XML.ParseEnum(xArc, "Sweep", Sweep.CounterClockwise);
        }

        private static double Distance(IPoint3D a, IPoint3D b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }

    /// <summary>
    /// This enum represents the direction the arc will sweep in.
    /// </summary>
    public enum Sweep
    {
        CounterClockwise,
        Clockwise
    }
}
