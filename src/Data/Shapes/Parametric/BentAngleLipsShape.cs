/*
 * Models a bent-plate angle centred on the origin, with a horizontal leg along the bottom and a
 * vertical leg up the left side. The right end of the bottom leg turns upward into a lip, and the
 * top of the vertical leg turns rightward into a lip. Five stored dimensions define it, and every
 * constructor and setter stores its value and then calls SetupShape. ValidateDimensions states the
 * limits the dimensions must meet. SetupShapeOutline traces a single closed loop through three
 * bends. Write and Read persist the five values between two version stamps.
 */
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Shapes.Parametric
{	
	[ DisplayName( "Bent Angle w/ Lips" ), Category( "Bent Parametric" ), ShapeImage( "BentAngleLipsShape.png", "BentAngleLipsShape.png" ) ]
	public class BentAngleLipsShape : BaseParametricShape
	{
		/// <summary>
		/// Outside extents: mDepth is the full height of the vertical leg and mWidth the full width
		/// of the horizontal leg, so the outline spans -mWidth/2..mWidth/2 and -mDepth/2..mDepth/2.
		/// </summary>
		double mDepth;
		double mWidth;
		double mThickness;
		double mInsideRadius;
		/// <summary>
		/// Each lip is measured from the outer face of the adjoining leg to its tip: up from the
		/// bottom face for the right lip, and right from the left face for the top lip.
		/// </summary>
		double mLip;

		/// <summary>
		/// Write puts this value at both ends of the field block, and Read passes it to the version
		/// checks.
		/// </summary>
		const int latestWriteVersion = 20140923;

		public BentAngleLipsShape( double verticalLeg, double horizontalLeg, double thickness, double insideRadius, double lip ) : base( "Bent Angle w/ Lips" )
		{
			mDepth = verticalLeg;
			mWidth = horizontalLeg;
			mThickness = thickness;
			mInsideRadius = insideRadius;
			mLip = lip;
			SetupShape( true );
		}

		public BentAngleLipsShape( BentAngleLipsShape toCopy ) : base( toCopy )
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;
			mThickness = toCopy.mThickness;
			mInsideRadius = toCopy.mInsideRadius;
			mLip = toCopy.mLip;
			SetupShape( true );
		}

		public BentAngleLipsShape() : base( "Bent Angle w/ Lips" )
		{
			// These defaults pass ValidateDimensions: the lip of 1.25 exceeds r + t = 0.5 and
			// stays below width - t = 4.25.
			mDepth = 4.5;
			mWidth = 4.5;
			mThickness = 0.25;
			mInsideRadius = 0.25;
			mLip = 1.25;
			SetupShape( true );
		}

		/// <summary>
		/// Construction is passed as a lambda to the base TryConstruct, so the constructor runs
		/// inside that call and its outcome comes back as a Return.
		/// </summary>
		public static Return<BentAngleLipsShape> TryConstruct( double verticalLeg, double horizontalLeg, double thickness, double insideRadius, double lip )
		{
			return TryConstruct( () => new BentAngleLipsShape( verticalLeg, horizontalLeg, thickness, insideRadius, lip ) );
		}

		public override BaseParametricShape Clone()
		{
			return new BentAngleLipsShape( this );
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

		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[DisplayName( "Thickness" ), Category( "Dimensions" ), Abbreviation( "t" ), Description( "Thickness of the legs, length units." )]
		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; SetupShape( false ); }
		}

		[DisplayName( "Inside radius, r" ), Category( "Dimensions" ), Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE ), Description("Radius of the inside bend, length units.") ]
		public double InsideRadius
		{
			get { return mInsideRadius; }
			set { mInsideRadius = value; SetupShape( false ); }
		}

		[Category( "Dimensions" ), DisplayName( "Lip" ), Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE ), Description("Distance from outside edge of angle to tip, length units.") ]
		public double Lip
		{
			get { return mLip; }
			set { mLip = value; SetupShape( false ); }
		}

		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE ), Description( "Vertical distance inside the two rounded edges, length units." )]
		[Category( "Dimensions" ), DisplayName( "Flat leg height, h" )]
		public double VerticalFlatLength
		{
			// Each bend of the vertical leg uses t + r of depth, so with the defaults the flat is
			// 4.5 - 2 * 0.5 = 3.5. The setter stores depth rather than the flat, so a later change
			// to thickness or radius changes this flat length.
			get { return mDepth - 2 * ( mThickness + mInsideRadius ); }
			set { mDepth = value + 2 * ( mThickness + mInsideRadius ); SetupShape( false ); }
		}

		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[DisplayName( "Flat leg width, w" ), Category( "Dimensions" )]
		[Description("Horizontal distance inside the two rounded edges, length units.")]
		public double HorizontalFlatLength
		{
			// Works the same way as VerticalFlatLength, applied to the width and the two bends of
			// the horizontal leg.
			get { return mWidth - 2 * ( mThickness + mInsideRadius ); }
			set { mWidth = value + 2 * ( mThickness + mInsideRadius ); SetupShape( false ); }
		}
		
		[Units( ETUnit.LENGTH_SMALL_UNIT ), DisplayName( "kdes" ), Description( "Design distance from the bottom surface of the horizontal leg to the intersection of the vertical leg and center fillet, length units." ) ]
		[Category( "Derived Dimensions" )]
		public double Kdes
		{
			get { return mThickness + mInsideRadius; }
		}

		public override string ValidateDimensions()
		{
			// Checks run in order and return the first failing message; null means every check
			// passed.
			if ( mDepth <= minDimension )
				return "Depth must be positive.";

			if ( mWidth <= minDimension )
				return "Width must be positive.";

			if ( mThickness <= minDimension )
				return "Thickness must be positive.";

			if ( mInsideRadius < 0 )
				return "Radius cannot be negative.";

			// The lip must exceed its bend allowance of t + r so that a straight tip segment
			// remains.
			if ( mLip <= mInsideRadius + mThickness + minDimension )
				return "Lip must be greater than radius + thickness.";

			// Both ends of the horizontal leg are bent, so r < W/2 - t - 0.002 amounts to W > 2(r
			// + t) + 0.004. With the defaults, 0.25 < 1.998 passes.
			if ( mInsideRadius >= mWidth / 2 - mThickness - 0.002 )
				return "Wdth must be greater than 2 * radius + 2 * thickness";

			if ( mInsideRadius >= mDepth / 2 - mThickness - 0.002 )
				return "Depth must be greater than 2 * radius + 2 * thickness";

			// Keeps the tip of the right lip (height lip above the bottom face) below the inner
			// face of the top leg at depth - t. The next check does the same for the tip of the
			// top lip against the inner face of the right lip.
			if ( mDepth - mThickness <= mLip )
				return "Depth - thickness must be greater than lip.";

			if ( mWidth - mThickness <= mLip )
				return "Width - thickness must be greater than lip.";

			return null;
		}

		protected override void SetupShapeOutline()
		{
			// Only the single outer loop is built, and the second outline and the hole are
			// cleared.
			mOutline2 = null;
			mHole = null;

			// Points run counter-clockwise from the bottom face where the bottom-left bend ends,
			// and x0 and x1 sit r + t inside each outer side. With the defaults: x0 = -1.75, x1 =
			// 1.75, y2 = -1.75, y3 = -1.0.
			double x0 = -mWidth / 2 + mThickness + mInsideRadius;
			double y0 = -mDepth / 2;
			double x1 = mWidth / 2 - mThickness - mInsideRadius;
			double y1 = -mDepth / 2;
			double x2 = mWidth / 2;
			double y2 = -mDepth / 2 + mThickness + mInsideRadius;
			double x3 = mWidth / 2;
			double y3 = -mDepth / 2 + mLip;
			double x4 = x3 - mThickness;
			double y4 = y3;
			double x5 = x4;
			double y5 = y2;
			double x6 = x1;
			double y6 = -mDepth / 2 + mThickness;
			double x7 = x0;
			double y7 = y6;
			// The left side mirrors the right. x8 = -x5 puts the inner face of the vertical leg at
			// -W/2 + t, and y9 = -y8 places the top bend as far from the top as the bottom bend is
			// from the bottom.
			double x8 = -x5;
			double y8 = y5;
			double x9 = x8;
			double y9 = -y8;
			double x10 = x7;
			double y10 = -y7;
			// The top lip runs right from the outer left face to x11 = -W/2 + lip (-1.0 with the
			// defaults), then rises to the top face.
			double x11 = -mWidth / 2 + mLip;
			double y11 = mDepth / 2 - mThickness;
			double x12 = x11;
			double y12 = -y0;
			double x13 = x0;
			double y13 = -y0;
			double x14 = -mWidth / 2;
			double y14 = -y8;
			double x15 = -mWidth / 2;
			double y15 = -y9;

			// Arc arguments are start, end and centre. p4, p7 and p10 are the centres of the three
			// bends, and each is shared by that bend's inner arc (radius r) and outer arc (radius
			// r + t).
			Point3D p0 = new Point3D( x1, y1 );
			Point3D p1 = new Point3D( x2, y2 );
			Point3D p2 = new Point3D( x5, y5 );
			Point3D p3 = new Point3D( x6, y6 );
			Point3D p4 = new Point3D( x1, y2 );
			Point3D p5 = new Point3D( x7, y7 );
			Point3D p6 = new Point3D( x8, y8 );
			Point3D p7 = new Point3D( x7, y8 );
			Point3D p8 = new Point3D( x9, y9 );
			Point3D p9 = new Point3D( x10, y10 );
			Point3D p10 = new Point3D( x10, y9 );
			Point3D p11 = new Point3D( x13, y13 );
			Point3D p12 = new Point3D( x14, y14 );
			Point3D p13 = new Point3D( x15, y15 );
			Point3D p15 = new Point3D( x0, y0 );

			// Edges go in head-to-tail so the loop closes at (x0, y0). The trailing flag is true
			// only on the three clockwise inner arcs.
			AddStraightEdge( x0, y0, x1, y1, mOutline, false );
			AddCurvedEdge( p0, p1, p4, Sweep.CounterClockwise, mOutline, false );
			AddStraightEdge( x2, y2, x3, y3, mOutline, false );
			AddStraightEdge( x3, y3, x4, y4, mOutline, false );
			AddStraightEdge( x4, y4, x5, y5, mOutline, false );
			AddCurvedEdge( p2, p3, p4, Sweep.Clockwise, mOutline, true );
			AddStraightEdge( x6, y6, x7, y7, mOutline, false );
			AddCurvedEdge( p5, p6, p7, Sweep.Clockwise, mOutline, true );
			AddStraightEdge( x8, y8, x9, y9, mOutline, false );
			AddCurvedEdge( p8, p9, p10, Sweep.Clockwise, mOutline, true );
			AddStraightEdge( x10, y10, x11, y11, mOutline, false );
			AddStraightEdge( x11, y11, x12, y12, mOutline, false );
			AddStraightEdge( x12, y12, x13, y13, mOutline, false );
			AddCurvedEdge( p11, p12, p10, Sweep.CounterClockwise, mOutline, false );
			AddStraightEdge( x14, y14, x15, y15, mOutline, false );
			AddCurvedEdge( p13, p15, p7, Sweep.CounterClockwise, mOutline, false );
		}

		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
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
			stream.Write( mLip );

			stream.Write( latestWriteVersion );
		}

		public override void Read( BinaryReader stream )
		{
			// Only raw fields are restored here, so the shape is rebuilt through SetupShape(true)
			// once the trailing version check has run.
			int version = Core.Interfaces.ReadFile.CheckVersion( stream, "BentAngleLips", latestWriteVersion );
			base.Read( stream );
			mDepth = stream.ReadDouble();
			mWidth = stream.ReadDouble();
			mThickness = stream.ReadDouble();
			mInsideRadius = stream.ReadDouble();
			mLip = stream.ReadDouble();
			Core.Interfaces.ReadFile.DoubleCheckVersion( stream, version );
			
			SetupShape( true );
		}

		public override bool IsSameShape( BaseParametricShape shape )
		{
			// A shape of another type fails even when the base comparison passes, and each
			// dimension is then compared through DoubleUtility.Equals.
			if ( !base.IsSameShape( shape ) )
				return false;

			BentAngleLipsShape b = shape as BentAngleLipsShape;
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
			if ( !DoubleUtility.Equals( mLip, b.mLip ) )
				return false;

			return true;
		}
	}
}
