using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    /// <summary>
    /// The project's background pipeline (meshing, analysis, design, stability): the project
    /// tells it which level of data changed, and where to start again.
    /// </summary>
    interface IEngineeringPipeline
    {
        void OnAllLevelChange();
        void OnModelChange();
        void OnLoadLevelChange();
        void OnDesignLevelChange();
        void StartAtModel();
        void StartAtLoads();
        void StartAtDesign();
        void AssumeAnalysisDone();
        void AssumeDesignDone();
        IEventTaskProgress Progress { get; }
    }
}
