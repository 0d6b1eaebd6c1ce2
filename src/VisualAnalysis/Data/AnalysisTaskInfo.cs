/*
 * Wraps a task result in a TaskInfo that also carries an AnalysisInformation snapshot. The public
 * constructors freeze the stats they receive. WithLog builds a copy with a new log that shares the
 * same stats object, so one frozen snapshot passes from copy to copy.
 */
using IXRARIX.Core.Pipeline;
using IXRARIX.FEA.Results.Engine;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data
{
    public class AnalysisTaskInfo : TaskInfo
    {
        private readonly AnalysisInformation mFEAStats;

        public AnalysisInformation FEAStats => mFEAStats;

        public AnalysisTaskInfo(PipelineError error, AnalysisInformation stats)
            : base(error)
        {
            mFEAStats = stats;

            // Ensure that the AnalysisInformation object given is frozen.
            FEAStats?.Freeze();
        }

        public AnalysisTaskInfo(IEnumerable<string> warnings, AnalysisInformation stats)
            : base(warnings)
        {
            mFEAStats = stats;

            // Ensure that the AnalysisInformation object given is frozen.
            FEAStats?.Freeze();
        }

        /// <summary>
        /// When the log reference is unchanged, this instance is returned instead of a copy.
        /// </summary>
        public override TaskInfo WithLog(PipelineLog log)
        {
            if (log != Log)
            {
                return new AnalysisTaskInfo(Error, Warnings, log, FEAStats);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// This constructor does not freeze the stats. WithLog is its only caller, and it passes
        /// FEAStats, which a public constructor already froze.
        /// </summary>
        private AnalysisTaskInfo(PipelineError error, IEnumerable<string> warnings, PipelineLog log, AnalysisInformation stats)
            : base(error, warnings, log)
        {
            mFEAStats = stats;
        }
    }
}
