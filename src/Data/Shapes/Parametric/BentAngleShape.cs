/*
 * Models a plain bent-plate angle centred on the origin: a horizontal leg along the bottom and a
 * vertical leg up the left, joined by one bend of inside radius r. Constructors and setters store
 * the four dimensions and call SetupShape, and SetupShapeOutline traces one closed loop from them.
 * CalculateProperties takes general results from the shape calculator, then sets torsion, shear
 * centre and warping from AngleCalculator formulas. JWarning reports when those formulas may not
 * fit the dimensions. Write and Read persist the four values between version stamps.
 */
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
	[ ShapeImage( "BentAngleShape.png", "BentAngleShape.png" ), DisplayName( "Bent Angle" ), Category( "Bent Parametric" ) ]
	public class BentAngleShape : BaseParametricShape, IAngle, ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Outside extents and plate data: the outline spans -mWidth/2..mWidth/2 horizontally and
		/// -mDepth/2..mDepth/2 vertically.
		/// </summary>
		double mDepth;
		double mWidth;
		double mThickness;
		double mInsideRadius;

		/// <summary>
		/// Write puts this value at both ends of the field block, and Read hands it to the version
		/// checks.
		/// </summary>
		const int latestWriteVersion = 20140923;

		public BentAngleShape( double verticalLeg, double horizontalLeg, double thickness, double insideRadius ) : base( "Bent Angle" )
		{
			mDepth = verticalLeg;
			mWidth = horizontalLeg;
			mThickness = thickness;
			mInsideRadius = insideRadius;
			SetupShape( true );
		}

		public BentAngleShape( BentAngleShape toCopy ) : base( toCopy )
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;
			mInsideRadius = toCopy.mInsideRadius;
			SetupShape( true );
		}

		public BentAngleShape() : base( "Bent Angle" )
		{
			mDepth = 4.5;
			mWidth = 4.5;
			mThickness = 0.25;
			mInsideRadius = 0.25;
			SetupShape( true );
		}
		
		public static Return<BentAngleShape> TryConstruct( double verticalLeg, double horizontalLeg, double thickness, double insideRadius )
		{
			return TryConstruct( () => new BentAngleShape( verticalLeg, horizontalLeg, thickness, insideRadius ) );
		}

		public override BaseParametricShape Clone()
		{
			return new BentAngleShape( this );
		}

		public override string DetailedName
		{
			get
			{
				return string.Format( "{0} {1} x {2} x {3}", Name, 
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ), 
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ), 
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ) );
			}
		}

		public override double Depth
		{
			get { return mDepth; }
			set { mDepth = value; SetupShape( false ); }
		}

		public override double Width
		{
			get { return mWidth; }
			set { mWidth = value; SetupShape( false ); }
		}

		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape( false ); }
		}

		[DisplayName( "Inside radius, r" ), Category( "Dimensions" ), Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE ), Description( "Radius of the inside bend, length units." )]
		public double InsideRadius
		{
			get { return mInsideRadius; }
			set { mInsideRadius = value; SetupShape( false ); }
		}
		
		/// <summary>
		/// Distance from the outer face of the horizontal leg to where the bend ends: t + r, which
		/// is 0.5 with the defaults.
		/// </summary>
		public double Kdes
		{
			get { return mThickness + mInsideRadius; }
		}

		public double Beta1
		{
			get { return ISectionExtensions.CalcBeta1( this ); }
		}
		
		public override string ValidateDimensions()
		{
			if ( mDepth <= minDimension )
				return "Depth must be positive.";

			if ( mWidth <= minDimension )
				return "Width must be positive.";

			if ( mThickness <= minDimension )
				return "Thickness must be positive.";

			if ( mInsideRadius < 0 )
				return "Radius cannot be negative";

			// Each leg carries only one bend, so each must exceed a single r + t.
			if ( mDepth <= mThickness + mInsideRadius + minDimension )
				return "Depth must be greater than radius + thickness.";

			if ( mWidth <= mInsideRadius + mThickness + minDimension )
				return "Width must be greater than radius + thickness.";

			return null;
		}

		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			// The outline starts on the bottom face at x0, where the outer bend ends, and runs
			// counter-clockwise. With the defaults, x0 = -1.75, the inner face of the horizontal
			// leg is y2 = -2.0, and the bend ends at y4 = -1.75 on the vertical leg, whose inner
			// face is x10 = -2.0.
			double x0 = -mWidth / 2 + mThickness + mInsideRadius;
			double y0 = -mDepth / 2;
			double x1 = mWidth / 2;
			double y1 = y0;
			double x2 = x1;
			double y2 = -mDepth / 2 + mThickness;
			double x3 = x0;
			double y3 = y2;
			double x10 = x0 - mInsideRadius;
			double y4 = y3 + mInsideRadius;
			double x5 = x10;
			double y5 = mDepth / 2;
			double x6 = -mWidth / 2;
			double y6 = y5;
			double x7 = x6;
			double y7 = y4;

			// Arc arguments are start, end and centre. p1 = (x0, y4) centres both arcs, giving
			// radius r inside and r + t outside, while centerPoint holds the start of the inner
			// arc.
			Point3D centerPoint = new Point3D( x3, y3 );
			Point3D p0 = new Point3D( x10, y4 );
			Point3D p1 = new Point3D( x3, y4 );
			Point3D p2 = new Point3D( x6, y7 );
			Point3D p3 = new Point3D( x0, y0 );

			AddStraightEdge( x0, y0, x1, y1, mOutline, false );
			AddStraightEdge( x1, y1, x2, y2, mOutline, false );
			AddStraightEdge( x2, y2, x3, y3, mOutline, false );
			AddCurvedEdge( centerPoint, p0, p1, Sweep.Clockwise, mOutline, true );
			AddStraightEdge( x10, y4, x5, y5, mOutline, false );
			AddStraightEdge( x5, y5, x6, y6, mOutline, false );
			AddStraightEdge( x6, y6, x7, y7, mOutline, false );
			AddCurvedEdge( p2, p3, p1, Sweep.CounterClockwise, mOutline, false );
		}

		protected override void CalculateProperties()
		{
			// The shear centre below is computed from mCentroidX and mCentroidY, so this call
			// comes first.
			CalculatePropertiesUsingShapeCalculator();

			// J uses the horizontal leg minus one thickness and passes r as 0 once it exceeds t/2.
			// With the defaults, 0.25 > 0.125, so J is computed with legs 4.5 and 4.25 and r = 0.
			double horizontalLeg = mWidth - mThickness;
			double r = mInsideRadius;
			if ( mInsideRadius > mThickness / 2 )
				r = 0;
			SetCalculatedJ( AngleCalculator.J( mDepth, horizontalLeg, mThickness, r ) );

			Point3D shearCenter = AngleCalculator.ShearCenter( mCentroidX, mCentroidY, mThickness );
			mShearCenterX = shearCenter.X;
			mShearCenterY = shearCenter.Y;

			// Unlike J, the warping constant takes the full outside leg lengths.
			mCw = AngleCalculator.Cw( mDepth, mWidth, mThickness );
		}
		
		protected override string JWarning()
		{
			// The radius warning wins, and otherwise the message comes from the calculator's own
			// dimension check.
			if ( mInsideRadius > mThickness )
				return "Property calculations (J, Cw, and Shear Center) assume fillet < thickness";
			else
				return AngleCalculator.DimensionWarning( mDepth, mWidth, mThickness );;
		}
		
		public override void Write( BinaryWriter stream )
		{
			// The fields must be written in the same order Read reads them.
			stream.Write( latestWriteVersion );

			base.Write( stream );
			stream.Write( mDepth );
			stream.Write( mWidth );
			stream.Write( mThickness );
			stream.Write( mInsideRadius );

			stream.Write( latestWriteVersion );
		}

		public override void Read( BinaryReader stream )
		{
			int version = Core.Interfaces.ReadFile.CheckVersion( stream, "BentAngle", latestWriteVersion );
			base.Read( stream );
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mThickness = stream.ReadDouble();
			mInsideRadius = stream.ReadDouble();
			Core.Interfaces.ReadFile.DoubleCheckVersion( stream, version );
			
			// Only raw fields are restored, so the outline and properties are rebuilt here.
			SetupShape( true );
		}

		public override bool IsSameShape( BaseParametricShape shape )
		{
			// The base comparison comes first, then a type check, then a DoubleUtility.Equals
			// comparison of each dimension.
			if ( !base.IsSameShape( shape ) )
				return false;

			BentAngleShape b = shape as BentAngleShape;
			if ( b == null )
				return false;

			if ( !DoubleUtility.Equals( mDepth, b.mDepth ) )
				return false;
			if ( !DoubleUtility.Equals( mWidth, b.mWidth ) )
				return false;
			if ( !DoubleUtility.Equals( mThickness, b.mThickness ) )
				return false;
			if ( !DoubleUtility.Equals( mInsideRadius, b.mInsideRadius ) )
				return false;

			return true;
		}
	}
}
