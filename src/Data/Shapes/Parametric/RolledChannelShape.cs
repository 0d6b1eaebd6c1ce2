/*
 * Models a rolled channel section whose web lies along the left edge (x = -b/2) and whose two
 * tapered flanges run toward +x at the top and bottom, centred on the origin. Seven private
 * dimensions are the only stored state. Every constructor, property setter and Read changes them
 * and then calls SetupShape, which rebuilds the outline from SetupShapeOutline and the section
 * properties from CalculateProperties. Write and Read must handle the fields in the same order,
 * between two copies of a version stamp. ValidateDimensions is the rule set the dimensions are
 * checked against.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IEnumerable = System.Collections.IEnumerable;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// The attributes give the name, category and image under which this shape is listed among the
    /// rolled parametric shapes.
    /// </summary>
    [DisplayName("Rolled Channel")]
    [Category("Rolled Parametric")]
    [ShapeImage("RolledChannelShape.png", "RolledChannelShape.png")]
    public class RolledChannelShape : BaseParametricShape, IRolledChannel
    {
        /// <summary>
        /// Dimension, d, overall depth of the channel parallel to the y axis. Defines the width of the web
        /// of the section in the plane of the y axis.
        /// </summary>
        private double mDepth;

        /// <summary>
        /// Dimension, b, Overall width of the channel parallel to the x axis.
        /// Defines the depth of the flanges.
        /// </summary>
        private double mWidth;

        /// <summary>
        /// Thickness of the web, defines the depth of the web parallel to the y axis.
        /// </summary>
        private double mWebThickness;

        /// <summary>
        /// Thickness, t_f_2, of flange at center of channel, point closest to web.
        /// </summary>
        private double mFlangeCenterThickness;

        /// <summary>
        /// Thickness, t_f_1, of flange at edge of channel, point furthest from web.
        /// </summary>
        private double mFlangeEdgeThickness;

        /// <summary>
        /// Radius of fillet at edge of channel, at top of flange.
        /// </summary>
        private double mEdgeFillet;

        /// <summary>
        /// Radius of fillet at center of channel, at bottom of flange.
        /// </summary>
        private double mCenterFillet;

        /// <summary>
        /// Stores the dimensions as given and then builds the outline and properties with
        /// SetupShape. The constructor itself does not check them against ValidateDimensions.
        /// </summary>
        public RolledChannelShape(double d, double b, double tw, double tf1, double tf2, double centerFillet, double edgeFillet) :
            base("Rolled Channel")
        {
            mDepth = d;
            mWidth = b;
            mWebThickness = tw;
            mFlangeCenterThickness = tf1;
            mFlangeEdgeThickness = tf2;
            mEdgeFillet = edgeFillet;
            mCenterFillet = centerFillet;
            SetupShape();
        }

        /// <summary>
        /// Copies only the seven dimensions and then rebuilds, so outline and derived properties
        /// are recomputed rather than shared with the source.
        /// </summary>
        public RolledChannelShape(RolledChannelShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mWebThickness = toCopy.mWebThickness;
            mFlangeCenterThickness = toCopy.mFlangeCenterThickness;
            mFlangeEdgeThickness = toCopy.mFlangeEdgeThickness;
            mEdgeFillet = toCopy.mEdgeFillet;
            mCenterFillet = toCopy.mCenterFillet;
            SetupShape();
        }

        /// <summary>
        /// Default section: 6 deep, 3 wide, web 0.25, flange 0.5 at the web side and 0.25 at the
        /// tip, both fillets 0.125. Its average flange thickness is 0.375 and its Kdes is 0.625.
        /// </summary>
        public RolledChannelShape() :
            base("Rolled Channel")
        {
            mDepth = 6;
            mWidth = 3;
            mWebThickness = 0.25;
            mFlangeCenterThickness = 0.5;
            mFlangeEdgeThickness = 0.25;
            mEdgeFillet = 0.125;
            mCenterFillet = 0.125;
            SetupShape();
        }

        /// <summary>
        /// Passes the dimensioned constructor as a factory to the base TryConstruct, which produces
        /// the Return&lt;RolledChannelShape&gt; result.
        /// </summary>
        public static Return<RolledChannelShape> TryConstruct(double d, double b, double tw, double tf1, double tf2, double centerFillet, double edgeFillet)
        {
            return TryConstruct(() => new RolledChannelShape(d, b, tw, tf1, tf2, centerFillet, edgeFillet));
        }

        /// <summary>
        /// Clones through the copy constructor, so the clone gets its own rebuilt outline.
        /// </summary>
        public override BaseParametricShape Clone()
        {
            return new RolledChannelShape(this);
        }

        /// <summary>
        /// Lists, in order, depth, web thickness, width and the averaged FlangeThickness (not the
        /// two end thicknesses), each formatted in the small length unit.
        /// </summary>
        public override string DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2} x {3} x {4}", Name, Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                    mDepth, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT),
                        Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                            mWebThickness, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT),
                        Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                            mWidth, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT),
                        Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT,
                            FlangeThickness, Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.NO_UNIT));
            }
        }

        /// <summary>
        /// Every dimension setter stores the value and immediately calls SetupShape(false).
        /// Changing several dimensions therefore rebuilds once per assignment, with the others
        /// still at their old values.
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

        public double WebThickness
        {
            get { return mWebThickness; }
            set
            {
                mWebThickness = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Mean of the web-side and tip thicknesses of the tapered flange. The defaults give (0.5 +
        /// 0.25) / 2 = 0.375.
        /// </summary>
        public double FlangeThickness
        {
            get { return (mFlangeCenterThickness + mFlangeEdgeThickness) / 2; }
        }

        public double FlangeCenterThickness
        {
            get { return mFlangeCenterThickness; }
            set
            {
                mFlangeCenterThickness = value;
                SetupShape(false);
            }
        }
        public double FlangeEdgeThickness
        {
            get { return mFlangeEdgeThickness; }
            set
            {
                mFlangeEdgeThickness = value;
                SetupShape(false);
            }
        }

        public double EdgeFillet
        {
            get { return mEdgeFillet; }
            set
            {
                mEdgeFillet = value;
                SetupShape(false);
            }
        }

        public double CenterFillet
        {
            get { return mCenterFillet; }
            set
            {
                mCenterFillet = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Flange thickness at the web plus the web-side fillet radius. The defaults give 0.5 +
        /// 0.125 = 0.625.
        /// </summary>
        public double Kdes
        {
            get { return mFlangeCenterThickness + mCenterFillet; }
        }

        /// <summary>
        /// Wno and SwMax have no value for this shape, so both always return null.
        /// </summary>
        public double? Wno
        {
            get { return null; }
        }
        public double? SwMax
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the message of the first failed check, or null when all pass. Thicknesses must
        /// exceed minDimension, while fillets may be zero but not negative.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension) return "Depth must be positive";
            if (mWidth <= minDimension) return "Width must be positive";
            if (mWebThickness <= minDimension) return "Web thickness must be positive";
            if (mFlangeCenterThickness <= minDimension) return "Flange center thickness must be positive";
            if (mFlangeEdgeThickness <= minDimension) return "Flange edge thickness must be positive";
            if (mCenterFillet < 0) return "Center fillet cannot be negative";
            if (mEdgeFillet < 0) return "Edge fillet cannot be negative";
            // The tip fillet is cut out of the flange tip thickness, so it may equal that
            // thickness but not exceed it.
            if (mEdgeFillet > mFlangeEdgeThickness)
                return "Edge fillet cannot be greater than flange edge thickness";
            // The web-side fillet must leave room between the top and bottom flanges: with the
            // defaults, 0.125 < 6/2 - 0.5 = 2.5.
            if (mCenterFillet >= (mDepth / 2 - mFlangeCenterThickness))
                return "Center fillet is too large";
            // The web-side fillet must also fit the flange length outside the web and tip fillet:
            // with the defaults, 0.125 < 3 - 0.125 - 0.25 = 2.625.
            if (mCenterFillet >= (mWidth - mEdgeFillet - mWebThickness))
                return "Center fillet is too large";
            return null;
        }

        /// <summary>
        /// Builds a single outer boundary with no second outline and no hole. The local aliases
        /// give tf2 the web-side thickness and tf1 the tip thickness.
        /// </summary>
        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            double b = mWidth;
            double d = mDepth;
            double tf2 = mFlangeCenterThickness;
            double tf1 = mFlangeEdgeThickness;
            double tw = mWebThickness;
            double r = mCenterFillet;
            double f = mEdgeFillet;

            // The section is centred on the origin. With the defaults, X = -1.5, Y = -3, b_o =
            // 1.5, a = -2.875, x_one = 1.375, a_o = -2.75, d_p = -1.125, b_p = -2.5, c = -1.25, e
            // = -2.375, b_one = 2.375, d_o = 2.5, c_one = 2.75, e_o = 2.875 and a_one = 3.
            double X = -b / 2;
            double Y = -d / 2;
            double b_o = X + b;
            double a = Y + tf1 - f;
            double x_one = b_o - f;
            double a_o = a + f;
            double d_p = X + tw + r;
            double b_p = Y + tf2;
            double c = X + tw;
            double e = b_p + r;
            double b_one = d / 2 - tf2 - r;
            double d_o = b_one + r;
            double c_one = d / 2 - tf1;
            double e_o = c_one + f;
            double a_one = d / 2;

            // P2, P5, P8 and P11 are arc centres; the other points are arc ends. With the
            // defaults, P1 = (1.5, -2.875), P3 = (1.375, -2.75), P4 = (-1.125, -2.5) and P6 =
            // (-1.25, -2.375). The top flange points mirror these in y.
            Point3D P1 = new Point3D(b_o, a);
            Point3D P2 = new Point3D(x_one, a);
            Point3D P3 = new Point3D(x_one, a_o);
            Point3D P4 = new Point3D(d_p, b_p);
            Point3D P5 = new Point3D(d_p, e);
            Point3D P6 = new Point3D(c, e);
            Point3D P7 = new Point3D(c, b_one);
            Point3D P8 = new Point3D(d_p, b_one);
            Point3D P9 = new Point3D(d_p, d_o);
            Point3D P10 = new Point3D(x_one, c_one);
            Point3D P11 = new Point3D(x_one, e_o);
            Point3D P12 = new Point3D(b_o, e_o);

            // The outline is traced counterclockwise: along the bottom face, up the bottom flange
            // tip, inward along the flange, up the web face, outward along the top flange, then
            // back across the top and down the web's outer face to (X, Y).
            AddStraightEdge(X, Y, b_o, Y, mOutline, false);
            AddStraightEdge(b_o, Y, b_o, a, mOutline, true);
            // Arguments are start, end and centre. The tip fillet turns from the flange tip onto
            // the inner flange face.
            AddCurvedEdge(P1, P3, P2, Sweep.CounterClockwise, mOutline, true);
            // The inner flange face slopes from the tip (thickness tf1) to the web side (thickness
            // tf2), which gives the flange its taper.
            AddStraightEdge(P3, P4, mOutline, true);
            AddCurvedEdge(P4, P6, P5, Sweep.Clockwise, mOutline, true);
            // Inner face of the web at x = X + tw, running between the two web-side fillets.
            AddStraightEdge(P6, P7, mOutline, false);
            AddCurvedEdge(P7, P9, P8, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(P9, P10, mOutline, true);
            AddCurvedEdge(P10, P12, P11, Sweep.CounterClockwise, mOutline, true);
            // Upper part of the top flange tip, from the end of its fillet up to the top face at
            // d/2.
            AddStraightEdge(b_o, e_o, b_o, a_one, mOutline, true);
            AddStraightEdge(b_o, a_one, X, a_one, mOutline, false);
            AddStraightEdge(X, a_one, X, Y, mOutline, false);
        }


        /// <summary>
        /// Runs the generic calculator first, because the shear centre and warping constant below
        /// read mCentroidX and mIx from it. J then replaces the calculator's value.
        /// </summary>
        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
            double tf = (mFlangeCenterThickness + mFlangeEdgeThickness) / 2;
            SetCalculatedJ(ChannelCalculator.J(mDepth, mWidth, mFlangeCenterThickness, mFlangeEdgeThickness, mWebThickness, mCenterFillet));
            // The section is symmetric about the x axis, so the shear centre lies on it.
            mShearCenterY = 0;
            // J receives both flange thicknesses, whereas the shear centre and Cw receive only
            // their average.
            mShearCenterX = ChannelCalculator.ShearCenterX(mDepth, mWidth, tf, mWebThickness, mCentroidX);
            mCw = ChannelCalculator.Cw(mDepth, mWidth, tf, mWebThickness, mIx);
        }

        protected override string JWarning()
        {
            // Checks the dimensions with the averaged flange thickness.
            return ChannelCalculator.DimensionWarning(mDepth, mWidth, (mFlangeCenterThickness + mFlangeEdgeThickness) / 2, mWebThickness);
        }

        /// <summary>
        /// Writes the version stamp before the base data and again after this shape's seven
        /// doubles. Read relies on both copies and on this exact field order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            const int version = 20140923;
            stream.Write(version);

            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mWebThickness);
            stream.Write(mFlangeCenterThickness);
            stream.Write(mFlangeEdgeThickness);
            stream.Write(mEdgeFillet);
            stream.Write(mCenterFillet);

            stream.Write(version);
        }

        /// <summary>
        /// Checks the leading stamp, reads the base data and then the doubles in the order Write
        /// used, and confirms the trailing stamp. It rebuilds last, because only the dimensions are
        /// stored.
        /// </summary>
        public override void Read(BinaryReader stream)
        {
            const string shapeName = "Rolled Channel";
            int version = ReadFile.CheckVersion(stream, shapeName, 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            mFlangeCenterThickness = stream.ReadDouble();
            mFlangeEdgeThickness = stream.ReadDouble();
            mEdgeFillet = stream.ReadDouble();
            mCenterFillet = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);
            SetupShape();
        }

        /// <summary>
        /// Shapes match when the base comparison passes, the other shape is a RolledChannelShape,
        /// and all seven dimensions agree under DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape)) return false;
            if (!(shape is RolledChannelShape)) return false;
            RolledChannelShape shp = (RolledChannelShape)shape;
            if (!DoubleUtility.Equals(mDepth, shp.mDepth)) return false;
            if (!DoubleUtility.Equals(mWidth, shp.Width)) return false;
            if (!DoubleUtility.Equals(mWebThickness, shp.mWebThickness)) return false;
            if (!DoubleUtility.Equals(mFlangeCenterThickness, shp.mFlangeCenterThickness)) return false;
            if (!DoubleUtility.Equals(mFlangeEdgeThickness, shp.mFlangeEdgeThickness)) return false;
            if (!DoubleUtility.Equals(mEdgeFillet, shp.mEdgeFillet)) return false;
            if (!DoubleUtility.Equals(mCenterFillet, shp.mCenterFillet)) return false;
            return true;
        }
    }
}
