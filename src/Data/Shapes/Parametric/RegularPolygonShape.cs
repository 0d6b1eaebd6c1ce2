using System;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

namespace IXRARIX.Data.Shapes.Parametric
{
	/// <summary>
	/// Represents a parametric regular polygon shape.
	/// </summary>
	[DisplayName("Regular Polygon")]
	[Category("Simple Parametric")]
	[ShapeImage( "RegularPolygonShape.png", "RegularPolygonShape.png")]
	public class RegularPolygonShape : BaseParametricShape
	{
		#region Fields
		private double mSideLength;
		private int mSides;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// Regular Polygon shape constructor.
		/// </summary>
		/// <param name="numberSides">Number of sides (>2).</param>
		/// <param name="sideLength">Length of each side.</param>
		public RegularPolygonShape( int numberSides, double sideLength ) : base( "Regular Polygon" )
		{
			mSideLength = sideLength;
			mSides = numberSides;

			// Dimensions are stored without being checked here; the true flag passed to SetupShape
			// is the only difference from the property setters, which pass false.
			SetupShape( true );
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="toCopy">Shape to be copied.</param>
		public RegularPolygonShape( RegularPolygonShape toCopy ) : base( toCopy )
		{
			mSideLength = toCopy.mSideLength;
		    mSides = toCopy.mSides;
			
			SetupShape( true );
		}

		/// <summary>
		/// Initialize with default dimensions.
		/// </summary>
		public RegularPolygonShape() : base( "Regular Polygon" )
		{
			mSideLength = 4;
			mSides = 8;
			
			SetupShape( true );
		}

		public static Return<RegularPolygonShape> TryConstruct( int numberSides, double sideLength )
		{
			return TryConstruct( () => new RegularPolygonShape( numberSides, sideLength ) );
		}
		#endregion // Constructors

		#region Properties
		public override BaseParametricShape Clone()
		{
			return new RegularPolygonShape( this );
		}

		public override string DetailedName
		{
			get
			{
				string dims = string.Format( "{0} {1} x {2}",
					Name,
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mSideLength, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ),
					mSides );

				return dims;
			}
		}
		#endregion // Properties

		#region Required Overrides
		[Category("Derived Dimensions")]
		public override double Depth
		{
			get
			{
				double depth = OutlinePolygon( 0 ).MaximumLengthY;
				return depth;
			}
			set
			{
				// Depth is never stored; it is turned into a side length by bisection and then
				// read back from the outline, so what comes back can differ slightly from the
				// value that was set.
				mSideLength = IntHalfSolve( value, mSides, false );

				SetupShape( false );
			}
		}

		[Category("Derived Dimensions")]
		public override double Width
		{
			get
			{
				double width = OutlinePolygon( 0 ).MaximumLengthX;
				return width;
			}
			set
			{
				// Width works the same way as Depth. For odd side counts the polygon is not
				// symmetric about the Y axis, so width and depth differ and each needs its own
				// solve.
				mSideLength = IntHalfSolve( value, mSides, true );

				SetupShape( false );
			}
		}

		/// <summary>
		/// Bisects on side length until the outline's width or depth matches requestedDim. Returns
		/// 0 when requestedDim is not above tolerance, when there are fewer than 3 sides, or when a
		/// IXRARIXException is raised.
		/// </summary>
		private static double IntHalfSolve( double requestedDim, int numberOfSides, bool isWidth )
		{
			double retVal = 0;

			try
			{
				if( requestedDim > DoubleUtility.Tolerance && numberOfSides > 2 )
				{
					// interval half starts at a known value that is less than a solution
					double start = SideLengthC( requestedDim / 2, numberOfSides );
					// The lower bound treats half the target as a circumradius. The outline spans
					// at most twice the circumradius, so that side length can only undershoot; the
					// 2% margin keeps the root strictly inside the interval.
					start *= 0.98;

					// interval half ends at a known value that is greater than any solution
					double end = SideLengthA( requestedDim / 2, numberOfSides );
					// The upper bound treats half the target as an apothem. The outline spans at
					// least twice the apothem, so that side length can only overshoot; the 2%
					// margin does the same job as below.
					end *= 1.02;

					// do our best to limit the interval
					Debugging.AssertCondition( end > start, "RegularPolygonShape.IntHalfSolve end must be greater than start" );

					// initial guess at the middle of the interval
					double mid = ( start + end ) / 2;

					// A scratch polygon is built for each solve, and every setter call on it
					// rebuilds the outline. For example, width 10 with 8 sides starts with [3.75,
					// 4.23] and halves it each pass.
					RegularPolygonShape shape = new RegularPolygonShape( numberOfSides, mid );
					// Width and depth grow in proportion to side length, so the interval can be
					// halved until what is left of it falls under 0.0004 length units.
					double tolerance = end - start;
					int iter = 0;
					// calculate the depth of this mid point
					double calculatedDim = isWidth ? shape.Width : shape.Depth;

					do
					{
						iter++;

						// if the depth is greater than the requested depth
						if( calculatedDim > requestedDim )
						{
							// clip the end of the interval to the mid point of the interval
							end = mid;
							// the new midpoint is halfway between the start and the old midpoint
							mid = ( start + mid ) / 2;
							// tolerance is the start to the new mid
							tolerance = mid - start;
						}
						// the depth of this mid point was too small
						else
						{
							// clip the start of the interval to the mid point of the interval
							start = mid;
							// the new midpoint is halfway between the new start and the end
							mid = ( mid + end ) / 2;
							// tolerance is the new mid to the end
							tolerance = end - mid;
						}

						// for next iteration, change the depth of the polygon
						shape.SideLength = mid;
						// get the depth of the new polygon to check tolerance and while loop escape
						calculatedDim = isWidth ? shape.Width : shape.Depth;

					} while( Math.Abs( tolerance ) > .0004 );

					retVal = mid;
				}
			}
			catch( IXRARIXException e )
			{
				Log.Error( "RegularPolygonShape.IntHalfSolve exception: " + e.Message );
				retVal = 0;
				return retVal;
			}

			return retVal;
		}


