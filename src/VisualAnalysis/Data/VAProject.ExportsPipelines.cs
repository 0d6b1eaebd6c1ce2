/*
 * Wraps report-setting and sticky-note edits as Change objects, exposes read-only views of the
 * mesh, generated loads, results and design data, and drives the staged analysis pipeline. The
 * Delete* methods cascade: each level removes its own output and everything computed after it,
 * while the Invalidate* and StartAt* methods also tell mPipeLine which level changed. Pipeline
 * stages ask for their data through the Get*Input(copy) methods. When copy is true, the data comes
 * from a lazily built Clone of the model and criteria, and loads and results are deep-cloned
 * against it. Completion callbacks such as MeshingDone clear downstream data, register new
 * objects, record task info and end with TaskDone.
 */
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members;
using IXRARIX.FEA;
using IXRARIX.FEA.Engine;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Pipeline;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;


using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.VisualAnalysis.Data.Meshing;

namespace IXRARIX.VisualAnalysis.Data
{
  using static IXRARIX.Core.Utility.FunctionalExtensions;

  /// <summary>
  /// Container for handling all data relating to a visual analysis project.
  /// </summary>
  public partial class VAProject : IReadOnlyVAProject, IProjectData, IProject<Change>, IProject
  {
    //
    // Report
    //
    public Change ActiveReportDesignConciseness(Conciseness detail)
    {
      // Each report-setting method creates a ReportSettings change, lets the report manager record
      // into it, and returns it without calling FinishChange, unlike the note methods below.
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportDesignConciseness(detail, change);
      return change;
    }

    public Change ActiveReportPlane(PlaneFilter plane)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportPlane(plane, change);
      return change;
    }

