using System;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.IO;
using System.ComponentModel;

namespace IXRARIX.Data.Shapes.Parametric
{
	/// <summary>
	/// Represents a parametric right triangle shape.
	/// </summary>
	[DisplayName("Right Triangle")]
	[Category("Simple Parametric")]
	[ShapeImage( "RightTriangleShape.png", "RightTriangleShape.png")]
	public class RightTriangleShape : BaseParametricShape
	{
		#region Fields
		private double mDepth;
		private double mWidth;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// Right Triangle shape constructor.
		/// </summary>
		/// <param name="depth"><see cref="Depth"/></param>
		/// <param name="width"><see cref="Width"/></param>
		public RightTriangleShape( double depth, double width ) : base( "Right Triangle" )
		{
			mDepth = depth;
			mWidth = width;

			// Passing true here, after the raw fields are set, matches the copy constructor and
			// Read; the setters pass false.
			SetupShape( true );
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="toCopy">Shape to be copied.</param>
		public RightTriangleShape( RightTriangleShape toCopy ) : base( toCopy )
		{
			mDepth = toCopy.mDepth;
			mWidth = toCopy.mWidth;

			SetupShape( true );
		}

		/// <summary>
		/// Initialize with default dimensions.
		/// </summary>
		public RightTriangleShape() : base( "Right Triangle" )
		{
			mDepth = 3;
			mWidth = 8;

			SetupShape( true );
		}

		/// <summary>
		/// Attempts to construct a right triangle outline, returning the shape if successful, 
		/// or the error if dimensions are not valid.
		/// </summary>
		/// <param name="depth"><see cref="Depth"/></param>
		/// <param name="width"><see cref="Width"/></param>
		/// <returns>Return object, with the shape or an error.</returns>
		public static Return<RightTriangleShape> TryConstruct( double depth, double width )
		{
			// Any construction failure is wrapped in a Return instead of being thrown to the
			// caller.
			return TryConstruct( () => new RightTriangleShape( depth, width ) );
		}
		#endregion // Constructors

		#region Properties
		public override BaseParametricShape Clone()
		{
			return new RightTriangleShape( this );
		}

		public override string DetailedName
		{
			get
			{
				string dims = string.Format( "{0} {1} x {2}",
					Name,
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ),
					Unit.show( ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT ) );

				return dims;
			}
		}
		#endregion // Properties

		#region Required Overrides
		/// <summary>
		/// Overall depth of shape, measured to the vertices.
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
		/// Overall width of shape, measured to the vertices.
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
		/// Validates the size parameters for the shape.
		/// </summary>
		/// <returns>Empty string if shape is valid.</returns>
		public override string ValidateDimensions()
		{
			// minDimension is a base-class threshold, so values at or just above zero can still be
			// rejected.
			if( mDepth <= minDimension )
			{
				return "depth must be greater than zero";
			}

			if( mWidth <= minDimension )
			{
				return "width must be greater than zero";
			}

			return null;
		}

		/// <summary>
		/// Sets up the shape outline.
		/// </summary>
		protected override void SetupShapeOutline()
		{
			mOutline2 = null;
			mHole = null;

			double w = this.Width;
			double h = this.Depth;
			// the centroid lies a third of the height above the base
			double cy = h / 3;

			// left side x value
			double lx = ( w / 3 ) - w;
			// lines on right side of triangle
			double cx = ( w / 3 );

			// bottom left corner
			double ax = lx;
			double ay = -cy;

			double cy1 = h - cy;

			// The three edges go counter-clockwise: along the base, up the vertical leg, then down
			// the hypotenuse back to the start.
			AddStraightEdge( ax, ay, cx, ay, mOutline, false );
			AddStraightEdge( cx, ay, cx, cy1, mOutline, false );
			AddStraightEdge( cx, cy1, ax, ay, mOutline, false );
        }

		/// <summary>
		/// Calculates derived quantities.
		/// </summary>
		protected override void CalculateProperties()
		{
			CalculatePropertiesUsingShapeCalculator();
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

			// shape version
			stream.Write( 20140923 );
		}

		/// <summary>
		/// Reads the class contents from a binary stream.
		/// </summary>
		/// <param name="stream">Binary reader.</param>
		public override void Read( BinaryReader stream )
		{
			// The tag and version must match those written by Write, and the field order must stay
			// depth and then width.
			int readVersion = ReadFile.CheckVersion( stream, "RightTriangleShape", 20140923 );

			// class contents
			// read base class contents
			base.Read( stream );

			// depth
			mDepth = stream.ReadDouble();

			// width
			mWidth = stream.ReadDouble();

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
			if( !( shape is RightTriangleShape outline ) )
			{
				return false;
			}

			if( !DoubleUtility.Equals( mDepth, outline.mDepth ) )
			{
				return false;
			}

			// This reads the other shape's Width property rather than its field; for this class
			// the two give the same value.
			if( !DoubleUtility.Equals( mWidth, outline.Width ) )
			{
				return false;
			}

			return true;
		}
		#endregion // Required Overrides
	}
}
