/*
 * Builds the closed cross-section outline of a bent-plate hat from five stored dimensions (depth,
 * width, opening, thickness, fillet), and saves and loads them. Every constructor and every
 * dimension setter stores its value and then calls SetupShape. The SetupShapeOutline override
 * draws the outline from those fields alone. Lip is not stored: it is derived from depth and
 * opening, so setting it moves the opening. Write and Read must keep one field order, and
 * ValidateDimensions returns the first rule that fails.
 */
using System;
using System.IO;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;


using IXRARIX.Core.Units;

namespace IXRARIX.Data.Shapes.Parametric
{
	[Category("Bent Parametric")]
	[ShapeImage("BentHatShape.png", "BentHatShape.png")]
	[DisplayName("Bent Hat")]
	public class BentHatShape : BaseParametricShape
	{
		#region Constructors
		/// <summary>
		/// Maps d to depth, b to width, h to opening, t to thickness and r to fillet, and stores
		/// the values as given; ValidateDimensions holds the rules they must meet.
		/// </summary>
		public BentHatShape(double d, double b, double h, double t, double r)
			: base("Bent Hat")
		{
			this.mDepth = d;
			this.mWidth = b;
			this.mOpening = h;
			this.mThickness = t;
			this.mFillet = r;

			SetupShape(true);
		}

		public BentHatShape(BentHatShape toCopy)
			: base(toCopy)
		{
			this.mDepth = toCopy.mDepth;
			this.mWidth = toCopy.mWidth;
			this.mOpening = toCopy.mOpening;
			this.mThickness = toCopy.mThickness;
			this.mFillet = toCopy.mFillet;

			SetupShape(true);
		}

		/// <summary>
		/// Defaults give Lip = (5 - 2) / 2 = 1.5 and pass every check in ValidateDimensions.
		/// </summary>
		public BentHatShape()
			: base("Bent Hat")
		{
			this.mDepth = 5.0;
			this.mWidth = 2.0;
			this.mOpening = 2.0;
			this.mThickness = 0.25;
			this.mFillet = 0.125;

			SetupShape(true);
		}

		/// <summary>
		/// Wraps the five-argument constructor in a lambda, so the base TryConstruct can run it and
		/// return the outcome as a Return&lt;BentHatShape&gt;.
		/// </summary>
		public static Core.Utility.Return<BentHatShape> TryConstruct(double d, double b, double h, double t, double r)
			{ return BaseParametricShape.TryConstruct(() => new BentHatShape(d, b, h, t, r)); }
		#endregion // Constructors


		#region Overridden Methods
		public override BaseParametricShape Clone()
		{
			return new BentHatShape(this);
		}

