/*
 * Models a dimension annotation that measures either a distance (true 3D, or along X, Y or Z)
 * between two targets, or an angle about a third center target, and derives its display text and
 * drawing geometry. Target positions are read live through DimensionTarget.CurrentLocation, so
 * Distance, Angle, the offset points, the leader lines and the arc follow the targets as they
 * move. The perpendicular offset is the one stored layout value, and MoveTextBy changes it by
 * projecting a drag onto the direction the drawn line moves. The drawing getters assert IsValid
 * first. Write and Read store the targets by ID, and Read looks them up in the project, so they
 * must already be findable there.
 */
namespace IXRARIX.Data.Annotations
{
    using IXRARIX.Core.Geometry;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Utility;
    using IXRARIX.Core.Utility.Reflection;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;

    public class Dimension : TextAnnotation
    {
        /// <summary>
        /// What is measured. The constructor and the Option setter only accept Angle when a center
        /// target is present.
        /// </summary>
        private Measure mOption;
        private bool mIsAutoCreated;
        private DimensionTarget mStart;
        private DimensionTarget mEnd;
        /// <summary>
        /// Null for linear dimensions. It is only stored when the dimension is built as an angle,
        /// or copied or read from one.
        /// </summary>
        private DimensionTarget mAngleCenter;
        /// <summary>
        /// Gap between the line through the targets and the drawn dimension line or arc. MoveTextBy
        /// changes it, and it may go negative, which puts the drawn line on the other side.
        /// </summary>
        private double mPerpendicularOffset;
        /// <summary>
        /// Reused buffers that OffsetStartPoint and OffsetEndPoint overwrite and return, so callers
        /// get the same instance each time and should copy it if they need to keep it.
        /// </summary>
        private IXRARIX.Core.Geometry.Point3D mOffsetStart = new IXRARIX.Core.Geometry.Point3D();
        private IXRARIX.Core.Geometry.Point3D mOffsetEnd = new IXRARIX.Core.Geometry.Point3D();
        private static IXRARIXFont DefaultDimensionFont = new IXRARIXFont("Arial", 14f, IXRARIXFontStyle.Regular);
        /// <summary>
        /// Read once per instance, in the constructors, so changing it only affects dimensions
        /// created afterwards.
        /// </summary>
        public static double DefaultPerpendicularOffset = 1.15;

        public static int UnitsDecimalPlaces => Unit.DisplayDecimalPlaces;

        /// <summary>
        /// Builds a new font from the name, size and style of f, so later changes to f do not alter
        /// the default. Existing dimensions keep their font until SetDefaultFont runs again.
        /// </summary>
        public static void SetDefaultDimensionFont(IXRARIXFont f)
        {
            Debugging.AssertCondition(f != null, "Font must be defined");
            DefaultDimensionFont = new IXRARIXFont(f.Name, f.Size, f.Style);
        }

        public void SetDefaultFont()
        {
            // Assigns the shared static instance rather than a copy.
            mFont = DefaultDimensionFont;
        }

        public Dimension(Measure option, DimensionTarget start, DimensionTarget end, DimensionTarget angleCenter = null, bool autoCreated = false)
        {
            this.Name = "dimension";
            this.mOption = option;
            Debugging.AssertObject(start, "start point must be defined");
            Debugging.AssertObject(end, "end point must be defined");
            // TargetsAreUnique only rejects a pair when both targets currently resolve, so an
            // unresolved duplicate passes this check.
            Debugging.AssertCondition(TargetsAreUnique(start, end), "targets must be unique");
            this.mStart = start;
            this.mEnd = end;
            // An angleCenter passed with any other option is dropped, so the dimension is not
            // treated as angular later.
            if (Measure.Angle == option)
            {
                Debugging.AssertCondition(Measure.Angle == this.mOption, "Bad option passed for angular dimension");
                Debugging.AssertObject(angleCenter, "center target is required for angle dimensions");
                Debugging.AssertCondition(TargetsAreUnique(angleCenter, start), "start must be unique from center");
                Debugging.AssertCondition(TargetsAreUnique(angleCenter, end), "start must be unique from center");
                this.mAngleCenter = angleCenter;
            }
            this.mIsAutoCreated = autoCreated;
            this.mPerpendicularOffset = DefaultPerpendicularOffset;
            this.SetDefaultFont();
        }

