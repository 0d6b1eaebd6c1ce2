using System;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.IO;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using System.Linq.Expressions;

namespace IXRARIX.Data.Shapes.Parametric
{
	[ShapeImage("RolledAngleShape.png", "RolledAngleShape.png")]
	[Category("Rolled Parametric")]
	[DisplayName("Rolled Angle")]
	public class RolledAngleShape : BaseParametricShape, IRolledAngle, IAngle, ICrossSectionProperties, IAnalysisBlob
	{
		#region Fields
		private double mDepth;
		private double mWidth;
		private double mThickness;
		private double mEdgeFillet;
		private double mCenterFillet;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// Rolled Angle shape constructor.
		/// </summary>
		/// <param name="d">Angle depth</param>
		/// <param name="b">Angle width</param>
		/// <param name="thickness">Angle thickness</param>
		/// <param name="centerFillet">Center fillet radius</param>
		/// <param name="edgeFillet">Edge fillet radius</param>
		public RolledAngleShape( double d, double b, double thickness, double centerFillet, double edgeFillet ) : base( "Rolled Angle" )
		{
			mDepth = d;
			mWidth = b;
			mThickness = thickness;
			mCenterFillet = centerFillet;
            mEdgeFillet = edgeFillet;

			SetupShape( true );
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="toCopy">Shape to be copied.</param>
		public RolledAngleShape( RolledAngleShape toCopy ) : base( toCopy )
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;
			mCenterFillet = toCopy.mCenterFillet;
            mEdgeFillet = toCopy.mEdgeFillet;

			SetupShape( true );
		}

		/// <summary>
		/// Initialize with default dimensions.
		/// </summary>
		public RolledAngleShape() : base( "Rolled Angle" )
		{
			mDepth = 5;
			mWidth = 5;
			mThickness = .5;
			mCenterFillet = .25;
            mEdgeFillet = .25;

			SetupShape( true );
		}

		/// <summary>
		/// Attempts to construct a rolled angle outline, returning the shape if successful, or the
		/// error if dimensions are not valid.
		/// </summary>
		/// <param name="d">Angle depth</param>
		/// <param name="b">Angle width</param>
		/// <param name="thickness">Angle thickness</param>
		/// <param name="centerFillet">Center fillet radius</param>
		/// <param name="edgeFillet">Edge fillet radius</param>
		/// <returns>Return object, with the shape or an error.</returns>
		public static Return<RolledAngleShape> TryConstruct( double d, double b, double thickness, double centerFillet, double edgeFillet )
		{
			return TryConstruct( () => new RolledAngleShape( d, b, thickness, centerFillet, edgeFillet ) );
		}
		#endregion // Constructors

		#region Properties
		public override BaseParametricShape Clone()
		{
			return new RolledAngleShape( this );
		}

		public override string DetailedName
		{
			get
			{
				string dims = string.Format( "{0} {1} x {2} x {3}",
					this.Name,
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ),
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ),
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ) );

