/*
 * Holds the user-editable settings for splitting a set of plates: the plate list and the division
 * counts in local x and y, each defaulting to 2. When the plates are triangles, property-grid
 * overrides hide DivisionsY and relabel DivisionsX, since only one count applies to triangles.
 * IsValid reports the first rule the counts break, or null.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	public class PlateSplitter : UIObject
	{
		private List<Plate> mPlates;
		private int mDivisionsX;
		private int mDivisionsY;
		private bool mAreTriangles;

		public PlateSplitter(IEnumerable<Plate> plates, bool areTriangles)
		{
			Debugging.AssertObject(plates, "plate list sent to PlateSplitter");
			// Copies the sequence, so later changes to the caller's collection are not seen here.
			mPlates = new List<Plate>(plates);
			mDivisionsX = 2;
			mDivisionsY = 2;
			mAreTriangles = areTriangles;
		}

		[Description("The number of divisions in the local x direction to split the plate in.")]
		[Category("Split Plates")]
		[IntValueRange(10000, 1)]
		[DisplayName("X Side Parts")]
		public int DivisionsX
		{
			get { return mDivisionsX; }
			set
			{
				// The setters store any value; IsValid is where the counts are checked.
				if (mDivisionsX != value)
				{
					mDivisionsX = value;
				}
			}
		}

		[Category("Split Plates")]
		[DisplayName("Y Side Part")]
		[Description("The number of divisions in the local y direction to split the plate in.")]
		[IntValueRange(10000, 1)]
		public int DivisionsY
		{
			get { return mDivisionsY; }
			set
			{
				if (mDivisionsY != value)
				{
					mDivisionsY = value;
				}
			}
		}

		[Browsable(false)]
		public bool AreTriangles
		{
			get { return mAreTriangles; }
		}

		[Browsable(false)]
		public IEnumerable<Plate> Plates
		{
			get
			{
				return mPlates;
			}
		}

		public void ClearPlates()
		{
			mPlates.Clear();
		}

		public void AddPlate(Plate p)
		{
			// Null plates are ignored.
			if (p != null)
			{
				mPlates.Add(p);
			}
		}

		public string IsValid()
		{
			// For quads one direction is enough, so X 1 with Y 3 passes; for triangles Y is
			// ignored, so X must be at least 2.
			if (mDivisionsX <= 1 && mDivisionsY <= 1)
				return "You must have at least two divisions in one direction.";
			if (mAreTriangles && mDivisionsX <= 1)
				return "You must have at least two divisions to split triangular plates.";
			return null;
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			// Matches on the property name string, so renaming DivisionsY or DivisionsX requires
			// updating these overrides.
			if (propertyName == "DivisionsY")
				return !mAreTriangles;
			return base.Visible(propertyName, categoryName);
		}

		public override string DisplayName(string propertyName)
		{
			if (propertyName == "DivisionsX" && mAreTriangles)
				return "Side Parts";
			return base.DisplayName(propertyName);
		}

		public override string Description(string propertyName)
		{
			if (propertyName == "DivisionsX" && mAreTriangles)
				return "The number of divisions along each side of the triangular plate element.";
			return base.Description(propertyName);
		}
	}
}
