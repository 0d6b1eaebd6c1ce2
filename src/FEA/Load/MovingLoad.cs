using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Load
{
	/// <summary>
	/// A truck that applies loads along a path across the model
	/// </summary>
	/// <remarks>
	/// Defines a group of axle loads that stay in a prescribed spatial relationship to one another.
	/// These axle loads apply to members and plates.  If a plate, for loading it is assumed to be
	/// continuous and have no supports or internal bodies:  think of a Bridge deck, for example. The
	/// axle load magnitude is the current intensity of the load in the plate.  It is assumed that the
	/// axle load acts on a quanity commensurate with its local X-direction.
	/// </remarks>
	public class MovingLoad : FEAData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">Moving load id</param>
		/// <param name="m">Member to which the load applies</param>
		/// <param name="direction">Direction in which the load acts</param>
		/// <param name="isReversible">Indicates whether the load may be applied in the negative global X direciton in addition to the positive</param>
		/// <param name="truck">Truck definition</param>
		/// <remarks><paramref name="direction"/> only applies to member-based moving loads.  A MovingLoad on a plate effectively sets its own direction;
		/// this is equivalent to specifying the pressure load's direction according to relevant codes.</remarks>
		public MovingLoad(string id, Member m, GlobalDOF direction, bool isReversible, FEATruck truck) : base(id)
		{
			// Both checks are debug assertions; the member and truck are stored regardless of the
			// outcome.
			Debugging.AssertCondition(m != null, "member does not exist");
			Debugging.AssertCondition(truck != null, "truck does not exist");

			mMember = m;
			mTruck = truck;
			mDirection = direction;
			mIsReversible = isReversible;
		} // End of MovingLoad constructor


		/// <summary>
		/// Mermber to which the load applies
		/// </summary>
		public Member Member { get { return mMember; } }


		/// <summary>
		/// Truck definition
		/// </summary>
		public FEATruck Truck { get { return mTruck; } }


		/// <summary>
		/// Indicates whether the truck definition has a uniform load component to it
		/// </summary>
		public bool HasUniformLoad { get { return !mTruck.UniformLoad.IsZero(); } }

		/// <summary>
		/// The uniform load component of the truck definition.  
		/// </summary>
		public double UniformLoad { get { return mTruck.UniformLoad; } }

		/// <summary>
		/// Indicates whether the load may act in the negative X-direction in addition to the positive X
		/// </summary>
		/// <remarks>
		/// This will result in the creation of two load cases for this load in the generation of moving load cases.
		/// This property has meaning for member-based moving loads only; it is ignored in plate applications. 
		/// </remarks>
		public bool IsReversible { get { return mIsReversible; } }

		private FEATruck mTruck;
		private Member mMember;
		private GlobalDOF mDirection;
		private bool mIsReversible;

    } // End of class MovingLoad
}
