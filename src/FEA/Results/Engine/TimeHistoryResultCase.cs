/*
 * Holds one time-history load case's results at a single time, adding per-node dynamic results
 * kept in a dictionary to what the base ResultCase stores. MakeDynamicResult creates a node's
 * dynamic result on demand or returns the existing one, SetResult replaces it outright, and
 * DynamicResult only looks it up. The case reports itself as a TimeStep with no geometric
 * stiffness, and its name and CaseWhen both come from a TimeHistoryWhen built from the load case
 * ID and time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Results.Engine
{
    public class TimeHistoryResultCase : ResultCase
    {
        /// <summary>
        /// There is at most one dynamic result per node, because SetResult overwrites an entry and
        /// MakeDynamicResult reuses one.
        /// </summary>
        private readonly Dictionary<Node, DynamicNodalResult> mDynamicNodalResults;
        private readonly bool mHasNonlinearElements;
        private readonly TimeHistoryWhen mWhen;

        public TimeHistoryResultCase(TimeHistoryLoadCase lc, double time)
            : base(lc, lc.theModel)
        {
            mDynamicNodalResults = new Dictionary<Node, DynamicNodalResult>();
            mHasNonlinearElements = lc.theModel.HaveNonlinearElements;
            mWhen = new TimeHistoryWhen(lc.ProductID, time);
        }

        public DynamicNodalResult DynamicResult(Node n)
        {
            return mDynamicNodalResults.TryGetExpression(n);
        }

        /// <summary>
        /// replaces a result in the case
        /// </summary>
        public void SetResult(DynamicNodalResult result)
        {
            Debugging.AssertCondition(result != null, "result does not exist");
            // The result is keyed by its own Node, so a second result for the same node replaces
            // the first without error.
            mDynamicNodalResults[result.Node] = result;
        }

        public DynamicNodalResult MakeDynamicResult(Node n)
        {
            Debugging.AssertCondition(n != null, "node does not exist");

            // The existing entry is returned because Dictionary.Add would throw on a duplicate
            // key.
            if (mDynamicNodalResults.Keys.Contains(n))
                return mDynamicNodalResults[n];
            
            DynamicNodalResult result = new DynamicNodalResult( n );
            mDynamicNodalResults.Add( n, result );            
            return result;
        }

        public double Time
        {
            get
            {
                return mWhen.Time;
            }
        }

        public override bool IncludesGeometricK
        {
            get
            {
                // A time step never raises the geometric-stiffness flag that an envelope's Update
                // ORs in.
                return false;
            }
        }

        public override bool HasNonlinearElements
        {
            get { return mHasNonlinearElements; }
        }

        public override ResultCaseType ResultsType
        {
            // TimeStep makes EnvelopeResultCase.Superimpose add this case to both extremes with
            // the same factor.
            get { return ResultCaseType.TimeStep; }
        }

        public override string FullName
        {
            get
            {
                return mWhen.ToString();
            }
        }

        public override IWhen CaseWhen
        {
            get { return mWhen; }
        }
    }
}
