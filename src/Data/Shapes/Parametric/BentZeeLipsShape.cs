/*
 * Builds the closed outline of a bent-plate zee with lips. A vertical web is centred on x = 0, a
 * bottom flange runs right and a top flange runs left, and each flange ends in a lip tilted by
 * LipAngle. The right half is computed point by point, and the other half is the same coordinates
 * negated, a 180-degree turn about the origin. Six stored fields drive the geometry, while
 * VerticalFlatLength, HorizontalFlatLength and FlangeWidth are derived and their setters solve
 * back for depth or width. Write and Read share one field order, and ValidateDimensions returns
 * the first failed rule or null.
 */
using System;
using System.IO;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

using IXRARIX.Core.Units;

namespace IXRARIX.Data.Shapes.Parametric
{
	/// <remarks> should be "BentZeeWithLipsShape"</remarks>
	[DisplayName("Bent Zee w/ Lips")]
	[Category("Bent Parametric")]
	[ShapeImage("BentZeeLipsShape.png", "BentZeeLipsShape.png")]
	public class BentZeeLipsShape : BaseParametricShape, IZee
	{
		/// <summary>
		/// lipAngle is passed straight to Math.Sin and Math.Cos in the outline, so it is in
		/// radians; values are stored unchecked.
		/// </summary>
		public BentZeeLipsShape(double d, double b, double t, double r, double lip, double lipAngle)
			: base("Bent Zee w/ Lips")
		{
			this.mDepth = d;
			this.mWidth = b;
			this.mThickness = t;
			this.mInsideRadius = r;
			this.mLip = lip;
			this.mLipAngle = lipAngle;

			SetupShape(true);
		}

		public BentZeeLipsShape(BentZeeLipsShape toCopy)
			: base(toCopy)
		{
			this.mDepth = toCopy.mDepth;
			this.mWidth = toCopy.mWidth;
			this.mThickness = toCopy.mThickness;
			this.mInsideRadius = toCopy.mInsideRadius;
			this.mLip = toCopy.mLip;
			this.mLipAngle = toCopy.mLipAngle;

			SetupShape(true);
		}

		/// <summary>
		/// Defaults give VerticalFlatLength 3 - 0.75 = 2.25 and HorizontalFlatLength 1.875, so they
		/// pass ValidateDimensions.
		/// </summary>
		public BentZeeLipsShape()
			: base("Bent Zee w/ Lips")
		{
			this.mDepth = 3.0;
			this.mWidth = 5.0;
			this.mThickness = 0.25;
			this.mInsideRadius = 0.125;
			this.mLip = 0.75;
			this.mLipAngle = 0.0;

			SetupShape(true);
		}

		/// <summary>
		/// Wraps the six-argument constructor in a lambda for the base TryConstruct, which returns
		/// the outcome as a Return&lt;BentZeeLipsShape&gt;.
		/// </summary>
		public static Core.Utility.Return<BentZeeLipsShape> TryConstruct(double d, double b, double t, double r, double lip, double lipAngle)
			{ return BaseParametricShape.TryConstruct(() => new BentZeeLipsShape(d, b, t, r, lip, lipAngle)); }

		#region Overridden Methods
		public override BaseParametricShape Clone()
		{
			return new BentZeeLipsShape(this);
		}

		public override string DetailedName
		{
			get
			{
				// The label shows depth, width and thickness only, so radius, lip and lip angle do
				// not change it.
				return String.Format("{0} {1} x {2} x {3}", Name,
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
					);
			}
		}

		public override double Depth
		{
			get { return mDepth; }
			set { mDepth = value; SetupShape(false); }
		}

		public override double Width
		{
			get { return mWidth; }
			set { mWidth = value; SetupShape(false); }
		}

		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			double d = mDepth;
			double b = mWidth;
			double t = mThickness;
			double r = mInsideRadius;
			double lip = mLip;
			double lipAngle = mLipAngle;

