using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using ComponentModel = System.ComponentModel;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//- A mirror pattern is used to take a set of structure objects and mirror them about a line
	//- The line is defined by specifying the normal direction of the line--either along X, Y, or Z,
	//  or define a skewed axis line.  If the skewed option is chosen, two points must be specified
	//  to define the mirror line.  If another normal direction line is chosen, only one point
	//  on that line must be specified.
	public class MirrorPattern : UIObject
	{
		// The normal to the mirror line
		private Vector3D mNormal;

		//- The points to define a mirror line
		private PointSelection mPoint1;
		private PointSelection mPoint2;
		private PointSelection mAxisPoint;

		//- Used to populate the combo box for qualitative direction selection
		private static Dictionary<VectorDirection, string> mDirectionNames = new Dictionary<VectorDirection, string>
		{
			{VectorDirection.PlusX, "X-Axis"}, {VectorDirection.PlusY, "Y-Axis"}, {VectorDirection.Skewed, "Skewed"}
		};

		//- Used to convert the combo box to the actual axis
		private static Dictionary<string, VectorDirection> mAxisMap = new Dictionary<string, VectorDirection>
		{
			{mDirectionNames[VectorDirection.PlusX], VectorDirection.PlusX}, {mDirectionNames[VectorDirection.PlusY], VectorDirection.PlusY}, {mDirectionNames[VectorDirection.Skewed], VectorDirection.Skewed}
		};

		//- Makes a mirror pattern using the list of all available nodes
		public MirrorPattern(IReadOnlyList<NamedPoint> nodes)
			: base()
		{
			//the normal to the plane points along global X
			mNormal = new Vector3D(Vector3D.GlobalX);
			//make some empty selectors
			mPoint1 = new PointSelection("Mirror Copy", "Pt. 1:", nodes);
			mPoint2 = new PointSelection("Mirror Copy", "Pt. 2:", nodes);
			mAxisPoint = new PointSelection("Mirror Copy", "Axis Point: ", nodes);
		}

		//- Returns a string name of the current direction
		[ComponentModel.DisplayName("Line Direction")]
		[ComponentModel.Description("The direction of the line you wish to mirror about.")]
		[StringComboBox]
		[ComponentModel.Category("Mirror Copy")]
		public string NormalDirection
		{
			get
			{
				// The getter indexes by the normal's direction, so the normal must stay along +X,
				// +Y or a skewed direction or the lookup throws.
				return mDirectionNames[mNormal.Direction()];
			}
			set
			{
				//see if we need to do anything or not.
				if (NormalDirection != value)
				{
					//deal with a skewed line
					if (mAxisMap[value] == VectorDirection.Skewed)
					{
						//just make up a little unit vector along 45 degrees
						mNormal.MoveTo(new Vector3D(0.5, 0.5, 0, true));
					}
					else
					{
						//do straight axis transitions
						mNormal.MoveTo(Vector3D.GlobalVector(mAxisMap[value]));
					}
				}
			}
		}

		//- Returns an axis point to select a specified axis about
		[ComponentModel.Description("A point that lies on the mirror line.")]
		[ComponentModel.Category("Mirror Copy")]
		public PointSelection AxisPoint
		{
			get
			{
				return mAxisPoint;
			}
		}

		//- Returns the first axis point
		[ComponentModel.Description("A point that lies on the mirror line.")]
		[ComponentModel.Category("Mirror Copy")]
		public PointSelection Point1
		{
			get
			{
				return mPoint1;
			}
		}

		//- Returns the second axis point
		[ComponentModel.Description("A point that lies in the specified mirror line.  For skewed lines, the 2 points cannot be the same.")]
		[ComponentModel.Category("Mirror Copy")]
		public PointSelection Point2
		{
			get
			{
				return mPoint2;
			}
		}

		//- Returns the legal drop down options for the property name
		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			if (propertyName == "NormalDirection")
			{
				return mAxisMap.Keys.ToList();
			}
			return base.StringDropDownOptions(propertyName);
		}

		//- Determines whether a property is visible or not for a property grid
		public override bool Visible(string propertyName, string categoryName)
		{
			// Skewed lines use the two line points and axis-aligned lines use the single axis
			// point, so only the set that applies is shown.
			if (propertyName == "Point2" || propertyName == "Point3" || propertyName == "Point1")
				return NormalDirection == "Skewed";
			if (propertyName == "AxisPoint")
				return NormalDirection != "Skewed";
			return base.Visible(propertyName, categoryName);
		}

		//- Checks if the plane is valid
		public string IsValid()
		{
			//make sure both points are valid for a skewed line
			if (NormalDirection == "Skewed")
			{
				if (mPoint1 == null || mPoint2 == null)
				{
					return "Please specify skewed plane points.";
				}
				// Only X and Y are compared, so two points differing only in height count as the
				// same point and are refused.
				if (new Point3D(mPoint1.X, mPoint1.Y, 0).DistanceSquaredTo(new Point3D(mPoint2.X, mPoint2.Y, 0)).IsZero())
				{
					return "Please specify skewed line points that are different.";
				}
			}
			else //check the other normame lines
			{
				if (mPoint1 == null)
				{
					return "Please specify a valid mirror line point.";
				}
				//don't have to do checks for symmetric lines...already satisfied them
			}
			return null;
		}

		//- Returns the actual mirror plane equation for the mirror pattern
		[ComponentModel.Browsable(false)]
		public Plane3D Plane
		{
			get
			{
				//make the z axis always just in the vertical direction
				Vector3D zDir = new Vector3D(0, 0, 1);

				//for a skewed line, define a normal along the line
				if (NormalDirection == "Skewed")
				{
					if (mPoint1 == null || mPoint2 == null)
						return null;
					Vector3D xDir = new Vector3D(mPoint2.X - mPoint1.X, mPoint2.Y - mPoint1.Y, 0);
					// The direction is normalised so the plane axes are unit length; IsValid must
					// have rejected coincident points first or this vector is zero.
					xDir.Normalize();

					// The plane holds the vertical and the line direction, with the normal being
					// vertical crossed with the line; e.g. points (0,0) and (1,1) give a line
					// along 45° in plan.
					return new Plane3D(zDir.Cross(xDir), xDir, new Point3D(mPoint1.X, mPoint1.Y, 0));
				}
				else
				{
					if (mPoint1 == null)
						return null;
					//make an x normal for the mirror line
					Vector3D xDir = new Vector3D(1, 0, 0);
					// The X-Axis choice keeps xDir along X and Y-Axis swaps to Y, and the plane
					// passes through the axis point rather than Point1.
					if (NormalDirection == "Y-Axis")
						// or a y normal for the mirror line
						xDir = new Vector3D(0, 1, 0);

					//return the mirror plane
					return new Plane3D(zDir.Cross(xDir), xDir, new Point3D(mAxisPoint.X, mAxisPoint.Y, 0));
				}
			}
		}
	}
}
