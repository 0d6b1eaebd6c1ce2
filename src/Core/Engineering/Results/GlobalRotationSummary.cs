/*
 * Builds a three-component summary of global rotations RX, RY and RZ as ResultRange values in
 * angle units, kept in slots 0 to 2 of the base's mResults array. The ranges can be passed in
 * directly, enveloped from a set of node results, built from three plain angles, copied, or merged
 * from several existing summaries through the base.
 */
namespace IXRARIX.Core.Engineering.Results {
   using System.Collections.Generic;
	using Utility;
	public class GlobalRotationSummary : ResultSummary {
		public GlobalRotationSummary(
			ResultRange rx,
			ResultRange ry,
			ResultRange rz
			) :
		base(3) {
			Debugging.AssertObject(rx, "rx sent to GlobalRotationSummary");
			Debugging.AssertObject(ry, "ry sent to GlobalRotationSummary");
			Debugging.AssertObject(rz, "rz sent to GlobalRotationSummary");

			mResults[0] = rx;
			mResults[1] = ry;
			mResults[2] = rz;
		}

		public GlobalRotationSummary(
			IEnumerable<INodeResult> results
			) :
		base(3) {
			Debugging.AssertObject(results, "results sent to GlobalRotationSummary");

			// Each node yields one angle-unit range per axis, tagged with its NodeName. The three
			// sequences are then enveloped separately, so each axis keeps its own extreme.
			var r = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.RX), Units.ETUnit.ANGLE_UNIT, d.NodeName));
			var e = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.RY), Units.ETUnit.ANGLE_UNIT, d.NodeName));
			var f = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.RZ), Units.ETUnit.ANGLE_UNIT, d.NodeName));


			mResults[0] = ResultRange.Envelope(r);
			mResults[1] = ResultRange.Envelope(e);
			mResults[2] = ResultRange.Envelope(f);
		}

		/// <param name="rx">angle</param>
		/// <param name="ry">angle</param>
		/// <param name="rz">angle</param>
		public GlobalRotationSummary(double rx, double ry, double rz, string id) : base(3) {
			// All three ranges get the same id.
			var r = new ResultRange(rx, Units.ETUnit.ANGLE_UNIT, id);
			var e = new ResultRange(ry, Units.ETUnit.ANGLE_UNIT, id);
			var f = new ResultRange(rz, Units.ETUnit.ANGLE_UNIT, id);

			mResults[0] = r;
			mResults[1] = e;
			mResults[2] = f;
		}
		public GlobalRotationSummary(
			GlobalRotationSummary toCopy) :
		base(toCopy) {
		}

		public GlobalRotationSummary(
			IEnumerable<GlobalRotationSummary> sums) :
		base(sums, 3) {
		}

		/// <summary>
		/// The slot order 0 RX, 1 RY, 2 RZ must match the order the constructors above fill
		/// mResults in.
		/// </summary>
		public ResultRange RX { get { return mResults[0]; } }
		public ResultRange RY { get { return mResults[1]; } }
		public ResultRange RZ { get { return mResults[2]; } }
	}
}
