using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	public class PlateGlobalForceSummary
		: ResultSummary
	{
		public PlateGlobalForceSummary (ResultRange momentX, ResultRange momentY, ResultRange momentZ, ResultRange momentXY, 
			ResultRange shearX, ResultRange shearY, ResultRange shearZ) 
			: base(7)
		{
			#if DEBUG
			Debugging.AssertObject(momentX, "momentX sent to PlateGlobalForceSummary");
			Debugging.AssertObject(momentY, "momentY sent to PlateGlobalForceSummary");
			Debugging.AssertObject(momentZ, "momentZ sent to PlateGlobalForceSummary");
			Debugging.AssertObject(momentXY, "momentXY sent to PlateGlobalForceSummary");
			Debugging.AssertObject(shearX, "shearX sent to PlateGlobalForceSummary");
			Debugging.AssertObject(shearY, "shearY sent to PlateGlobalForceSummary");
			Debugging.AssertObject(shearZ, "shearZ sent to PlateGlobalForceSummary");
			#endif

			mResults [0] = momentX;
			mResults [1] = momentY;
			mResults [2] = momentZ;
			mResults [3] = momentXY;
			mResults [4] = shearX;
			mResults [5] = shearY;
			mResults [6] = shearZ;
		}

		public PlateGlobalForceSummary(PlateGlobalForceSummary toCopy)
			:base(toCopy)
		{}

		public PlateGlobalForceSummary(IEnumerable<PlateGlobalForceSummary> sums)
			:base (sums, 7)
		{}

		public PlateGlobalForceSummary(IEnumerable<IPlateResult> results, Func<IPlateResult, string> getID)
			:base(7)
		{
			#if DEBUG
			Debugging.AssertObject(results, "results sent to PlateGlobalForceSummary");
			Debugging.AssertObject(getID, "getID sent to PlateGlobalForceSummary");
			#endif

			var all_localx = results.Select(r => r.GetRange (PlateGlobalForce.MomentX, getID (r)));
			var all_localy = results.Select(r => r.GetRange (PlateGlobalForce.MomentY, getID (r)));
			var all_localz = results.Select(r => r.GetRange (PlateGlobalForce.MomentZ, getID (r)));
			var all_localxy = results.Select(r => r.GetRange (PlateGlobalForce.MomentXY, getID (r)));
			var all_sxz = results.Select(r => r.GetRange (PlateGlobalForce.ShearX, getID (r)));
			var all_syz = results.Select(r => r.GetRange (PlateGlobalForce.ShearY, getID (r)));
			var all_szz = results.Select(r => r.GetRange (PlateGlobalForce.ShearZ, getID (r)));

			mResults [0] = ResultRange.Envelope (all_localx);
			mResults [1] = ResultRange.Envelope (all_localy);
			mResults [2] = ResultRange.Envelope (all_localz);
			mResults [3] = ResultRange.Envelope (all_localxy);
			mResults [4] = ResultRange.Envelope (all_sxz);
			mResults [5] = ResultRange.Envelope (all_syz);
			mResults [6] = ResultRange.Envelope (all_szz);
		}

		public ResultRange MomentX { get { return mResults [0]; } }
		public ResultRange MomentY { get { return mResults [1]; } }
		public ResultRange MomentZ { get { return mResults [2]; } }
		public ResultRange MomentXY { get { return mResults [3]; } }
		public ResultRange ShearX { get { return mResults [4]; } }
		public ResultRange ShearY { get { return mResults [5]; } }
		public ResultRange ShearZ { get { return mResults [6]; } }
	}
}