        /// <summary>
        /// Leaves both targets null. Distance, IsValid, the offset points and Write all dereference
        /// them, so Read must fill them in before any of these are used.
        /// </summary>
        public Dimension()
        {
            this.Name = "dimension";
            this.mOption = Measure.X;
            this.mStart = null;
            this.mEnd = null;
            this.mPerpendicularOffset = DefaultPerpendicularOffset;
            this.SetDefaultFont();
        }

        /// <summary>
        /// The targets are shared by reference with toCopy. The font is then reset to the default,
        /// overriding whatever the base copy set.
        /// </summary>
        public Dimension(Dimension toCopy) :
            base(toCopy)
        {
            this.mStart = toCopy.mStart;
            this.mEnd = toCopy.mEnd;
            this.mAngleCenter = toCopy.mAngleCenter;
            this.mOption = toCopy.mOption;
            this.mPerpendicularOffset = toCopy.mPerpendicularOffset;
            this.mIsAutoCreated = toCopy.mIsAutoCreated;
            this.mOffsetStart = toCopy.mOffsetStart;
            this.mOffsetEnd = toCopy.mOffsetEnd;
            this.SetDefaultFont();
        }

        public Dimension Clone() => new Dimension(this);

        [Description("Orientation or direction measured.")]
        public Measure Option
        {
            get => 
                this.mOption;
            set
            {
                this.CheckID();
                // Switching to Angle without a center asserts and leaves the option unchanged.
                // Switching away from Angle keeps any center, so Targets still yields it and the
                // leader lines still start from it.
                if (Measure.Angle == value && this.mAngleCenter == null)
                {
                    Debugging.AssertObject(this.mAngleCenter, "center target is required for angle dimensions");
                    return;
                }
                this.mOption = value;
            }
        }

        /// <summary>
        /// Yields start, then end, then the center if one is set. For a dimension built with the
        /// parameterless constructor and not yet read, the first two are null.
        /// </summary>
        public IEnumerable<DimensionTarget> Targets
        {
            get
            {
                yield return this.mStart;
                yield return this.mEnd;
                if (this.mAngleCenter != null)
                {
                    yield return this.mAngleCenter;
                }
            }
        }

        public DimensionTarget Start =>
            this.mStart;

        public DimensionTarget End =>
            this.mEnd;

        public DimensionTarget AngleCenter =>
            this.mAngleCenter;

        public bool IsAngle =>
            Measure.Angle == this.mOption;

        public bool IsAutoCreated =>
            this.mIsAutoCreated;

        [DisplayName("Angle"), Description("Angle between the two edges or lines"), Units(ETUnit.ANGLE_UNIT)]
        public double Angle
        {
            get
            {
                // Returns 0 when any of the three targets has no current location. Otherwise it
                // returns the angle between the center→start and center→end lines.
                Debugging.AssertCondition(this.IsAngle, "dimension is not an angle");
                double num = 0.0;
                IPoint3D iPointd = this.mStart.CurrentLocation;
                IPoint3D to = this.mEnd.CurrentLocation;
                if ((iPointd != null) && (to != null))
                {
                    IPoint3D angleCenter = this.mAngleCenter.CurrentLocation;
                    if (angleCenter != null)
                    {
                        Line3D line = new Line3D(angleCenter, iPointd);
                        Line3D line2 = new Line3D(angleCenter, to);
                        num = line.Angle(line2);
                    }
                }
                return num;
            }
        }

