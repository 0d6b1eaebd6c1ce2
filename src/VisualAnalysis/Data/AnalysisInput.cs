using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Holds the read-only model, the load manager and the criteria for one analysis, with the
    /// largest share of area load that load generation could not place on the model.
    /// </summary>
    public class AnalysisInput
    {
        internal readonly IReadonlyModel Model;
        internal readonly IReadonlyLoadManager LoadManager;
        internal readonly VACriteria Criteria;
        internal readonly double MaxMissingLoad;

        internal AnalysisInput(IReadonlyModel model, IReadonlyLoadManager manager, VACriteria criteria, double maxMissingLoad)
        {
            Debugging.AssertObject(model, "model sent to AnalysisInput");
            Debugging.AssertObject(manager, "load manager sent to AnalysisInput");
            Debugging.AssertObject(criteria, "criteria sent to AnalysisInput");

            Model = model;
            LoadManager = manager;
            Criteria = criteria;
            MaxMissingLoad = maxMissingLoad;
        }
    }
}
