/*
 * Carries the outcome of a design pass as a pipeline result: member check results, plate check
 * results, and task info holding either an error or warnings. An error result has two empty lists,
 * while a successful one snapshots the given sequences.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Contracts;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    [Pure]
    internal class DesignResult : IPipelineResult
    {
        private readonly ImmutableList<MemberCheckInfo> mMemberResults;
        private readonly ImmutableList<PlateCheckInfo> mMeshResults;
        private readonly TaskInfo mTaskInfo;

        /// <summary>
        /// Constructor for error
        /// </summary>
        /// <param name="error">the error</param>
        public DesignResult(PipelineError error)
        {
            Debugging.AssertObject(error, "error sent to DesignResult");

            mTaskInfo = new TaskInfo(error);
            // Empty lists instead of null let callers enumerate a failed run's results without a
            // null check.
            mMemberResults = ImmutableList<MemberCheckInfo>.Empty;
            mMeshResults = ImmutableList<PlateCheckInfo>.Empty;
        }

        public DesignResult(IEnumerable<MemberCheckInfo> member, IEnumerable<PlateCheckInfo> plate,
                            IEnumerable<string> warnings)
        {
            Debugging.AssertObject(member, "no error but null member results in DesignResult");
            Debugging.AssertObject(plate, "no error but null plate results in DesignResult");

            mTaskInfo = new TaskInfo(warnings);
            mMemberResults = member.ToImmutableList();
            mMeshResults = plate.ToImmutableList();
        }

        /// <summary>
        /// Backs WithLog: both result lists are shared as is, and only the task info is replaced by
        /// a copy carrying the log.
        /// </summary>
        private DesignResult(DesignResult toCopy, PipelineLog log)
        {
            mMemberResults = toCopy.MemberResults;
            mMeshResults = toCopy.MeshResults;
            mTaskInfo = toCopy.TaskInfo.WithLog(log);
        }

        public ImmutableList<MemberCheckInfo> MemberResults => mMemberResults;

        public ImmutableList<PlateCheckInfo> MeshResults => mMeshResults;

        public TaskInfo TaskInfo => mTaskInfo;

        /// <summary>
        /// Returns a new instance, so the existing result and its task info stay unchanged.
        /// </summary>
        IPipelineResult IPipelineResult.WithLog(PipelineLog log) => new DesignResult(this, log);
    }
}
