/*
 * Bundles the read-only model, load manager and criteria that a model check works on, plus an
 * optional sequence of result cases. All three core inputs are asserted non-null. The shorter
 * constructor leaves results null, and the longer one chains to it and then requires and stores a
 * results sequence, so a null Results means no results were supplied.
 */
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

using System.Collections.Generic;

using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data
{
    internal class ModelCheckInput
    {
        internal IReadonlyModel Model { get { return this.mModel; } }
        internal IReadonlyLoadManager LoadManager { get { return this.mLoadManager; } }
        internal VACriteria Criteria { get { return this.mCriteria; } }
        internal IEnumerable<ResultCase> Results { get { return this.mResults; } }

        internal ModelCheckInput(IReadonlyModel model, IReadonlyLoadManager manager, VACriteria criteria)
        {
            Debugging.AssertObject(model, "model sent to ModelCheckInput");
            Debugging.AssertObject(manager, "load manager sent to ModelCheckInput");
            Debugging.AssertObject(criteria, "criteria sent to ModelCheckInput");

            this.mModel = model;
            this.mLoadManager = manager;
            this.mCriteria = criteria;
            // A null value here is how later code can tell that the check was created without
            // results.
            this.mResults = null;
        }

        internal ModelCheckInput(IReadonlyModel model, IReadonlyLoadManager loadManager, VACriteria criteria, IEnumerable<ResultCase> results )
            : this(model, loadManager, criteria)
        {
            // When results are given they must not be null; use the three-argument constructor
            // instead.
            Debugging.AssertObject(results, "results sent to ModelCheckInput");

            this.mResults = results;
        }

        private readonly IReadonlyModel mModel;
        private readonly IReadonlyLoadManager mLoadManager;
        private readonly VACriteria mCriteria;
        private readonly IEnumerable<ResultCase> mResults;
    }
}
