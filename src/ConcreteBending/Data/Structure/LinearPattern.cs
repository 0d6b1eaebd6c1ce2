using System;
using ComponentModel = System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//- A linear pattern is just like a rectangular pattern except it only has the possibility to make
	//  multiple copies in either the X or the Y direction, but not both.
	public class LinearPattern : UIObject
	{
		//- Local declarations
		private int mCopies;
		private double mSpacingX;
		private double mSpacingY;

		public LinearPattern()
			: base()
		{
			mCopies = 0;
			// Y spacing is overwritten to zero straight after, so a new pattern spaces copies
			// along X only.
			mSpacingX = 240;
			mSpacingY = 120;
			mSpacingY = 0;
		}

		//- The number of x,y copies
		[ComponentModel.Description("The number of copies to make.")]
		[ComponentModel.DisplayName("Number of copies")]
		[ComponentModel.Category("Linear Copy")]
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

		//- The spacing in the X direction
		[ComponentModel.Description("The spacing between each copy in the global X direction")]
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
		[ComponentModel.Category("Linear Copy")]
		[ComponentModel.DisplayName("Spacing in X")]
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
		[Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
		[ComponentModel.Description("The spacing between each copy in the global Y direction")]
		[ComponentModel.DisplayName("Spacing in Y")]
		[ComponentModel.Category("Linear Copy")]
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

		//- Returns valid if there are copies and at least one nonzero spacing value
		public string IsValid()
		{
			// A new pattern starts at zero copies, so it fails here until a count is entered.
			if (mCopies < 1)
			{
				return "Please specify at least one copy.";
			}
			// Both spacings near zero is refused; one non-zero spacing is enough, and any non-zero
			// pair moves copies diagonally.
			if (mSpacingX.IsZeroWithTolerance(.01) && mSpacingY.IsZeroWithTolerance(.01))
			{
				return "Please specify a non-zero spacing distance.";
			}
			return null;
		}
	}
}