    public Change ActiveReportDesignShowInput(bool value)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportDesignShowInput(value, change);
      return change;
    }

    public Change ActiveReportShowExtremes(ExtremeFilter value)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportShowExtremes(value, change);
      return change;
    }

    public Change ActiveReportColumnsChanged(IReadOnlyList<ITableColumn> newCols)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportColumnsChanged(newCols, change);
      return change;
    }

    public Change ActiveReportServiceCaseFilter(IReadOnlyList<string> caseNames)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportServiceCaseFilter(caseNames, change);
      return change;
    }

    public Change ActiveReportResultCaseFilter(IReadOnlyList<string> caseNames)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportResultCaseFilter(caseNames, change);
      return change;
    }

    public Change ActiveReportMemberResultLocations(int locations)
    {
      var change = new Change(ChangeType.ReportSettings);
      mReportManager.ActiveReportMemberResultLocations(locations, change);
      return change;
    }

    /// <summary>
    /// Saves the current report as a template.
    /// </summary>
    /// <param name="name">The name of the template.</param>
    public Change SaveActiveReportAsStyle(string name)
    {
      // Template edits are tagged ReportTemplate rather than ReportSettings.
      var change = new Change(ChangeType.ReportTemplate);
      mReportManager.SaveActiveReportAsStyle(name, change);
      return change;
    }

    /// <summary>
    /// Removes the report templates.
    /// </summary>
    /// <param name="styles">The templates to remove.</param>
    public Change RemoveStyles(IEnumerable<ITextReport> styles)
    {
      var change = new Change(ChangeType.ReportTemplate);
      mReportManager.RemoveStyles(styles, change);
      return change;
    }

    public Change UnitsChange()
    {
      // A units change is passed only to the report manager here and is returned without
      // FinishChange.
      var change = new Change(ChangeType.Units);
      mReportManager.OnChange(change);
      return change;
    }


    public IEnumerable<StickeyNote> Notes => mStickeyNotes;

    public Change AddNote(StickeyNote note)
    {
      Debugging.AssertObject(note, "note sent to VAProject.AddNode");
      var change = new Change(ChangeType.Data);
      mStickeyNotes.Add(note, change);
      // Note edits are finished here before being returned, unlike the report-setting changes
      // above.
      FinishChange(change);
      return change;
    }

    public Change ModifyNote(StickeyNote original, StickeyNote template)
    {
      var change = new Change(ChangeType.Data);
      mStickeyNotes.Modify(original, template, change);
      FinishChange(change);
      return change;
    }


    public Change ExportToQuickFooting(string vaFileName)
    {
      // Export reports failure through the static QuickFooting.LastError rather than by throwing,
      // so that text is copied onto the returned change.
      QuickFooting.Export(this, vaFileName);
      return new Change(ChangeType.DesignDone) {ErrorMsg=QuickFooting.LastError};
    }

    public bool CanExportToLegacy
    {
      get
      {
        // All three preparatory tasks must have run without error. A null info means the task has
        // not run yet or its output was removed by one of the Delete* methods below.
        return MeshingInfo != null
            && MeshingInfo.Error == null
            && MemberMeshInfo != null
            && MemberMeshInfo.Error == null
            && LoadGenerationInfo != null
            && LoadGenerationInfo.Error == null
            ;
      }
    }

    /// <summary>
    /// Returns an error message or null. Null covers success, cancellation and a null project from
    /// GetFEAProject, so the return value alone cannot tell these apart.
    /// </summary>
    public string ExportLegacy(string command, string filePath, CancelTaskProgress progress)
    {
      try
      {
        // Cancelling is allowed only while the export runs, and the finally block switches it back
        // off on every path.
        progress.CanCancel = true;
        var result = GetFEAProject(progress);
        if (result == null)
          return null;
        if (result.Error != null)
          return result.Error;
        return WriteLegacy((StructuralProject)result, filePath, command, progress);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        // Any other exception is turned into a user-facing message built from ex.Message instead
        // of propagating.
        return "Failed to export the project.\nDetails: " + ex.Message;
      }
      finally
      {
        progress.CanCancel = false;
      }
      // Reached only after an OperationCanceledException, which is swallowed so that a cancelled
      // export returns null.
      return null;
    }

    private string WriteLegacy(StructuralProject feaProject, string filePath, string command, CancelTaskProgress progress)
    {
      return IXRARIX.FEA.Engine.WriteLegacyVAP.Write(filePath, feaProject, 0, 0, progress, command);
    }


    private Return<StructuralProject> GetFEAProject(CancelTaskProgress progress)
    {
      // Builds from the live model, loads and criteria, not the clone. It passes 0 as the last
      // argument, where GetAnalysisInput passes the load-generation MaxMissing value.
      var input = new AnalysisInput(mModel, mLoadManager, mCriteria, 0);
      // progress.ThrowIfCanceled is handed to the controller as its cancellation callback, so
      // cancelling through progress can stop project creation.
      var controller = new FEAController(input, progress, progress.ThrowIfCanceled);

      var project = controller.CreateProject();
      return project;
    }


    /// <summary>
    /// Mesh data from meshing service.
    /// </summary>
    public MeshData Mesh
    {
      get { return mModel.Mesh; }
    }

    public MemberMeshResult MemberMeshResults => mModel.MemberMeshResults ;

    public IEnumerable<AreaMemberLoad> GeneratedMemberLoads
    {
      get
      {
        // Builds a new list on every read, so callers get a snapshot. Only service cases are
        // included, not time-history cases.
        return mLoadManager.ServiceCases.SelectMany(sc => sc.GeneratedMemberLoads).ToList();
      }
    }

    public IEnumerable<AreaPlateLoad> GeneratedPlateLoads
    {
      get
      {
        return mLoadManager.ServiceCases.SelectMany(sc => sc.GeneratedPlateLoads).ToList();
      }
    }

    public IReadOnlyList<ResultCase> Results
    {
      get { return mResults; }
    }

    public ModelCheckInformation ModelCheck
    {
      get { return mModelCheck; }
    }

    public ResultCheckInformation ResultCheck
    {
      get { return mResultChecks; }
    }

    /// <summary>
    /// All design members found in the design project.
    /// </summary>
    public IEnumerable<DesignMember> DesignMembers => mDesignProject.DesignMembers;

    /// <summary>
    /// All design plates found in the design project.
    /// </summary>
    public IEnumerable<DesignPlate> DesignPlates => mDesignProject.DesignPlates;

    //
    //
    // ---------------- [XampleInvalidate] ------------------------
    //
    // Main invalidate commands, which stops all current work.
    //
    // Basically there are three major levels:
    //  1. Mesh - the model / mesh has changed
    //  2. Load Level - loads have changed, or model has changed
    //  3. Design Level - criteria, or other fundamental design parameters changed.
    //
    #region Working with VAProject

    private void DeleteMesh(Change change)
    {
      // The dummy change only collects the removed mesh objects for UnRegisterObjects. The
      // caller's change records the deletion through the DeleteMesh flag instead.
      var dummyChange = new DummyChange(ChangeType.Data);
      // The clone is reset first so that the next Get*Input(true) copies the current model rather
      // than reusing a copy that still holds the old mesh.
      ResetModelClone();
      mModel.DeleteMesh(dummyChange);
      UnRegisterObjects(dummyChange);
      change.DeleteMesh = true;
      mMeshingInfo = null;
    }

    private void DeleteMemberMesh(Change change)
    {
      // As with DeleteMesh, the clone is reset so copy-based inputs stop seeing the old member
      // mesh.
      ResetModelClone();
      mModel.DeleteMemberMesh();
      change.DeleteMemberMesh = true;
      mMemberMeshInfo = null;
    }

    private void DeleteGeneratedLoads(Change change)
    {
      // Generated member and plate loads are held by each area load, so clearing them across all
      // loaded cases removes every generated load at once.
      foreach (var areaLoad in mLoadManager.LoadedCases.SelectMany(lc => lc.AreaLoads))
        areaLoad.PrivateProjectClearLoads();

      change.DeleteAreaLoads = true;
      // A null info marks load generation as not done, which also makes CanExportToLegacy false.
      mLoadGenerationInfo = null;
    }

    private void DeleteAnalysisResults(Change change)
    {
      // Each result object was registered on its own in AnalysisDone, so all of them are
      // unregistered through a dummy change before mResults is cleared.
      var dummyChange = new DummyChange(ChangeType.Data);
      dummyChange.RemoveRange(mResults.SelectMany(rc => rc.Results));
      UnRegisterObjects(dummyChange);
      mResults.Clear();
      mDesignProject.OnDeleteAnalysisResults();
      mAllSelectableResultObjectCache = null;
      change.DeleteAnalysisResults = true;
      mAnalysisInfo = null;
      // Result-tied sticky notes are removed through a separate change that is finished at once,
      // not through the change passed in.
      DeleteResultStickyNotes();
    }

    private void DeleteResultStickyNotes()
    {
      // Tee runs the lambda on the new change and returns that same change, so it can go straight
      // to FinishChange.
      FinishChange(new Change(ChangeType.Data).Tee(c => mStickeyNotes.RemoveResultNotes(c)));
    }

    private void DeleteDesignResults(Change change)
    {
      mDesignProject.DeleteResults(change);
      mDesignInfo = null;
    }

    /// <summary>
    /// Only the auto-group task info for members, plates and connections is cleared, marking those
    /// tasks as not done. The change argument is not touched.
    /// </summary>
    private void DeleteAutoGroupInfo(Change change)
    {
      mAGMembersInfo = null;
      mAGPlatesInfo = null;
      mAGConnectionInfo = null;
    }

    private void DeleteOptimizedSections(Change change)
    {
      mDesignProject.DeleteOptimizedSections(change);
    }

    private void DeleteModelChecks(Change change)
    {
      mModelCheck = null;
      change.DeleteModelChecks = true;
      mCheckModelInfo = null;
    }

    private void DeleteResultChecks(Change change)
    {
      mResultChecks = null;
      change.DeleteResultChecks = true;
      mCheckResultsInfo = null;
    }

    /// <summary>
    /// This is the top of the cascade: all results ⊃ from loads ⊃ from analysis ⊃ from design. For
    /// example, a load edit reaches InvalidateLoads. That keeps both meshes but deletes model
    /// checks, generated loads, analysis results, result checks, optimized sections and design
    /// results.
    /// </summary>
    private void DeleteAllResults(Change change)
    {
      DeleteMesh(change);
      DeleteMemberMesh(change);
      DeleteAutoGroupInfo(change);
      DeleteResultsFromLoads(change);
    }

    private void DeleteResultsFromLoads(Change change)
    {
      // Model checks are removed at the load level, consistent with ModelCheckInput taking the
      // load manager as well as the model.
      DeleteModelChecks(change);
      DeleteGeneratedLoads(change);
      DeleteResultsFromAnalysis(change);
    }

    private void DeleteResultsFromAnalysis(Change change)
    {
      DeleteAnalysisResults(change);
      DeleteResultChecks(change);
      DeleteOptimizedSections(change);
      DeleteResultsFromDesign(change);
    }

    private void DeleteResultsFromDesign(Change change)
    {
      DeleteDesignResults(change);
    }

    /// <summary>
    /// RestartAllWork clears everything and starts the pipeline at its first stage, while
    /// BlastAllWork clears everything and only stops the pipeline. In both, the local change is
    /// neither returned nor finished.
    /// </summary>
    public void RestartAllWork()
    {
      var c = new Change(ChangeType.Data);
      StartAtBegining(c);
    }

    public void BlastAllWork()
    {
      var c = new Change(ChangeType.Data);
      InvalidateAll(c);
    }

    public void StopAllWork()
    {
      mPipeLine.OnAllLevelChange();
    }

    public void DisableAutomaticAnalysis()
    {
      BlastAllWork();
      // After everything is cleared, the current pipeline is replaced by an ExplicitStartPipeline
      // for this project.
      mPipeLine = new ExplicitStartPipeline(this);
    }

    public void InvalidateAll(Change change)
    {
      // The pipeline is notified of an all-level change before any results are deleted.
      StopAllWork();
      DeleteAllResults(change);
    }

    /// <summary>
    /// Invalidate* methods notify the pipeline first and then delete from that level down. StartAt*
    /// methods below delete the same data first and then start the pipeline at that level.
    /// </summary>
    private void InvalidateMesh(Change change)
    {
      mPipeLine.OnModelChange();
      DeleteAllResults(change);
    }

    private void InvalidateLoads(Change change)
    {
      mPipeLine.OnLoadLevelChange();
      DeleteResultsFromLoads(change);
    }

    private void InvalidateDesign(Change change)
    {
      // Invalidating design also clears the auto-group info, which DeleteResultsFromDesign alone
      // does not, so the NeedAuto* checks and grouping tasks start over.
      mPipeLine.OnDesignLevelChange();
      DeleteResultsFromDesign(change);
      DeleteAutoGroupInfo(change);
    }

    private void StartAtBegining(Change change)
    {
      DeleteAllResults(change);
      mPipeLine.StartAtBegining();
    }

    private void StartAtMesh(Change change)
    {
      DeleteAllResults(change);
      mPipeLine.StartAtMesh();
    }

    private void StartAtLoads(Change change)
    {
      DeleteResultsFromLoads(change);
      mPipeLine.StartAtLoads();
    }

    private void StartAtDesign(Change change)
    {
      DeleteResultsFromDesign(change);
      DeleteAutoGroupInfo(change);
      mPipeLine.StartAtDesign();
    }
    #endregion
    #region Pipelines

    /// <summary>
    /// With copy false, the live model is used; with copy true, the shared clone is used, created
    /// on first request after a reset.
    /// </summary>
    internal MeshingInput GetMeshingInput(bool copy)
    {
      IReadonlyModel model = mModel;
      if (copy)
        model = GetOrCreateModelClone().Model;

      // The three criteria values come from the live mCriteria even when copying, unlike the later
      // inputs, which take clone.Criteria.
      return new MeshingInput(model, mCriteria.MaximumElementArea, mCriteria.VerticalDirection, mCriteria.NodalTolerance);
    }

    internal MemberMeshInput GetMemberMeshingInput(bool copy)
    {
      IReadonlyModel model = mModel;
      if (copy)
        model = GetOrCreateModelClone().Model;

      // The tolerance is read from the model rather than from the criteria used for surface
      // meshing.
      return new MemberMeshInput(model.AllNodes, model.Members, model.Plates, model.NodalTolerance);
    }


    internal LoadGenerationInput GetLoadGenerationInput(bool copy)
    {
      // Area loads come from both service and time-history cases. When copying, this list is
      // discarded and rebuilt from the cloned load manager.
      var areaLoads = mLoadManager.ServiceCases.SelectMany(c => c.AreaLoads).ToList();
      areaLoads.AddRange(mLoadManager.TimeHistoryCases.SelectMany(c => c.AreaLoads));
      IReadonlyModel model = Model;
      var criteria = mCriteria;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        var reference = clone.Model.BuildReadReference();
        criteria = clone.Criteria;
        model = clone.Model;
        // Every copying call deep-clones the load manager again, resolved against the clone's read
        // reference and criteria. Only the model clone itself is shared between stages.
        var loadClone = mLoadManager.DeepClone(reference, criteria);
        areaLoads = loadClone.ServiceCases.SelectMany(c => c.AreaLoads).ToList();
        areaLoads.AddRange(loadClone.TimeHistoryCases.SelectMany(c => c.AreaLoads));
      }
      return new LoadGenerationInput(areaLoads, model, criteria);
    }

    internal AnalysisInput GetAnalysisInput(bool copy)
    {
      var model = mModel;
      var loadManager = mLoadManager;
      var criteria = mCriteria;
      VAReadReference reference;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        reference = clone.Model.BuildReadReference();
        criteria = clone.Criteria;
        model = clone.Model;
        loadManager = mLoadManager.DeepClone(reference, criteria);
      }
      // MaxMissing is 0.0 when load generation has not run or its info was cleared by
      // DeleteGeneratedLoads.
      return new AnalysisInput(model, loadManager, criteria, mLoadGenerationInfo?.MaxMissing ?? 0.0);
    }

    internal ModelCheckInput GetModelCheckInput(bool copy)
    {
      var model = mModel;
      var loadManager = mLoadManager;
      var criteria = mCriteria;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        var reference = clone.Model.BuildReadReference();
        criteria = clone.Criteria;
        model = clone.Model;
        loadManager = mLoadManager.DeepClone(reference, criteria);
      }

      return new ModelCheckInput(model, loadManager, criteria);
    }

    /// <summary>
    /// The results check reuses ModelCheckInput with results added. When copying, each ResultCase
    /// is deep-cloned against the same reference as the loads.
    /// </summary>
    internal ModelCheckInput GetResultsCheckInput(bool copy)
    {
      var model = mModel;
      var results = mResults;
      var criteria = mCriteria;
      var loadManager = mLoadManager;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        var reference = clone.Model.BuildReadReference();
        criteria = clone.Criteria;
        model = clone.Model;
        loadManager = mLoadManager.DeepClone(reference, criteria);
        results = CloneResults(reference);
      }
      return new ModelCheckInput(model, loadManager, criteria, results);
    }

    private List<ResultCase> CloneResults(VAReadReference reference)
    {
      return mResults.Select(r => r.DeepClone(reference)).ToList();
    }

    internal bool  NeedAutoGrouping
    {
      get
      {
        // Needs the design licence and the criteria option, plus either an empty design group or
        // an ungrouped member. For example, a single group with Count 0 triggers grouping even if
        // every member is already grouped.
        return HaveDesignLevel
          && mCriteria.AutoGroupMembers
          && (Design.DesignGroups.Any(g => g.Count == 0) || Design.HaveUngroupedMembers);
      }
    }

    internal bool NeedAutoMeshing
    {
      get
      {
        // Plates follow the same rule as members, but are also skipped at the TwoDDesign product
        // level.
        return HaveDesignLevel
            && LicenseeInformation.VALevel != ProductLevel.TwoDDesign
            && mCriteria.AutoGroupPlates
            && (Design.DesignMeshes.Any(m => m.Count == 0) || Design.HaveUngroupedPlates);
      }
    }

    internal bool NeedsAutoConnections
    {
      get
      {
        return HaveDesignLevel
            && mCriteria.AutoConnections
            && (Design.ConnectionGroups.Any(g => g.Count == 0) || Design.HaveUngroupedConnections);
      }
    }

    internal AutoGroup.Input GetAutoGroupInput(bool copy)
    {
      // Stress checks need both the advanced licence and the criteria switch.
      var stressChecks = HaveAdvancedLevel && mCriteria.AutoStressChecks;
      var parameterCriteria = BuildParameterCriteria();
      var vertical = mCriteria.VerticalDirection;
      // The reference stays null when not copying; the copy flag is also passed on to the design
      // project.
      VAReadReference reference = null;
      if (copy)
      {
        reference = GetOrCreateModelClone().Model.BuildReadReference();
      }
      var result = mDesignProject.AutoGroupInput(stressChecks, parameterCriteria, vertical, copy, reference);
      return result;
    }

    private DesignParameterCriteria BuildParameterCriteria()
    {
      var loadCaseCriteria = BuildLoadCaseSummary();
      var parameterCriteria = new DesignParameterCriteria(loadCaseCriteria, mCriteria.MetricRebarSizes);
      return parameterCriteria;
    }

    private LoadCaseSummary BuildLoadCaseSummary()
    {
      // Design flags need an analyzed combination of the type, while serviceability flags accept
      // any combination of the type. For example, a single Allowable combination with
      // IncludeInAnalysis false gives design false and serviceability true for Allowable.
      Func<CombinationType, bool> design = ToLoadCaseRequirement;
      Func<CombinationType, bool> serviceability = ToDeflectionRequirement;
      return new LoadCaseSummary(design(CombinationType.Strength), design(CombinationType.Allowable),
        serviceability(CombinationType.Strength), serviceability(CombinationType.Allowable));
    }

    private bool ToLoadCaseRequirement(CombinationType type)
    {
      // Combinations of the type that are analyzed give results to design with.
      return LoadManager.FactoredCombinations.Any(c => c.IncludeInAnalysis && c.CombinationType == type);
    }

    private bool ToDeflectionRequirement(CombinationType type)
    {
      return LoadManager.FactoredCombinations.Any(c => c.CombinationType == type);
    }

    internal AutoMesh.Input GetAutoMeshInput(bool copy)
    {
      VAReadReference reference = null;
      if (copy)
      {
        reference = GetOrCreateModelClone().Model.BuildReadReference();
      }
      var result = mDesignProject.AutoMeshInput(copy, reference);
      return result;
    }

    internal AutoConnections.Input GetAutoConnectionInput(bool copy)
    {
      VAReadReference reference = null;
      VAModel model = mModel;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        reference = clone.Model.BuildReadReference();
        model = clone.Model;
      }

      // NeedsAutoConnections is evaluated on the live design state even when the model comes from
      // the clone.
      return mDesignProject.GetAutoConnectionInput(copy, NeedsAutoConnections, reference, model);
    }

    internal DesignInput GetDesignInput(bool copy)
    {
      // Uses Nodes here, where the member mesh input uses AllNodes.
      var nodes = mModel.Nodes;
      var members = mModel.Members;
      var results = this.Results;
      var loadManager = mLoadManager;
      VAReadReference reference = null;
      if (copy)
      {
        var clone = GetOrCreateModelClone();
        reference = clone.Model.BuildReadReference();
        loadManager = mLoadManager.DeepClone(reference, clone.Criteria);
        results = CloneResults(reference);
        nodes = clone.Model.Nodes;
        members = clone.Model.Members;
      }


      // Even when copying, MemberMeshResults and the analysis method come from the live project.
      // The last argument is true only for AISCDirect.
      return mDesignProject.DesignInput(nodes, members, loadManager.LiveLoadReductions.ToImmutableList(), results, reference, copy,
        MemberMeshResults, mCriteria.StaticAnalysisMethod == StaticAnalysisMethod.AISCDirect);
    }

    #endregion

    #region Non mutable for threading
    /// <remarks>
    /// Any changes here must also be made to the <see cref="Clone"/> class
    /// Use of VS find and replace feature is recommended
    /// </remarks>
    private VAModel GetModelClone()
    {
      // Returns null instead of forcing creation, so callers can update an existing clone without
      // building one.
      if (mModelClone.IsValueCreated == false)
        return null;
      return mModelClone.Value.Model;
    }


    private Clone GetOrCreateModelClone()
    {
      // The first access runs the Clone constructor on the current project state; with the default
      // Lazy mode, only one thread runs it.
      return mModelClone.Value;
    }

    private void ResetModelClone()
    {
      // Replacing the Lazy discards any built clone, so the next GetOrCreateModelClone copies the
      // project afresh.
      mModelClone = new Lazy<Clone>(() => new Clone(this));
    }