        [DisplayName("Distance"), Description("Distance measure between the two points"), Units(ETUnit.LENGTH_SMALL_UNIT)]
        public double Distance
        {
            get
            {
                // Parallel is the full 3D distance, and X, Y and Z are absolute coordinate
                // differences. For example, start (0,0,0) and end (3,4,0) give Parallel 5, X 3, Y
                // 4 and Z 0. The result is 0 if either location is missing, and also for Angle,
                // which has no case here.
                Debugging.AssertCondition(!this.IsAngle, "dimension is an angle, distance is undefined");
                double num = 0.0;
                IPoint3D iPointd = this.mStart.CurrentLocation;
                IPoint3D iPointd2 = this.mEnd.CurrentLocation;
                if ((iPointd != null) && (iPointd2 != null))
                {
                    switch (this.mOption)
                    {
                        case Measure.Parallel:
                            num = iPointd.DistanceTo(iPointd2);
                            break;

                        case Measure.X:
                            num = Math.Abs(iPointd.X - iPointd2.X);
                            break;

                        case Measure.Y:
                            num = Math.Abs(iPointd.Y - iPointd2.Y);
                            break;

                        case Measure.Z:
                            num = Math.Abs(iPointd.Z - iPointd2.Z);
                            break;
                    }
                }
                return num;
            }
        }

        [DisplayName("Perpendicular Offset"), Description("Distance from the line between target points and the drawn dimension line or arc"), Units(ETUnit.LENGTH_SMALL_UNIT)]
        public double PerpendicularOffset =>
            this.mPerpendicularOffset;

        public override string Text
        {
            get
            {
                // The number comes from Angle or Distance, so it follows the targets. It is
                // formatted with the global display decimal places.
                if (this.IsAngle)
                {
                    return Unit.report(ETUnit.ANGLE_UNIT, this.Angle, 0, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT);
                }
                return Unit.report(ETUnit.LENGTH_SMALL_UNIT, this.Distance, 0, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT);
            }
        }

        /// <summary>
        /// Starts at the start target, or at the center for angles, and ends at the offset start
        /// point. Leader then shifts the whole line.
        /// </summary>
        public Line3D StartLeaderLine
        {
            get
            {
                if (this.mAngleCenter == null)
                {
                    return Leader(this.mStart.CurrentLocation, this.OffsetStartPoint);
                }
                return Leader(this.mAngleCenter.CurrentLocation, this.OffsetStartPoint);
            }
        }

        public Line3D EndLeaderLine
        {
            get
            {
                if (this.mAngleCenter == null)
                {
                    return Leader(this.mEnd.CurrentLocation, this.OffsetEndPoint);
                }
                return Leader(this.mAngleCenter.CurrentLocation, this.OffsetEndPoint);
            }
        }

        /// <summary>
        /// With a center, the arc runs counterclockwise about it between the two offset points.
        /// Otherwise the two-point Arc2D form is used.
        /// </summary>
        public Arc2D DimensionArc
        {
            get
            {
                Debugging.AssertCondition(this.IsValid() == null, "please validate dimensions before using them");
                if (this.mAngleCenter != null)
                {
                    return new Arc2D(this.OffsetStartPoint, this.OffsetEndPoint, this.mAngleCenter.CurrentLocation, Sweep.CounterClockwise);
                }
                return new Arc2D(this.OffsetStartPoint, this.OffsetEndPoint);
            }
        }

        public IPoint3D OffsetStartPoint
        {
            get
            {
                Debugging.AssertCondition(this.IsValid() == null, "please validate dimensions before using them");
                // X and Z both lay the line horizontally, below the lower of the two Y values. For
                // example, start (0,2), end (5,1) and offset 1.15 give (0,-0.85) here and
                // (5,-0.85) in OffsetEndPoint. Y lays the line vertically, to the right of the
                // larger X.
                switch (this.mOption)
                {
                    case Measure.Parallel:
                        // MoveTo copies the new point into the owned buffer instead of replacing
                        // it.
                        this.mOffsetStart.MoveTo(this.LinearOffsetPoint(this.mStart.CurrentLocation));
                        break;

                    case Measure.X:
                        this.mOffsetStart.X = this.mStart.CurrentLocation.X;
                        this.mOffsetStart.Y = Math.Min(this.mStart.CurrentLocation.Y, this.mEnd.CurrentLocation.Y) - this.mPerpendicularOffset;
                        break;

                    case Measure.Y:
                        this.mOffsetStart.X = Math.Max(this.mStart.CurrentLocation.X, this.mEnd.CurrentLocation.X) + this.mPerpendicularOffset;
                        this.mOffsetStart.Y = this.mStart.CurrentLocation.Y;
                        break;

                    case Measure.Z:
                        this.mOffsetStart.X = this.mStart.CurrentLocation.X;
                        this.mOffsetStart.Y = Math.Min(this.mStart.CurrentLocation.Y, this.mEnd.CurrentLocation.Y) - this.mPerpendicularOffset;
                        break;

                    case Measure.Angle:
                        Debugging.AssertObject(this.mAngleCenter, "center must be defined");
                        this.mOffsetStart.MoveTo(this.AngularOffsetPoint(true));
                        break;
                }
                return this.mOffsetStart;
            }
        }

