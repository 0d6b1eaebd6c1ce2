/*
 * Runs a project's engineering stages as one cancellable asynchronous chain: meshing, member
 * discretization, load generation, analysis and design, with model checks, results checks and
 * member auto-grouping started alongside. Every public entry point either restarts the whole chain
 * or cancels the current run. Each start makes a new cancellation source, cancels the previous one
 * and awaits its task before launching the next. Each stage goes through Run, which logs a heading
 * to the shared progress object, runs a worker, hands any non-null result to the project's done
 * callback and reports whether the stage succeeded.
 */
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    internal class FromScratchPipeline : IEngineeringPipeline
    {
        /// <summary>
        /// Supplies every stage's input and receives every stage's result through its done
        /// callbacks.
        /// </summary>
        private readonly VAProject mProject;
        private Task mPipelineTask;
        /// <summary>
        /// Belongs to the latest run and is replaced on every start; it stays set after a run ends.
        /// </summary>
        private CancellationTokenSource mCancelSource;
        /// <summary>
        /// Shared by all stages of a run and cleared when DoAsyncWork finishes, whether it
        /// succeeds, fails or is cancelled.
        /// </summary>
        private readonly PipelineProgress mProgress;

        public FromScratchPipeline(VAProject project)
        {
            mProgress = new PipelineProgress();

            mProject = project;
            mPipelineTask = null;
            mCancelSource = null;
        }

        /// <summary>
        /// Only cancels the current run and does not start a new one.
        /// </summary>
        public void OnAllLevelChange()
        {
            if (mCancelSource != null)
            {
                mCancelSource.Cancel();
            }
        }

        public void StartAtBegining()
        {
            InternalStartAtBegining();
        }

        private async void InternalStartAtBegining()
        {
            // The previous source is captured before it is replaced, so the new run gets its own
            // token and the old run can still be cancelled.
            var source = mCancelSource;
            mCancelSource = new CancellationTokenSource();
            var currentSource = mCancelSource;

            if (source != null)
            {
                source.Cancel();

                // Waiting here keeps the old run's stages from overlapping with the new run on the
                // same project and progress object.
                await TaskHelpers.AwaitCatchCancel(mPipelineTask);
            }

            mPipelineTask = DoAsyncWork(currentSource);

            await TaskHelpers.AwaitCatchCancel(mPipelineTask);
        }

        #region Functions

        /// <summary>
        /// These have no effect: this pipeline keeps no per-stage state, so every run begins again
        /// at meshing.
        /// </summary>
        public void AssumeAnalysisDone()
        {
        }

        public void AssumeDesignDone()
        {
        }

        public void AssumeChecksDone()
        {
        }

        public void RestartValidationChecks()
        {
            StartAtBegining();
        }

        public IPipelineProgress Progress => mProgress;

        public void OnModelChange()
        {
            OnAllLevelChange();
        }

        public void OnLoadLevelChange()
        {
            OnAllLevelChange();
        }

        public void OnDesignLevelChange()
        {
            OnAllLevelChange();
        }

        /// <summary>
        /// Stage-specific starts all fall back to a full rerun.
        /// </summary>
        public void StartAtMesh()
        {
            StartAtBegining();
        }

        public void StartAtLoads()
        {
            StartAtBegining();
        }

        public void StartAtDesign()
        {
            StartAtBegining();
        }

        #endregion

        #region Implementation

        private async Task DoAsyncWork(CancellationTokenSource source)
        {
            try
            {
                // An empty model, with no nodes and no vertices, runs no stage, though the finally
                // block still resets progress.
                if (mProject.Model.Nodes.Any() || mProject.Model.Vertices.Any())
                {
                    var token = source.Token;

                    token.ThrowIfCancellationRequested();

                    mProgress.StartNew("Analysis Pipeline");

                    // AutoGroup Members
                    var autoGroupMembersTask = AutoGroupMembers(source);

                    // Meshing gates everything else; if it returns false, only the member grouping
                    // already started keeps running.
                    if (await Meshing(source))
                    {
                        // Plate grouping and load generation start here and run alongside member
                        // discretization.
                        var autoGroupPlatesTask = AutoGroupPlates(source);
                        var loadGenerationTask = LoadGeneration(source);

                        var discretized = await DiscretizeMembers(source); //Discretize, all load elements, Auto-Groups
                        var autoGroupConnectionsTask = AutoGroupConnections(source);

                        if (discretized)
                        {
                            // The model check runs alongside analysis; it is awaited at the end,
                            // and its result does not affect design.
                            var modelErrorsTask = CheckModelForErrors(source);

                            // Because of short-circuiting, Analysis never starts if load
                            // generation failed.
                            if (await loadGenerationTask && await Analysis(source))
                            {
                                var resultsErrorsTask = CheckResultsForErrors(source);

                                // Design needs all three groupings to succeed; AutoGroupMembers
                                // reports true when the project needs no grouping.
                                if (await autoGroupMembersTask &&
                                    await autoGroupConnectionsTask &&
                                    await autoGroupPlatesTask)
                                {
                                    await Design(source);
                                }

                                await resultsErrorsTask;
                            }

                            await modelErrorsTask;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If it was a cancel no need for worry, otherwise rethrow the exception
                if (ex is OperationCanceledException == false)
                {
                    // Cancellation ends the run quietly, but any other error propagates to the
                    // awaiting caller.
                    throw;
                }
            }
            finally
            {
                // Reset the progress when the run ends
                mProgress.Reset();
                mProgress.ClearLog();
            }
        }

        private async Task<bool> Meshing(CancellationTokenSource source)
        {
            return await Run(MeshingThread.Instance, "Meshing", mProject.GetMeshingInput, mProject.MeshingDone, source);
        }

        private async Task<bool> DiscretizeMembers(CancellationTokenSource source)
        {
            return await Run(MemberMeshingThread.Instance, "Generating Combined Members", 
                mProject.GetMemberMeshingInput, mProject.MemberMeshingDone, source);
        }

        private async Task<bool> AutoGroupMembers(CancellationTokenSource source)
        {
            // When the project needs no auto-grouping, this returns true without running a worker.
            return !mProject.NeedAutoGrouping || await Run(
                       AutoGroupThread.Instance, "Creating Design Groups",
                       mProject.GetAutoGroupInput, mProject.MemberAutoGroupDone, source); 
        }

        private async Task<bool> CheckModelForErrors(CancellationTokenSource source)
        {
            return await Run(CheckModelThread.Instance, "Checking Model For Errors", 
                mProject.GetModelCheckInput, mProject.ModelCheckDone, source);
        }

        private async Task<bool> CheckResultsForErrors(CancellationTokenSource source)
        {
            return await Run(CheckResultsThread.Instance, "Checking Results For Errors",
                mProject.GetResultsCheckInput, mProject.ResultCheckDone, source);
        }

        private async Task<bool> AutoGroupPlates(CancellationTokenSource source)
        {
            // Completes after a one-millisecond delay and always reports success, so it never
            // holds back design.
            await Task.Delay(1);
            return true;
        }

        private async Task<bool> AutoGroupConnections(CancellationTokenSource source)
        {
            await Task.Delay(1);
            return true;
        }

        private async Task<bool> LoadGeneration(CancellationTokenSource source)
        {
            return await Run(LoadGenerationThread.Instance, "Area Load Generation", mProject.GetLoadGenerationInput, mProject.LoadGenerationDone, source);
        }

        private async Task<bool> Analysis(CancellationTokenSource source)
        {
            return await Run(AnalysisThread.Instance, "FEA Analysis", mProject.GetAnalysisInput, mProject.AnalysisDone, source);
        }

        private async Task<bool> Design(CancellationTokenSource source)
        {
            return await Run(DesignThread.Instance, "Design", mProject.GetDesignInput, mProject.DesignDone, source);
        }

        private async Task<bool> Run<TInput, TResult>(BaseThread<TInput, TResult> thread, string title,
            Func<bool, TInput> input, Action<TResult> done, CancellationTokenSource source) where TResult : class, IPipelineResult
        {
            mProgress.AddHeading(title);

            var modal = mProgress;

            var result = await thread.Run(input, false, source, modal);

            // Checking after the worker returns means a cancelled run throws before its result
            // reaches the project.
            source.Token.ThrowIfCancellationRequested();

            // The done function should be called even when there is an error in the design.
            if (result != null)
            {
                done(result);
            }

            // A result that carries an error is still committed but counts as failure; for
            // example, an erroring analysis calls AnalysisDone, returns false, and both design and
            // the results check are skipped.
            return result != null && result.TaskInfo.Error == null;
        }

        #endregion
    }
}
