/*
 * Models a Z-shaped cross section from depth, width, flange thickness and web thickness, with the
 * two flanges pointing opposite ways from the web. Constructors and setters store the values and
 * call SetupShape, passing true while constructing and false after an edit. SetupShapeOutline
 * draws an eight-corner polygon that maps onto itself under a half turn about the origin.
 * CalculateProperties takes general properties from the shape calculator, then sets J and Cw from
 * ZeeCalculator and puts the shear centre at the origin. FlangeWidth is derived from width and web
 * thickness rather than stored.
 */
using System;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using System.IO;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;


namespace IXRARIX.Data.Shapes.Parametric
{
    // Zee
    [Category("Simple Parametric")]
    [ShapeImage("ZeeShape.png", "ZeeShape.png")]
    [DisplayName("Zee")]
    public class ZeeShape : BaseParametricShape, IZee
    {
        #region Instance Members

        private double mDepth;
        private double mWidth;
        private double mFlangeThickness;
        private double mWebThickness;

        public ZeeShape(double d, double w, double tf, double tw)
         : base("Zee")
        {
            // Store Input Values
            this.mDepth = d;
            this.mWidth = w;
            this.mFlangeThickness = tf;
            this.mWebThickness = tw;

            // Create Shape
            SetupShape(true);
        }

        //constructor that takes another shape as the parameter
        public ZeeShape(ZeeShape toCopy)
         : base(toCopy)
        {
            // Reads the source's private fields directly, so no setter runs during the copy;
            // SetupShape(true) follows once.
            this.mDepth = toCopy.mDepth;
            this.mWidth = toCopy.mWidth;
            this.mFlangeThickness = toCopy.mFlangeThickness;
            this.mWebThickness = toCopy.mWebThickness;

            SetupShape(true);
        }

        // Public Constructor
        public ZeeShape()
         : base("Zee")
        {
            // Store Input Values
            this.mDepth = 3.00;
            this.mWidth = 5.00;
            this.mFlangeThickness = 0.25;
            this.mWebThickness = 0.25;

            // Create Shape
            SetupShape(true);
        }

        // Public Factory Function
        public static Core.Utility.Return<ZeeShape> TryConstruct(double d, double w, double tf, double tw)
        {
            return TryConstruct(() => new ZeeShape(d, w, tf, tw));
        }

        #endregion

        #region IParametricShape Implementation

        public override BaseParametricShape Clone()
        {
            return new ZeeShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Values are listed as depth, web thickness, width, flange thickness.
                // BuildFromName's lambda reorders (d, tw, w, tf) into constructor order (d, w, tf,
                // tw), and NameFormat names them in the same order as this list.
                return ParametricFromName.DetailedName(Name, new double[] 
                     { Depth, WebThickness, Width, FlangeThickness });
            }
        }

        public static ZeeShape BuildFromName(string detailedName)
        {
            return ParametricFromName.Parse<ZeeShape>("Zee", detailedName,
              (d, tw, w, tf) => TryConstruct(d, w, tf, tw));
        }

        public static string NameFormat
        {
            get
            {
                return ParametricFromName.NameFormat(typeof(ZeeShape), "Depth", "WebThickness", "Width", "FlangeThickness");
            }
        }

        #endregion

        #region Public Properties

        public override double Depth
        {
            get { return mDepth; }
            // Each setter calls SetupShape(false) straight away, so an edit to several dimensions
            // runs it once per change and may pass through values that ValidateDimensions rejects.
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

        public double FlangeWidth
        {
            // The getter returns (w + tw)/2, and the setter solves back for w = 2·value − tw. The
            // defaults (w 5, tw 0.25) give 2.625; setting 3 makes w 5.75. Width stays fixed when
            // the web thickness changes, so FlangeWidth shifts with it.
            get { return (mWidth + mWebThickness) / 2; }
            set
            {
                mWidth = 2 * value - mWebThickness;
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

        public double Kdes { get { return mFlangeThickness; } }


        #endregion

        #region Protected/Private Member Functions

        public override string ValidateDimensions()
        {
            if (mFlangeThickness <= minDimension) return "Flange thickness must be positive.";
            if (mWebThickness <= minDimension) return "Web thickness must be positive.";
            if (mDepth <= 2 * mFlangeThickness + minDimension) return "Depth must be greater than 2 * flange thickness.";
            if (mWidth <= mWebThickness + 0.008) return "Width must be greater than the web thickness.";
            return null;
        }

        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            double t = WebThickness;
            double tf = FlangeThickness;
            double d = Depth;
            double wf = Width / 2;
            // wf is half the width and c is the web's clear height. The defaults (d 3, w 5, tf
            // 0.25, tw 0.25) give corners (−0.125, −1.5), (2.5, −1.5), (2.5, −1.25), (0.125,
            // −1.25), (0.125, 1.5), (−2.5, 1.5), (−2.5, 1.25) and (−0.125, 1.25). Each flange
            // spans wf + t/2 = 2.625, which equals FlangeWidth.
            double a = wf - t / 2;
            double c = d - 2 * tf;

            double x1 = -t / 2; double y1 = -d / 2;
            double x2 = wf; double y2 = y1;
            double x3 = x2; double y3 = -c / 2;
            double x4 = t / 2; double y4 = -c / 2;
            double x5 = x4; double y5 = d / 2;
            double x6 = -(a + t / 2); double y6 = y5;
            double x7 = x6; double y7 = c / 2;
            double x8 = -t / 2; double y8 = c / 2;

            // Edges follow corner order, and the eighth edge closes back to corner 1; mOutline2
            // and mHole are cleared before the edges are added.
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

            // J is given a fillet radius of 0.0. The shear centre is placed at the origin, which
            // is the centre of the outline's half-turn symmetry.
            SetCalculatedJ(ZeeCalculator.J(mDepth, mWidth, mFlangeThickness, mWebThickness, 0.0));
            mCw = ZeeCalculator.Cw(mDepth, mWidth, mFlangeThickness, mWebThickness);
            mShearCenterX = mShearCenterY = 0.0;
        }
        #endregion

        #region I/O

        public override void Write(BinaryWriter stream)
        {
            // The layout is marker, base data, four doubles, marker, and Read must consume the
            // same order.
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
            // DoubleCheckVersion after the four doubles. SetupShape(true) runs only once all
            // fields are loaded.
            int i = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "Zee", 20140923);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, i);

            SetupShape(true);
        }

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // The base comparison and the type test come first, and then each dimension is
            // compared through DoubleUtility.Equals.
            if (!base.IsSameShape(shape)) return false;
            var i = shape as ZeeShape;
            if (i == null) return false;
            if (!DoubleUtility.Equals(mDepth, i.mDepth)) return false;
            if (!DoubleUtility.Equals(mWidth, i.mWidth)) return false;
            if (!DoubleUtility.Equals(mFlangeThickness, i.mFlangeThickness)) return false;
            if (!DoubleUtility.Equals(mWebThickness, i.mWebThickness)) return false;
            return true;
        }

        #endregion
    }
}
