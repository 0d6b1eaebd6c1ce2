/*
 * Collects eight member displacement ranges: local Dx, Dy and Dz in slots 0 to 2, drift in Y and Z
 * in slots 3 and 4, and global X, Y and Z in slots 5 to 7. The ranges can be passed in ready-made
 * or copied. They can also be merged from several summaries by the base with a count of 8, or
 * enveloped from member results, where getID supplies the tag for each member's range. The getters
 * at the end read the same slot indices, so any change to the order must be made in the
 * constructors and the getters together.
 */
namespace IXRARIX.Core.Engineering.Results {
	using System.Collections.Generic;
	using Utility;
	public class MemberDisplacementSummary : ResultSummary {
		/// <param name="dx">m</param>
		/// <param name="dy">m</param>
		/// <param name="dz">m</param>
		/// <param name="driftY">mm/m</param>
		/// <param name="driftZ">mm/m</param>
		/// <param name="dX">m</param>
		/// <param name="dY">m</param>
		/// <param name="dZ">m</param>
		public MemberDisplacementSummary(
			ResultRange dx,
			ResultRange dy,
			ResultRange dz,
			ResultRange driftY,
			ResultRange driftZ,
			ResultRange dX,
			ResultRange dY,
			ResultRange dZ
			) :
		base(8) {
			// Each range is asserted before it is stored, and the slot it lands in is the one the
			// getters read back.
			Debugging.AssertObject(dx, "dx sent to MemberDisplacementSummary");
			Debugging.AssertObject(dy, "dx sent to MemberDisplacementSummary");
			Debugging.AssertObject(dz, "dx sent to MemberDisplacementSummary");
			Debugging.AssertObject(driftY, "driftY sent to MemberDisplacementSummary");
			Debugging.AssertObject(driftZ, "driftZ sent to MemberDisplacementSummary");
			Debugging.AssertObject(dX, "dX sent to MemberDisplacementSummary");
			Debugging.AssertObject(dY, "dY sent to MemberDisplacementSummary");
			Debugging.AssertObject(dZ, "dZ sent to MemberDisplacementSummary");

			mResults[0] = dx;
			mResults[1] = dy;
			mResults[2] = dz;
			mResults[3] = driftY;
			mResults[4] = driftZ;
			mResults[5] = dX;
			mResults[6] = dY;
			mResults[7] = dZ;
		}

		public MemberDisplacementSummary(
			MemberDisplacementSummary toCopy) :
		base(toCopy) {
		}

		public MemberDisplacementSummary(
			IEnumerable<MemberDisplacementSummary> sums) :
		base(sums, 8) {
		}

		public MemberDisplacementSummary(
			IEnumerable<IMemberResult> results,
			System.Func<IMemberResult, string> getID
			) : base(8) {
			Debugging.AssertObject(results, "results sent to MemberDisplacementSummary");

			var Dx = results.SelectResult(s => s.GetRange(MemberDisplacement.Dx, getID(s)));
			var Dy = results.SelectResult(s => s.GetRange(MemberDisplacement.Dy, getID(s)));
			var Dz = results.SelectResult(s => s.GetRange(MemberDisplacement.Dz, getID(s)));
			// Drift is not read through GetRange. It is computed for each member by DriftDy and
			// DriftDz and wrapped in the small length unit. Here a null id from getID falls back
			// to the member name, while the other six components pass getID's result unchanged.
			var driftDy = results.SelectResult(s => new ResultRange(s.DriftDy(), Units.ETUnit.LENGTH_SMALL_UNIT, getID(s) ?? s.MemberName));
			var driftDz = results.SelectResult(s => new ResultRange(s.DriftDz(), Units.ETUnit.LENGTH_SMALL_UNIT, getID(s) ?? s.MemberName));
			var GX = results.SelectResult(s => s.GetRange(MemberDisplacement.GlobalDX, getID(s)));
			var GY = results.SelectResult(s => s.GetRange(MemberDisplacement.GlobalDY, getID(s)));
			var GZ = results.SelectResult(s => s.GetRange(MemberDisplacement.GlobalDZ, getID(s)));


			// Each component is enveloped on its own, so the extremes of different components may
			// come from different members.
			mResults[0] = ResultRange.Envelope(Dx);
			mResults[1] = ResultRange.Envelope(Dy);
			mResults[2] = ResultRange.Envelope(Dz);
			mResults[3] = ResultRange.Envelope(driftDy);
			mResults[4] = ResultRange.Envelope(driftDz);
			mResults[5] = ResultRange.Envelope(GX);
			mResults[6] = ResultRange.Envelope(GY);
			mResults[7] = ResultRange.Envelope(GZ);
		}

		public ResultRange Dx { get { return mResults[0]; } }
		public ResultRange Dy { get { return mResults[1]; } }
		public ResultRange Dz { get { return mResults[2]; } }
		public ResultRange DriftDy { get { return mResults[3]; } }
		public ResultRange DriftDz { get { return mResults[4]; } }
		public ResultRange GlobalX { get { return mResults[5]; } }
		public ResultRange GlobalY { get { return mResults[6]; } }
		public ResultRange GlobalZ { get { return mResults[7]; } }
	}
}
