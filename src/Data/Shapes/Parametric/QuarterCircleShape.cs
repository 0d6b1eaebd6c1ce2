/*
 * Models a quarter-disc section defined by one radius and placed so that its centroid sits at the
 * origin. Depth, Width and Radius all read and write that same radius, and each setter calls
 * SetupShape. SetupShapeOutline traces two straight edges and an arc. CalculateProperties takes
 * the shape calculator's results, then overwrites area, Ix, Iy and Ixy with closed forms. Write
 * and Read keep the radius between matching version markers.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Quarter Circle")]
	[ShapeImage("QuarterCircleShape.png", "QuarterCircleShape.png")]
    [Category("Simple Parametric")]
    public class QuarterCircleShape : BaseParametricShape
	{
		double mRadius;

		#region construction

        public QuarterCircleShape(double radius)
            : base("Quarter Circle")
		{
			mRadius = radius;

            SetupShape(true);
		}

		public QuarterCircleShape(QuarterCircleShape toCopy)
			: base(toCopy)
		{
			mRadius = toCopy.mRadius;

            SetupShape(true);
		}

        public QuarterCircleShape()
            : base("Quarter Circle")
        {
            mRadius = 5.0;

            SetupShape(true);
        }

        public static Return<QuarterCircleShape> TryConstruct(double radius)
        {
            return TryConstruct(() => new QuarterCircleShape(radius));
        }

		public override BaseParametricShape Clone()
		{
			return new QuarterCircleShape(this);
		}

		#endregion // construction

		/// <summary>
		/// Return a string that can be displayed in the UI to represent the details of the shape.
		/// </summary>
		public override string DetailedName
		{
			get
			{
				// Shows the name followed by the radius, formatted in small length units.
				return string.Format("{0} {1}",
					Name,
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mRadius, ETUnitFormat.NICE_UNIT));
			}
		}

        #region ICrossSectionProperties properties

        [Category("Derived Dimensions")]
        public override double Depth
        {
            // Depth, Width and Radius share mRadius, so setting any one of them resizes the shape
            // in both directions.
            get { return mRadius; }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }

        [Category("Derived Dimensions")]
        public override double Width
        {
            get { return mRadius; }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }

        #endregion // ICrossSectionProperties properties

        #region IQuarterCircle properties

        /// <summary>
        /// Radius of the quarter circle.<br/>
        /// <b>Limits:</b> (0, ...)
        /// </summary>
        [IXRARIX.Core.Utility.Reflection.Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Radius of the quarter circle, length units.")]
        [DisplayName("Radius, r")]
        [Category("Dimensions")]
        public double Radius
        {
            get { return mRadius; }
            set
            {
                mRadius = value;
                SetupShape(false);
            }
        }

        #endregion // IQuarterCircle properties

        /// <summary>
        /// Allow the shape to validate its dimensions and property set, Depth, Width, Diameters, etc:
        /// </summary>
        /// <returns>null if ok, else a string explaining the problem.</returns>
        public override string ValidateDimensions()
        {
            // Only the radius is checked; any value at or below minDimension fails.
            if (mRadius <= minDimension)
                return "Quarter Circle dimensions must be positive.";

            return null;
        }

        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            double a = Radius;
            // A quarter disc's centroid lies 4a/(3π) from each straight edge, and shifting by that
            // amount puts it at the origin; for a = 5, x3 = y3 ≈ 2.122.
            double x3 = (4 * a) / (3 * Math.PI);
            double y3 = (4 * a) / (3 * Math.PI);

            double xLeft = x3 - a;
            double yBottom = -y3;

            double yCorner = yBottom;
            double xTop = x3;
            double yTop = a - y3;

            // For a = 5: p1 ≈ (-2.878, -2.122) is the left end of the bottom edge, p2 ≈ (2.122,
            // -2.122) is the right-angle corner and p3 ≈ (2.122, 2.878) is the top.
            Point3D p1 = new Point3D(xLeft, yBottom);
            Point3D p2 = new Point3D(x3, yCorner);
            Point3D p3 = new Point3D(xTop, yTop);    

            AddStraightEdge(p1, p2, mOutline, false);
            AddStraightEdge(p2, p3, mOutline, false);
            // The arc runs from the top point back to p1 about centre p2, closing the outline
            // after the bottom and vertical edges.
            AddCurvedEdge(p3, p1, p2, Sweep.CounterClockwise, mOutline, false);
		}

		protected override void CalculateProperties()
		{
		    // The calculator runs first so that the lines below replace only area, Ix, Iy and Ixy;
		    // every other property keeps the calculator's value.
		    CalculatePropertiesUsingShapeCalculator();

		    double a = Radius;

		    double x2 = (4 * a) / (3 * Math.PI);
		    double y2 = (4 * a) / (3 * Math.PI);

		    // For a = 5: area = π/4 * 25 ≈ 19.63, and Ix = Iy = n * 625 ≈ 34.30.
		    mArea = (Math.PI / 4) * a * a;
		    const double n = 0.054878480323232864;

		    mIx = mIy = n * Math.Pow(a, 4); 

		    // Parallel-axis transfer: Ixy about the corner is -r^4/8 (the disc lies left of and above
		    // it), plus A*x*y to move it to the centroid.
		    mIxy = -(Math.Pow(a, 4) / 8 - mArea * (x2 * y2));
		}

        #region Load and save stuff

        /// <summary>
        /// Layout is version marker, base data, radius and the marker again; Read follows the same
        /// order and checks the leading marker under the name QuarterCircle.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mRadius);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            int version = stream.CheckVersion("QuarterCircle", 20140923);
            base.Read(stream);
            mRadius = stream.ReadDouble();
            stream.DoubleCheckVersion(version);

            SetupShape(true); // preserve J from the read
        }

        /// <summary>
        /// Return true if your shape is the same shape as the argument, by value.
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
                return false;

            QuarterCircleShape c = shape as QuarterCircleShape;
            if (c == null)
                return false;

            if (!DoubleUtility.Equals(mRadius, c.mRadius))
                return false;

            return true;
        }

        #endregion // Load and save stuff
	}
}
