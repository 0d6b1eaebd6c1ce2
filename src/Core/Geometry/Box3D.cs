/*
 * An axis-aligned box kept as a minimum corner and a maximum corner. It can resize or move around
 * its current center and grow to enclose points, and it can be written to or read from a binary
 * stream. Reset zeroes both corners and sets a flag. That flag makes the next ExpandToInclude snap
 * the box onto the given point rather than stretch it from the origin. Serialization writes an
 * integer marker, both corners, then the marker again, and Read also accepts older streams that
 * lack the trailing marker.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
namespace IXRARIX.Core.Geometry
{
    public class Box3D : IBox3D
    {
        #region IBox3D Members
        public Box3D()
        {
            mMinimum = new Point3D(Point3D.Origin);
            mMaximum = new Point3D(Point3D.Origin);
        }
        /// <summary>
        /// Takes the componentwise minimum and maximum, so the corners can be passed in any order;
        /// for example (3,0,5) and (1,2,4) give minimum (1,0,4) and maximum (3,2,5).
        /// </summary>
        public Box3D(IPoint3D p1, IPoint3D p2)
        {
            mMinimum = new Point3D(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Min(p1.Z, p2.Z));
            mMaximum = new Point3D(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), Math.Max(p1.Z, p2.Z));
            mWasReset = false;
        }

        /// <summary>
        /// The box of the given lengths centered on the point.
        /// </summary>
        public Box3D(IPoint3D center, double xLength, double yLength, double zLength)
            : this(new Point3D(center.X - xLength / 2, center.Y - yLength / 2, center.Z - zLength / 2),
                   new Point3D(center.X + xLength / 2, center.Y + yLength / 2, center.Z + zLength / 2))
        {
        }

        /// <summary>
        /// Builds fresh points and copies coordinates into them, so moving the source box later
        /// leaves this one unchanged; the reset flag is not taken from the source.
        /// </summary>
        public Box3D(IBox3D box)
        {
            mMinimum = new Point3D(Point3D.Origin);
            mMaximum = new Point3D(Point3D.Origin);
            Debugging.AssertObject(box, "box");
            mMinimum.MoveTo(box.MinimumPoint);
            mMaximum.MoveTo(box.MaximumPoint);
        }
        public IPoint3D MinimumPoint
        {
            get { return mMinimum; }
        }
        public IPoint3D MaximumPoint
        {
            get { return mMaximum; }
        }
        /// <summary>
        /// Keeps the X center fixed; a box spanning 0..2 (center 1) given width 4 becomes -1..3,
        /// with Y and Z untouched.
        /// </summary>
        public void SetWidth(double value)
        {
            Debugging.AssertCondition(value >= 0, "Width must be positive");
            var center = this.CenterX();
            mMinimum.X = center - value / 2;
            mMaximum.X = center + value / 2;
        }
        public void SetHeight(double value)
        {
            Debugging.AssertCondition(value >= 0, "Height must be positive");
            var center = this.CenterY();
            mMinimum.Y = center - value / 2;
            mMaximum.Y = center + value / 2;
        }
        public void SetDepth(double value)
        {
            Debugging.AssertCondition(value >= 0, "Depth must be positive");
            var center = this.CenterZ();
            mMinimum.Z = center - value / 2;
            mMaximum.Z = center + value / 2;
        }
        /// <summary>
        /// Shifts both corners by the same offset, so the size is preserved and only the position
        /// changes.
        /// </summary>
        public void SetCenter(IPoint3D value)
        {
            Debugging.AssertObject(value, "value sent to Center");
            var off = value.WithSubtract(this.Center());
            mMinimum.MoveBy(off.X, off.Y, off.Z);
            mMaximum.MoveBy(off.X, off.Y, off.Z);
        }
        /// <summary>
        /// Scales each extent about the current center; factor 2 on an X span of 0..2 gives -1..3.
        /// </summary>
        public void Scale(double factor)
        {
            double dx = (this.Width() * factor) / 2.0;
            double dy = (this.Height() * factor) / 2.0;
            double dz = (this.Depth() * factor) / 2.0;
            IPoint3D center = this.Center();
            mMinimum.X = center.X - dx;
            mMinimum.Y = center.Y - dy;
            mMinimum.Z = center.Z - dz;
            mMaximum.X = center.X + dx;
            mMaximum.Y = center.Y + dy;
            mMaximum.Z = center.Z + dz;
        }
        /// <summary>
        /// Returns true when any coordinate moved. After Reset, the first point becomes both
        /// corners, giving a zero-size box at that point instead of one that also encloses the
        /// origin.
        /// </summary>
        public bool ExpandToInclude(IPoint3D p)
        {
            var changed = false;
            if (mWasReset)
            {
                mMinimum.MoveTo(p);
                mMaximum.MoveTo(p);
                changed = true;
                this.mWasReset = false;
            }
            else
            {
                if (p.X < mMinimum.X)
                {
                    mMinimum.X = p.X;
                    changed = true;
                }
                if (p.Y < mMinimum.Y)
                {
                    mMinimum.Y = p.Y;
                    changed = true;
                }
                if (p.Z < mMinimum.Z)
                {
                    mMinimum.Z = p.Z;
                    changed = true;
                }
                if (p.X > mMaximum.X)
                {
                    mMaximum.X = p.X;
                    changed = true;
                }
                if (p.Y > mMaximum.Y)
                {
                    mMaximum.Y = p.Y;
                    changed = true;
                }
                if (p.Z > mMaximum.Z)
                {
                    mMaximum.Z = p.Z;
                    changed = true;
                }
            }
            return changed;
        }
        /// <summary>
        /// Zeroed corners alone cannot mark emptiness because a zero-size box at the origin is
        /// valid, so the flag records it.
        /// </summary>
        public void Reset()
        {
            mMinimum.X = 0;
            mMinimum.Y = 0;
            mMinimum.Z = 0;
            mMaximum.X = 0;
            mMaximum.Y = 0;
            mMaximum.Z = 0;
            mWasReset = true;
        }
        #endregion
        #region Read and Write
        /// <summary>
        /// The same marker is written before and after the corners so Read can check the framing on
        /// both sides.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(20151117);
            mMinimum.Write(stream);
            mMaximum.Write(stream);
            stream.Write(20151117);
        }
        public void Read(BinaryReader stream)
        {
            // Streams with an older marker carry an extra point before and after the corners,
            // which is read and discarded to stay aligned.
            int version = ReadFile.CheckVersion(stream, "Box3D", 20151117);
            if (version < 20151117)
            {
                var centerLine = new Point3D();
                centerLine.Read(stream);
            }
            mMinimum.Read(stream);
            mMaximum.Read(stream);
            if (version < 20151117)
            {
                var centerLine = new Point3D();
                centerLine.Read(stream);
            }
            // Only newer streams have the trailing marker, so it is checked only for them.
            if (version >= 20151117)
                ReadFile.DoubleCheckVersion(stream, version);
        }
        #endregion
        #region Private Data
        Point3D mMinimum;
        Point3D mMaximum;
        /// <summary>
        /// True only between a Reset call and the next ExpandToInclude.
        /// </summary>
        bool mWasReset = false;
        #endregion
    }
}
