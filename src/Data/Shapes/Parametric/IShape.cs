/*
 * Models an I-shaped cross section from depth, width, flange thickness and web thickness.
 * Constructors and setters store these values and then call SetupShape, passing true while
 * constructing and false after a later edit. SetupShapeOutline draws a twelve-corner polygon
 * centred on the origin. CalculateProperties takes general properties from the shape calculator,
 * then sets J and Cw from IShapeCalculator and puts the shear centre at the origin. The same four
 * values travel through the detailed name, Write/Read and IsSameShape.
 */
using System;
using System.IO;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric
{
    // I-Shape
    [DisplayName("I Shape")]
    [ShapeImage("IShape.png", "IShape.png")]
    [Category("Simple Parametric")]
    public class IShape : BaseParametricShape, I_IShape
    {
        #region Instance Members

        // Private Members
        private double mDepth;
        private double mWidth;
        private double mFlangeThickness;
        private double mWebThickness;

        #endregion

        #region Constructors and Factory

        // Public Constructor
        public IShape(double d, double w, double tf, double tw)
          : base("I Shape")
        {
            // Store Input Values
            this.mDepth = d;
            this.mWidth = w;
            this.mFlangeThickness = tf;
            this.mWebThickness = tw;

            // Create Shape
            SetupShape(true);
        }

        /// <summary>
        /// Reads the source's private fields directly, so no setter runs during the copy;
        /// SetupShape(true) is called once after all four are copied.
        /// </summary>
        public IShape(IShape toCopy): base(toCopy)
        {
            this.mDepth = toCopy.mDepth;
            this.mWidth = toCopy.mWidth;
            this.mFlangeThickness = toCopy.mFlangeThickness;
            this.mWebThickness = toCopy.mWebThickness;

            SetupShape(true);
        }

        public IShape()
          : base("I Shape")
        {
            // Designate Values
            this.mDepth = 9.98;
            this.mWidth = 10.00;
            this.mFlangeThickness = 0.56;
            this.mWebThickness = 0.34;

            // Create Shape
            SetupShape(true);
        }

        // Public Factory Function
        public static Core.Utility.Return<IShape> TryConstruct(double d, double w, double tf, double tw)
        {
            return TryConstruct(() => new IShape(d, w, tf, tw));
        }

        #endregion

        #region IParametricShape Implementation

        public override BaseParametricShape Clone()
        {
            return new IShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Values are listed as depth, web thickness, width, flange thickness, which is not
                // the constructor's order; NameFormat and BuildFromName use the same order, so all
                // three must change together.
                return ParametricFromName.DetailedName(Name, new double[] 
                 { Depth, WebThickness, Width, FlangeThickness });
            }
        }

        public static IShape BuildFromName(string detailedName)
        {
            // Parse supplies the numbers in name order (d, tw, w, tf), and the lambda reorders
            // them into the constructor's order (d, w, tf, tw).
            return ParametricFromName.Parse<IShape>("I Shape", detailedName,
              (d, tw, w, tf) => TryConstruct(d, w, tf, tw));
        }

        public static string NameFormat
        {
            get

            {
                return ParametricFromName.NameFormat(typeof(IShape), "Depth", "WebThickness", "Width", "FlangeThickness");
            }
        }



        #endregion

        #region Public Properties

        public override double Depth
        {
            get { return mDepth; }
            // Every setter calls SetupShape(false) straight away, so editing several dimensions
            // runs it once per change. The edit can pass through a combination that breaks
            // ValidateDimensions, such as depth 1.0 while flange thickness is still 0.56.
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

        public double FlangeThickness
        {
            get { return mFlangeThickness; }
            set
            {
                mFlangeThickness = value;
                SetupShape(false);
            }
        }

        public double WebThickness
        {
            // Returns: tw
            get { return mWebThickness; }
            set
            {
                mWebThickness = value;
                SetupShape(false);
            }
        }

        // AISC Beam Properties, ibeam
        public double? Wno { get; } = null;
        public double? SwMax { get; } = null;

        // AISC IShape Properties, baseSteel
        public double Kdes { get { return mFlangeThickness; } }

        #endregion

        #region Protected/Private Member Functions

        /// <summary>
        /// The message of the first failing rule is returned, and null means the dimensions are
        /// acceptable. The depth rule keeps the web height d − 2·tf positive, and width must exceed
        /// web thickness by more than 0.008.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mFlangeThickness <= minDimension) return "Flange thickness must be positive";
            if (mWebThickness <= minDimension) return "Web thickness must be positive";
            if (mDepth <= 2 * mFlangeThickness + minDimension) return "Depth must be greater than twice the flange thickness";
            if (mWidth <= mWebThickness + 0.008) return "Width must be greater than the web thickness";
            return null;
        }

        [Description("Coordinate system is the XY plane, however points exist in the XY plane")]
        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            // Corners run counter-clockwise from the bottom-left of the lower flange and are
            // mirrored about both axes. With the defaults (w 10, d 9.98, tf 0.56, tw 0.34): corner
            // 1 is (−5, −4.99), corner 3 is (5, −4.43), corner 4 is (0.17, −4.43) on the web face,
            // corner 5 is (0.17, 4.43) and corner 7 is (5, 4.99). The twelfth edge closes back to
            // corner 1.
            double x1 = -mWidth / 2; double y1 = -mDepth / 2;
            double x2 = -x1; double y2 = y1;
            double x3 = x2; double y3 = y1 + mFlangeThickness;
            double x4 = mWebThickness / 2; double y4 = y3;
            double x5 = x4; double y5 = mDepth / 2 - mFlangeThickness;
            double x6 = x2; double y6 = y5;
            double x7 = x6; double y7 = mDepth / 2;
            double x8 = -x7; double y8 = y7;
            double x9 = -x6; double y9 = y6;
            double x10 = -x5; double y10 = y5;
            double x11 = -x4; double y11 = y4;
            double x12 = -x3; double y12 = y3;

            AddStraightEdge(x1, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x4, y4, mOutline);
            AddStraightEdge(x4, y4, x5, y5, mOutline);
            AddStraightEdge(x5, y5, x6, y6, mOutline);
            AddStraightEdge(x6, y6, x7, y7, mOutline);
            AddStraightEdge(x7, y7, x8, y8, mOutline);
            AddStraightEdge(x8, y8, x9, y9, mOutline);
            AddStraightEdge(x9, y9, x10, y10, mOutline);
            AddStraightEdge(x10, y10, x11, y11, mOutline);
            AddStraightEdge(x11, y11, x12, y12, mOutline);
            AddStraightEdge(x12, y12, x1, y1, mOutline);
        }

        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();

            // The same thickness is passed for both flanges and the fillet radius is zero, so
            // IShapeCalculator.J takes its non-tapered branch.
            SetCalculatedJ(IShapeCalculator.J(mDepth, mWidth, mFlangeThickness, mFlangeThickness, mWebThickness, 0.0));
            // Cw = Iy·(d − tf)²/4, using the mIy value current at this point. For the defaults d −
            // tf is 9.42, so Cw ≈ 22.18·Iy. The outline is symmetric about both axes, which is why
            // the shear centre is zero.
            mCw = IShapeCalculator.Cw(mDepth, mFlangeThickness, mIy);
            mShearCenterX = 0.0; mShearCenterY = 0.0;
        }

        protected override string JWarning()
        {
            return IShapeCalculator.DimensionWarning(mDepth, mWidth, mFlangeThickness, mWebThickness);
        }

        #endregion

        #region I/O

        public override void Write(BinaryWriter stream)
        {
            // The layout is marker, base data, four doubles, marker. Read consumes exactly this
            // order, so the two methods must change together.
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mFlangeThickness);
            stream.Write(mWebThickness);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // The value CheckVersion returns for the leading marker is passed to
            // DoubleCheckVersion after the four doubles. SetupShape(true) runs only after every
            // field is loaded.
            int i = Core.Interfaces.ReadFile.CheckVersion(stream, "IShape", 20140923);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, i);

            SetupShape(true);
        }

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // The base comparison and the type test come first, and each dimension is then
            // compared with DoubleUtility.Equals. i.Width reads the same field as i.mWidth.
            if (!base.IsSameShape(shape)) return false;
            var i = shape as IShape;
            if (i == null) return false;
            if (!DoubleUtility.Equals(mDepth, i.mDepth)) return false;
            if (!DoubleUtility.Equals(mWidth, i.Width)) return false;
            if (!DoubleUtility.Equals(mFlangeThickness, i.mFlangeThickness)) return false;
            if (!DoubleUtility.Equals(mWebThickness, i.mWebThickness)) return false;
            return true;
        }

        #endregion

    }
}
