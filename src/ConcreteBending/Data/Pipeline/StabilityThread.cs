/*
 * Runs the stability calculation on a copy of the input through StabilityCalculator.Run, passing
 * progress and a cancellation callback, and returns its summary unchanged. No references are
 * rebound, and a faulted run yields a StabilitySummary built from the error.
 */
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System;
using System.Threading;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class StabilityThread : BaseThread<StabilityInput, StabilitySummary>
    {
        private static readonly StabilityThread gInstance = new StabilityThread();
        public static StabilityThread Instance => gInstance;


        private StabilityThread() { }


        protected override StabilitySummary Work(StabilityInput copy, 
            EventTaskProgress progress,
            CancellationToken token)
        {
            Action cancelCheck = () => token.ThrowIfCancellationRequested();

            Debugging.AssertObject(copy, "copy sent to DoStabilitygWork");
            
            var result = StabilityCalculator.Run(copy, progress, cancelCheck);
            // A cancellation requested after Run returns still throws, so the summary is
            // discarded.
            cancelCheck();
            return result;

        } // method

        protected override void FixReferences(StabilitySummary result, StabilityInput data)
        {
            // Do nothing.
        }

        protected override StabilitySummary MakeFaultedTask(PipelineError error)
        {
            return new StabilitySummary(error);
        }
    } // class
} // namespace