#endregion


    /// <summary>
    /// These licence checks are static and read on every call.
    /// </summary>
    private static bool HaveAdvancedLevel { get { return LicenseeInformation.VAHasAdvanced; } }
    private static bool HaveDesignLevel { get { return LicenseeInformation.VAHasDesign; } }

    internal void MeshingDone(MeshingResult result)
    {
      var change = new Change(ChangeType.MeshingDone);
      // Everything downstream is cleared even when result is null, and TaskDone runs on every
      // path.
      DeleteAllResults(change);

      if (result != null)
      {
        SetError(change, result);
        // Mesh objects are registered and set only when there is no error and a mesh exists. Task
        // info and design plates are still recorded after an error.
        if (change.ErrorMsg == null && result.Mesh != null)
        {
          foreach (var node in result.Mesh.DataNodes)
            RegisterNewObject(node);

          foreach (var plate in result.Mesh.DataPlates)
            RegisterNewObject(plate);

          mModel.SetMesh(result.Mesh);
        }
        mMeshingInfo = result.TaskInfo;
        CreateMeshedDesignPlates(change);
      }
      TaskDone(change);
    }

    private void CreateMeshedDesignPlates(Change change)
    {
      mDesignProject.AddDesignDataObjects(mModel, mCriteria.EnableConnectionDesign, change);
      // Only objects still carrying a negative ID are registered; added objects with other IDs are
      // left as they are.
      foreach (var item in change.Added)
        if (item.ID < 0)
          RegisterNewObject(item);
    }

    internal void MemberMeshingDone(MemberMeshResult result)
    {
      var change = new Change(ChangeType.MemberMeshingDone);
      // The result is written to the live model and to any existing clone before its error is
      // checked. If TaskInfo has an error, both are set back to null.
      mModel.MemberMeshResults = result;
      var clone = GetModelClone();
      if (clone != null)
        clone.MemberMeshResults = result;
      if (result != null)
      {
        SetError(change, result);
        mMemberMeshInfo = result.TaskInfo;
        if (result.TaskInfo?.Error != null)
        {
          mModel.MemberMeshResults = null;
          if (clone != null)
            clone.MemberMeshResults = null;
        }// Rollback result setting
      }
      TaskDone(change);
    }

    internal void LoadGenerationDone(LoadGenerationResult result)
    {
      var change = new Change(ChangeType.AreaLoadsDone);

      // Old generated loads and everything after them are cleared before new loads are attached,
      // so loads from a previous run never mix in.
      DeleteResultsFromLoads(change);
      if (result != null)
      {
        SetError(change, result);
        if (change.ErrorMsg == null)
        {
          // Each generated load must name the ID of an area load in a loaded case, or the indexer
          // throws; ToDictionary also throws on duplicate IDs.
          var areaLoadLookup = mLoadManager.LoadedCases.SelectMany(lc => lc.AreaLoads).ToDictionary(al => al.ID, al => al);
          if (result.MemberLoads != null)
            foreach (var memberLoad in result.MemberLoads)
              areaLoadLookup[memberLoad.AreaLoad].PrivateProjectAddLoad(memberLoad);

          if (result.PlateLoads != null)
            foreach (var plateLoad in result.PlateLoads)
              areaLoadLookup[plateLoad.AreaLoad].PrivateProjectAddLoad(plateLoad);
        }
        mLoadGenerationInfo = result.TaskInfo;
      }
      TaskDone(change);
    }

    internal void AnalysisDone(AnalysisResult result)
    {
      var change = new Change(ChangeType.AnalysisDone);
      DeleteResultsFromAnalysis(change);
      mAllSelectableResultObjectCache = null;

      if (result != null)
      {
        SetError(change, result);
        if (change.ErrorMsg == null)
        {
          // Tags are numbered from 1 in result order because of the pre-increment; for example,
          // the third case gets tag 3.
          int id = 0;
          foreach (var caseResult in result.Results)
          {
            caseResult.PrivateProjectSetTag(++id);
            foreach (var r in caseResult.Results)
              RegisterNewObject(r);
            mResults.Add(caseResult);
          }
        }
        mAnalysisInfo = result.TaskInfo;
      }
      // The result note is placed even when result is null or carries an error.
      PlaceResultNote();
      TaskDone(change);
    }

  }
}
