/*
 * Holds the settings for copying along a straight line: a copy count and a spacing in each global
 * direction, shown in a property grid through the attributes on each property. IsValid returns the
 * first reason the pattern cannot be made, or null once the count and spacing allow it.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class LinearPattern : IXRARIX.Data.UIObject
    {
        #region Private Members
        private int mCopies;
        private double mSpacingX;
        private double mSpacingY;
        private double mSpacingZ;
        #endregion
        #region Constructors
        /// <summary>
        /// The copy count starts at 0, so IsValid rejects a new object until Copies is set to at
        /// least 1. The spacing starts at 240 in X, 120 in Y and 0 in Z.
        /// </summary>
        public LinearPattern()
            : base()
        {
            mCopies = 0;
            mSpacingX = 240.0;
            mSpacingY = 120.0;
            mSpacingZ = 0;
        }
        #endregion
        #region Properties
        [DisplayName("Number of copies")]
        [Category("Linear Copy")]
        [Description("The number of copies to make.")]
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
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Spacing in X")]
        [Category("Linear Copy")]
        [Description("The spacing between each copy in the global X direction")]
        public double SpacingX
        {
            get
            {
                return mSpacingX;
            }
            // The new value is compared through DoubleUtility.Equals rather than ==, as in the
            // other two spacing setters.
            set
            {
                if (!IXRARIX.Core.Utility.DoubleUtility.Equals(mSpacingX, value))
                {
                    mSpacingX = value;
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Spacing in Y")]
        [Category("Linear Copy")]
        [Description("The spacing between each copy in the global Y direction")]
        public double SpacingY
        {
            get
            {
                return mSpacingY;
            }
            set
            {
                if (!IXRARIX.Core.Utility.DoubleUtility.Equals(mSpacingY, value))
                {
                    mSpacingY = value;
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Spacing in Z")]
        [Category("Linear Copy")]
        [Description("The spacing between each copy in the global Z direction")]
        public double SpacingZ
        {
            get
            {
                return mSpacingZ;
            }
            set
            {
                if (!IXRARIX.Core.Utility.DoubleUtility.Equals(mSpacingZ, value))
                {
                    mSpacingZ = value;
                }
            }
        }
        /// <summary>
        /// Returns string explaining why pattern cannot be created (if it can not be created...).
        /// Returns null if pattern can be created.
        /// </summary>
        public string IsValid()
        {
            // This check comes first, so a zero count is reported even when the spacing is also
            // zero.
            if (mCopies < 1)
            {
                return "Please specify at least one copy.";
            }
            // The pattern is rejected only when all three spacings are within 0.01 of zero, so one
            // usable direction is enough. For example, X = 0, Y = 0.005, Z = 0 fails, while X = 0,
            // Y = 0.5, Z = 0 passes.
            if (IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingX, 0.01) &&
                IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingY, 0.01) &&
                IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingZ, 0.01))
            {
                return "Please specify a non-zero spacing distance.";
            }
            return null;
        }
        #endregion
    }
}
