/*
 * Immutable slab reinforcement with separate top and bottom bar mats, a yield strength and two
 * cover distances. Each With method builds a new instance through the private constructor, and
 * TryFitToThickness chains those methods to search for a layout that fits a plate. GetBars and
 * GetD pick the top mat for positive moment and the bottom mat for negative moment. Write and the
 * BinaryReader constructor must keep the same field order between their version markers.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using IXRARIX.Core.Interfaces;
	using IXRARIX.Core.Utility;

	public sealed class TwoMatReinforcement : ISlabReinforcement, System.IEquatable<ISlabReinforcement>
	{
		#region Fields
		private readonly ReinforcingMat mTop;
		private readonly ReinforcingMat mBottom;
		private readonly double mFy;
		private readonly double mTopCoverDist;
		private readonly double mBottomCoverDist;
		/// <summary>
		/// Shared default built once in the static constructor; calling With on it returns new
		/// instances and leaves it unchanged.
		/// </summary>
		private static readonly TwoMatReinforcement mDefault;
		#endregion

		public ReinforcingMat Top { get { return mTop; } }
		public ReinforcingMat Bottom { get { return mBottom; } }
		public double Fy { get { return mFy; } }
		public double TopCover { get { return mTopCoverDist; } }
		public double BottomCover { get { return mBottomCoverDist; } }
		public static TwoMatReinforcement Default { get { return mDefault; } }

		#region Construction
		static TwoMatReinforcement()
		{
			mDefault = new TwoMatReinforcement( 60, ReinforcingMat.FoursAtTwelve, ReinforcingMat.FoursAtTwelve.WithYOnTop(), 1, 1 );
		}

		/// <summary>
		/// Mats are passed to Debugging.AssertObject, while Fy and the covers are accepted as given
		/// and checked only by Error.
		/// </summary>
		private TwoMatReinforcement( double fy, ReinforcingMat top, ReinforcingMat bottom, double topCover, double bottomCover )
		{
			Debugging.AssertObject( top, "Top ReinforcingMat sent to TwoMatReinforcement is null" );
			Debugging.AssertObject( bottom, "Bottom ReinforcingMat sent to TwoMatReinforcement is null" );

			mFy = fy;
			mTop = top;
			mBottom = bottom;
			mTopCoverDist = topCover;
			mBottomCoverDist = bottomCover;
		}

		/// <summary>
		/// Returns the first problem found, checking in the order top mat, bottom mat, Fy, covers,
		/// thickness fit, or returns null when there is none. A null thickness skips the fit check.
		/// </summary>
		public string Error( double? thickness )
		{
			if( Top.Error() != null )
				return Top.Error();

			if( Bottom.Error() != null )
				return Bottom.Error();

			if( Fy <= 0 )
				return "Fy must be positive";

			if( TopCover <= 0 )
				return "Top Cover must be greater than zero.";

			if( BottomCover <= 0 )
				return "Bottom Cover must be greater than zero.";

			if( thickness != null && !this.ValidateThickness( thickness.Value ) )
				return "Top and Bottom Cover values result in bar mats crossing one another. \nPlease adjust the cover values, slab thickness, or bar sizes.";

			return null;
		}

		private bool ValidateThickness( double thickness )
		{
			// Stacks both mats through the depth. For example, covers of 1 and 1 plus four 0.5
			// diameters need 4.0, so a 3.5 plate fails and a 4.0 plate passes.
			double barMatInterference = this.TopCover + this.BottomCover + this.Top.XBars.Diameter + this.Top.YBars.Diameter + this.Bottom.XBars.Diameter + this.Bottom.YBars.Diameter;
			return thickness >= barMatInterference;
		}
		#endregion

		public TwoMatReinforcement WithTopMat( ReinforcingMat mat )
		{
			return new TwoMatReinforcement( this.Fy, mat, this.Bottom, this.TopCover, this.BottomCover );
		}

		public TwoMatReinforcement WithBottomMat( ReinforcingMat mat )
		{
			return new TwoMatReinforcement( this.Fy, this.Top, mat, this.TopCover, this.BottomCover );
		}

		public TwoMatReinforcement WithTopCover( double cover )
		{
			return new TwoMatReinforcement( this.Fy, this.Top, this.Bottom, cover, this.BottomCover );
		}

		public TwoMatReinforcement WithBottomCover( double cover )
		{
			return new TwoMatReinforcement( this.Fy, this.Top, this.Bottom, this.TopCover, cover );
		}

		public ISlabReinforcement WithFy( double fy )
		{
			return new TwoMatReinforcement( fy, this.Top, this.Bottom, this.TopCover, this.BottomCover );
		}

		#region ISlabReinforcement Members
		public SlabRebarSet GetBars( double mu, bool isXDirection )
		{
			// Zero moment takes the mat with more steel per inch in the requested direction, with
			// ties going to Bottom because the test is strict. Otherwise positive moment takes Top
			// and negative moment takes Bottom.
			ReinforcingMat activeMat = DoubleUtility.IsZero( mu ) ?
				( isXDirection ? ( Top.XBars.AreaPerInch > Bottom.XBars.AreaPerInch ? Top : Bottom ) : ( Top.YBars.AreaPerInch > Bottom.YBars.AreaPerInch ? Top : Bottom ) )
				: ( mu > 0 ? Top : Bottom );

			SlabRebarSet set = activeMat.Map( mat =>
				{
					return isXDirection ? mat.XBars : mat.YBars;
				} );

			return set;
		}

		public double GetD( double mu, bool isXDirection, double thickness )
		{
			if( !isXDirection )
				return this.DForYBending( mu, thickness );

			return this.DForXBending( mu, thickness );
		}

		/// <summary>
		/// Covers are stored as fixed distances, so the thickness argument is not used.
		/// </summary>
		double ISlabReinforcement.GetTopCover( double thickness )
		{
			return TopCover;
		}

		double ISlabReinforcement.GetBottomCover( double thickness )
		{
			return BottomCover;
		}

		public ISlabReinforcement ToMetric()
		{
			return new TwoMatReinforcement( this.Fy, this.Top.ToMetric(), this.Bottom.ToMetric(), this.TopCover, this.BottomCover );
		}

		public ISlabReinforcement ToImperial()
		{
			return new TwoMatReinforcement( this.Fy, this.Top.ToImperial(), this.Bottom.ToImperial(), this.TopCover, this.BottomCover );
		}

		public ISlabReinforcement TryFitToThickness( double plateThickness )
		{
			// Steps apply cumulatively, each to the result of the one before: as-is, covers reset
			// to 1 (which can raise smaller covers), smallest bar sizes, then covers of 0.5, 0.25
			// and 0.1.
			List<Func<TwoMatReinforcement, TwoMatReinforcement>> resizeFuncs = new List<Func<TwoMatReinforcement, TwoMatReinforcement>>();
			resizeFuncs.Add( f => f );
			resizeFuncs.Add( f => f.WithTopCover( 1 ).WithBottomCover( 1 ) );
			resizeFuncs.Add( f => f.WithTopMat( f.Top.ToSmallestSize() ).WithBottomMat( f.Bottom.ToSmallestSize() ) );
			resizeFuncs.Add( f => f.WithTopCover( 0.5 ).WithBottomCover( 0.5 ) );
			resizeFuncs.Add( f => f.WithTopCover( 0.25 ).WithBottomCover( 0.25 ) );
			resizeFuncs.Add( f => f.WithTopCover( 0.1 ).WithBottomCover( 0.1 ) );

			var current = this;
			foreach( var func in resizeFuncs )
			{
				current = func( current );
				// The first stage that fits is returned. If even 0.1 covers with the smallest bars
				// fail, the result is null, so callers must check for it.
				if( current.ValidateThickness( plateThickness ) )
					return current;
			}

			return null;
		}

		/// <summary>
		/// Effective depth for X bars, measured from the face opposite the tension mat to the X bar
		/// centre. If the Y bars lie outside the X bars, their diameter is also subtracted. For
		/// example, thickness 8, cover 1 and 0.5 bars with X on top give 8 - 1 - 0.25 = 6.75.
		/// </summary>
		private double DForXBending( double mu, double thickness )
		{
			double topXDiam = Top.XBars.Diameter;
			double topYDiam = Top.YBars.Diameter;
			double bottomXDiam = Bottom.XBars.Diameter;
			double bottomYDiam = Bottom.YBars.Diameter;

			double d = 0;
			if( mu >= 0 )
			{
				d = Top.IsXOnTop ?
					thickness - TopCover - 0.5 * topXDiam :
					thickness - TopCover - topYDiam - 0.5 * topXDiam;
			}
			else
			{
				// In the bottom mat, X on top makes the X bars the inner layer, so the Y bars sit
				// between them and the bottom face.
				d = Bottom.IsXOnTop ?
					thickness - BottomCover - bottomYDiam - 0.5 * bottomXDiam :
					thickness - BottomCover - 0.5 * bottomXDiam;
			}

			return d;
		}

		/// <summary>
		/// Mirror of DForXBending for Y bars. With the same plate, cover and bars, X on top gives a
		/// top Y depth of 8 - 1 - 0.5 - 0.25 = 6.25.
		/// </summary>
		private double DForYBending( double mu, double thickness )
		{
			double topXDiam = Top.XBars.Diameter;
			double topYDiam = Top.YBars.Diameter;
			double bottomXDiam = Bottom.XBars.Diameter;
			double bottomYDiam = Bottom.YBars.Diameter;

			double d = 0;
			if( mu >= 0 )
			{
				d = Top.IsXOnTop ?
					thickness - TopCover - topXDiam - 0.5 * topYDiam :
					thickness - TopCover - 0.5 * topYDiam;
			}
			else
			{
				d = Bottom.IsXOnTop ?
					thickness - BottomCover - 0.5 * bottomYDiam :
					thickness - BottomCover - bottomXDiam - 0.5 * bottomYDiam;
			}

			return d;
		} 
		#endregion

		public void Write( BinaryWriter stream )
		{
			// The same marker is written before and after the fields, and the reading constructor
			// checks both, so the field order here must match that constructor.
			stream.Write( 20160323 );

			this.Top.Write( stream );
			this.Bottom.Write( stream );
			stream.Write( this.Fy );
			stream.Write( this.TopCover );
			stream.Write( this.BottomCover );

			stream.Write( 20160323 );
		}

		public TwoMatReinforcement( BinaryReader stream )
		{
			// Reads the fields in the exact order Write emits them, then passes the version read
			// to DoubleCheckVersion for the trailing marker.
			var ver = ReadFile.CheckVersion( stream, "TwoMatReinforcement", 20160323 );

			this.mTop = new ReinforcingMat( stream );
			this.mBottom = new ReinforcingMat( stream );
			this.mFy = stream.ReadDouble();
			this.mTopCoverDist = stream.ReadDouble();
			this.mBottomCoverDist = stream.ReadDouble();

			ReadFile.DoubleCheckVersion( stream, ver );
		}

		#region Equality
		public override bool Equals( Object obj )
		{
			return this.Equals( obj as TwoMatReinforcement );
		}

		public bool Equals( TwoMatReinforcement other )
		{
			return other != null &&
				this.Bottom == other.Bottom &&
				this.Top == other.Top &&
				DoubleUtility.Equals( this.Fy, other.Fy ) &&
				DoubleUtility.Equals( this.BottomCover, other.BottomCover ) &&
				DoubleUtility.Equals( this.TopCover, other.TopCover );
		}

		bool IEquatable<ISlabReinforcement>.Equals( ISlabReinforcement other )
		{
			return this.Equals( other as TwoMatReinforcement );
		}

		public override int GetHashCode()
		{
			// Only the two mats feed the hash, so instances that differ just in Fy or cover hash
			// alike.
			return this.Bottom.GetHashCode() + this.Top.GetHashCode();
		}

		public static bool operator ==( TwoMatReinforcement a, TwoMatReinforcement b )
		{
			// The reference check handles both-null and same-instance first, and the object casts
			// keep the null test from calling this operator again.
			if( Object.ReferenceEquals( a, b ) )
				return true;

			if( (object)a == null || (object)b == null )
			{
				return false;
			}

			return a.Equals( b );
		}

		public static bool operator !=( TwoMatReinforcement a, TwoMatReinforcement b )
		{
			return !( a == b );
		}
		#endregion
	}
}