			// index is the x where the web's bottom bend meets the flange, t/2 + r right of
			// centre; defaults give 0.25.
			double index = t/2.0 + r;
			double X_1 = index;
			double Y_1 = -d/2.0;
			// X_2 is where the flange's flat outer face ends and the outer bend begins; with
			// defaults it is 2.5 - 0 - 0.375 = 2.125.
			double X_2 = b/2.0 - lip*Math.Sin(lipAngle) - (r+t)*Math.Cos(lipAngle);
			double Y_2 = Y_1;
			double X_3 = b/2.0 - lip*Math.Sin(lipAngle);
			// Pt3 sits at offset ((r+t)cosθ, -(r+t)sinθ) from the bend centre (X_2, Y_9), so the
			// outer arc turns 90 degrees minus the lip angle. At angle 0 it ends level with the
			// centre, at (2.5, -1.125) with defaults.
			double Y_3 = Y_2 + r + t - (r+t)*Math.Sin(lipAngle);
			double X_4 = b/2.0;
			// The lip runs along (sinθ, cosθ) for length lip: straight up at angle 0 and tilting
			// outward as the angle grows.
			double Y_4 = Y_3 + lip*Math.Cos(lipAngle);
			// Steps across the lip's end by t, perpendicular to the lip, to reach its inner face.
			double X_5 = X_4 - t*Math.Cos(lipAngle);
			double Y_5 = Y_4 + t*Math.Sin(lipAngle);
			double X_6 = X_5 - lip*Math.Sin(lipAngle);
			double Y_6 = Y_5 - lip*Math.Cos(lipAngle);
			// X_7 works out equal to X_2, so the inner arc of radius r ends directly above the
			// outer arc's start.
			double X_7 = X_6 - r*Math.Cos(lipAngle);
			double Y_7 = Y_2 + t;
			double X_8 = index;
			double Y_8 = Y_1 + t;
			// X_9 is the web's right face; Y_9 is where its straight part starts, t + r above the
			// bottom face.
			double X_9 = t/2.0;
			double Y_9 = -d/2.0 + t + r;
			double X_10 = X_9;
			double Y_10 = -Y_9;

			// Every left-half coordinate is the negated right-half one, which keeps the shape
			// point-symmetric about the origin.
			double X_11 = -X_1;
			double Y_11 = -Y_1;
			double X_12 = -X_2;
			double Y_12 = -Y_2;
			double X_13 = -X_3;
			double Y_13 = -Y_3;
			double X_14 = -X_4;
			double Y_14 = -Y_4;
			double X_15 = -X_5;
			double Y_15 = -Y_5;
			double X_16 = -X_6;
			double Y_16 = -Y_6;
			double X_17 = -X_7;
			double Y_17 = -Y_7;
			double X_18 = -X_8;
			double Y_18 = -Y_8;
			double X_19 = -X_9;
			double Y_19 = -Y_9;
			double X_20 = -X_10;
			double Y_20 = -Y_10;

			Point3D Pt1 = new Point3D(X_1,Y_1);
			Point3D Pt2 = new Point3D(X_2,Y_2);
			Point3D Pt3 = new Point3D(X_3,Y_3);
			Point3D Pt4 = new Point3D(X_6,Y_6);
			Point3D Pt5 = new Point3D(X_7,Y_7);
			Point3D Pt6 = new Point3D(X_8,Y_8);
			Point3D Pt7 = new Point3D(X_9,Y_9);
			Point3D Pt8 = new Point3D(X_10,Y_10);
			Point3D Pt9 = new Point3D(X_11,Y_11);
			Point3D Pt10 = new Point3D(X_12,Y_12);
			Point3D Pt11 = new Point3D(X_13,Y_13);
			Point3D Pt12 = new Point3D(X_16,Y_16);
			Point3D Pt13 = new Point3D(X_17,Y_17);
			Point3D Pt14 = new Point3D(X_18,Y_18);
			Point3D Pt15 = new Point3D(X_19,Y_19);
			Point3D Pt16 = new Point3D(X_20,Y_20);
			Point3D Pt17 = new Point3D(X_1,Y_9);
			Point3D Pt18 = new Point3D(X_2,Y_9);
			Point3D Pt19 = new Point3D(X_11,Y_19);
			Point3D Pt20 = new Point3D(X_12,Y_19);

