/*
 * Models an L-shaped spandrel: a web of thickness tw spans the full depth, and a flange of
 * thickness tf along the top reaches the full width on one side. Constructors, setters and Read
 * store four dimensions and call SetupShape. SetupShapeOutline puts the centroid at the origin and
 * traces six straight edges, and CalculateProperties adds a two-rectangle torsion constant.
 * DetailedName, BuildFromName and NameFormat all use depth, web thickness, width, flange
 * thickness, which is not the constructor's order.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using System.ComponentModel;

using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// Simple parametric shape.
    /// </summary>
	[ShapeImage ("SpandrelShape.png", "SpandrelShape.png")]
    [Category("Simple Parametric")]
    [DisplayName("Spandrel")]
    public class SpandrelShape : BaseParametricShape, ISpandrel
    {
        /// <summary>
        /// Raw dimensions; the outline coordinates and J are derived from these whenever SetupShape
        /// runs.
        /// </summary>
        double mDepth;
        double mFlangeWidth;
        double mWebThickness;
        double mFlangeThickness;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="depth">Total depth of shape.</param>
        /// <param name="width">Width.</param>
        /// <param name="stemThickness">Stem thickness.</param>
        /// <param name="flangeThickness">Flange thickness.</param>
        public SpandrelShape ( double depth, double width, double stemThickness, double flangeThickness ) : base ( "Spandrel" )
        {
            mDepth = depth;
            mFlangeWidth = width;
            mWebThickness = stemThickness;
            mFlangeThickness = flangeThickness;

            SetupShape ( requireValid: true );
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">Shape to copy.</param>
        public SpandrelShape ( SpandrelShape toCopy ) : base (toCopy)
        {
            // Assigns fields directly so SetupShape rebuilds once, with all four values copied.
            mDepth = toCopy.mDepth;
            mFlangeWidth = toCopy.mFlangeWidth;
            mWebThickness = toCopy.mWebThickness;
            mFlangeThickness = toCopy.mFlangeThickness;

            SetupShape ( requireValid: true );
        }

        public SpandrelShape () : base ("Spandrel")
        {
            // Defaults pass validation: width 30 exceeds web 10, and depth 18 exceeds flange 5,
            // each by more than minDimension.
            mDepth = 18;
            mFlangeWidth = 30;
            mWebThickness = 10;
            mFlangeThickness = 5;

            SetupShape ( requireValid: true );
        }

        /// <summary>
        /// Constructs the spandrel shape if the given parameters are valid, returning a Failure if they are not.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="width"></param>
        /// <param name="stemThickness"></param>
        /// <param name="flangeThickness"></param>
        /// <returns>The spandrel shape, or a Failure indicating that it was unable to be created with the given parameters</returns>
        public static Return<SpandrelShape> TryConstruct(double depth, double width, double stemThickness, double flangeThickness)
        {
            // Construction is deferred into a lambda so the base TryConstruct can report invalid
            // dimensions as a Failure.
            return TryConstruct(
                () => new SpandrelShape(depth, width, stemThickness, flangeThickness)
            );
        }

        /// <summary>
        /// Clones item.
        /// </summary>
        /// <returns>Clone.</returns>
        public override BaseParametricShape Clone ()
        {
            return new SpandrelShape ( this );
        }

		public override string DetailedName
		{
			get
			{
				// Dimensions are listed as depth, web thickness, width, flange thickness, the
				// order BuildFromName and NameFormat expect.
				return ParametricFromName.DetailedName(
					name: Name,
					dimensions: new double[] { mDepth, mWebThickness, mFlangeWidth, mFlangeThickness }
				);
			}
		}

		/// <summary>
		/// The parser yields values in name order (d, tw, w, tf), and the lambda swaps tw and w
		/// back into constructor order (depth, width, stem, flange).
		/// </summary>
		public static SpandrelShape BuildFromName(string detailedName)
		{
			return ParametricFromName.Parse<SpandrelShape>(
				prefix: "Spandrel",
				detailedName: detailedName,
				ctor: (d, tw, w, tf) => TryConstruct(d, w, tw, tf)
			);
		}

		public static string NameFormat
		{
			get
			{
				// Property names follow the same order as DetailedName so the format text matches
				// the generated names.
				return ParametricFromName.NameFormat (
					type: typeof (SpandrelShape),
					propertyNames: new string[] { "Depth", "WebThickness", "Width", "FlangeThickness" }
				);
			}
		}

		public override double Depth {
            get { return mDepth; }
            // Setters rebuild immediately with requireValid false, unlike the constructors and
            // Read.
            set { mDepth = value; SetupShape ( requireValid: false ); }
        }

        public override double Width {
            get { return mFlangeWidth; }
            set { mFlangeWidth = value; SetupShape ( requireValid: false ); }
        }

        [Units ( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
        [Category ( "Dimensions" ), DisplayName ( "Web Thickness, tw" ), Description ( "Thickness of the web, length units." )]
        public double WebThickness {
            get { return mWebThickness; }
            set { mWebThickness = value; SetupShape ( requireValid: false ); }
        }

        [Category ( "Dimensions" )]
        [Units ( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
        [DisplayName ( "Flange Thickness, tf" ), Description ( "Thickness of the flange, length units." )]
        public double FlangeThickness {
            get { return mFlangeThickness; }
            set { mFlangeThickness = value; SetupShape ( requireValid: false ); }
        }

        /// <summary>
        /// Validation function to make sure shape dimensions entered for the shape are valid.
        /// </summary>
        /// <returns>String describing what is wrong with shape if an error occurs, null otherwise.</returns>
        public override string ValidateDimensions ()
        {
            // Check individual measurements.
            if ( mDepth <= minDimension ) return "Depth must be positive.";
            if ( mFlangeWidth <= minDimension ) return "Width must be positive.";
            if ( mWebThickness <= minDimension ) return "Stem thickness must be positive.";
            if ( mFlangeThickness <= minDimension ) return "Flange thickness must be positive.";

            // Check inter-geometry compatibility.
            if ( mFlangeWidth <= mWebThickness + minDimension ) return "Flange width must be greater than web thickness.";
            // Depth only has to exceed the flange; the web runs the full depth, so no other
            // vertical limit applies.
            if ( mDepth <= mFlangeThickness + minDimension ) return "Depth must be greater than flange thickness.";

            // Otherwise.
            return null;
        }

        /// <summary>
        /// Setups shape outline.
        /// </summary>
        protected override void SetupShapeOutline ()
        {
            // Only a single outline is used, with no second outline or hole.
            mOutline2 = null;
            mHole = null;

            double tw = WebThickness;
            double tf = FlangeThickness;
            // h is the flange overhang beyond the web, and H is the web height below the flange.
            double h = Width - tw;
            double b = Width;
            double H = Depth - tf;
            double d = Depth;

            // Area of the web below the flange plus the full-width flange; defaults give 20 * 5 +
            // 18 * 10 = 280.
            double Ac = (h * tf) + (d * tw);
            // yc is the centroid's horizontal distance from the web's outer face: (H·tw² + tf·b²)
            // / (2·Ac); defaults give (1300 + 4500) / 560 ≈ 10.357.
            double yc = ((H * tw * tw) + (tf * b * b)) / (2.0 * Ac);
            // yt is the centroid's distance below the top face: (h·tf² + tw·d²) / (2·Ac); defaults
            // give (500 + 3240) / 560 ≈ 6.679.
            double yt = ((h * tf * tf) + (tw * d * d)) / (2.0 * Ac);

            // Offsetting the bottom-left corner by (-yc, yt - d) puts the centroid at the origin;
            // the top face then lands at y5 = yt.
            double x1 = -yc;
            double y1 = yt - d;
            // The corners run counterclockwise: across the web bottom, up to the flange underside,
            // out to the flange tip, up by tf, and back across the top.
            double x2 = x1 + tw;
            double y2 = y1;
            double x3 = x2;
            double y3 = y2 + H;
            double x4 = x3 + h;
            double y4 = y3;
            double x5 = x4;
            double y5 = y4 + tf;
            double x6 = x1;
            double y6 = y5;

            // Edges connect corner to corner in sequence, and the final edge returns to the first
            // point to close the outline.
            AddStraightEdge(x1, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x4, y4, mOutline);
            AddStraightEdge(x4, y4, x5, y5, mOutline);
            AddStraightEdge(x5, y5, x6, y6, mOutline);
            AddStraightEdge(x6, y6, x1, y1, mOutline);
        }

		protected override void CalculateProperties ()
		{
			CalculatePropertiesUsingShapeCalculator ();

			// Sums the rectangle approximation (1/3 - 0.2 t/L)·L·t³ for the web over full depth
			// and the flange over full width; defaults give 4000 + 1125 = 5125.
			double j = ((1.0/3.0) - 0.2*mWebThickness/mDepth)*mDepth*Math.Pow(mWebThickness, 3)
			+ ((1.0/3.0) - 0.2*mFlangeThickness / mFlangeWidth)*mFlangeWidth * Math.Pow(mFlangeThickness, 3);
			SetCalculatedJ (j);
		}

        /// <summary>
        /// The same marker value brackets the base data and the four doubles; Read must consume
        /// them in this order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mFlangeWidth);
            stream.Write(mWebThickness);
            stream.Write(mFlangeThickness);

            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // The returned version is passed to DoubleCheckVersion, which checks it against the
            // trailing marker after the fields are read.
            int nv = ReadFile.CheckVersion(stream, "Spandrel", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mFlangeWidth = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            mFlangeThickness = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, nv);
            // Reloaded dimensions are rebuilt with requireValid true, as in the constructors.
            SetupShape(requireValid: true);
        }

        /// <summary>
        /// The base comparison and the type check come first; then each of the four dimensions is
        /// compared with DoubleUtility.Equals.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape)) return false;
            SpandrelShape other = shape as SpandrelShape;
            if (other == null) return false;

            if (!DoubleUtility.Equals(mDepth, other.mDepth)) return false;
            if (!DoubleUtility.Equals(mFlangeWidth, other.mFlangeWidth)) return false;
            if (!DoubleUtility.Equals(mWebThickness, other.mWebThickness)) return false;
            if (!DoubleUtility.Equals(mFlangeThickness, other.mFlangeThickness)) return false;

            return true;
        }
    }
}
