/*
 * Holds the result of a stability run as an immutable pairing of an ordered item list with
 * pipeline task information. Callers start from Empty and chain WithItem, WithError and WithLog.
 * Each of these returns a new summary and leaves the original untouched, so the shared Empty
 * instance stays unchanged. The IPipelineResult form of WithLog forwards to the typed one.
 */
namespace IXRARIX.ConcreteBending.Data.Stability
{
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using IXRARIX.Core.Pipeline;

    public class StabilitySummary : IPipelineResult
    {
        private readonly TaskInfo mTaskInfo;

        private readonly ImmutableList<IStabilityItem> mItems;

        private static readonly StabilitySummary sEmpty;
        public TaskInfo TaskInfo
        {
            get
            {
                return mTaskInfo;
            }
        }

        public ImmutableList<IStabilityItem> Items
        {
            get
            {
                return mItems;
            }
        }

        public static StabilitySummary Empty
        {
            get
            {
                return sEmpty;
            }
        }

        /// <summary>
        /// Builds a summary that holds only the error and no items.
        /// </summary>
        public StabilitySummary(PipelineError error)
        {
            mTaskInfo = new TaskInfo(error);
            mItems = ImmutableList<IStabilityItem>.Empty;
        }

        public StabilitySummary WithItem(IStabilityItem item)
        {
            return new StabilitySummary(Items.Add(item), TaskInfo);
        }

        public StabilitySummary WithError(string errorMsg)
        {
            return new StabilitySummary(Items, TaskInfo.WithError(errorMsg));
        }

        public StabilitySummary WithLog(PipelineLog log)
        {
            return new StabilitySummary(Items, TaskInfo.WithLog(log));
        }

        IPipelineResult IPipelineResult.WithLog(PipelineLog log)
        {
            return WithLog(log);
        }

        /// <summary>
        /// The items are stored through ToImmutableList and paired with the given task info.
        /// </summary>
        private StabilitySummary(IEnumerable<IStabilityItem> items, TaskInfo info)
        {
            mItems = items.ToImmutableList();
            mTaskInfo = info;
        }

        static StabilitySummary()
        {
            // Empty starts with no items and TaskInfo.Default, and every With call builds on it.
            sEmpty = new StabilitySummary(ImmutableList<IStabilityItem>.Empty, TaskInfo.Default);
        }
    }
}