			// The loop runs out along the bottom flange's outer face, up the lip and back down its
			// inner face, and back along the flange's inner face. It then climbs the web's right
			// face, crosses the top flange, goes through the mirrored lip and finishes down the
			// web's left face to Pt1.
			AddStraightEdge(X_1, Y_1, X_2, Y_2, mOutline, false);
			AddCurvedEdge(Pt2, Pt3, Pt18, Sweep.CounterClockwise, mOutline, false);
			AddStraightEdge(X_3, Y_3, X_4, Y_4, mOutline, false);
			AddStraightEdge(X_4, Y_4, X_5, Y_5, mOutline, false);
			AddStraightEdge(X_5, Y_5, X_6, Y_6, mOutline, false);
			// This inner arc shares centre Pt18 with the outer arc above, at radius r instead of r
			// + t. As in the other shape, true marks exactly the radius-r arcs.
			AddCurvedEdge(Pt4, Pt5, Pt18, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(X_7, Y_7, X_8, Y_8, mOutline, false);
			AddCurvedEdge(Pt6, Pt7, Pt17, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(X_9, Y_9, X_10, Y_10, mOutline, false);
			// Outer corner from the web's right face onto the top flange, radius t + r about Pt19.
			AddCurvedEdge(Pt8, Pt9, Pt19, Sweep.CounterClockwise, mOutline, false);		
			AddStraightEdge(X_11, Y_11, X_12, Y_12, mOutline, false);
			AddCurvedEdge(Pt10, Pt11, Pt20, Sweep.CounterClockwise, mOutline, false);
			AddStraightEdge(X_13, Y_13, X_14, Y_14, mOutline, false);
			AddStraightEdge(X_14, Y_14, X_15, Y_15, mOutline, false);
			AddStraightEdge(X_15, Y_15, X_16, Y_16, mOutline, false);
			AddCurvedEdge(Pt12, Pt13, Pt20, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(X_17, Y_17, X_18, Y_18, mOutline, false);
			AddCurvedEdge(Pt14, Pt15, Pt19, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(X_19, Y_19, X_20, Y_20, mOutline, false);
			// Closes the loop with the bottom-left outer corner around Pt17 back to Pt1.
			AddCurvedEdge(Pt16, Pt1, Pt17, Sweep.CounterClockwise, mOutline, false);
		}

		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
		}

		/// <summary>
		/// The integer tag is written before and after. The six doubles follow in depth, width,
		/// thickness, radius, lip, lip angle order, which Read must match.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			// write version for backwards compatability
			stream.Write(20210125);

			// Write all the base class information
			base.Write(stream);

			// Write all the class information
			stream.Write(mDepth);
			stream.Write(mWidth);
			stream.Write(mThickness);
			stream.Write(mInsideRadius);
			stream.Write(mLip);
			stream.Write(mLipAngle);

			// write version for backwards compatability
			stream.Write(20210125);
		}

		/// <summary>
		/// Checks the leading tag and reads base data, then the six doubles in written order, and
		/// checks the trailing tag; the outline is rebuilt only after all fields are loaded.
		/// </summary>
		public override void Read(BinaryReader stream)
		{
			// read in and check the version for backwards compatability
			int version = ReadFile.CheckVersion(stream, "Bent Zee Lips", 20210125);

			// Read in all the base class information
			base.Read(stream);

			// Read in all the class information
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mThickness = stream.ReadDouble();
			mInsideRadius = stream.ReadDouble();
			mLip = stream.ReadDouble();
			mLipAngle = stream.ReadDouble();

			// check the version again for backwards compatability
			ReadFile.DoubleCheckVersion(stream, version);

			SetupShape(true);
		}
		#endregion // Overridden Methods

		/// <summary>
		/// Requires the base comparison to pass and the other shape to be a BentZeeLipsShape; then
		/// all six fields must match under DoubleUtility.Equals.
		/// </summary>
		public override bool IsSameShape(BaseParametricShape shape)
		{
			if(!base.IsSameShape(shape)) { return false; }

			BentZeeLipsShape zee = shape as BentZeeLipsShape;

			if(zee == null) { return false; }
			if(!DoubleUtility.Equals(mDepth, zee.mDepth)) { return false; }
			if(!DoubleUtility.Equals(mWidth, zee.mWidth)) { return false; }
			if(!DoubleUtility.Equals(mThickness, zee.mThickness)) { return false; }
			if(!DoubleUtility.Equals(mInsideRadius, zee.mInsideRadius)) { return false; }
			if(!DoubleUtility.Equals(mLip, zee.mLip)) { return false; }
			if(!DoubleUtility.Equals(mLipAngle, zee.mLipAngle)) { return false; }
			return true;
		}

		#region Private Members
		private double mDepth;
		private double mWidth;
		private double mThickness;
		private double mInsideRadius;
		private double mLip;
		private double mLipAngle;
		#endregion // Private Members

		#region New Parameters
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Thickness of the legs, length units.")]
        [DisplayName("Thickness, t")]
		[Category("Dimensions")]
        public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape(false); }
		}
		#endregion

