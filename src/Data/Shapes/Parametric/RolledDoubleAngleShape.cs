/*
 * Builds the cross-section of two equal angles set back to back across a centered gap. The six
 * dimensions live in fields. ValidateDimensions checks them, SetupShapeOutline turns them into two
 * separate closed outlines, and the shared shape calculator derives the section properties from
 * those outlines. Every constructor, every dimension setter and Read end with SetupShape, so the
 * outlines follow each change. Width spans both angles and the gap, and Depth is the height of
 * each angle. Write and Read keep the same field order between two matching version markers.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using IXRARIX.Core.Units;
using System.ComponentModel;

namespace IXRARIX.Data.Shapes.Parametric
{
    [ShapeImage("RolledDoubleAngleShape.png", "RolledDoubleAngleShape.png")]
    [DisplayName("Rolled Double Angle")]
    [Category("Rolled Parametric")]
    public class RolledDoubleAngleShape : BaseParametricShape, IRolledDoubleAngle
    {
        #region Constructors
        /// <summary>
        /// The arguments are depth, overall width across both angles, leg thickness, the fillet
        /// radius where the legs meet, the radius at the leg tips, and the gap between the angles.
        /// SetupShape runs only after all six fields are set.
        /// </summary>
        public RolledDoubleAngleShape(double d, double b, double thickness, double centerFillet, double edgeFillet, double spacing)
            : base("Rolled Double Angle")
        {
            this.mDepth = d;
            this.mWidth = b;
            this.mThickness = thickness;
            this.mCenterFillet = centerFillet;
            this.mEdgeFillet = edgeFillet;
            this.mSpacing = spacing;

            SetupShape(true);
        }

        /// <summary>
        /// Copies the six dimensions after the base copy, then rebuilds the outlines from them.
        /// </summary>
        public RolledDoubleAngleShape(RolledDoubleAngleShape toCopy)
            : base(toCopy)
        {
            this.mDepth = toCopy.mDepth;
            this.mWidth = toCopy.mWidth;
            this.mThickness = toCopy.mThickness;
            this.mCenterFillet = toCopy.mCenterFillet;
            this.mEdgeFillet = toCopy.mEdgeFillet;
            this.mSpacing = toCopy.mSpacing;

            SetupShape(true);
        }

        /// <summary>
        /// The defaults form a valid section: 5 deep, 10 wide in total, 0.5 thick legs, 0.25
        /// fillets and no gap, so each horizontal leg is 5 long.
        /// </summary>
        public RolledDoubleAngleShape()
            : base("Rolled Double Angle")
        { 
            mDepth = 5.0;
            mWidth = 10.0;
            mThickness = 0.5;
            mCenterFillet = 0.25;
            mEdgeFillet = 0.25;
            mSpacing = 0.0;

            SetupShape(true);
        }

        /// <summary>
        /// The constructor call is wrapped in a lambda so the base TryConstruct helper runs it and
        /// hands back a Return value.
        /// </summary>
        public static Return<RolledDoubleAngleShape> TryConstruct(double d, double b, double thickness, double centerFillet, double edgeFillet, double spacing)
        {
            return TryConstruct(() => new RolledDoubleAngleShape(d, b, thickness, centerFillet, edgeFillet, spacing));
        }
        #endregion

        #region Fields
        private double mDepth, mWidth;

        private double mThickness;

        private double mEdgeFillet;
        private double mCenterFillet;

        private double mSpacing;
        #endregion

        #region Properties
        public override BaseParametricShape Clone()
        {
            return new RolledDoubleAngleShape(this);
        }

        /// <summary>
        /// Lists depth, width, thickness and spacing in the small length unit without a unit label;
        /// the fillet radii are not shown.
        /// </summary>
        public override String DetailedName
        {
            get
            {
                return string.Format("{0} {1} x {2} x {3} x {4}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mSpacing, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
            }
        }

        /// <summary>
        /// Like every dimension setter here, this stores the value and then rebuilds the outlines
        /// with SetupShape(false); the setter itself does no validation.
        /// </summary>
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

        public double Spacing
        {
            get
            {
                return mSpacing;
            }
            set
            {
                mSpacing = value;

                SetupShape(false);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the message of the first rule that fails, or null when all pass;
        /// SetupShapeOutline asserts on that null. Each horizontal leg is Width / 2 - Spacing / 2
        /// long and must hold the thickness plus both fillets. With the defaults that leaves 5 -
        /// 0.25 - 0.25 = 4.5, so the thickness may go up to 4.5.
        /// </summary>
        public override String ValidateDimensions()
        {
            if (mDepth <= minDimension)
                return "Depth must be positive";
            if (mWidth <= minDimension)
                return "Width must be positive";
            if (mThickness <= minDimension)
                return "Thickness must be postivie";

            if (mEdgeFillet < 0)
                return "Edge fillet cannot be negative";
            if (mCenterFillet < 0)
                return "Center fillet radius cannot be negative";

            if (mSpacing < 0)
                return "Spacing cannot be negative";

            if (mThickness > mWidth / 2 - mSpacing / 2 - mCenterFillet - mEdgeFillet)
                return "Thickness too large";
            // The vertical leg, Depth tall, must likewise hold the thickness plus both fillet
            // radii.
            if (mThickness > mDepth - mCenterFillet - mEdgeFillet)
                return "Thickness too large";

            if (mEdgeFillet > mThickness)
                return "Edge fillet must be less than or equal to thickness.";
            // Keeps the straight inner face of the vertical leg, from y = EdgeFillet up to Depth -
            // Thickness - CenterFillet, at a length of zero or more.
            if (mCenterFillet > mDepth - mEdgeFillet - mThickness)
                return "Center fillet radius is too large";
            // With the defaults the allowed spacing is 10 - 2 * (0.25 + 0.5 + 0.25) = 8.
            if (mSpacing > mWidth - 2 * (mEdgeFillet + mThickness + mCenterFillet))
                return "Width too small";

            return null;
        }

        /// <summary>
        /// The first outline is the right-hand angle, started at its top-right corner. The second
        /// outline is its mirror image about Width / 2. The third point of each curved edge is the
        /// fillet center, one radius from both ends of the arc. With the defaults the right angle
        /// runs (10, 5), (5, 5), (5, 0), (5.25, 0), then arcs to (5.5, 0.25), rises to (5.5, 4.25),
        /// arcs to (5.75, 4.5), runs across to (9.75, 4.5) and arcs to (10, 4.75).
        /// </summary>
        protected override void SetupShapeOutline()
        {
            Debugging.AssertCondition(ValidateDimensions() == null, "Shape must be valid before setting outline");

            // mOutline2 gets a fresh list on each rebuild because this shape has a second,
            // separate outline; no hole is used.
            mOutline2 = new List<Arc2D>();
            mHole = null;

            // clockwise start point on stem
            Point3D outlineTL = new Point3D(mWidth, mDepth);
            // The back face of the right angle sits half the gap to the right of Width / 2.
            Point3D centerTL = new Point3D(mWidth / 2 + mSpacing / 2, mDepth);
            Point3D centerBL = new Point3D(centerTL.X, 0.0);
            Point3D sideBottomEdge = new Point3D(centerBL.X + mThickness - mEdgeFillet, 0.0);
            Point3D side1EndPoint = new Point3D(sideBottomEdge.X + mEdgeFillet, mEdgeFillet);
            Point3D web1StartPoint = new Point3D(side1EndPoint.X, mDepth - mThickness - mCenterFillet);
            Point3D web1EndPoint = new Point3D(web1StartPoint.X + mCenterFillet, mDepth - mThickness);
            Point3D sideTopEdge = new Point3D(mWidth - mEdgeFillet, web1EndPoint.Y);
            Point3D sideTopStart = new Point3D(mWidth, sideTopEdge.Y + mEdgeFillet);

            // clockwise start point on stem
            Point3D outlineBR = new Point3D(mWidth / 2 - mSpacing / 2, 0.0);
            Point3D centerTR = new Point3D(outlineBR.X, mDepth);
            Point3D outlineMR = new Point3D(0, mDepth);
            Point3D outlineTopStart = new Point3D(0, sideTopStart.Y);
            Point3D sideTopEdge2 = new Point3D(mEdgeFillet, sideTopEdge.Y);
            // The left angle mirrors the right one. With the defaults its root fillet runs from
            // (4.25, 4.5) to (4.5, 4.25) around (4.25, 4.25), and its tip fillet runs from (4.5,
            // 0.25) to (4.75, 0) around (4.75, 0.25).
            Point3D web2StartPoint = new Point3D(centerTR.X - mThickness - mCenterFillet, web1EndPoint.Y);
            Point3D web2EndPoint = new Point3D(web2StartPoint.X + mCenterFillet, web1StartPoint.Y);
            Point3D side2StartPoint = new Point3D(web2EndPoint.X, side1EndPoint.Y);
            Point3D side2EndPoint = new Point3D(side2StartPoint.X + mEdgeFillet, 0.0);
            Point3D sideBottomEdge2 = new Point3D(sideBottomEdge.X, side1EndPoint.Y);
            Point3D web1StartPoint2 = new Point3D(web1EndPoint.X, web1StartPoint.Y);
            Point3D sideTopEnd = new Point3D(sideTopEdge.X, sideTopStart.Y);
            Point3D sideTopStartPoint2 = new Point3D(sideTopEdge2.X, outlineTopStart.Y);
            Point3D web2StartPoint2 = new Point3D(web2StartPoint.X, web2EndPoint.Y);
            Point3D side2StartPoint2 = new Point3D(side2EndPoint.X, side2StartPoint.Y);
       
            // The right angle is traced as its top and back faces, the foot of the vertical leg,
            // the tip fillet, the inner face, the root fillet, the underside of the horizontal
            // leg, its tip fillet and its end face.
            AddStraightEdge(outlineTL, centerTL, mOutline, false);
            AddStraightEdge(centerTL, centerBL, mOutline, false);
            AddStraightEdge(centerBL, sideBottomEdge, mOutline, true);
            // The tip fillets sweep counterclockwise, while the root fillet between the legs
            // sweeps clockwise because it curves the other way along the path.
            AddCurvedEdge(sideBottomEdge, side1EndPoint, sideBottomEdge2, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(side1EndPoint, web1StartPoint, mOutline, true);
            AddCurvedEdge(web1StartPoint, web1EndPoint, web1StartPoint2, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(web1EndPoint, sideTopEdge, mOutline, true);
            AddCurvedEdge(sideTopEdge, sideTopStart, sideTopEnd, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(sideTopStart, outlineTL, mOutline, true);

            // The left angle follows the same sequence mirrored: up its back face, left along the
            // top to x = 0, down the outer end, along the leg underside and down the vertical leg
            // to its foot.
            AddStraightEdge(outlineBR, centerTR, mOutline2, false);
            AddStraightEdge(centerTR, outlineMR, mOutline2, false);
            AddStraightEdge(outlineMR, outlineTopStart, mOutline2, true);
            AddCurvedEdge(outlineTopStart, sideTopEdge2, sideTopStartPoint2, Sweep.CounterClockwise, mOutline2, true);
            AddStraightEdge(sideTopEdge2, web2StartPoint, mOutline2, true);
            AddCurvedEdge(web2StartPoint, web2EndPoint, web2StartPoint2, Sweep.Clockwise, mOutline2, true);
            AddStraightEdge(web2EndPoint, side2StartPoint, mOutline2, true);
            AddCurvedEdge(side2StartPoint, side2EndPoint, side2StartPoint2, Sweep.CounterClockwise, mOutline2, true);
            AddStraightEdge(side2EndPoint, outlineBR, mOutline2, true);
        }

        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();
        }

        /// <summary>
        /// The same marker is written before and after the data. Read checks the leading marker by
        /// shape name and compares the trailing one to it, so the field order must match on both
        /// sides.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            // write version
            stream.Write(20140923);

            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mThickness);
            stream.Write(mCenterFillet);
            stream.Write(mEdgeFillet);
            stream.Write(mSpacing);

            // write version
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // check version
            Int32 version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "Rolled Double Angle", 20140923);

            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mCenterFillet = stream.ReadDouble();
            mEdgeFillet = stream.ReadDouble();
            mSpacing = stream.ReadDouble();

            // check version
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            // Read stores the fields directly, bypassing the setters, so the outlines are rebuilt
            // here once all six are loaded.
            SetupShape(true);
        }

        /// <summary>
        /// Checks base equality first, then the type, then each dimension through
        /// DoubleUtility.Equals; the first mismatch returns false.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
                return false;

            RolledDoubleAngleShape rolledAngle = shape as RolledDoubleAngleShape;
            if (rolledAngle == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, rolledAngle.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, rolledAngle.Width))
                return false;
            if (!DoubleUtility.Equals(mThickness, rolledAngle.mThickness))
                return false;
            if (!DoubleUtility.Equals(mCenterFillet, rolledAngle.mCenterFillet))
                return false;
            if (!DoubleUtility.Equals(mEdgeFillet, rolledAngle.mEdgeFillet))
                return false;
            if (!DoubleUtility.Equals(mSpacing, rolledAngle.mSpacing))
                return false;

            return true;
        }
        #endregion
    }
}
