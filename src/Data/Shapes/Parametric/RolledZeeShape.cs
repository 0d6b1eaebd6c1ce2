/*
 * Builds a rolled Z-section as one closed outline: a bottom flange running right from the web, a
 * top flange running left, and a web between them. Fillets round the flange tips and both
 * web-to-flange corners. Every constructor, setter and Read pushes the dimensions through
 * SetupShape to rebuild the outline. Section properties come from the general shape calculator,
 * after which J and Cw are set from ZeeCalculator. Write and Read keep the six fields in one order
 * between two matching version markers.
 */
using System;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using IXRARIX.Core.Units;
using System.ComponentModel;

namespace IXRARIX.Data.Shapes.Parametric
{
    [DisplayName("Rolled Zee")]
    [Category("Rolled Parametric")]
    [ShapeImage("RolledZeeShape.png", "RolledZeeShape.png")]
    public class RolledZeeShape : BaseParametricShape, IRolledZee
    {
        #region Constructors
        /// <summary>
        /// The arguments are depth, overall width, flange thickness, web thickness, tip fillet
        /// radius and web fillet radius, in that order.
        /// </summary>
        public RolledZeeShape(double d, double w, double tf, double tw, double edgeFillet, double centerFillet)
            : base("Rolled Zee")                        
        {
            this.mDepth = d;
            this.mWidth = w;
            this.mFlangeThickness = tf;
            this.mWebThickness = tw;
            this.mEdgeFillet = edgeFillet;
            this.mCenterFillet = centerFillet;

            SetupShape(true);
        }
        
        public RolledZeeShape(RolledZeeShape toCopy)
            : base(toCopy)
        {
            this.mDepth = toCopy.mDepth;
            this.mWidth = toCopy.mWidth;
            this.mFlangeThickness = toCopy.mFlangeThickness;
            this.mWebThickness = toCopy.mWebThickness;
            this.mEdgeFillet = toCopy.mEdgeFillet;
            this.mCenterFillet = toCopy.mCenterFillet;

            SetupShape(true);
        }

        /// <summary>
        /// The defaults are 3 deep, 5 wide, 0.25 thick flanges and web, and 0.1 fillets, which
        /// gives flanges (5 + 0.25) / 2 = 2.625 wide.
        /// </summary>
        public RolledZeeShape()
            : base("Rolled Zee")
        {
            mDepth = 3.0;
            mWidth = 5.0;
            mFlangeThickness = 0.25;
            mWebThickness = 0.25;
            mEdgeFillet = 0.1;
            mCenterFillet = 0.1;
            
            SetupShape(true);
        }

        /// <summary>
        /// Wraps the constructor call in a lambda for the base TryConstruct helper.
        /// </summary>
        public static Return<RolledZeeShape> TryConstruct(double d, double w, double tf, double tw, double edgeFillet, double centerFillet)
        {
            return TryConstruct(() => new RolledZeeShape(d, w, tf, tw, edgeFillet, centerFillet));
        }
        #endregion

        #region Fields
        /// <summary>
        /// Width is the overall width. Each flange spans (Width + web thickness) / 2 because both
        /// flanges extend across the web.
        /// </summary>
        private double mDepth, mWidth;

        private double mFlangeThickness, mWebThickness;

        private double mEdgeFillet;
        private double mCenterFillet;
        #endregion

        #region Properties
        public override BaseParametricShape Clone()
        {
            return new RolledZeeShape(this);
        }

