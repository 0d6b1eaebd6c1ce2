using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Design.Members;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data
{
   /// <summary>
   /// The main VA data object. Encapsulates and communicates with all lower-level data management. Handles design and analysis execution.
   /// </summary>
   /// <seealso cref="IXRARIX.Data.Management.IProject" />
    public partial class VAProject : IReadOnlyVAProject, IProjectData, IXRARIX.Data.Management.IProject<Change>, IXRARIX.Data.Management.IProject
    {
        /// <summary>
        /// Completes the broiler-plate code for a model operation.
        /// </summary>
        /// <typeparam name="T1">The type of the first input.</typeparam>
        /// <typeparam name="T2">The type of the second input.</typeparam>
        /// <typeparam name="T3">The type of the third input.</typeparam>
        /// <typeparam name="T4">The type of the fourth input.</typeparam>
        /// <param name="operation">The operation.</param>
        /// <param name="input1">The first input.</param>
        /// <param name="input2">The second input.</param>
        /// <param name="input3">The third input.</param>
        /// <param name="input4">The fourth input.</param>
        /// <returns></returns>
        private Change ModelCommand<T1, T2, T3, T4>(Func<VAModel, Action<T1, T2, T3, T4, Change>> operation, T1 input1, T2 input2, T3 input3, T4 input4) =>
            ModelCommand(m => c => operation(m).Invoke(input1, input2, input3, input4, c));

        /// <summary>
        /// Completes the broilder-plate code for a model operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        private Change ModelCommand(Func<VAModel, Action<Change>> operation)
        {
            // Every model edit follows the same order: start the change, let the operation fill
            // it, then finish it. The operation must only record into the change it is handed, so
            // the whole edit is undone as one step.
            Change change = StartModelChange();
            operation.Invoke(mModel).Invoke(change);
            FinishModelChange(change);
            return change;
        }

        /// <summary>
        /// Gets the loading.
        /// </summary>
        /// <value>
        /// The loading.
        /// </value>
        public IReadonlyLoadManager LoadManager => mLoadManager;

        #region Model Changes

        #region Loading

        /// <summary>
        /// Adds a load to the specified load case.
        /// </summary>
        /// <typeparam name="T">the type of load</typeparam>
        /// <param name="load">The load.</param>
        /// <param name="sc">The load case.</param>
        /// <returns></returns>
        public Change AddLoad<T>(T load, LoadCase sc) where T : Load, new()
        {
            // The load's target object must already be selectable in this model before the load is
            // attached.
            Debugging.AssertCondition(mModel.AllSelectableObjects.Contains(load.DataElement), "can't add load to an object that isn't in the model");
            Change change = StartLoadChange();
            mLoadManager.AddLoad(load, sc, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddLoads<T>(IEnumerable<T> loads, LoadCase sc) where T : Load, new()
        {
            Change change = StartLoadChange();
            mLoadManager.AddLoads(loads, sc, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyLoad<T>(T original, T template) where T : Load, new()
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyLoad(original, template, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyLoads<T>(ModificationSet<T> loads) where T : Load, new()
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyLoads(loads, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ScaleLoads(IEnumerable<Load> loads, double factor, double increment)
        {
            Change change = StartLoadChange();
            mLoadManager.ScaleLoads(loads, factor, increment, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyActiveBldgCodes(IEnumerable<string> toEnable, IEnumerable<string> toDisable)
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyActiveBldgCodes(toEnable, toDisable, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ClearBldgCodes()
        {
            Change change = StartLoadChange();
            mLoadManager.ClearBldgCodes(change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddServiceCase(ServiceCase newCase)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddResponseCase(ResponseCase newCase)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddTimeHistoryCase(TimeHistoryCase newCase)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddModeShapeCase(ModeShapeCase newCase)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change RemoveServiceCase(ServiceCase toRemove)
        {
            Change change = StartLoadChange();
            mLoadManager.Remove(toRemove, change);
            FinishLoadChange(change);
            return change;
        }

        public Change RemoveServiceCases(IEnumerable<ServiceCase> toRemove)
        {
            Change change = StartLoadChange();
            mLoadManager.Remove(toRemove, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ClearServiceCases()
        {
            Change change = StartLoadChange();
            mLoadManager.ClearServiceCases(change);
            FinishLoadChange(change);
            return change;
        }

        public Change RemoveDynamicCases(IEnumerable<IResultParent> toRemove)
        {
            Change change = StartLoadChange();
            mLoadManager.RemoveDynamicCases(toRemove, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyDynamicCase(IResultParent original, IResultParent template)
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyDynamicCase(original, template, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyServiceCase(ServiceCase original, ServiceCase template)
        {
            Change change = StartLoadChange();
            mLoadManager.Modify(original, template, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyServiceCases(IEnumerable<ServiceCase> serviceCases, bool includeInAnalysis)
        {
            Change change = StartLoadChange();
            mLoadManager.Modify(serviceCases, includeInAnalysis, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddMovingLoadCase(MovingLoadCase newCase)
        {
            Change change = StartLoadChange();
            // Every member of the moving load case must belong to this model. Members from another
            // model would leave the case pointing outside the project.
            Debugging.AssertCondition(newCase.MovingLoadMembers.All(m => mModel.Members.Contains(m)), "tried to add moving load case with unknown members");
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddResultSuperpositionLoadCase(ResultSuperpositionCase newCase)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(newCase, change);
            FinishLoadChange(change);
            return change;
        }

        public Change RemoveAdvancedLoadCases(IEnumerable<IResultParent> toRemove)
        {
            Change change = StartLoadChange();
            mLoadManager.RemoveAdvancedLoadCases(toRemove, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyAdvancedLoadCase(IResultParent original, IResultParent template)
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyAdvancedLoadCase(original, template, change);
            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Trucks and spectra are added and removed without a Change. These edits return a string
        /// from the load manager and do not pass through the undo path; ModifyTruck, by contrast,
        /// does.
        /// </summary>
        public string AddTruck(Truck newTruck)
        {
            return mLoadManager.AddTruck(newTruck);
        }

        public string RemoveTruck(Truck truck)
        {
            return mLoadManager.RemoveTruck(truck);
        }

        public Change ModifyTruck(Truck original, Truck template)
        {
            Change change = StartLoadChange();
            mLoadManager.ModifyTruck(original, template, change);
            FinishLoadChange(change);
            return change;
        }

        public string AddSpectrum(ResponseSpectrum newSpectrum)
        {
            return mLoadManager.Add(newSpectrum);
        }

        public string RemoveSpectrum(ResponseSpectrum spectrum)
        {
            return mLoadManager.Remove(spectrum);
        }

        /// <summary>
        /// Adds the and runs [to analysis] the custom combinations.
        /// </summary>
        /// <param name="combinations">The combinations to analyze. The list passed in will be parsed and added. ie Not copied.</param>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        public Change AddCustomCombinations(List<List<Tuple<string, ServiceCase, double>>> combinations)
        {
            Change change = StartLoadChange();
            mLoadManager.Add(combinations, change);
            FinishLoadChange(change);
            return change;
        }

        public Change AddCustomCombination(FactoredCombination toAdd)
        {
            Change change = StartLoadChange();
            mLoadManager.AddCustomCombination(toAdd, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ConvertCasesToCustom(IEnumerable<FactoredCombination> cases)
        {
            Change change = StartLoadChange();
            mLoadManager.ConvertToCustom(cases, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ModifyCustomCombinations(ModificationSet<FactoredCombination> cases)
        {
            Change change = StartLoadChange();
            mLoadManager.Modify(cases, change);
            FinishLoadChange(change);
            return change;
        }

        public Change DeleteCustomCombinations(IEnumerable<FactoredCombination> cases)
        {
            Change change = StartLoadChange();
            mLoadManager.Delete(cases, change);
            FinishLoadChange(change);
            return change;
        }

        public Change ShowCombinationEditor()
        {
            Change change = StartLoadChange();
            mLoadManager.ShowCombinationEditor(change);
            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Sets weather or not the analysis will include analysis and envelopes.
        /// </summary>
        /// <param name="include"></param>
        /// <returns></returns>
        public Change CalculateEnvelopes(bool include)
        {
            Change change = StartLoadChange();
            mLoadManager.SetCalculateEnvelopes(include, change);
            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Modifies the live load reduction factors.
        /// </summary>
        /// <param name="newFactors">The new factors.</param>
        /// <returns></returns>
        public Change ModifyLiveLoadReductionFactors(IEnumerable<double> newFactors)
        {
            Change change = StartLoadChange();
            mLoadManager.SetLiveLoadReductionFactors(newFactors, change);
            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Runs the load helper.
        /// </summary>
        /// <returns></returns>
        public Change RunLoadHelper()
        {
            Change change = StartLoadChange();
            mLoadManager.RunLoadHelper(change);
            FinishLoadChange(change);
            return change;
        }

        #endregion // Loading

        #region Design

        /// <summary>
        /// Modifies the design groups.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <returns></returns>
        /// <remarks>name, parameters, and active fire design codes may be changed. Unless the parameters are changed, members and type won't modify.</remarks>
        public Change ModifyDesignGroups(ModificationSet<DesignGroup> groups)
        {
            Change change = StartDesignChange();
            mDesignProject.ModifyDesignGroups(groups, change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Modifies name and fire design codes of the design meshes.
        /// </summary>
        /// <param name="meshes">The design meshes and name and fire design code changes.</param>
        /// <returns></returns>
        public Change ModifyDesignMeshes(ModificationSet<DesignMesh> meshes)
        {
            Change change = StartDesignChange();
            mDesignProject.ModifyDesignMeshes(meshes, change);
            FinishDesignChange(change);
            return change;
        }

        public Change ModifyConnectionGroup(ModificationSet<ConnectionGroup> groups)
        {
            Change change = StartDesignChange();
            mDesignProject.ModifyConnectionGroup(groups, change, mModel);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Deletes the design meshes.
        /// </summary>
        /// <param name="meshes">The meshes.</param>
        /// <returns></returns>
        public Change DeleteDesignMeshes(IEnumerable<DesignMesh> meshes)
        {
            Change change = StartDesignChange();
            mDesignProject.DeleteDesignMeshes(meshes, change);
            // After meshes are removed, automatic plate grouping may need to be turned off.
            // Otherwise it could regroup the plates and undo the user's deletion.
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        public Change DeleteConnectionGroups(IEnumerable<ConnectionGroup> groups)
        {
            Change change = StartDesignChange();
            mDesignProject.DeleteConnectionGroups(groups, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        public Change FormatPaintDesignGroups(DesignGroup copy, List<DesignGroup> groups)
        {
            // Modifications are collected first and applied in a single ModifyDesignGroups call,
            // so a successful format paint is one undoable change.
            var mods = new ModificationSet<DesignGroup>();

            try
            {
                foreach (var group in groups)
                {
                    // The source group is skipped; it would otherwise be paired with a copy of
                    // itself.
                    if (group != copy)
                    {
                        // Parameters can only be copied between groups whose parameter objects
                        // have the same runtime type. A single mismatch returns an error change
                        // before anything is applied, so no group is modified at all.
                        if (copy.Parameters.GetType() == group.Parameters.GetType())
                        {
                            // The template is a new copy of the target group, and only its
                            // parameter values are overwritten from the source. Name and
                            // membership come from the target.
                            DesignGroup newGroup = new DesignGroup(group, true);
                            newGroup.AssignParameterValues(copy.Parameters);

                            mods.Add(ModificationPair.Create(group, newGroup));
                        }
                        else
                        {
                            return new Change(ChangeType.Data, "Design groups must have the same material to use the format painter.");
                        }
                    }
                }

                // When every group matches, the whole set goes through the normal design-change
                // path.
                return ModifyDesignGroups(mods);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block runs on every exit path: success, the mismatch return and the
                // rethrow. It clears each template once the pair is no longer needed, so templates
                // never outlive this call. The null checks cover pairs whose template is missing.
                foreach (var group in mods)
                {
                    group?.Template?.Clear();
                }
            }
        }

        public Change UnGroupSelected()
        {
            Change change = StartDesignChange();
            mDesignProject.UnGroupSelected(change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="members">The members.</param>
        /// <returns></returns>
        public Change AddGroup(string name, IXRARIX.Design.Members.MemberDesignType type, IEnumerable<DesignMember> members)
        {
            Change change = StartDesignChange();
            mDesignProject.AddGroup(name, type, members, BuildParameterCriteria(), change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Adds groups for members that are not already in groups.
        /// </summary>
        /// <returns></returns>
        public Change AddGroups()
        {
            Change change = StartDesignChange();
            mDesignProject.AddGroups(BuildParameterCriteria(), Criteria.VerticalDirection, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Adds the to group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="toAdd">To add.</param>
        /// <returns></returns>
        public Change AddToGroup(DesignGroup group, IEnumerable<DesignMember> toAdd)
        {
            Change change = StartDesignChange();
            mDesignProject.AddToGroup(group, toAdd, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Deletes the design groups.
        /// </summary>
        /// <param name="groups">The groups.</param>
        /// <returns></returns>
        public Change DeleteDesignGroups(IEnumerable<DesignGroup> groups)
        {
            Change change = StartDesignChange();
            mDesignProject.DeleteDesignGroups(groups, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Adds the mesh.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="plates">The plates.</param>
        /// <param name="areaID">The area iD.</param>
        /// <returns></returns>
        public Change AddMesh(string name, IEnumerable<DesignPlate> plates, int? areaID)
        {
            Change change = StartDesignChange();
            mDesignProject.AddMesh(name, plates, areaID, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Adds the to mesh.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="toAdd">To add.</param>
        /// <returns></returns>
        public Change AddToMesh(DesignMesh mesh, IEnumerable<DesignPlate> toAdd)
        {
            Change change = StartDesignChange();
            mDesignProject.AddToMesh(mesh, toAdd, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Makes the automatic and auto stress changes to user controlled, if needed.
        /// </summary>
        /// <param name="change">The change.</param>
        private void MakeUserControlledGroups(Change change)
        {
            // The criteria ID check is suppressed while the project writes its own flags, and it
            // is switched back on at the end. Code added between these two calls must not leave
            // the method early, or the check would stay off.
            mCriteria.PrivateProjectSuppressIDCheck(true);
            // The model clone is reset before the flags are inspected, so later design work sees
            // the grouping that was just edited.
            ResetModelClone();
            // Editing groups by hand turns off the matching automatic behaviour. For members, this
            // switches off both auto grouping and auto stress checks. Each flag is recorded on the
            // same change, so undo restores the automatic settings together with the group edit.
            if (change.ToManualMembers)
            {
                mCriteria.AutoGroupMembers = mCriteria.AutoStressChecks = false;
                change.Modify(mCriteria);
            }
            if (change.ToManualPlates)
            {
                mCriteria.AutoGroupPlates = false;
                change.Modify(mCriteria);
            }
            if(change.ToManualConnections)
            {
                mCriteria.AutoConnections = false;
                change.Modify(mCriteria);
            }
            mCriteria.PrivateProjectSuppressIDCheck(false);
        }
        #region Concrete

        public Task<Tuple<ISlabReinforcement, IReadOnlyList<ConcretePlateCheck>>> OptimizeMeshReinforcement(DesignMesh mesh, SlabOptimizationSettings searchParams, ISlabReinforcement initialReinforcing, EventTaskProgress progress, CancellationToken cancel)
		{
            // A fresh design controller is built for each call from GetDesignInput(true), so the
            // optimization runs on the design input as it stands at that moment.
            var designer = GetDesignController(progress, cancel);
            return designer.AsyncDesignReinforcement(mesh, searchParams, initialReinforcing);
		}

        #endregion // Concrete

        #region Steel

        /// <summary>
        /// Optimizes the specified group's sections using a parallel task for each unique steel member length.
        /// </summary>
        /// <param name="group">The group to optimize.</param>
        /// <param name="parameters">The allowed steel shapes and criteria for the optimization.</param>
        /// <returns>The results of the optimization.</returns>
        /// <remarks>Requirements of the group are set by the steel design criteria.</remarks>
        public Task<OptimizationResultSet> OptimizeAsync(DesignGroup group, ISectionSearchParameters parameters, EventTaskProgress progress, CancellationToken cancel, int? toReturn)
        {
            return GetDesignController(progress, cancel).OptimizeAsync(group, parameters, toReturn);
        }

        /// <summary>
        /// Optimizes all groups.
        /// </summary>
        /// <param name="globalProgress">The percentage of progress overall.</param>
        /// <param name="localProgress">The progress in a single group.</param>
        /// <param name="cancel">The cancellation token.</param>
        /// <returns>The optimizations performed.</returns>
        /// <remarks>
        /// Requirements of the groups are set by the steel design criteria.
        /// </remarks>
        public Task<IReadOnlyList<GroupOptimization>> OptimizeAllAsync(IXRARIX.Core.Utility.EventTaskProgress globalProgress, IXRARIX.Core.Utility.EventTaskProgress localProgress, CancellationToken cancel)
        {
            // The controller reports per-group progress to localProgress, while globalProgress is
            // passed on for overall progress.
            return GetDesignController(localProgress, cancel).OptimizeAllAsync(globalProgress);
        }

        public Change ApplyOptimization(IEnumerable<GroupOptimization> results)
        {
            Change change = StartDesignChange();
            // The change is marked as an optimization before the design project applies the
            // results, so whoever consumes the finished change can tell it apart from a manual
            // edit.
            change.IsOptimization = true;
            mDesignProject.ApplyOptimization(results, change);
            FinishDesignChange(change);
            return change;
        }

        public Change ApplyMeshOptimization(MeshOptimization result)
        {
            Change change = StartDesignChange();
            mDesignProject.ApplyMeshOptimization(result, change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Modifies the sections of design member to match the selection of all other design members in its group.
        /// </summary>
        /// <returns></returns>
        /// <remarks>This operation occurs on the model itself. Members will change to the first shape found in the group.</remarks>
        public Change SynchronizeDesignChanges()
        {
            // Only members whose design holds a section not yet in the model take part. They are
            // bucketed by their current Section under EqualSections, so each bucket becomes one
            // ModifyMembers call that sets every member in it to the bucket's key section.
            List<IGrouping<ISection, Member>> changed = DesignMembers
                .Where(m => m.HasUnSyncedSection).GroupBy(m => m.Section, m => m.Member, EqualSections.Instance).ToList();

            Change change = StartModelChange();
            // The loop stops at the first group that reports an error. Groups applied before it
            // stay recorded in the same change, and that change is still finished and returned.
            foreach (var group in changed)
            {
                mModel.ModifyMembers(group, group.Key, change);
                if (change.HasError)
                {
                    break;
                }
            }

            FinishModelChange(change);
            return change;
        }

        #endregion // Steel

        #region Connections

        /// <summary>
        /// Gets the design controller.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="cancel">The cancel.</param>
        /// <returns></returns>
        private DesignController GetDesignController(EventTaskProgress progress, CancellationToken cancel)
        {
            // Each controller is bound to the progress reporter and cancellation token it is
            // given. Separate optimizations therefore report and cancel independently.
            return new DesignController(GetDesignInput(true), progress, cancel);
        }

        /// <summary>
        /// Adds the connection group.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="connections">The connections.</param>
        /// <returns></returns>
        public Change AddConnectionGroup(string name, CxnType type, IEnumerable<Connection> connections)
        {
            Change change = StartDesignChange();
            mDesignProject.AddConnectionGroup(name, type, connections, mModel, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Moves connections to a connection group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="toAdd">To add.</param>
        /// <returns></returns>
        public Change AddToCxnGroup(ConnectionGroup group, IEnumerable<Connection> toAdd)
        {
            Change change = StartDesignChange();
            mDesignProject.AddToCxnGroup(group, toAdd, mModel, change);
            MakeUserControlledGroups(change);
            FinishDesignChange(change);
            return change;
        }

        /// <summary>
        /// Performs a connection design.
        /// </summary>
        /// <param name="group">The connection group.</param>
        /// <param name="show">Shows the results.</param>
        /// <returns></returns>
        public Change DesignCxnGroup(ConnectionGroup group, Action<string> show)
        {
            // Connection design records no undoable edit. It returns a DesignDone change only to
            // signal that views should refresh.
            mDesignProject.DesignCxnGoup(group, this, show);
            return new Change(ChangeType.DesignDone);
        }

        #endregion // Connections

        #endregion // Design

        #endregion // Model Changes

        #region Project Changes

        /// <summary>
        /// Gets the criteria.
        /// </summary>
        /// <value>
        /// The criteria.
        /// </value>
        public VACriteria Criteria => mCriteria;

		/// <summary>
		/// Uses the object in the position provided to modify the project's criteria.
		/// </summary>
		/// <param name="template">New version of the project criteria.</param>
		/// <returns>the change object, to be added to the undo stack and used to update views</returns>
		public Change ModifyCriteria(VACriteria template)
        {
            // The template is required; everything below reads from it.
            Debugging.AssertObject(template, "template sent to ModifyCriteria");
            CriteriaChange changes = StartCriteriaChange(mCriteria, template);
            // A validation message blocks every edit in the branch below. The change is still
            // finished, carrying only the error.
            changes.ErrorMsg = template.IsValid();
            if (changes.ErrorMsg == null)
            {
                // Changing the vertical direction removes all foundations in the same change. They
                // are tied to the old vertical axis, and undo brings them back.
                if (mCriteria.VerticalDirection != template.VerticalDirection)
                {
                    changes.RemoveRange(mModel.Foundations);
                }

                // Both transitions are captured before PrivateProjectAssignment overwrites
                // mCriteria. Computing them afterwards would compare the criteria with itself, and
                // neither flag would ever be set.
                bool newDisable = mCriteria.EnableConnectionDesign && !template.EnableConnectionDesign;
                bool newEnable = !mCriteria.EnableConnectionDesign && template.EnableConnectionDesign;

                mCriteria.PrivateProjectAssignment(template);
                changes.Modify(mCriteria);

                // Turning connection design off deletes the existing connections. Turning it on
                // creates design data for the current model. If the flag is unchanged, connections
                // are left alone.
                if (newDisable)
                {
                    mDesignProject.DeleteConnections(changes);
                }
                else if (newEnable)
                {
                    mDesignProject.AddDesignDataObjects(mModel, true, changes);
                }
            }
            return FinishCriteriaChange(changes);
        }

        Cartesian IXRARIX.Data.Management.IProject.VerticalDirection => mCriteria.VerticalDirection;

        #endregion // Project Changes

        #region File Changes

        /// <summary>
        /// Adds the project to this project as a new substructure if there are matching load cases.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        /// <remarks>Make sure to check mergeability first! [IsProjectMergeable(). Any incompatible data will parsed away.]</remarks>
        /// <summary>
        /// Merges the project.
        /// </summary>
        public Change MergeProject(IReadOnlyVAProject project, CancelTaskProgress progress)
        {
            // The loads are merged only after a clean model merge, because load merging needs the
            // merged objects in mModel to attach to. On a model error the change carries the error
            // and no loads are touched.
            Change change = StartModelChange();
            mModel.Merge(project.Model, progress, change);
            if(!change.HasError)
            {
                mLoadManager.Merge(project.LoadManager, mModel, change, progress);
            }
            FinishModelChange(change);
            return change;
        }

        /// <summary>
        /// Adds the project [as a substructure if the load cases do not match, otherwise merge].
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        public Change AddProject(IReadOnlyVAProject project, CancelTaskProgress progress)
        {
            // Unlike MergeProject, the loads are added even if adding the model reported an error,
            // and both edits go into one change.
            Change change = StartModelChange();
            mModel.AddModel(project.Model, progress, change);
            mLoadManager.Add(project.LoadManager, mModel, change, progress);
            FinishModelChange(change);
            return change;
        }

        /// <summary>
        /// Imports from SDNF.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public Change ImportFromSDNF(string filePath, CancelTaskProgress progress)
        {
            // An import error returns a data change holding the message, so nothing is added to
            // this project.
            Return<IReadOnlyVAProject> readInData = SDNF.Import(filePath, this);
            if(readInData.Error != null)
            {
                return new Change(ChangeType.Data, readInData.Error);
            }

            // The structure and loads are added first, then the imported criteria are applied as a
            // separate change. On success the change from adding the project is returned, not the
            // criteria change.
            Change added = AddProject(readInData.Item, progress);
            if(added.HasError)
            {
                return added;
            }

            Change assigned = ModifyCriteria(readInData.Item.Criteria);
            if(assigned.HasError)
            {
                return assigned;
            }

            return added;
        }

        /// <summary>
        /// Gets the merge project.
        /// </summary>
        /// <returns></returns>
        public static VAProject GetMergeProject()
        {
            // A merge project uses no-op callbacks and has automatic analysis turned off, so
            // loading data into it never starts an analysis.
            VAProject project = new VAProject(p => { }, () => true);
            project.DisableAutomaticAnalysis();
            return project;
        }

        #endregion // FileChanges

        #region Selection - based changes

        /// <summary>
        /// Deletes all undeletable objects in the provided selection.
        /// </summary>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        public Change DeleteSelected(Func<BaseData, bool> isVisible)
        {
            // Deletion runs in priority order: model objects and loads first, then design groups,
            // then meshes, then connection groups. Only the first category with any visible match
            // is deleted in a call. For example, a selection holding both a load and a design
            // group deletes just the load.
            var toDelete = ToDelete(AllSelectableObjects, isVisible, ShouldDelete);
            if (toDelete.Any())
            {
                return Delete(toDelete);
            }

            var groups = ToDelete(Design.DesignGroups, isVisible, ShouldDelete);
            if (groups.Any())
            {
                return DeleteDesignGroups(groups);
            }

            var meshes = ToDelete(Design.DesignMeshes, isVisible, ShouldDelete);
            if (meshes.Any())
            {
                return DeleteDesignMeshes(meshes);
            }

            var cxns = ToDelete(Design.ConnectionGroups, isVisible, ShouldDelete);
            if (cxns.Any())
            {
                return DeleteConnectionGroups(cxns);
            }
            // If nothing qualifies, an empty data change is returned rather than null.
            return new Change(ChangeType.Data);
        }

        /// <summary>
        /// The ShouldDelete overload is picked at compile time from T. For example, design groups
        /// use the DesignGroup overload, which tests membership instead of the object's type.
        /// </summary>
        private IReadOnlyList<T> ToDelete<T>(IEnumerable<T> items, Func<BaseData, bool> isVisible, Func<T, Func<BaseData, bool>, bool> delete) where T : BaseData
        {
            return items.Where(x => delete(x, isVisible)).ToList();
        }

        private bool ShouldDelete(BaseData obj, Func<BaseData, bool> isVisible)
        {
            // Among model objects, only structure objects, loads, sticky notes and moving load
            // cases can be deleted this way, and only when visible.
            return (obj is StructureObject || obj is Load || obj is StickeyNote || obj is MovingLoadCase) && isVisible(obj);
        }

        private bool ShouldDelete(DesignGroup obj, Func<BaseData, bool> isVisible)
        {
            // A group qualifies only when every item in it is visible. An empty group passes
            // because All is true on an empty sequence.
            return obj.All(o => isVisible(o));
        }

        private bool ShouldDelete(DesignMesh obj, Func<BaseData, bool> isVisible)
        {
            return obj.All(o => isVisible(o));
        }

        private bool ShouldDelete(ConnectionGroup obj, Func<BaseData, bool> isVisible)
        {
            return obj.All(item => isVisible(item));
        }

        /// <summary>
        /// Deletes the provided item from the project.
        /// </summary>
        /// <param name="toRemove">To remove.</param>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        public Change Delete(BaseData toRemove)
        {
            return Delete(new[] { toRemove });
        }

        /// <summary>
        /// Deletes the provided data (and any linked members) from the project.
        /// </summary>
        /// <param name="toRemove">the objects to remove</param>
        /// <returns>the change object, to be added to the undo stack and used to update views</returns>
        public Change Delete(IEnumerable<BaseData> toRemove)
        {
            // Each object is recorded as a removal on one model change, so a multi-object delete
            // is undone as a single step.
            Change change = StartModelChange();
            foreach (BaseData bd in toRemove)
            {
                change.Remove(bd);
            }

            FinishModelChange(change);
            return change;
        }
        #endregion // Selection - based changes
    }
}
