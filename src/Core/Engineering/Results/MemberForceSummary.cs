/*
 * Holds six member force ranges in slots 0 to 5 of the base's mResults: axial Fx, shears Vy and
 * Vz, and moments Mx, My and Mz. They can be passed in directly, copied, or merged from several
 * summaries with a slot count of 6. They can also be enveloped component by component from member
 * results, with each member's range tagged by the string getID returns for it.
 */
namespace IXRARIX.Core.Engineering.Results {
	using System.Collections.Generic;
	using Utility;


	public class MemberForceSummary : ResultSummary {
		public MemberForceSummary(
			ResultRange fx,
			ResultRange vy,
			ResultRange vz,
			ResultRange mx,
			ResultRange my,
			ResultRange mz
			) : base(6) {
			Debugging.AssertObject(fx, "fx not sent to MemberForceSummary");
			Debugging.AssertObject(vy, "vy not sent to MemberForceSummary");
			Debugging.AssertObject(vz, "vz not sent to MemberForceSummary");
			Debugging.AssertObject(mx, "mx not sent to MemberForceSummary");
			Debugging.AssertObject(my, "my not sent to MemberForceSummary");
			Debugging.AssertObject(mz, "mz not sent to MemberForceSummary");

			// The getters below read the slots in this same order.
			mResults[0] = fx;
			mResults[1] = vy;
			mResults[2] = vz;
			mResults[3] = mx;
			mResults[4] = my;
			mResults[5] = mz;
		}

		public MemberForceSummary(
			MemberForceSummary toCopy) :
		base(toCopy) {
		}

		public MemberForceSummary(
			IEnumerable<MemberForceSummary> sums) :
		base(sums, 6) {
		}

		public MemberForceSummary(
			IEnumerable<IMemberResult> forces,
			System.Func<IMemberResult, string> getID
			) : base(6) {
			Debugging.AssertObject(forces, "forces sent to MemberForceSummary");
			Debugging.AssertObject(getID, "forces sent to MemberForceSummary");

			// One range is read per member for each force component. Because each sequence is
			// enveloped separately, the six extremes can come from different members.
			var Fx = forces.SelectResult(f => f.GetRange(MemberForce.Fx, getID(f)));
			var Vy = forces.SelectResult(f => f.GetRange(MemberForce.Vy, getID(f)));
			var Vz = forces.SelectResult(f => f.GetRange(MemberForce.Vz, getID(f)));
			var Mx = forces.SelectResult(f => f.GetRange(MemberForce.Mx, getID(f)));
			var My = forces.SelectResult(f => f.GetRange(MemberForce.My, getID(f)));
			var Mz = forces.SelectResult(f => f.GetRange(MemberForce.Mz, getID(f)));

			mResults[0] = ResultRange.Envelope(Fx);
			mResults[1] = ResultRange.Envelope(Vy);
			mResults[2] = ResultRange.Envelope(Vz);
			mResults[3] = ResultRange.Envelope(Mx);
			mResults[4] = ResultRange.Envelope(My);
			mResults[5] = ResultRange.Envelope(Mz);
		}

		/// <summary>
		/// Axial Load
		/// </summary>
		public ResultRange Fx { get { return mResults[0]; } }
		/// <summary>
		/// These indices must stay in the order the constructors fill, Fx through Mz.
		/// </summary>
		public ResultRange Vy { get { return mResults[1]; } }
		public ResultRange Vz { get { return mResults[2]; } }
		public ResultRange Mx { get { return mResults[3]; } }
		public ResultRange My { get { return mResults[4]; } }
		public ResultRange Mz { get { return mResults[5]; } }
	}
}
