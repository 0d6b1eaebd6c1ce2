/*
 * Describes where a load acts on one member: the member index, start and end offsets along it, and
 * a degree of freedom whose axis comes from the member's local transform or from the global axes.
 * Two locations are equal when member, both offsets (within 1e-5) and direction match. They
 * overlap when the member matches, the offset ranges intersect and the direction matches. The
 * direction vector is worked out once, on first read.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;
using IVector = IXRARIX.Core.Interfaces.IVector3D;

namespace IXRARIX.FEA.Load.Combined
{
	/// <summary>
	/// A description of the location of a member load.
	/// </summary>
	public sealed class MemberLoadLocation
	{
		private readonly int mMember;
		private readonly double mMemberLength;
		private readonly IXRARIX.FEA.Model.MemberTransform mTransform;
		private readonly double mStartOffset;
		private readonly double mEndOffset;
		private readonly IXRARIX.Core.Engineering.GlobalDOF mDOF;
		private readonly bool mIsLocal;

		/// <summary>
		/// Filled by GetDirection on the first read of Direction; Transform is read only when
		/// IsLocal is true.
		/// </summary>
		private readonly Lazy<IVector> mDirection;

		// properties

		public int Member
		{
			get
			{
				return mMember;
			}
		}

		public double MemberLength
		{
			get
			{
				return mMemberLength;
			}
		}

		public IXRARIX.FEA.Model.MemberTransform Transform
		{
			get
			{
				return mTransform;
			}
		}

		/// <summary>
		/// Offset measured from the start of the member.
		/// </summary>
		public double StartOffset
		{
			get
			{
				return mStartOffset;
			}
		}

		/// <summary>
		/// Offset measured from the start of the member.
		/// </summary>
		public double EndOffset
		{
			get
			{
				return mEndOffset;
			}
		}

		public IXRARIX.Core.Engineering.GlobalDOF DOF
		{
			get
			{
				return mDOF;
			}
		}

		public bool IsLocal
		{
			get
			{
				return mIsLocal;
			}
		}

		// constructors

		public MemberLoadLocation(int member, double memberLength, IXRARIX.FEA.Model.MemberTransform transform, double start, double end, IXRARIX.Core.Engineering.GlobalDOF dof, bool isLocal)
		{
			// member definition
			mMember = member;
			mMemberLength = memberLength;
			mTransform = transform;

			// offsets
			mStartOffset = start;
			mEndOffset = end;

			// direction
			mDOF = dof;
			mIsLocal = isLocal;

			mDirection = new Lazy<IVector>( GetDirection );
		}

		/// <summary>
		/// Returns the direction of this load vector.
		/// </summary>
		private IVector GetDirection()
		{
			// Translations and rotations about the same axis map to one vector, so DY and RY both
			// give LocalY or GlobalY; SameDirection checks the DOF type separately.
			switch( DOF )
			{
				case IXRARIX.Core.Engineering.GlobalDOF.DX:
				case IXRARIX.Core.Engineering.GlobalDOF.RX:
					if( IsLocal )
						return Transform.LocalX;
					else
						return Vector3D.GlobalX;
				case IXRARIX.Core.Engineering.GlobalDOF.DY:
				case IXRARIX.Core.Engineering.GlobalDOF.RY:
					if( IsLocal )
						return Transform.LocalY;
					else
						return Vector3D.GlobalY;
				case IXRARIX.Core.Engineering.GlobalDOF.DZ:
				case IXRARIX.Core.Engineering.GlobalDOF.RZ:
					if( IsLocal )
						return Transform.LocalZ;
					else
						return Vector3D.GlobalZ;
				default:
					throw new IXRARIXException( "Add a new GlobalDOF?" );
			}
		}

		// methods

		public override bool Equals( object obj )
		{
			var that = obj as MemberLoadLocation;
			// Offsets are compared through Equ, so values within 1e-5 count as equal.
			return that != null &&
				this.Member == that.Member &&
				Equ( this.StartOffset, that.StartOffset ) &&
				Equ( this.EndOffset, that.EndOffset ) &&
				this.SameDirection( that );
		}

		public override int GetHashCode()
		{
			// Only Member is hashed because offsets are matched with a tolerance, and nearly equal
			// doubles would otherwise hash differently while comparing equal.
			return Member;
		}

		public bool Overlaps( MemberLoadLocation other )
		{
			return other != null &&
				this.Member == other.Member &&
				OffsetsOverlap( other ) &&
				this.SameDirection( other );
		}

		private bool OffsetsOverlap( MemberLoadLocation other )
		{
			var isPoint = this.IsPoint();

			// A point never overlaps a span. Two points overlap when their starts match within
			// tolerance. Spans use strict comparisons: 0–2 and 1–3 overlap, but 0–2 and 2–4 do
			// not.
			if( isPoint != other.IsPoint() )
				// member *should* divide by base nodes so this should never happen
				// and we want to fail fast if it does
				return false;
			else if( isPoint )
				return Equ( this.StartOffset, other.StartOffset );
			else
				return other.StartOffset < this.EndOffset &&
					other.EndOffset > this.StartOffset;
		}

		private bool IsPoint()
		{
			return Equ( StartOffset, EndOffset );
		}

		/// <summary>
		/// Check if other is in the same direction as this
		/// </summary>
		public bool SameDirection( MemberLoadLocation other )
		{
			// Directions are compared only when both DOFs have the same type; then a local axis
			// parallel to a global axis counts as the same direction.
			if( DegreesOfFreedom.GetDOFType( this.DOF ) == DegreesOfFreedom.GetDOFType( other.DOF ) )
				return this.Direction.IsParallel( other.Direction );
			else
				return false;
		}

		// properties

		public IVector Direction
		{
			get { return mDirection.Value; }
		}

		/// <summary>
		/// Tolerance applies at both ends: with length 5, offsets 0 to 4.999995 still count as full
		/// length.
		/// </summary>
		public bool IsFullLength( double length )
		{
			return Equ( StartOffset, 0 ) &&
				Equ( EndOffset, length );
		}

		public bool HasLength()
		{
			return !Equ( StartOffset, EndOffset );
		}

		public static bool Equ( double a, double b )
		{
			// This single fixed tolerance is used by every offset comparison in the class.
			return DoubleUtility.EqualsWithTolerance( a, b, 1e-5 );
		}
	}
}
