using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Load
{
	/// <summary>
	/// Encapsulates a load that is assigned strictly to a member
	/// </summary>
	public class MemberLoad : Load
	{
		/// <summary>
		/// Constructor for member loads given magnitude and offset data
		/// </summary>
		/// <param name="id">Load id</param>
		/// <param name="m">Member to which this load is applied</param>
		/// <param name="type">Type of load</param>
		/// <param name="mag1">Load magnitude at the start of this member load</param>
		/// <param name="mag2">Load magnitude at the end of this member load</param>
		/// <param name="o1">Starting offset from node Node1 to the force, not applicable for all load types</param>
		/// <param name="o2">Ending offset from node Node1 to the force, not applicable for all load types</param>
		/// <param name="direction">Global direction for which load is defined, ignored for temperature loads</param>
		/// <param name="isLocal">Indicates whether the load acts in a local or global direciton</param>
		/// <param name="isProjected">Indicates whether the load acts in projected or section dimensions for applicable loads</param>
		public MemberLoad(string id, Member m, MemberLoadType type, double mag1, double mag2, double o1, double o2, GlobalDOF direction, bool isLocal, bool isProjected) : base(id)
		{
			Debugging.AssertCondition(m != null, "member does not exist");

			mMember = m;
			mLoadType = type;

			// Each load type stores its data in the same start and end fields, with the meaning
			// set by its Construct method.
			switch (mLoadType)
			{
				case MemberLoadType.MEMBER_CONCENTRATED:
					ConstructConcentratedLoad(mag1, o1, direction, isLocal);
					break;
				case MemberLoadType.MEMBER_UNIFORM:
					ConstructUniformLoad(mag1, o1, o2, direction, isLocal, isProjected);
					break;
				case MemberLoadType.MEMBER_LINEAR:
					ConstructLinearLoad(mag1, mag2, o1, o2, direction, isLocal, isProjected);
					break;
				case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
					ConstructTemperatureChange(mag1);
					break;
				case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
					ConstructTemperatureGradient(mag1, direction, isLocal);
					break;
				default:
					// An unrecognised type only asserts, leaving the magnitudes, offsets and
					// direction at their defaults.
					Debugging.AssertCondition(false, "Added a new MemberLoadType?");
					break;
			} // End of switch
		} // End of MemberLoad constructor


		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="l">Member load from which to copy data</param>
		public MemberLoad(MemberLoad l): base(l)
		{
			mMember = l.mMember;
			mLoadType = l.mLoadType;
			mStartMagnitude = l.mStartMagnitude;
			mEndMagnitude = l.mEndMagnitude;
			mStartOffset = l.mStartOffset;
			mEndOffset = l.mEndOffset;
			mDirection = l.mDirection;
			mIsLocalDirection = l.mIsLocalDirection;
			mIsProjected = l.mIsProjected;

			mIsFullLength = l.mIsFullLength;
		} // End of copy constructor


		/// <summary>
		/// Constructs a concentrated load.
		/// </summary>
		/// <param name="mag">Force magnitude</param>
		/// <param name="offset">Distance from Member Node1 to the load</param>
		/// <param name="direction">Load direction</param>
		/// <param name="isLocal">Whether the load is global or local</param>
		private void ConstructConcentratedLoad(double mag, double offset, GlobalDOF direction, bool isLocal)
		{
			mStartMagnitude = mag;
			mStartOffset = offset;
			mDirection = direction;
			mIsLocalDirection = isLocal;

			mEndMagnitude = 0.0;
			// A concentrated load has zero extent, so the end offset equals the start offset.
			mEndOffset = mStartOffset;

			mIsProjected = false;
			mIsFullLength = false;
		} // End of ConstructConcentratedLoad


		/// <summary>
		/// Constructs a uniform load.
		/// </summary>
		/// <param name="mag">Uniform force magnitude</param>
		/// <param name="o1">Starting offset of the force</param>
		/// <param name="o2">Ending offset of the force</param>
		/// <param name="direction">global direction for the extended force</param>
		/// <param name="isLocal">Indicates the forces are defined according to local member orientation</param>
		/// <param name="isProjected">Indicates the forces are defined according to a projected length</param>
		private void ConstructUniformLoad(double mag, double o1, double o2, GlobalDOF direction, bool isLocal, bool isProjected)
		{
			// Offsets are clamped into the member length before the order check, so a negative
			// start becomes zero and an end past the member becomes its length.
			DoubleUtility.CorrectForRangeAlways(ref o1, 0.0, mMember.Length);
			DoubleUtility.CorrectForRangeAlways(ref o2, 0.0, mMember.Length);

			Debugging.AssertCondition(o2 >= o1, "end offset out of range");

			mStartMagnitude = mag;
			mEndMagnitude = mag;
			mStartOffset = o1;
			mEndOffset = o2;
			mDirection = direction;
			mIsLocalDirection = isLocal;
			mIsProjected = isProjected;

			// Projection only applies to loads given in global directions, so a local load is
			// never treated as projected.
			if (mIsLocalDirection == true)
			{
				mIsProjected = false;
			}

			SetIsFullLength();
		} // End of ConstructUniformLoad


		/// <summary>
		/// Constructs a linear load.
		/// </summary>
		/// <param name="mag1">Starting force magnitude</param>
		/// <param name="mag2">Ending force magnitude</param>
		/// <param name="o1">Starting offset of the force</param>
		/// <param name="o2">Ending offset of the force</param>
		/// <param name="direction">global direction for the extended force</param>
		/// <param name="isLocal">Indicates the forces are defined according to local member orientation</param>
		/// <param name="isProjected">Indicates the forces are defined according to a projected length</param>
		private void ConstructLinearLoad(double mag1, double mag2, double o1, double o2, GlobalDOF direction, bool isLocal, bool isProjected)
		{
			// Unlike the uniform case, only the start is clamped below and the end above; a start
			// past the member or a negative end is kept as given.
			if (o1 < 0.0)
			{
				o1 = 0.0;
			}
			if (o2 > mMember.Length)
			{
				o2 = mMember.Length;
			}

			Debugging.AssertCondition(o2 >= o1, "end offset out of range");

			mStartMagnitude = mag1;
			mEndMagnitude = mag2;
			mStartOffset = o1;
			mEndOffset = o2;
			mDirection = direction;
			mIsLocalDirection = isLocal;
			mIsProjected = isProjected;

			if (mIsLocalDirection == true)
			{
				mIsProjected = false;
			}

			SetIsFullLength();
		} // End of ConstructLinearLoad


		/// <summary>
		/// Determines whether the load is defined as spanning the entire member or of limited extent
		/// </summary>
		private void SetIsFullLength()
		{
			// Offsets that match zero and the member length within the DoubleUtility tolerance are
			// snapped to the exact values, so later code can compare them directly.
			mIsFullLength = mStartOffset.IsZero() && DoubleUtility.Equals(mEndOffset, mMember.Length);
			if (mIsFullLength == true)
			{
				mStartOffset = 0.0;
				mEndOffset = mMember.Length;
			}
		} // End of SetIsFullLength


		/// <summary>
		/// Constructs a temperature change load
		/// </summary>
		/// <param name="mag">Temperature change</param>
		private void ConstructTemperatureChange(double mag)
		{
			mStartMagnitude = mag;
			// A temperature change is uniform along the whole member and acts axially in local DX;
			// the end magnitude is unused.
			mEndMagnitude = 0.0;
			mStartOffset = 0.0;
			mEndOffset = mMember.Length;
			mDirection = GlobalDOF.DX;
			mIsLocalDirection = true;
			mIsProjected = false;

			mIsFullLength = true;
		} // End of ConstructTemperatureChange


		/// <summary>
		/// Constructs a temperature gradient change load
		/// </summary>
		/// <param name="mag">Temperature gradient</param>
		/// <param name="direction">Direction of temperature gradient variation</param>
		private void ConstructTemperatureGradient(double mag, GlobalDOF direction, bool islocal)
		{
			mStartMagnitude = mag;
			mEndMagnitude = 0.0;
			mStartOffset = 0.0;
			mEndOffset = mMember.Length;
			mDirection = direction;
			// A gradient is always treated as local, whatever isLocal was passed.
			mIsLocalDirection = true;
			mIsProjected = false;
			mIsFullLength = true;
		} // End of ConstructTemperatureGradient


		#region Properties
		/// <summary>
		/// Member to which this data object applies
		/// </summary>
		public Member Member { get { return mMember; } }


		/// <summary>
		/// Load type
		/// </summary>
		public MemberLoadType LoadType { get { return mLoadType; } }


		/// <summary>
		/// Applied magnitude at the start of the member load, or at the constant load value
		/// </summary>
		public double StartMagnitude { get { return mStartMagnitude; } }


		/// <summary>
		/// Applied magnitude at the end of the member load
		/// </summary>
		public double EndMagnitude { get { return mEndMagnitude; } }


		/// <summary>
		/// Load offset for concentrated load
		/// </summary>
		public double Offset { get { return mStartOffset; } }


		/// <summary>
		/// Starting offset for distributed load type, or temperature gradient loads
		/// </summary>
		/// <remarks>
		/// This property will always return the value appropriate for the load data currently contained in the instance.
		/// There is no need to compensate for whether the load applies to the full length or not.  Also, when the value is
		/// set to TRUE for FullLength, this property automatically forces offsets to their appropriate values.
		/// </remarks>
		public double StartOffset
		{
			get
			{
				// A full-length load always reports zero and the current member length here, so a
				// later change in member length is picked up on read.
				if (mIsFullLength == true)
				{
					mStartOffset = 0;
				}

				return mStartOffset;
			}
		} // End of property StartOffset


		/// <summary>
		/// Ending offset, applies to distributed and linear loads only
		/// </summary>
		/// <remarks>
		/// This property will always return the value appropriate for the load data currently contained in the instance.
		/// There is no need to compensate for whether the load applies to the full length or not.  Also, when the value is
		/// set to TRUE for FullLength, this property automatically forces offsets to their appropriate values.
		/// </remarks>
		public double EndOffset
		{
			get
			{
				if (mIsFullLength == true)
				{
					mEndOffset = Member.Length;
				}

				return mEndOffset;
			}
		} // End of property EndOffset


		/// <summary>
		/// Direction in which this load acts, not applicable to mMEMBER_TEMPERATURE_CHANGE
		/// </summary>
		public GlobalDOF Direction { get { return mDirection; } }


		/// <summary>
		/// Indicates whether the direction of the load is in local directon
		/// </summary>
		public bool IsLocal { get { return mIsLocalDirection; } }


		/// <summary>
		/// Indicates whether direction of the load is in global directon
		/// </summary>
		public bool IsGlobal { get { return !mIsLocalDirection; } }


		/// <summary>
		/// Indicates whether the load direction is projected or section-based for the distance data
		/// </summary>
		public bool IsProjected { get { return mIsProjected; } }


		/// <summary>
		/// Indicates that no portion of the force has been defined for this member load
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// Exact comparison with zero is used, so any tiny nonzero magnitude makes the load
				// non-empty.
				if (Math.Abs(mStartMagnitude) > 0.0 || Math.Abs(mEndMagnitude) > 0.0)
				{
					return false;
				}
				else
					return true;
			}
		} // End of property IsEmpty


		/// <summary>
		/// Indicates whether the load extends the full length of the member or not
		/// </summary>
		public bool FullLength { get { return mIsFullLength; } }
		#endregion // End of properties


		/// <summary>
		/// Convenience method to retrieve the load magnitude for the indicated position
		/// </summary>
		/// <param name="position">Position along the member for which the load should be retrieved</param>
		/// <returns>Load magnitude at the specified location</returns>
		public double Magnitude(Position position)
		{
			switch (position)
			{
				case Position.AT_POINT:
					return mStartMagnitude;
				case Position.AT_END:
					return mEndMagnitude;
				default:
					return 0.0;
			}
		} // End of Magnitude


		/// <summary>
		/// Sets up the indicated local component of a member load for each local component of the global vector
		/// </summary>
		/// <param name="dir">Local direction for member load</param>
		/// <returns>Member loads suitable only for the FEA solver</returns>
		public MemberLoad SetupLocalComponentLoad(GlobalDOF dir)
		{
			// The projection factor scales both end magnitudes; the result is always local and
			// unprojected, so it is not projected a second time.
			double p = this.ProjectLoadFactor();
			double s = p * LocalComponentMagnitude(dir, Position.AT_POINT);
			double e = p * LocalComponentMagnitude(dir, Position.AT_END);

			// Offset is the stored start offset without the full-length correction that
			// StartOffset applies.
			return new MemberLoad("FEA local load", mMember, LoadType, s, e, Offset, EndOffset, dir, true, false);
		} // End of SetupLocalComponentLoad


		/// <summary>
		/// Get the factor from actual length to project length
		/// </summary>
		/// <returns>Load projection factor</returns>
		public double ProjectLoadFactor()
		{
			//if we haven't been told to factor load through projection, then we shouldn't be here
			if (IsProjected == false)
			{
				return 1.0;
			}

			double factor;
			switch (this.Direction)
			{
				case GlobalDOF.DX:
				case GlobalDOF.RX:
					// The length of the member projected onto the plane normal to the load
					// direction, here Y and Z for X loads.
					factor = Math.Abs(Math.Pow(Math.Pow(mMember.Node2.Y - mMember.Node1.Y, 2) +
                        Math.Pow(mMember.Node2.Z - mMember.Node1.Z, 2), 0.5));
					break;
				case GlobalDOF.DY:
				case GlobalDOF.RY:
					factor = Math.Abs(Math.Pow(Math.Pow(mMember.Node2.X - mMember.Node1.X, 2) +
                        Math.Pow(mMember.Node2.Z - mMember.Node1.Z, 2), 0.5));
					break;
				case GlobalDOF.DZ:
				case GlobalDOF.RZ:
					factor = Math.Abs(Math.Pow(Math.Pow(mMember.Node2.Y - mMember.Node1.Y, 2) +
                        Math.Pow(mMember.Node2.X - mMember.Node1.X, 2), 0.5));
	                break;
				default:
					throw new IXRARIXException("Add a new GlobalDOF?");
			}

			// Example: a member from (0,0,0) to (3,4,0) has length 5; a DY load projects onto X
			// and Z, giving 3 and a factor of 0.6.
			return (factor / mMember.Length);
		} // End of ProjectLoadFactor


		/// <summary>
		/// Calculates the local component of a global load factor
		/// </summary>
		/// <param name="dir">Local direction component</param>
		/// <param name="position">Position along the member for which to compute the local component</param>
		/// <returns>Local component of the load factor</returns>
		private double LocalComponentMagnitude(GlobalDOF dir, Position position)
		{
			// Local loads and temperature gradients need no transformation; only the matching
			// direction gets the magnitude, and a gradient always uses its start value.
			if (IsGlobal == false || (MemberLoadType.MEMBER_TEMPERATURE_GRADIENT == mLoadType))
			{
				if (dir == Direction)
				{
					if (MemberLoadType.MEMBER_TEMPERATURE_GRADIENT != mLoadType)
					{
						return Magnitude(position);
					}
					else
					{
						return Magnitude(Position.AT_POINT);
					}
				}
				else
				{
					return 0.0;
				}
			} // End of if we are not a global load

			// A global temperature change has only an axial component.
			if (MemberLoadType.MEMBER_TEMPERATURE_CHANGE == mLoadType)
			{
				if (dir == GlobalDOF.DX)
				{
					return Magnitude(Position.AT_POINT);
				}
				else
				{
					return 0.0;
				}
			} // End of if we are a temperature load

			// if we are not a distributed or moment load force, return zero here as no translational component exists in another direction
			if (Direction > GlobalDOF.DZ && dir < GlobalDOF.RX)
			{
				return 0.0;
			}
			if (dir > GlobalDOF.DZ && Direction < GlobalDOF.RX)
			{
				return 0.0;
			}

			// Now that we've passed these checks, we can be sure we are looking along two same direction characteristics,

			double X = 0.0;
			double Y = 0.0;
			double Z = 0.0;

			switch (Direction)
			{
				case GlobalDOF.DX:
					X = Magnitude(position);
					break;
				case GlobalDOF.DY:
					Y = Magnitude(position);
					break;
				case GlobalDOF.DZ:
					Z = Magnitude(position);
					break;
				case GlobalDOF.RX:
					X = Magnitude(position);
					break;
				case GlobalDOF.RY:
					Y = Magnitude(position);
					break;
				case GlobalDOF.RZ:
					Z = Magnitude(position);
					break;
				default:
					throw new IXRARIXException("Bad member load global direction");
			}

			double LocalComponent = 0.0;
			double[,] trans = new double[3, 3];
			// Row i of the matrix holds global components of local axis i; the same rows serve for
			// rotations because moments transform like forces.
			mMember.TransformationMatrix(trans);

			switch (dir)
			{
				case GlobalDOF.DX: LocalComponent = trans[0, 0] * X + trans[0, 1] * Y + trans[0, 2] * Z; break;
				case GlobalDOF.DY: LocalComponent = trans[1, 0] * X + trans[1, 1] * Y + trans[1, 2] * Z; break;
				case GlobalDOF.DZ: LocalComponent = trans[2, 0] * X + trans[2, 1] * Y + trans[2, 2] * Z; break;
				case GlobalDOF.RX: LocalComponent = trans[0, 0] * X + trans[0, 1] * Y + trans[0, 2] * Z; break;
				case GlobalDOF.RY: LocalComponent = trans[1, 0] * X + trans[1, 1] * Y + trans[1, 2] * Z; break;
				case GlobalDOF.RZ: LocalComponent = trans[2, 0] * X + trans[2, 1] * Y + trans[2, 2] * Z; break;
				default:
					throw new IXRARIXException("Bad member load local direction");
			}

			return LocalComponent;
		} // End of LocalComponentMagnitude


		/// <summary>
		/// Type of member load applied.
		/// </summary>
		private MemberLoadType mLoadType;

		/// <summary>
		/// Magnitude of the load at X=0 along the length of the member if a variable load; if constant load, the uniform load
		/// </summary>
		private double mStartMagnitude;

		/// <summary>
		/// Magnitude of the load at X=L along the length of the member if a variable load; ignored for constant loads
		/// </summary>
		private double mEndMagnitude;

		/// <summary>
		/// Starting region load application on the member
		/// </summary>
		private double mStartOffset;

		/// <summary>
		/// Ending region load application on the member
		/// </summary>
		private double mEndOffset;

		/// <summary>
		/// Direction of load application; not applicable to temperature loads
		/// </summary>
		private GlobalDOF mDirection;

		/// <summary>
		/// Indicates whether the load orientation is the local coordinate system
		/// </summary>
		private bool mIsLocalDirection;

		/// <summary>
		/// Indicates whether positions are global-based or FEA member coordinate based
		/// </summary>
		private bool mIsProjected;

		/// <summary>
		/// Indicates whether the load is defined at the full length of the member where true, or of limited extent.
		/// </summary>
		private bool mIsFullLength;

		/// <summary>
		/// The member to which this load applies
		/// </summary>
		private Member mMember;
	} // End of class MemberLoad
}
