/*
 * Validates analysis results as a pipeline stage through one shared instance. Work gives a
 * CheckManager the input's model, load manager, criteria, results and token, and returns what
 * ValidateResults produces with progress reporting. FixReferences leaves the result unchanged, and
 * MakeFaultedTask wraps a pipeline error in a ResultCheckResult.
 */
using IXRARIX.Core.Pipeline;
using System.Threading;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    class CheckResultsThread : BaseThread<ModelCheckInput, ResultCheckResult>
    {
        static readonly CheckResultsThread mInstance = new CheckResultsThread();
        public static CheckResultsThread Instance { get { return mInstance; } }

        private CheckResultsThread()
        {

        }


        protected override ResultCheckResult Work(ModelCheckInput copy, EventTaskProgress progress, CancellationToken token)
        {
            Debugging.AssertObject(copy, "copy sent to CheckResultsThread.DoWork");

            var cmlManager = new CheckManager(copy.Model, copy.LoadManager, copy.Criteria, copy.Results, token);

            var newCheck = cmlManager.ValidateResults(progress);

            // Throws if cancellation came during validation, so that a cancelled run returns no
            // result.
            token.ThrowIfCancellationRequested();
            return newCheck;
        }

        protected override void FixReferences(ResultCheckResult result, ModelCheckInput data)
        {

        }


        protected override ResultCheckResult MakeFaultedTask(PipelineError error)
        {
            return new ResultCheckResult(error);
        }


    }
}