		/// <summary>
		/// Length of each side of the polygon.
		/// </summary>
		[Category("Dimensions")]
		[DisplayName("Side length, s")]
		[Description("Length of any side, length units")]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		public double SideLength
		{
			get
			{
				return mSideLength;
			}
			set
			{
				mSideLength = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Number of sides of the polygon.
		/// </summary>
		[Category("Dimensions")]
		[Description("Number of sides in the regular polygon, N >= 3")]
		[DisplayName("Number of Sides, n")]
		public int NumberOfSides
		{
			get
			{
				return mSides;
			}
			set
			{
				mSides = value;

				SetupShape( false );
			}
		}

		/// <summary>
		/// Distance from the center to any corner.
		/// </summary>
		[Category("Dimensions")]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[Description("Circumradius (distance from center to any corner), length units")]
		[DisplayName("Circumradius, r")]
		public double Circumradius
		{
			get
			{
				return CalcCircumradius( mSideLength, mSides );
			}
			set
			{
				mSideLength = SideLengthC( value, mSides );

				SetupShape( false );
			}
		}

		/// <summary>
		/// Distance from the center to the mid-point of any side.
		/// </summary>
		[DisplayName("Apothem, r1")]
		[Category("Dimensions")]
		[Units( ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE )]
		[Description("Apothem (distance from center to mid-point of any side), length units")]
		public double Apothem
		{
			get
			{
				return CalcApothem( mSideLength, mSides );
			}
			set
			{
				mSideLength = SideLengthA( value, mSides );
				SetupShape( false );
			}
		}

		/// <summary>
		/// Validates the size parameters for the shape.
		/// </summary>
		/// <returns>Empty string if shape is valid.</returns>
		public override string ValidateDimensions()
		{
			// validate sides
			if( mSides < 3 )
			{
				return "Polygon must have at least 3 sides";
			}

			// validate length
			if( mSideLength <= minDimension )
			{
				return "Side length must be greater than zero";
			}

			// validate maximum number of sides
			if( mSides > 200 )
			{
				return "Polygon must have fewer than 200 sides";
			}

			return null;
		}

		/// <summary>
		/// Sets up the shape outline.
		/// </summary>
		protected override void SetupShapeOutline()
		{
			// A polygon has one closed outline and no hole, so the second outline and the hole are
			// cleared on every rebuild.
			mOutline2 = null;
			mHole = null;

			// interior angle
			double eAngle = ( mSides - 2 ) * Math.PI / mSides;
			// exterior angle
			double iAngle = Math.PI - eAngle;
			// The names are swapped: eAngle holds the interior angle and iAngle the exterior
			// angle, 2π/n. For n = 4, eAngle is π/2 and iAngle is π/2.
			double l = mSideLength;

			double radius = Circumradius;
			double height = Apothem;

			List<Point3D> points = new List<Point3D>();
			// There are n+1 points so that the last one returns to the start and closes the
			// outline. The walk starts at the bottom-left end of the bottom side, y = -apothem,
			// and turns by iAngle at each corner, so the centre stays at the origin.
			for( int i = 0; i < mSides + 1; i++ )
			{
				points.Add( new Point3D() );

				if( i == 0 )
				{
					points[i].X = -l / 2;
					points[i].Y = -height;
				}
				else
				{
					// At i = 1 the cosine term is cos π = -1, so the first step runs +l along X,
					// which is the horizontal bottom side.
					points[i].X = points[i - 1].X - l * Math.Cos( Math.PI - ( i - 1 ) * iAngle );
					points[i].Y = points[i - 1].Y + l * Math.Sin( Math.PI - ( i - 1 ) * iAngle );
				}
			}

			for( int i = 1; i < mSides + 1; i++ )
			{
				AddStraightEdge( points[i - 1], points[i], mOutline, false );
			}
        }

		/// <summary>
		/// Calculates derived quantities.
		/// </summary>
		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();

			// shear center is at the center
			mShearCenterX = 0;
			mShearCenterY = 0;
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

			// number of sides
			stream.Write( mSides );

			// side length
			stream.Write( mSideLength );

			// shape version
			stream.Write( 20140923 );
		}

		/// <summary>
		/// Reads the class contents from a binary stream.
		/// </summary>
		/// <param name="stream">Binary reader.</param>
		public override void Read( BinaryReader stream )
		{
			// The name string and the version number have to match what Write puts on either side
			// of the fields. The field order here, sides and then side length, must mirror Write
			// exactly.
			int readVersion = ReadFile.CheckVersion( stream, "Regular Polygon", 20140923 );

			// class contents
			// read base class contents
			base.Read( stream );

			// number of sides
			mSides = stream.ReadInt32();

			// side length
			mSideLength = stream.ReadDouble();

			ReadFile.DoubleCheckVersion( stream, readVersion );

			// setup shape
			SetupShape( false );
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
			if( !( shape is RegularPolygonShape outline ) )
			{
				return false;
			}

			// Side length is compared with a tolerance, while the side count must match exactly.
			if( !DoubleUtility.Equals( mSideLength, outline.mSideLength ) )
			{
				return false;
			}

			if( mSides != outline.mSides )
			{
				return false;
			}

			return true;
		}

		#endregion // Required Overrides

		#region Calculator Methods
		/// <summary>
		/// Calculates what the circumradius would be for a regular polygon with the specified number of 
		/// sides and the given side length.
		/// </summary>
		/// <param name="sideLength">Length of a single side of the polygon.</param>
		/// <param name="numberSides">Number of sides making up the polygon.</param>
		private static double CalcCircumradius( double sideLength, int numberSides )
		{
			// we know the angles inside a polygon don't change as we get larger, so the factor is only a function of sides
			double factor = calcRadiusToSideFactor( numberSides );
			// a / sin(A) = b / sin(B) = c / sin(C), so r = s / ( 2 * sin( pi / n) )
			return sideLength / factor;
		}

		/// <summary>
		/// Calculates what the side length must be for a regular polygon with the specified number of 
		/// sides and given circumradius.
		/// </summary>
		/// <param name="circumradius">Length from the center of the polygon to the corner.</param>
		/// <param name="sides">Number of sides making up the polygon.</param>
		private static double SideLengthC( double circumradius, int sides )
		{
			// s = 2r·sin(π/n). For a hexagon the factor is 1, so the side equals the circumradius.
			double factor = calcRadiusToSideFactor( sides );
			return circumradius * factor;
		}

		/// <summary>
		/// Calculates the value the v * factor = side length.
		/// </summary>
		/// <param name="sides">Number of polygon sides.</param>
		/// <returns>Factor</returns>
		private static double calcRadiusToSideFactor( int sides )
		{
			// When sides is 0 the division gives infinity and the result is NaN. Callers rely on
			// ValidateDimensions or on the sides > 2 check.
			return 2 * Math.Sin( Math.PI / sides );
		}

		/// <summary>
		/// Calculates what the apothem would be for a regular polygon with the specified number of 
		/// sides and the given side length.
		/// </summary>
		/// <param name="sideLength">Length of a single side of the polygon.</param>
		/// <param name="sides">Number of sides making up the polygon.</param>
		private static double CalcApothem( double sideLength, int sides )
		{
			// an apothem has an arc-degree angle = 180 / n with a hypotenuse = circumradius
			double circumradius = CalcCircumradius( sideLength, sides );
			double factor = calcRadiusToApothemFactor( sides );
			// a = r·cos(π/n). For a square with s = 2, r = √2 and a = 1.
			return circumradius * factor;
		}

		/// <summary>
		/// Calculates what the side length must be for a regular polygon with the specified number of 
		/// sides and the given apothem.
		/// </summary>
		/// <param name="apothem">Length from the mid-point of the polygon side to the center.</param>
		/// <param name="sides">Number of sides making up the polygon.</param>
		private static double SideLengthA( double apothem, int sides )
		{
			// an apothem has an arc-degree angle = 180 / n with a hypotenuse = circumradius
			// we know the radius can be expressed as a multiple of the side length.
			// therefore:
			// a / sin(A) = b / sin(B)
			// r = s / factor, so r * factor = s
			return SideLengthC( apothem / calcRadiusToApothemFactor( sides ), sides );
		}

		/// <summary>
		/// Calculates the value the v * factor = apothem length.
		/// </summary>
		/// <param name="sides">Number of polygon sides.</param>
		/// <returns>Factor</returns>
		private static double calcRadiusToApothemFactor( int sides )
		{
			// For large n the factor approaches 1, so the apothem approaches the circumradius.
			return Math.Cos( Math.PI / sides );
		}
		#endregion // Calculator Methods
	}
}