		#region New Parameters
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Description("Radius of the inside bend, length units.")]
        [DisplayName("Inside radius, r")]
		[Category("Dimensions")]
        public double InsideRadius
		{
			get { return mInsideRadius; }
			set { mInsideRadius = value; SetupShape(false); }
		}
		#endregion

		#region New Parameters
		[Category("Dimensions")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Lip")]
        [Description("Length of the straight portion of the lip, length units.")]
		public double Lip
		{
			get { return mLip; }
			set { mLip = value; SetupShape(false); }
		}
		#endregion

		#region New Parameters
		[Category("Dimensions")]
		[Units(ETUnit.ANGLE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
		[DisplayName("Lip angle")]
        [Description("Angle measured between the web and the lip, angle units.")]
        public double LipAngle
		{
			get { return mLipAngle; }
			set { mLipAngle = value; SetupShape(false); }
		}
		#endregion

		#region New Parameters
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Flat leg height, h")]
		[Description("Vertical distance inside the two rounded edges, length units.")]
		[Category("Dimensions")]
		public double VerticalFlatLength
		{
			// The web's straight length between its two bends; setting it keeps thickness and
			// radius and changes depth, so 2.25 gives 2.25 + 0.75 = 3.
			get { return mDepth - 2.0 * (mThickness + mInsideRadius); }
			set { mDepth = value + 2.0 * (mThickness + mInsideRadius); SetupShape(false); }
		}
		#endregion

		#region New Parameters
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName("Flat leg width, w")]
        [Description("Horizontal distance inside the two rounded edges, length units.")]
		[Category("Dimensions")]
		public double HorizontalFlatLength
		{
			// Equals X_2 - index, the flange's straight run between web bend and lip bend;
			// defaults give 2.125 - 0.25 = 1.875. The setter inverts the same formula to solve for
			// width.
			get { return mWidth / 2.0 - mLip * Math.Sin(mLipAngle) - 0.5 * mThickness - mInsideRadius - (mThickness + mInsideRadius) * Math.Cos(mLipAngle); }
			set { mWidth = 2.0 * (value + mLip * Math.Sin(mLipAngle) + 0.5 * mThickness + mInsideRadius + (mThickness + mInsideRadius) * Math.Cos(mLipAngle)); SetupShape(false); }
		}
		#endregion

		#region New Parameters
		public double FlangeWidth
		{
			// Measured from the web's far face to the flange tip: (5 + 0.25) / 2 = 2.625 with
			// defaults.
			get { return (mWidth + mThickness) / 2.0; }
			// Like the other setters, this one calls SetupShape, so the outline is rebuilt here.
			set { mWidth = 2.0 * value - mThickness; SetupShape(false); }
		}
		#endregion

		#region New Parameters
		public double Kdes
		{
			// The distance from a flange's outer face to where the web's straight part starts,
			// 0.375 with defaults.
			get { return mThickness + mInsideRadius; }
		}
		#endregion

		#region New Parameters
		[Category("Derived Dimensions")]
		public double WebThickness
		{
			get { return mThickness; }
		}
		#endregion

		#region New Parameters
		[Category("Derived Dimensions")]
		public double FlangeThickness
		{
			get { return mThickness; }
		}
		#endregion


		#region Validation
		public override string ValidateDimensions()
		{
			if(mDepth <= minDimension) { return "Depth must be a positive number"; }
			if(mWidth <= minDimension) { return "Width must be a positive number"; }
			if(mThickness <= minDimension) { return "Thickness must be a positive number"; }
			if(mInsideRadius < 0.0) { return "Inside Radius cannot be negative"; }
			if(mLip <= minDimension) { return "Lip cannot be zero."; }
			// Only the upper limit is checked here; at a right angle or more the lip would lie
			// along or past the flange.
			if(mLipAngle >= Math.PI/2.0) { return "Lip angle must be acute."; }
			if(mDepth < 2.0 * (mThickness + mInsideRadius) + minDimension) { return "Depth must be greater than 2 * thickness + 2 * radius"; }
			// This is HorizontalFlatLength < minDimension rearranged to whole-width form, so a
			// flange with no straight run between its bends is rejected.
			if(mWidth < mThickness + 2.0 * (mInsideRadius + minDimension + mLip * Math.Sin(mLipAngle) + (mThickness + mInsideRadius) * Math.Cos(mLipAngle))) { return "Flat leg width, w, must be greater than zero "; }
			return null;
		}
		#endregion // Validation
	}
}
