/*
 * Models an L-shaped section from a vertical leg (Depth), a horizontal leg (Width) and one
 * thickness shared by both legs. Every constructor, every dimension setter and Read store the raw
 * values and then call SetupShape to rebuild the derived data. SetupShapeOutline traces the
 * outline with the centroid at the origin. CalculateProperties takes the base calculator results,
 * then replaces torsion, shear centre and warping values with AngleCalculator results. Write and
 * Read keep the three dimensions in a fixed order between two version stamps.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
	/// <summary>
	/// Parametric Angle shape: 
	/// http://www.aisc.org/epd3/ViewDetails.aspx?ElementId=2960
	/// </summary>
	[DisplayName("Angle")]
	[ShapeImage("AngleShape.png", "AngleShape.png")]
	[Category("Simple Parametric")]
	public class AngleShape : BaseParametricShape, IAngle, ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Written both before and after the shape's data, so Read can compare the leading stamp
		/// with the trailing one.
		/// </summary>
		private const int CURRENT_VERSION = 20140923;

		double mDepth;
		double mWidth;
		double mThickness;

		public AngleShape(double verticalLeg, double horizontalLeg, double thickness)
			: base("Angle")
		{
			mDepth = verticalLeg;
			mWidth = horizontalLeg;
			mThickness = thickness;
			SetupShape(true);
		}

		public AngleShape(AngleShape toCopy)
			: base(toCopy)
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;
			SetupShape(true);
		}

		public AngleShape()
			: base("Angle")
		{
			mDepth = 4;
			mWidth = 4;
			mThickness = 0.25;
			SetupShape(true);
		}

		/// <summary>
		/// Construction is wrapped in a factory so that the base TryConstruct overload runs the
		/// constructor itself; BuildFromName passes this method in as its builder.
		/// </summary>
		public static Return<AngleShape> TryConstruct(double verticalLeg, double horizontalLeg, double thickness)
		{
			var factory = new Func<AngleShape>(() => new AngleShape(verticalLeg, horizontalLeg, thickness));
			return TryConstruct(factory);
		}

		public override BaseParametricShape Clone()
		{
			return new AngleShape(this);
		}

		public override string DetailedName
		{
			get { return ParametricFromName.DetailedName(Name, mDepth, mWidth, mThickness); }
		}

		static public AngleShape BuildFromName(string detailedName)
		{
			return ParametricFromName.Parse<AngleShape>("Angle", detailedName, TryConstruct);
		}

		static public string NameFormat
		{
			get { return ParametricFromName.NameFormat(typeof(AngleShape), "Depth", "Width", "Thickness"); }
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

		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape(false); }
		}

		// IAngle implementations
		public double Kdes { get { return mThickness; } }
		public double Beta1 { get { return this.CalcBeta1(); } }

		// override
		public override string ValidateDimensions()
		{
			// Depth = vertical, width = horizontal
			if (mDepth <= minDimension)
				return "Vertical leg length must be positive.";

			if (mWidth <= minDimension)
				return "Horizontal leg length must be positive.";

			if (mThickness <= minDimension)
				return "Vertical leg thickness must be positive.";

			// Each leg must exceed the thickness by more than minDimension, or the inner corner of
			// the outline would reach or pass the toe. The checks run in order and only the first
			// failure is reported.
			if (mWidth <= mThickness + minDimension)
				return "Horizontal leg length must be greater than leg thickness.";

			if (mDepth <= mThickness + minDimension)
				return "Vertical leg length must be greater than leg thickness.";

			// null means every dimension check passed.
			return null;
		}

		protected override void SetupShapeOutline()
		{
			// Only mOutline is filled below, so these other geometry slots are cleared.
			mOutline2 = null;
			mHole = null;

			double T = Thickness;

			// Unshifted bounds are at 0-W (left-right), 0-D (up-down)

			// So the location of the centroid in the unshifted coordinates is:
			double widthLessT = (Width - T);
			double depthLessT = (Depth - T);
			// The L is split into a full-depth vertical strip (Depth × T) and the remaining
			// horizontal strip ((Width − T) × T); e.g. defaults 4, 4, 0.25 give 1 + 0.9375 =
			// 1.9375.
			double Area = (widthLessT * T) + (Depth * T);
			// First moments about the outer heel edges divided by area. With the defaults, xhat =
			// (4·0.25·2 + 3.75·0.25·0.125) / 1.9375 ≈ 1.093, and yhat comes out equal because the
			// legs match.
			double xhat = ((Width * T * Width / 2) + (depthLessT * T * T / 2)) / Area;
			double yhat = ((T * widthLessT * T / 2) + (Depth * T * Depth / 2)) / Area;

			// in our new shifted coordinates (y=0 through centroid), we use:
			double x1 = -xhat;
			// Vertices go heel, toe bottom, toe top, inner corner, top of vertical leg inside, top
			// of vertical leg outside, all shifted by the centroid.
			double x2 = Width - xhat;
			double x3 = x2;
			double x4 = -xhat + T;
			double x5 = -xhat + T;
			double x6 = x1;
			double y1 = -yhat;
			double y2 = y1;
			double y3 = -yhat + T;
			double y4 = y3;
			double y5 = Depth - yhat;
			double y6 = y5;

			// Six edges run counter-clockwise, and the last one returns to the first vertex to
			// close the loop.
			BaseParametricShape.AddStraightEdge(x1, y1, x2, y2, mOutline, false);
			BaseParametricShape.AddStraightEdge(x2, y2, x3, y3, mOutline, false);
			BaseParametricShape.AddStraightEdge(x3, y3, x4, y4, mOutline, false);
			BaseParametricShape.AddStraightEdge(x4, y4, x5, y5, mOutline, false);
			BaseParametricShape.AddStraightEdge(x5, y5, x6, y6, mOutline, false);
			BaseParametricShape.AddStraightEdge(x6, y6, x1, y1, mOutline, false);
		}

		protected override void CalculateProperties()
		{
			// Fills mCentroidX and mCentroidY, which the shear centre call below reads, so it must
			// run first.
			CalculatePropertiesUsingShapeCalculator();

			mShearCenterX = Thickness / 2 - mCentroidX;
			mShearCenterY = Thickness / 2 - mCentroidY;

			// new calculations
			SetCalculatedJ(AngleCalculator.J(mDepth, mWidth, mThickness, 0));
			Point3D shearCenter = AngleCalculator.ShearCenter(mCentroidX, mCentroidY, mThickness);
			mShearCenterX = shearCenter.X;
			mShearCenterY = shearCenter.Y;
			mCw = AngleCalculator.Cw(mDepth, mWidth, mThickness);
		}

		protected override string JWarning()
		{
			return AngleCalculator.DimensionWarning(mDepth, mWidth, mThickness);
		}

		public override void Write(BinaryWriter stream)
		{
			int checkVersion = CURRENT_VERSION;
			stream.Write(checkVersion);
			base.Write(stream);

			stream.Write(mDepth);
			stream.Write(mWidth);
			stream.Write(mThickness);

			stream.Write(checkVersion);
		}

		public override void Read(BinaryReader stream)
		{
			int checkVersion = ReadFile.CheckVersion(stream, "Angle", CURRENT_VERSION);
			base.Read(stream);

			// These are set directly rather than through the setters, so the shape is rebuilt just
			// once, at the end.
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mThickness = stream.ReadDouble();

			ReadFile.DoubleCheckVersion(stream, checkVersion);

			SetupShape(true); // so we have an updated drawing
		}

		public override bool IsSameShape(BaseParametricShape shape)
		{
			// The base comparison runs first; the three dimensions are then compared with
			// DoubleUtility tolerance rather than exact equality.
			if (!base.IsSameShape(shape))
				return false;

			AngleShape other = shape as AngleShape;
			if (other == null)
				return false;

			if (!DoubleUtility.Equals(mDepth, other.mDepth))
				return false;
			if (!DoubleUtility.Equals(mWidth, other.mWidth))
				return false;
			if (!DoubleUtility.Equals(mThickness, other.mThickness))
				return false;

			return true;
		}
	}
}
