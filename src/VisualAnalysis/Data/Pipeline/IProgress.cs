/*
 * Declares the pipeline contracts. IEngineeringPipeline has no access modifier, so it is internal
 * to the assembly. It takes notice of model, load or design level changes, restarts from a chosen
 * stage, and lets analysis, design or checks be marked as done. ITriplePipelineProgress reports a
 * numeric level, a status text and an EventTaskProgress for each of three tracks: analysis, design
 * and checker.
 */
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    interface IEngineeringPipeline
    {
        void OnAllLevelChange();
        void OnModelChange();
        void OnLoadLevelChange();
        void OnDesignLevelChange();
        void StartAtBegining();
        void StartAtMesh();
        void StartAtLoads();
        void StartAtDesign();
        void AssumeAnalysisDone();
        void AssumeDesignDone();
        void AssumeChecksDone();
        void RestartValidationChecks();
        IPipelineProgress Progress { get; }
    }

    public interface ITriplePipelineProgress
    {
        // Analysis
        double AnalysisLevel { get; }
        string AnalysisStatus { get; }

        // Design
        double DesignLevel { get; }
        string DesignStatus { get; }

        // Checker
        double CheckerLevel { get; }
        string CheckerStatus { get; }

        // Analysis, Design, and Checker Progress
        EventTaskProgress AnalysisProgress { get; }
        EventTaskProgress DesignProgress { get; }
        EventTaskProgress CheckerProgress { get; }
    }
}
