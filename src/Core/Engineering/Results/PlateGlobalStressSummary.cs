using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    public class PlateGlobalStressSummary
        : ResultSummary
    {
        public PlateGlobalStressSummary(ResultRange sigmaX, ResultRange sigmaY, ResultRange sigmaZ, ResultRange tauXY, 
										ResultRange tauYZ, ResultRange tauZX) : base(6)
        {
            #if DEBUG
            Debugging.AssertObject(sigmaX, "sigmaX sent to PlateGlobalStressSummary");
            Debugging.AssertObject(sigmaY, "sigmaY sent to PlateGlobalStressSummary");
            Debugging.AssertObject(sigmaZ, "sigmaZ sent to PlateGlobalStressSummary");
            Debugging.AssertObject(tauXY, "tauXY sent to PlateGlobalStressSummary");
            Debugging.AssertObject(tauYZ, "tauYZ sent to PlateGlobalStressSummary");
            Debugging.AssertObject(tauZX, "tauZX sent to PlateGlobalStressSummary");
            #endif

			mResults[0] = sigmaX;
			mResults[1] = sigmaY;
			mResults[2] = sigmaZ;
			mResults[3] = tauXY;
			mResults[4] = tauYZ;
			mResults[5] = tauZX;
        }

		public PlateGlobalStressSummary(PlateGlobalStressSummary toCopy)
			:base(toCopy)
		{}

		public PlateGlobalStressSummary(IEnumerable<PlateGlobalStressSummary> sums)
			:base(sums, 6)
		{}

		public PlateGlobalStressSummary(IEnumerable<IPlateResult> results, PlatePlane plane, Func<IPlateResult, string> getID)
			:base(6)
		{
			#if DEBUG
			Debugging.AssertObject(results, "results sent to PlateGlobalStressSummary");
			Debugging.AssertObject(getID, "getID sent to PlateGlobalStressSummary");
			#endif

			var all_sx = results.Select(r => r.GetRange(PlateGlobalStress.SigmaX, plane, getID(r)));
			var all_sy = results.Select(r => r.GetRange(PlateGlobalStress.SigmaY, plane, getID(r)));
			var all_sz = results.Select(r => r.GetRange(PlateGlobalStress.SigmaZ, plane, getID(r)));
			var all_txy = results.Select(r => r.GetRange(PlateGlobalStress.TauXY, plane, getID(r)));
			var all_tyz = results.Select(r => r.GetRange(PlateGlobalStress.TauYZ, plane, getID(r)));
			var all_tzx = results.Select(r => r.GetRange(PlateGlobalStress.TauZX, plane, getID(r)));

			mResults[0] = ResultRange.Envelope(all_sx);
			mResults[1] = ResultRange.Envelope(all_sy);
			mResults[2] = ResultRange.Envelope(all_sz);
			mResults[3] = ResultRange.Envelope(all_txy);
			mResults[4] = ResultRange.Envelope(all_tyz);
			mResults[5] = ResultRange.Envelope(all_tzx);
		}

        public ResultRange Sigma_X { get { return mResults[0]; } }
        public ResultRange Sigma_Y { get { return mResults[1]; } }
        public ResultRange Sigma_Z { get { return mResults[2]; } }
        public ResultRange Tau_XY { get { return mResults[3]; } }
        public ResultRange Tau_YZ { get { return mResults[4]; } }
        public ResultRange Tau_ZX { get { return mResults[5]; } }
    }
}
