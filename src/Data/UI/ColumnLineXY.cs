/*
 * Models one column grid line in the XY plane that runs along either the X or the Y axis. Besides
 * its geometry, it carries a label, a selection flag, a 2D rectangle used for hit testing, and a
 * flag marking manual edits. Read and Write serialize the fields in one fixed order, with a
 * version number before and after them. The constructors build an axis-aligned line and its
 * perpendicular from the direction. StretchTo resizes the line across a bounding box while keeping
 * its fixed coordinate, and IsValid checks its label and position against sibling lines.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace IXRARIX.Data.UI
{
    public class ColumnLineXY
    {
        /// <summary>
        /// X means the line runs along the X axis with direction (1,0,0) and perpendicular (0,1,0);
        /// Y means direction (0,1,0) and perpendicular (1,0,0).
        /// </summary>
        public enum ETGridLineXYDir { X, Y }

        // -----------------------------------------

        private Core.Geometry.Line3D line = new Core.Geometry.Line3D();
        private Core.Geometry.Vector3D perpendicular = new Core.Geometry.Vector3D();
        private string label = "42";
        private bool selected;
        private ETGridLineXYDir direction;
        /// <summary>
        /// Rectangle that HitTest checks; it is persisted as four doubles in X, Y, Width, Height
        /// order.
        /// </summary>
        private ColumnLines.RectangleF bounding_rect_2D;
        private bool userModified; //when someone manually drags, we dont want the column line intersections to be automatically regenerated as the overall spacing might not stay the same or they might conflict

        /// <summary>
        /// Not serialized, and the copy constructor shares the same parent reference instead of
        /// copying it.
        /// </summary>
        private ColumnLines parent;

        /// <summary>
        /// Fields are read in exactly the order Write emits them, so any field added on one side
        /// must be added at the same place on the other; the parent is not part of the stream.
        /// </summary>
        public void Read(System.IO.BinaryReader stream)
        {
            var version = ReadFile.CheckVersion(stream, "ColumnLines", 20160205);

            line.Read(stream);
            perpendicular.Read(stream);
            label = stream.ReadString();
            selected = stream.ReadBoolean();
            // Direction is stored as a single byte and cast straight back to the enum.
            direction = (ETGridLineXYDir)stream.ReadByte();
            var x = stream.ReadDouble();
            var y = stream.ReadDouble();
            var width = stream.ReadDouble();
            var height = stream.ReadDouble();
            bounding_rect_2D = new ColumnLines.RectangleF(x, y, width, height);
            userModified = stream.ReadBoolean();

            // The version value returned above is checked against the trailing copy written by
            // Write, which catches a read that consumed too many or too few bytes.
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public void Write(System.IO.BinaryWriter stream)
        {
            // The same version number is written at the start and again at the end, bracketing the
            // payload.
            stream.Write(20160205);
            line.Write(stream);
            perpendicular.Write(stream);
            stream.Write(label);
            stream.Write(selected);
            stream.Write((byte)direction);
            stream.Write(bounding_rect_2D.X);
            stream.Write(bounding_rect_2D.Y);
            stream.Write(bounding_rect_2D.Width);
            stream.Write(bounding_rect_2D.Height);
            stream.Write(userModified);
            stream.Write(20160205);
        }

        #region methods

        /// <summary>
        /// Builds an axis-aligned line from start with the given length along +X or +Y and sets the
        /// matching perpendicular; selected, userModified and the hit rectangle keep their
        /// defaults.
        /// </summary>
        public ColumnLineXY(Core.Geometry.Point3D start, double length, ETGridLineXYDir _direction, string _label, ColumnLines _parent)
        {
            direction = _direction;
            if (direction == ETGridLineXYDir.X)
            {
                line = new Core.Geometry.Line3D(new Core.Geometry.Vector3D(1, 0, 0), start, length);
                perpendicular = new Core.Geometry.Vector3D(0, 1, 0);
            }
            else
            {
                line = new Core.Geometry.Line3D(new Core.Geometry.Vector3D(0, 1, 0), start, length);
                perpendicular = new Core.Geometry.Vector3D(1, 0, 0);
            }

            label = _label;
            parent = _parent;
        }

        public ColumnLineXY clone()
        {
            return new ColumnLineXY(this);
        }

        /// <summary>
        /// Fields keep their initializer values until Read or the setters replace them.
        /// </summary>
        public ColumnLineXY(ColumnLines _parent)
        {
            parent = _parent;
        }

        /// <summary>
        /// Line, perpendicular and rectangle are copied into new objects, so editing the clone's
        /// geometry leaves the source alone; only the parent is shared.
        /// </summary>
        public ColumnLineXY(ColumnLineXY _copy)
        {
            line = new Core.Geometry.Line3D(_copy.line);
            perpendicular = new Core.Geometry.Vector3D(_copy.perpendicular);
            label = _copy.label;
            selected = _copy.selected;
            direction = _copy.direction;
            bounding_rect_2D = new ColumnLines.RectangleF(_copy.bounding_rect_2D);
            userModified = _copy.userModified;
            parent = _copy.parent;
        }

        #endregion methods

        #region getterSetter

        [System.ComponentModel.Browsable(false)]
        public IPoint3D StartPos
        {
            get
            {
                return line.StartPoint;
            }
            set
            {
                // Rejects a start that coincides with the current end, which would make a
                // zero-length line.
                Debugging.AssertCondition(!value.DistanceTo(line.EndPoint).IsZero(), "bad Length");
                line.StartPoint = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public IPoint3D EndPos
        {
            get
            {
                return line.EndPoint;
            }
            set
            {
                Debugging.AssertCondition(!value.DistanceTo(line.StartPoint).IsZero(), "bad length");
                line.EndPoint = value;
            }
        }

        /// <summary>
        /// The coordinate the line sits at: for an X line from (0,5) to (10,5) this is 5, and for a
        /// Y line it is its X.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double Location
        {
            get
            {
                if (direction == ETGridLineXYDir.X)
                    return StartPos.Y;
                else
                    return StartPos.X;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Core.Geometry.Vector3D Perpendicular
        {
            get
            {
                // The getter rebuilds the vector from the current direction and stores it, so the
                // field follows any later Direction change.
                if (direction == ETGridLineXYDir.X)
                    perpendicular = new Core.Geometry.Vector3D(0, 1, 0);
                else
                    perpendicular = new Core.Geometry.Vector3D(1, 0, 0);
                return perpendicular;
            }
            set
            {
                // Only a zero-length vector is rejected.
                Debugging.AssertCondition(!value.Length.IsZero(), "bad length");
                perpendicular = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public ETGridLineXYDir Direction
        {
            get
            {
                return direction;
            }
            // Changes only the enum; the line's geometry is not rotated to match.
            set
            {
                direction = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Core.Geometry.Line3D Line { get { return line; } }

        [System.ComponentModel.Browsable(false)]
        public bool UserModified
        {
            get
            {
                return userModified;
            }
            set
            {
                userModified = value;
            }
        }

        #endregion getterSetter

        #region stuffForUI

        /// <summary>
        /// The line is rebuilt at z = 0, keeping its fixed coordinate and spanning the box on the
        /// other axis; an X line at Y = 5 with StretchTo(0, 0, 20, 30) becomes (0,5,0) to (20,5,0).
        /// </summary>
        public void StretchTo(double _xmin, double _ymin, double _xmax, double _ymax)
        {
            //whether hirizontal or vertical, they all go from space bounding box collumn to column
            if (direction == ETGridLineXYDir.X)
            {
                Core.Geometry.Point3D start1 = new Core.Geometry.Point3D(_xmin, StartPos.Y, 0);
                Core.Geometry.Point3D end1 = new Core.Geometry.Point3D(_xmax, StartPos.Y, 0);
                line = new Core.Geometry.Line3D(start1, end1);
            }
            else
            {
                Core.Geometry.Point3D start2 = new Core.Geometry.Point3D(StartPos.X, _ymin, 0);
                Core.Geometry.Point3D end2 = new Core.Geometry.Point3D(StartPos.X, _ymax, 0);
                line = new Core.Geometry.Line3D(start2, end2);
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                // Null or whitespace input is ignored and the old label stays; other input is
                // trimmed, so " A1 " becomes "A1".
                if (!string.IsNullOrWhiteSpace(value))
                    label = value.Trim();
            }
        }

        public double X
        {
            get
            {
                return line.StartPoint.X;
            }
        }

        public double Y
        {
            get
            {
                return line.StartPoint.Y;
            }
        }

        /// <summary>
        /// Checks only the stored 2D rectangle, not the line geometry.
        /// </summary>
        public bool HitTest(ColumnLines.Point pt)
        {
            return bounding_rect_2D.Contains(pt);
        }

        /// <summary>
        /// Returns the first problem message found, or null when there are none. The line itself is
        /// skipped by reference. Labels are compared with exact string equality. Position clashes
        /// count only between lines of the same direction, so an X line and a Y line may share a
        /// coordinate value.
        /// </summary>
        public string IsValid(IEnumerable<ColumnLineXY> lines)
        {
            foreach (ColumnLineXY other in lines)
            {
                if (other == this)
                {
                    continue;
                }

                if (other.Label == label)
                {
                    return "Column line names must be unique.";
                }

                if (other.Direction == Direction)
                {
                    if (Direction == ETGridLineXYDir.X)
                    {
                        if (DoubleUtility.Equals(Y, other.Y))
                        {
                            return "Column line positions must be unique.";
                        }
                    }
                    else
                    {
                        if (DoubleUtility.Equals(X, other.X))
                        {
                            return "Column line positions must be unique.";
                        }
                    }
                }
            }

            return null;
        }

        #endregion stuffForUI
    }
}