        public IPoint3D OffsetEndPoint
        {
            get
            {
                Debugging.AssertCondition(this.IsValid() == null, "please validate dimensions before using them");
                // Mirrors OffsetStartPoint case by case. Both must share the same offset rule, or
                // the drawn line would not be straight.
                switch (this.mOption)
                {
                    case Measure.Parallel:
                        this.mOffsetEnd.MoveTo(this.LinearOffsetPoint(this.mEnd.CurrentLocation));
                        break;

                    case Measure.X:
                        this.mOffsetEnd.X = this.mEnd.CurrentLocation.X;
                        this.mOffsetEnd.Y = Math.Min(this.mStart.CurrentLocation.Y, this.mEnd.CurrentLocation.Y) - this.mPerpendicularOffset;
                        break;

                    case Measure.Y:
                        this.mOffsetEnd.X = Math.Max(this.mStart.CurrentLocation.X, this.mEnd.CurrentLocation.X) + this.mPerpendicularOffset;
                        this.mOffsetEnd.Y = this.mEnd.CurrentLocation.Y;
                        break;

                    case Measure.Z:
                        this.mOffsetEnd.X = this.mEnd.CurrentLocation.X;
                        this.mOffsetEnd.Y = Math.Min(this.mStart.CurrentLocation.Y, this.mEnd.CurrentLocation.Y) - this.mPerpendicularOffset;
                        break;

                    case Measure.Angle:
                        Debugging.AssertObject(this.mAngleCenter, "center must be defined");
                        this.mOffsetEnd.MoveTo(this.AngularOffsetPoint(false));
                        break;
                }
                return this.mOffsetEnd;
            }
        }

        public override IPoint3D TextLocation
        {
            get
            {
                // Linear dimensions put the text at the midpoint of the drawn line. Angles rotate
                // the offset start point about the center by half the angle, around the
                // Perpendicular axis, which places it on the arc halfway between the arms.
                if (this.mOption != Measure.Angle)
                {
                    return new Line3D(this.OffsetStartPoint, this.OffsetEndPoint).MidPoint();
                }
                double num = this.Angle / 2.0;
                return this.OffsetStartPoint.WithRotateAbout(this.mAngleCenter.CurrentLocation, num, this.Perpendicular);
            }
        }

        public IVector3D Perpendicular
        {
            get
            {
                // The cross product of the two leader lines gives the plane normal. When the
                // leaders are parallel it has zero length, and the global Z axis is used instead.
                Vector3D vectord = this.StartLeaderLine.Cross(this.EndLeaderLine);
                vectord.Normalize();
                if (!vectord.IsZeroLength())
                {
                    return vectord;
                }
                return Vector3D.GlobalZ;
            }
        }

