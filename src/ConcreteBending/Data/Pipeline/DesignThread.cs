/*
 * Runs the design checks on a copy of the input through a DesignController, which gets the
 * progress reporter and cancellation token, and returns the result of CheckAll. The result needs
 * no reference rebinding, and a faulted run yields a DesignResult built from the error.
 */
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System.Threading;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class DesignThread : BaseThread<DesignInput, DesignResult>
    {
        private static readonly DesignThread gInstance = new DesignThread();
        public static DesignThread Instance => gInstance;

        private DesignThread() { }

        protected override DesignResult Work(DesignInput copy, EventTaskProgress progress, CancellationToken token)
        {
            Debugging.AssertObject(copy, "copy sent to DesignThread.Work");

            var controller = new DesignController(copy, progress, token);
            var result = controller.CheckAll();

            // A cancellation seen after CheckAll completes still throws, so the result is
            // discarded.
            token.ThrowIfCancellationRequested();
            return result;
        }

        protected override void FixReferences(DesignResult result, DesignInput data)
        {
            // do nothing
        }

        protected override DesignResult MakeFaultedTask(PipelineError error)
        {
            return new DesignResult(error);
        }
    } // class
} // namespace
