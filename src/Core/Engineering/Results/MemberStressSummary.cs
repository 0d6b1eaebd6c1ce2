/*
 * Envelopes eleven member stress components from member results: axial Fa, four bending values,
 * four combined values, and the Fcmax and Fcmin extremes. Unlike the other member summaries, it
 * has no constructor that takes ready-made ranges. It is built from results, copied, or merged
 * from several summaries with a slot count of 11. Two extra getters derive a combined bending
 * range on demand instead of storing it.
 */
using System.Collections.Generic;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;

namespace IXRARIX.Core.Engineering.Results
{
	public class MemberStressSummary : ResultSummary
	{
		public MemberStressSummary(
			IEnumerable<IMemberResult> results,
			System.Func<IMemberResult, string> getID
		) : base( 11 )
		{
			Debugging.AssertObject( results, "result sent to MemberStressSummary" );
			Debugging.AssertObject( getID, "getID sent to MemberStressSummary" );

			// Slots 1 to 4 hold bending ranges, slots 5 to 8 combined ranges, and slots 9 and 10
			// the max and min. Each is enveloped over all members independently, with getID
			// tagging each member's range.
			mResults[0] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fa, getID( r ) ) ) );
			mResults[1] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fbpz, getID( r ) ) ) );
			mResults[2] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fbmz, getID( r ) ) ) );
			mResults[3] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fbpy, getID( r ) ) ) );
			mResults[4] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fbmy, getID( r ) ) ) );

			mResults[5] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcpzpy, getID( r ) ) ) );
			mResults[6] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcpzmy, getID( r ) ) ) );
			mResults[7] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcmzpy, getID( r ) ) ) );
			mResults[8] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcmzmy, getID( r ) ) ) );

			mResults[9] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcmax, getID( r ) ) ) );
			mResults[10] = ResultRange.Envelope( results.SelectResult( r => r.GetRange( MemberStress.Fcmin, getID( r ) ) ) );
		}

		public MemberStressSummary(
			MemberStressSummary toCopy
		) : base( toCopy )
		{
		}

		public MemberStressSummary(
			IEnumerable<MemberStressSummary> sums
		) : base( sums, 11 )
		{
		}


		public ResultRange Fa { get { return this.mResults[0]; } }
		public ResultRange Fbpz { get { return this.mResults[1]; } }
		public ResultRange Fbmz { get { return this.mResults[2]; } }
		public ResultRange Fbpy { get { return this.mResults[3]; } }
		public ResultRange Fbmy { get { return this.mResults[4]; } }

		public ResultRange Fcpzpy { get { return this.mResults[5]; } }
		public ResultRange Fcpzmy { get { return this.mResults[6]; } }
		public ResultRange Fcmzpy { get { return this.mResults[7]; } }
		public ResultRange Fcmzmy { get { return this.mResults[8]; } }
		public ResultRange Fcmax { get { return this.mResults[9]; } }
		public ResultRange Fcmin { get { return this.mResults[10]; } }

		/// <summary>
		/// Neither getter is stored. Each call to Fby envelopes slot 2 with slot 1, and Fbz
		/// likewise envelopes slot 4 with slot 3, so both always reflect what those stored slots
		/// currently hold.
		/// </summary>
		public ResultRange Fby { get { return Fbmz.Envelope( Fbpz ); } }
		public ResultRange Fbz { get { return Fbmy.Envelope( Fbpy ); } }
	}
}
