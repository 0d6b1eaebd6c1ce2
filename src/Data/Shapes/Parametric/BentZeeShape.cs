/*
 * Models a Z-shaped cross-section bent from a single plate of uniform thickness. The web is
 * centred on x = 0, the depth on y = 0, and the two flanges point in opposite directions, so the
 * outline is point-symmetric about the origin. Constructors, setters and Read store the four
 * dimensions and then call SetupShape. ValidateDimensions sets the limits that keep the outline's
 * straight segments real, and ZeeCalculator supplies J and Cw on top of the general shape
 * calculator.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
	[Category("Bent Parametric")]
	[DisplayName("Bent Zee")]
	[ShapeImage("BentZeeShape.png", "BentZeeShape.png")]
	public class BentZeeShape : BaseParametricShape, IZee, ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Overall depth d, tip-to-tip width b (each flange tip sits at x = ±b/2), plate thickness
		/// t and inside bend radius r.
		/// </summary>
		private double mDepth;
		private double mWidth;
		private double mThickness;
		private double mInsideRadius;

		public BentZeeShape(double d, double b, double t, double r)
			: base("Bent Zee")
		{
			mDepth = d;
			mWidth = b;
			mThickness = t;
			mInsideRadius = r;
			SetupShape(true);
		}

		public static Return<BentZeeShape> TryConstruct(double d, double b, double t, double r)
		{
			return TryConstruct<BentZeeShape>(() => { return new BentZeeShape(d, b, t, r); });
		}

		public BentZeeShape(BentZeeShape toCopy)
			: base(toCopy)
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;
			mInsideRadius = toCopy.mInsideRadius;
			SetupShape(true);
		}

		public BentZeeShape()
			: base("Bent Zee")
		{
			mDepth      = 3.0;
			mWidth      = 5.0;
			mThickness  = 0.25;
			mInsideRadius = 0.125;
			SetupShape(true);
		}

		public override BaseParametricShape Clone()
		{
			return new BentZeeShape(this);
		}

		/// <summary>
		/// The inside radius is not part of the name, so shapes that differ only in r get the same
		/// name.
		/// </summary>
		public override string DetailedName
		{
			get
			{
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

		[DisplayName("Thickness, t")]
		[Category("Dimensions")]
		[Description("Thickness of the legs, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape(false); }
		}

		[Category("Derived Dimensions")]
		public double WebThickness
		{
			get { return mThickness; }
		}

		[Category("Derived Dimensions")]
		public double FlangeThickness
		{
			get { return mThickness; }
		}

		[DisplayName("Inside radius, r")]
		[Description("Radius of the inside bend, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
		[Category("Dimensions")]
		public double InsideRadius
		{ 
			get { return mInsideRadius; }
			set { mInsideRadius = value; SetupShape(false); }
		}

		/// <summary>
		/// Measured from the far face of the web to the flange tip, b/2 + t/2. With b = 5 and t =
		/// 0.25 it is 2.625, and setting 2.625 gives back b = 5.
		/// </summary>
		public double FlangeWidth
		{
			get { return (mWidth + mThickness) / 2.0; }
			// This setter writes mWidth and rebuilds the shape, so the outline and
			// properties follow the new width.
			set { mWidth = 2 * value - mThickness; SetupShape(false); }
		}

		/// <summary>
		/// This is the distance from a flange's outer face to where the straight web begins, t + r.
		/// With the defaults it is 0.375.
		/// </summary>
		public double Kdes
		{
			get { return mThickness + mInsideRadius; }
		}

		/// <summary>
		/// Returns the first rule that fails, or null. The radius rules keep straight segments in
		/// the outline: r &lt; b/2 - t/2 keeps the flange start x1 = t/2 + r short of the tip, and
		/// r &lt; d/2 - t keeps y3 below y4. The defaults pass against limits of 2.375 and 1.25.
		/// </summary>
		public override string ValidateDimensions()
		{
			if (mDepth <= minDimension)
				return "Depth must be a positive number";
			if (mWidth <= minDimension)
				return "Width must be a positive number";
			if (mThickness <= minDimension)
				return "Thickness must be a positive number";
			if (mInsideRadius < 0)
				return "Inside Radius cannot be negative";
			if (mInsideRadius >= mWidth / 2 - mThickness / 2 - minDimension)
				return "Inside Radius must be less than (b/2 - t/2)";
			if (mInsideRadius >= mDepth / 2 - mThickness - 2.0 / 1000.0)
				return "Inside Radius must be less than (d/2 - t)";
			return null;
		}

		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			double d = mDepth;
			double b = mWidth;
			double t = mThickness;
			double r = mInsideRadius;
			// The bottom flange spans x1..x2 and y1..y2, and the web spans x6..x3 and y3..y4. The
			// top flange (x4, x5, y5, y6) mirrors the bottom one through the origin.
			double x1 = t / 2 + r;
			double y1 = -d / 2;
			double x2 = b / 2;
			double y2 = y1 + t;
			double x3 = t / 2;
			double y3 = y2 + r;
			double y4 = d / 2 - t - r;
			double x4 = -(t / 2) - r;
			double y5 = d / 2;
			double x5 = -b / 2;
			double y6 = y5 - t;
			double x6 = -t / 2;

			IPoint3D pt1 = new Point3D(x1, y1);
			IPoint3D pt2 = new Point3D(x1, y2);
			IPoint3D pt3 = new Point3D(x3, y3);
			IPoint3D pt4 = new Point3D(x3, y4);
			IPoint3D pt5 = new Point3D(x4, y5);
			IPoint3D pt6 = new Point3D(x4, y6);
			IPoint3D pt7 = new Point3D(x6, y4);
			IPoint3D pt8 = new Point3D(x6, y3);

			// Each bend centre serves two arcs: the inner arc has radius r and the outer arc r +
			// t. For example, pt2 and pt3 lie r from ptc1, while pt8 and pt1 lie t + r from it.
			IPoint3D ptc1 = new Point3D(x1, y3);
			IPoint3D ptc2 = new Point3D(x4, y4);

			// Edges follow the boundary in order, ending the last outer arc at pt1 so the loop
			// closes where it began.
			AddStraightEdge(x1, y1, x2, y1, mOutline);
			AddStraightEdge(x2, y1, x2, y2, mOutline);
			AddStraightEdge(x2, y2, x1, y2, mOutline);
			AddCurvedEdge(pt2, pt3, ptc1, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(pt3, pt4, mOutline);
			AddCurvedEdge(pt4, pt5, ptc2, Sweep.CounterClockwise, mOutline);
			AddStraightEdge(x4, y5, x5, y5, mOutline);
			AddStraightEdge(x5, y5, x5, y6, mOutline);
			AddStraightEdge(x5, y6, x4, y6, mOutline);
			AddCurvedEdge(pt6, pt7, ptc2, Sweep.Clockwise, mOutline, true);
			AddStraightEdge(pt7, pt8, mOutline);
			AddCurvedEdge(pt8, pt1, ptc1, Sweep.CounterClockwise, mOutline);
		}

		/// <summary>
		/// The shear centre is set to (0, 0) because of the point symmetry. The single thickness
		/// fills both thickness arguments of the zee formulas.
		/// </summary>
		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
			mShearCenterX = mShearCenterY = 0;
			SetCalculatedJ(ZeeCalculator.J(mDepth, mWidth, mThickness, mThickness, 0));
			mCw = ZeeCalculator.Cw(mDepth, mWidth, mThickness, mThickness);
		}

		/// <summary>
		/// Returns the first broken assumption, or null. The defaults give d/t = 12, flange width/t
		/// = 10.5 and r ≤ t, so no warning.
		/// </summary>
		protected override string JWarning()
		{
			double dimensionTest1 = mDepth / mThickness;
			double dimensionTest2 = FlangeWidth / mThickness;
			if (dimensionTest1 < 10.0)
			{
				return "Property calculations (J and Cw) assume (depth / thickness) >= 10.0";
			}
			if (dimensionTest2 < 10.0)
			{
				return "Property calculations (J and Cw) assume (flange width / thickness) >= 10.0";
			}
			if (mInsideRadius > mThickness)
			{
				return "Property calculations (J and Cw) assume the inside radius <= thickness";
			}
			return null;
		}

		/// <summary>
		/// The field order must match Read. The repeated marker lets Read check alignment after the
		/// fields.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(mDepth);
			stream.Write(mWidth);
			stream.Write(mThickness);
			stream.Write(mInsideRadius);
			stream.Write(20140923);
		}

		/// <summary>
		/// The fields are assigned directly, so SetupShape runs only once all four have been read.
		/// </summary>
		public override void Read(BinaryReader stream)
		{
			int version = ReadFile.CheckVersion(stream, "Bent Zee", 20140923);
			base.Read(stream);
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mThickness = stream.ReadDouble();
			mInsideRadius = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, version);
			SetupShape(true);
		}

		/// <summary>
		/// Each dimension is compared with DoubleUtility.Equals after the base and type checks.
		/// </summary>
		public override bool IsSameShape(BaseParametricShape shape)
		{
			if (!base.IsSameShape(shape))
				return false;
			BentZeeShape bentZeeShape = shape as BentZeeShape;
			if (bentZeeShape == null)
				return false;
			if (!DoubleUtility.Equals(mDepth, bentZeeShape.mDepth))
				return false;
			if (!DoubleUtility.Equals(mWidth, bentZeeShape.mWidth))
				return false;
			if (!DoubleUtility.Equals(mThickness, bentZeeShape.mThickness))
				return false;
			if (!DoubleUtility.Equals(mInsideRadius, bentZeeShape.mInsideRadius))
				return false;
			return true;
		}
	}
}
