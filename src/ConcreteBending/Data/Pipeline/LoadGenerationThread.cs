/*
 * Generates area loads on plates from a copy of the input and then points each generated load back
 * at the live plate. Work sets up an AreaLoadController with progress and cancellation before
 * calling Generate. FixReferences is asserted to run on the main thread. It replaces each load's
 * Plate with the plate in data.Plates that has the same ID.
 */
using IXRARIX.ConcreteBending.Data.LoadGeneration;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System;
using System.Linq;
using System.Threading;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class LoadGenerationThread : BaseThread<LoadGenerationInput, LoadGenerationResult>
    {
        private static readonly LoadGenerationThread gInstance = new LoadGenerationThread();
        public static LoadGenerationThread Instance => gInstance;


        private LoadGenerationThread()
        {
        }


        protected override LoadGenerationResult Work(LoadGenerationInput copy,
            EventTaskProgress progress, CancellationToken checkCancel)
        {
            Debugging.AssertObject(copy, "copy sent to LoadGenerationResult.DoWork");
            
            var controller = new AreaLoadController();
            controller.SetProgress(progress);
            controller.SetCancel(checkCancel);

            var result = controller.Generate(copy);

            // A cancellation that arrives after generation finishes still throws, so the result is
            // dropped.
            checkCancel.ThrowIfCancellationRequested();
            return result;
        } // method



        protected override void FixReferences(LoadGenerationResult result, LoadGenerationInput data)
        {
            AssertMainThread();

            // Skipped for null or faulted results.
            if (result != null && result.TaskInfo.Error == null)
            {
                foreach (var load in result.PlateLoads)
                {
                    // Single throws if no plate, or more than one plate, has that ID.
                    load.Plate = data.Plates.Single(m => m.ID == load.Plate.ID);
                } // foreach load
            } // if
        } // method


        protected override LoadGenerationResult MakeFaultedTask(PipelineError error)
        {
            return new LoadGenerationResult(error);
        } // method

    } // class
} // namespace
