/*
 * Runs a full model check as a pipeline stage through one shared instance. Work builds a
 * CheckManager from the input's model, load manager, criteria and cancellation token. It runs
 * CheckModel at CHECK_EVERYTHING with progress reporting and returns the result. FixReferences
 * leaves the result unchanged, and MakeFaultedTask wraps a pipeline error in a ModelCheckResult.
 */
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System.Threading;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    class CheckModelThread : BaseThread<ModelCheckInput, ModelCheckResult>
    {
        static readonly CheckModelThread mInstance = new CheckModelThread();
        public static CheckModelThread Instance { get { return mInstance; } }

        private CheckModelThread()
        {

        }


        protected override ModelCheckResult Work(ModelCheckInput copy, EventTaskProgress progress, CancellationToken token)
        {
            Debugging.AssertObject(copy, "copy sent toModelCheckThread.DoWork");

            var cmlManager = new CheckManager(copy.Model, copy.LoadManager, copy.Criteria, token);

            var newCheck = cmlManager.CheckModel(CheckManager.ETCheckLevel.CHECK_EVERYTHING, progress);

            // Throws if cancellation came during checking, so that a cancelled run returns no
            // result.
            token.ThrowIfCancellationRequested();
            return newCheck;
        }

        protected override void FixReferences(ModelCheckResult result, ModelCheckInput data)
        {

        }


        protected override ModelCheckResult MakeFaultedTask(PipelineError error)
        {
            return new ModelCheckResult(error);
        }


    }
}