        /// <summary>
        /// Ignores dz. The drag (dx,dy) is projected onto the direction the drawn line moves as the
        /// offset grows: +X for Y, -Y for X and Z, and center→text for Angle. Parallel uses the
        /// start→end direction crossed with Z, matching LinearOffsetPoint. For example, with X and
        /// dy = -2, the dot with (0,-1) is 2, so the offset grows by 2 and the line drops by 2.
        /// </summary>
        public override void MoveTextBy(double dx, double dy, double dz = 0.0)
        {
            Vector3D zd;
            if (Measure.Y == this.mOption)
            {
                // Zeros the component that cannot move this dimension, which also keeps the logged
                // values meaningful.
                dy = 0.0;
                zd = new Vector3D(Vector3D.GlobalX);
            }
            else if (Measure.X == this.mOption || Measure.Z == this.mOption)
            {
                dx = 0.0;
                zd = new Vector3D(VectorDirection.MinusY);
            }
            else if (Measure.Angle == this.mOption)
            {
                zd = new Vector3D(new Line3D(this.mAngleCenter.CurrentLocation, this.TextLocation), true);
            }
            else
            {
                zd = new Vector3D(new Line3D(this.mStart.CurrentLocation, this.mEnd.CurrentLocation), true).Cross(Vector3D.GlobalZ);
            }
            double num = new Vector3D(dx, dy, 0.0, false).Dot(zd);
            Log.Information(string.Format("Dimension.MoveTextBy( {0}, {1} ) --> dMove = {2}", dx, dy, num));
            this.mPerpendicularOffset += num;
        }

        /// <summary>
        /// Returns null when valid, and otherwise the first failure message. It only calls Angle
        /// and Distance, never the drawing getters that assert on it, so there is no recursion.
        /// </summary>
        public override string IsValid()
        {
            if (!this.mStart.HasValidCurrentLocation)
            {
                return "Start point of dimension is undefined.";
            }
            if (!this.mEnd.HasValidCurrentLocation)
            {
                return "End point of dimension is undefined.";
            }
            if (Measure.Angle == this.mOption)
            {
                // The option only becomes Angle when a center target is set, so the center is
                // defined here.
                if (!this.mAngleCenter.HasValidCurrentLocation)
                {
                    return "Center of angle dimension is undefined.";
                }
                // A zero angle or distance is reported as invalid, which stops the drawing getters
                // from building a degenerate arc or line.
                if (this.Angle.IsZero())
                {
                    return "Angle measure is zero.";
                }
            }
            else if (this.Distance.IsZero())
            {
                return "Dimension distance is zero.";
            }
            return null;
        }

        /// <summary>
        /// Copies the option, the targets and the offset from another Dimension. The auto-created
        /// flag is not copied.
        /// </summary>
        public override void PrivateProjectAssignment(IBaseData data)
        {
            Dimension data2 = data as Dimension;
            Debugging.AssertObject(data2, "data null or not a Dimension");
            base.PrivateProjectAssignment(data);
            this.mOption = data2.mOption;
            this.mStart = data2.mStart;
            this.mEnd = data2.mEnd;
            this.mAngleCenter = data2.mAngleCenter;
            this.mPerpendicularOffset = data2.mPerpendicularOffset;
        }

        /// <summary>
        /// The layout is: marker, base data, option byte, start ID, end ID, center ID (Angle only),
        /// offset, auto-created flag, marker. Read must consume the fields in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write((byte) this.mOption);
            stream.Write(this.mStart.ID);
            stream.Write(this.mEnd.ID);
            if (Measure.Angle == this.mOption)
            {
                stream.Write(this.mAngleCenter.ID);
            }
            stream.Write(this.mPerpendicularOffset);
            stream.Write(this.mIsAutoCreated);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // The value returned here is checked again against the closing marker at the end, to
            // catch a read that went out of step.
            int num = ReadFile.CheckVersion(stream, "Dimension", 20140923);
            base.Read(stream, project);
            this.mOption = (Measure) stream.ReadByte();
            int iD = stream.ReadInt32();
            this.mStart = project.FindObjectByID<DimensionTarget>(iD);
            Debugging.AssertObject(this.mStart, "couldn't find dimension start target");
            int num3 = stream.ReadInt32();
            this.mEnd = project.FindObjectByID<DimensionTarget>(num3);
            Debugging.AssertObject(this.mEnd, "couldn't find dimension end target");
            // The center ID is only present for angles, matching Write.
            if (Measure.Angle == this.mOption)
            {
                int num4 = stream.ReadInt32();
                this.mAngleCenter = project.FindObjectByID<DimensionTarget>(num4);
                Debugging.AssertObject(this.mAngleCenter, "couldn't find dimension center target");
            }
            this.mPerpendicularOffset = stream.ReadDouble();
            this.mIsAutoCreated = false;
            this.mIsAutoCreated = stream.ReadBoolean();
            ReadFile.DoubleCheckVersion(stream, num);
        }

