/*
 * Carries a model check's outcome through the pipeline as a task info paired with a
 * ModelCheckInformation. A failure is built from a pipeline error and carries the shared empty
 * information, while a success gets the default task info and information built from the check's
 * lists. Attaching a log makes a new result whose task info has that log and which shares the same
 * information object.
 */
using System;
using System.Collections.Generic;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;

namespace IXRARIX.VisualAnalysis.Data
{
    public class ModelCheckResult : IPipelineResult
    {
        /// <summary> Construct a non-success result from the given error </summary>
        public ModelCheckResult(PipelineError error)
        {
            Debugging.AssertObject(error, "error sent to ModelCheckResult");
            this.mTaskInfo = new TaskInfo(error);
            this.mInformation = ModelCheckInformation.Empty;
        }

        /// <summary> Construct a success result from the model check pipeline </summary>
        public ModelCheckResult(IEnumerable<string> errorResults, IEnumerable<string> warningResults, IEnumerable<Tuple<int, Type>> deleteObjects, IEnumerable<Tuple<int, SupportDOFs, bool>> modifyObjects, IEnumerable<Tuple<int, IPoint3D>> platesToSplit, int strayVerts )
        {
            // The default task info marks a successful run; the lists are passed straight to
            // ModelCheckInformation, which asserts they are non-null.
            this.mTaskInfo = TaskInfo.Default;
            this.mInformation = new ModelCheckInformation(errorResults, warningResults, deleteObjects, modifyObjects, platesToSplit, strayVerts );
        }

        private ModelCheckResult(ModelCheckResult toCopy, PipelineLog log)
        {
            this.mTaskInfo = toCopy.TaskInfo.WithLog(log);
            this.mInformation = toCopy.Information;
        }

        public TaskInfo TaskInfo { get { return this.mTaskInfo; } }

        /// <summary> Returns the information about the model check </summary>
        public ModelCheckInformation Information { get { return this.mInformation; } }


        /// <summary>
        /// Results are never modified in place; adding a log always yields a new instance.
        /// </summary>
        IPipelineResult IPipelineResult.WithLog(PipelineLog log) { return new ModelCheckResult(this, log); }

        private readonly TaskInfo mTaskInfo;
        private readonly ModelCheckInformation mInformation;
    }

}
