/*
 * Models a solid round cross-section defined by a single diameter, with Radius, Depth and Width
 * all reading and writing that diameter. The outline is four counterclockwise quarter arcs about
 * the origin. CalculateProperties fills every section property from closed-form circle formulas
 * rather than a general shape calculator. Write and Read wrap the diameter in a version-marker
 * frame.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using                   IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Shapes.Parametric
{
	[DisplayName("Circle")]
	[Category("Simple Parametric")]
	[ShapeImage("CircleShape.png", "CircleShape.png")]
	public class CircleShape : BaseParametricShape, ICircle, ICrossSectionProperties, IAnalysisBlob
	{
		private double mDiameter;

		public CircleShape(double diameter)
			: base("Circle")
		{
			this.mDiameter = diameter;
			SetupShape(true);
		}

		public CircleShape()
			: base("Circle")
		{
			mDiameter = 7;
			SetupShape(true);
		}

		public CircleShape(CircleShape shape)
			: base(shape)
		{
			this.mDiameter = shape.mDiameter;
			SetupShape(false);
		}

		public static Return<CircleShape> TryConstruct(double diameter)
		{
			return TryConstruct<CircleShape>(() => { return new CircleShape(diameter); });
		}

		public override BaseParametricShape Clone()
		{
			return new CircleShape(this);
		}

		public override string DetailedName
		{
			get
			{
				return ParametricFromName.DetailedName(Name, mDiameter);
			}
		}

		/// <summary>
		/// TryConstruct already takes the single parsed value, so it serves directly as the
		/// builder.
		/// </summary>
		public static CircleShape BuildFromName(string detailedName)
		{
			return ParametricFromName.Parse<CircleShape>("Circle", detailedName, TryConstruct);
		}

		public static string NameFormat
		{
			get { return ParametricFromName.NameFormat(typeof(CircleShape), "Diameter"); }
		}

		public virtual double Diameter
		{
			get { return mDiameter; }
			set { mDiameter = value; SetupShape(false); }
		}

		/// <summary>
		/// Setting a radius of 3.5 stores a diameter of 7.
		/// </summary>
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[Category("Dimensions")]
		[Description("Radius of the circle, length units.")]
		[DisplayName("Radius, r")]
		public virtual double Radius
		{
			get { return mDiameter / 2; }
			set { mDiameter = value * 2.0; SetupShape(false); }
		}

		[Category("Derived Dimensions")]
		public override double Depth { get { return Diameter; } set { Diameter = value; } }

		[Category("Derived Dimensions")]
		public override double Width { get { return Diameter; } set { Diameter = value; } }

		public override string ValidateDimensions()
		{
			if (mDiameter <= minDimension)
				return "diameter must be positive";
			return null;
		}

		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			// The arcs pass through (-r, 0), (0, -r), (r, 0) and (0, r) in that order. Each point
			// ends one arc and starts the next, and the last arc closes at the first point.
			double radius = Diameter / 2;
			IPoint3D center = Point3D.Origin;
			IPoint3D bottom = new Point3D(-radius, 0);
			IPoint3D left = new Point3D(0, -radius);
			IPoint3D top = new Point3D(radius, 0);
			IPoint3D right = new Point3D(0, radius);

			AddCurvedEdge(bottom, left, center, Sweep.CounterClockwise, mOutline);
			AddCurvedEdge(left, top, center, Sweep.CounterClockwise, mOutline);
			AddCurvedEdge(top, right, center, Sweep.CounterClockwise, mOutline);
			AddCurvedEdge(right, bottom, center, Sweep.CounterClockwise, mOutline);
		}

		/// <summary>
		/// With the default d = 7: area ≈ 38.48, Ix = Iy = I1 = I2 ≈ 117.86, J ≈ 235.72, Z = d³/6 ≈
		/// 57.17, and every elastic modulus I/(d/2) ≈ 33.67. Ixy, Cw and the shear centre are 0 by
		/// symmetry.
		/// </summary>
		protected override void CalculateProperties()
		{
			CreatePolygons();
			double diameter = Diameter;
			mArea = Math.PI / 4 * diameter * diameter;
			mIx = mIy = Math.PI * Math.Pow(diameter, 4) / 64;
			mIxy = 0;
			mI1 = mI2 = mIx;
			SetCalculatedJ(CalcJ(diameter));
			mZx = mZy = diameter * diameter * diameter / 6;
			mCw = 0;
			mShearCenterY = mShearCenterX = 0;
			mS1Plus = mS1Minus = mS2Plus = mS2Minus = mSxPlus = mSxMinus = mSyPlus = mSyMinus = (mIx / (diameter / 2));
			mCentroidX = mCentroidY = diameter / 2;
		}

		/// <summary>
		/// The polar moment πd⁴/32 is twice Ix. It is static so it can be used without an instance.
		/// </summary>
		public static double CalcJ(double diameter)
		{
			return Math.PI * Math.Pow(diameter, 4) / 32;
		}

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(mDiameter);
			stream.Write(20140923);
		}

		/// <summary>
		/// The marker is checked before the base data and again after the diameter, and only then
		/// is SetupShape called on the new value.
		/// </summary>
		public override void Read(BinaryReader stream)
		{
			int version = ReadFile.CheckVersion(stream, "CircleShape", 20140923);
			base.Read(stream);
			mDiameter = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, version);
			SetupShape(true);
		}

		/// <summary>
		/// Base and type checks come first, then the diameters are compared with
		/// DoubleUtility.Equals.
		/// </summary>
		public override bool IsSameShape(BaseParametricShape shape)
		{
			if (!base.IsSameShape(shape))
				return false;
			CircleShape circleShape = shape as CircleShape;
			if (circleShape == null)
				return false;
			if (!DoubleUtility.Equals(mDiameter, circleShape.mDiameter))
				return false;
			return true;
		}

	}
}
