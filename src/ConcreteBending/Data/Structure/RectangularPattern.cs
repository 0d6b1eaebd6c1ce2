using System;
using System.Drawing.Design;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using ComponentModel = System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//- A rectangular pattern is used to generate multiple instances of a set of structure objects
	//- You specify a spacing for each direction and a number of copies per direction.  The 
	//  directions are always parallel to the Global X and Y axes of the structure
	//- Note, this may generate overlapping locations...it just checks to see if the structure
	//  object has already been defined
	public class RectangularPattern : UIObject
	{
		//- The private version of the variables that can be seen by the user
		private int mCopiesX;
		private int mCopiesY;
		private double mSpacingX;
		private double mSpacingY;

		//- Creates a pattern spacer (just default constructor)
		public RectangularPattern() : base()
		{
			// All counts and spacings start at zero, so a fresh pattern fails IsValid until the
			// user enters at least one copy.
			mCopiesX = 0;
			mCopiesY = 0;
			mSpacingX = 0;
			mSpacingY = 0;
			mSpacingY = 0;
		}

		//- The number of x copies
		[ComponentModel.Category("Rectangular Copy")]
		[ComponentModel.DisplayName("Copies in X")]
		[ComponentModel.Description("The number of copies to make in the global X direction.")]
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

		//- The number of y copies
		[ComponentModel.Category("Rectangular Copy")]
		[ComponentModel.DisplayName("Copies in Y")]
		[ComponentModel.Description("The number of copies to make in the global Y direction.")]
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

		//- The spacing in the X direction
		[ComponentModel.Category("Rectangular Copy")]
		[ComponentModel.DisplayName("Spacing in X")]
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
		[ComponentModel.Description("The spacing between each copy in the global X direction")]
		public double SpacingX
		{
			get
			{
				return mSpacingX;
			}
			set
			{
				if (!DoubleUtility.Equals(mSpacingX, value))
				{
					mSpacingX = value;
				}
			}
		}

		//- The spacing in the Y direction
		[ComponentModel.Category("Rectangular Copy")]
		[ComponentModel.DisplayName("Spacing in Y")]
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
		[ComponentModel.Description("The spacing between each copy in the global Y direction")]
		public double SpacingY
		{
			get
			{
				return mSpacingY;
			}
			set
			{
				if (!DoubleUtility.Equals(mSpacingY, value))
				{
					mSpacingY = value;
				}
			}
		}

		//- IsValid if there are copies to make and legal spacing values and that's it
		public string IsValid()
		{
			// Copies are counted per axis, so a pattern with copies in only one direction passes;
			// e.g. CopiesX = 3, CopiesY = 0 is valid and no Y spacing is needed.
			if (mCopiesX + mCopiesY < 1)
			{
				return "Please specify at least one copy to make.";
			}
			// Spacing is only checked for an axis that has copies, matching the read-only rule
			// below that hides spacing input while that axis has no copies.
			if (mCopiesX > 0 && mSpacingX.IsZeroWithTolerance(0.001))
			{
				return "Please specify a non-zero X spacing distance.";
			}
			if (mCopiesY > 0 && mSpacingY.IsZeroWithTolerance(0.001))
			{
				return "Please specify a non-zero Y spacing distance.";
			}
			return null;
		}

		//- Does not allow the spacing to be entered unless the cross copies are above zero
		public override bool IsPropertyReadOnly(string propertyName)
		{
			// Zero or negative copies lock the spacing for that axis in the property panel, so a
			// stale spacing can stay stored but is never checked by IsValid.
			if (propertyName == "SpacingX")
				return mCopiesX <= 0;
			if (propertyName == "SpacingY")
				return mCopiesY <= 0;
			return base.IsPropertyReadOnly(propertyName);
		}
	}
}
