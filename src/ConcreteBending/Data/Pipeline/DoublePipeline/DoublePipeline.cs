/*
 * Runs a concrete-bending project through a fixed chain of stages (meshing, member discretization,
 * stability, load generation, FEA analysis and design) and exposes its state and progress through
 * the engineering pipeline interface. The outer class forwards each change notice and start
 * request to a nested stage runner and hands out a progress object. The runner keeps its current
 * stage in one enum field, restarts from the stage that a change affects, and derives both its Has
 * flags and its numeric progress level from that field. The progress object relays the runner's
 * per-stage reporter events and reads the runner's level and status.
 */
using System.Threading;
using System.Threading.Tasks;

using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Analysis;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.LoadGeneration;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline {
    internal class DoublePipeline : IEngineeringPipeline {
        private readonly AnalysisPipeline mAnalysis;
        private readonly InternalProgress mProgress;

        public DoublePipeline(Project project) {
            mAnalysis = new AnalysisPipeline(project);
            // The progress object must be built after mAnalysis is assigned, because its
            // constructor reads mParent.mAnalysis.ProgressReporter to subscribe to events;
            // swapping these two lines would dereference a null runner.
            mProgress = new InternalProgress(this);
        }

        public void OnAllLevelChange() {
            mAnalysis.OnAllLevelChange();
        }

        public void OnModelChange() {
            mAnalysis.OnModelChange();
        }

        public void OnLoadLevelChange() {
            mAnalysis.OnLoadLevelChange();
        }

        public void OnDesignLevelChange() {
            mAnalysis.OnDesignLevelChange();
        }

        /// <summary>
        /// A model-level start reruns the whole chain from meshing, not from the discretization
        /// stage.
        /// </summary>
        public void StartAtModel() {
            mAnalysis.StartAtBegining();
        }

        public void StartAtLoads() {
            mAnalysis.StartAtLoads();
        }

        public void StartAtDesign() {
            mAnalysis.StartAtDesign();
        }

        public void AssumeAnalysisDone() {
            mAnalysis.AssumeAnalysisDone();
        }

        public void AssumeDesignDone() {
            mAnalysis.AssumeDesignDone();
        }

        /// <summary>
        /// Callers get the relaying progress object, which can be cast to IDoublePipelineProgress
        /// to read the runner's level and status.
        /// </summary>
        public IEventTaskProgress Progress => mProgress;

        private class AnalysisPipeline : BasePipeline {
            /// <summary>
            /// Member order is significant: Offset casts the current value to int, so these members
            /// double as a progress scale from Meshing = 0 to Done = 6, and the Has properties
            /// compare against this order.
            /// </summary>
            private enum State {
                Meshing,
                Disc,
                Stability,
                LoadGen,
                Analysis,
                Design,
                Done
            }

            /// <summary>
            /// Holds the stage currently running, or the first stage not yet completed when nothing
            /// runs; a stage that fails or is cancelled leaves the field on that stage.
            /// </summary>
            private State mLevel;
            private readonly Project mProject;

            public AnalysisPipeline(Project project) {
                mLevel = State.Meshing;
                mProject = project;
            }

            /// <summary>
            /// Cancels unconditionally and drops back to the first stage, so progress falls to 0
            /// and every Has flag except none becomes false.
            /// </summary>
            public override void OnAllLevelChange() {
                Cancel();
                SetMeshingLevel("Canceled");
            }

            /// <summary>
            /// Acts only once the pipeline has reached Stability or later; at Meshing or Disc the
            /// level is left as is.
            /// </summary>
            public override void OnLoadLevelChange() {
                if (IntoLoadWork) {
                    Cancel();
                    SetLoadLevel("Canceled");
                }
            }

            public override void OnDesignLevelChange() {
                if (IntoDesignWork) {
                    Cancel();
                    SetDesignLevel("Canceled");
                }
            }

            /// <summary>
            /// Jumps straight to Design without running the earlier stages, giving a progress level
            /// of 5; Status is not changed here.
            /// </summary>
            public void AssumeAnalysisDone() {
                Cancel();
                mLevel = State.Design;
                ProgressLevel = Offset;
            }

            public void AssumeDesignDone() {
                Cancel();
                SetDoneLevel();
            }

            /// <summary>
            /// The callback sets level and status before the new work begins.
            /// </summary>
            public override void StartAtBegining() {
                CancelThenStart(DoAllAsyncWork, () => {
                    SetMeshingLevel("Starting");
                });
            }

            public override void StartAtLoads() {
                // A running job still in meshing or discretization is left alone; otherwise any
                // job is cancelled and restarted from stability. For example, with mLevel at
                // Analysis and a job running, the job restarts at Stability.
                if (!Running || IntoLoadWork) {
                    CancelThenStart(DoLoadAsyncWork, () => {
                        SetLoadLevel("Starting");
                    });
                }
            }

            public override void StartAtDesign() {
                // As with loads, a job still before the design stage is not interrupted.
                if (!Running || IntoDesignWork) {
                    CancelThenStart(DoDesignAsyncWork, () => {
                        SetDesignLevel("Starting");
                    });
                }
            }

            /// <summary>
            /// Each flag chains on the previous one, so for mLevel = LoadGen the mesh,
            /// discretization and stability flags are true and the loads and analysis flags are
            /// false.
            /// </summary>
            public bool HasMesh => mLevel != State.Meshing;

            public bool HasMemberDiscretization => HasMesh && mLevel != State.Disc;

            public bool HasStability => HasMemberDiscretization && mLevel != State.Stability;

            public bool HasGeneratedLoads => HasStability && mLevel != State.LoadGen;

            public bool HasAnalysisResults => HasGeneratedLoads && mLevel != State.Analysis;

            /// <summary>
            /// Not chained: only Done counts, so a run stuck at Design reports no design results.
            /// </summary>
            public bool HasDesignResults => mLevel == State.Done;

            /// <summary>
            /// Stage index used as progress, e.g. Analysis gives 4.0 and Done gives 6.0.
            /// </summary>
            protected override double Offset => (int)mLevel;

            /// <summary>
            /// True for every level from Stability (2) upward.
            /// </summary>
            private bool IntoLoadWork => mLevel == State.Stability || mLevel == State.LoadGen || mLevel == State.Analysis || mLevel == State.Design || mLevel == State.Done;

            private bool IntoDesignWork => mLevel == State.Design || mLevel == State.Done;

            private void SetMeshingLevel(string status) {
                mLevel = State.Meshing;
                ProgressLevel = Offset;
                Status = status;
            }

            /// <summary>
            /// A load change restarts at Stability rather than LoadGen, so the stability stage runs
            /// again before loads are generated.
            /// </summary>
            private void SetLoadLevel(string status) {
                mLevel = State.Stability;
                ProgressLevel = Offset;
                Status = status;
            }

            private void SetDesignLevel(string status) {
                mLevel = State.Design;
                ProgressLevel = Offset;
                Status = status;
            }

            private void SetDoneLevel() {
                mLevel = State.Done;
                ProgressLevel = Offset;
                Status = "Done";
            }

            /// <summary>
            /// Runs every stage in order; each stage runs only if the previous one returned true,
            /// and mLevel is set before a stage starts, so a false result stops the chain with the
            /// level left on the failed stage.
            /// </summary>
            private async Task DoAllAsyncWork(CancellationTokenSource source) {
                try {
                    var token = source.Token;
                    token.ThrowIfCancellationRequested();
                    mProgress.StartNew("Starting Analysis Pipeline");
                    mLevel = State.Meshing;
                    if (await Meshing(source)) {
                        // The token is read again from the source after each await and checked, so
                        // a cancellation raised during the stage throws OperationCanceledException
                        // here instead of moving to the next stage.
                        token = source.Token;
                        token.ThrowIfCancellationRequested();
                        mLevel = State.Disc;
                        if (await DiscretizeMembers(source)) {
                            token = source.Token;
                            token.ThrowIfCancellationRequested();
                            mLevel = State.Stability;
                            if (await Stability(source)) {
                                token = source.Token;
                                token.ThrowIfCancellationRequested();
                                mLevel = State.LoadGen;
                                if (await LoadGeneration(source)) {
                                    token = source.Token;
                                    token.ThrowIfCancellationRequested();
                                    mLevel = State.Analysis;
                                    if (await Analysis(source)) {
                                        token = source.Token;
                                        token.ThrowIfCancellationRequested();
                                        mLevel = State.Design;
                                        if (await Design(source)) {
                                            token = source.Token;
                                            token.ThrowIfCancellationRequested();
                                            // Reached only when all six stages succeed; it sets
                                            // the level to 6 and the status to "Done".
                                            SetDoneLevel();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally {
                    // Runs on success, on a false result and on cancellation alike, so the
                    // progress reporter is always reset once the job ends.
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Same chain as the full run, but it starts at stability and reuses the existing mesh
            /// and member discretization.
            /// </summary>
            private async Task DoLoadAsyncWork(CancellationTokenSource source) {
                try {
                    var token = source.Token;
                    token.ThrowIfCancellationRequested();
                    mProgress.StartNew("Starting Analysis Pipeline");
                    mLevel = State.Stability;
                    if (await Stability(source)) {
                        token = source.Token;
                        token.ThrowIfCancellationRequested();
                        mLevel = State.LoadGen;
                        if (await LoadGeneration(source)) {
                            token = source.Token;
                            token.ThrowIfCancellationRequested();
                            mLevel = State.Analysis;
                            if (await Analysis(source)) {
                                token = source.Token;
                                token.ThrowIfCancellationRequested();
                                mLevel = State.Design;
                                if (await Design(source)) {
                                    token = source.Token;
                                    token.ThrowIfCancellationRequested();
                                    SetDoneLevel();
                                }
                            }
                        }
                    }
                }
                finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Runs only the design stage on top of the existing analysis results.
            /// </summary>
            private async Task DoDesignAsyncWork(CancellationTokenSource source) {
                try {
                    var token = source.Token;
                    token.ThrowIfCancellationRequested();
                    mProgress.StartNew("Starting Analysis Pipeline");
                    mLevel = State.Design;
                    if (await Design(source)) {
                        token = source.Token;
                        token.ThrowIfCancellationRequested();
                        SetDoneLevel();
                    }
                }
                finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Each stage wrapper passes its worker instance, a display name, the project's input
            /// getter and the project's completion callback to the base Run helper; the bool it
            /// returns decides whether the chain continues.
            /// </summary>
            private async Task<bool> Meshing(CancellationTokenSource source) {
                return await Run<MeshingInput, MeshingResult>(MeshingThread.Instance, "Meshing", mProject.GetMeshingInput, mProject.MeshingDone, source);
            }

            private async Task<bool> DiscretizeMembers(CancellationTokenSource source) {
                return await Run<MemberMeshInput, MemberMeshResult>(MemberMeshingThread.Instance, "Generating Combined Members", mProject.GetMemberMeshingInput, mProject.MemberMeshingDone, source);
            }

            private async Task<bool> Stability(CancellationTokenSource source) {
                return await Run<StabilityInput, StabilitySummary>(StabilityThread.Instance, "Stability", mProject.GetStabilityInput, mProject.StabilityDone, source);
            }

            private async Task<bool> LoadGeneration(CancellationTokenSource source) {
                return await Run<LoadGenerationInput, LoadGenerationResult>(LoadGenerationThread.Instance, "Area Load Generation", mProject.GetLoadGenerationInput, mProject.LoadGenerationDone, source);
            }

            private async Task<bool> Analysis(CancellationTokenSource source) {
                return await Run<AnalysisInput, AnalysisResult>(AnalysisThread.Instance, "FEA Analysis", mProject.GetAnalysisInput, mProject.AnalysisDone, source);
            }

            private async Task<bool> Design(CancellationTokenSource source) {
                return await Run<DesignInput, DesignResult>(DesignThread.Instance, "Design", mProject.GetDesignInput, mProject.DesignDone, source);
            }
        }

        /// <summary>
        /// Relays events from the runner's reporter into this reporter and exposes the runner's
        /// level and status.
        /// </summary>
        private class InternalProgress : EventTaskProgress, IDoublePipelineProgress {
            private DoublePipeline mParent;

            public InternalProgress(DoublePipeline parent) {
                mParent = parent;
                // A stage start opens a new task here under the stage's name, and a stage close
                // resets it.
                AnalysisProgress.StartEvent += (s, e) => {
                    StartNew(AnalysisProgress.TaskName);
                };
                AnalysisProgress.CloseEvent += (s, e) => {
                    Reset();
                };
                AnalysisProgress.ProgressEvent += (s, e) => {
                    // Percent arrives on a 0 to 100 scale and is divided by 100, so 45 is reported
                    // as 0.45.
                    ReportProgress(e.Message, e.Percent / 100d, e.Cycle);
                };
            }

            /// <summary>
            /// Ranges from 0 to 6 by stage index; it is not a fraction.
            /// </summary>
            public double AnalysisLevel => mParent.mAnalysis.ProgressLevel;

            public string AnalysisStatus => mParent.mAnalysis.Status;

            public EventTaskProgress AnalysisProgress => mParent.mAnalysis.ProgressReporter;
        }
    }
}
