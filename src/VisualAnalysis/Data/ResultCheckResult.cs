/*
 * Carries a result check's outcome through the pipeline as a task info paired with a
 * ResultCheckInformation. A failure built from a pipeline error has no messages and no issues
 * flagged, while a success merges errors and warnings into a single message list and keeps the
 * needs-fixing flag as the issue flag. Attaching a log creates a new result that has the logged
 * task info but shares the same information.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

using System.Linq;
using System.Collections.Immutable;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data
{
    public class ResultCheckResult : IPipelineResult
    {
        /// <summary> Construct a non-success result from the given error </summary>
        public ResultCheckResult(PipelineError error)
        {
            Debugging.AssertObject(error, "error sent to ResultCheckResult");
            this.mTaskInfo = new TaskInfo(error);
            // A failed run reports no issues, so callers should look at the task info rather than
            // the issue flag to spot the failure.
            this.mResults = new ResultCheckInformation(ImmutableList<string>.Empty, false);
        }

        /// <summary> Construct a success result from the result check pipeline </summary>
        public ResultCheckResult(bool needsFixing, IEnumerable<string> errors, IEnumerable<string> warnings )
        {
            Debugging.AssertObject(errors, "errors sent to ResultCheckResult");
            Debugging.AssertObject(warnings, "warnings sent to ResultCheckResult");

            // Errors come first, followed by warnings, in one list, so the two kinds cannot be
            // told apart afterward; needsFixing becomes HasIssues.
            this.mResults = new ResultCheckInformation(errors.Concat(warnings), needsFixing);
            this.mTaskInfo = TaskInfo.Default;
        }

        private ResultCheckResult(ResultCheckResult toCopy, PipelineLog log)
        {
            this.mTaskInfo = toCopy.TaskInfo.WithLog(log);
            this.mResults = toCopy.Results;
        }

        public TaskInfo TaskInfo { get { return this.mTaskInfo; } }

        /// <summary> Returns the information about the result check </summary>
        public ResultCheckInformation Results { get { return this.mResults; } }


        /// <summary>
        /// Returns a new result with the log attached; the original is left unchanged.
        /// </summary>
        IPipelineResult IPipelineResult.WithLog(PipelineLog log) { return new ResultCheckResult(this, log); }

        private readonly TaskInfo mTaskInfo;
        private readonly ResultCheckInformation mResults;
    }
}
