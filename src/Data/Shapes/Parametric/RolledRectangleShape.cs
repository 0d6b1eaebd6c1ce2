/*
 * Models a rectangle centred on the origin whose four corners are rounded by one radius. Depth,
 * width and radius are the only stored state. Each change goes through SetupShape, which asks the
 * static Outline for the boundary and then CalculateProperties for the section values. Write and
 * Read frame the three doubles with a version stamp, and ValidateDimensions holds the radius below
 * half of each side.
 */
using System;
using System.IO;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IEnumerable = System.Collections.IEnumerable;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Interfaces;
using System.ComponentModel;

namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Rolled Rectangle")]
    [Category("Rolled Parametric")]
    [ShapeImage("RolledRectangleShape.png", "RolledRectangleShape.png")]
    public class RolledRectangleShape : BaseParametricShape
    {
        private double mDepth;
        private double mWidth;
        private double mRadius;

        /// <summary>
        /// Stores the dimensions and builds the shape without checking them first.
        /// </summary>
        public RolledRectangleShape(double depth, double width, double radius) :
            base("Rolled Rectangle")
        {
            mDepth = depth;
            mWidth = width;
            mRadius = radius;
            SetupShape();
        }

        /// <summary>
        /// Copies the three dimensions and rebuilds, rather than copying derived data.
        /// </summary>
        public RolledRectangleShape(RolledRectangleShape toCopy) :
            base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mRadius = toCopy.mRadius;
            SetupShape();
        }

        /// <summary>
        /// Default: 8 deep, 4 wide, corner radius 0.5.
        /// </summary>
        public RolledRectangleShape()
            : base("Rolled Rectangle")
        {
            mDepth = 8;
            mWidth = 4;
            mRadius = 0.5;
            SetupShape();
        }

        /// <summary>
        /// Hands the constructor to the base TryConstruct as a factory.
        /// </summary>
        public static Return<RolledRectangleShape> TryConstruct(double depth, double width, double radius)
        {
            return TryConstruct(() => new RolledRectangleShape(depth, width, radius));
        }

        public override BaseParametricShape Clone()
        {
            return new RolledRectangleShape(this);
        }

        /// <summary>
        /// Shows depth then width in the small length unit. The radius is not part of the name.
        /// </summary>
        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2}", Name, 
                    Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, 
                    mDepth, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT), 
                    Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, 
                    mWidth, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT));
            }
        }

        /// <summary>
        /// Each setter rebuilds at once with SetupShape(false).
        /// </summary>
        public override double Depth
        {
            get { return mDepth; }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        public override double Width
        {
            get { return mWidth; }
            set
            {
                mWidth = value;
                SetupShape(false);
            }
        }

        [DisplayName("Radius, r")]
        [Category("Dimensions")]
        [Description("Radius of the corner fillets, length units.")]
        [Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
        public double Radius
        {
            get { return mRadius; }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Returns the first failed rule's message, or null when the dimensions pass.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension) return "Rectangle depth must be positive.";
            if (mWidth <= minDimension) return "Rectangle width must be positive.";
            if (mRadius <= minDimension) return "Corner Radius must be positive.";
            // Both width and depth limit the radius so the corners fit; with width 4 the radius
            // must be below (4 - minDimension) / 2.
            if (mRadius >= (mWidth - minDimension) / 2) return "Corner radius must be less than half the rectangle width.";
            // With the default depth of 8, the radius must be below (8 - minDimension) / 2.
            if (mRadius >= (mDepth - minDimension) / 2) return "Corner radius must be less than half the rectangle depth.";
            return null;
        }

        protected override void SetupShapeOutline()
        {
            // A single outer boundary with no second outline and no hole, taken from the static
            // builder using the current property values.
            mOutline2 = mHole = null;
            mOutline = Outline(Depth, Width, Radius);
        }

        /// <summary>
        /// Public and static, so the same boundary can be produced without creating a shape.
        /// </summary>
        public static List<Arc2D> Outline(double d, double w, double r)
        {
            double x = w / 2;
            double y = d / 2;
            List<Arc2D> list = new List<Arc2D>();
            // A zero radius (within DoubleUtility.IsZero) gives a plain rectangle instead of
            // degenerate arcs.
            if (DoubleUtility.IsZero(r))
            {
                AddRectangle(-x, x, -y, y, false, list);
            }
            else
            {
                // Each corner has two tangent points and a centre r in from both sides. For d = 8,
                // w = 4, r = 0.5: p0 = (-1.5, -4), p1 = (1.5, -4), centre p2 = (1.5, -3.5), p3 =
                // (2, -3.5), p4 = (2, 3.5), centre p5 = (1.5, 3.5), p6 = (1.5, 4), p7 = (-1.5, 4).
                double x1 = -x + r, y1 = -y;
                double x2 = x - r, y2 = y1;
                double x3 = x2, y3 = y1 + r;
                double x4 = x, y4 = y3;
                double x5 = x4, y5 = y - r;
                double x6 = x2, y6 = y5;
                double x7 = x6, y7 = y;
                double x8 = -x7, y8 = y;
                double x9 = x8, y9 = y6;
                double x10 = -x, y10 = y5;
                double x11 = x10, y11 = y3;
                double x12 = x9, y12 = y3;

                Point3D[] p = new Point3D[]
                {
                    new Point3D(x1, y1), new Point3D(x2, y2),
                    new Point3D(x3, y3), new Point3D(x4, y4),
                    new Point3D(x5, y5), new Point3D(x6, y6),
                    new Point3D(x7, y7), new Point3D(x8, y8),
                    new Point3D(x9, y9), new Point3D(x10, y10),
                    new Point3D(x11, y11), new Point3D(x12, y12),
                };

                // Straight sides alternate with quarter arcs (start, end, centre), all
                // counterclockwise. The last arc ends at p0, which closes the loop.
                AddStraightEdge(p[0], p[1], list, false);
                AddCurvedEdge(p[1], p[3], p[2], Sweep.CounterClockwise, list, false);
                AddStraightEdge(p[3], p[4], list, false);
                AddCurvedEdge(p[4], p[6], p[5], Sweep.CounterClockwise, list, false);
                AddStraightEdge(p[6], p[7], list, false);
                AddCurvedEdge(p[7], p[9], p[8], Sweep.CounterClockwise, list, false);
                AddStraightEdge(p[9], p[10], list, false);
                AddCurvedEdge(p[10], p[0], p[11], Sweep.CounterClockwise, list, false);
            }
            return list;
        }

        protected override void CalculateProperties()
        {
            // The calculator runs first. Its area is then replaced with the closed-form value, and
            // the shear centre is set to the origin because the section is symmetric about both
            // axes.
            CalculatePropertiesUsingShapeCalculator();
            // A square r by r minus its quarter circle covers r²(1 - π/4). With r = 0.5 that is
            // about 0.0537, so the default area is 32 - 0.2146 ≈ 31.785.
            const double k = 1 - System.Math.PI / 4;
            double A1 = mRadius * mRadius * k;
            mArea = mDepth * mWidth - 4 * A1;
            mShearCenterX = mShearCenterY = 0;
        }

        /// <summary>
        /// The version stamp is written before and after the base data and the three doubles. Read
        /// expects both copies.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            const int version = 20140923;
            stream.Write(version);

            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mRadius);

            stream.Write(version);
        }

        /// <summary>
        /// Reads in the order Write used, with the stamp checked on both sides, then rebuilds the
        /// outline and properties from the loaded dimensions.
        /// </summary>
        public override void Read(BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "RolledRectangleShape", 20140923);

            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mRadius = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);
            SetupShape();
        }

        /// <summary>
        /// Matches only another RolledRectangleShape that passes the base comparison and has the
        /// same depth, width and radius under DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape)) return false;
            if (!(shape is RolledRectangleShape)) return false;
            RolledRectangleShape shp = (RolledRectangleShape)shape;
            if (!DoubleUtility.Equals(mDepth, shp.mDepth)) return false;
            if (!DoubleUtility.Equals(mWidth, shp.Width)) return false;
            if (!DoubleUtility.Equals(mRadius, shp.mRadius)) return false;
            return true;
        }
    }
}
