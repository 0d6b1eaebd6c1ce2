using System;
using System.Collections.Generic;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    public class NodeReactionSummary : ResultSummary
    {
        public NodeReactionSummary(ResultRange fx, ResultRange fy, ResultRange fz, ResultRange mx, ResultRange my, ResultRange mz)
        	: base(6)
        {
        	#if DEBUG
        	Debugging.AssertObject (fx, "fx not sent to NodeReactionSummary");
        	Debugging.AssertObject (fy, "fy not sent to NodeReactionSummary");
        	Debugging.AssertObject (fz, "fz not sent to NodeReactionSummary");
        	Debugging.AssertObject (mx, "mx not sent to NodeReactionSummary");
        	Debugging.AssertObject (my, "my not sent to NodeReactionSummary");
        	Debugging.AssertObject (mz, "mz not sent to NodeReactionSummary");
        	#endif
            mResults[0] = fx;
            mResults[1] = fy;
            mResults[2] = fz;
            mResults[3] = mx;
            mResults[4] = my;
            mResults[5] = mz;
        }

        public NodeReactionSummary(double fx, double fy, double fz, double mx, double my, double mz, string id)
            : base(6)
        {
            ResultRange rfx = new ResultRange(fx, ETUnit.FORCE_UNIT, id);
            ResultRange rfy = new ResultRange(fy, ETUnit.FORCE_UNIT, id);
            ResultRange rfz = new ResultRange(fz, ETUnit.FORCE_UNIT, id);
            ResultRange rmx = new ResultRange(mx, ETUnit.MOMENT_UNIT, id);
            ResultRange rmy = new ResultRange(my, ETUnit.MOMENT_UNIT, id);
            ResultRange rmz = new ResultRange(mz, ETUnit.MOMENT_UNIT, id);
            mResults[0] = rfx;
            mResults[1] = rfy;
            mResults[2] = rfz;
            mResults[3] = rmx;
            mResults[4] = rmy;
            mResults[5] = rmz;
        }

        public NodeReactionSummary(NodeReactionSummary toCopy)
        	: base(toCopy)
        {}

        public NodeReactionSummary(IEnumerable<NodeReactionSummary> sums)
        	: base(sums, 6)
        {}

        public NodeReactionSummary(IEnumerable<INodeResult> results, Func<INodeResult, string> getID)
        	: base(6)
        {
        	var all_fx = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.DX), ETUnit.FORCE_UNIT, getID(r)));
        	var all_fy = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.DY), ETUnit.FORCE_UNIT, getID(r)));
        	var all_fz = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.DZ), ETUnit.FORCE_UNIT, getID(r)));
        	var all_mx = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.RX), ETUnit.MOMENT_UNIT, getID(r)));
        	var all_my = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.RY), ETUnit.MOMENT_UNIT, getID(r)));
        	var all_mz = results.SelectResult ((r) => new ResultRange(r.Reaction(GlobalDOF.RZ), ETUnit.MOMENT_UNIT, getID(r)));

        	mResults[0] = ResultRange.Envelope(all_fx);
        	mResults[1] = ResultRange.Envelope(all_fy);
        	mResults[2] = ResultRange.Envelope(all_fz);
        	mResults[3] = ResultRange.Envelope(all_mx);
        	mResults[4] = ResultRange.Envelope(all_my);
        	mResults[5] = ResultRange.Envelope(all_mz);
        }

        public ResultRange FX { get { return mResults[0]; } }
        public ResultRange FY { get { return mResults[1]; } }
        public ResultRange FZ { get { return mResults[2]; } }
        public ResultRange MX { get { return mResults[3]; } }
        public ResultRange MY { get { return mResults[4]; } }
        public ResultRange MZ { get { return mResults[5]; } }
    }
}
