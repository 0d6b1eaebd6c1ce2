/*
 * Receives finished background jobs (model check, result check, auto-grouping of members, plates
 * and connections, and design), stores each job's TaskInfo and results on the project, and passes
 * a Change to the report manager and the task-done messenger. Whether a stage counts as done
 * depends only on whether its TaskInfo field is non-null. The jump methods copy those fields and
 * cloned results from another project. They then either tell the pipeline to treat the stages as
 * finished or restart it at the first stage that is missing. After an analysis error,
 * PlaceResultNote shows the error text as a note near the failing object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
 
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.VisualAnalysis.Data.Pipeline;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.LoadGeneration;
using IXRARIX.Core.Pipeline;
 
namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// the complete data for the visual analysis module
    /// </summary>
    public partial class VAProject : IReadOnlyVAProject
    {
        #region class dummyChange
 
        /// <summary>
        /// A Change whose ElimiateDuplicates override does nothing, so it can be built from a
        /// ChangeType alone.
        /// </summary>
        class DummyChange : Change
        {
            public DummyChange(ChangeType t) : base(t) { }
            
            public override void ElimiateDuplicates() { }
        }
 
        #endregion

        #region class Clone

        /// <summary>
        /// Holds a model and criteria as a pair; the second constructor builds the pair as deep
        /// copies of a project's own.
        /// </summary>
        private class Clone
        {
            private readonly VAModel mModel;
            private readonly VACriteria mCriteria;

            public VAModel Model
            {
                get { return mModel; }
            }

            public VACriteria Criteria
            {
                get { return mCriteria; }
            }

            public Clone(VAModel model, VACriteria criteria)
            {
                mModel = model;
                mCriteria = criteria;
            }

            /// <summary>
            /// A copy of the project's criteria and model, which background work reads while the
            /// project goes on changing.
            /// </summary>
            public Clone(VAProject project)
            {
                mCriteria = project.mCriteria.DeepClone();
                // The criteria are cloned first because the model clone is handed the new criteria
                // rather than the project's.
                mModel = project.mModel.DeepClone(new VAReadReference(), mCriteria);
            }
        }

        #endregion
 
        #region accessors
 
        /// <summary>
        /// Gets the progress.
        /// </summary>
        public IPipelineProgress Progress
        {
            // Passes through the pipeline's progress object; this project keeps no progress state
            // of its own.
            get { return mPipeLine.Progress; }
        }
 
 
 
 
 
 
 
 
        /// <summary>
        /// Runs only when the analysis error names an item ID and has at least one detail line. The
        /// item is looked up by ID among the model's selectable objects, and if none matches, no
        /// note is added.
        /// </summary>
        private void PlaceResultNote()
        {
 
            if (mAnalysisInfo?.Error?.ItemID != null && mAnalysisInfo.Error.Details.Any())
            {
                var problemZone = Model.AllSelectableObjects.FirstOrDefault(o => o.ID == mAnalysisInfo.Error.ItemID.Value);
 
                if (problemZone != null)
                {
                    var text = String.Join(".  ", mAnalysisInfo.Error.Details);
                    // Lines break near 40 characters, and the text stops after about 250
                    // characters so the note stays small.
                    text = Shorten(text, 40, 250);
 
 
                    Point3D point = new Point3D(problemZone.AnnotationPoint);
                    // Moves the note away from the object by a tenth of the model's size on each
                    // axis. For a model 100 by 50 by 20, it is moved by (10, 5, 2).
                    point.X += mModel.Size.X / 10.0;
                    point.Y += mModel.Size.Y / 10.0;
                    point.Z += mModel.Size.Z / 10.0;
                    AddNote(new StickeyNote(
                        "AnalysisError",
                        text,
                        point,
                        problemZone,
                        StickeyNote.NoteType.Relative3D,
                        StickeyNote.NoteView.ResultViewNote));
                }
            }
        }
 
        /// <summary>
        /// Wraps text by turning the first space found after more than lineLength characters since
        /// the last break into a newline. It cuts the text once the index passes totalLength. With
        /// totalLength 250, the cut happens at i = 251, so 252 source characters are kept, then
        /// "..." is added.
        /// </summary>
        static string Shorten(string source, int lineLength, int totalLength)
        {
            string output = "";
            int r = 0;
            // Joining details that already end in a period with ".  " gives "..". One pass turns
            // "Bad load..  Check" into "Bad load.  Check", while "..." becomes "..".
            source = source.Replace("..", ".");
            for (int i = 0; i < source.Length; i++)
            {
                r++;
                // r counts characters since the last break. With lineLength 40, the break waits
                // for r to reach 41 on a space, and the space is replaced by the newline rather
                // than kept.
                if (r > lineLength && source[i] == ' ')
                {
                    output += "\n";
                    r = 0;
                }
                else
                {
                    output += source[i] + "";
                    if (i > totalLength)
                    {
                        output += "...";
                        return output;
                    }
                }
            }
 
            return output;
        }
 
 
 
 
 
 
 
 
        #region new Messages from jobs
 
        /// <summary>
        /// With a null result, only the Change is sent. On error, the earlier check data is kept
        /// but the TaskInfo is still stored, so IsModelCheckDone becomes true after a failed check
        /// too.
        /// </summary>
        internal void ModelCheckDone(ModelCheckResult result)
        {
            Change change = new Change(ChangeType.ModelCheckDone);
 
            if (result != null)
            {
                SetError(change, result);
                if (change.ErrorMsg == null)
                {
                    mModelCheck = result.Information;
                }
                mCheckModelInfo = result.TaskInfo;
            }
            TaskDone(change);
        }
 
        /// <summary>
        /// Works like ModelCheckDone: results are replaced only when the TaskInfo carries no error
        /// heading, while the TaskInfo is stored either way.
        /// </summary>
        internal void ResultCheckDone(ResultCheckResult result)
        {
            Change change = new Change(ChangeType.ResultCheckDone);
 
            if (result != null)
            {
                SetError(change, result);
                if (change.ErrorMsg == null)
                {
                    mResultChecks = result.Results;
                }
                mCheckResultsInfo = result.TaskInfo;
            }
            TaskDone(change);
        }
 
        /// <summary>
        /// The design project fills the change before FinishChange runs, and TaskDone comes last,
        /// so listeners get the finished change.
        /// </summary>
        internal void MemberAutoGroupDone(AutoGroup.History result)
        {
            Change change = AutoGroupChange();
            mDesignProject.OnAutoGroupFinished(result, change);
            if (result != null)
            {
                mAGMembersInfo = result.TaskInfo;
            }
            FinishChange(change);
            TaskDone(change);
        }
 
        internal void PlateAutoGroupDone(AutoMesh.History result)
        {
            Change change = AutoGroupChange();
            mDesignProject.OnAutoMeshFinished(result,change);
            if (result != null)
            {
               mAGPlatesInfo =result.TaskInfo;
            }
            FinishChange(change);
            TaskDone(change);
        }
 
        internal void ConnectionAutoGroupDone(AutoConnections.History result)
        {          
            Change change = AutoGroupChange();
            mDesignProject.OnAutoConnectionFinished(result,change);
            if (result != null)
            {
                mAGConnectionInfo =result.TaskInfo;
            }
            FinishChange(change);
            TaskDone(change);
        }
 
        /// <summary>
        /// Every auto-group callback starts from a Data change marked IsAutoGroup.
        /// </summary>
        private Change AutoGroupChange()
        {
            return new Change(ChangeType.Data)
            {
                IsAutoGroup = true
            };
        }
 
        internal void DesignDone(DesignResult result)
        {
            // Here the design project builds the Change from the result, unlike the other
            // callbacks, which build their own.
            Change change = mDesignProject.DesignDone(result);
                
            if (result != null)
            {
                mDesignInfo = result.TaskInfo;
            }
            TaskDone(change);
        }
 
        /// <summary>
        /// ErrorMsg ends up null when the result, its TaskInfo or its Error is null, and the
        /// callers treat that as success.
        /// </summary>
        static void SetError(Change change, IPipelineResult result)
        {
            change.ErrorMsg = result?.TaskInfo?.Error?.Heading;
        }
 
 
        #endregion
 
        #region jobs done
 
        /// <summary>
        /// The report manager is told about the change before the messenger passes it on.
        /// </summary>
        private void TaskDone(Change change)
        {
            mReportManager.OnChange(change);
            mTaskDoneMessenger(change);
        }
 
        #endregion
        #region info
 
        /// <summary>
        /// Gets the meshing info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo MeshingInfo
        {
            get { return mMeshingInfo; }
        }
 
        /// <summary>
        /// Gets the member mesh info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo MemberMeshInfo
        {
            get { return mMemberMeshInfo; }
        }
 
        /// <summary>
        /// Gets the load generation info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo LoadGenerationInfo
        {
            get { return mLoadGenerationInfo; }
        }
 
        /// <summary>
        /// Gets the analysis info.
        /// </summary>
        public AnalysisTaskInfo AnalysisInfo
        {
            get { return mAnalysisInfo; }
        }
 
        /// <summary>
        /// Gets the check model info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo CheckModelInfo
        {
            get { return mCheckModelInfo; }
        }
 
        /// <summary>
        /// Gets the check results info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo CheckResultsInfo
        {
            get { return mCheckResultsInfo; }
        }
 
        /// <summary>
        /// Gets the member autogroup info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo AGMembersInfo
        {
            get { return mAGMembersInfo; }
        }
 
        /// <summary>
        /// Gets the plate autogroup info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo AGPlatesInfo
        {
            get { return mAGPlatesInfo; }
        }
 
        /// <summary>
        /// Gets the connection autogroup info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo AGConnectionInfo
        {
            get { return mAGConnectionInfo; }
        }
 
        /// <summary>
        /// Gets the design info.
        /// </summary>
        public IXRARIX.Core.Pipeline.TaskInfo DesignInfo
        {
            get { return mDesignInfo; }
        }
 
        #endregion
 
        #region WasDone
 
        /// <summary>
        /// Gets a value indicating whether this instance is mesh done.
        /// </summary>
        public bool IsMeshDone
        {
            // Each IsXDone property is true as soon as its TaskInfo is set. The check callbacks
            // set it even on failure, and the jump methods set it by copying from another project.
            get
            {
                return mMeshingInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is member mesh done.
        /// </summary>
        public bool IsMemberMeshDone
        {
            get
            {
                return mMemberMeshInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is load generation done.
        /// </summary>
        public bool IsLoadGenerationDone
        {
            get
            {
                return mLoadGenerationInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is analysis done.
        /// </summary>
        public bool IsAnalysisDone
        {
            get
            {
                return mAnalysisInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is model check done.
        /// </summary>
        public bool IsModelCheckDone
        {
            get
            {
                return mCheckModelInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is result check done.
        /// </summary>
        public bool IsResultCheckDone
        {
            get
            {
                return mCheckResultsInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is member auto group done.
        /// </summary>
        public bool IsAGMembersDone
        {
            get
            {
                return mAGMembersInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is plate auto group done.
        /// </summary>
        public bool IsAGPlatesDone
        {
            get
            {
                return mAGPlatesInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is connection auto group done.
        /// </summary>
        public bool IsAGConnectionDone
        {
            get
            {
                return mAGConnectionInfo != null;
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance is task design done.
        /// </summary>
        public bool IsDesignDone
        {
            get
            {
                return mDesignInfo != null;
            }
        }
 
        #endregion
 
 
 
        #endregion
 
 
        #region jump
 
        /// <summary>
        /// Jumps from another project to the design
        /// </summary>
        public void JumpToDesign(IProject _other)
        {
            // The cast throws InvalidCastException if the other project is not a VAProject.
            VAProject other = (VAProject)_other;
            AdoptResultsToDesign(other);
 
            Change change = new Change(ChangeType.Data);
            // Checks and design start only if every analysis stage was adopted. Otherwise
            // JumpOrStartAnalysis has already restarted the pipeline from the beginning.
            if (JumpOrStartAnalysis(change))
            {
                JumpOrStartChecks(change);
                StartAtDesign(change);
            }
        }
 
 
        /// <summary>
        /// Jumps from another project to the end
        /// </summary>
        public void JumpAll(IProject _other)
        {
            VAProject other = (VAProject)_other;
            // Same as JumpToDesign, but the design results are adopted too, so design restarts
            // only if one of its four stages is missing.
            AdoptAllResults(other);
 
            Change change = new Change(ChangeType.Data);
            if (JumpOrStartAnalysis(change))
            {
                JumpOrStartChecks(change);
                JumpOrStartDesign(change);
            }
            
        }
 
        private bool JumpOrStartAnalysis(Change change)
        {
            // All four stages must have TaskInfo. If one is missing, a fresh Data change restarts
            // everything, and the caller skips the later stages.
            if (IsMeshDone && IsMemberMeshDone && IsLoadGenerationDone && IsAnalysisDone)
            {
                mPipeLine.AssumeAnalysisDone();
                return true;
            }
            else
            {
                StartAtBegining(new Change(ChangeType.Data));
                return false;
            }
        }
 
 
        private bool JumpOrStartDesign(Change change)
        {
            if (IsAGMembersDone && IsAGConnectionDone && IsAGPlatesDone && IsDesignDone)
            {
                mPipeLine.AssumeDesignDone();
                return true;
            }
            else
            {
                StartAtDesign(change);
                return false;
            }
        }
 
        private bool JumpOrStartChecks(Change change)
        {
            // Both checks are kept or both are redone: when either is missing, both results are
            // deleted before validation restarts.
            if (IsModelCheckDone && IsResultCheckDone)
            {
                mPipeLine.AssumeChecksDone();
                return true;
            }
            else
            {
                DeleteModelChecks(change);
                DeleteResultChecks(change);
                mPipeLine.RestartValidationChecks();
                return false;
            }
        }
 
 
        private void AdoptAllResults(VAProject other)
        {
            AdoptResultsToDesign(other);
            AdoptDesign(other);
        }
 
        private void AdoptResultsToDesign(VAProject other)
        {
            // BlastAllWork runs before anything is read from the other project.
            BlastAllWork();
 
            // This referencer, built from this project's model and load manager, is handed to each
            // DeepClone below, so the copies are built with this project's references.
            VAReadReference referencer = mModel.BuildReadReference().Add(mLoadManager.BuildReadReference());
 
 
            var otherMesh = other.mModel.Mesh;
            if (otherMesh != null)
            {
                // The mesh is cloned only when the other project has one, but mMeshingInfo is
                // copied either way and can be null.
                var myMesh = otherMesh.DeepClone(referencer);
                mModel.SetMesh(myMesh);
            }
            mMeshingInfo = other.mMeshingInfo;
 
            //because visual may not
            CreateMeshedDesignPlates(new Change(ChangeType.Data));

            // Member mesh results, model checks and result checks are assigned directly rather
            // than passed through DeepClone.
            mModel.MemberMeshResults = other.Model.MemberMeshResults;
            mMemberMeshInfo = other.mMemberMeshInfo;
 
            mModelCheck = other.mModelCheck;
            mCheckModelInfo = other.mCheckModelInfo;
 
            // Clones the other project's service and time-history cases through the referencer.
            IXRARIX.VisualAnalysis.Data.Loads.LoadManager.CloneGeneratedLoads(other.mLoadManager.ServiceCases, other.mLoadManager.TimeHistoryCases, referencer);
            mLoadGenerationInfo = other.mLoadGenerationInfo;
 
            // Cloned analysis results are appended to mResults, not swapped in.
            mResults.AddRange(other.mResults.Select(c => c.DeepClone(referencer)));
            mAnalysisInfo = other.mAnalysisInfo;

            mResultChecks = other.mResultChecks;
            mCheckResultsInfo = other.mCheckResultsInfo;
        }
 
        /// <summary>
        /// Copies design results through the design project along with the four design TaskInfos,
        /// so IsDesignDone and the auto-group flags match the other project.
        /// </summary>
        private void AdoptDesign(VAProject other)
        {
            mDesignProject.AdoptResults(other.mDesignProject);
            mAGMembersInfo = other.mAGMembersInfo;
            mAGPlatesInfo = other.mAGPlatesInfo;
            mAGConnectionInfo = other.mAGConnectionInfo;
            mDesignInfo = other.mDesignInfo;
        }
 
 
 
        #endregion
    }
}
