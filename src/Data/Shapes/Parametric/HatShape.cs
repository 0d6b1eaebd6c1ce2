/*
 * Models a hat section: a web, two flanges running from it across the width, and two lips at the
 * flange ends that point away from each other along the depth, all of one thickness.
 * SetupShapeOutline traces it as a single twelve-edge loop. The loop is placed so the depth is
 * centred on y = 0 and the strip-area centroid sits on x = 0. Properties come from the shape
 * calculator, but a thin-strip torsion estimate is passed to SetCalculatedJ, and JWarning flags
 * dimensions outside that estimate's slenderness assumption. Each setter rebuilds via
 * SetupShape(false), and serialization keeps the four dimensions between two integer markers.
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
    [System.ComponentModel.Category("Simple Parametric")]
    [System.ComponentModel.DisplayName("Hat")]
    [ShapeImage("HatShape.png", "HatShape.png")]
    public class HatShape : BaseParametricShape
    {
        private double mDepth;
        private double mWidth;
        /// <summary>
        /// Full length of each lip along y, including the flange thickness it overlaps. mDepth - 2
        /// * mLip is the clear opening between the flanges' inner faces.
        /// </summary>
        private double mLip;
        private double mThickness;
        

        public HatShape(double depth, double width, double lip, double thickness) : base("Hat")
        {
            mDepth = depth;
            mWidth = width;
            mLip = lip;
            mThickness = thickness;
            SetupShape(true);
        }
        public HatShape(HatShape toCopy) : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mLip = toCopy.mLip;
            mThickness = toCopy.mThickness;
            SetupShape(true);
        }






        /// <summary>
        /// Create a default HAT Shape
        /// </summary>
        public HatShape() : base("Hat")
        {
            mDepth = 8.0;
            mWidth = 8.0;
            mLip = 2.0;
            mThickness = 0.375;
            SetupShape(true);
        }


        /// <summary>
        /// Create a new shape with given dimensions.
        /// </summary>
        /// <returns></returns>
        public static IXRARIX.Core.Utility.Return<HatShape> TryConstruct(double depth, double width, double lip, double thickness)
        {
            return BaseParametricShape.TryConstruct(() => new HatShape(depth, width, lip, thickness));
        }
        


        public override BaseParametricShape Clone()
        {
            return new HatShape(this);
        }

        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2} x {3} x {4}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mLip, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
                    );
            }
        }
        
        public override double Depth
        {
            get
            {
                return mDepth;
            }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        public override double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
                SetupShape(false);
            }
        }






        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [System.ComponentModel.DisplayName("Lip")]
        [System.ComponentModel.Description("Length of a vertical extension in the y direction, length units.")]
        [System.ComponentModel.Category("Dimensions")]
        public double Lip
        {
            get
            {
                return mLip;
            }
            set
            {
                mLip = value;
                SetupShape(false);
            }
        }

        [System.ComponentModel.DisplayName("Thickness, t")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [System.ComponentModel.Description("Thickness for the entire hat cross-section, length units.")]
        [System.ComponentModel.Category("Dimensions")]
        public double Thickness
        {
            get
            {
                return mThickness;
            }
            set
            {
                mThickness = value;
                SetupShape(false);
            }
        }
        

        public override string ValidateDimensions()
        {

            // Checks run in order and return the first failing message, or null when every check
            // passes.
            if( mDepth <= minDimension)
            {
                return "Depth must be positive";
            }

            if (mWidth <= minDimension)
            {
                return "Width must be positive";
            }

            if (mThickness <= minDimension)
            {
                return "Thickness must be positive";
            }

            // Depth 8 with lip 2 gives an opening of 4, while lip 4 would give 0 and fail.
            if (mDepth - 2 * mLip <= minDimension)
            {
                return "Opening dimension must be positive";
            }

            // A shorter lip would end at y1, above the flange's outer face y6, so the outline
            // would fold back over itself.
            if (mLip < mThickness)
            {
                return "Lip dimension must be greater than the thickness";
            }

            // The flange strip beyond the lip, h = w - t, needs w of at least 2t for this rule.
            if( mWidth / 2 < mThickness)
            {
                return "Width must be greater than 2x thickness.";
            }


            return null;

        }


        //  Symmetric about horizontal, Z-axis, leg centerlines
        protected override void SetupShapeOutline()
        {
            mOutline2 = null; mHole = null;

            // c is the clear opening between the flanges, and l is the full lip length.
            double w = Width, d = Depth, t = Thickness, c = mDepth - 2.0 * mLip, l = Lip;
            double h = w - t;
            // x is the centroid's distance from the lip-side face, found as a strip-area-weighted
            // mean. The strips are two lips (t*l at t/2), two flanges (h*t at t + h/2) and the web
            // (c*t at w - t/2). The defaults (d 8, w 8, l 2, t 0.375) give c 4, h 7.625 and x ≈
            // 35.947 / 8.71875 ≈ 4.123.
            double x = (2*t*l*t/2.0 + 2*h*t*(t+h/2.0) + c*t*(w-t/2.0))/(2.0*t*l+2*h*t+c*t);
            // Putting the lip face at x2 = x places the centroid on x = 0. With the defaults, x1 ≈
            // 3.748, x3 ≈ -3.502 and x5 ≈ -3.877.
            double x1 = x - t;
            double y1 = -d / 2;
            double x2 = x;
            double y2 = -d / 2 + l;

            double x3 = x - w+t;
            double y3 = d / 2 - l;
            double y4 = d / 2;

            double y5 = d / 2 - l + t;
            double x5 = x - w;
            double y6 = -d / 2 + l - t;




            // The loop starts at the bottom lip end, goes up the lip's outer face, in along the
            // bottom flange's inner face to the web, and up the web. It then goes out along the
            // top flange to the top lip and returns along the outer faces y5 and y6.
            AddStraightEdge(x1, y1, x2, y1, mOutline);
            AddStraightEdge(x2, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y2, mOutline);
            AddStraightEdge(x3, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x2, y3, mOutline);
            AddStraightEdge(x2, y3, x2, y4, mOutline);
            AddStraightEdge(x2, y4, x1, y4, mOutline);
            AddStraightEdge(x1, y4, x1, y5, mOutline);
            AddStraightEdge(x1, y5, x5, y5, mOutline);
            AddStraightEdge(x5, y5, x5, y6, mOutline);
            AddStraightEdge(x5, y6, x1, y6, mOutline);
            AddStraightEdge(x1, y6, x1, y1, mOutline);
        }


        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
            // The torsion constant uses the thin-rectangle estimate (1/3 - 0.21 t/b) b t^3. It
            // counts one strip of length depth and two strips of length width.
            double j = (1.0 / 3.0 - 0.21 * mThickness / mDepth) * mDepth * Math.Pow(mThickness, 3) +
                2.0 * (1.0 / 3.0 - 0.21 * mThickness / mWidth) * mWidth * Math.Pow(mThickness, 3);
                
            // For the defaults, each strip term is about (0.3333 - 0.0098) * 8 * 0.0527 ≈ 0.1365,
            // so SetCalculatedJ receives j ≈ 0.409.
            SetCalculatedJ(j);




        }


        protected override string JWarning()
        {
            // Returns the message when either ratio is below 5, and null otherwise. The defaults
            // give 8 / 0.375 ≈ 21.3 for both ratios, while width 8 with thickness 2 gives 4 and
            // warns.
            double b_t = mWidth / mThickness, h_t = mDepth / mThickness;
            if( b_t < 5.0 || h_t < 5.0)
            {
                return "J calculation assumes (width / thickness) and (depth / thickness) >= 5.0";
            }
            return null;
        }

        #region File IO

        /// <summary>
        /// Write this shape to a binary stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(BinaryWriter stream)
        {
            // Integer markers surround the four dimensions. Their order here must match Read.
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mLip);
            stream.Write(mThickness);

            stream.Write(20140923);
        }

        /// <summary>
        /// Read this shape from a binary stream written out from a previous save.
        /// </summary>
        /// <param name="stream"></param>
        public override void Read(BinaryReader stream)
        {
            // The type label and marker value pair this method with the leading marker that Write
            // emits. The count confirms the trailing marker once the fields are read.
            int count = ReadFile.CheckVersion(stream, "Hat", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mLip = stream.ReadDouble();
            mThickness = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, count);

            // The fields were set directly, so the outline and properties are rebuilt from the
            // loaded values.
            SetupShape(true);
        }

        #endregion File IO

        /// <summary>
        /// Returns false at the first mismatch: the base comparison, then the type, then depth,
        /// width, lip and thickness through DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
            {
                return false;
            }

            HatShape hs = shape as HatShape;

            if (hs == null)
            {
                return false;
            }

            if (!DoubleUtility.Equals(mDepth, hs.mDepth))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mWidth, hs.mWidth))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mLip, hs.mLip))
            {
                return false;
            }

            if (!DoubleUtility.Equals(mThickness, hs.mThickness))
            {
                return false;
            }

            return true;
        }

    }
}