        /// <summary>
        /// Returns true when either target has no current location. Otherwise it returns false if
        /// the two are the same object, or if both IDs are non-negative and equal. IDs below zero
        /// are never compared.
        /// </summary>
        private static bool TargetsAreUnique(DimensionTarget start, DimensionTarget end)
        {
            bool flag = true;
            if (start.HasValidCurrentLocation && end.HasValidCurrentLocation)
            {
                if (ReferenceEquals(start, end))
                {
                    flag = false;
                }
                else if (((start.ID >= 0L) && (end.ID >= 0L)) && (start.ID == end.ID))
                {
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// Copies from, then moves it in the XY plane along the unit normal of start→end crossed
        /// with Z, scaled by the offset. For example, start (0,0) and end (4,0) give a cross of
        /// (0,-4,0), normalized to (0,-1,0). With offset 1.15 the point moves to y = -1.15.
        /// </summary>
        private IPoint3D LinearOffsetPoint(IPoint3D from)
        {
            IXRARIX.Core.Geometry.Point3D point = new IXRARIX.Core.Geometry.Point3D(from);
            Vector3D zd = new Line3D(this.mStart.CurrentLocation, this.mEnd.CurrentLocation).Cross(Vector3D.GlobalZ);
            zd.Normalize();
            IXRARIX.Core.Geometry.Point3D point2 = new IXRARIX.Core.Geometry.Point3D(zd.X * this.mPerpendicularOffset, zd.Y * this.mPerpendicularOffset, 0.0);
            point.MoveBy(point2.X, point2.Y, point2.Z);
            return point;
        }

        /// <summary>
        /// Extends the shorter arm to the length of the longer one, so both offset points lie on
        /// one radius, then pushes outward by the offset. For example, with the center at the
        /// origin, start (2,0) and end (0,4), the radius is 4: start becomes (4,0) and then
        /// (5.15,0) at ratio 1.2875, and end becomes (0,5.15).
        /// </summary>
        private IPoint3D AngularOffsetPoint(bool start)
        {
            Line3D line = new Line3D(this.mAngleCenter.CurrentLocation, this.mStart.CurrentLocation);
            Line3D line2 = new Line3D(this.mAngleCenter.CurrentLocation, this.mEnd.CurrentLocation);
            double num = Math.Max(line.Length, line2.Length);
            Line3D line3 = start ? new Line3D(this.mAngleCenter.CurrentLocation, line.PointAtRatio(num / line.Length)) : new Line3D(this.mAngleCenter.CurrentLocation, line2.PointAtRatio(num / line2.Length));
            double num2 = 1.0 + (this.mPerpendicularOffset / line3.Length);
            return line3.PointAtRatio(num2);
        }

        /// <summary>
        /// Copies both points so that moving the line leaves the caller's points untouched, then
        /// shifts the whole line by 0.125 along its own direction.
        /// </summary>
        private static Line3D Leader(IPoint3D from, IPoint3D to)
        {
            IXRARIX.Core.Geometry.Point3D p = new IXRARIX.Core.Geometry.Point3D(from);
            IXRARIX.Core.Geometry.Point3D p2 = new IXRARIX.Core.Geometry.Point3D(to);
            Line3D line = new Line3D(p, p2);
            Vector3D zd = new Vector3D(line, true);
            line.MoveBy(zd.X * 0.125, zd.Y * 0.125, zd.Z * 0.125);
            return line;
        }

        public enum Measure
        {
            Parallel,
            X,
            Y,
            Z,
            Angle
        }
    }
}
