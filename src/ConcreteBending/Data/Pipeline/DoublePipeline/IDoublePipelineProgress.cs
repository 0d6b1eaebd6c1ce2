using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline {
    /// <summary>
    /// The progress of the double pipeline as the status dialog shows it: the level and status of
    /// its analysis stage, and that stage's own progress.
    /// </summary>
    public interface IDoublePipelineProgress {
        double AnalysisLevel { get; }
        string AnalysisStatus { get; }
        EventTaskProgress AnalysisProgress { get; }
    }
}