        /// <summary>
        /// The order is depth, web thickness, width, flange thickness; the fillets are left out.
        /// </summary>
        public override String DetailedName
        {
            get 
            {
                return string.Format("{0} {1} x {2} x {3} x {4}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWebThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mFlangeThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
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

        /// <summary>
        /// Each flange runs from the far edge to the web's far face: (Width + tw)/2. Example: 5
        /// wide with tw 0.25 gives 2.625. The setter rebuilds the outline with the new width.
        /// </summary>
        public double FlangeWidth
        {
            get { return (mWidth + mWebThickness) / 2; }
            // Width is the stored value, so a later WebThickness change shifts FlangeWidth while
            // Width stays fixed.
            set { mWidth = 2 * value - mWebThickness; SetupShape(false); }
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

        public double WebThickness
        {
            get
            {
                return mWebThickness;
            }
            set
            {
                mWebThickness = value;
                SetupShape(false);
            }
        }

        public double EdgeFillet
        {
            get
            {
                return this.mEdgeFillet;
            }
            set
            {
                this.mEdgeFillet = value;
                SetupShape(false);
            }
        }
        public double CenterFillet
        {
            get
            {
                return this.mCenterFillet;
            }
            set
            {
                this.mCenterFillet = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// The height from a flange's outer face to where the web fillet meets the web, which is
        /// the y of web1TopStartPoint; the defaults give 0.25 + 0.1 = 0.35.
        /// </summary>
        public double Kdes
        {
            get
            {
                return mFlangeThickness + mCenterFillet;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the message of the first rule that fails, or null. The edge fillet rule keeps
        /// the straight top of the bottom flange, from W / 2 + tw / 2 + cf to W - ef, longer than
        /// minDimension. With the defaults that length is 2.5 - 0.125 - 0.1 - 0.1 = 2.175.
        /// </summary>
        public override String ValidateDimensions()
        {
            if (mFlangeThickness <= minDimension)
                return "Flange thickness must be positive";
            if (mWebThickness <= minDimension)
                return "Web thickness must be positive";
            if (mEdgeFillet < 0)
                return "Edge fillet cannot be negative";
            if (mCenterFillet < 0)
                return "Center fillet cannot be negative";
            if (mEdgeFillet > mFlangeThickness)
                return "Edge fillet cannot be larger than flange thickness";
            if (mCenterFillet >= mDepth - mFlangeThickness)
                return "Center fillet too large";
            if (mEdgeFillet >= mWidth / 2 - mWebThickness / 2 - mCenterFillet - minDimension)
                return "Edge fillet too large";
            // Two flange thicknesses plus a margin must fit within the depth so the flanges do not
            // meet.
            if (mDepth <= 2 * mFlangeThickness + minDimension)
                return "Depth must be greater than 2 * flange thickness";
            if (mWidth <= mWebThickness + minDimension)
                return "Width must be greater than the web thickness";

            return null;
        }

        /// <summary>
        /// Traces one outline starting at the foot of the web's left face. The path goes right
        /// along the bottom flange, up and around its tip, back along its top and around the web
        /// fillet. It then climbs the web's right face to Depth, runs left across the top flange,
        /// around its tip and along its underside, around the second web fillet and down the web's
        /// left face. With the defaults the path passes (2.375, 0), (5, 0), (5, 0.15), (4.9, 0.25),
        /// (2.725, 0.25), (2.625, 0.35), (2.625, 3), (0, 3), (0, 2.85), (0.1, 2.75), (2.275, 2.75)
        /// and (2.375, 2.65).
        /// </summary>
        protected override void SetupShapeOutline()
        {
            // Only mOutline is used; the second outline and the hole are cleared.
            mOutline2 = null;
            mHole = null;
            
            Point3D web1BottomPoint = new Point3D(mWidth / 2 - mWebThickness / 2, 0.0);
            Point3D flange1BottomPoint = new Point3D(mWidth, 0.0);
            Point3D flange1StartPoint = new Point3D(mWidth, mFlangeThickness - mEdgeFillet);
            Point3D flange1EndPoint = new Point3D(mWidth - mEdgeFillet, mFlangeThickness);
            // The straight flange top ends one center fillet radius to the right of the web's
            // right face.
            Point3D flange2BottomPoint = new Point3D(mWidth / 2 + mWebThickness / 2 + mCenterFillet, mFlangeThickness);
            Point3D web1TopStartPoint = new Point3D(mWidth / 2 + mWebThickness / 2, mFlangeThickness + mCenterFillet);
            Point3D webTopPoint = new Point3D(web1TopStartPoint.X, mDepth);
            Point3D web2TopPoint = new Point3D(0.0, mDepth);
            Point3D flange2TopStartPoint = new Point3D(0.0, mDepth - mFlangeThickness + mEdgeFillet);
            Point3D flange2TopEndPoint = new Point3D(mEdgeFillet, mDepth - mFlangeThickness);
            // Mirrors flange2BottomPoint through the section center, one center fillet radius to
            // the left of the web's left face, on the underside of the top flange.
            Point3D flange2TopPoint = new Point3D(web1BottomPoint.X  - mCenterFillet, flange2TopEndPoint.Y);
            Point3D web1BottomCenter = new Point3D(web1BottomPoint.X, flange2TopPoint.Y - mCenterFillet);
            // These four points are the fillet centers, each one radius from both ends of its arc.
            // The tip fillets sweep counterclockwise and the web fillets sweep clockwise.
            Point3D flange1Point = new Point3D(flange1EndPoint.X, flange1StartPoint.Y);
            Point3D web1TopPoint = new Point3D(flange2BottomPoint.X, web1TopStartPoint.Y);
            Point3D flange2Point = new Point3D(flange2TopEndPoint.X,flange2TopStartPoint.Y);
            Point3D web2TopPoint2 = new Point3D(flange2TopPoint.X, web1BottomCenter.Y);
            AddStraightEdge(web1BottomPoint, flange1BottomPoint, mOutline, false);
            AddStraightEdge(flange1BottomPoint, flange1StartPoint, mOutline, true);
            AddCurvedEdge(flange1StartPoint, flange1EndPoint, flange1Point, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(flange1EndPoint, flange2BottomPoint, mOutline, false);
            AddCurvedEdge(flange2BottomPoint, web1TopStartPoint, web1TopPoint, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(web1TopStartPoint, webTopPoint, mOutline, false);
            AddStraightEdge(webTopPoint, web2TopPoint, mOutline, false);
            AddStraightEdge(web2TopPoint, flange2TopStartPoint, mOutline, true);
            AddCurvedEdge(flange2TopStartPoint, flange2TopEndPoint, flange2Point, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(flange2TopEndPoint, flange2TopPoint, mOutline, false);
            AddCurvedEdge(flange2TopPoint, web1BottomCenter, web2TopPoint2, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(web1BottomCenter, web1BottomPoint, mOutline, false);
        }

        /// <summary>
        /// The general calculator runs first. J then comes from ZeeCalculator with the center
        /// fillet as input, Cw comes from it without any fillet, and both shear center coordinates
        /// are set to zero.
        /// </summary>
        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
            SetCalculatedJ(ZeeCalculator.J(mDepth, mWidth, mFlangeThickness, mWebThickness, mCenterFillet));
            mCw = ZeeCalculator.Cw(mDepth, mWidth, mFlangeThickness, mWebThickness);
            mShearCenterX = mShearCenterY = 0;
        }

        /// <summary>
        /// The same marker goes before and after the fields, and Read expects exactly this order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            // write version
            stream.Write(20140923);

            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mFlangeThickness);
            stream.Write(mWebThickness);
            stream.Write(mEdgeFillet);
            stream.Write(mCenterFillet);

            // write version
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // check version
            Int32 version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "Rolled Zee", 20140923);

            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            mEdgeFillet = stream.ReadDouble();
            mCenterFillet = stream.ReadDouble();
            
            // check version
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            // The fields were loaded without going through the setters, so the outline is rebuilt
            // here.
            SetupShape(true);
        }

        /// <summary>
        /// Checks base equality first, then the type, then the six dimensions one by one through
        /// DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
                return false;

            RolledZeeShape zee = shape as RolledZeeShape;
            if (zee == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, zee.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, zee.Width))
                return false;
            if (!DoubleUtility.Equals(mFlangeThickness, zee.mFlangeThickness))
                return false;
            if (!DoubleUtility.Equals(mWebThickness, zee.mWebThickness))
                return false;
            if (!DoubleUtility.Equals(mEdgeFillet, zee.mEdgeFillet))
                return false;
            if (!DoubleUtility.Equals(mCenterFillet, zee.mCenterFillet))
                return false;

            return true;
        }
        #endregion
    }
}
