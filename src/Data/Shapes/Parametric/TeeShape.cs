/*
 * Models a tee cross-section with a web of constant thickness, described by depth, width, flange
 * thickness and web thickness. The constructors and Read store values and call SetupShape(true),
 * and the setters call SetupShape(false). SetupShapeOutline places the polygon so that its area
 * centroid sits at the origin. Names are produced and parsed through ParametricFromName in one
 * fixed dimension order. Persistence writes and reads the four doubles between matching version
 * markers.
 */
using System;
using System.ComponentModel;
using System.IO;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IShapes = IXRARIX.Data.Shapes;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric {
    [DisplayName("Tee")]
    [Category("Simple Parametric")]
    [ShapeImage("TeeShape.png", "TeeShape.png")]
    public class TeeShape : BaseParametricShape, IShapes.ITee   , IAnalysisBlob{

        #region private instance variables

        /// <summary>
        /// Overall height with the flange included; the web below the flange is mDepth -
        /// mFlangeThickness tall.
        /// </summary>
        private double mDepth;
        private double mWidth;
        private double mFlangeThickness;
        private double mWebThickness;

        #endregion

        #region constructors

        /// <summary>
        /// Argument order d, w, tf, tw differs from the depth, web, width, flange order used in
        /// names.
        /// </summary>
        public TeeShape(double d, double w, double tf, double tw) : base( "Tee" ) {
            mDepth = d;
            mWidth = w;
            mFlangeThickness = tf;
            mWebThickness = tw;
            SetupShape(true);
        }

        public TeeShape(TeeShape toCopy) : base( toCopy ) {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mFlangeThickness = toCopy.mFlangeThickness;
            mWebThickness = toCopy.mWebThickness;
            SetupShape(true);
        }

        public TeeShape()
            : base("Tee")
        {
            // Defaults: depth 16, width 24, flange 4, web 8, which give equal flange and web areas
            // of 96.
            mDepth = 16.0;
            mWidth = 24.0;
            mFlangeThickness = 4.0;
            mWebThickness = 8.0;
            SetupShape(true);
        }
        public static Return<TeeShape> TryConstruct(double d, double w, double tf, double tw)
        {
            return BaseParametricShape.TryConstruct(() => new TeeShape(d, w, tf, tw));
        }
        #endregion

        public override BaseParametricShape Clone() {
            return new TeeShape( this );
        }


        public override string DetailedName
        {
            get
            {
                // Dimensions go to ParametricFromName in the order depth, web thickness, width,
                // flange thickness, the same order BuildFromName and NameFormat use.
                return ParametricFromName.DetailedName(Name, mDepth, mWebThickness, mWidth, mFlangeThickness);
            }
        }

        public static TeeShape BuildFromName(string detailedName)
        {
            // Parse hands values to the lambda in name order (d, tw, w, tf), and the lambda
            // reorders them for TryConstruct's (d, w, tf, tw) signature; changing either order
            // alone would swap web thickness and width.
            return ParametricFromName.Parse<TeeShape>("Tee", detailedName, (d,tw,w,tf) => TeeShape.TryConstruct(d, w, tf, tw));
        }

        public static string NameFormat
        {
            get
            {
                // Property names are listed in the same order as DetailedName.
                return ParametricFromName.NameFormat(typeof(TeeShape), "Depth", "WebThickness", "Width", "FlangeThickness");
            }
        }

        public override double Depth {
            get {
                return mDepth;
            }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        public override double Width {
            get {
                return mWidth;
            }
            set
            {
                mWidth = value;
                SetupShape(false);
            }
        }

        public double FlangeThickness {
            get { return mFlangeThickness; }
            set
            {
                mFlangeThickness = value;
                SetupShape(false);
            }
        }

        public double WebThickness
        {
            get { return mWebThickness; }
            set
            {
                mWebThickness = value;
                SetupShape(false);
            }
        }

        public double Kdes {
            get { return mFlangeThickness; }
        }

        public override string ValidateDimensions()
        {
            // Depth and width are not tested alone, but both thicknesses must exceed minDimension,
            // then depth must exceed flange thickness and width must exceed web thickness by more
            // than minDimension. The first failure returns its message; null means all checks
            // passed.
            if (mFlangeThickness <= minDimension)
                return "flange thickness must be positive";
            if (mWebThickness <= minDimension)
                return "web thickness must be positive";
            if (mDepth <= mFlangeThickness + minDimension)
                return "depth must be greater than the flange thickness";
            if (mWidth <= mWebThickness + minDimension)
                return "width must be greater than the web thickness";
            return null;
        }

        protected override void SetupShapeOutline() {
            mOutline2 = null;
            mHole = null;

            // Holds Depth - FlangeThickness, the web height below the flange; 12 with the
            // defaults.
            double distanceBetweenCentroidandTop = Depth - FlangeThickness;

            // Flange and web areas times their centroid depths below the top face, divided by the
            // total area, giving the distance from the top face down to the centroid. Defaults:
            // (24*4*4/2 + 12*8*(6 + 4)) / (12*8 + 24*4) = 1152 / 192 = 6, so the top sits at y =
            // 6, the flange underside at 2 and the web bottom at -10.
            double distanceBetweenCenterandCentroid =
                ( Width  * FlangeThickness * FlangeThickness / 2
                    + distanceBetweenCentroidandTop * WebThickness
                        * ( distanceBetweenCentroidandTop / 2 + FlangeThickness ) )
                / ( distanceBetweenCentroidandTop * WebThickness + Width * FlangeThickness );

            // Vertices run counterclockwise from the web's bottom-left corner; with the defaults
            // they are (-4,-10), (4,-10), (4,2), (12,2), (12,6), (-12,6), (-12,2), (-4,2).
            double x1 = -WebThickness / 2;
            double y1 = - Depth + distanceBetweenCenterandCentroid;

            double x2 = - 1 * x1;
            double y2 = y1;

            double x3 = x2;
            double y3 = distanceBetweenCenterandCentroid - FlangeThickness;

            double x4 = Width / 2;
            double y4 = y3;

            double x5 = x4;
            double y5 = distanceBetweenCenterandCentroid;

            double x6 = - x5;
            double y6 = y5;

            double x7 = x6;
            double y7 = y4;

            double x8 = - x3;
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
            // The single web thickness fills both web arguments of the same J routine the tapered
            // tee uses, with the flange thickness again passed twice.
            double J = TeeCalculator.J(mDepth, mWidth, mFlangeThickness, mFlangeThickness, mWebThickness, mWebThickness, 0);
            SetCalculatedJ(J);
            // Unlike the tapered tee, Cw is set unconditionally here.
            mCw = TeeCalculator.Cw(mDepth, mWidth, mFlangeThickness, mWebThickness);
            mShearCenterX = 0.0;
            // The shear centre height uses mCentroidY as it stands after the shape-calculator
            // step; x is 0 because the outline is symmetric about x = 0.
            mShearCenterY = TeeCalculator.ShearCenterY(mDepth, mFlangeThickness, mCentroidY);
        }

        protected override string JWarning()
        {
            return TeeCalculator.DimensionWarning(mDepth, mWidth, mFlangeThickness, mWebThickness);
        }
        #region IReadFile Members

        public override void Write(BinaryWriter stream)
        {
            // Layout is marker, base data, depth, width, flange, web, marker; Read must mirror
            // this order.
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
            // Checks the leading marker under the tag Tee, and the trailing one with
            // DoubleCheckVersion, before SetupShape(true) runs on the loaded values.
            int iVersion = ReadFile.CheckVersion(stream, "Tee", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, iVersion);
            SetupShape(true);
        }

        #endregion

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // The base check runs first, then the four dimensions are compared with
            // DoubleUtility.Equals; any mismatch returns false.
            if (!base.IsSameShape(shape))
                return false;
            TeeShape castShape = shape as TeeShape;

            // shouldn't happen
            if (castShape == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, castShape.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, castShape.mWidth))
                return false;
            if (!DoubleUtility.Equals(mFlangeThickness, castShape.mFlangeThickness))
                return false;
            if (!DoubleUtility.Equals(mWebThickness, castShape.mWebThickness))
                return false;

            return true;
        }
    }
}
