/*
 * Immutable record of one flexure result for a slab direction and moment sign, holding the
 * strength factor, effective depth, required steel area and provided steel area, all fixed when it
 * is constructed.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	public class FlexureDetails
	{
	
		private readonly bool mIsPositiveMoment;
		private readonly bool mIsX;
		private readonly double mPhi;
		private readonly double md;
		/// <summary>
		/// Nullable, so anything reading AsFlexRequired must handle a missing required area.
		/// </summary>
		private readonly double? mFlexArea;
		private readonly double mAsProvided;

		public bool IsPositiveMoment { get { return mIsPositiveMoment; } }
		public bool IsXDirection { get { return mIsX; } }
		public double Phi { get { return mPhi; } }
		public double d { get { return md; } }
		public double? AsFlexRequired { get { return mFlexArea; } }
		public double AsProvided { get { return mAsProvided; } }

		public FlexureDetails( bool isPositiveMoment, bool isX, double phi, double d, double? flexArea, double asProvided )
		{
			mIsPositiveMoment = isPositiveMoment;
			mIsX = isX;
			mPhi = phi;
			md = d;
			mFlexArea = flexArea;
			mAsProvided = asProvided;
		}
	}
}