		/// <summary>
		/// The label shows depth, width, opening and thickness in small length units with no unit
		/// suffix; the fillet is left out, so two hats that differ only in fillet get the same
		/// label.
		/// </summary>
		public override string DetailedName
		{
			get
			{
				return String.Format("{0} {1} x {2} x {3} x {4}", Name,
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
					Unit.show(ETUnit.LENGTH_SMALL_UNIT, Opening, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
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

		/// <summary>
		/// Traces one closed loop from (B2, -D/2). It goes up the bottom lip's outer face, bends
		/// onto the bottom leg's face toward the opening, turns up the left wall's inside and runs
		/// out along the top leg. It then climbs over the top lip and returns along the outside
		/// faces. Each bend has an outer arc of radius T + R and an inner arc of radius R sharing
		/// one centre (Pt5, Pt10, Pt15 or Pt20). AddCurvedEdge gets true as its last argument on
		/// exactly the four radius-R arcs.
		/// </summary>
		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			double D = mDepth;
			double B = mWidth;
			double O = mOpening;
			double T = mThickness;
			double R = mFillet;
			double Lip = this.Lip;

			// B2 is the x of the lips' inner faces, so each lip spans B2 to B/2 and is T wide;
			// defaults give 0.75 to 1.
			double B2 = B/2 - T;

			double Y11 = -D/2;

			double X1 = B/2;

			// The bottom lip's straight faces end T + R below the opening edge; defaults give -1 -
			// 0.25 - 0.125 = -1.375, a straight run of Lip - T - R = 1.125 up from -2.5.
			double Y21 = -O/2 - T - R;

			// X21 and X31 are the x of the right and left bend centres; each leg's straight part
			// runs between them, B - 2T - 2R long, with defaults 0.625 - (-0.625) = 1.25.
			double X21 = B2 - R;

			double Y31 = -O/2;

			double X31 = -B/2 + T + R;
			double X32 = X31 - R;

			double Y51 = Y31 + R;

			double Y61 = O/2 - R;

			double Y71 = O/2;

			double Y81 = O/2 + T + R;

			double Y91 = D/2;

			double Y101 = O/2 + T;

			double X41 = -B/2;

			double Y111 = -O/2 - T;

			Point3D Pt1 = new Point3D(X1, Y21);
			Point3D Pt2 = new Point3D(X21, Y31);
			Point3D Pt3 = new Point3D(X21, Y111);
			Point3D Pt4 = new Point3D(B2, Y21);
			Point3D Pt5 = new Point3D(X21, Y21);
			Point3D Pt6 = new Point3D(X31, Y31);
			Point3D Pt7 = new Point3D(X32, Y51);
			Point3D Pt8 = new Point3D(X41, Y51);
			Point3D Pt9 = new Point3D(X31, Y111);
			Point3D Pt10 = new Point3D(X31, Y51);
			Point3D Pt11 = new Point3D(X32, Y61);
			Point3D Pt12 = new Point3D(X31, Y71);
			Point3D Pt13 = new Point3D(X31, Y101);
			Point3D Pt14 = new Point3D(X41, Y61);
			Point3D Pt15 = new Point3D(X31, Y61);
			Point3D Pt16 = new Point3D(X21, Y71);
			Point3D Pt17 = new Point3D(X1, Y81);
			Point3D Pt18 = new Point3D(B2, Y81);
			Point3D Pt19 = new Point3D(X21, Y101);
			Point3D Pt20 = new Point3D(X21, Y81);

			AddStraightEdge(B2, Y11, X1, Y11, mOutline, false);
			AddStraightEdge(X1, Y11, X1, Y21, mOutline, false);
			
			AddCurvedEdge(Pt1, Pt2, Pt5, Sweep.CounterClockwise, mOutline, false);

			AddStraightEdge(Pt2, Pt6, mOutline, false);

			AddCurvedEdge(Pt6, Pt7, Pt10, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(Pt7, Pt11, mOutline, false);

			AddCurvedEdge(Pt11, Pt12, Pt15, Sweep.Clockwise, mOutline, true);

			AddStraightEdge(Pt12, Pt16, mOutline, false);

			AddCurvedEdge(Pt16, Pt17, Pt20, Sweep.CounterClockwise, mOutline, false);

			AddStraightEdge(X1, Y81, X1, Y91, mOutline, false);
			AddStraightEdge(X1, Y91, B2, Y91, mOutline, false);
			AddStraightEdge(B2, Y91, B2, Y81, mOutline, false);

			AddCurvedEdge(Pt18, Pt19, Pt20, Sweep.Clockwise, mOutline, true);

			AddStraightEdge(Pt19, Pt13, mOutline, false);
			AddCurvedEdge(Pt13, Pt14, Pt15, Sweep.CounterClockwise, mOutline, false);

			AddStraightEdge(Pt14, Pt8, mOutline, false);
			AddCurvedEdge(Pt8, Pt9, Pt10, Sweep.CounterClockwise, mOutline, false);

			AddStraightEdge(Pt9, Pt3, mOutline, false);

			AddCurvedEdge(Pt3, Pt4, Pt5, Sweep.Clockwise, mOutline, true);

			// Drops down the bottom lip's inner face back to the starting point, closing the loop.
			AddStraightEdge(B2, Y21, B2, Y11, mOutline, false);
		}

		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
		}

		/// <summary>
		/// The integer tag is written both before and after the data. The five doubles go out as
		/// depth, width, opening, thickness, fillet, and Read depends on that exact order.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			// write version for backwards compatability
			stream.Write(20140923);

			// Write all the base class information
			base.Write(stream);

			// Write all the class information
			stream.Write(mDepth);
			stream.Write(mWidth);
			stream.Write(mOpening);
			stream.Write(mThickness);
			stream.Write(mFillet);

			// write version for backwards compatability
			stream.Write(20140923);
		}

		/// <summary>
		/// Mirrors Write by checking the leading tag, reading base data and then the doubles in
		/// written order, and checking the trailing tag. The outline is rebuilt only after every
		/// field is loaded.
		/// </summary>
		public override void Read(BinaryReader stream)
		{
			// read in and check the version for backwards compatability
			int version = ReadFile.CheckVersion(stream, "Bent Hat", 20140923);

			// Read in all the base class information
			base.Read(stream);

			// Read in all the class information
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mOpening = stream.ReadDouble();
			mThickness = stream.ReadDouble();
			mFillet = stream.ReadDouble();

			// check the version again for backwards compatability
			ReadFile.DoubleCheckVersion(stream, version);

			SetupShape(true);
		}
		#endregion // Overridden Methods


		#region Overridden Methods
		/// <summary>
		/// Requires the base comparison to pass and the other shape to be a BentHatShape; then each
		/// of the five dimensions must match under DoubleUtility.Equals.
		/// </summary>
		public override bool IsSameShape(BaseParametricShape shape)
		{
			if(!base.IsSameShape(shape)) { return false; }

			BentHatShape hat = shape as BentHatShape;

			if(hat == null) { return false; }
			if(!DoubleUtility.Equals(mDepth, hat.mDepth)) { return false; }
			if(!DoubleUtility.Equals(mWidth, hat.mWidth)) { return false; }
			if(!DoubleUtility.Equals(mOpening, hat.mOpening)) { return false; }
			if(!DoubleUtility.Equals(mThickness, hat.mThickness)) { return false; }
			if(!DoubleUtility.Equals(mFillet, hat.mFillet)) { return false; }
			return true;
		}
		#endregion // Overridden Methods


		#region Private Members
		private double mDepth;
		private double mWidth;
		private double mOpening;
		private double mThickness;
		private double mFillet;
		#endregion // Private Members
		#region New Parameters
		[Category("Dimensions")]
		[DisplayName("Opening, h")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Distance between two inside edges of the opening in the bent hat shape, length units.")]
		public double Opening
		{
			get { return mOpening; }
			set { mOpening = value; SetupShape(false); }
		}

		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Distance from the extreme edge of hat to the inside face of the opening in y direction, length units.")]
		[Category("Dimensions")]
		[DisplayName("Lip")]
		public double Lip
		{
			// Lip is the distance from the outer edge to the opening face: with depth 5 and
			// opening 2 it is 1.5.
			get { return (mDepth - mOpening) / 2; }
			// Only the opening changes while depth stays fixed: with depth 5, setting Lip to 1
			// gives opening 5 - 2 = 3.
			set { mOpening = mDepth - 2.0 * (value); SetupShape(false); }
		}
		#endregion //New Parameters


		#region New Parameters
		[Description("Thickness of the bent hat shape, length units.")]
		[Category("Dimensions")]
		[DisplayName("Thickness, t")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape(false); }
		}
		#endregion //New Parameters


		#region New Parameters
		[Category("Dimensions")]
		[DisplayName("Fillet, r")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Description("Fillet radius for the corners of the bent hat shape, length units.")]
		public double Fillet
		{
			get { return mFillet; }
			set { mFillet = value; SetupShape(false); }
		}
		#endregion //New Parameters



		#region Validation
		public override string ValidateDimensions()
		{
			if(mDepth <= minDimension) { return "Depth must be positive"; }
			if(mWidth <= minDimension) { return "Width must be positive"; }
			if(mThickness <= minDimension) { return "Thickness must be positive"; }
			if(mFillet < 0.0) { return "Fillet radius cannot be negative."; }
			if(mOpening <= minDimension) { return "Opening dimension must be positive"; }

			double h = Lip;

			// Lip - T - R is the straight run of each lip between the end face and its bend, so it
			// must stay positive; defaults give 1.5 against 0.375.
			if(h < mThickness+mFillet+minDimension) { return "Lip must be greater than thickness + fillet"; }
			// B - 2T - 2R is each leg's straight span between the two bends; defaults give 2
			// against 0.75.
			if(mWidth < 2.0*mThickness + 2.0*mFillet + minDimension) { return "Width must be greater than 2 * thickness + 2 * fillet";}
			// O - 2R is the straight inside face of the left wall between its two inner fillets;
			// defaults give 2 against 0.25.
			if(mOpening <= 2.0*mFillet) { return "Opening must be greater than 2 * radius"; }
			return null;
		}
		#endregion // Validation
	}
}
