using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using ComponentModel = System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	//- A circular pattern is used to generate multiple instances of a set of structure objects
	//- You specify a rotation axis (always the same in EETK pts) and a center point about which
	//  to rotate the structure objects.  You also specify a total angle or increment angle and
	//  the total number of copies
	//- Note, this may generate overlapping locations...it just checks to see if the structure
	//  object has already been defined
	public class CircularPattern : UIObject
	{
		//- The private version of the variables that can be seen by the user
		private Core.Interfaces.Cartesian mRotationAxis;
		private PointSelection mCenterPoint;
		private int mCopies;
		private AngleType mAngleType;
		private double mAngle;

		//- Local declarations for the enumeration
		public enum AngleType { TotalAngleOfRotation, SpacingBetweenCopies };
		/// <summary>
		/// Only the Z axis is offered, so the rotation axis combo box has a single choice.
		/// </summary>
		public static Dictionary<string, System.Enum> mRotationAxisMap = new Dictionary<string, System.Enum> { { "Z Axis", Core.Interfaces.Cartesian.Z } };
		public static Dictionary<string, System.Enum> mAngleTypeMap = new Dictionary<string, System.Enum> { { "Total angle of rotation", AngleType.TotalAngleOfRotation }, { "Spacing between copies", AngleType.SpacingBetweenCopies } };

		public CircularPattern(IReadOnlyList<NamedPoint> nodes)
			: base()
		{
			mRotationAxis = Core.Interfaces.Cartesian.Z;
			mCenterPoint = new PointSelection("Circular Copy", "Center", nodes);
			mCopies = 1;
			// Defaults to one copy over a full turn, so with the default angle type (total angle)
			// the single copy lands back on the original position.
			mAngle = 2.0 * System.Math.PI;
		}

		//- The axis to rotate on
		[ComponentModel.Category("Circular Copy")]
		[ComponentModel.DisplayName("Rotation Axis")]
		[ComponentModel.Description("The axis to rotate the copies about")]
		public Core.Interfaces.Cartesian RotationAxis
		{
			get
			{
				return mRotationAxis;
			}
			set
			{
				if (mRotationAxis != value)
					mRotationAxis = value;
			}
		}

		//- The local center point
		public PointSelection CenterPoint
		{
			get
			{
				return mCenterPoint;
			}
		}

		//- The number of copies
		[ComponentModel.DisplayName("Number of copies")]
		[ComponentModel.Category("Circular Copy")]
		[ComponentModel.Description("The total number of copies to make.")]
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

		//- The generation type
		[ComponentModel.Category("Circular Copy")]
		[ComponentModel.Description("Choose whether to enter the total angle or the angle spacing between copies.")]
		[ComponentModel.DisplayName("Type of angle")]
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

		//- The angle about the rotation direction
		[Units(Core.Units.ETUnit.ANGLE_UNIT)]
		[ComponentModel.Category("Circular Copy")]
		[ComponentModel.Description("The incremental angle between copies or the total angle to be used.")]
		[ComponentModel.DisplayName("Angle")]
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

		//- Returns the increment angle if generating copies
		[ComponentModel.Browsable(false)]
		public double IncrementAngle
		{
			get
			{
				// A negative or zero count returns the raw angle here rather than dividing by
				// zero; IsValid rejects that count anyway.
				if (mAngleType == AngleType.SpacingBetweenCopies || mCopies < 1)
					return mAngle;
				// A total angle is split evenly across copies, e.g. 2π over 4 copies gives π/2
				// between copies.
				return mAngle / mCopies;
			}
		}

		//- Returns the enumeration converter property for the control
		public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName)
		{
			// These maps give the property panel its display text for each enum value; an enum
			// value missing from a map has no text to show.
			if (propertyName == "RotationAxis")
				return mRotationAxisMap;
			if (propertyName == "TypeOfAngle")
				return mAngleTypeMap;
			return base.EnumConverter(propertyName);
		}

		//- Checks if the center point is valid and the number of copies is valid
		public string IsValid()
		{
			if (mCenterPoint == null)
				return "Please specify a good center point for circular generation.";
			if (mCopies < 1)
				return "Please specify a positive number of copies for circular generation.";
			// The angle tolerance is coarser than the rectangular spacing check, so angles within
			// 0.01 of zero are refused.
			if (mAngle.IsZeroWithTolerance(.01))
				return "Please specify a nonzero angle for circular generation.";
			return null;
		}
	}
}
