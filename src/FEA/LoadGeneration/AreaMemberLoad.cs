/*
 * Describes a load that an area load places on one member: a load along a line between two
 * offsets, acting in a global X, Y or Z direction. The private constructor stores the fields both
 * load shapes share. Each public constructor then sets the type: the linear one keeps separate
 * start and end magnitudes, and the uniform one stores a single magnitude at both ends. The
 * properties expose these values through IMemberLoad, and the load is always reported as global
 * and not projected.
 */
using IXRARIX.FEA.Load;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.LoadGeneration
{
	public class AreaMemberLoad : IMemberLoad
	{
		// area load within which this member resides
		private readonly int areaLoad;
		private readonly int memberID;
		private readonly string memberName;
		// the member upon which the load is actually applied
		private readonly ILine3D member;
		// Load Direction
		private readonly Cartesian mDirection;

		// offsets along the underlying member
		private readonly double off1;
		/// <summary>
		/// Offsets are measured along the member in its length units, since IsFullLength compares
		/// them with 0 and with MemberLocation.Length.
		/// </summary>
		private readonly double off2;
		// magnitudes
		private readonly double m1;
		private readonly double m2;
		/// <summary>
		/// Only the public constructors set this, so every constructed instance is either
		/// MEMBER_LINEAR or MEMBER_UNIFORM.
		/// </summary>
		private readonly MemberLoadType mLoadType;

		private AreaMemberLoad(int areaLoad, int memberId, string memberName, ILine3D member, Cartesian direction, double off1, double off2)
		{
			this.areaLoad = areaLoad;
			this.memberID = memberId;
			this.memberName = memberName;
			this.member = new ImmutableLine(member);
			this.mDirection = direction;
			this.off1 = off1;
			this.off2 = off2;
		}
		public AreaMemberLoad(int areaLoad, int memberID, string memberName, ILine3D member, Cartesian direction, double off1, double off2, double w1, double w2) :
			this(areaLoad, memberID, memberName, member, direction, off1, off2)
		{
			this.mLoadType = MemberLoadType.MEMBER_LINEAR;
			this.m1 = w1;
			this.m2 = w2;
		}
		public AreaMemberLoad(int areaLoad, int memberID, string memberName, ILine3D member, Cartesian direction, double off1, double off2, double w) :
			this(areaLoad, memberID, memberName, member, direction, off1, off2)
		{
			this.mLoadType = MemberLoadType.MEMBER_UNIFORM;
			// Writing w into both fields lets callers read StartMagnitude and EndMagnitude the
			// same way for either load type.
			this.m1 = this.m2 = w;
		}

		#region IMemberLoad Members

		public int AreaLoad
		{
			get { return this.areaLoad; }
		}

		public int MemberID
		{
			get { return this.memberID; }
		}

		public string MemberName
		{
			get { return this.memberName; }
		}

		public ILine3D MemberLocation
		{
			get { return this.member; }
		}

		public double StartMagnitude
		{
			get { return this.m1; }
		}

		public double EndMagnitude
		{
			get { return this.m2; }
		}

		public double StartOffset
		{
			get { return this.off1; }
		}

		public double EndOffset
		{
			get { return this.off2; }
		}

		public bool IsFullLength
		{
			// Each end is compared within a 0.001 tolerance, so offsets 0.0004 and 4.9995 on a
			// member of length 5 count as full length.
			get { return Equ(this.StartOffset, 0) && Equ(this.EndOffset, this.MemberLocation.Length); }
		}
		private static bool Equ(double a, double b)
		{
			return IXRARIX.Core.Utility.DoubleUtility.EqualsWithTolerance(a, b, 0.001);
		}

		public MemberLoadType LoadType
		{
			get { return this.mLoadType; }
		}

		public GlobalDOF Direction
		{
			get
			{
				// X maps to DX and Y to DY; every other Cartesian value falls through to DZ.
				switch (mDirection)
				{
					case Cartesian.X:
						return GlobalDOF.DX;
					case Cartesian.Y:
						return GlobalDOF.DY;
					default:
						return GlobalDOF.DZ;
				}
			}
		}

		public bool IsLocal
		{
			get { return false; }
		}

		public bool IsProjected
		{
			get { return false; }
		}

		public IVector3D LoadDirection
		{
			// Built from the same mDirection as Direction, so the vector and the DOF always agree.
			get { return IXRARIX.Core.Geometry.Vector3D.GlobalVector(mDirection); }
		}

		#endregion

		#region IValidation Members

		public string IsValid()
		{
			return null;
		}

		#endregion
	}
}