				return dims;
			}
		}
		#endregion // Properties

		#region Required Overrides
		/// <summary>
		/// Overall depth of shape, measured to the outer flat edge.
		/// </summary>
		public override double Depth
		{
			get
			{
				return mDepth;
			}
			set
			{
				mDepth = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Overall width of shape, measured to the outer flat edge.
		/// </summary>
		public override double Width
		{
			get
			{
				return mWidth;
			}
			set
			{
				mWidth = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Thickness of the legs of the angle.
		/// </summary>
		public double Thickness
		{
			get
			{
				return mThickness;
			}
			set
			{
				mThickness = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Fillet radius at the inner corner of the angle.	
		/// </summary>
		public double CenterFillet
		{
			get
			{
				return mCenterFillet;
			}
			set
			{
				mCenterFillet = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Rounding radius at the outer corners of the legs.
		/// </summary>
		public double EdgeFillet
		{
			get
			{
				return mEdgeFillet;
			}
			set
			{
				mEdgeFillet = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Overall thickness of the angle leg at the fillet.
		/// </summary>
		public double Kdes
		{
			get
			{
				// This is the leg thickness plus the inner fillet radius. For the defaults it is
				// 0.5 + 0.25 = 0.75.
				return mThickness + mCenterFillet;
			}
		}

		public double Beta1
		{
			get
			{
				return ISectionExtensions.CalcBeta1( this );
			}
		}

		/// <summary>
		/// Validates the size parameters for the shape.
		/// </summary>
		/// <returns>Empty string if shape is valid.</returns>
		public override string ValidateDimensions()
		{
			if( mDepth <= minDimension )
			{
				return "Depth must be positive";
			}
			if( mWidth <= minDimension )
			{
				return "Width must be positive";
			}
			if( mThickness <= minDimension )
			{
				return "Thickness must be positive";
			}
			if( mEdgeFillet < 0 )
			{
				return "Edge Fillet cannot be negative";
			}
			if( mCenterFillet < 0 )
			{
				return "Center Fillet radius cannot negative";
			}

			//validate thickness is less than the leg lengths
			var minWidth = Math.Min(mDepth, mWidth);
			if (mThickness > minWidth)
			{
				return "Thickness must be less than the minimum leg length";
			}

			//validate Edge Fillet is less than thickness
			if( mEdgeFillet > mThickness )
			{
				return "Edge Fillet cannot be greater than thickness";
			}
			//validate Center Fillet radius is not too big
			if( mCenterFillet >= minWidth - mEdgeFillet - mThickness)
			{
				return "Center Fillet radius is too large for angle legs";
			}

			return null;
		}

		/// <summary>
		/// Sets up the shape outline.
		/// </summary>
		protected override void SetupShapeOutline()
		{
			// The outline arithmetic assumes the fillets fit inside the legs. An invalid set of
			// dimensions only trips this assertion and still produces an outline.
			Debugging.AssertCondition( ValidateDimensions() == null, "Shape must be valid before setting outline" );

			mOutline2 = null;
			mHole = null;

			// get points for the shape
			double depth = mDepth;
			double width = mWidth;
			double tf = mThickness;

			// The box that bounds the legs is centred on the origin: x runs from -width/2 to
			// width/2 and y from -depth/2 to depth/2. The vertical leg lies along the left side
			// and the horizontal leg along the bottom.
			double cw = width / 2;
			double jlo = -cw;
			double jhi = cw;
			double jleft = jhi - EdgeFillet;

			double cll = jlo + tf;
			double cl = cll - EdgeFillet;
			double j = cll + mCenterFillet;

			double ch = depth / 2;
			double dlo = -ch;
			double tbot = dlo + tf;
			// The edge rounding ends one EdgeFillet below the top face of the horizontal leg;
			// cheight does the same below the top of the vertical leg.
			double tbot_in = tbot - EdgeFillet;
			double dhi = tbot + mCenterFillet;
			double cheight = ch - EdgeFillet;

			// vertices
			Point3D newP1 = new Point3D( jhi, tbot_in );
			Point3D newP2 = new Point3D( jleft, tbot_in );
			Point3D newP2b = new Point3D( jleft, tbot );
			Point3D newP3 = new Point3D( j, tbot );
			Point3D newP4 = new Point3D( j, dhi );
			Point3D newP5 = new Point3D( cll, dhi );
			Point3D newP6 = new Point3D( cll, cheight );
			Point3D newP7 = new Point3D( cl, cheight );
			Point3D newP8 = new Point3D( cl, ch );
			// corners
			AddStraightEdge( jlo, ch, jlo, dlo, mOutline, false );
			AddStraightEdge( jlo, dlo, jhi, dlo, mOutline, false );
			AddStraightEdge( jhi, dlo, jhi, tbot_in, mOutline, true );
			AddCurvedEdge( newP1, newP2b, newP2, Sweep.CounterClockwise, mOutline, true );
			AddStraightEdge( jleft, tbot, j, tbot, mOutline, false );
			// The centre fillet turns the other way from the two toe roundings, so its sweep is
			// clockwise while theirs is counter-clockwise.
			AddCurvedEdge( newP3, newP5, newP4, Sweep.Clockwise, mOutline, true );
			AddStraightEdge( cll, dhi, cll, cheight, mOutline, false );
			AddCurvedEdge( newP6, newP8, newP7, Sweep.CounterClockwise, mOutline, true );
			AddStraightEdge( cl, ch, jlo, ch, mOutline, true );
		}

		/// <summary>
		/// Calculates derived quantities.
		/// </summary>
		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
			// J is calculated separately from the generic calculator values computed above and
			// then set on the shape.
			var J = AngleCalculator.J( mDepth, mWidth, mThickness, mCenterFillet );
			SetCalculatedJ( J );

			// The shear centre is found from the centroid, which the shape calculator must already
			// have set on the line above, so these two steps cannot be reordered.
			Point3D point = AngleCalculator.ShearCenter( mCentroidX, mCentroidY, mThickness );
			mShearCenterX = point.X;
			mShearCenterY = point.Y;

			mCw = AngleCalculator.Cw( mDepth, mWidth, mThickness );
		}

		protected override string JWarning()
		{
			return AngleCalculator.DimensionWarning( mDepth, mWidth, mThickness );
		}

		/// <summary>
		/// Writes the class contents to a binary stream.
		/// </summary>
		/// <param name="stream">Binary writer.</param>
		public override void Write( BinaryWriter stream )
		{
			// shape version
			stream.Write( 20140923 );

			// write base class contents
			base.Write( stream );

			// depth
			stream.Write( mDepth );

			// width
			stream.Write( mWidth );

			// thickness
			stream.Write( mThickness );

			// center fillet
			stream.Write( mCenterFillet );

			// edge fillet
			stream.Write( mEdgeFillet );

			// shape version
			stream.Write( 20140923 );
		}

		/// <summary>
		/// Reads the class contents from a binary stream.
		/// </summary>
		/// <param name="stream">Binary reader.</param>
		public override void Read( BinaryReader stream )
		{
			// The tag must match what Write produces. The five values are read in the written
			// order: depth, width, thickness, centre fillet, then edge fillet.
			int readVersion = ReadFile.CheckVersion( stream, "Rolled Angle", 20140923 );

			// class contents
			// read base class contents
			base.Read( stream );

			// depth
			mDepth = stream.ReadDouble();

			// width
			mWidth = stream.ReadDouble();

			// thickness
			mThickness = stream.ReadDouble();

			// center fillet
			mCenterFillet = stream.ReadDouble();

			// edge fillet
			mEdgeFillet = stream.ReadDouble();

			ReadFile.DoubleCheckVersion( stream, readVersion );

			// setup shape
			SetupShape( true );
		}

		/// <summary>
		/// Tests for shape equality.
		/// </summary>
		/// <param name="shape">Shape to be tested.</param>
		/// <returns>True if shapes are the same type with the same dimensions.</returns>
		public override bool IsSameShape( BaseParametricShape shape )
		{
			// must belong to the base class
			if( !base.IsSameShape( shape ) )
			{
				return false;
			}

			// must be same type
			if( !( shape is RolledAngleShape outline ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mDepth, outline.mDepth ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mWidth, outline.Width ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mThickness, outline.mThickness ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mEdgeFillet, outline.mEdgeFillet ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mCenterFillet, outline.mCenterFillet ) )
			{
				return false;
			}

			return true;
		}
		#endregion // Required Overrides
	}
}
