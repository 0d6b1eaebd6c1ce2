/*
 * Runs three linked background pipelines for a project: an analysis chain (meshing, member
 * discretization, area load generation, FEA analysis), a design chain (auto grouping of members,
 * connections and plates, then design) and a check chain (model check, then results check). The
 * outer class passes each change notice and start request to all three, always in the order
 * analysis, design, checker. The design and check chains read the analysis chain's Has* flags
 * through IAnalysisPipeline, so they wait until the inputs they need exist. Each chain keeps its
 * own State enum, whose integer value becomes its ProgressLevel. A combined progress object merges
 * the analysis and design progress reporters into one stream of progress events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using IXRARIX.VisualAnalysis.Data.Design;

using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Engineering.MemberMesh;

namespace IXRARIX.VisualAnalysis.Data.Pipeline {
    /// <summary>
    /// Facade that owns the three pipelines and presents them to callers as one
    /// IEngineeringPipeline.
    /// </summary>
    class TriplePipeline : IEngineeringPipeline {
        /// <summary>
        /// Shared by the design and check pipelines, which poll its Has* flags before they do
        /// dependent work.
        /// </summary>
        private readonly AnalysisPipeline mAnalysis;
        private readonly DesignPipeline mDesign;
        private readonly CheckPipeline mChecker;

        /// <summary>
        /// Built from this instance and reads the three pipelines' levels, statuses and reporters
        /// on demand.
        /// </summary>
        private readonly TripleProgress mProgress;

        #region Constructor

        /// <summary>
        /// Order matters here. The analysis pipeline must exist before the design and check
        /// pipelines, which take it as their IAnalysisPipeline. The progress object must come last,
        /// because its constructor subscribes to mAnalysis.ProgressReporter and
        /// mDesign.ProgressReporter through this instance, and those fields would still be null if
        /// it were built first.
        /// </summary>
        public TriplePipeline(VAProject project) {
            this.mAnalysis = new AnalysisPipeline(project);
            this.mDesign = new DesignPipeline(project, mAnalysis);
            this.mChecker = new CheckPipeline(project, mAnalysis);

            this.mProgress = new TripleProgress(this);
        }

        #endregion

        #region Levels

        /// <summary>
        /// Each notice and start request in this region goes to analysis, then design, then
        /// checker. Each pipeline decides for itself whether the change affects the stage it has
        /// reached.
        /// </summary>
        public void OnAllLevelChange() {
            this.mAnalysis.OnAllLevelChange();
            this.mDesign.OnAllLevelChange();
            this.mChecker.OnAllLevelChange();
        }

        public void OnModelChange() {
            this.mAnalysis.OnModelChange();
            this.mDesign.OnModelChange();
            this.mChecker.OnModelChange();
        }

        /// <summary>
        /// For example, a load change cancels the analysis pipeline only if it has reached load
        /// generation or later. It cancels the design pipeline only if it has reached design, and
        /// it always sends the checker back to the model check.
        /// </summary>
        public void OnLoadLevelChange() {
            this.mAnalysis.OnLoadLevelChange();
            this.mDesign.OnLoadLevelChange();
            this.mChecker.OnLoadLevelChange();
        }

        public void OnDesignLevelChange() {
            this.mAnalysis.OnDesignLevelChange();
            this.mDesign.OnDesignLevelChange();
            this.mChecker.OnDesignLevelChange();
        }
        public void StartAtBegining() {
            this.mAnalysis.StartAtBegining();
            this.mDesign.StartAtBegining();
            this.mChecker.StartAtBegining();
        }

        public void StartAtMesh() {
            this.mAnalysis.StartAtMesh();
            this.mDesign.StartAtMesh();
            this.mChecker.StartAtMesh();
        }

        public void StartAtLoads() {
            this.mAnalysis.StartAtLoads();
            this.mDesign.StartAtLoads();
            this.mChecker.StartAtLoads();
        }

        /// <summary>
        /// For the design pipeline this restarts from member grouping, because its StartAtDesign
        /// override calls StartAtBegining.
        /// </summary>
        public void StartAtDesign() {
            this.mAnalysis.StartAtDesign();
            this.mDesign.StartAtDesign();
            this.mChecker.StartAtDesign();

        }

        public void AssumeAnalysisDone() {
            this.mAnalysis.AssumeAnalysisDone();
        }

        /// <summary>
        /// Marking design as done also marks analysis as done, so the design pipeline's waits on
        /// analysis results find them already met.
        /// </summary>
        public void AssumeDesignDone() {
            this.mAnalysis.AssumeAnalysisDone();
            this.mDesign.AssumeDesignDone();
        }

        /// <summary>
        /// Only the checker is touched here. Analysis and design keep whatever level they have
        /// reached.
        /// </summary>
        public void AssumeChecksDone() {
            this.mChecker.AssumeResultChecksDone();
        }

        /// <summary>
        /// Reruns both the model check and the results check. The check pipeline has only a full
        /// pass, and it waits again on the analysis flags.
        /// </summary>
        public void RestartValidationChecks() {
            this.mChecker.StartAtBegining();
        }

        public IPipelineProgress Progress => this.mProgress;

        #endregion

        #region Inner Classes

        /// <summary>
        /// Common base for the three inner pipelines. It gives each access to the project that
        /// supplies every stage's input and receives every stage's output.
        /// </summary>
        private abstract class VAPipeline : BasePipeline {
            protected readonly VAProject mProject;
            protected VAPipeline(VAProject project) {
                this.mProject = project;
            }

            /// <summary>
            /// Tied to model size: for example, 50 nodes gives false and 51 gives true. The base
            /// pipeline reads this through the WantDelay override.
            /// </summary>
            protected override bool WantDelay => mProject.Model.AllNodes.Count > 50;

        }

        /// <summary>
        /// Runs the stages from meshing through FEA analysis in State order, and reports through
        /// its Has* properties which project results are present.
        /// </summary>
        private class AnalysisPipeline : VAPipeline, IAnalysisPipeline  {
            private enum State {
                Meshing,
                Disc,
                LoadGen,
                Analysis,
                Done
            }

            /// <summary>
            /// Current stage, also used as the progress level: Meshing is 0, Disc 1, LoadGen 2,
            /// Analysis 3 and Done 4.
            /// </summary>
            private State mLevel;

            public AnalysisPipeline(VAProject project) : base(project) {
                mLevel = State.Meshing;
            }


            #region State Management

            /// <summary>
            /// Any whole-model change discards all progress and sends the level back to Meshing
            /// with status "Canceled".
            /// </summary>
            public override void OnAllLevelChange() {
                Cancel();
                SetMeshingLevel("Canceled");
            }

            /// <summary>
            /// A load change leaves meshing and discretization valid. Running work is cancelled
            /// only when it has already reached load generation, because those results now depend
            /// on stale loads.
            /// </summary>
            public override void OnLoadLevelChange() {
                if (IntoLoadWork) {
                    Cancel();
                    SetLoadLevel("Canceled");
                }
            }

            public void AssumeAnalysisDone() {
                Cancel();
                SetDoneLevel();
            }

            public override void StartAtBegining() {
                CancelThenStart(DoAllAsyncWork, () => SetMeshingLevel("Starting"));
            }

            /// <summary>
            /// If a full pass is still running in Meshing or Disc, nothing is done here. That pass
            /// runs the load stages next anyway, since DoLoadAsyncWork never sets a level below
            /// LoadGen. Otherwise the work restarts from load generation.
            /// </summary>
            public override void StartAtLoads() {
                if (!Running || IntoLoadWork) {
                    CancelThenStart(DoLoadAsyncWork, () => SetLoadLevel("Starting"));
                }
            }

            /// <summary>
            /// The flags chain, so each one needs every earlier stage. For example, HasResults is
            /// false when the project has analysis info but no meshing info.
            /// </summary>
            public bool HasMesh => HasInfo(mProject.MeshingInfo);

            public bool HasMemberDiscretization => HasMesh && HasInfo(mProject.MemberMeshInfo);

            public bool HasGeneratedLoads => HasMemberDiscretization && HasInfo(mProject.LoadGenerationInfo);

            public bool HasResults => HasGeneratedLoads && HasInfo(mProject.AnalysisInfo);

            /// <summary>
            /// The enum value converted to double, for example State.Analysis gives 3.0.
            /// </summary>
            protected override double Offset => (int)mLevel;

            /// <summary>
            /// True once the pipeline has reached load generation or later, the point where a load
            /// change makes the existing work out of date.
            /// </summary>
            private bool IntoLoadWork =>
                mLevel == State.LoadGen ||
                mLevel == State.Analysis ||
                mLevel == State.Done;

            private void SetMeshingLevel(string status) {
                this.mLevel = State.Meshing;
                ProgressLevel = Offset;

                this.Status = status;
            }

            private void SetLoadLevel(string status) {
                this.mLevel = State.LoadGen;
                ProgressLevel = Offset;

                this.Status = status;
            }

            private void SetDoneLevel() {
                this.mLevel = State.Done;
                ProgressLevel = Offset;
                this.Status = "Done";
            }
            #endregion

            #region Asynchronous Work

            /// <summary>
            /// Full pass. Each stage runs only if the one before it returned true, and the
            /// cancellation token is checked before each level change so a cancelled run does not
            /// move the level forward. If any stage returns false, the pass stops at that stage's
            /// level without reaching Done.
            /// </summary>
            private async Task DoAllAsyncWork(CancellationTokenSource source) {
                try {
                    source.Token.ThrowIfCancellationRequested();
                    mLevel = State.Meshing;

                    if (await this.Meshing(source)) {
                        source.Token.ThrowIfCancellationRequested();
                        mLevel = State.Disc;

                        if (await this.DiscretizeMembers(source)) {
                            source.Token.ThrowIfCancellationRequested();
                            mLevel = State.LoadGen;

                            if (await this.LoadGeneration(source)) {
                                source.Token.ThrowIfCancellationRequested();
                                mLevel = State.Analysis;

                                if (await this.Analysis(source)) {
                                    source.Token.ThrowIfCancellationRequested();
                                    SetDoneLevel();
                                }
                            }
                        }
                    }
                } catch (Exception x) {
                    throw x;
                } finally {
                    // Runs whether the pass finishes, stops early or throws, so the progress
                    // reporter never stays open after the work ends.
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Partial pass starting from load generation. It runs only if discretization results
            /// already exist. If they do not, nothing runs and the level stays where SetLoadLevel
            /// left it, at LoadGen.
            /// </summary>
            private async Task DoLoadAsyncWork(CancellationTokenSource source) {
                try {
                    source.Token.ThrowIfCancellationRequested();
                    if (HasMemberDiscretization) {
                        mLevel = State.LoadGen;
                        if (await this.LoadGeneration(source)) {
                            source.Token.ThrowIfCancellationRequested();
                            mLevel = State.Analysis;

                            if (await this.Analysis(source)) {
                                source.Token.ThrowIfCancellationRequested();
                                // Moves the level and progress to Done (4) but does not set
                                // Status, unlike SetDoneLevel.
                                this.mLevel = State.Done;
                                ProgressLevel = Offset;
                            }
                        }
                    }
                } catch (Exception x) {
                    throw x;
                } finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Each stage method hands Run a worker singleton, a status label, the project method
            /// that builds its input and the project method that takes its output.
            /// </summary>
            private async Task<bool> Meshing(CancellationTokenSource source) {
                return await Run(MeshingThread.Instance, "Meshing", mProject.GetMeshingInput, mProject.MeshingDone, source);
            }

            private async Task<bool> DiscretizeMembers(CancellationTokenSource source) {
                return await Run(MemberMeshingThread.Instance, "Generating Combined Members", mProject.GetMemberMeshingInput, mProject.MemberMeshingDone, source);
            }

            private async Task<bool> LoadGeneration(CancellationTokenSource source) {
                return await Run(LoadGenerationThread.Instance, "Area Load Generation", mProject.GetLoadGenerationInput, mProject.LoadGenerationDone, source);
            }

            private async Task<bool> Analysis(CancellationTokenSource source) {
                return await Run(AnalysisThread.Instance, "FEA Analysis", mProject.GetAnalysisInput, mProject.AnalysisDone, source);
            }
            #endregion
        }

        /// <summary>
        /// Checks the model once the mesh and loads exist, then checks the results once the
        /// analysis exists. It waits on the analysis pipeline instead of driving it.
        /// </summary>
        private class CheckPipeline : VAPipeline  {
            private enum State {
                CheckModel,
                CheckResults,
                Done
            }

            private readonly IAnalysisPipeline mAnalysisLine;

            /// <summary>
            /// CheckModel is 0, CheckResults 1 and Done 2, and these numbers become the progress
            /// level.
            /// </summary>
            private State mLevel;

            public CheckPipeline(VAProject project, IAnalysisPipeline analysis) : base(project) {
                mAnalysisLine = analysis;
                mLevel = State.CheckModel;
            }

            #region Generic Managment
            public override void OnAllLevelChange() {
                Cancel();
                SetModelCheckLevel("Canceled");
            }

            /// <summary>
            /// A load change restarts all checking, because the model check itself needs the
            /// generated loads.
            /// </summary>
            public override void OnLoadLevelChange() {
                OnAllLevelChange();
            }

            internal void AssumeResultChecksDone() {
                Cancel();
                SetDoneLevel();
            }

            public override void StartAtBegining() {
                CancelThenStart(DoAllAsyncWork, () => SetModelCheckLevel("Starting"));
            }

            /// <summary>
            /// The check pipeline has no partial restart, so a request to start at loads runs the
            /// full pass.
            /// </summary>
            public override void StartAtLoads() {
                StartAtBegining();
            }

            /// <summary>
            /// The three conditions overlap, because HasGeneratedLoads already requires the mesh
            /// and the discretization.
            /// </summary>
            private bool HasMeshAndLoads() => mAnalysisLine.HasMesh && mAnalysisLine.HasMemberDiscretization && mAnalysisLine.HasGeneratedLoads;
            private bool HasAnalysisResults() => mAnalysisLine.HasResults;

            protected override double Offset => (int)mLevel;

            private bool IntoResults => mLevel != State.CheckModel;

            private void SetModelCheckLevel(string status) {
                this.mLevel = State.CheckModel;
                ProgressLevel = Offset;

                this.Status = status;
            }

            private void SetDoneLevel() {
                this.mLevel = State.Done;
                ProgressLevel = Offset;

                this.Status = "Done";
            }
            #endregion

            /// <summary>
            /// Waits for the analysis mesh and loads, checks the model, then waits for the analysis
            /// results and checks them. Each step runs only if the one before it returned true.
            /// </summary>
            private async Task DoAllAsyncWork(CancellationTokenSource source) {
                try {
                    source.Token.ThrowIfCancellationRequested();
                    mLevel = State.CheckModel;

                    if (await MeshingAndLoads(source)) {
                        source.Token.ThrowIfCancellationRequested();
                        if (await this.CheckModelForErrors(source)) {
                            source.Token.ThrowIfCancellationRequested();
                            mLevel = State.CheckResults;

                            if (await AnalysisResults(source)) {
                                source.Token.ThrowIfCancellationRequested();
                                if(await CheckResultsForErrors(source)) {
                                    source.Token.ThrowIfCancellationRequested();
                                    SetDoneLevel();
                                }

                            }
                        }
                    }

                } catch (Exception x) {
                    throw x;
                } finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Both waits poll a predicate over the analysis pipeline's state, passed as a method
            /// group, and show the given label while they wait.
            /// </summary>
            private async Task<bool> MeshingAndLoads(CancellationTokenSource source) {
                return await WaitForResults(source, HasMeshAndLoads, "Waiting on the mesh and loads");
            }

            private async Task<bool> CheckModelForErrors(CancellationTokenSource source) {
                return await Run(CheckModelThread.Instance, "Checking Model For Errors", mProject.GetModelCheckInput, mProject.ModelCheckDone, source);
            }


            private async Task<bool> AnalysisResults(CancellationTokenSource source) {
                return await WaitForResults(source, HasAnalysisResults, "Waiting on the analysis");
            }

            private async Task<bool> CheckResultsForErrors(CancellationTokenSource source) {
                return await Run(CheckResultsThread.Instance, "Checking Results For Errors", mProject.GetResultsCheckInput, mProject.ResultCheckDone, source);
            }
        }

        /// <summary>
        /// Read-only view of the analysis pipeline. It lets the design and check pipelines test for
        /// existing results without any way to start or cancel analysis work.
        /// </summary>
        private interface IAnalysisPipeline {
            bool HasMesh { get; }
            bool HasMemberDiscretization { get; }
            bool HasGeneratedLoads { get; }
            bool HasResults { get; }
        }

        /// <summary>
        /// Groups members, connections and plates as soon as an analysis mesh exists, then waits
        /// for analysis results before it runs design. Grouping can therefore overlap with load
        /// generation and analysis.
        /// </summary>
        private class DesignPipeline : VAPipeline {
            private enum State {
                AutoGroupMembers,
                AutoGroupConnections,
                AutoGroupPlates,
                Design,
                Done
            }

            private readonly IAnalysisPipeline mAnalysisLine;

            /// <summary>
            /// AutoGroupMembers is 0, AutoGroupConnections 1, AutoGroupPlates 2, Design 3 and Done
            /// 4.
            /// </summary>
            private State mLevel;

            public DesignPipeline(VAProject project, IAnalysisPipeline analysis) : base(project) {
                mAnalysisLine = analysis;
                mLevel = State.AutoGroupMembers;
            }


            #region State Management

            public override void OnAllLevelChange() {
                Cancel();
                SetGroupLevel("Canceled");
            }

            /// <summary>
            /// Grouping does not depend on loads, so only a pipeline that has reached design is
            /// cancelled and sent back to the Design level.
            /// </summary>
            public override void OnLoadLevelChange() {
                if (IntoDesign) {
                    Cancel();
                    SetDesignLevel("Canceled");
                }
            }

            public override void OnDesignLevelChange() {
                // Starting back at grouping because the design has to be redone.
                OnAllLevelChange();
            }

            public void AssumeDesignDone() {
                Cancel();
                SetDoneLevel();
            }

            public override void StartAtBegining() {
                CancelThenStart(DoAllAsyncWork, () => SetGroupLevel("Starting"));
            }

            /// <summary>
            /// If grouping is still running, this call does nothing, because the full pass reaches
            /// design after grouping anyway. Otherwise only the design stage runs again.
            /// </summary>
            public override void StartAtLoads() {
                if (!Running || IntoDesign) {
                    CancelThenStart(DoDesignAsyncWork, () => SetDesignLevel("Starting"));
                }
            }

            /// <summary>
            /// Redirects to a full restart, so grouping runs again before design.
            /// </summary>
            public override void StartAtDesign() {
                StartAtBegining();
            }

            protected override double Offset => (int)mLevel;

            private bool HasAnalysisMesh() => mAnalysisLine.HasMesh;
            private bool HasAnalysisResults() => mAnalysisLine.HasResults;

            /// <summary>
            /// True once grouping is finished, the point where changed loads make the design out of
            /// date.
            /// </summary>
            private bool IntoDesign => 
                mLevel == State.Design ||
                mLevel == State.Done;

            private void SetDesignLevel(string status) {
                mLevel = State.Design;
                ProgressLevel = Offset;

                this.Status = status;
            }

            private void SetGroupLevel(string status) {
                this.mLevel = State.AutoGroupMembers;
                ProgressLevel = Offset;

                this.Status = status;
            }

            private void SetDoneLevel() {
                this.mLevel = State.Done;
                ProgressLevel = Offset;
                this.Status = "Done";
            }
            #endregion

            #region Asynchronous Work

            /// <summary>
            /// Waits only for the mesh before grouping, then waits for analysis results just before
            /// design. The level moves to Design before that wait, so progress shows Design while
            /// it waits.
            /// </summary>
            private async Task DoAllAsyncWork(CancellationTokenSource source) {
                try {
                    source.Token.ThrowIfCancellationRequested();
                    mLevel = State.AutoGroupMembers;

                    if (await AnalysisMeshing(source)) {
                        source.Token.ThrowIfCancellationRequested();
                        if (await AutoGroupMembers(source)) {
                            source.Token.ThrowIfCancellationRequested();
                            mLevel = State.AutoGroupConnections;

                            if (await AutoGroupConnections(source)) {
                                source.Token.ThrowIfCancellationRequested();
                                mLevel = State.AutoGroupPlates;

                                if (await AutoGroupPlates(source)) {
                                    source.Token.ThrowIfCancellationRequested();
                                    mLevel = State.Design;

                                    if (await AnalysisResults(source)) {
                                        source.Token.ThrowIfCancellationRequested();
                                        if (await Design(source)) {
                                            source.Token.ThrowIfCancellationRequested();
                                            SetDoneLevel();
                                        }
                                    }
                                }
                            }
                        }
                    }
                } catch (Exception x) {
                    throw x;
                } finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// Skips grouping, so it relies on the groups from an earlier pass. It still waits for
            /// the mesh and then the results before it runs design.
            /// </summary>
            private async Task DoDesignAsyncWork(CancellationTokenSource source) {
                try {
                    source.Token.ThrowIfCancellationRequested();
                    mLevel = State.Design;

                    if (await AnalysisMeshing(source)) {
                        source.Token.ThrowIfCancellationRequested();
                        if (await AnalysisResults(source)) {
                            source.Token.ThrowIfCancellationRequested();
                            if (await Design(source)) {
                                source.Token.ThrowIfCancellationRequested();
                                this.mLevel = State.Done;
                                ProgressLevel = Offset;
                            }
                        }
                    }
                } catch (Exception x) {
                    throw x;
                } finally {
                    mProgress.Reset();
                }
            }

            /// <summary>
            /// When the project needs no auto grouping, an empty history goes straight to the
            /// project's done handler and the stage counts as a success without starting a worker.
            /// </summary>
            private async Task<bool> AutoGroupMembers(CancellationTokenSource source) {
                if (!mProject.NeedAutoGrouping) {
                    this.mProject.MemberAutoGroupDone(AutoGroup.History.Empty);
                    return true;
                }
                return await Run(AutoGroupThread.Instance, "Creating Design Groups", mProject.GetAutoGroupInput, mProject.MemberAutoGroupDone, source);
            }

            /// <summary>
            /// Same shortcut as member grouping, checked against NeedAutoMeshing and using an empty
            /// AutoMesh history.
            /// </summary>
            private async Task<bool> AutoGroupPlates(CancellationTokenSource source) {
                if (!mProject.NeedAutoMeshing) {
                    this.mProject.PlateAutoGroupDone(AutoMesh.History.Empty);
                    return true;
                }
                return await Run(AutoMeshThread.Instance, "Creating Design Meshes", mProject.GetAutoMeshInput, mProject.PlateAutoGroupDone, source);
            }

            /// <summary>
            /// Unlike members and plates, connection grouping has no shortcut and always runs its
            /// worker.
            /// </summary>
            private async Task<bool> AutoGroupConnections(CancellationTokenSource source) {
                return await Run(AutoConnectionThread.Instance, "Creating Connection Groups", mProject.GetAutoConnectionInput, mProject.ConnectionAutoGroupDone, source);
            }

            private async Task<bool> AnalysisMeshing(CancellationTokenSource source) {
                return await WaitForResults(source, HasAnalysisMesh, "Waiting on the mesh");
            }

            private async Task<bool> AnalysisResults(CancellationTokenSource source) {
                return await WaitForResults(source, HasAnalysisResults, "Waiting on the analysis");
            }

            private async Task<bool> Design(CancellationTokenSource source) {
                return await Run(DesignThread.Instance, "Design", mProject.GetDesignInput, mProject.DesignDone, source);
            }
            #endregion
        }


        /// <summary>
        /// Combines the analysis and design progress reporters into one progress stream. It also
        /// exposes all three pipelines' levels and statuses, read live from the parent each time.
        /// The checker's reporter is exposed but is not subscribed to here.
        /// </summary>
        private class TripleProgress : IXRARIX.Core.Utility.EventTaskProgress, ITriplePipelineProgress, IPipelineProgress {
            private TriplePipeline mParent;

            public TripleProgress(TriplePipeline parent) {
                this.mParent = parent;

                // A start on either reporter opens a new task under that reporter's name, and
                // progress from either one is passed through ReportProgress.
                AnalysisProgress.StartEvent += (s, e) => StartNew(AnalysisProgress.TaskName);
                AnalysisProgress.CloseEvent += (s, e) => RequestClose();
                AnalysisProgress.ProgressEvent += ReportProgress;

                DesignProgress.StartEvent += (s, e) => StartNew(DesignProgress.TaskName);
                DesignProgress.CloseEvent += (s, e) => RequestClose();
                DesignProgress.ProgressEvent += ReportProgress;
            }

            /// <summary>
            /// Closes the current task, then reopens it with whichever reporter is still open so a
            /// task still running stays visible. Analysis is tried first.
            /// </summary>
            private void RequestClose() { 
                Reset();

                if (AnalysisProgress.IsOpen) {
                    Report(AnalysisProgress);
                } else if (DesignProgress.IsOpen) {
                    Report(DesignProgress);
                }
            }

            /// <summary>
            /// Replays the reporter's current percent, message and cycle as if it had just raised a
            /// progress event.
            /// </summary>
            private void Report(IXRARIX.Core.Utility.EventTaskProgress p) {
                this.ReportProgress(p, new Core.Utility.ProgressEventArgs(p.ProgressPercent, p.ProgressMessage, p.Cycle));
            }

            /// <summary>
            /// Expects the sender to be an EventTaskProgress, for its task name. If no task is
            /// open, one is started first. The percent is scaled to a fraction, so 45 becomes 0.45.
            /// </summary>
            private void ReportProgress(object sender, Core.Utility.ProgressEventArgs e) {
                IXRARIX.Core.Utility.EventTaskProgress p = sender as IXRARIX.Core.Utility.EventTaskProgress;
                if (!IsOpen) {
                    this.StartNew(p.TaskName);
                }

                ReportProgress(e.Message, e.Percent / 100d, e.Cycle);
            }

            #region Analysis

            /// <summary>
            /// Each property reads the parent's pipeline on every call, so it always reflects the
            /// current level and status.
            /// </summary>
            public double AnalysisLevel => mParent.mAnalysis.ProgressLevel;
            public string AnalysisStatus => mParent.mAnalysis.Status;
            public IXRARIX.Core.Utility.EventTaskProgress AnalysisProgress => mParent.mAnalysis.ProgressReporter;

            #endregion

            #region Design

            public double DesignLevel => mParent.mDesign.ProgressLevel;
            public string DesignStatus => mParent.mDesign.Status;
            public IXRARIX.Core.Utility.EventTaskProgress DesignProgress => mParent.mDesign.ProgressReporter;

            #endregion

            #region Checker

            public double CheckerLevel => mParent.mChecker.ProgressLevel;
            public string CheckerStatus => mParent.mChecker.Status;
            public IXRARIX.Core.Utility.EventTaskProgress CheckerProgress => mParent.mChecker.ProgressReporter;
            #endregion
        }
    
        #endregion


    }
}
