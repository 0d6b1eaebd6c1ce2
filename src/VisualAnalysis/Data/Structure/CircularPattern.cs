/*
 * Holds the settings for a copy about an axis: which global axis, a center point chosen through a
 * PointSelection, the number of copies, an angle, and whether member beta angles turn as well. The
 * attributes on each property and the EnumConverter override give a property grid its labels and
 * choices. IncrementAngle turns the entered angle into a per-copy step according to TypeOfAngle.
 * IsValid returns the first message that blocks generation, or null when the settings are usable.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class CircularPattern : IXRARIX.Data.UIObject
    {
        #region Private Members
        private IXRARIX.Core.Interfaces.Cartesian mRotationAxis;
        private PointSelection mCenterPoint;
        private int mCopies;
        private AngleType mAngleType;
        private double mAngle;
        private bool mRotateBetaAngle;
        #endregion
        #region Constructors
        /// <summary>
        /// The defaults give one copy through a full turn of 2π about Z. mAngleType is not set
        /// here, so it starts at TotalAngleOfRotation, the enum's first value, and IncrementAngle
        /// is then 2π / 1 = 2π. The nodes list is handed to the center point so it can offer those
        /// nodes by name.
        /// </summary>
        public CircularPattern(IReadOnlyList<INamedPoint> nodes)
            : base()
        {
            mRotationAxis = IXRARIX.Core.Interfaces.Cartesian.Z;
            mCenterPoint = new PointSelection("Circular Copy", "Center", nodes);
            mCopies = 1;
            mAngle = 2 * Math.PI;
            mRotateBetaAngle = false;
        }
        #endregion
        #region Static Members
        /// <summary>
        /// Maps each display label to an axis value and is returned by EnumConverter for
        /// RotationAxis. The keys are the texts a user sees.
        /// </summary>
        public static Dictionary<string, Enum> mRotationAxisMap =
            new Dictionary<string, Enum>
            {
                { "X Axis", IXRARIX.Core.Interfaces.Cartesian.X },
                { "Y Axis", IXRARIX.Core.Interfaces.Cartesian.Y },
                { "Z Axis", IXRARIX.Core.Interfaces.Cartesian.Z }
            };
        /// <summary>
        /// Maps each display label to an AngleType value and is returned by EnumConverter for
        /// TypeOfAngle.
        /// </summary>
        public static Dictionary<string, Enum> mAngleTypeMap =
            new Dictionary<string, Enum>
            {
                { "Total angle of rotation", AngleType.TotalAngleOfRotation },
                { "Spacing between copies", AngleType.SpacingBetweenCopies }
            };
        #endregion
        #region Enums
        public enum AngleType
        {
            TotalAngleOfRotation,
            SpacingBetweenCopies
        }
        #endregion
        #region Properties
        [DisplayName("Rotation Axis")]
        [Category("Circular Copy")]
        [Description("The axis to rotate the copies about")]
        public IXRARIX.Core.Interfaces.Cartesian RotationAxis
        {
            get
            {
                return mRotationAxis;
            }
            set
            {
                if (mRotationAxis != value)
                {
                    mRotationAxis = value;
                }
            }
        }
        public PointSelection CenterPoint
        {
            get
            {
                return mCenterPoint;
            }
        }
        [DisplayName("Number of copies")]
        [Category("Circular Copy")]
        [Description("The total number of copies to make.")]
        public int Copies
        {
            get
            {
                return mCopies;
            }
            set
            {
                if (mCopies != value)
                {
                    mCopies = value;
                }
            }
        }
        [DisplayName("Type of angle")]
        [Category("Circular Copy")]
        [Description("Choose whether to enter the total angle or the angle spacing between copies.")]
        public AngleType TypeOfAngle
        {
            get
            {
                return mAngleType;
            }
            set
            {
                if (mAngleType != value)
                {
                    mAngleType = value;
                }
            }
        }
        [DisplayName("Angle")]
        [Category("Circular Copy")]
        [Units(IXRARIX.Core.Units.ETUnit.ANGLE_UNIT)]
        [Description("The incremental angle between copies or the total angle to be used.")]
        public double Angle
        {
            get
            {
                return mAngle;
            }
            set
            {
                if (mAngle != value)
                {
                    mAngle = value;
                }
            }
        }
        /// <summary>
        /// Gives the step between neighbouring copies. With a total angle of 2π and 4 copies it
        /// returns 2π / 4 = π/2. With SpacingBetweenCopies the entered angle is already the step
        /// and is returned as is. A copy count below 1 also returns the angle unchanged, which
        /// keeps the division from using zero.
        /// </summary>
        [Browsable(false)]
        public double IncrementAngle
        {
            get
            {
                if (mAngleType == AngleType.SpacingBetweenCopies || mCopies < 1)
                {
                    return mAngle;
                }
                else
                {
                    return mAngle / mCopies;
                }
            }
        }
        [DisplayName("Rotate member beta angle")]
        [Category("Circular Copy")]
        [Description("Members will also rotate about their own axes if the axis is parallel to the axis of rotation.")]
        public bool RotateBetaAngle
        {
            get
            {
                return mRotateBetaAngle;
            }
            set
            {
                if (mRotateBetaAngle != value)
                {
                    mRotateBetaAngle = value;
                }
            }
        }
        /// <summary>
        /// Matches on the property name as text, so renaming RotationAxis or TypeOfAngle must be
        /// mirrored in these strings. Other names fall through to the base class.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "RotationAxis")
            {
                return mRotationAxisMap;
                
            }
            else if (propertyName == "TypeOfAngle")
            {
                return mAngleTypeMap;
            }
            return base.EnumConverter(propertyName);
        }
        /// <summary>
        /// The checks run in order and the first failure wins, so a bad copy count is reported
        /// before a zero angle. The angle counts as zero when it lies within 0.01 of zero, in
        /// whatever unit mAngle is held.
        /// </summary>
        public string IsValid()
        {
            if (mCenterPoint == null)
            {
                return "Please specify a good center point for circular generation.";
            }
            if (mCopies < 1)
            {
                return "Please specify a positive number of copies for circular generation.";
            }
            else if (IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mAngle, 0.01))
            {
                return "Please specify a nonzero angle for circular generation.";
            }
            return null;
        }
        #endregion
    }
}
