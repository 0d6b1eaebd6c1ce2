using System;
using System.IO;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Plates.Concrete
{
	/// <summary>
	/// Immutable single layer of bars in both directions; every With/To method returns a new
	/// instance and never changes this one.
	/// </summary>
	public sealed class SingleMatReinforcement : ISlabReinforcement, IEquatable<ISlabReinforcement>
	{
		private readonly ReinforcingMat mat;
		public ReinforcingMat Mat { get { return this.mat; } }

		private readonly double fy;
		public double Fy { get { return this.fy; } }
		
		/// <summary> The center of the bar is this far from the bottom surface. </summary>
		private readonly double bottomCover;
		public double BottomCover { get { return this.bottomCover; } }

		/// <summary> The center of the bar is this far from the top surface. </summary>
		public double GetTopCover(double thickness) { return thickness - this.BottomCover - this.Mat.XBars.Diameter - this.Mat.YBars.Diameter; }
		double ISlabReinforcement.GetBottomCover(double thickness) { return this.BottomCover; }

		public static SingleMatReinforcement Default
		{
			get
			{
				return SingleMatReinforcement.defaultReinforcement;
			}
		}

		/// <summary>
		/// Returns the first problem found, or null when valid; the top cover check is skipped when
		/// no thickness is given.
		/// </summary>
		public string Error(double? thickness)
		{
			if (this.Mat.Error() != null)
				return this.Mat.Error();

			if (this.Fy <= 0)
				return "Fy must be positive.";

			if (thickness.HasValue && this.GetTopCover(thickness.Value) <= 0)
				return "Top Cover must be greater than zero.";

			if (this.BottomCover <= 0)
				return "Bottom Cover must be greater than zero.";

			return null;
		}

		public ISlabReinforcement WithFy(double fy)
		{
			return new SingleMatReinforcement(fy, this.Mat, this.BottomCover);
		}
		
		public SingleMatReinforcement WithMat(ReinforcingMat mat)
		{
			return new SingleMatReinforcement(this.Fy, mat, this.BottomCover);
		}

		public SingleMatReinforcement WithBottomCover(double cover)
		{
			return new SingleMatReinforcement(this.Fy, this.Mat, cover);
		}

		private SingleMatReinforcement(double fy, ReinforcingMat single, double bottomCover)
		{
			// Only asserts; construction still goes ahead with whatever mat was passed.
			IXRARIX.Core.Utility.Debugging.AssertObject(single, "ReinforcingMat sent to SingleMatReinforcement is null");   

			this.fy = fy;
			this.mat = single;
			this.bottomCover = bottomCover;
		}

		/// <summary>
		/// Mu is not used; a single mat has the same bars whichever face is in tension.
		/// </summary>
		public SlabRebarSet GetBars(double mu, bool isXDirection)
		{
			if (isXDirection)
				return this.Mat.XBars;

			return this.Mat.YBars;
		}
		
		public double GetD(double mu, bool isXDirection, double thickness)
		{
			if (isXDirection)
				return this.DForXBending(mu, thickness);

			return this.DForYBending(mu, thickness);
		}
		
		public ISlabReinforcement ToMetric()
		{
			return new SingleMatReinforcement(this.Fy, this.Mat.ToMetric(), this.BottomCover);
		}
		
		public ISlabReinforcement ToImperial()
		{
			return new SingleMatReinforcement(this.Fy, this.Mat.ToImperial(), this.BottomCover);
		}

		/// <summary>
		/// Puts the mat's mid-depth at half the thickness. Half of each layer's diameter is taken
		/// off, so the top and bottom covers are equal. Example: thickness 8 with 0.5 bars in both
		/// directions gives cover 3.5.
		/// </summary>
		public SingleMatReinforcement WithCenteredMat(double plateThickness)
		{
			double cover = 0.5*(plateThickness - this.Mat.XBars.Diameter - this.Mat.YBars.Diameter);
			return this.WithBottomCover(cover);
		}

		/// <summary>
		/// Tries three fits in order: keep as is, centre the mat, then centre it with the smallest
		/// bar of the same system. Returns null if none of these gives a positive bottom cover.
		/// </summary>
		public ISlabReinforcement TryFitToThickness(double plateThickness)
		{
			if ((this.BottomCover > 0) && (this.GetTopCover(plateThickness) > 0))
				return this;

			SingleMatReinforcement mat = this.WithCenteredMat(plateThickness);
			// Centring gives equal covers, so checking the bottom cover also covers the top one.
			if (mat.BottomCover > 0)
				return mat;

			mat = this.WithMat(this.Mat.ToSmallestSize()).WithCenteredMat(plateThickness);
			if (mat.BottomCover > 0)
				return mat;

			return null;
		}

		// IXRARIX's MOM-CONC shell element uses the top of the shell to define D whereas ACI uses the center of the bar.
		// See ACIMomentAndRebar.GetD for the reasons why that is the case.
		private double DForXBending(double mu, double thickness)
		{	
			double dExtX = this.Mat.XBars.Diameter;
			double dExtY = this.Mat.YBars.Diameter;
			// Zero moment is treated like positive, using the bottom-face depth.
			if (mu >= 0.0)
			{	// Bottom bars are in tension
				if (this.Mat.IsXOnTop)
					return thickness-this.GetTopCover(thickness)-0.5*dExtX;							// real dBar
				else
					return thickness-this.GetTopCover(thickness)-dExtY-0.5*dExtX;					// real dBar	
			}
			else
			{	// Top bars are in tension
				if (this.Mat.IsXOnTop)
					return thickness-this.BottomCover-dExtY-0.5*dExtX;								// shell dBar
				else
					return thickness-this.BottomCover-0.5*dExtX;									// shell dBar	
			}
		}
		
		// IXRARIX's MOM-CONC shell element uses the top of the shell to define D whereas ACI uses the center of the bar.
		// See ACIMomentAndRebar.GetD for the reasons why that is the case.
		private double DForYBending(double mu, double thickness)
		{	
			double dExtX = this.Mat.XBars.Diameter;
			double dExtY = this.Mat.YBars.Diameter;		
			// Same as the X case with the roles of the X and Y bars swapped.
			if (mu >= 0.0)
			{	// Bottom bars are in tension
				if (this.Mat.IsXOnTop)
					return thickness-this.GetTopCover(thickness)-dExtX-0.5*dExtY;					// real dBar	
				else
					return thickness-this.GetTopCover(thickness)-0.5*dExtY;							// real dBar	
			}
			else
			{	// Top bars are in tension
				if (this.Mat.IsXOnTop)
					return thickness-this.BottomCover-0.5*dExtY;									// shell dBar	
				else
					return thickness-this.BottomCover-dExtX-0.5*dExtY;								// shell dBar	
			}
		}

		private const uint FileVersion = 20160323u;

		public void Write(BinaryWriter stream)
		{
			// The version is written both before and after the data so the reader can spot a
			// misaligned stream; keep the field order in step with the reading constructor.
			stream.Write((int)SingleMatReinforcement.FileVersion);
			
			this.Mat.Write(stream);
			stream.Write(this.Fy);
			stream.Write(this.BottomCover);
			
			stream.Write((int)SingleMatReinforcement.FileVersion);
		}

		public SingleMatReinforcement(BinaryReader stream)
		{
			// Reads the fields in exactly the order Write puts them.
			int version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "SingleMatReinforcement", (int)SingleMatReinforcement.FileVersion);
			
			this.mat = new ReinforcingMat(stream);		
			this.fy = stream.ReadDouble();
			this.bottomCover = stream.ReadDouble();
			
			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as SingleMatReinforcement);
		}

		public bool Equals(SingleMatReinforcement other)
		{
			return other != null && this.Mat == other.Mat && DoubleUtility.Equals(this.Fy, other.Fy) && DoubleUtility.Equals(this.BottomCover, other.BottomCover);
		}

		bool IEquatable<ISlabReinforcement>.Equals(ISlabReinforcement other)
		{
			return this.Equals(other as SingleMatReinforcement);
		}

		/// <summary>
		/// Only the mat is hashed, so objects that differ only in Fy or cover share a hash. That
		/// still agrees with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Mat.GetHashCode();
		}

		public static bool operator==(SingleMatReinforcement a, SingleMatReinforcement b)
		{
			if (object.ReferenceEquals(a, b))
				return true;

			if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
				return false;

			return a.Equals(b);
		}

		public static bool operator!=(SingleMatReinforcement a, SingleMatReinforcement b)
		{
			return !(a == b);
		}
		

		static SingleMatReinforcement()
		{
			// The default has Fy 60, bars 4 at 12 in both directions, and bottom cover 1.
			SingleMatReinforcement.defaultReinforcement = new SingleMatReinforcement(60.0, ReinforcingMat.FoursAtTwelve, 1.0);
		}
		
		private static readonly SingleMatReinforcement defaultReinforcement;
	}
}
