/*
 * Builds and updates one WPF Transform3DGroup per 3D visual, placing a model by scaling, rotating
 * and translating it onto a line segment and resizing it for selection and pixel size. The
 * constructor reads the ETTransformType flags and appends a fixed order of slots (pixel scale,
 * stretch, selection scale, line rotation, beta rotation, offset, shrink), filling each with a
 * shared identity-valued transform and recording its index. The Update methods later overwrite
 * those slots by index, so an index is only valid for the flags given at construction. Instances
 * with a pixel flag are kept in a static registry keyed by their exact flag combination, and
 * UpdatePixelSizeTransform rewrites child 0 of each registered instance. The static rotation
 * helpers compute the quaternion, axis-angle and beta rotations the slots receive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using CoreVector3D = IXRARIX.Core.Geometry.Vector3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// Each instance owns one Transform3DGroup, and WPF applies its children in the order they were
    /// added, so the slot order fixed in the constructor is also the order the steps act on the
    /// model: scale first, then rotate, then translate.
    /// </summary>
    public class VisualTransform
    {
        /// <summary>
        /// Bitmask flags combined with |; every check in this class tests a single bit with (mType
        /// &amp; flag) &gt; 0, so any combination is accepted and each present bit adds its own
        /// slot.
        /// </summary>
        [Flags]
        public enum ETTransformType
        {
            PIXEL_ALL_TRANFORM = 1,
            PIXEL_XY_TRANSFORM = 2,
            LINE_TRANSFORM = 4,
            SHAPE_LINE_TRANSFORM = 8,
            SELECTION_ALL_EXPANDER = 16,
            SMALL_SELECTION_XY_EXPANDER = 32,
            OFFSET_TRANSFORM = 64,
            SELECTION_SHRINK_TRANSFORM = 128,
            BIG_SELECTION_XY_EXPANDER = 256,
            MEDIUM_SELECTION_XY_EXPANDER = 512
        }

        #region Static Transforms

        /// <summary>
        /// Current pixel-size scales; UpdatePixelSizeTransform replaces these objects rather than
        /// changing them, because they are frozen once created.
        /// </summary>
        static private ScaleTransform3D PixelAllTransform = new ScaleTransform3D( 1, 1, 1 );
        static private ScaleTransform3D PixelXYTransform = new ScaleTransform3D( 1, 1, 1 );
        static private ScaleTransform3D PixelYTransform = new ScaleTransform3D( 1, 1, 1 );

        /// <summary>
        /// Shared transforms placed into many groups at once; the constructor freezes them on first
        /// use, since a frozen Freezable can be shared between groups and cannot be changed
        /// afterwards.
        /// </summary>
        public static ScaleTransform3D UnitScaleTransform = new ScaleTransform3D( 1, 1, 1 );
        public static ScaleTransform3D SmallShrinkTransform = new ScaleTransform3D( 0.98, 0.98, 0.98 );
        public static RotateTransform3D UnitRotationTransform = new RotateTransform3D();
        public static ScaleTransform3D BigSelectionXYTransform = new ScaleTransform3D( 2.5, 2.5, 1 );
        public static ScaleTransform3D MediumSelectionXYTransform = new ScaleTransform3D( 1.5, 1.5, 1 );
        public static ScaleTransform3D SmallSelectionXYTransform = new ScaleTransform3D( 1.5, 1.5, 1 );
        public static ScaleTransform3D SelectionAllTransform = new ScaleTransform3D( 1.3, 1.3, 1.3 );
        public static ScaleTransform3D ShrinkAllTransform = new ScaleTransform3D( 0.7, 0.7, 0.7 );
        /// <summary>
        /// Static flag so the freezing block runs only on the first constructor call across all
        /// instances.
        /// </summary>
        static private bool NeedsFreeze = true;
        #endregion

        /// <summary>
        /// Registry of instances that hold a pixel-scale slot, grouped by their full flag value;
        /// entries stay referenced here until ClearTransform or ClearTransforms removes them.
        /// </summary>
        private static Dictionary<ETTransformType, List<VisualTransform>> mTransFormList = new Dictionary<ETTransformType, List<VisualTransform>>();
        /// <summary>
        /// Set to true by UpdateLineLocation, UpdatePosition, UpdateRotation and TwoAxisRotation,
        /// but not by UpdateSelection.
        /// </summary>
        public bool mHasBeenSet = false;

        #region Member Variables
        private ETTransformType mType;
        private Transform3DGroup mTransform;
        /// <summary>
        /// Child indices into mTransform for each slot, or -1 when the flags did not create that
        /// slot; the Update methods write to these indices without adding children.
        /// </summary>
        private int lineTransformLocation = -1, stretchTransformLocation = -1, betaTransformLocation = -1, selectionTransformLocation = -1, offsetTransformLocation = -1, shrinkTransformLocation = -1;
        /// <summary>
        /// Pivot used by the shrink slot; it is captured when UpdateSelection builds the shrink
        /// group, so setting Centroid later has no effect until UpdateSelection runs again.
        /// </summary>
        private Vector3D mCentroid = new Vector3D( 0, 0, 0 );
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the group by appending slots in a fixed order, with each slot's index equal to
        /// the child count at that moment. For example, PIXEL_XY_TRANSFORM | LINE_TRANSFORM |
        /// SMALL_SELECTION_XY_EXPANDER | OFFSET_TRANSFORM gives pixel 0, stretch 1, selection 2,
        /// line rotation 3 and offset 4.
        /// </summary>
        public VisualTransform( ETTransformType type )
        {
            mType = type;

            mTransform = new Transform3DGroup();

            if (NeedsFreeze)
            {
                NeedsFreeze = false;
                UnitScaleTransform.Freeze();
                UnitRotationTransform.Freeze();
                BigSelectionXYTransform.Freeze();
                SmallSelectionXYTransform.Freeze();
                SelectionAllTransform.Freeze();
                ShrinkAllTransform.Freeze();
                SmallShrinkTransform.Freeze();
                PixelAllTransform.Freeze();
                PixelXYTransform.Freeze();
                PixelYTransform.Freeze();
            }
            bool addToListTF = false;
            // Only one pixel slot is added, PIXEL_ALL taking precedence over PIXEL_XY, and being
            // first it is always child 0, which UpdatePixelSizeTransform relies on.
            if ((type & ETTransformType.PIXEL_ALL_TRANFORM) > 0)
            {
                mTransform.Children.Add( PixelAllTransform );
                addToListTF = true;
            }
            else if ((type & ETTransformType.PIXEL_XY_TRANSFORM) > 0)
            {
                mTransform.Children.Add( PixelXYTransform );
                addToListTF = true;
            }

            // The stretch slot comes before the rotation, so the scale along local Z is applied
            // while the model still lies along Z, before it is turned onto the line.
            if ((type & ETTransformType.LINE_TRANSFORM) > 0 || (type & ETTransformType.SHAPE_LINE_TRANSFORM) > 0)
            {
                stretchTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitScaleTransform );
            }
            // Any of the four expander flags shares the single selection slot; UpdateSelection
            // chooses the scale that goes into it.
            if ((type & ETTransformType.SMALL_SELECTION_XY_EXPANDER) > 0 || (type & ETTransformType.SELECTION_ALL_EXPANDER) > 0 ||
                (type & ETTransformType.BIG_SELECTION_XY_EXPANDER) > 0 || (type & ETTransformType.MEDIUM_SELECTION_XY_EXPANDER) > 0)
            {
                selectionTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitScaleTransform );
            }
            // Placeholder for the rotation that turns local Z onto the line direction; LINE and
            // SHAPE_LINE both get it.
            if ((type & ETTransformType.LINE_TRANSFORM) > 0 || (type & ETTransformType.SHAPE_LINE_TRANSFORM) > 0)
            {
                lineTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitRotationTransform );
            }
            // Only SHAPE_LINE gets the beta slot; it sits after the line rotation, so it spins the
            // already aligned model about the line.
            if ((type & ETTransformType.SHAPE_LINE_TRANSFORM) > 0)
            {
                betaTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitRotationTransform );
            }
            // The offset slot starts as a unit scale, that is identity, and UpdatePosition later
            // replaces it with a translation.
            if ((type & ETTransformType.OFFSET_TRANSFORM) > 0)
            {
                offsetTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitScaleTransform );
            }
            // The shrink slot is last, so its scale about mCentroid acts on the final placed
            // geometry.
            if ((type & ETTransformType.SELECTION_SHRINK_TRANSFORM) > 0)
            {
                shrinkTransformLocation = mTransform.Children.Count();
                mTransform.Children.Add( UnitScaleTransform );
            }

            // Only pixel-flagged instances are registered, because only they hold a slot that
            // UpdatePixelSizeTransform must refresh.
            if (addToListTF)
            {
                List<VisualTransform> list;
                if (!mTransFormList.TryGetValue( mType, out list ))
                {
                    list = new List<VisualTransform>();
                    mTransFormList.Add( mType, list );
                }
                list.Add( this );
            }
        }

        /// <summary>
        /// Leaves mType at zero, so no flag checks pass: the group holds only an identity child,
        /// the Update methods change no child, and the instance is not registered.
        /// </summary>
        public VisualTransform()
        {
            lineTransformLocation = -1;
            stretchTransformLocation = -1;
            betaTransformLocation = -1;
            selectionTransformLocation = -1;
            offsetTransformLocation = -1;
            shrinkTransformLocation = -1;
            mCentroid = new Vector3D( 0, 0, 0 );

            mTransform = new Transform3DGroup();
            mTransform.Children.Add( Transform3D.Identity );
        }
        #endregion

        #region Properties
        public ETTransformType Type
        {
            get
            {
                return mType;
            }
        }

        public Transform3DGroup Transform
        {
            get
            {
                return mTransform;
            }
        }

        public bool HasBeenSet
        {
            get
            {
                return mHasBeenSet;
            }
            set
            {
                mHasBeenSet = value;
            }
        }

        /// <summary>
        /// True when the constructor put a pixel-scale transform at child 0.
        /// </summary>
        public bool NeedsPixelSizeTransform
        {
            get
            {
                return ((mType & ETTransformType.PIXEL_ALL_TRANFORM) > 0 || (mType & ETTransformType.PIXEL_XY_TRANSFORM) > 0);
            }
        }

        /// <summary>
        /// Write-only pivot for the selection shrink; assign it before calling UpdateSelection.
        /// </summary>
        public Vector3D Centroid
        {
            set
            {
                mCentroid = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the registry with an empty one; existing groups keep whatever pixel scale they
        /// hold and no longer receive later pixel-size updates.
        /// </summary>
        public static void ClearTransforms()
        {
            mTransFormList = new Dictionary<ETTransformType, List<VisualTransform>>();
        }

        /// <summary>
        /// Removes one instance from its flag list so pixel-size updates stop reaching it; null, or
        /// an instance that was never registered, is ignored.
        /// </summary>
        public static void ClearTransform( VisualTransform tr )
        {
            List<VisualTransform> list;
            if (tr != null && mTransFormList.TryGetValue( tr.mType, out list ))
            {
                list.Remove( tr );
            }
        }

        /// <summary>
        /// Returns the rotation that turns the +Z axis onto extrudeVector, built as a quaternion
        /// from the cross product and the half-angle.
        /// </summary>
        private static RotateTransform3D CalculateRotationTransform( Vector3D extrudeVector )
        {
            CoreVector3D zAxis = new CoreVector3D( 0.0, 0.0, 1.0 );

            CoreVector3D extAxis = new CoreVector3D( extrudeVector.X, extrudeVector.Y, extrudeVector.Z );
            extAxis.Normalize();

            double dot = zAxis.Dot( extAxis );

            CoreVector3D crossAxis = new CoreVector3D();

            Quaternion rotation;

            // When the direction is nearly opposite to Z, s tends to zero and 1 / s would blow up,
            // so a half-turn (w = 0) about x × z = (0, -1, 0) is used instead, which sends Z to
            // -Z.
            if (dot < -0.9999)
            {
                crossAxis = (new CoreVector3D( 1, 0, 0 )).Cross( zAxis );

                rotation = new Quaternion( crossAxis.X, crossAxis.Y, crossAxis.Z, 0.0 );
            }
            else
            {
                crossAxis = zAxis.Cross( extAxis );

                // s = sqrt(2(1 + cos θ)) = 2cos(θ/2), so crossAxis / s has length sin(θ/2) and w =
                // cos(θ/2). For example, extrudeVector (1, 0, 0) gives dot 0, s = √2 and cross (0,
                // 1, 0), which is 90° about Y and sends Z to X.
                double s = Math.Sqrt( (1 + dot) * 2 );
                double invS = 1 / s;

                rotation = new Quaternion( crossAxis.X * invS, crossAxis.Y * invS, crossAxis.Z * invS, s / 2 );
            }

            return new RotateTransform3D( new QuaternionRotation3D( rotation ) );
        }

        /// <summary>
        /// Rotation that points local Z along the segment from v1 to v2.
        /// </summary>
        public static RotateTransform3D LineRotationTransform( Vector3D v1, Vector3D v2 )
        {
            return CalculateRotationTransform( v2 - v1 );
        }

        public static RotateTransform3D LineRotationTransform( Point3D p1, Point3D p2 )
        {
            return CalculateRotationTransform( new Vector3D( p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z ) );
        }

        /// <summary>
        /// Finds the spin about the line axis that brings the model's local Y, after
        /// lineRotationTransform, as close as possible to requiredLocalY. A null requiredLocalY
        /// yields an identity rotation.
        /// </summary>
        public static RotateTransform3D BetaAngleRotationTransform( Point3D p1, Point3D p2, IVector3D requiredLocalY, RotateTransform3D lineRotationTransform )
        {
            if (requiredLocalY == null)
            {
                return new RotateTransform3D();
            }

            Vector3D lineDir = new Vector3D( p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z );
            lineDir.Normalize();

            Vector3D LocalYaxis = new Vector3D( 0, 1, 0 );
            // Local Y as it currently ends up after the line rotation alone.
            Vector3D currentLocalY = lineRotationTransform.Transform( LocalYaxis );
            currentLocalY.Normalize();

            Vector3D requiredLocalYV = new Vector3D( requiredLocalY.X, requiredLocalY.Y, requiredLocalY.Z );
            requiredLocalYV.Normalize();

            AxisAngleRotation3D axisAngleDir = new AxisAngleRotation3D();
            double radianAngle = 0;

            //Find Angle
            double dot = Vector3D.DotProduct( requiredLocalYV, currentLocalY );

            // Rounding can push a dot product of unit vectors slightly outside [-1, 1], where
            // Math.Acos returns NaN, so the value is clamped.
            if (dot < -1)
            {
                dot = -1;
            }
            else if (dot > 1)
            {
                dot = 1;
            }

            // Acos gives only the unsigned angle, so both +angle and -angle are tried below.
            radianAngle = Math.Acos( dot );

            axisAngleDir.Angle = (radianAngle * 180.0) / Math.PI;
            axisAngleDir.Axis = lineDir;

            RotateTransform3D rotation = new RotateTransform3D( axisAngleDir );

            // The check applies the line rotation and then the candidate rotation, the same order
            // these two occupy in mTransform.
            double dotTest = Vector3D.DotProduct( new Transform3DGroup() { Children = { lineRotationTransform, rotation } }.Transform( LocalYaxis ), requiredLocalYV );
            if (dotTest < -1)
            {
                dotTest = -1;
            }
            else if (dotTest > 1)
            {
                dotTest = 1;
            }

            RotateTransform3D rotation2 = new RotateTransform3D( new AxisAngleRotation3D() {
                Angle = -axisAngleDir.Angle,
                Axis = lineDir 
            } );
            double dotTest2 = Vector3D.DotProduct( new Transform3DGroup() { Children = { lineRotationTransform, rotation2 } }.Transform( LocalYaxis ), requiredLocalYV );

            // Keeps whichever sign brings the transformed Y closer to the required Y, that is,
            // whose dot product is nearer to 1.
            if(Math.Abs(1-dotTest) < Math.Abs(1-dotTest2))
            {
                return rotation;
            }
            else
            {
                return rotation2;
            }
        }

        /// <summary>
        /// Fraction of the segment removed from each end when shrinkAxially is set; with 0.05,
        /// points (0,0,0) and (10,0,0) become (0.5,0,0) and (9.5,0,0), a length of 9.
        /// </summary>
        public static double axialShrink = 0.05;

        /// <summary>
        /// Places a model built along unit +Z from p1 to p2: the stretch sets the Z scale to the
        /// segment length, the rotation turns Z onto the direction, the beta slot sets the spin
        /// about the line and the offset moves the origin to p1. The entireObjectShrinkFactor value
        /// scales X and Y.
        /// </summary>
        public void UpdateLineLocation( Point3D p1, Point3D p2, IVector3D localY, bool omitStretch = false, bool shrinkAxially = false, double entireObjectShrinkFactor = 1 )
        {
            // p1 and p2 are Point3D structs passed by value, so the caller's points are unchanged
            // by this trimming.
            if (shrinkAxially)
            {
                double xDiff = (p2.X - p1.X);
                double yDiff = (p2.Y - p1.Y);
                double zDiff = (p2.Z - p1.Z);
                p1.X += xDiff * axialShrink;
                p1.Y += yDiff * axialShrink;
                p1.Z += zDiff * axialShrink;
                p2.X -= xDiff * axialShrink;
                p2.Y -= yDiff * axialShrink;
                p2.Z -= zDiff * axialShrink;
            }
            if ((mType & ETTransformType.LINE_TRANSFORM) > 0 || (mType & ETTransformType.SHAPE_LINE_TRANSFORM) > 0)
            {
                Vector3D diff = new Vector3D( p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z );

                if (!omitStretch)
                {
                    // When omitStretch is true the stretch slot keeps its earlier value, including
                    // the initial unit scale.
                    mTransform.Children[stretchTransformLocation] = new ScaleTransform3D( entireObjectShrinkFactor, entireObjectShrinkFactor, diff.Length );
                }
                // Written before the beta step, which reads this slot back as its reference
                // rotation.
                mTransform.Children[lineTransformLocation] = LineRotationTransform( p1, p2 );
            }


            if ((mType & ETTransformType.OFFSET_TRANSFORM) > 0)
            {
                // The translation goes to p1, so the model's local origin sits at the segment's
                // start.
                UpdatePosition( p1.X, p1.Y, p1.Z );
            }

            if ((mType & ETTransformType.SHAPE_LINE_TRANSFORM) > 0)
            {
                mTransform.Children[betaTransformLocation] = BetaAngleRotationTransform( p1, p2, localY, (RotateTransform3D)mTransform.Children[lineTransformLocation] );
            }
            mHasBeenSet = true;
        }

        /// <summary>
        /// Swaps the selection slot between a preset scale and the unit scale, and replaces the
        /// shrink slot with a scale about mCentroid: 0.7 when selected, 0.98 when not.
        /// </summary>
        public void UpdateSelection( bool isSelected )
        {
            // Types with neither a selection expander nor a shrink slot have nothing to update
            // here, so the method returns early. The SELECTION_SHRINK_TRANSFORM branch below runs
            // on its own, with or without an expander.
            if ((selectionTransformLocation < 0 || selectionTransformLocation >= mTransform.Children.Count()) && shrinkTransformLocation < 0)
            {
                return;
            }

            // If several expander flags are set, the first match in this order wins: SMALL, BIG,
            // MEDIUM, then ALL.
            if ((mType & ETTransformType.SMALL_SELECTION_XY_EXPANDER) > 0)
            {
                if (isSelected)
                {
                    mTransform.Children[selectionTransformLocation] = SmallSelectionXYTransform;
                }
                else
                {
                    mTransform.Children[selectionTransformLocation] = UnitScaleTransform;
                }
            }
            else if ((mType & ETTransformType.BIG_SELECTION_XY_EXPANDER) > 0)
            {
                if (isSelected)
                {
                    mTransform.Children[selectionTransformLocation] = BigSelectionXYTransform;
                }
                else
                {
                    mTransform.Children[selectionTransformLocation] = UnitScaleTransform;
                }
            }
            else if ((mType & ETTransformType.MEDIUM_SELECTION_XY_EXPANDER) > 0)
            {
                if (isSelected)
                {
                    mTransform.Children[selectionTransformLocation] = MediumSelectionXYTransform;
                }
                else
                {
                    mTransform.Children[selectionTransformLocation] = UnitScaleTransform;
                }
            }
            else if ((mType & ETTransformType.SELECTION_ALL_EXPANDER) > 0)
            {
                if (isSelected)
                {
                    mTransform.Children[selectionTransformLocation] = SelectionAllTransform;
                }
                else
                {
                    mTransform.Children[selectionTransformLocation] = UnitScaleTransform;
                }
            }
            if ((mType & ETTransformType.SELECTION_SHRINK_TRANSFORM) > 0)
            {
                if (shrinkTransformLocation >= mTransform.Children.Count())
                {
                    return;
                }
                // Translate by -centroid, scale, then translate back, so the scale is about the
                // centroid. With centroid (10,0,0) and factor 0.7, the point (20,0,0) maps to
                // (10,0,0), then (7,0,0), then (17,0,0).
                if (isSelected)
                {
                    Transform3DGroup transN = new Transform3DGroup();
                    transN.Children.Add( new TranslateTransform3D( -mCentroid ) );
                    transN.Children.Add( ShrinkAllTransform );
                    transN.Children.Add( new TranslateTransform3D( mCentroid ) );
                    mTransform.Children[shrinkTransformLocation] = transN;
                }
                else
                {
                    Transform3DGroup transNR = new Transform3DGroup();
                    transNR.Children.Add( new TranslateTransform3D( -mCentroid ) );
                    transNR.Children.Add( SmallShrinkTransform );
                    transNR.Children.Add( new TranslateTransform3D( mCentroid ) );
                    mTransform.Children[shrinkTransformLocation] = transNR;
                }
            }
        }

        /// <summary>
        /// Writes a translation into the offset slot when OFFSET_TRANSFORM is set; it marks the
        /// instance as set either way.
        /// </summary>
        public void UpdatePosition( double x, double y, double z )
        {
            if ((mType & ETTransformType.OFFSET_TRANSFORM) > 0)
            {
                mTransform.Children[offsetTransformLocation] = new TranslateTransform3D( x, y, z );
            }

            mHasBeenSet = true;
        }

        /// <summary>
        /// Replaces the line-rotation slot with the rotation that turns _originalAxis onto
        /// _finalAxis; types without that slot change nothing but are still marked as set.
        /// </summary>
        public void UpdateRotation( IVector3D _originalAxis, IVector3D _finalAxis )
        {
            if (lineTransformLocation >= 0)
            {
                mTransform.Children[lineTransformLocation] = VisualTransform.SingleAxisRotation( _originalAxis, _finalAxis );
            }
            mHasBeenSet = true;
        }

        /// <summary>
        /// Axis-angle rotation between two directions after normalizing both. Equal directions
        /// return the shared frozen unit rotation, opposite ones a 180° turn about a perpendicular
        /// axis, and other cases the cross product as axis with acos(dot) as angle. For example,
        /// (1,0,0) to (0,1,0) gives 90° about (0,0,1).
        /// </summary>
        public static Transform3D SingleAxisRotation( IVector3D _originalAxis, IVector3D _finalAxis )
        {
            CoreVector3D fromAxis = new CoreVector3D( _originalAxis );
            CoreVector3D finalAxis = new CoreVector3D( _finalAxis );

            fromAxis.Normalize();
            finalAxis.Normalize();

            double dot = IVector3DExtensions.Dot( fromAxis, finalAxis );

            // Equality here uses the tolerance of DoubleUtility.Equals, so nearly parallel axes
            // also count as no rotation.
            if (DoubleUtility.Equals( dot, 1 ))
            {
                return VisualTransform.UnitRotationTransform;
            }
            // For opposite directions the cross product is zero and gives no axis, so a second
            // vector is made by swapping two unequal components. For example, (0,0,1) has equal X
            // and Y, so Y and Z are swapped to give (0,1,0); crossing gives (-1,0,0), and 180°
            // about it sends Z to -Z.
            if (DoubleUtility.Equals( dot, -1 ))
            {
                CoreVector3D cross2 = new CoreVector3D(fromAxis);
                if (!DoubleUtility.Equals( cross2.X, cross2.Y ))
                {
                    double tempValue = cross2.Y;
                    cross2.Y = cross2.X;
                    cross2.X = tempValue;
                }
                else if (!DoubleUtility.Equals( cross2.Y, cross2.Z ))
                {
                    double tempValue = cross2.Z;
                    cross2.Z = cross2.Y;
                    cross2.Y = tempValue;
                }
                else
                {
                    double tempValue = cross2.X;
                    cross2.X = cross2.Z;
                    cross2.Z = tempValue;
                }
                if (cross2.Length > 0)
                {
                    CoreVector3D cross = IVector3DExtensions.Cross( fromAxis, cross2 );
                    double angleInDegrees = 180;
                    return new RotateTransform3D( new AxisAngleRotation3D( new Vector3D( cross.X, cross.Y, cross.Z ), angleInDegrees ) );
                }
            }
            else
            {
                // The cross product's length is sin θ, not 1; AxisAngleRotation3D uses only the
                // axis direction, so its length does not change the result.
                CoreVector3D cross = IVector3DExtensions.Cross( fromAxis, finalAxis );
                if (cross.Length > 0)
                {
                    double angleInDegrees = Math.Acos( IVector3DExtensions.Dot( fromAxis, finalAxis ) ) * 180 / Math.PI;
                    return new RotateTransform3D( new AxisAngleRotation3D( new Vector3D( cross.X, cross.Y, cross.Z ), angleInDegrees ) );
                }
            }
            // Reached when no rotation axis could be formed: a zero cross product, or a zero
            // second vector in the opposite case.
            return System.Windows.Media.Media3D.Transform3D.Identity;
        }

        /// <summary>
        /// Only for SHAPE_LINE types: the line slot first turns local X onto _xAxis, then the beta
        /// slot spins about _xAxis until local Y meets _yAxis. The acos step gives the true angle
        /// only when _xAxis and _yAxis are unit length and perpendicular, so that both cross
        /// products are unit vectors.
        /// </summary>
        public void TwoAxisRotation( IVector3D _xAxis, IVector3D _yAxis )
        {
            if ((mType & ETTransformType.SHAPE_LINE_TRANSFORM) <= 0)
            {
                return;
            }
            UpdateRotation( new CoreVector3D( 1, 0, 0 ), _xAxis );
            // For a pure rotation about the origin, transforming the point (0,1,0) gives the same
            // result as transforming the Y direction vector.
            Point3D transpYAxis = mTransform.Children[lineTransformLocation].Transform( new Point3D( 0, 1, 0 ) );
            CoreVector3D transYAxis = new CoreVector3D( transpYAxis.X, transpYAxis.Y, transpYAxis.Z );

            double dot = IVector3DExtensions.Dot( transYAxis, _yAxis );

            // The equality checks use DoubleUtility.Equals tolerance; a _yAxis that is not unit
            // length fails both of them and falls to the general case.
            if (DoubleUtility.Equals( dot, 1 ))
            {
                mTransform.Children[betaTransformLocation] = System.Windows.Media.Media3D.Transform3D.Identity;
            }
            else if (DoubleUtility.Equals( dot, -1 ))
            {
                // Opposite Y directions need a half-turn about _xAxis, because there the cross
                // products below would be zero.
                AxisAngleRotation3D axRot = new AxisAngleRotation3D();
                axRot.Angle = 180;
                axRot.Axis = new Vector3D( _xAxis.X, _xAxis.Y, _xAxis.Z );
                mTransform.Children[betaTransformLocation] = new RotateTransform3D( axRot );
            }
            else
            {
                // Both cross products lie in the plane perpendicular to _xAxis, so their dot
                // product is the cosine of the spin angle between the current Y and the required
                // Y.
                CoreVector3D temp = IVector3DExtensions.Cross( _xAxis, transYAxis );
                CoreVector3D cross = IVector3DExtensions.Cross( _xAxis, _yAxis );

                double dot2 = IVector3DExtensions.Dot( temp, cross );

                double rotation = Math.Acos( dot2 );
                // If the required Y equals cos θ · transY + sin θ · (x × transY), then -transY ·
                // (x × y) = sin θ, so its sign gives the turn direction that Acos cannot.
                dot = -IVector3DExtensions.Dot( transYAxis, cross );

                AxisAngleRotation3D axRot = new AxisAngleRotation3D();
                axRot.Angle = (Math.Sign( dot ) * rotation) * 180 / Math.PI;
                axRot.Axis = new Vector3D( _xAxis.X, _xAxis.Y, _xAxis.Z );
                mTransform.Children[betaTransformLocation] = new RotateTransform3D( axRot );
            }
            mHasBeenSet = true;
        }

        /// <summary>
        /// Rebuilds and freezes the pixel scales, then writes them into child 0 of every registered
        /// instance; instances created later pick up the new static values in their constructor.
        /// </summary>
        public static void UpdatePixelSizeTransform( double pixelSize )
        {
            PixelAllTransform = new ScaleTransform3D( pixelSize, pixelSize, pixelSize );
            PixelAllTransform.Freeze();
            PixelXYTransform = new ScaleTransform3D( pixelSize, pixelSize, 1 );
            PixelXYTransform.Freeze();
            PixelYTransform = new ScaleTransform3D( 1, pixelSize, 1 );
            PixelYTransform.Freeze();
            // The pixel slot is always child 0, so index 0 is written directly without a stored
            // location; flag precedence matches the constructor's PIXEL_ALL-before-PIXEL_XY
            // choice.
            foreach (VisualTransform tr in mTransFormList.SelectMany( pair => pair.Value ))
            {
                if ((tr.mType & ETTransformType.PIXEL_ALL_TRANFORM) > 0)
                {
                    tr.mTransform.Children[0] = PixelAllTransform;
                }
                else if ((tr.mType & ETTransformType.PIXEL_XY_TRANSFORM) > 0)
                {
                    tr.mTransform.Children[0] = PixelXYTransform;
                }
            }
        }
        #endregion
    }
}
