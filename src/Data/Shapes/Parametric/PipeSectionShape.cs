/*
 * Models a pipe sector: the ring between inside radius ri and outside radius ri + t, swept
 * counterclockwise from the positive x-axis to the sector angle, in radians, about the origin.
 * Only ri, t and the angle are stored. Outside radius, circumference, chord, depth and width are
 * derived from them, and every constructor and setter calls SetupShape to rebuild. The outline is
 * four edges around the ring segment. Write and Read frame the three doubles, after the base data,
 * with a matching signature at each end.
 */
using System;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Interfaces;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Pipe Sector")]
    [Category("Simple Parametric")]
    [ShapeImage("PipeSectionShape.png", "PipeSectionShape.png")]
    public class PipeSectionShape : BaseParametricShape
    {
        public PipeSectionShape(double ri, double t, double alpha) : 
            base("Pipe Sector")
        {
            mInsideRadius = ri;
            mThickness = t;
            mSectorAngle = alpha;
            SetupShape(true);
        }

        public PipeSectionShape(PipeSectionShape toCopy) : base(toCopy)
        {
            mInsideRadius = toCopy.mInsideRadius;
            mThickness = toCopy.mThickness;
            mSectorAngle = toCopy.mSectorAngle;
            SetupShape(true);
        }

        /// <summary>
        /// Passes the constructor as a delegate to the base helper, which returns the result
        /// wrapped in a Return.
        /// </summary>
        public static Return<PipeSectionShape> TryConstruct(double ri, double t, double alph)
        {
            return BaseParametricShape.TryConstruct<PipeSectionShape>(() => new PipeSectionShape(ri, t, alph));
        }

        public override BaseParametricShape Clone()
        {
            return new PipeSectionShape(this);
        }


        /// <summary>
        /// Default: ri 5, t 0.25, angle π/2 (a quarter ring with outside radius 5.25). The
        /// factory's Activator.CreateInstance relies on this constructor.
        /// </summary>
        public PipeSectionShape() : base("Pipe Sector")
        {
            mInsideRadius = 5;
            mThickness = 0.25;
            mSectorAngle = Math.PI / 2.0;
            SetupShape(true);
        }

        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2} x {3}", Name, Unit.show(ETUnit.LENGTH_SMALL_UNIT, OutsideRadius), 
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness), Unit.show(ETUnit.ANGLE_UNIT, mSectorAngle));
            }
        }

        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        [DisplayName("Outside Radius, ro")]
        [Description("Radius to the extreme edge of the pipe section, length units.")]
        public double OutsideRadius
        {
            get { return mInsideRadius + mThickness; }
            set
            {
                // Thickness is kept and the inside radius moves. With t 0.25, setting 6 gives ri
                // 5.75.
                mInsideRadius = value - mThickness;
                SetupShape(false);
            }
        }

        [Category("Dimensions")]
        [DisplayName("Inside Radius, ri")]
        [Description("Radius to the inside edge of the pipe section, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double InsideRadius
        {
            get { return mInsideRadius; }
            set
            {
                mInsideRadius = value;
                SetupShape(false);
            }
        }

        [Description("Thickness of the pipe section, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Wall Thickness, t")]
        [Category("Dimensions")]
        public double Thickness
        {
            get { return mThickness; }
            set
            {
                mThickness = value;
                SetupShape(false);
            }
        }

        [Description("Angle measured from each end of the pipe section, angle units.")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Sector Angle, alpha")]
        [Category("Dimensions")]
        public double SectorAngle
        {
            get { return mSectorAngle; }
            set
            {
                mSectorAngle = value;
                SetupShape(false);
            }
        }

        [DisplayName("Circumference, s")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        [Description("Outside circumference for the pipe section, length units.")]
        public double Circumference
        {
            // Arc length of the outer edge, angle times ro. Default: π/2 × 5.25 ≈ 8.25.
            get { return mSectorAngle * (mInsideRadius + mThickness); }
        }

        [Description("Chord length from two outside points, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        [DisplayName("Chord, c")]
        public double Chord
        {
            // Straight distance between the two outer arc ends. Default: 2 × 5.25 × sin(π/4) ≈
            // 7.42.
            get { return 2 * (mInsideRadius + mThickness) * Math.Sin(mSectorAngle / 2.0); }
        }

        [ReadOnly(true)]
        public override double Depth
        {
            get
            {
                double ro = mInsideRadius + mThickness;
                double d;
                // Vertical extent by angle band. Below π/2 the top is the outer end at ro·sin α.
                // Up to π the arc passes the top of the circle, so depth is ro. Below 3π/2 it also
                // dips ro·sin(α−π) under the x-axis. Beyond that it spans the full diameter.
                // Example: ro 5.25, α π/6 gives 2.625.
                if (mSectorAngle < Math.PI / 2.0)
                    d = ro * Math.Sin(mSectorAngle);
                else if (mSectorAngle <= Math.PI)
                    d = ro;
                else if (mSectorAngle < 3.0 * Math.PI / 2.0)
                    d = ro * (1 + Math.Sin(mSectorAngle - Math.PI));
                else
                    d = 2.0 * ro;
                return d;
            }
            set
            {
                // Each branch inverts the matching getter branch for ro with t fixed, then
                // subtracts t. Example: α π/6, t 0.25, value 2.625 gives ro 5.25 and ri 5.
                if (mSectorAngle < Math.PI / 2.0)
                    mInsideRadius = value / Math.Sin(mSectorAngle) - mThickness;
                else if (mSectorAngle <= Math.PI)
                    mInsideRadius = value - mThickness;
                else if (mSectorAngle < 3.0 * Math.PI / 2.0)
                    mInsideRadius = value / (1 + Math.Sin(mSectorAngle - Math.PI)) - mThickness;
                else
                    mInsideRadius = value/2.0 - mThickness;
                SetupShape(false);
            }
        }

        [ReadOnly(true)]
        public override double Width
        {
            get
            {
                double ro = mInsideRadius + mThickness;
                double w;
                // Below π/2 the leftmost point is the inner end at ri·cos α, so width is ro −
                // ri·cos α. Below π it is the outer end at ro·cos α. From π on, the arc reaches x
                // = −ro. Default α π/2 falls in the middle band: 5.25 × (1 − 0) = 5.25.
                if (mSectorAngle < Math.PI / 2.0)
                    w = ro - mInsideRadius * Math.Cos(mSectorAngle);
                else if (mSectorAngle < Math.PI)
                    w = ro * (1 - Math.Cos(mSectorAngle));
                else
                    w = 2.0 * ro;
                return w;
            }
            set
            {
                // The first branch solves w = ri + t − ri·cos α for ri. The other two solve their
                // getter branches the same way. At α = π the getter bands agree, since ro(1 − cos
                // π) = 2ro.
                if (mSectorAngle < Math.PI / 2.0)
                    mInsideRadius = (value - mThickness) / (1 - Math.Cos(mSectorAngle));
                else if (mSectorAngle < Math.PI)
                    mInsideRadius = value / (1 - Math.Cos(mSectorAngle)) - mThickness;
                else
                    mInsideRadius = 0.5 * value - mThickness;
                SetupShape(false);
            }
        }

        public override string ValidateDimensions()
        {
            // Returns the first failing message, or null when all pass. Both lengths must exceed
            // minDimension, and the angle must lie strictly between 0 and 2π.
            if (mInsideRadius <= minDimension)
                return "Inside diameter must be a non-zero dimension.";
            if (mThickness <= minDimension)
                return "Thickness must be a non-zero dimension.";
            if (mSectorAngle <= 0.0)
                return "Angle must be a non-zero dimension.";
            if (mSectorAngle >= 2 * Math.PI)
                return "Angle must be less than 360 degress";
            return null;
        }

        protected override void SetupShapeOutline()
        {
            // The sector has one boundary, so the second outline and the hole are set to null and
            // only mOutline gets edges.
            mOutline2 = null;
            mHole = null;
            double ri = mInsideRadius;
            double t = mThickness;
            double ro = mInsideRadius + t;
            double alpha = mSectorAngle;
            double xo = ro * Math.Cos(alpha);
            double yo = ro * Math.Sin(alpha);
            double xi = ri * Math.Cos(alpha);
            double yi = ri * Math.Sin(alpha);

            // p00 is the arc centre. p10 and p20 are the inner and outer ends on the x-axis. p30
            // and p21 are the outer and inner ends at the sector angle.
            Point3D p00 = new Point3D(0, 0);
            Point3D p10 = new Point3D(ri, 0);
            Point3D p20 = new Point3D(ro, 0);
            Point3D p30 = new Point3D(xo, yo);
            Point3D p21 = new Point3D(xi, yi);

            // The loop runs out along the x-axis, counterclockwise along the outer arc, back along
            // the end radius, then clockwise along the inner arc to the start, closing the
            // outline.
            AddStraightEdge(p10, p20, mOutline);
            AddCurvedEdge(p20, p30, p00, Sweep.CounterClockwise, mOutline);
            AddStraightEdge(p30, p21, mOutline);
            AddCurvedEdge(p21, p10, p00, Sweep.Clockwise, mOutline);
        }

        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
        }

        public override void Write(BinaryWriter stream)
        {
            // The same signature is written before and after the fields. Read must consume base
            // data and the three doubles in exactly this order.
            stream.Write(20140923); //signature
            base.Write(stream);
            stream.Write(mInsideRadius);
            stream.Write(mThickness);
            stream.Write(mSectorAngle);
            stream.Write(20140923); //signature
        }

        public override void Read(BinaryReader stream)
        {
            // The returned key is checked again against the trailing signature once the fields are
            // read.
            int key = ReadFile.CheckVersion(stream, "Pipe Sector", 20140923);

            base.Read(stream);
            mInsideRadius = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mSectorAngle = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, key);

            // Rebuilds the outline and properties from the freshly loaded dimensions.
            SetupShape(true);
        }

        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape)) return false;
            PipeSectionShape other = shape as PipeSectionShape;
            if (other == null) return false;
            // The base comparison runs first. The three dimensions are then compared through
            // DoubleUtility.Equals rather than with ==.
            if (!DoubleUtility.Equals(mInsideRadius, other.mInsideRadius)) return false;
            if (!DoubleUtility.Equals(mThickness, other.mThickness)) return false;
            if (!DoubleUtility.Equals(mSectorAngle, other.mSectorAngle)) return false;
            return true;
        }

        double mInsideRadius;
        double mThickness;
        double mSectorAngle;
    }
}
