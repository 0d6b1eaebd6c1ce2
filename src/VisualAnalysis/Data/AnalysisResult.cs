using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Pipeline;
using IXRARIX.FEA.Results.Engine;
using ResultCase = IXRARIX.VisualAnalysis.Data.Results.ResultCase;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// A pipeline result that holds either an error with no result cases, or the result cases with
    /// the warnings and statistics of the analysis.
    /// </summary>
    public class AnalysisResult : IPipelineResult
    {
        private readonly AnalysisTaskInfo mTaskInfo;
        private readonly IReadOnlyList<ResultCase> mResults;

        public AnalysisTaskInfo TaskInfo => mTaskInfo;

        TaskInfo IPipelineResult.TaskInfo => mTaskInfo;

        public IReadOnlyList<ResultCase> Results => mResults;

        public AnalysisResult(PipelineError error, AnalysisInformation stats)
        {
            mTaskInfo = new AnalysisTaskInfo(error, stats);
            mResults = ImmutableList<ResultCase>.Empty;
        }

        public AnalysisResult(string error, AnalysisInformation stats) : this(new PipelineError(error), stats)
        {
        }

        public AnalysisResult(IEnumerable<ResultCase> results, IEnumerable<string> warnings, AnalysisInformation stats)
        {
            mTaskInfo = new AnalysisTaskInfo(warnings ?? Enumerable.Empty<string>(), stats);
            mResults = results.ToImmutableList();
        }

        /// <summary>
        /// Shares the immutable result list of toCopy; only the log changes.
        /// </summary>
        private AnalysisResult(AnalysisResult toCopy, PipelineLog log)
        {
            mTaskInfo = (AnalysisTaskInfo)toCopy.TaskInfo.WithLog(log);
            mResults = toCopy.Results;
        }

        IPipelineResult IPipelineResult.WithLog(PipelineLog log)
        {
            return new AnalysisResult(this, log);
        }
    }
}
