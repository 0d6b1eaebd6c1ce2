/*
 * Holds a load-generation task result: either an error with MaxMissing left null, or warnings with
 * a MaxMissing value that WithLog carries over when a log is attached.
 */
using System.Collections.Generic;
using IXRARIX.Core.Pipeline;

namespace IXRARIX.VisualAnalysis.Data.LoadGeneration
{
    public class LoadGenerationTaskInfo : TaskInfo
    {
        private readonly double? mMaxMissing;
        public double? MaxMissing { get { return mMaxMissing; } }

        public LoadGenerationTaskInfo(PipelineError error) : base(error)
        {
            mMaxMissing = null;
        }

        public LoadGenerationTaskInfo(IEnumerable<string> warnings, double maxMissing) : base(warnings)
        {
            mMaxMissing = maxMissing;
        }

        public override TaskInfo WithLog(PipelineLog log)
        {
            // Returns this same instance when the same log reference is passed; otherwise builds a
            // new one with the current error, warnings and MaxMissing plus the new log.
            return ReferenceEquals(log, Log) ? this : new LoadGenerationTaskInfo(Error, Warnings, log, MaxMissing);
        }

        private LoadGenerationTaskInfo(PipelineError error, IEnumerable<string> warnings, PipelineLog log, double? maxMissing) : base(error, warnings, log)
        {
            mMaxMissing = maxMissing;
        }
    }
}
