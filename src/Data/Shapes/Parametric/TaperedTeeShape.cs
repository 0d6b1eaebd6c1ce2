/*
 * Models a tee cross-section whose web narrows or widens in a straight line between its free end
 * and the flange, described by five dimensions. The constructors and Read store the dimensions and
 * then call SetupShape(true). Each setter stores one value and calls SetupShape(false).
 * SetupShapeOutline builds an eight-edge polygon centred on its bounding box. CalculateProperties
 * adds torsion, warping and shear-centre values from TeeCalculator after the shape-calculator
 * step. Write and Read persist the same five doubles in the same order between matching version
 * markers, and IsSameShape compares them one by one.
 */
using System;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IShapes = IXRARIX.Data.Shapes;

using System.ComponentModel;
using System.IO;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Tapered Tee")]
    [ShapeImage("TaperedTeeShape.png", "TaperedTeeShape.png")]
    [Category("Simple Parametric")]
    public class TaperedTeeShape : BaseParametricShape, IShapes.ITee  , IAnalysisBlob
    {
        #region private variables

        /// <summary>
        /// Overall depth, from the free end of the web to the top of the flange; the outline spans
        /// y = -mDepth/2 to +mDepth/2.
        /// </summary>
        private double mDepth;
        private double mWidth;
        private double mFlangeThickness;
        /// <summary>
        /// Web thickness where the web meets the flange underside; mWebThicknessBottom is the
        /// thickness at the free end, and WebThickness reports their mean.
        /// </summary>
        private double mWebThicknessTop;
        private double mWebThicknessBottom;

        #endregion

        #region constructors

        /// <summary>
        /// Arguments are depth, width, flange thickness, top web thickness and bottom web
        /// thickness, in that order, and are stored as given before SetupShape(true) runs.
        /// </summary>
        public TaperedTeeShape(double d, double w, double tf, double twt, double twb)
            : base("Tapered Tee")
        {
            mDepth = d;
            mWidth = w;
            mFlangeThickness = tf;
            mWebThicknessTop = twt;
            mWebThicknessBottom = twb;
            SetupShape(true);
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        public TaperedTeeShape(TaperedTeeShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mFlangeThickness = toCopy.mFlangeThickness;
            mWebThicknessTop = toCopy.mWebThicknessTop;
            mWebThicknessBottom = toCopy.mWebThicknessBottom;
            SetupShape(true);
        }

        public TaperedTeeShape()
            : base("Tapered Tee")
        {
            // Default section: depth 9, width 10, flange 1, web 5 at the flange narrowing to 1.5
            // at the bottom.
            mDepth = 9;
            mWidth = 10;
            mFlangeThickness = 1;
            mWebThicknessTop = 5;
            mWebThicknessBottom = 1.5;
            SetupShape(true);
        }
        public static Return<TaperedTeeShape> TryConstruct(double d, double w, double tf, double twt, double twb)
        {
            // The constructor runs inside BaseParametricShape.TryConstruct, so the caller gets a
            // Return<TaperedTeeShape> rather than a bare instance.
            return BaseParametricShape.TryConstruct(() => new TaperedTeeShape(d, w, tf, twt, twb));
        }
        #endregion

        public override BaseParametricShape Clone()
        {
            return new TaperedTeeShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Order is name, depth, mean web thickness, width, flange thickness; with the
                // defaults the web term is (5 + 1.5) / 2 = 3.25.
                return String.Format("{0} {1} x {2} x {3} x {4}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, WebThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mFlangeThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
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
        public double FlangeThickness
        {
            get
            {
                return mFlangeThickness;
            }
            set
            {
                mFlangeThickness = value;
                SetupShape(false);
            }
        }
        public double Kdes
        {
            get
            {
                return mFlangeThickness;
            }
        }
        [Category("Derived Dimensions")]
        public double WebThickness
        {
            get
            {
                // Has no setter, so it changes only through TopWebThickness or BottomWebThickness.
                return (mWebThicknessBottom + mWebThicknessTop) / 2.0;
            }
        }

        [DisplayName("Top Web Thickness, tw1")]
        [Description("Thickness at the top of the web, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double TopWebThickness
        {
            get
            {
                return mWebThicknessTop;
            }
            set
            {
                mWebThicknessTop = value;
                SetupShape(false);
            }
        }
        [DisplayName("Bottom Web Thickness, tw2")]
        [Category("Dimensions")]
        [Description("Thickness at the bottom of the web, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double BottomWebThickness
        {
            get
            {
                return mWebThicknessBottom;
            }
            set
            {
                mWebThicknessBottom = value;
                SetupShape(false);
            }
        }
        public override string ValidateDimensions()
        {
            // Checks run in order and the first failure's message is returned; null means every
            // check passed. With the defaults, depth 9 exceeds flange 1 plus minDimension and
            // width 10 exceeds top web 5 plus minDimension.
            if (mDepth <= minDimension)
                return "Depth must be positive";
            if (mWidth <= minDimension)
                return "Width must be positive";
            if (mFlangeThickness <= minDimension)
                return "Flange Thickness must be positive";
            if (mWebThicknessTop <= minDimension)
                return "Top Web Thickness must be positive";
            if (mWebThicknessBottom <= minDimension)
                return "Bottom Web thickness must be positive";
            if (mDepth <= mFlangeThickness + minDimension)
                return "Depth must be greater than the flange thickness";
            if (mWidth <= mWebThicknessTop + minDimension)
                return "Width must be greater than the web thickness";
            return null;
        }

        protected override void SetupShapeOutline()
        {
            // Only mOutline receives edges here; the second outline and the hole are set to null
            // so the section has neither.
            mOutline2 = null;
            mHole = null;
            // Vertices run counterclockwise from the bottom-left of the web: across the web end,
            // up the right web face, out along the flange underside, round the flange and back
            // down the left face. With the defaults they are (-0.75,-4.5), (0.75,-4.5), (2.5,3.5),
            // (5,3.5), (5,4.5), (-5,4.5), (-5,3.5), (-2.5,3.5).
            double x1 = -mWebThicknessBottom / 2.0;
            double y1 = -mDepth / 2;

            double x2 = mWebThicknessBottom / 2.0;
            double y2 = -mDepth / 2;

            double x3 = mWebThicknessTop / 2.0;
            double y3 = mDepth / 2 - mFlangeThickness;

            double x4 = mWidth / 2.0;
            double y4 = mDepth / 2 - mFlangeThickness;

            // Points 5 to 8 reuse or negate earlier coordinates, which keeps the polygon symmetric
            // about x = 0.
            double x5 = x4;
            double y5 = mDepth / 2;

            double x6 = -x5;
            double y6 = y5;
            
            double x7 = x6;
            double y7 = y4;

            double x8 = -x3;
            double y8 = y3;

            AddStraightEdge(x1, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x4, y4, mOutline);
            AddStraightEdge(x4, y4, x5, y5, mOutline);
            AddStraightEdge(x5, y5, x6, y6, mOutline);
            AddStraightEdge(x6, y6, x7, y7, mOutline);
            AddStraightEdge(x7, y7, x8, y8, mOutline);
            AddStraightEdge(x8, y8, x1, y1, mOutline);
        }
        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
            // The flange thickness fills two arguments and both web thicknesses are passed, so the
            // taper reaches the J calculation; the last argument is 0.
            double J = TeeCalculator.J(mDepth, mWidth, mFlangeThickness, mFlangeThickness, mWebThicknessTop, mWebThicknessBottom, 0);
            SetCalculatedJ(J);

            // Horizontal change of one web face per unit of web height. With the defaults, (5 -
            // 1.5) / 2 / (9 - 1) = 0.21875, which is above 0.05, so the Cw step below is skipped.
            double slopeOfWeb = (mWebThicknessTop - mWebThicknessBottom) / 2 / (mDepth - mFlangeThickness);
            // The tee warping formula is applied only when the magnitude of the slope is 0.05 or
            // less, using the bottom web thickness. Otherwise mCw keeps the value it held before this step.
            if (Math.Abs(slopeOfWeb) <= 0.05)
            {
                mCw = TeeCalculator.Cw(mDepth, mWidth, mFlangeThickness, mWebThicknessBottom);
            }
            // The outline is symmetric about x = 0, so the shear centre lies on that line; its
            // height uses mCentroidY as it stands after the shape-calculator step.
            mShearCenterX = 0;
            mShearCenterY = TeeCalculator.ShearCenterY(mDepth, mFlangeThickness, mCentroidY);
        }

        protected override string JWarning()
        {
            // Uses the mean web thickness, the same value WebThickness reports.
            return TeeCalculator.DimensionWarning(mDepth, mWidth, mFlangeThickness, (mWebThicknessTop + mWebThicknessBottom)/ 2);
        }
        #region IReadFile Members

        public override void Write(BinaryWriter stream)
        {
            // Layout is marker, base data, depth, width, flange thickness, top web, bottom web,
            // then the marker again; Read must consume the fields in exactly this order.
            stream.Write(20140923);

            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mFlangeThickness);
            stream.Write(mWebThicknessTop);
            stream.Write(mWebThicknessBottom);

            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker under the tag TaperedTeeShape; DoubleCheckVersion checks
            // the trailing one, and only then does SetupShape(true) run on the loaded values.
            int iVersion = ReadFile.CheckVersion(stream, "TaperedTeeShape", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();
            mWebThicknessTop = stream.ReadDouble();
            mWebThicknessBottom = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, iVersion);
            SetupShape(true);
        }

        #endregion

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // The base comparison runs first; then each of the five dimensions is compared with
            // DoubleUtility.Equals, and the first mismatch returns false.
            if (!base.IsSameShape(shape))
                return false;
            TaperedTeeShape castShape = shape as TaperedTeeShape;

            // shouldn't happen
            if (castShape == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, castShape.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, castShape.mWidth))
                return false;
            if (!DoubleUtility.Equals(mFlangeThickness, castShape.mFlangeThickness))
                return false;
            if (!DoubleUtility.Equals(mWebThicknessTop, castShape.mWebThicknessTop))
                return false;
            if (!DoubleUtility.Equals(mWebThicknessBottom, castShape.mWebThicknessBottom))
                return false;

            return true;
        }
    }
}
