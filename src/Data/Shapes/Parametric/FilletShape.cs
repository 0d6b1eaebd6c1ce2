/*
 * Models a fillet section: two perpendicular straight edges of length equal to the radius, joined
 * at their far ends by an arc centred opposite their shared corner. Radius is the only dimension.
 * Depth, Width and Radius all read and write the same field, and each setter rebuilds the shape
 * through SetupShape(false). CalculateProperties lets the shape calculator run, then overwrites
 * the area and both centroidal moments with closed-form values before deriving the principal
 * values. Serialization stores the radius between two integer markers.
 */
using System;
using System.IO;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;


namespace IXRARIX.Data.Shapes.Parametric
{
    [System.ComponentModel.DisplayName("Fillet")]
    [System.ComponentModel.Category("Simple Parametric")]
    [ShapeImage("FilletShape.png", "FilletShape.png")]
    public class FilletShape : BaseParametricShape
    {
        /// <summary>
        /// This is the only dimension, and Depth and Width are aliases for it.
        /// </summary>
        private double mRadius;
        

        public FilletShape(double radius) : base("Fillet")
        {
            mRadius = radius;
            SetupShape(true);
        }
        public FilletShape(FilletShape toCopy) : base(toCopy)
        {
            mRadius = toCopy.mRadius;
            SetupShape(true);
        }






        /// <summary>
        /// Create a default fillet shape
        /// </summary>
        public FilletShape() : base("Fillet")
        {
            mRadius = 4;
            SetupShape(true);
        }


        /// <summary>
        /// Create a new shape with given dimensions.
        /// </summary>
        /// <returns></returns>
        public static IXRARIX.Core.Utility.Return<FilletShape> TryConstruct(double radius)
        {
            return BaseParametricShape.TryConstruct(() => new FilletShape(radius));
        }
        


        public override BaseParametricShape Clone()
        {
            return new FilletShape(this);
        }

        [System.ComponentModel.Category("Derived Dimensions")]
        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1}", Name, Unit.show(ETUnit.LENGTH_SMALL_UNIT, mRadius, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
            }
        }
        
        /// <summary>
        /// Setting Depth also changes Width and Radius, because all three map to mRadius.
        /// </summary>
        public override double Depth
        {
            get
            {
                return mRadius;
            }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }

        [System.ComponentModel.Category("Derived Dimensions")]
        public override double Width
        {
            get
            {
                return mRadius;
            }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }


        [System.ComponentModel.Description("Radius of the fillet arc (same as depth and width!), length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [System.ComponentModel.DisplayName("Radius, r")]
        [System.ComponentModel.Category("Dimensions")]
        public double Radius
        {
            get
            {
                return mRadius;
            }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }
        
        /// <summary>
        /// The only check is that the radius is above minDimension; the message is returned, or
        /// null when it passes.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mRadius <= minDimension)
            {
                return "radius must be positive.";
            }
            else
            {
                return null;
            }
        }


        //  Positive root is +x, +y, Sweep is clockwise
        protected override void SetupShapeOutline()
        {
            // The shape is a single closed loop with no second outline and no hole.
            mOutline2 = null;
            mHole = null;

            // This offset is applied to both axes, so the corner sits at (-lean, -lean). For r = 4
            // it is about 0.8935, which puts the corner near (-0.89, -0.89) and the far ends near
            // 3.11.
            double leanYIntoX = mRadius / 2.5752220392306207 * 0.5752220392306207;

            double x1 = -leanYIntoX;
            double y1 = -leanYIntoX;
            double x2 = -leanYIntoX + mRadius;
            double y2 = mRadius - leanYIntoX;


            // point3 lies opposite the corner, at distance r from both point1 and point2. The arc
            // from point1 to point2 around it therefore bows toward point0.
            Point3D point0 = new Point3D(x1, y1);
            Point3D point1 = new Point3D(x2, y1);
            Point3D point2 = new Point3D(x1, y2);
            Point3D point3 = new Point3D(x2, y2);

            AddStraightEdge(point0, point1, mOutline);
            AddCurvedEdge(point1, point2, point3, Sweep.Clockwise, mOutline);
            // The second straight edge returns to point0, closing the loop as straight edge, arc,
            // straight edge.
            AddStraightEdge(point2, point0, mOutline);
        }


        protected override void CalculateProperties()
        {
            // The calculator runs first, and the assignments below then replace its area and
            // moments. Swapping the order would lose the closed-form values.
            CalculatePropertiesUsingShapeCalculator();

            double r = mRadius;
            double leanYIntoX = mRadius / 2.5752220392306207 * 0.5752220392306207;

            // For r = 4 the area is about 0.2146 * 16 ≈ 3.434.
            mArea = 0.21460183660255172 * r * r;
            mIx = mIy = 0.01825229575318965 * Math.Pow(r, 4) - mArea * leanYIntoX * leanYIntoX;   // about centroid then point0 at leanYIntoX
            // The outline is symmetric about the diagonal through point0, which is why mIx and mIy
            // are set equal. Principal values are derived only after both hold the closed-form
            // numbers.
            CalculatePrincipal();
        }


        #region File IO

        /// <summary>
        /// Write this shape to a binary stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(BinaryWriter stream)
        {
            // Integer markers surround the single radius value. Read checks them through
            // CheckVersion and DoubleCheckVersion.
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mRadius);

            stream.Write(20140923);
        }

        /// <summary>
        /// Read this shape from a binary stream written out from a previous save.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream)
        {
            int count = ReadFile.CheckVersion(stream, "Fillet", 20140923);

            base.Read(stream);

            mRadius = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, count);

            // mRadius was loaded directly, so the outline and properties are rebuilt here.
            SetupShape(true);
        }

        #endregion File IO

        /// <summary>
        /// Returns false at the first mismatch: the base comparison, then the type, then the radius
        /// through DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            FilletShape rs = shape as FilletShape;

            if (rs == null)
            {
                return false;
            }

            if (!DoubleUtility.Equals(mRadius, rs.mRadius))
            {
                return false;
            }

            return true;
        }

    }
}
