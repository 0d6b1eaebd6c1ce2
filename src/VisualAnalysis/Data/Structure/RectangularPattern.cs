/*
 * Holds the settings for copying in a grid along the global axes: a copy count and a spacing for
 * each of X, Y and Z, shown in a property grid through the attributes on each property. IsValid
 * returns the first reason the pattern cannot be made, or null.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class RectangularPattern : IXRARIX.Data.UIObject
    {
        #region Private Members
        private int mCopiesX;
        private int mCopiesY;
        private int mCopiesZ;
        private double mSpacingX;
        private double mSpacingY;
        private double mSpacingZ;
        #endregion
        #region Constructors
        /// <summary>
        /// All counts start at 0, so IsValid rejects a new object until at least one count is
        /// raised.
        /// </summary>
        public RectangularPattern()
            : base()
        {
            mCopiesX = 0;
            mCopiesY = 0;
            mCopiesZ = 0;
            mSpacingX = 0;
            mSpacingY = 0;
            mSpacingY = 0;
        }
        #endregion
        #region Properties
        [DisplayName("Copies in X")]
        [Category("Rectangular Copy")]
        [Description("The number of copies to make in the global X direction.")]
        public int CopiesX
        {
            get
            {
                return mCopiesX;
            }
            set
            {
                if (mCopiesX != value)
                {
                    mCopiesX = value;
                }
            }
        }
        [DisplayName("Copies in Y")]
        [Category("Rectangular Copy")]
        [Description("The number of copies to make in the global Y direction.")]
        public int CopiesY
        {
            get
            {
                return mCopiesY;
            }
            set
            {
                if (mCopiesY != value)
                {
                    mCopiesY = value;
                }
            }
        }
        [DisplayName("Copies in Z")]
        [Category("Rectangular Copy")]
        [Description("The number of copies to make in the global Z direction.")]
        public int CopiesZ
        {
            get
            {
                return mCopiesZ;
            }
            set
            {
                if (mCopiesZ != value)
                {
                    mCopiesZ = value;
                }
            }
        }
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Spacing in X")]
        [Category("Rectangular Copy")]
        [Description("The spacing between each copy in the global X direction")]
        public double SpacingX
        {
            get
            {
                return mSpacingX;
            }
            // The new value is compared through DoubleUtility.Equals rather than ==, unlike the
            // count setters, which use plain inequality.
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
        [Category("Rectangular Copy")]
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
        [Category("Rectangular Copy")]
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
            // The counts are summed, so one positive axis is enough: X = 2, Y = 0, Z = 0 passes
            // this step. A spacing is checked only for an axis with a positive count, against a
            // tolerance of 0.001. In that example a zero SpacingX returns the X message, while
            // SpacingY and SpacingZ are not looked at. The checks run X, then Y, then Z, and only
            // the first failure is reported. With X = 3 and Y = -1 the sum is 2, and Y is skipped
            // because its count is not above 0.
            if (mCopiesX + mCopiesY + mCopiesZ < 1)
            {
                return "Please specify at least one copy to make.";
            }
            else if (mCopiesX > 0 && IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingX, 0.001))
            {
                return "Please specify a non-zero X spacing distance.";
            }
            else if (mCopiesY > 0 && IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingY, 0.001))
            {
                return "Please specify a non-zero Y spacing distance.";
            }
            else if (mCopiesZ > 0 && IXRARIX.Core.Utility.DoubleUtility.IsZeroWithTolerance(mSpacingZ, 0.001))
            {
                return "Please specify a non-zero Z spacing distance.";
            }
            return null;
        }
        /// <summary>
        /// Shows every property in every category and does not consult the base class.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {

            return true;
        }
        #endregion
    }
}
