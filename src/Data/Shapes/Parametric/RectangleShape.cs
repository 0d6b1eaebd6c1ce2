using System;
using System.Linq;
using System.ComponentModel;
using System.IO;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric
{
	/// <summary>
	/// Solid rectangle centred on the origin, with width along X and depth along Y.
	/// </summary>
	[ShapeImage("RectangleShape.png", "RectangleShape.png")]
    [Category("Simple Parametric")]
    [DisplayName("Rectangle")]
    public class RectangleShape : BaseParametricShape, IRectangle, ICrossSectionProperties, IAnalysisBlob
	{
		double mDepth;
		double mWidth;

		#region construction

        public RectangleShape(double depth, double width)
            : base("Rectangle")
		{
			mDepth = depth;
			mWidth = width;

            SetupShape(true);
		}

		public RectangleShape(RectangleShape toCopy)
			: base(toCopy)
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;

            SetupShape(true);
		}

        public RectangleShape()
            : base("Rectangle")
        {
            mDepth = 16.0;
            mWidth = 12.0;

            SetupShape(true);
        }


        public static Return<RectangleShape> TryConstruct(double depth, double width)
        {
            return TryConstruct(() => new RectangleShape(depth, width));
        }

		public override BaseParametricShape Clone()
		{
			return new RectangleShape(this);
		}

		#endregion // construction

        /// <summary>
        /// Return a string that can be displayed in the UI to represent the details of the shape.
        /// </summary>
        public override string DetailedName
        {
            get
            {
                return ParametricFromName.DetailedName(Name, mDepth, mWidth);
            }
        }

        /// <summary>
        /// create a rectangle from a string that was created by RectangleShape.DetailedName
        /// </summary>
        /// <param name="detailedName"></param>
        /// <returns></returns>
        public static RectangleShape BuildFromName(string detailedName)
        {
            // The name's two values go directly to TryConstruct in (depth, width) order, matching
            // NameFormat.
            return ParametricFromName.Parse<RectangleShape>("Rectangle", detailedName, TryConstruct);
        }

        public static string NameFormat
        {
            get
            {
                return ParametricFromName.NameFormat(typeof(RectangleShape), "Depth", "Width");
            }
        }

        #region ICrossSectionProperties properties

        /// <summary>
        /// Depth of the rectangle.<br/>
        /// <b>Limits:</b> [0, ...)
        /// </summary>
        public override double Depth
        {
            get { return mDepth; }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Width of the rectangle. (Symmetric About XZ Plane)<br/>
        /// <b>Limits:</b> [0, ...)
        /// </summary>
        public override double Width
		{
			get { return mWidth; }
			set
			{
				mWidth = value;
				SetupShape(false);
			}
		}

		#endregion // ICrossSectionProperties properties

        public bool IsSquare
        {
            // Square means depth equals width within DoubleUtility's tolerance, not exact
            // equality.
            get { return DoubleUtility.Equals(Depth, Width); }
        }

        /// <summary>
        /// Allow the shape to validate its dimensions and property set, Depth, Width, Diameters, etc:
        /// </summary>
        /// <returns>null if ok, else a string explaining the problem.</returns>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension)
                return "Rectangle depth must be positive.";
            if (mWidth <= minDimension)
                return "Rectangle width must be positive.";
            return null;
        }
        
        /// <summary>
        /// Calculate the outline in mOutline2.
        /// </summary>
        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            double x1 = -Width / 2;
            double x2 = Width / 2;
            double y1 = -Depth / 2;
            double y2 = Depth / 2;

            // false marks the outline as solid; the tube passes true for its hole.
            AddRectangle(x1, x2, y1, y2, false, mOutline);
        }

        /// <summary>
        /// shear center X and Y always zero for rectangle
        /// http://www.mathalino.com/reviewer/mechanics-and-strength-of-materials/torsion-of-noncircular-sections
        /// </summary>
        protected override void CalculateProperties()
        {
            // Calculator values for area and inertias are kept; only the shear centre and J are
            // replaced.
            CalculatePropertiesUsingShapeCalculator();

            mShearCenterX = mShearCenterY = 0.0;

            // http://homepages.engineering.auckland.ac.nz/~pkel015/SolidMechanicsBooks/Part_I/BookSM_Part_I/08_Torsion/08_Torsion_09_Examples.pdf
            double a = Math.Max(mWidth, mDepth);
            double b = Math.Min(mWidth, mDepth);
            SetCalculatedJ((1.0 / 3 - 0.21 * (b / a)) * a * Math.Pow(b, 3));
        }

        #region Load and save stuff

        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(20140923);

        }

        /// <summary>
        /// Fields are read in the same order Write stored them, between the two version checks.
        /// </summary>
        public override void Read(BinaryReader stream)
        {
            int version = stream.CheckVersion("Rectangle", 20140923);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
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
            if (!base.IsSameShape(shape))
                return false;

            RectangleShape r = shape as RectangleShape;
            if (r == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, r.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, r.Width))
                return false;

            return true;
        }

        #endregion // Load and save stuff
	}
}
