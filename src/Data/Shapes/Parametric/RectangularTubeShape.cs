/*
 * Models a hollow rectangular section from an outer depth, an outer width and one wall thickness,
 * centred on the origin. Constructors and each dimension setter store the values and call
 * SetupShape. SetupShapeOutline draws an outer rectangle and an inset hole. CalculateProperties
 * takes section properties from the shape calculator and torsion from TubeCalculator. Names
 * round-trip through ParametricFromName as depth, width and thickness, and Write and Read keep the
 * three values between matching version markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;


namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Rectangular Tube")]
    [Category("Simple Parametric")]
	[ShapeImage("RectangularTubeShape.png", "RectangularTubeShape.png")]
    public class RectangularTubeShape : BaseParametricShape, IRectangularTube, ICrossSectionProperties, IAnalysisBlob
	{
		double mDepth;
		double mWidth;
		double mThickness;

		#region construction

        public RectangularTubeShape(double d, double w, double t)
			: base("Rectangular Tube")
		{
			mDepth = d;
			mWidth = w;
			mThickness = t;

			SetupShape(true);
		}

		public RectangularTubeShape(RectangularTubeShape toCopy)
			: base(toCopy)
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;

			SetupShape(true);
		}

        public RectangularTubeShape()
            : base("Rectangular Tube")
        {
            mDepth = 7.0;
            mWidth = 5.0;
            mThickness = 0.1875;
            SetupShape(true);
        }

        public static Return<RectangularTubeShape> TryConstruct(double d, double w, double t)
        {
            return TryConstruct(() => new RectangularTubeShape(d, w, t));
        }

		public override BaseParametricShape Clone()
		{
			return new RectangularTubeShape(this);
		}

		#endregion // construction

        /// <summary>
        /// Return a string that can be displayed in the UI to represent the details of the shape.
        /// </summary>
		public override string DetailedName
		{
			get
			{
                // Writes depth, width and thickness in the same order that NameFormat lists and
                // BuildFromName passes to TryConstruct.
                return ParametricFromName.DetailedName(Name, mDepth, mWidth, mThickness);
			}
		}

		/// <summary>
		/// create a rectangular tube from a string that was created by RectangularTubeShape.DetailedName
		/// </summary>
		/// <param name="detailedName"></param>
		/// <returns></returns>
		public static RectangularTubeShape BuildFromName(string detailedName)
		{
			return ParametricFromName.Parse<RectangularTubeShape>("Rectangular Tube", detailedName, TryConstruct);
		}

		public static string NameFormat
		{
			get
			{
				return ParametricFromName.NameFormat(typeof(RectangularTubeShape), "Depth", "Width", "Thickness");
			}
		}

        #region ICrossSectionProperties properties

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

        #endregion // ICrossSectionProperties properties

        public double Thickness
        {
            get { return mThickness; }
            set
            {
                mThickness = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// B/t, unitless.<br/>
        ///  Not changeable.  Calculated from Width and Thickness.<br/>
        /// </summary>
        public double B_t
        {
            // Width less both walls, divided by thickness; for the defaults (5 - 0.375) / 0.1875 ≈
            // 24.67.
            get { return (mWidth - 2.0 * mThickness) / mThickness; }
        }

        /// <summary>
        /// H/t, unitless.<br/>
        ///  Not changeable.  Calculated from Depth and Thickness.<br/>
        /// </summary>
        public double Ht_t
        {
            // Depth less both walls, divided by thickness; for the defaults (7 - 0.375) / 0.1875 ≈
            // 35.33.
            get { return (mDepth - 2.0 * mThickness) / mThickness; }
        }

        /// <summary>
        /// Torsional constant C, length^3 units<br/>
        ///  Not changeable.  Calculated from Depth and Width and Thickness.<br/>
        /// </summary>
        public double C
        {
            // For the defaults, 2 * 0.1875 * 4.8125 * 6.8125 ≈ 12.294, less 4.5 * 0.1875^3 *
            // 0.8584... ≈ 0.025, giving about 12.27.
            get { return 2.0 * mThickness * ((mWidth - mThickness) * (mDepth - mThickness)) - 4.5 * Math.Pow(mThickness, 3) * 0.8584073464102069; }
        }

        public override string ValidateDimensions()
        {
            // Checked in order and the first failure is returned. Thickness must exceed
            // minDimension, and each outer dimension must exceed twice the thickness plus
            // minDimension so an opening remains; the defaults 7 and 5 both clear 0.375.
            if (mThickness <= minDimension)
                return "Thickness must be positive";
            if (mDepth <= 2*mThickness+minDimension)
                return "Depth must be greater than twice the thickness";
            if (mWidth <= 2*mThickness + minDimension)
                return "Width must be greater than twice the thickness";
            return null;

        }

        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            // The hole list is created fresh each time because the inner rectangle is added to it
            // below.
            mHole = new List<Arc2D>();

            double x1 = -Width / 2;
            double x4 = Width / 2;
            double y1 = -Depth / 2;
            double y4 = Depth / 2;

            AddRectangle(x1, x4, y1, y4, false, mOutline);

            // The hole is inset by the thickness on every side; for the defaults the outer
            // rectangle spans x ±2.5, y ±3.5 and the hole x ±2.3125, y ±3.3125.
            double x2 = x1 + Thickness;
            double x3 = x4 - Thickness;
            double y2 = y1 + Thickness;
            double y3 = y4 - Thickness;

            // The hole call passes true for the flag that the outline call passes false.
            AddRectangle(x2, x3, y2, y3, true, mHole);
        }

        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
            // The shear centre is set to the origin after the calculator call, so these values are
            // the ones kept.
            mShearCenterX = mShearCenterY = 0.0;

            // J comes from TubeCalculator using the three dimensions, with both trailing arguments
            // zero.
            SetCalculatedJ(
                TubeCalculator.J(mDepth, mWidth, mThickness, 0, 0)
                );
        }

        /// <summary>
        /// Takes the torsion warning from TubeCalculator for the same three dimensions used for J.
        /// </summary>
        protected override string JWarning()
        {
            return TubeCalculator.DimensionWarning(mDepth, mWidth, mThickness);
        }

        #region Load and save stuff

        /// <summary>
        /// Layout is marker, base data, depth, width, thickness and the marker again; Read must
        /// mirror this order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mThickness);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker under the name RectangularTubeShape, reads fields in
            // Write's order, checks the trailing marker, then rebuilds.
            int version = stream.CheckVersion("RectangularTubeShape", 20140923);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();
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
            // Compares the base data, then the type, then each of the three dimensions with
            // DoubleUtility.Equals, and returns false at the first mismatch.
            if (!base.IsSameShape(shape))
                return false;

            RectangularTubeShape r = shape as RectangularTubeShape;
            if (r == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, r.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, r.Width))
                return false;
            if (!DoubleUtility.Equals(mThickness, r.mThickness))
                return false;

            return true;
        }

        #endregion // Load and save stuff
	}
}
