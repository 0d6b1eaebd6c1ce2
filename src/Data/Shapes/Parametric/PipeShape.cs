/*
 * Models a hollow circular section held as an outer and an inner diameter. Constructors and every
 * dimension setter store the diameters and then call SetupShape. This class supplies
 * SetupShapeOutline, which traces the ring as arcs, and CalculateProperties, which sets the
 * section properties from closed-form ring formulas. Names round-trip through ParametricFromName
 * as outer diameter plus thickness. Write and Read keep the two diameters between matching version
 * markers, and two lazily built circle polygons answer outline and hole queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;

using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
	[ShapeImage("PipeShape.png", "PipeShape.png")]
	[DisplayName("Pipe")]
    [Category("Simple Parametric")]
    public class PipeShape : BaseParametricShape, IPipe, ICrossSectionProperties, IAnalysisBlob
	{
		double mOutsideDiameter;
		/// <summary>
		/// ValidateDimensions reports the shape invalid unless this is above minDimension and more
		/// than 0.008 below the outer diameter.
		/// </summary>
		double mInsideDiameter;

		// Outline and hole polygons are created lazily.
		private Lazy<Polygon3D> mLazyOutline;
		private Lazy<Polygon3D> mLazyHole;

        #region getters

        /// <summary>
        /// Runs the base initialization first, then wraps each current diameter in a lazy circle,
        /// so no polygon is built until OutlinePolygon or HolePolygon first asks for it.
        /// </summary>
        protected override void InternalInitialize()
        {
            base.InternalInitialize();
            mLazyOutline = LazyCircle(mOutsideDiameter);
            mLazyHole = LazyCircle(mInsideDiameter);
        }

        public override IPolygon3D OutlinePolygon(int partNumber)
        {
            return ValidateAndReturn(partNumber, mLazyOutline);
        }

        public override IPolygon3D HolePolygon(int holeNumber)
        {
            return ValidateAndReturn(holeNumber, mLazyHole);
        }

        /// <summary>
        /// Outline and hole queries accept only part 0: that condition is asserted, and the same
        /// single lazy polygon is returned whatever number is passed.
        /// </summary>
        private static IPolygon3D ValidateAndReturn(int partNumber, Lazy<Polygon3D> lazy)
        {
            Debugging.AssertCondition(partNumber == 0, "bad part number sent to PipeShape");
            return lazy.Value;
        }

        #endregion // getters

        /// <summary>
        /// The lambda uses the diameter passed in; on first access it builds a polygon of radius
        /// diameter/2 centred on the origin with 201 as the second argument, e.g. diameter 5 gives
        /// radius 2.5.
        /// </summary>
        private static Lazy<Polygon3D> LazyCircle(double diameter)
        {
            return new Lazy<Polygon3D>(() => new Polygon3D(diameter / 2, 201, Point3D.Origin));
        }    

		#region construction

        public PipeShape(double outsideDiameter, double insideDiameter)
            : base("Pipe")
		{
			mOutsideDiameter = outsideDiameter;
			mInsideDiameter = insideDiameter;

			SetupShape(true);
		}

		public PipeShape(PipeShape toCopy)
			: base(toCopy)
		{
			mOutsideDiameter = toCopy.mOutsideDiameter;
			mInsideDiameter = toCopy.mInsideDiameter;

			SetupShape(true);
		}

        public PipeShape()
            : base("Pipe")
        {
            mOutsideDiameter = 5.0;
            mInsideDiameter = 4.5;

            SetupShape(true);
        }

        /// <summary>
        /// Hands a factory lambda to the base TryConstruct, so the pipe is built inside that call
        /// and the outcome comes back as a Return&lt;PipeShape&gt;.
        /// </summary>
        public static Return<PipeShape> TryConstruct(double outsideDiameter, double insideDiameter)
        {
            return TryConstruct(() => new PipeShape(outsideDiameter, insideDiameter));
        }

		public override BaseParametricShape Clone()
		{
			return new PipeShape(this);
		}

		#endregion // construction

		/// <summary>
		/// Return a string that can be displayed in the UI to represent the details of the shape.
		/// </summary>
		public override string DetailedName
		{
			get
			{
				// Writes outer diameter and thickness rather than inner diameter, e.g. 5 and 0.25
				// for the default pipe; BuildFromName reads the same pair back.
				return ParametricFromName.DetailedName(Name, mOutsideDiameter, Thickness);
			}
		}

		/// <summary>
		/// create a pipe from a string that was created by PipeShape.DetailedName
		/// </summary>
		/// <param name="detailedName"></param>
		/// <returns></returns>
		public static PipeShape BuildFromName(string detailedName)
		{
			// The parser yields outer diameter o and thickness t, and the inner diameter is
			// rebuilt as o - 2t, e.g. o = 5 and t = 0.25 give 4.5.
			return ParametricFromName.Parse<PipeShape>("Pipe", detailedName, (o, t) => PipeShape.TryConstruct(o, o - 2 * t));
		}

		public static string NameFormat
		{
			get
			{
				return ParametricFromName.NameFormat(typeof(PipeShape), "OuterDiameter", "Thickness");
			}
		}

        #region IPipe properties

        /// <summary>
        /// Outside diameter of Pipe.<br/>
        /// <b>Limits:</b> [InnerDiameter, ...]
        /// </summary>
        public double OuterDiameter
        {
            get { return mOutsideDiameter; }
            set
            {
                mOutsideDiameter = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Inside diameter of Pipe.<br/>
        /// <b>Limits:</b> [0, OuterDiameter)
        /// </summary>
        public double InnerDiameter
		{
            get { return mInsideDiameter; }
            set
            {
                mInsideDiameter = value;
                SetupShape(false);
            }
		}

        /// <summary>
        /// Thickness of the pipe.<br/>
        /// <b>Limits:</b> [0, OuterDiameter/2)
        /// </summary>
        public double Thickness
        {
            // Half the diameter difference, (5 - 4.5) / 2 = 0.25 by default; the setter keeps the
            // outer diameter and moves the inner one.
            get { return (mOutsideDiameter - mInsideDiameter) / 2; }
            set
            {
                mInsideDiameter = mOutsideDiameter - 2.0 * value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Torsional constant.<br/>
        /// Not changeable.  Calculated from OuterDiameter and Thickness.<br/>
        /// </summary>
        public double C
        {
            // For D = 5 and t = 0.25 this is pi * 0.25 * 22.5625 / 2, about 8.86.
            get { return (Math.PI * Thickness * Math.Pow(mOutsideDiameter - Thickness, 2)) / 2; }
        }

        /// <summary>
        /// Parameter defining the pipe, unitless.<br/>
        /// Not changeable.  Calculated from OuterDiameter and Thickness.<br/>
        /// </summary>
        public double D_t
        {
            // 5 / 0.25 = 20 by default; equal diameters make thickness zero and the double
            // division gives infinity.
            get { return mOutsideDiameter / Thickness; }
        }

        #endregion // IPipe properties

        #region ICrossSectionProperties properties

        public override double Depth
		{
			get { return OuterDiameter; }
			set
			{
				// Thickness is read before either field changes because it is derived from both;
				// e.g. thickness 0.25 and a new depth of 6 set the inner diameter to 5.5.
				double thk = Thickness;
				mInsideDiameter = value - 2 * thk; // keep thickness, instead of inner diameter
				mOutsideDiameter = value;
				SetupShape(false); // note that we do NOT preserve J
			}
		}

		public override double Width
		{
			get { return OuterDiameter; }
			set
			{
				// Same rule as Depth: both are the outer diameter, so either setter resizes the
				// whole ring.
				double thk = Thickness;
				mInsideDiameter = value - 2 * thk; // keep thickness, instead of inner diameter
				mOutsideDiameter = value;
				SetupShape(false);  // note that we do NOT preserve J
			}
		}

        #endregion // ICrossSectionProperties properties

		public override string ValidateDimensions()
		{
            if (mInsideDiameter <= minDimension)
                return "Inside diameter must be positive";

            // A wall must be thicker than 0.004, so the diameters must differ by more than 0.008.
            if (mOutsideDiameter <= mInsideDiameter + 0.008)
                return "Outside diameter must be greater than inside diameter";

            return null;
		}

        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = new List<Arc2D>();

            double r1 = OuterDiameter / 2;
            double r2 = InnerDiameter / 2;

            IPoint3D org = Point3D.Origin;
            // The outer circle is four quarter arcs about the origin, counterclockwise from (-r1,
            // 0) through the bottom, right and top points back to the start.
            Point3D p1 = new Point3D(-r1, 0);
            Point3D p2 = new Point3D(0, -r1);
            Point3D p3 = new Point3D(r1, 0);
            Point3D p4 = new Point3D(0, r1);

            AddCurvedEdge(p1, p2, org, Sweep.CounterClockwise, mOutline, false);
            AddCurvedEdge(p2, p3, org, Sweep.CounterClockwise, mOutline, false);
            AddCurvedEdge(p3, p4, org, Sweep.CounterClockwise, mOutline, false);
            AddCurvedEdge(p4, p1, org, Sweep.CounterClockwise, mOutline, false);

            // The inner circle uses four quarter arcs in the clockwise direction, from (-r2, 0)
            // through the top, right and bottom points.
            Point3D p1n = new Point3D(-r2, 0);
            Point3D p2n = new Point3D(0, r2);
            Point3D p3n = new Point3D(r2, 0);
            Point3D p4n = new Point3D(0, -r2);

            AddCurvedEdge(p1n, p2n, org, Sweep.Clockwise, mHole, false);
            AddCurvedEdge(p2n, p3n, org, Sweep.Clockwise, mHole, false);
            AddCurvedEdge(p3n, p4n, org, Sweep.Clockwise, mHole, false);
            AddCurvedEdge(p4n, p1n, org, Sweep.Clockwise, mHole, false);
        }

        /// <summary>
        /// Sets every property from closed-form formulas without a shape calculator. For D = 5 and
        /// id = 4.5: area = pi/4 * 4.75 ≈ 3.73, Ix = Iy = pi/64 * 214.94 ≈ 10.55, and J = 2 * Ix ≈
        /// 21.10.
        /// </summary>
        protected override void CalculateProperties()
        {
            double d = OuterDiameter;
            double id = InnerDiameter;
            double d4 = Math.Pow(d, 4);
            double id4 = Math.Pow(id, 4);

            mArea = (Math.PI / 4) * (d * d - id * id);
            mIx = mIy = (Math.PI / 64) * (d4 - id4);
            // The ring is symmetric about both axes, so both principal moments equal Ix and the
            // product of inertia, principal angle, warping constant and shear-centre offsets are
            // zero.
            mI1 = mI2 = mIx;
            mIxy = 0;
            mPrincipalAngle = 0;
            SetCalculatedJ((Math.PI / 32) * (d4 - id4));
            mZx = mZy = (1.0 / 6) * (Math.Pow(d, 3) - Math.Pow(id, 3));
            mCw = 0;

            mShearCenterY = mShearCenterX = 0.0;

            // Every section modulus is Ix over the outer radius, about 10.55 / 2.5 ≈ 4.22 for the
            // default pipe.
            mS1Plus = mS1Minus = mS2Plus = mS2Minus = mSxPlus = mSxMinus = mSyPlus = mSyMinus = mIx / (d / 2);

            mCentroidX = mCentroidY = d / 2;
        }

        #region Load and save stuff

        /// <summary>
        /// Layout is version marker, base data, outer diameter, inner diameter and the marker
        /// again; Read must consume them in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mOutsideDiameter);
            stream.Write(mInsideDiameter);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker under the name PipeShape, reads fields in Write's order,
            // then checks the trailing marker before rebuilding.
            int version = stream.CheckVersion("PipeShape", 20140923);
            base.Read(stream);
            mOutsideDiameter = stream.ReadDouble();
            mInsideDiameter = stream.ReadDouble();
            stream.DoubleCheckVersion(version);

            SetupShape(true); // preserve J from the read
        }

        /// <summary>
        /// Return true if your shape is the same shape as the argument, by value.
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            // Compares the base data first, then the type, then each diameter through
            // DoubleUtility.Equals rather than ==, and returns false at the first mismatch.
            if (!base.IsSameShape(shape))
                return false;

            PipeShape p = shape as PipeShape;
            if (p == null)
                return false;

            if (!DoubleUtility.Equals(mOutsideDiameter, p.mOutsideDiameter))
                return false;
            if (!DoubleUtility.Equals(mInsideDiameter, p.mInsideDiameter))
                return false;

            return true;
        }

        #endregion // Load and save stuff
    }
}
