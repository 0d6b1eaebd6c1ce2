using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    public class PlateLocalForceSummary
		: ResultSummary
    {
        public PlateLocalForceSummary(ResultRange moment_x, ResultRange moment_y, ResultRange moment_xy,
				ResultRange shear_x, ResultRange shear_y)
            : base(5)
        {
            #if DEBUG
			Debugging.AssertObject(moment_x, "momentX sent to PlateLocalForceSummary");
			Debugging.AssertObject(moment_y, "momentY sent to PlateLocalForceSummary");
			Debugging.AssertObject(moment_xy, "momentXY sent to PlateLocalForceSummary");
			Debugging.AssertObject(shear_x, "shearX sent to PlateLocalForceSummary");
			Debugging.AssertObject(shear_y, "shearY sent to PlateLocalForceSummary");
            #endif

            mResults[0] = moment_x;
            mResults[1] = moment_y;
            mResults[2] = moment_xy;
            mResults[3] = shear_x;
            mResults[4] = shear_y;
        }

		public PlateLocalForceSummary(PlateLocalForceSummary toCopy)
			: base(toCopy)
		{}

		public PlateLocalForceSummary(IEnumerable<PlateLocalForceSummary> sums)
			: base(sums, 5)
		{}

		public PlateLocalForceSummary(IEnumerable<IPlateResult> results, Func<IPlateResult, string> getID)
			:base(5)
		{
			#if DEBUG
			Debugging.AssertObject(results, "results sent to PlateLocalForceSummary");
			Debugging.AssertObject(getID, "getID sent to PlateLocalForceSummary");
			#endif

            var all_momentx = results.Select(r => r.GetRange(PlateLocalForce.MomentX, getID(r)));
            var all_momenty = results.Select(r => r.GetRange(PlateLocalForce.MomentY, getID(r)));
            var all_momentxy = results.Select(r => r.GetRange(PlateLocalForce.MomentXY, getID(r)));
            var all_shearx = results.Select(r => r.GetRange(PlateLocalForce.ShearX, getID(r)));
            var all_sheary = results.Select(r => r.GetRange(PlateLocalForce.ShearY, getID(r)));

			mResults[0] = ResultRange.Envelope(all_momentx);
			mResults[1] = ResultRange.Envelope(all_momenty);
			mResults[2] = ResultRange.Envelope(all_momentxy);
			mResults[3] = ResultRange.Envelope(all_shearx);
			mResults[4] = ResultRange.Envelope(all_sheary);
		}

        public ResultRange Moment_x { get { return mResults[0]; } }
        public ResultRange Moment_y { get { return mResults[1]; } }
        public ResultRange Moment_xy { get { return mResults[2]; } }
        public ResultRange Shear_x { get { return mResults[3]; } }
        public ResultRange Shear_y { get { return mResults[4]; } }
    }
}
