/*
 * Carries the outcome of an analysis run as a pipeline result. It holds either an error with an
 * empty result list, or a list of ResultCase values with the default TaskInfo. Results are kept in
 * an immutable list, so the object can move between pipeline stages unchanged. Attaching a log
 * through WithLog builds a new object rather than altering this one.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IPipelineResult = IXRARIX.Core.Pipeline.IPipelineResult;
using TaskInfo = IXRARIX.Core.Pipeline.TaskInfo;

namespace IXRARIX.ConcreteBending.Data.Analysis
{
    public class AnalysisResult : IPipelineResult
    {
        private readonly TaskInfo mTaskInfo;
        private readonly IReadOnlyList<ResultCase> mResults;

        public TaskInfo TaskInfo
        {
            get { return mTaskInfo; }
        }


        /// <summary>
        /// An error result still exposes an empty list, so callers can read Results without a null
        /// check.
        /// </summary>
        public AnalysisResult( PipelineError error )
        {
            Debugging.AssertObject( error, "error sent to AnalysisResult" );

            mTaskInfo = new TaskInfo( error );
            mResults = ImmutableList<ResultCase>.Empty;
        }

        /// <summary>
        /// ToImmutableList copies the sequence once, so later changes to the source do not reach
        /// Results.
        /// </summary>
        public AnalysisResult( IEnumerable<ResultCase> results )
        {
            Debugging.AssertObject( results, "results sent to AnalysisResult" );

            mTaskInfo = TaskInfo.Default;
            mResults = results.ToImmutableList();
        }

        /// <summary>
        /// The copy shares the other instance's immutable result list and only replaces TaskInfo
        /// with one that carries the log.
        /// </summary>
        private AnalysisResult( AnalysisResult toCopy, PipelineLog log )
        {
            mTaskInfo = toCopy.TaskInfo.WithLog( log );
            mResults = toCopy.Results;
        }


        public IReadOnlyList<ResultCase> Results
        {
            get { return mResults; }
        }

        IPipelineResult IPipelineResult.WithLog( PipelineLog log )
        {
            return new AnalysisResult( this, log );
        }
    }
}
