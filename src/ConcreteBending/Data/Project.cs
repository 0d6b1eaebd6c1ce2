using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using IXRARIX.ConcreteBending.Data.Analysis;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Loads.Manager;
using IXRARIX.ConcreteBending.Data.LoadGeneration;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using IXRARIX.Data.TwoD;
using IXRARIX.Data.UI;
using IXRARIX.VisualAnalysis.Data.Analysis;
using IXRARIX.FEA;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// This class acts as the "database" for the engine, maintaining the connections
    /// between the objects and assuring data integrity.
    /// </summary>
    public class Project : IReadOnlyProject, IProject<Change>, IProject
    {
        #region Constructor and Housekeeping Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public Project(Action<Change> analysisDoneMessenger)
        {
            mNextID = 0;

            mResults = new List<ResultCase>();
            mStabilty = new List<IStabilityItem>();

            var projChange = new Change(ChangeType.Data);
            mCriteria = new Criteria();
            mModel = new Model(mCriteria);
            projChange.Add(mCriteria);
            mLoadManager = new LoadManager(mCriteria, projChange, false);
            RegisterNewObjects(projChange);
            mTaskDoneMessenger = analysisDoneMessenger;
            mDesignProject = new DesignProject(this, mCriteria);
            mAllSelectableObjectCache = null;
            mClipBoard = new List<BaseData>();
            mPipeLine = new DoublePipeline(this);
            mReportManager = new Reporting.ReportManager(this);
            mStickeyNotes = new NoteCollection();

            mStabilityInfo = null;
            mMeshingInfo = null;
            mMemberMeshInfo = null;
            mLoadGenerationInfo = null;
            mAnalysisInfo = null;
            mDesignInfo = null;

            mColumnLines = new ColumnLines();
        }

        /// <summary>
        /// True while the user still wants to see the message about superimposed loads
        /// </summary>
        static bool wantSuperpositionMessage = true;

        /// <summary>
        /// Final process following any edit activity.  Informs affected fields that they have been modified, 
        /// resets copies that are pending, unregisters objects that have been removed.
        /// </summary>
        /// <param name="change">information on the changed items</param>
        private void FinishChange(Change change)
        {
            //If there has been an error do not call the notify methods
            // or deal with them.  The watchers will handle the error
            // themselves.
            if (change.ErrorMsg == null)
            {
                // The order matters. New objects get IDs first, so that observers created while
                // modifications are processed can be told apart by ID == -1. Removals are
                // processed last because modification handling can add further objects to remove.
                RegisterNewObjects(change);
                RegisterModifications(change);
                UnRegisterObjects(change);

                // This runs only after all three passes, since each pass may still add, modify or
                // remove entries in the change.
                change.Clean();

                // The report manager is told only about changes without an error, and only once
                // the change has been cleaned.
                mReportManager.OnChange(change); 
            }
        }


        /// <summary>
        /// Adds a new object to the project, assigning it a unique id.
        /// If a change is sent, also registers the object with the change.
        /// </summary>
        /// <param name="obj">The new object</param>
        /// <param name="change">Optional, the change to which to add the new object</param>
        public void RegisterNewObject(BaseData obj, Change change)
        {
            // The pre-increment means IDs start at 1 on a fresh project (mNextID starts at 0). -1
            // is therefore free to mean "not yet registered".
            obj.PrivateProjectSetID(++mNextID);

            // Any new object invalidates the selectable cache, since the cache is a flat snapshot
            // of every selectable object.
            mAllSelectableObjectCache = null;

            if (change != null)
            {
                change.Add(obj); 
            }
        }

        /// <summary>
        /// Assigns a unique id to every added item in the change that does not have one yet.
        /// </summary>
        /// <param name="change"></param>
        private void RegisterNewObjects(Change change)
        {
            foreach (BaseData newObject in change.Added)
            {
                // Objects already registered through RegisterNewObject keep their ID, so the same
                // object is never numbered twice.
                if (newObject.ID == -1)
                {
                    newObject.PrivateProjectSetID(++mNextID); 
                }
            }

            mAllSelectableObjectCache = null;
        }

        /// <summary>
        /// Removes all objects from the project that were flagged for removal as well
        /// as all connections with other objects.  Called after RegisterModifications
        /// </summary> 
        private void UnRegisterObjects(Change change)
        {
            List<BaseData> toRemove = new List<BaseData>();
            List<BaseData> toModify = new List<BaseData>();
            List<BaseData> broken = new List<BaseData>();


            // NotifyDelete lets each removed object report its dependants: observers that must go
            // with it, observers that only change, and observers that cannot survive the removal.
            foreach (BaseData removed in change.Removed)
            {
                toRemove.Add(removed);
                DataChangeEventArgs eventArgs = removed.NotifyDelete();
                toRemove.AddRange(eventArgs.ObserversToRemove);
                toModify.AddRange(eventArgs.ModifiedObservers);
                broken.AddRange(eventArgs.BrokenObservers);
            }

            // remove all references to removed objects
            foreach (BaseData toRem in toRemove.Distinct())
            {
                toRem.PrivateProjectDelete();
                change.Remove(toRem);
                // An object removed in this pass must not also be reported as modified. Listeners
                // would otherwise get a modify for something that no longer exists.
                toModify.Remove(toRem); // can't modify them if they've been removed!
                // An observer that is removed anyway does not block the operation, so it is taken
                // off the broken list.
                broken.Remove(toRem); // they will be rebuilt on delete, so if they're to be removed they are not broken only removed
            }

            foreach (BaseData mod in toModify.Distinct())
            {
                // A modified observer with a negative ID was created during notification. It is
                // numbered and reported as added rather than modified.
                if (mod.ID < 0) // this is a new object, register it 
                {
                    mod.PrivateProjectSetID(++mNextID);
                    change.Add(mod);
                }
                else
                {
                    change.Modify(mod);
                }
            }

            // Only the first broken observer's reason is reported. An existing error message on
            // the change is never overwritten.
            if (broken.Any() && change.ErrorMsg == null)
            {
                // Set the error message from unable to delete reasons
                change.ErrorMsg = broken[0].IsValid();
                // this should never happen with databinding in place.
                Debugging.CheckCondition(change.ErrorMsg != null);
                // IsValid may return null even though the observer reported itself broken. A
                // generic message keeps the change in error, so the notify passes are skipped.
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = "Unable to perform operation";
                }
            }

            // The same object can reach the change through several removed parents; duplicates are
            // collapsed before listeners see the change.
            change.ElimiateDuplicates();
            mAllSelectableObjectCache = null;

            // Removed objects are also dropped from the clipboard, so a later paste cannot copy
            // something that is gone from the project.
            foreach (BaseData removed in change.Removed)
            {
                mClipBoard.Remove(removed);
            }
        }

        /// <summary>
        /// Processes the notifications raised by each modification.
        /// Called before UnRegisterObjects
        /// </summary>
        /// <param name="change"></param>
        private void RegisterModifications(Change change)
        {
            List<BaseData> remove = new List<BaseData>();
            List<BaseData> modify = new List<BaseData>();
            List<BaseData> broken = new List<BaseData>();

            // Each modified object notifies its observers. They may themselves need removing,
            // modifying, or may become invalid because of the edit.
            foreach (BaseData mod in change.Modified)
            {
                DataChangeEventArgs eventArgs = mod.NotifyModify();
                remove.AddRange(eventArgs.ObserversToRemove);
                modify.AddRange(eventArgs.ModifiedObservers);
                broken.AddRange(eventArgs.BrokenObservers);
            }

            // Observers that already have IDs are reported as modified. Those still at -1 were
            // created by the notification and are numbered and reported as added below.
            change.ModifyRange(modify.Where(m => m.ID > -1));
            foreach (BaseData newObj in modify.Where(m => m.ID == -1))
            {
                newObj.PrivateProjectSetID(++mNextID);
                change.Add(newObj);
            }

            // Observers to remove are only queued here. The actual unhooking happens in
            // UnRegisterObjects, which FinishChange calls after this method.
            change.RemoveRange(remove);

            change.ElimiateDuplicates();

            // Unlike UnRegisterObjects, this pass overwrites any earlier error with the first
            // broken observer's reason.
            if (broken.Count > 0)
            {
                // Set the error message from unable to modify reasons
                change.ErrorMsg = broken[0].IsValid();
                // this should never happen with databinding in place.
                Debugging.CheckCondition(change.ErrorMsg != null);
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = "Unable to perform operation";
                }
            }

            mAllSelectableObjectCache = null;
        }

        #endregion

        #region " Copy Methods "

        /// <summary>
        /// Generates copies of the currently selected items
        /// </summary>
        /// <param name="copyControl">the control that collects the copy information from the user</param>
        public Change GenerateCopiesFromSelected(IGenerateCopiesControl copyControl)
        {
            IEnumerable<BaseData> selected = SelectedItems;
            return GenerateCopies(selected, copyControl);
        }

        /// <summary>
        /// Generates copies of the items on the clipboard
        /// </summary>
        /// <param name="copyControl">the control that collects the copy information from the user</param>
        public Change GenerateCopiesFromClipBoard(IGenerateCopiesControl copyControl)
        {
            return GenerateCopies(mClipBoard, copyControl);
        }

        /// <summary>
        /// Copies the selected loads onto other model objects
        /// </summary>
        /// <param name="copyControl">the control that collects the copy information from the user</param>
        public Change CopySelectedLoadsToOtherObjects(IGenerateCopiesControl copyControl)
        {
            IEnumerable<Load> loads = SelectedLoads;
            // An empty selection returns a change with an error and no other content, so callers
            // can show the message without anything being invalidated.
            if (!loads.Any())
            {
                return new Change(ChangeType.Data) { ErrorMsg = "Please select some loads to copy." };
            }

            // The third argument is true here and false in CopySelectedLoadsToOtherCases. It is
            // the only difference in how the copy information is collected for the two paths.
            CopyInformation copyInformation = copyControl.CollectCopyInformation(Enumerable.Empty<StructureObject>(), loads, true);
            if (copyInformation != null)
            {
                return CopyLoadsToOtherObjects(loads, copyInformation);
            }

            return new Change(ChangeType.Data);
        }

        /// <summary>
        /// Copies the selected loads into other load cases
        /// </summary>
        /// <param name="copyControl">the control that collects the copy information from the user</param>
        public Change CopySelectedLoadsToOtherCases(IGenerateCopiesControl copyControl)
        {
            IEnumerable<Load> loads = SelectedLoads;
            if (!loads.Any())
            {
                return new Change(ChangeType.Data) { ErrorMsg = "Please select some loads to copy." };
            }

            CopyInformation copyInformation = copyControl.CollectCopyInformation(Enumerable.Empty<StructureObject>(), loads, false);
            if (copyInformation != null)
            {
                return CopyLoadsToOtherCases(loads, copyInformation);
            }

            return new Change(ChangeType.Data);
        }

        /// <summary>
        /// Puts the selected model objects and loads on the clipboard
        /// </summary>
        public void CopySelectedToClipBoard()
        {
            // The clipboard is replaced, not appended to. Model objects go in before loads, which
            // is the order GenerateCopies splits them back out.
            mClipBoard.Clear();
            mClipBoard.AddRange(SelectedModelObjects);
            mClipBoard.AddRange(SelectedLoads);
        }

        /// <summary>
        /// Asks for the copy information and copies the given items accordingly
        /// </summary>
        /// <param name="items">the items to copy</param>
        /// <param name="copyControl">the control that collects the copy information from the user</param>
        private Change GenerateCopies(IEnumerable<BaseData> items, IGenerateCopiesControl copyControl)
        {
            // Objects already on the copy list are merged with the current model selection; the
            // Contains check keeps each object once.
            List<StructureObject> modelObjects = items.Select(i => i as StructureObject).Where(i => i != null).ToList();
            modelObjects.AddRange(SelectedModelObjects.Where(ob => ob != null && !modelObjects.Contains(ob)).ToList());

            // The loads come only from the given items, not from the current selection.
            IEnumerable<Load> loads = items.Select(i => i as Load).Where(i => i != null);

            bool haveModelObjects = modelObjects.Any();
            bool haveLoads = loads.Any();
            bool haveLoadsFromOtherCases = false;
            // Without an active case the loads cannot be compared against it, so they are treated
            // as belonging to it.
            if (haveLoads && copyControl.ActiveLoadCase != null)
            {
                haveLoadsFromOtherCases = loads.Any(l => l.Parent != copyControl.ActiveLoadCase);
            }

            CopyInformation copyInformation = null;
            if (haveModelObjects)
            {
                copyInformation = copyControl.CollectCopyInformation(modelObjects, loads, false);
            }
            else if (haveLoads)
            {
                // Loads from another case are pasted straight into the active case with the same
                // geometry, without asking the user for copy information.
                if (haveLoadsFromOtherCases)
                {
                    // paste the loads into the active load case
                    var cases = new List<LoadCase> { copyControl.ActiveLoadCase };
                    copyInformation = new CopyInformation(copyControl, modelObjects, loads, new List<LoadPoint>(), new List<Member>(), new List<Member>(),
                                                          new List<PointSupport>(), new List<Area>(), cases, new List<NamedPoint>(), false);
                    copyInformation.What = CopyInformation.WhatToCopy.LoadsToOtherCases;
                    // The active case is added as a copy target only when it is a service case;
                    // any other kind of case leaves the target list as constructed.
                    if (copyControl.ActiveLoadCase is ServiceCase activeCase)
                    {
                        copyInformation.CopyToCases().Add(activeCase);
                    }
                }
                else
                {
                    copyInformation = copyControl.CollectCopyInformation(modelObjects, loads, false);
                }
            }

            // A null result means the user cancelled the dialog. An empty change with no error is
            // returned so that nothing is rebuilt.
            if (copyInformation == null)
            {
                return new Change(ChangeType.Data);
            }

            switch (copyInformation.What)
            {
                case CopyInformation.WhatToCopy.ModelOnly:
                case CopyInformation.WhatToCopy.ModelAndSelectedLoads:
                case CopyInformation.WhatToCopy.ModelAndAllRelatedLoads:
                    return CopyModelAndLoads(modelObjects, loads, copyInformation);
                case CopyInformation.WhatToCopy.LoadsToOtherObjects:
                    return CopyLoadsToOtherObjects(loads, copyInformation);
                case CopyInformation.WhatToCopy.LoadsToOtherCases:
                    return CopyLoadsToOtherCases(loads, copyInformation);
                default:
                    return new Change(ChangeType.Data);
            }
        }

        /// <summary>
        /// Copies scaled loads onto the model objects chosen in the copy information
        /// </summary>
        private Change CopyLoadsToOtherObjects(IEnumerable<Load> loads, CopyInformation copyInformation)
        {
            // StartLoadChange discards the generated loads, analysis and design results before
            // anything is copied, so stale results never outlive the edit.
            var change = StartLoadChange();

            var copier = new LoadToObjectCopier();
            foreach (Load load in loads)
            {
                if (load is PointLoad pointLoad)
                {
                    var copy = new PointLoad(pointLoad);
                    // Scale takes a factor and an increment. The increment of 0.0 means copies are
                    // only multiplied; for example, a multiplier of 2 turns 5 into 10.
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    copier.LoadPointCopySets.Add(Tuple.Create(copy, copyInformation.CopyToLoadPoints()));
                }
                else if (load is MemberLoad memberLoad)
                {
                    var copy = new MemberLoad(memberLoad);
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    // Member loads are copied only when their element's Source equals its default
                    // value; other member loads are skipped without a message.
                    if (memberLoad.Element.Source == default)
                    {
                        List<Member> beams = copyInformation.CopyToBeams().ToList();
                        copier.MemberCopySets.Add(Tuple.Create(copy, beams));
                    }
                }
                else if (load is AreaLoad areaLoad)
                {
                    var copy = new AreaLoad(areaLoad);
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    copier.AreaCopySets.Add(Tuple.Create(copy, copyInformation.CopyToAreas()));
                }
            }

            mLoadManager.CopyLoadsToOtherObjects(copier, change, out bool superimposed);
            // The message box appears only once per superimposing copy, and only until the user
            // answers No. That answer is stored in a static field, so it holds for every project
            // in the process until restart.
            if (superimposed && wantSuperpositionMessage &&
                MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                System.Windows.Forms.Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
            {
                wantSuperpositionMessage = false;
            }

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Copies scaled loads into the load cases chosen in the copy information
        /// </summary>
        private Change CopyLoadsToOtherCases(IEnumerable<Load> loads, CopyInformation copyInformation)
        {
            var change = StartLoadChange();

            var copies = new List<Load>();
            foreach (Load load in loads)
            {
                if (load is PointLoad pointLoad)
                {
                    var copy = new PointLoad(pointLoad);
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    copies.Add(copy);
                }
                else if (load is MemberLoad memberLoad)
                {
                    var copy = new MemberLoad(memberLoad);
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    copies.Add(copy);
                }
                else if (load is AreaLoad areaLoad)
                {
                    var copy = new AreaLoad(areaLoad);
                    copy.Scale(copyInformation.LoadMultiplier, 0.0);
                    copies.Add(copy);
                }
            }

            mLoadManager.CopyLoadsToOtherCases(copies, copyInformation.CopyToCases(), change, out bool superimposed);
            if (superimposed && wantSuperpositionMessage &&
                MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                System.Windows.Forms.Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
            {
                wantSuperpositionMessage = false;
            }

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Copies model objects and, depending on the copy information, their loads
        /// </summary>
        private Change CopyModelAndLoads(IEnumerable<StructureObject> itemsToCopy, IEnumerable<Load> loadsToCopy, CopyInformation copyInformation)
        {
            var change = StartModelChange();

            var copyMap = new CopyMap();
            // The copy map pairs each original object with its new copy. The load copying below
            // relies on it to move loads from original to copy.
            mModel.GenerateCopies(itemsToCopy, copyInformation, change, ref copyMap);

            // Loads are copied only if the model copy produced no error, so loads are never
            // attached to copies that failed.
            if (change.ErrorMsg == null && copyInformation.What == CopyInformation.WhatToCopy.ModelAndAllRelatedLoads)
            {
                // copy every load on the original objects onto the new objects
                var copier = new LoadToObjectCopier();
                foreach (CopyItem<LoadPoint> item in copyMap.LoadPoints)
                {
                    // Every load that observes the original object is copied to the new one,
                    // whichever load case it belongs to.
                    List<PointLoad> related = FindRelatedLoads<LoadPoint, PointLoad>(item.Original);
                    if (related != null && related.Count > 0)
                    {
                        var targets = new List<LoadPoint> { item.New };
                        foreach (PointLoad load in related)
                        {
                            // The loads are passed unscaled. Copying with the model keeps the
                            // original values, unlike the load-only copy paths.
                            copier.LoadPointCopySets.Add(Tuple.Create(load, targets));
                        }
                    }
                }

                foreach (CopyItem<Member> item in copyMap.Members)
                {
                    List<MemberLoad> related = FindRelatedLoads<Member, MemberLoad>(item.Original);
                    if (related != null && related.Count > 0)
                    {
                        var targets = new List<Member> { item.New };
                        foreach (MemberLoad load in related)
                        {
                            copier.MemberCopySets.Add(Tuple.Create(load, targets));
                        }
                    }
                }

                foreach (CopyItem<Area> item in copyMap.Areas)
                {
                    List<AreaLoad> related = FindRelatedLoads<Area, AreaLoad>(item.Original);
                    if (related != null && related.Count > 0)
                    {
                        var targets = new List<Area> { item.New };
                        foreach (AreaLoad load in related)
                        {
                            copier.AreaCopySets.Add(Tuple.Create(load, targets));
                        }
                    }
                }

                mLoadManager.CopyLoadsToOtherObjects(copier, change, out bool superimposed);
                if (superimposed && wantSuperpositionMessage &&
                    MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                    System.Windows.Forms.Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    wantSuperpositionMessage = false;
                }
            }
            else if (change.ErrorMsg == null && copyInformation.What == CopyInformation.WhatToCopy.ModelAndSelectedLoads)
            {
                // copy only the selected loads onto the copies of their objects
                var copier = new LoadToObjectCopier();
                foreach (Load load in loadsToCopy)
                {
                    if (load is PointLoad pointLoad)
                    {
                        foreach (CopyItem<LoadPoint> item in copyMap.LoadPoints)
                        {
                            // A selected load is carried over only when its own element was among
                            // the copied objects. Loads on objects that were not copied are
                            // dropped.
                            if (item.Original == pointLoad.Element)
                            {
                                copier.LoadPointCopySets.Add(Tuple.Create(pointLoad, new List<LoadPoint> { item.New }));
                            }
                        }
                    }
                    else if (load is MemberLoad memberLoad)
                    {
                        foreach (CopyItem<Member> item in copyMap.Members)
                        {
                            if (item.Original == memberLoad.Element)
                            {
                                copier.MemberCopySets.Add(Tuple.Create(memberLoad, new List<Member> { item.New }));
                            }
                        }
                    }
                    else if (load is AreaLoad areaLoad)
                    {
                        foreach (CopyItem<Area> item in copyMap.Areas)
                        {
                            // Area loads are matched through their Area, not their element as for
                            // point and member loads.
                            if (item.Original == areaLoad.Area)
                            {
                                copier.AreaCopySets.Add(Tuple.Create(areaLoad, new List<Area> { item.New }));
                            }
                        }
                    }
                }

                mLoadManager.CopyLoadsToOtherObjects(copier, change, out bool superimposed);
                if (superimposed && wantSuperpositionMessage &&
                    MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                    System.Windows.Forms.Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    wantSuperpositionMessage = false;
                }
            }

            // FinishModelChange then cleans up geometry and restarts the pipeline from the model
            // stage.
            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Finds the loads of a given type that observe a model object
        /// </summary>
        private List<TLoad> FindRelatedLoads<TModel, TLoad>(TModel modelObject)
            where TModel : StructureObject
            where TLoad : Load
        {
            // Any observer that is not of the requested load type is filtered out, so the list may
            // be empty but is never null.
            return modelObject.GetObservers().Select(o => o as TLoad).Where(o => o != null).ToList();
        }

        #endregion

        #region " Pipeline Management Methods "

        /// <summary>
        /// Action for generation a Change object when the model changes
        /// </summary>
        /// <returns>the Change object created by this method.</returns>
        private Change StartModelChange()
        {
            Change change = new Change(ChangeType.Data);
            // Every model change starts by invalidating the mesh and everything derived from it; a
            // model edit can change any stage downstream.
            InvalidateMesh(change);
            return change;
        }

        /// <summary>
        /// Action for generating a change when loads are changed
        /// </summary>
        /// <returns>the Change object generated by this method.</returns>
        private Change StartLoadChange()
        {
            Change change = new Change(ChangeType.Data);
            // Load changes keep the mesh and discard only generated loads and later results.
            InvalidateLoads(change);
            return change;
        }

        /// <summary>
        /// Action for generating a change when the design is changed
        /// </summary>
        /// <returns>the Change object generated by this method.</returns>
        private Change StartDesignChange()
        {
            Change change = new Change(ChangeType.Data);
            // Design changes keep the mesh, loads and analysis and discard only design results.
            InvalidateDesign(change);
            return change;
        }

        /// <summary>
        /// Action for generating a change when criteria is changed
        /// </summary>
        /// <returns></returns>
        private CriteriaChange StartCriteriaChange()
        {
            CriteriaChange change = new CriteriaChange();
            // Criteria changes invalidate from the mesh down, the same level as a model edit.
            InvalidateMesh(change);
            return change;
        }


        /// <summary>
        /// Action for finishing a modification to the model.  Fixes
        /// any problems caused by model changes and starts the pipeline.
        /// </summary>
        /// <param name="change">the change giving the problems to fix.</param>
        private void FinishModelChange(Change change)
        {
            bool boundariesModified = false;
            if (!change.HasError)
            {

                // if any of the areas have been modified or removed set 
                // the bounding box (if necessary) and move the loads that
                // applied to the boundary (if any).
                List<BaseData> modAndRemoved = change.Added.ToList();
                modAndRemoved.AddRange(change.Modified.ToList());
                modAndRemoved.AddRange(change.Removed.ToList());
                if (modAndRemoved.Any(bd => bd is Area || bd is Vertex))
                {
                    boundariesModified = true;

                    // reset the geometry of the area loads
                    foreach (AreaLoad al in Loads.Where(l => l is AreaLoad))
                    {
                        al.ResetGeometry();
                        // The geometry delegate is reattached after the reset so that the load can
                        // rebuild its shape from the current model.
                        al.SetCalculatorDelegate(mModel.AreaLoadGeometryGenerator);

                        change.Modify(al);
                    }
                }

                // Changed column lines count as a boundary change only when at least one area
                // exists.
                if (modAndRemoved.Any(bd => bd is ColumnLines) && Areas.Count() > 0)
                {
                    boundariesModified = true;
                }

                // make the new list of areas and remove the removed ones
                List<Area> areas = new List<Area>(Areas);
                // This builds the area set as it will be after the change. Removed and modified
                // areas are taken out by ID, then the added and modified versions are put back in.
                areas.RemoveAll(ar => change.Removed.Any(rm => rm.ID == ar.ID));
                
                //Get the full list of modified areas and remove the old ones
                areas.RemoveAll(ar => change.Modified.Any(rm => rm.ID == ar.ID));
                
                areas.AddRange(change.Added.OfType<Area>());
                areas.AddRange(change.Modified.OfType<Area>());

                // see if any enclosing objects were deleted that have objects inside
                if (boundariesModified)
                {
                    // Areas that are observers of a removed object are dropped from the working
                    // set, so objects they enclose are cleaned up below.
                    foreach (BaseData rm in change.Removed)
                    {
                        foreach (BaseData ob in rm.NotifyDelete().ObserversToRemove.Where(ob => ob is Area))
                        {
                            areas.Remove((Area)ob);
                        }
                    }
                }

                // remove objects not in the model
                List<BaseData> toRemove = new List<BaseData>();
                foreach (LoadPoint c in LoadPoints)
                {
                    // A load point that lies in no remaining area is removed. Points already being
                    // removed are skipped to avoid listing them twice.
                    if (!areas.Any(ar => ar.HitTest(c) == ETAreaHit.AREA_HIT) &&
                        !change.Removed.Contains(c))
                    {
                        toRemove.Add(c);
                    }
                }

                foreach (PointSupport p in PointSupports)
                {
                    if (!areas.Any(ar => ar.HitTest(p) == ETAreaHit.AREA_HIT) &&
                        !change.Removed.Contains(p))
                    {
                        toRemove.Add(p);
                    }
                }

                foreach (Member s in LineSupports)
                {
                    var start = s.StartPoint;
                    var end = s.EndPoint;
                    // Both ends of a support or beam must hit an area for it to stay.
                    if (!(areas.Any(ar => ar.HitTest(start) == ETAreaHit.AREA_HIT &&
                                         areas.Any(ar => ar.HitTest(end) == ETAreaHit.AREA_HIT))))
                    {
                        if (!change.Removed.Contains(s))
                        {
                            toRemove.Add(s);
                        }
                    }
                }

                foreach (Member s in Beams)
                {
                    var start = s.StartPoint;
                    var end = s.EndPoint;
                    if (!(areas.Any(ar => ar.HitTest(start) == ETAreaHit.AREA_HIT &&
                                         areas.Any(ar => ar.HitTest(end) == ETAreaHit.AREA_HIT))))
                    {
                        if (!change.Removed.Contains(s))
                        {
                            toRemove.Add(s);
                        }
                    }
                }

                // Nodes outside every remaining area are removed as well.
                foreach (Node n in mModel.Nodes)
                {
                    if (!(areas.Any(ar => ar.HitTest(n) == ETAreaHit.AREA_HIT)))
                    {
                        if (!change.Removed.Contains(n))
                        {
                            toRemove.Add(n);
                        }
                    }
                }

                // Removing a member releases its nodes. Any node left with no member observers is
                // then queued for removal unless it is already queued.
                foreach (Member s in change.Removed.Where(o => o is Member))
                {
                    // unsubscribe any nodes under removed walls so they may be removed if not in use
                    s.UnSubscribeNodes();
                    foreach (Node n in mModel.Nodes)
                    {
                        if (n.GetObservers().Count(ob => ob is Member) == 0 && !toRemove.Contains(n))
                        {
                            toRemove.Add(n);
                        }
                    }
                }

                foreach (AreaLoad al in Loads.Where(l => l is AreaLoad))
                {
                    // Boundary-attached loads are removed outright when their area is removed, and
                    // are not checked for overlap.
                    if (al.IsSpecificBoundaryLoad || al.IsAllBoundariesLoad)
                    {
                        if (change.Removed.Contains(al.Area))
                        {
                            toRemove.Add(al);
                            continue;
                        }
                    }

                    // A free area load is kept only if its full area overlaps the outside boundary
                    // of at least one remaining area. A load with no full area is never removed
                    // here.
                    if (!al.IsSpecificBoundaryLoad &&
                        !al.IsAllBoundariesLoad &&
                        al.FullArea != null &&
                        !areas.Any(a => a.OutsideBoundary.Overlaps(al.FullArea.Boundary)))
                    {
                        toRemove.Add(al);
                    }
                }

                // All orphans are removed in one batch, so their dependants are handled together
                // by FinishChange.
                if (toRemove.Count() > 0)
                {
                    change.RemoveRange(toRemove);
                }

                // Vertices left without an area are cleaned up after the orphan pass, since that
                // pass may have freed some.
                IXRARIX.Data.TwoD.Utilities.CleanUpVerts(change, mModel.Areas, mModel.Vertices);

                // Design objects are synced with the model before FinishChange assigns IDs, so any
                // design objects created here are numbered along with the rest.
                mDesignProject.AddDesignObjects(mModel, change);
            }

            // The change is finished even when it has an error, so its error path runs;
            // FinishChange itself skips notification in that case.
            FinishChange(change);

            if (!change.HasError)
            {
                if (boundariesModified)
                {
                    // The boundary is rebuilt only after FinishChange, when removed areas have
                    // really been unhooked from the model.
                    mModel.ResetBoundary();
                    if (!change.Modified.Contains(mModel.Boundary))
                    {
                        change.Modify(mModel.Boundary);
                    }

                    if (!change.HasError)
                    {
                        // Move validation needs the rebuilt boundary. It may set an error that
                        // stops the pipeline restart below.
                        mModel.ValidateMove(change);
                    }
                }

                if (!change.HasError)
                {
                    // The pipeline restarts only if every step succeeded; an error leaves it
                    // stopped with results already cleared.
                    StartAtModel(change);
                }
            }
        }

        /// <summary>
        /// Action for finishing a load change and starting the analysis.
        /// </summary>
        /// <param name="change"></param>
        private void FinishLoadChange(Change change)
        {
            if (!change.HasError)
            {
                //Get the full list of changed items
                var modified = change.Added.ToList();
                modified.AddRange(change.Modified.ToList());
                modified.AddRange(change.Removed.ToList());

                // Only area loads touched by this change get their geometry reset, unlike the
                // model path, which resets all of them.
                if (modified.Any(ld => ld is AreaLoad))
                {
                    foreach (AreaLoad al in modified.Where(ld => ld is AreaLoad))
                    {
                        al.ResetGeometry();
                        al.SetCalculatorDelegate(mModel.AreaLoadGeometryGenerator);

                        change.Modify(al);
                    }
                }
            }

            FinishChange(change);

            if (!change.HasError)
            {
                StartAtLoads(change);
            }
        }

        /// <summary>
        /// Action for finishing a design change and starting the analysis.
        /// </summary>
        /// <param name="change"></param>
        private void FinishDesignChange(Change change)
        {
            FinishChange(change);

            if (!change.HasError)
            {
                StartAtDesign(change);
            }
        }

        /// <summary>
        /// Action for finishing a criteria modification and starting the analysis.
        /// </summary>
        /// <param name="change"></param>
        private Change FinishCriteriaChange(CriteriaChange change)
        {
            // The load manager reacts to the new criteria before the change is finished, so any
            // loads it modifies are registered in the same change.
            mLoadManager.OnCriteriaModified(change);
            FinishChange(change);

            if (!change.HasError)
            {
                StartAtModel(change);
            }

            return change;
        }

        #endregion

        #region " XML Output Methods "

        /// <summary>
        /// Returns the named points associated with this Project
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<NamedPoint> GetNamedPoints()
        {
            return PointSupports.Select(ps => new NamedPoint(ps.Name, ps.X, ps.Y, ps.IsSelected)).
                Concat(LoadPoints.Select(pt => new NamedPoint(pt.Name, pt.X, pt.Y, pt.IsSelected))).
                Concat(Vertices.Select(pt => new NamedPoint(pt.Name, pt.X, pt.Y, pt.IsSelected))).
                Concat(Beams.Concat(LineSupports).SelectMany(ls => new[] { new NamedPoint(ls.Name +" Start", ls.Node1.X,ls.Node1.Y, ls.IsSelected), 
                                                                               new NamedPoint(ls.Name +" End"  , ls.Node2.X,ls.Node2.Y, ls.IsSelected)})).
                ToList();
        }
        #endregion

        #region " Import/Export Methods "

        /// <summary>
        /// Imports a DXF file into the Project 
        /// </summary>
        /// <param name="filePath">the file to import from</param>
        public Change ImportDxf(string filePath, IDXFImportControl control)
        {
            var change = StartModelChange();

            mModel.ImportDxf(filePath, control, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Exports a DXF file from the Project 
        /// </summary>
        /// <param name="filePath">the file to save to</param>
        public bool ExportDxf(string filePath, IDXFExportControl control)
        {
            return mModel.ExportDxf(filePath, control);
        }

        #endregion

        #region " Model Object Manipulation (Create, Modify, Delete) methods "

        /// <summary>
        /// Changes the connectivity of selected members by a delta amount
        /// </summary> 
        /// <param name="moves">member move information</param>
        public Change MoveMembers(IReadOnlyList<MemberMove> moves)
        {
            var change = StartModelChange();

            mModel.MoveMembers(moves, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of Beams
        /// </summary>
        public IReadOnlyList<Member> Beams
        {
            get
            {
                return mModel.Beams;
            }
        }

        /// <summary>
        /// Creates and adds a new Beam starting at one IPoint3D location
        /// and ending at another.
        /// </summary>
        /// <param name="p1">the starting point</param>
        /// <param name="p2">the ending point</param>
        public Change AddBeam(IPoint3D p1, IPoint3D p2)
        {
            var change = StartModelChange();

            mModel.AddBeam(p1, p2, null, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Changes the Beams under a Modification Set to have the values in a given template
        /// </summary>
        /// <param name="beams">beams modification set</param>
        public Change ModifyBeams(ModificationSet<Member> beams)
        {
            var change = StartModelChange();

            mModel.ModifyBeams(beams, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of LineSupports
        /// </summary>
        public IReadOnlyList<Member> LineSupports
        {
            get { return mModel.LineSupports; }
        }

        /// <summary>
        /// Returns the template to be used with new Beams
        /// </summary>
        public Member NextBeamTemplate
        {
            get { return mModel.NextBeamTemplate; }
        }

        /// <summary>
        /// Returns the template to be used with new Line Supports
        /// </summary>
        public Member NextLineSupportTemplate
        {
            get { return mModel.NextLineSupportTemplate; }
        }

        /// <summary>
        /// Creates and adds a new LineSupport from one IPoint3D location
        /// to the other.
        /// </summary>
        /// <param name="p1">the starting point</param>
        /// <param name="p2">The end point</param>
        public Change AddLineSupport(IPoint3D p1, IPoint3D p2)
        {
            var change = StartModelChange();

            mModel.AddWall(p1, p2, null, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Changes the LineSupports given the modification set
        /// </summary>
        /// <param name="walls">The collection of changes to make</param>
        public Change ModifyLineSupports(ModificationSet<Member> walls)
        {
            var change = StartModelChange();

            mModel.ModifyWalls(walls, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of PointSupports
        /// </summary>
        public IReadOnlyList<PointSupport> PointSupports
        {
            get { return mModel.PointSupports; }
        }

        /// <summary>
        /// Creates and adds a new PointSupport at the given location
        /// </summary>
        /// <param name="p1">the location for the new PointSupport</param>
        public Change AddPointSupport(IPoint3D p1)
        {
            var change = StartModelChange();

            mModel.AddPointSupport(p1, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Changes the PointSupports given the modification set
        /// </summary>
        /// <param name="pointSupports">The collection of changes to make</param>
        public Change ModifyPointSupports(ModificationSet<PointSupport> pointSupports)
        {
            var change = StartModelChange();

            mModel.ModifyPointSupports(pointSupports, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of PointLoads
        /// </summary>
        public IReadOnlyList<LoadPoint> LoadPoints
        {
            get { return mModel.LoadPoints; }
        }

        /// <summary>
        /// Adds a new LoadPoint at a given location
        /// </summary>
        /// <param name="p1">the location for the new LoadPoint</param>
        public Change AddLoadPoint(IPoint3D p1)
        {
            var change = StartModelChange();

            mModel.AddLoadPoint(p1, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Changes the LoadPoints given the modification set
        /// </summary>
        /// <param name="loadPoints">The collection of changes to make</param>
        public Change ModifyLoadPoints(ModificationSet<LoadPoint> loadPoints)
        {
            var change = StartModelChange();

            mModel.ModifyLoadPoint(loadPoints, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of Areas
        /// </summary>
        public IReadOnlyList<Area> Areas
        {
            get { return mModel.Areas; }
        }

        /// <summary>
        /// Gets the Template to be used for new Areas
        /// </summary>
        public Area NextAreaTemplate
        {
            get { return mModel.NextAreaTemplate; }
        }

        /// <summary>
        /// Creates a new Area out of the IPoint3D locations given
        /// </summary>
        /// <param name="nodes">The locations for the corners of the area, in sequence.</param>
        public Change AddArea(IEnumerable<IPoint3D> nodes)
        {
            var change = StartModelChange();

            mModel.AddArea(nodes, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Returns the list of Verticies
        /// </summary>
        public IReadOnlyList<Vertex> Vertices
        {
            get { return mModel.Vertices; }
        }

        /// <summary>
        /// Changes the Areas given the modification set
        /// </summary>
        /// <param name="areas">areas the modification set</param>
        public Change ModifyAreas(ModificationSet<Area> areas)
        {
            var change = StartModelChange();

            mModel.ModifyAreas(areas, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Merges the areas of the model
        /// </summary>
        public Change MergeAreas()
        {
            var change = StartModelChange();

            mModel.MergeAreas(change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Adds a rectangular boundary around the given center
        /// </summary>
        public Change AddRectangleBoundary(IPoint3D center, double width, double height)
        {
            var change = StartModelChange();

            mModel.AddRectangleBoundary(center, width, height, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Adds a circular boundary around the given center
        /// </summary>
        public Change AddCircleBoundary(IPoint3D center, double radius)
        {
            var change = StartModelChange();

            mModel.AddCircleBoundary(center, radius, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Adds a regular polygon boundary around the given center
        /// </summary>
        public Change AddEqualSidePolygonBoundary(IPoint3D center, double radius, int sides, double angle)
        {
            var change = StartModelChange();

            mModel.AddEqualSidePolygonBoundary(center, radius, sides, angle, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Gets the column lines for this project or a non-null empty col. lines 
        /// </summary>
        public ColumnLines ColumnLines
        {
            get
            {
                if (mColumnLines == null)
                {
                    // The getter never returns null; a missing instance is replaced by an empty
                    // one.
                    mColumnLines = new ColumnLines(new List<IPoint3D>(), new List<IPoint3D>(), new List<ILine3D>());
                }

                return mColumnLines;
            }
        }

        /// <summary>
        /// Updates the column lines after changes to the model
        /// </summary>
        public void UpdateColumnLines()
        {
            var verts = new List<IPoint3D>();
            verts.AddRange(this.Vertices);

            var lines = new List<ILine3D>(Beams);
            lines.AddRange(LineSupports);

            // Only nodes with at least one element attached are used as grid points, alongside
            // every load point and point support.
            var points = mModel.Nodes.Where(n => mModel.ElementsAt(n) > 0).Concat<IPoint3D>(LoadPoints).Concat(PointSupports).ToList();

            ColumnLines.UpdateGridLines(verts, points, Beams);
        }


        /// <summary>
        /// Returns true if the current model has only one layer in the slab.
        /// </summary>
        public bool UseOneLayer
        {
            get
            {
                var areasToCheck = Areas.Where(a => !a.IsHole);
                // A model with no solid areas reports false, not the vacuous true that All would
                // give for an empty set.
                if (!areasToCheck.Any())
                {
                    return false;
                }
                else
                {
                    return areasToCheck.All(a => a.SlabReinforcement.UseOneLayer);
                }
            }
        }

        /// <summary>
        /// Moves verticies based on a modification set
        /// </summary>
        /// <param name="verts">the modification set</param>
        public Change ModifyVertices(ModificationSet<Vertex> verts)
        {
            var change = StartModelChange();

            mModel.ModifyVertices(verts, change);

            FinishModelChange(change);

            return change;
        }
        #endregion

        #region " Loads Methods "

        /// <summary>
        /// Returns the loadmanager for this project, used for informational purposes.
        /// </summary>
        public IReadonlyLoadManager LoadManager
        {
            get { return mLoadManager; }
        }

        /// <summary>
        /// Generates a name for a new load or service case that is unique in this project
        /// </summary>
        /// <typeparam name="T">the type of item to create a name for: BuildingCode, ServiceCase, Load, etc</typeparam>
        /// <returns>Generates a new unique name based only on the type requested</returns>
        public string NextCaseName<T>()
            where T : BaseData
        {
            return mLoadManager.NextCaseName<T>();
        }


        /// <summary>
        /// Adds one new load to the project.
        /// </summary>
        /// <param name="load">the new load to add</param>
        /// <param name="sc">the loadcase in which to add the new load, null for the active case</param>
        public Change AddLoad<T>(T load, LoadCase sc)
            where T : Load, new()
        {
            // Area loads are exempt from the model check because they are not tied to a single
            // model element.
            Debugging.AssertCondition(load is AreaLoad || mModel.Contains(load.DataElement), "can't add load to an object that isn't in the model");
            var change = StartLoadChange();

            mLoadManager.AddLoad<T>(load, sc, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Adds several new loads to the project.
        /// </summary>
        /// <param name="loads">the set of new loads to add</param>
        /// <param name="sc">the loadcase in which to add the new load, null for the active case</param>
        public Change AddLoads<T>(IEnumerable<T> loads, LoadCase sc)
            where T : Load, new()
        {
            var change = StartLoadChange();

            mLoadManager.AddLoads(loads, sc, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Changes the loads under a Modification Set to have the values in a given template
        /// </summary>
        /// <param name="loads">the modification set</param>
        public Change ModifyLoads<T>(ModificationSet<T> loads)
            where T : Load, new()
        {
            var change = StartLoadChange();

            mLoadManager.ModifyLoads(loads, change);

            FinishLoadChange(change);

            return change;
        }


        /// <summary>
        /// Scales a set of loads by a given factor and incremental amount
        /// </summary>
        /// <param name="loads">the loads to change</param>
        /// <param name="factor">the scaling factor for the loads</param>
        /// <param name="increment">the amount by which to increment the loads</param>
        /// <returns></returns>
        public Change ScaleLoads(IEnumerable<Load> loads, double factor, double increment)
        {
            var change = StartLoadChange();

            mLoadManager.ScaleLoads(loads, factor, increment, change);

            FinishLoadChange(change);

            return change;
        }


        /// <summary>
        /// Sets limits for the full boundary load
        /// </summary>
        /// <param name="serviceCase">the ServiceCase in which to modify the full boundary load</param>
        /// <param name="hasFullLoad">true if it is a live load </param>
        /// <param name="pressure">the limit on positive pressure</param>
        /// <param name="mx">the limit for moments</param>
        /// <param name="my">the limit for moments</param>
        public Change SetFullBoundaryLoad(ServiceCase serviceCase, bool hasFullLoad, double pressure, double mx, double my)
        {
            var change = StartLoadChange();

            mLoadManager.SetFullBoundaryLoad(serviceCase, hasFullLoad, pressure, mx, my, mModel.AreaLoadGeometryGenerator, change);

            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Sets which Building Codes are active for this project
        /// </summary>
        /// <param name="toEnable">the building codes to be enabled</param>
        /// <param name="toDisable">the building codes to be disabled for this project</param>
        public Change ModifyActiveBldgCodes(IEnumerable<string> toEnable, IEnumerable<string> toDisable)
        {
            var change = StartLoadChange();

            mLoadManager.ModifyActiveBldgCodes(toEnable, toDisable, change);

            FinishLoadChange(change);

            return change;
        }

        #region " Service Case Methods "


        /// <summary>
        /// Adds a service case given the template
        /// </summary>
        /// <param name="newCase">the new service case to add</param>
        /// <returns></returns>
        public Change AddServiceCase(ServiceCase newCase)
        {
            var change = StartLoadChange();

            mLoadManager.Add(newCase, change);

            FinishLoadChange(change);
            return change;
        }

        /// <summary>
        /// Removes a service case
        /// </summary>
        /// <param name="toRemove">the service case to remove</param>
        /// <returns></returns>
        public Change RemoveServiceCase(ServiceCase toRemove)
        {
            var change = StartLoadChange();

            mLoadManager.Remove(toRemove, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Removes several service cases at once
        /// </summary>
        /// <param name="toRemove">the set of service cases to remove</param>
        /// <returns></returns>
        public Change RemoveServiceCases(IEnumerable<ServiceCase> toRemove)
        {
            var change = StartLoadChange();

            mLoadManager.Remove(toRemove, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Modifies a service case
        /// </summary>
        /// <param name="original">the case to change</param>
        /// <param name="template">a template holding the new values</param>
        /// <returns></returns>
        public Change ModifyServiceCase(ServiceCase original, ServiceCase template)
        {
            var change = StartLoadChange();

            mLoadManager.Modify(original, template, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Modifies several service case's include in analysis statuses
        /// </summary>
        /// <param name="serviceCases">the service cases to modify</param>
        /// <param name="includeInAnalysis">true if they should be included</param>
        /// <returns></returns>
        public Change ModifyServiceCases(IEnumerable<ServiceCase> serviceCases, bool includeInAnalysis)
        {
            var change = StartLoadChange();

            mLoadManager.Modify(serviceCases, includeInAnalysis, change);

            FinishLoadChange(change);

            return change;
        }

        #endregion


        #region " Custom Combination Methods "

        /// <summary>
        /// Adds a setof custom combinations to the load manager
        /// </summary>
        /// <param name="combinations">the combinations set</param>
        /// <returns></returns>
        public Change AddCustomCombinations(List<List<Tuple<string, ServiceCase, double>>> combinations)
        {
            var change = StartLoadChange();

            mLoadManager.Add(combinations, change);

            FinishLoadChange(change);

            return change;
        }


        /// <summary>
        /// Adds a new custom combination to the project
        /// </summary>
        /// <param name="toAdd"></param>
        /// <returns></returns>
        public Change AddCustomCombination(FactoredCombination toAdd)
        {
            var change = StartLoadChange();

            mLoadManager.AddCustomCombination(toAdd, change);

            FinishLoadChange(change);

            return change;
        }


        /// <summary>
        /// Converts automatic cases into custom cases and starts editing.
        /// </summary>
        /// <param name="cases"></param>
        /// <returns></returns>
        public Change ConvertCasesToCustom(IEnumerable<FactoredCombination> cases)
        {
            var change = StartLoadChange();

            mLoadManager.ConvertToCustom(cases, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Modifies a collection of Custom Combinations
        /// </summary>
        /// <param name="cases"></param>
        /// <returns></returns>
        public Change ModifyCustomCombinations(ModificationSet<FactoredCombination> cases)
        {
            var change = StartLoadChange();

            mLoadManager.Modify(cases, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Deletes some custom cases from the project
        /// </summary>
        /// <param name="cases"></param>
        /// <returns></returns>
        public Change DeleteCustomCombinations(IEnumerable<FactoredCombination> cases)
        {
            var change = StartLoadChange();

            mLoadManager.Delete(cases, change);

            FinishLoadChange(change);

            return change;
        }

        /// <summary>
        /// Regenerates the code combinations once the CombinationEditor has saved the user's edits.
        /// </summary>
        /// <returns></returns>
        public Change ShowCombinationEditor()
        {
            var change = StartLoadChange();

            mLoadManager.ShowCombinationEditor(change);

            FinishLoadChange(change);

            return change;
        }
        #endregion

        /// <summary>
        /// Returns the list of Loads in the Project
        /// </summary>
        public IEnumerable<Load> Loads
        {
            get { return mLoadManager.AllLoads; }
        }

        /// <summary>
        /// returns the service cases contained in this project
        /// </summary>
        public IReadOnlyList<ServiceCase> ServiceCases
        {
            get { return mLoadManager.ServiceCases; }
        }
        #endregion

        #region " Analysis Methods "

        /// <summary>
        /// Gets the Criteria for this project
        /// </summary>
        public Criteria Criteria
        {
            get { return mCriteria; }
        }

        /// <summary>
        /// Changes the Criteria for this project
        /// </summary>
        /// <param name="original">the original modificaiton set</param>
        /// <param name="template">a template holding new values to assign</param>
        public Change ModifyCriteria(Criteria original, Criteria template)
        {
            Debugging.AssertObject(original, "original sent to ModifyCriteria");
            Debugging.AssertObject(template, "template sent to ModifyCriteria");

            var change = StartCriteriaChange();

            // The template is validated before comparing or assigning; an invalid template leaves
            // the original criteria untouched.
            change.ErrorMsg = template.IsValid();

            if (change.ErrorMsg == null)
            {
                // The comparison must happen before assignment. Afterwards original and template
                // hold the same values and no difference would be recorded.
                change.Compare(original, template);

                original.PrivateProjectAssignment(template);

                change.Modify(original);
            }

            // FinishCriteriaChange still runs with an error so that the change is returned, but
            // the pipeline restart is skipped.
            return FinishCriteriaChange(change);
        }

        #endregion

        #region " Model Methods "


        /// <summary>
        /// Returns the model associated with this project
        /// </summary>
        public IReadonlyModel Model
        {
            get { return mModel; }
        }

        /// <summary>
        /// Changes the concrete model to the material selected by
        /// the operator.  If the newMaterial is the same as the currently selected material nothing is changed.
        /// Otherwise, the material of the concrete model is changed and all of the associated structure's stiffnesses are changed.
        /// This also changes the thicknesses and safety margins contained in any loads.
        /// </summary>
        /// <param name="newMaterial"></param>
        public Change ChangeMaterial(Concrete newMaterial)
        {
            Change change = StartModelChange();

            mModel.ChangeMaterial(newMaterial, change);

            FinishModelChange(change);

            return change;
        }

        #endregion

        #region " General Project Methods "

        /// <summary>
        /// Deletes all of the selected items
        /// </summary>
        /// <param name="isVisible">delegate to determine if the BaseData object is currently visible</param>
        public Change DeleteSelected(Func<BaseData, bool> isVisible)
        {
            // Only visible, selected model objects, loads and notes are deleted. Results and
            // design objects are never removed this way.
            List<BaseData> toRemove = AllSelectableObjects.Where(obj => obj.IsSelected &&
                                                                                 (obj is StructureObject ||
                                                                                  obj is Load ||
                                                                                  obj is StickeyNote) &&
                                                                                 isVisible(obj)).ToList();
            // With nothing else selected, a selected grid line can still be deleted on its own.
            if (toRemove.Count == 0)
            {
                Change c = new Change(ChangeType.Data);
                DeleteColumnLine(c);
                return c;
            }

            Change tr = Delete(toRemove);
            DeleteColumnLine(tr);
            return tr;
        }

        private void DeleteColumnLine(Change change)
        {
            var lines = AllSelectableObjects.Where(obj => obj is ColumnLines && obj.IsSelected);
            if (lines.Any())
            {
                var colLine = (ColumnLines)lines.ElementAt(0);
                // Only grid lines the user has changed can be deleted; generated lines are left in
                // place.
                if (colLine.SelectedGridLine != null && colLine.SelectedGridLine.UserModified)
                {
                    // create the return data 
                    ColumnLines template = new ColumnLines(colLine);
                    template.DeleteSelectedGridLine();
                    ReplaceColumnLines(template, change);
                }
            }
        }

        /// <summary>
        /// Removes all objects in the enumerable collection from this project
        /// </summary>
        /// <param name="toRemove"></param>
        public Change Delete(IEnumerable<BaseData> toRemove)
        {
            Change change = StartModelChange();

            foreach (BaseData ob in toRemove)
            {
                change.Remove(ob);
            }

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Renames the project and fixes any renamable html reports
        /// </summary>
        /// <param name="renamer">the new naming information</param>
        public Change RenameModel(RenameData renamer)
        {
            Change change = StartModelChange();

            mModel.RenameModel(renamer, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Moves all objects in the project horizontally by the given amounts.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public Change MoveModel(double x, double y, StructureObject.MoveMethod method)
        {
            Change change = StartModelChange();

            // The model reports the distance it actually moved, and loads are moved by that amount
            // so they stay on their elements.
            mModel.MoveModel(x, y, method, change, out double movex, out double movey);
            mLoadManager.Move(method == StructureObject.MoveMethod.Selected, movex, movey, change);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Rotates the model about the given point.
        /// </summary>
        /// <param name="aboutPoint"></param>
        /// <param name="angle"></param>
        /// <param name="onlySelection"></param>
        public Change RotateModel(IPoint3D aboutPoint, double angle, bool onlySelection)
        {
            Change change = StartModelChange();

            mModel.RotateModel(aboutPoint, angle, onlySelection, change);
            // Loads are rotated with the same point, angle and selection scope as the model.
            mLoadManager.Rotate(aboutPoint, angle, onlySelection, change);

            FinishModelChange(change);

            return change;
        }


        /// <summary>
        /// Moves the given column line to the new location
        /// </summary>
        /// <param name="columnLine">the column line to move</param>
        /// <param name="toPoint">the new location of the line</param>
        /// <returns></returns>
        public Change MoveColumnLine(ColumnLineXY columnLine, IPoint3D toPoint)
        {
            Change change = StartModelChange();

            mModel.MoveGridLine(columnLine, toPoint, change);

            change.Modify(mColumnLines);

            FinishModelChange(change);

            // Set after finishing, so the moved line does not trigger selection of new objects in
            // the UI.
            change.TrySelectNew = false;

            return change;
        }

        /// <summary>
        /// adds a single new column line to the current model
        /// </summary>
        public Change AddColumnLine(ColumnLineXY columnLine)
        {
            return AddColumnLines(columnLine.SequenceOne());
        }


        /// <summary>
        /// adds column lines to the current model
        /// </summary>
        public Change AddColumnLines(IEnumerable<ColumnLineXY> columnLines)
        {
            Change change = StartModelChange();

            // Only the first validation error is kept. If any line is invalid, none of them is
            // added.
            change.ErrorMsg = columnLines.Select(cl => cl.IsValid(mColumnLines.GridLines)).FirstOrDefault();

            if (change.ErrorMsg == null)
            {
                foreach (ColumnLineXY columnLine in columnLines)
                {
                    // A line running in X is placed by its Y coordinate and vice versa; for
                    // example, an X line at Y = 3 is added at position 3.
                    double pos = columnLine.Direction == ColumnLineXY.ETGridLineXYDir.X ? columnLine.Y : columnLine.X;
                    mColumnLines.AddGridLineAt(pos, columnLine.Direction, columnLine.Label);
                }
            }

            // Column lines are marked modified even when validation failed, so the change always
            // reports them.
            change.Modify(mColumnLines);

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Modifies an existing column line
        /// </summary>
        /// <param name="columnLine"></param>
        /// <param name="template"></param>
        public Change ModifyColumnLine(ColumnLineXY columnLine, ColumnLineXY template)
        {
            Change change = StartModelChange();

            // Relabelling marks the line as user-modified, which also makes it deletable through
            // DeleteColumnLine.
            if (columnLine.Label != template.Label)
            {
                columnLine.UserModified = true;
                columnLine.Label = template.Label;
            }

            double xdiff = 0.0;
            double ydiff = 0.0;
            // Only the coordinate across the line matters. For a Y-direction line that is X; for
            // example, moving from X = 4 to X = 6 gives xdiff = -2.
            if (columnLine.Direction == ColumnLineXY.ETGridLineXYDir.Y)
            {
                xdiff = columnLine.X - template.X;
            }
            else
            {
                ydiff = columnLine.Y - template.Y;
            }

            if (DoubleUtility.NotZero(xdiff) || DoubleUtility.NotZero(ydiff))
            {
                mModel.MoveGridLine(columnLine, template.StartPos, change);
            }

            change.Modify(mColumnLines);

            // The consistency check of the column lines runs after the move; its result replaces
            // any earlier error on the change.
            change.ErrorMsg = mColumnLines.Check();

            FinishModelChange(change);

            return change;
        }

        /// <summary>
        /// Positions/labels grid lines as in the given template
        /// </summary>
        /// <param name="template">the template column lines</param>
        public void ReplaceColumnLines(ColumnLines template, Change change)
        {
            // The current column lines are queued for removal before the field is swapped, so the
            // change still refers to the old object.
            change.Remove(mColumnLines);
            mColumnLines = template;

            FinishModelChange(change);
        }

        /// <summary>
        /// creates a new vertex on the line between the two given points.
        /// </summary>
        public Change InsertVertex(Vertex v1, Vertex v2)
        {
            Change change = StartModelChange();

            mModel.InsertVertex(v1, v2, change);

            FinishModelChange(change);

            return change;
        }

        public void CanExtendBeam(Member member, out bool backward, out bool forward)
        {
            mModel.CanExtendBeam(member, out backward, out forward);
        }

        public void GetBeamExtendCrossings(Member member, out List<IPoint3D> backwardPoints, out List<IPoint3D> forwardPoints)
        {
            mModel.GetBeamExtendCrossings(member, out backwardPoints, out forwardPoints);
        }
        #endregion

        #region " Selection Methods "

        /// <summary>
        /// Cache of all of the objects in this project which can be selected that is reset
        /// every time an object is added to or removed from the project.
        /// </summary>
        public IEnumerable<BaseData> AllSelectableObjects
        {
            get
            {
                if (mAllSelectableObjectCache == null)
                {
                    // Rebuilding the main cache also rebuilds the result cache, since the result
                    // objects are included in it.
                    mAllSelectableResultObjectCache = null;

                    mAllSelectableObjectCache = new List<BaseData>();
                    mAllSelectableObjectCache.AddRange(mModel.AllSelectableObjects);
                    mLoadManager.AddAllSelectableObjects(mAllSelectableObjectCache);
                    mAllSelectableObjectCache.AddRange(AllSelectableResultObjects);
                    mAllSelectableObjectCache.AddRange(mDesignProject.AllSelectableObjects);

                    mAllSelectableObjectCache.AddRange(mStickeyNotes);

                    // The column lines are selectable as one object.
                    mAllSelectableObjectCache.Add(mColumnLines);
                }

                return mAllSelectableObjectCache;
            }
        }

        /// <summary>
        /// Gets the objects which are Structure Objects and can be selected
        /// </summary>
        public IEnumerable<StructureObject> AllSelectableModelObjects
        {
            get { return mModel.AllSelectableObjects; }
        }


        /// <summary>
        /// List of all of the results organized by service cases
        /// </summary>
        public IEnumerable<Result> AllSelectableResultObjects
        {
            get
            {
                if (mAllSelectableResultObjectCache == null)
                {
                    mAllSelectableResultObjectCache = new List<Result>();
                    mAllSelectableResultObjectCache.AddRange(mResults.SelectMany(r => r.LineSupportResults));
                    mAllSelectableResultObjectCache.AddRange(mResults.SelectMany(r => r.MemberResults));
                    mAllSelectableResultObjectCache.AddRange(mResults.SelectMany(r => r.PlateResults));
                    mAllSelectableResultObjectCache.AddRange(mResults.SelectMany(r => r.PointSupportResults));
                }

                return mAllSelectableResultObjectCache;
            }
        }


        /// <summary>
        /// List of all of the currently selected items.
        /// </summary>
        public IEnumerable<BaseData> SelectedItems
        {
            get { return Selection.SelectedItems(AllSelectableObjects); }
        }

        /// <summary>
        /// List of all of the selected loads in service cases.
        /// </summary>
        public IEnumerable<Load> SelectedLoads
        {
            get
            {
                return mLoadManager.SelectedLoads;
            }
        }

        /// <summary>
        /// List of all of the selected objects in the structural model.
        /// </summary>
        public IEnumerable<StructureObject> SelectedModelObjects
        {
            get
            {
                return AllSelectableModelObjects.Where(o => o.IsSelected).ToList();
            }
        }

        /// <summary>
        /// List of all of the results which are currently selected.
        /// </summary>
        public IEnumerable<Result> SelectedResultObjects
        {
            get
            {
                return AllSelectableResultObjects.Where(o => o.IsSelected).ToList();
            }
        }

        /// <summary>
        /// True if there is something selected in the model.
        /// </summary>
        public bool HaveSelection
        {
            get
            {
                return SelectedItems.Any();
            }
        }

        /// <summary>
        /// Null method for unselecting all currently selected items.
        /// </summary>
        public Change UnselectAllData()
        {
            // Selection changes skip FinishChange and notify only the reports; no data changed, so
            // the pipeline is not restarted.
            return Selection.UnselectAllData(AllSelectableObjects).Tee(FinishSelectionChange);
        }

        /// <summary>
        /// Null method used to invert all selections.
        /// </summary>
        public Change InvertSelection()
        {
            return Selection.InvertSelection(AllSelectableObjects).Tee(FinishSelectionChange);
        }

        /// <summary>
        /// Changes the selection based on a single item and the CTRL and SHIFT keyboard buttons used during selection.
        /// </summary>
        /// <param name="item">the item to select.</param>
        /// <param name="isCtrlKeyDown">true if the control key is down.</param>
        /// <param name="isShiftKeyDown">true if the shift key is down.</param>
        /// <returns>any error messages from the operation.</returns>
        public Change ChangeSelection(BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown)
        {
            return Selection.ChangeSelection(AllSelectableObjects, item, isCtrlKeyDown, isShiftKeyDown).Tee(FinishSelectionChange);
        }

        /// <summary>
        /// Changes the selection based on an enumerable list of objects and an indication if the CTRL key was down.
        /// </summary>
        /// <param name="itemList">the list of objects.</param>
        /// <param name="isCtrlKeyDown">true if the CTRL button in the UI was pressed.</param>
        /// <returns>any error messages from the operation.</returns>
        public Change ChangeSelection(IEnumerable<BaseData> itemList, bool isCtrlKeyDown)
        {
            return Selection.ChangeSelection(AllSelectableObjects, itemList, isCtrlKeyDown).Tee(FinishSelectionChange);
        }
        #endregion

        #region " Serialization Methods "

        private int mNextID;

        private readonly Model mModel;
        private readonly LoadManager mLoadManager;
        private readonly Criteria mCriteria;
        private readonly DesignProject mDesignProject;
        private readonly Reporting.ReportManager mReportManager;

        private readonly NoteCollection mStickeyNotes;

        private ColumnLines mColumnLines;


        private List<BaseData> mAllSelectableObjectCache;
        private List<Result> mAllSelectableResultObjectCache;
        private List<BaseData> mClipBoard;

        private Pipeline.IEngineeringPipeline mPipeLine;

        private readonly Action<Change> mTaskDoneMessenger;

        /// <summary>
        /// Results of the analysis after it has been run 
        /// </summary>
        private readonly List<ResultCase> mResults;

        /// <summary>
        /// Stability issues for this project.
        /// </summary>
        private readonly List<IStabilityItem> mStabilty;
        private TaskInfo mStabilityInfo;
        private TaskInfo mMeshingInfo;
        private TaskInfo mMemberMeshInfo;
        private TaskInfo mLoadGenerationInfo;
        private TaskInfo mAnalysisInfo;
        private TaskInfo mDesignInfo;

        /// <summary>
        /// Writes a representation of this object to the given stream.
        /// </summary>
        /// <param name="stream">the writer to write to.</param>
        public void Write(BinaryWriter stream)
        {
            // This leading stamp must match the value that Read passes to ReadFile.CheckVersion.
            // Change both together whenever the layout below changes.
            stream.Write(20241210);

            // The sections must stay in this exact order: ID counter, criteria, model, loads,
            // design, reports, notes, column lines. Read consumes them in the same sequence and
            // has no markers to resynchronise.
            stream.Write(mNextID);
            mCriteria.Write(stream);
            mModel.Write(stream);
            mLoadManager.Write(stream);
            mDesignProject.Write(stream);
            mReportManager.Write(stream);
            mStickeyNotes.Write(stream);
            mColumnLines.Write(stream);

            // signal a double check of the values
            stream.Write(20241210);
        }


        /// <summary>
        /// Reads an object in serial form from a given stream. 
        /// </summary>
        /// <param name="stream">the reader to read from</param>
        /// <returns>any warnings incurred from reading.</returns>
        public string Read(BinaryReader stream)
        {
            Change change = new Change(ChangeType.Data);
            // Everything derived from the previous project (mesh, generated loads, results,
            // design) is discarded before the new data overwrites the model.
            InvalidateAll(change);

            // Clipboard entries point at objects of the previous project and would dangle after
            // loading.
            mClipBoard.Clear();

            // The version stamp read here must match the one written at the start of Write; the
            // returned value is kept so that the closing stamp can be compared once every section
            // has been read.
            int checkNumber = ReadFile.CheckVersion(stream, "Project", 20241210);

            // Restoring the counter before anything else means IDs handed out after loading
            // continue past every ID stored in the file, so new objects cannot collide with loaded
            // ones.
            mNextID = stream.ReadInt32();

            var reference = new ReadReference();
            // The criteria are read first and registered in the reference, because the model and
            // load readers resolve their links to them through that reference.
            mCriteria.Read(stream, reference);
            reference.SetObject(mCriteria);

            mModel.Read(stream, reference);

            mLoadManager.Read(stream, reference);
            // Load delegates are rebound to the freshly read model, because the load manager needs
            // the model's geometry generator. This must therefore follow mModel.Read.
            IXRARIX.ConcreteBending.Data.Loads.Manager.LoadManager.FixDelegates(mLoadManager, mModel);

            mDesignProject.Read(stream, reference);
            // Design objects are rebuilt from the loaded model before the override migration
            // below, so every design point already has its item attached.
            mDesignProject.AddDesignObjects(mModel, change);

            foreach (DesignPoint dp in mDesignProject.DesignPoints)
            {
                if (dp.Item?.OldOffsetOverride != null)
                {
                    // ID checking is suspended around this assignment. The value is being carried
                    // over from the item's stored field during loading, not entered as a user
                    // edit.
                    dp.PrivateProjectSuppressIDCheck(true);
                    dp.OverridePunchingOffset = dp.Item.OldOffsetOverride;
                    dp.PrivateProjectSuppressIDCheck(false);
                    // The old field is cleared once copied, so it is migrated only once and not
                    // applied again on the next load.
                    dp.Item.OldOffsetOverride = null;
                }
            }

            // This runs before the reports are read, so the report manager sees the design-object
            // change first and its loaded reports are not cleared by it afterwards.
            FinishChange(change);

            // Reports are cleared before reading so that reports from the previously open project
            // do not mix with the ones in the file.
            mReportManager.ClearProjectReports();
            mReportManager.Read(stream);

            mStickeyNotes.Read(stream, reference);
            mColumnLines.Read(stream, reference);

            // The closing stamp confirms that every section consumed exactly the bytes its writer
            // produced. If any reader took too many or too few bytes, the check fails here rather
            // than leaving a silently corrupted project.
            ReadFile.DoubleCheckVersion(stream, checkNumber);

            mAllSelectableObjectCache = null;

            // Errors are collected during the whole read and raised only at the end, after the
            // closing stamp check. The first error wins; warnings are returned rather than thrown.
            if (reference.FirstError != null)
            {
                throw new IXRARIXException(reference.FirstError);
            }

            return reference.FirstWarning;
        }

        #endregion

        #region " Visual Analysis Methods "

        /// <summary>
        /// Returns true if all of the entities are up to date enough to support exports.
        /// </summary>
        public bool CanExportToVA
        {
            get
            {
                // Export needs the mesh, the member mesh and the generated loads to exist without
                // errors. Analysis and design results are not needed.
                return MeshingInfo != null && 
                   !MeshingInfo.HasError &&
                   MemberMeshInfo != null &&
                   !MemberMeshInfo.HasError &&
                   LoadGenerationInfo != null &&
                   !LoadGenerationInfo.HasError;
            }
        }

        /// <summary>
        /// Exports a Visual Analysis data file from the Concrete Bending model
        /// </summary>
        /// <param name="filePath">the complete path for the file to create</param>
        public string ExportToVA(string filePath, CancelTaskProgress progress)
        {
            try
            {
                // Cancellation is enabled only for the export and always switched off in finally,
                // even on error or cancel.
                progress.CanCancel = true;
                var fea = GetFEAProject(progress);
                // A null project is treated like a cancel, and the caller receives null rather
                // than a message.
                if (fea == null)
                {
                    return null;
                }
                else if (fea.Error != null)
                {
                    return fea.Error;
                }
                else
                {
                    return ExportToVA(fea, filePath,  progress);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling returns null; only real failures return a message.
                return null;
            }
            catch (Exception ex)
            {
                return "Failed to export the project.\nDetails: " + ex.Message;
            }
            finally
            {
                progress.CanCancel = false;
            }
        }


        /// <summary>
        /// Export the project as VA File
        /// </summary>
        /// <param name="feaProject">the FEA project to save</param>
        /// <param name="filePath">the complete path for the file to create</param>
        /// <returns></returns>
        private string ExportToVA(StructuralProject feaProject, string filePath, CancelTaskProgress progress)
        {
            return SaveAsVAP.Save(filePath, feaProject, progress, false);
        }

        /// <summary>
        /// Gets the FEA project for this model (used for testing and saving as VA)
        /// </summary>
        /// <returns>a Return macro of the FEA project</returns>
        private Return<StructuralProject> GetFEAProject(CancelTaskProgress progress)
        {
            var FEAController = new FEAController(mModel, mLoadManager, Criteria, progress, progress.ThrowIfCanceled);
            var returnMacro = FEAController.CreateProject(mCriteria.ProjectType);
            return returnMacro;
        }
        #endregion

        #region " Results Methods "

        /// <summary>
        /// Returns true if the model has any vertices
        /// </summary>
        public bool CanAnalyze
        {
            get
            {
                return mModel.Vertices.Any<Vertex>();
            }
        }

        /// <summary>
        /// Returns a list of the results from the analysis
        /// </summary>
        public IReadOnlyList<ResultCase> Results
        {
            get { return mResults; }
        }

        /// <summary>
        /// Returns the service case which holds the result passed in
        /// </summary>
        /// <param name="result">the result to search</param>
        /// <returns>the service case of the result, null if not found</returns>
        public ResultCase FindCase(Result result)
        {
            return mResults?.FirstOrDefault(r => r.Contains(result));
        }
        #endregion

        #region " Mesh Methods "

        /// <summary>
        /// Gets the result of the stability check.
        /// </summary>
        public IEnumerable<IStabilityItem> Stability
        {
            get { return mStabilty; }
        }

        /// <summary>
        /// Gets the meshed nodes and plates for this project and its model.
        /// </summary>
        public MeshData Mesh
        {
            get { return mModel.Mesh; }
        }


        /// <summary>
        /// Gets the member mesh results for this project and its model.
        /// </summary>
        public MemberMeshResult MemberMeshResults
        {
            get { return mModel.MemberMeshResults; }
        }

        #endregion

        #region " Project Engine Methods "

        /// <summary>
        /// Removes the mesh
        /// </summary>
        private void DeleteMesh(Change change)
        {
            // Mesh objects are gathered in a separate change and unregistered there, so they never
            // show as removals in the caller's change; only the DeleteMesh flag reports them.
            Change removedObjects = new Change(ChangeType.Data);

            mModel.DeleteMesh(removedObjects);

            UnRegisterObjects(removedObjects);

            change.DeleteMesh = true;
            // A null task info is what marks the stage as not done (see IsMeshDone).
            mMeshingInfo = null;
        }

        /// <summary>
        /// Deletes only the member mesh
        /// </summary>
        private void DeleteMemberMesh(Change change)
        {
            mModel.DeleteMemberMesh();
            change.DeleteMemberMesh = true;
            mMemberMeshInfo = null;
        }

        /// <summary>
        /// Removes the generated loads
        /// </summary>
        /// <param name="change">the change to which to record the loads that were removed</param>
        private void DeleteGeneratedLoads(Change change)
        {
            // Generated plate loads are cleared from every area load, but the area loads
            // themselves stay.
            foreach (var remLoad in mLoadManager.ServiceCases.SelectMany(s => s.AreaLoads))
            {
                remLoad.PrivateProjectClearLoads();
            }

            change.DeleteAreaLoads = true;
            mLoadGenerationInfo = null;
        }


        /// <summary>
        /// Removes the analysis results but keeps the mesh and the loads
        /// </summary>
        /// <param name="change">the change to which to record the analysis results that were removed</param>
        private void DeleteAnalysisResults(Change change)
        {
            Change removedObjects = new Change(ChangeType.Data);
            // Result objects are unhooked from their observers before the list is cleared, so
            // nothing keeps a link to stale results.
            removedObjects.RemoveRange(mResults.SelectMany(r => r.Results));

            UnRegisterObjects(removedObjects);

            mResults.Clear();
            mAllSelectableResultObjectCache = null;

            change.DeleteAnalysisResults = true;
            mAnalysisInfo = null;
        }
        private void DeleteDesignResults(Change change)
        {
            mDesignProject.DeleteResults(change);
            mDesignInfo = null;
        }

        /// <summary>
        /// Deletes all of the results in the model
        /// </summary>
        private void DeleteAllResults(Change change)
        {
            // The deletion helpers cascade downstream: mesh, then generated loads, analysis and
            // design. Removing an earlier stage always removes every later one.
            DeleteMesh(change);
            DeleteMemberMesh(change);
            DeleteResultsFromLoads(change);
        }

        /// <summary>
        /// Deletes all of the results resulting from analysis in the model
        /// </summary>
        private void DeleteResultsFromLoads(Change change)
        {
            // Stability runs again first when the loads are redone, so its old outcome is no
            // longer the pipeline's.
            mStabilityInfo = null;
            DeleteGeneratedLoads(change);
            DeleteResultsFromAnalysis(change);
        }

        /// <summary>
        /// Deletes all of the results resulting from design in the model
        /// </summary>
        private void DeleteResultsFromAnalysis(Change change)
        {
            DeleteAnalysisResults(change);
            DeleteResultsFromDesign(change);
        }
        private void DeleteResultsFromDesign(Change change)
        {
            DeleteDesignResults(change);
        }

        /// <summary>
        /// Re-Starts all of the work to be done on the project.  modifying the criteria will
        /// do this automatically, since the criteria will be tagged as invalid
        /// </summary>
        public void RestartAllWork()
        {
            Change change = new Change(ChangeType.Data);

            StartAtModel(change);
        }

        /// <summary>
        /// Restarts all of the work and actually removes the old results.
        /// </summary>
        public void BlastAllWork()
        {
            Change change = new Change(ChangeType.Data);
            InvalidateAll(change);
        }

        public void StopAllWork()
        {
            mPipeLine.OnAllLevelChange();
        }

        /// <summary>
        /// Trashes all of the work that has been done on the structure to this point.  
        /// The engine must be restarted at the model level and the work redone.
        /// </summary>
        /// <param name="change"></param>
        public void InvalidateAll(Change change)
        {
            // The pipeline is stopped before results are deleted, so no running stage can report
            // into the data being cleared.
            StopAllWork();
            DeleteAllResults(change);
        }

        /// <summary>
        /// Trashes all of the work that uses the mesh.
        /// </summary>
        /// <param name="change"></param>
        private void InvalidateMesh(Change change)
        {
            // The pipeline is notified before the results are deleted, so it does not keep working
            // from a mesh that is about to go.
            mPipeLine.OnModelChange();
            DeleteAllResults(change);
        }

        /// <summary>
        /// Trashes all of the work that uses the load manager
        /// </summary>
        /// <param name="change"></param>
        private void InvalidateLoads(Change change)
        {            
            mPipeLine.OnLoadLevelChange();
            DeleteResultsFromLoads(change);
        }
        private void InvalidateDesign(Change change)
        {
            mPipeLine.OnDesignLevelChange();
            DeleteResultsFromDesign(change);
        }


        /// <summary>
        /// Starts the engine, cleaning up as required
        /// </summary>
        private void StartAtModel(Change change)
        {
            // Results are cleared again right before restarting, since earlier steps may have
            // produced partial results.
            DeleteAllResults(change);
            mPipeLine.StartAtModel();
        }

        /// <summary>
        /// Starts the engine, cleaning up as required
        /// </summary>
        private void StartAtLoads(Change change)
        {
            DeleteResultsFromLoads(change);
            mPipeLine.StartAtLoads();
        }
        /// <summary>
        /// Starts the engine, cleaning up as required
        /// </summary>
        private void StartAtDesign(Change change)
        {
            DeleteResultsFromDesign(change);
            mPipeLine.StartAtDesign();
        }


        /// <summary>
        /// Gets a Stability Analysis input structure
        /// </summary>
        internal StabilityInput GetStabilityInput(bool copy)
        {
            IReadonlyModel model = mModel;
            IReadonlyLoadManager loadManager = mLoadManager;
            Criteria criteria = mCriteria;

            // With copy set, the criteria, model and loads are cloned through one shared
            // reference. The clones then point at each other rather than at the live project, so a
            // background stage can run while the user edits.
            if (copy)
            {
                var reference = new ReadReference();
                criteria = mCriteria.DeepClone();
                // The model is cloned against the cloned criteria, and the load manager against
                // the cloned model; this order is what links the clones.
                model = mModel.DeepClone(reference, criteria);
                loadManager = mLoadManager.DeepClone(reference, criteria, model);
            }

            return new StabilityInput(model, loadManager, criteria);
        }

        /// <summary>
        /// Gets a Meshing Input structure
        /// </summary>
        internal MeshingInput GetMeshingInput(bool copy)
        {
            Model model = mModel;
            Criteria criteria = mCriteria;

            if (copy)
            {
                var reference = new ReadReference();
                criteria = mCriteria.DeepClone();
                model = mModel.DeepClone(reference, criteria);
            }

            return new MeshingInput(model, criteria);
        }

        /// <summary>
        /// Gets the memberMeshing INput structure
        /// </summary>
        internal MemberMeshInput GetMemberMeshingInput(bool copy)
        {
            IReadonlyModel model = mModel;

            if (copy)
            {
                var reference = new ReadReference();
                Criteria criteria = mCriteria.DeepClone();
                model = mModel.DeepClone(reference, criteria);
            }

            return new MemberMeshInput(model.AllNodes, model.AllMembers, new IPlate[] { }, mCriteria.NodalTolerance);
        }

        /// <summary>
        /// Gets a Load Generation Input Structure
        /// </summary>
        internal LoadGenerationInput GetLoadGenerationInput(bool copy)
        {
            // Only area loads go to load generation, taken from every service case.
            List<AreaLoad> loads = mLoadManager.ServiceCases.SelectMany(s => s.AreaLoads).ToList();
            IEnumerable<Plate> plates = mModel.Plates;

            Criteria criteria = mCriteria;

            if (copy)
            {
                var reference = new ReadReference();
                criteria = mCriteria.DeepClone();
                Model md = mModel.DeepClone(reference, criteria);
                loads = mLoadManager.DeepClone(reference, criteria, md).ServiceCases.SelectMany(s => s.AreaLoads).ToList();
                plates = md.Plates;
            }

            return new LoadGenerationInput(loads, plates, criteria);
        }

        /// <summary>
        /// Gets a analysis input structure
        /// </summary>
        internal AnalysisInput GetAnalysisInput(bool copy)
        {
            Model model = mModel;
            LoadManager loadManager = mLoadManager;
            Criteria criteria = mCriteria;

            if (copy)
            {
                var reference = new ReadReference();
                criteria = this.Criteria.DeepClone();
                model = mModel.DeepClone(reference, criteria);
                loadManager = mLoadManager.DeepClone(reference, criteria, model);
            }

            return new AnalysisInput(model, loadManager, criteria);
        }
        private List<ResultCase> CloneResults(ReadReference reference)
        {
            return mResults.Select(r => r.DeepClone(reference)).ToList();
        }
        
        /// <summary>
        /// Gets a design input structure
        /// </summary>
        internal DesignInput GetDesignInput(bool copy)
        {
            IReadOnlyList<ResultCase> results = Results;
            Model model = mModel;
            Criteria criteria = Criteria;
            IEnumerable<DesignMember> dm = DesignMembers;
            IEnumerable<DesignPoint> dp = mDesignProject.DesignPoints;

            if (copy)
            {
                var reference = new ReadReference();
                Criteria crit = mCriteria.DeepClone();
                Model md = mModel.DeepClone(reference, crit);
                LoadManager load = mLoadManager.DeepClone(reference, crit, md);
                // The results are cloned with the same reference as the model, so the cloned
                // results point at the cloned model objects.
                results = CloneResults(reference);
                criteria = crit;
                model = md;
                dm = mDesignProject.DeepCloneMembers(reference);
                dp = mDesignProject.DeepClonePoints(reference);
            }

            return new DesignInput(results, criteria, model, dm, dp);
        }

        /// <summary>
        /// Records the results of the stability check.
        /// </summary>
        /// <param name="result"></param>
        internal void StabilityDone(StabilitySummary result)
        {
            Change change = new Change(ChangeType.StabilityDone);
            // A new stability outcome invalidates generated loads and everything after them.
            DeleteResultsFromLoads(change);
            mStabilty.Clear();
            if (result != null)
            {
                //this used to return only a single error, but now since its a collection, we need to return if the collection is empty and return the error otherwise
                if (result.Items.Any())
                {
                    change.ErrorMsg = null;
                }
                else
                {
                    change.ErrorMsg = result.TaskInfo.Error?.Heading;
                }

                if (change.ErrorMsg == null)
                {
                    mStabilty.AddRange(result.Items);
                }

                mStabilityInfo = result.TaskInfo;
            }

            TaskDone(change);
        }

        internal void MeshingDone(MeshingResult result)
        {
            Change change = new Change(ChangeType.MeshingDone);
            // A new mesh makes every earlier result stale, so all of them are cleared before the
            // mesh is set.
            DeleteAllResults(change);

            if (result != null)
            {
                change.ErrorMsg = result.TaskInfo.Error?.Heading;

                // A mesh with an error, or a null mesh, is not installed. The task info is still
                // stored, so the stage counts as done with an error.
                if (change.ErrorMsg == null && result.Mesh != null)
                {
                    // register new objects in the mesh so that they will be considered while
                    // modifying this project.
                    foreach (Node n in result.Mesh.DataNodes)
                    {
                        // Mesh nodes and plates get project IDs before the mesh is set, so later
                        // edits can find them; null is passed because this is not an edit.
                        RegisterNewObject(n, null);
                    }

                    foreach (Plate p in result.Mesh.DataPlates)
                    {
                        RegisterNewObject(p, null);
                    }

                    // load in the new mesh.
                    mModel.SetMesh(result.Mesh);
                }

                // A null result leaves the task info null, so the stage still reads as not done.
                mMeshingInfo = result.TaskInfo;
            }

            TaskDone(change);
        }

        internal void MemberMeshingDone(MemberMeshResult result)
        {
            Change change = new Change(ChangeType.MemberMeshingDone);
            // The member mesh result is stored even when null, replacing any previous one.
            mModel.MemberMeshResults = result;

            if (result != null)
            {
                change.ErrorMsg = result.TaskInfo.Error?.Heading;
                mMemberMeshInfo = result.TaskInfo;
            }

            TaskDone(change);
        }

        internal void LoadGenerationDone(LoadGenerationResult result)
        {
            Change change = new Change(ChangeType.AreaLoadsDone);

            // Generated loads and analysis results are cleared so that they are replaced, not
            // added to.
            DeleteGeneratedLoads(change);
            DeleteResultsFromAnalysis(change);

            if (result != null)
            {
                change.ErrorMsg = result.TaskInfo.Error?.Heading;

                if (change.ErrorMsg == null && result.PlateLoads != null)
                {
                    // build a dictionary from all of the area loads in the project
                    var dict = mLoadManager.ServiceCases.SelectMany(l => l.AreaLoads).ToDictionary(l => l.ID, l => l);

                    // use that dictionary to find the appropriate load when attaching the generated plate loads.
                    foreach (GeneratedPlateLoad pl in result.PlateLoads)
                    {
                        // Each generated plate load is attached to the area load whose ID it
                        // carries. An ID with no matching area load throws.
                        dict[pl.Core.AreaLoad].PrivateProjectAddLoad(pl);
                    }
                }

                mLoadGenerationInfo = result.TaskInfo;
            }

            TaskDone(change);
        }

        internal void AnalysisDone(AnalysisResult result)
        {
            Change change = new Change(ChangeType.AnalysisDone);

            DeleteResultsFromAnalysis(change);
            // The result cache is cleared before new result cases are added, so selection rebuilds
            // include them.
            mAllSelectableResultObjectCache = null;

            if (result != null)
            {
                change.ErrorMsg = result.TaskInfo.Error?.Heading;

                if (change.ErrorMsg == null)
                {
                    foreach (ResultCase rc in result.Results)
                    {
                        foreach (Result res in rc.Results)
                        {
                            // Each result is numbered before its case is stored, so results can be
                            // selected and later removed by ID.
                            RegisterNewObject(res, null);
                        }

                        mResults.Add(rc);
                    }
                }

                mAnalysisInfo = result.TaskInfo;
            }

            TaskDone(change);
        }

        internal void DesignDone(DesignResult result)
        {
            mDesignInfo = result.TaskInfo;
            // A worst unity above the preferred limit adds a warning but does not mark design as
            // failed; the error still comes from the task info.
            if (result.WorstUnity > IXRARIX.Design.Members.DesignParameters.GetPreferedSuccessLimit())
            {
                mDesignInfo = mDesignInfo.WithWarning("At least one unity check has failed.");
            }

            mAllSelectableObjectCache = null;
            mDesignProject.DesignDone(result);

            TaskDone(new Change(ChangeType.DesignDone, result.TaskInfo.Error?.Heading)); 
        }

        private void TaskDone(Change change)
        {
            // Reports update before the application messenger runs, so the UI sees refreshed
            // reports.
            mReportManager.OnChange(change);
            mTaskDoneMessenger(change);
        }

        /// <summary>
        /// Gets a live state of the progress of the pipeline
        /// </summary>
        public IEventTaskProgress Progress
        {
            get { return mPipeLine.Progress; }
        }


        /// <summary>
        /// Gets the task info for the stability check
        /// </summary>
        public TaskInfo StabilityInfo
        {
            get { return mStabilityInfo; }
        }

        /// <summary>
        /// Gets the task info for the meshing
        /// </summary>
        public TaskInfo MeshingInfo
        {
            get { return mMeshingInfo; }
        }

        /// <summary>
        /// Gets the task info for the member meshing
        /// </summary>
        public TaskInfo MemberMeshInfo
        {
            get { return mMemberMeshInfo; }
        }

        /// <summary>
        /// Gets the task info for the load generation
        /// </summary>
        public TaskInfo LoadGenerationInfo
        {
            get { return mLoadGenerationInfo; }
        }

        /// <summary>
        /// Gets the task info for the analysis
        /// </summary>
        public TaskInfo AnalysisInfo
        {
            get { return mAnalysisInfo; }
        }

        /// <summary>
        /// Gets the task info for the design
        /// </summary>
        public TaskInfo DesignInfo
        {
            get { return mDesignInfo; }
        }


        public bool IsMeshDone
        {
            get { return mMeshingInfo != null; }
        }
        public bool IsMemberMeshDone
        {
            get { return mMemberMeshInfo != null; }
        }
        public bool IsLoadGenerationDone
        {
            get { return mLoadGenerationInfo != null; }
        }
        public bool IsAnalysisDone
        {
            get { return mAnalysisInfo != null; }
        }
        public bool IsDesignDone
        {
            get { return mDesignInfo != null; }
        }

        /// <summary>
        /// Gets the vertical direction for this project
        /// </summary>
        public Cartesian VerticalDirection
        {
            get { return mCriteria.VerticalDirection; }
        }

        /// <summary>
        /// try to reuse results from a project that can be converted 
        /// </summary>
        /// <param name="_other">other project</param>
        public void JumpToDesign(IProject _other)
        {
            // The other project must be a Project; the cast throws for any other implementation.
            Project other = (Project)_other;
            AdoptResultsToDesign(other);
            Change change = new Change(ChangeType.Data);
            if (JumpOrStartAnalysis(change))
            {
                StartAtDesign(change);
            }
        }
        public void JumpAll(IProject _other)
        {
            Project other = (Project)_other;
            AdoptAllResults(other);
            Change change = new Change(ChangeType.Data);
            if (JumpOrStartAnalysis(change))
            {
                JumpOrStartDesign(change);
            }
        }

        private bool JumpOrStartAnalysis(Change change)
        {
            // Analysis can be skipped only when all four earlier stages are complete; otherwise
            // the whole pipeline restarts from the model.
            if (IsMeshDone && IsMemberMeshDone && IsLoadGenerationDone && IsAnalysisDone)
            {
                mPipeLine.AssumeAnalysisDone();
                return true;
            }
            StartAtModel(new Change(ChangeType.Data));
            return false;
        }
        private bool JumpOrStartDesign(Change change)
        {
            if (IsDesignDone)
            {
                mPipeLine.AssumeDesignDone();
                return true;
            }
            StartAtDesign(change);
            return false;
        }


        private void AdoptAllResults(Project other)
        {
            AdoptResultsToDesign(other);
            mDesignProject.AdoptResults(other.mDesignProject);
            mDesignInfo = other.mDesignInfo;
        }
        private void AdoptResultsToDesign(Project other)
        {
            // All current results are discarded first, so only the adopted ones remain.
            BlastAllWork();

            // The reference maps objects of the other project onto this project's model and loads
            // by identity, so cloned mesh and results attach to local objects.
            ReadReference project = mModel.BuildReadReference().Add(mLoadManager.BuildReadReference());
            MeshData mesh = other.mModel.Mesh;
            if (mesh != null)
            {
                // The mesh is deep-cloned into this project; the member mesh result below is
                // shared with the other project, not cloned.
                MeshData m = mesh.DeepClone(project);
                mModel.SetMesh(m);
            }
            mMeshingInfo = other.mMeshingInfo;

            mModel.MemberMeshResults = other.Model.MemberMeshResults;
            mMemberMeshInfo = other.mMemberMeshInfo;

            // Generated loads are cloned through the same reference as the mesh, so they point at
            // the local plates.
            IXRARIX.ConcreteBending.Data.Loads.Manager.LoadManager.CloneGeneratedLoads(mLoadManager.ServiceCases, project);
            mLoadGenerationInfo = other.mLoadGenerationInfo;

            mResults.AddRange(other.mResults.Select(r => r.DeepClone(project)));
            mAnalysisInfo = other.mAnalysisInfo;
        }
        #endregion

        #region " Design Methods "

        /// <summary>
        /// Returns the design data of this project
        /// </summary>
        public IReadOnlyDesignProject Design
        {
            get { return mDesignProject; }
        }

        /// <summary>
        /// Returns the design members in this project
        /// </summary>
        public IEnumerable<DesignMember> DesignMembers
        {
            get { return mDesignProject.DesignMembers; }
        }

        /// <summary>
        /// Modifies the concrete parameters for the project
        /// </summary>
        /// <param name="template">a template containing the new values</param>
        public Change ModifyConcreteParameters(ConcreteParameters template)
        {
            var change = StartDesignChange();

            mDesignProject.ModifyParameters(template, change);

            FinishDesignChange(change);

            return change;
        }
        public Change ModifyReinforcingParameters(ModificationSet<Area> areas)
        {
            var change = StartDesignChange();
            // Reinforcement lives on the areas but counts as a design-level change, so the mesh
            // and analysis are kept.
            mModel.ModifyAreaReinforcement(areas, change);
            FinishDesignChange(change);
            return change;
        }
        /// <summary>
        /// Modifies the design members stored in this project
        /// </summary>
        /// <param name="members">the modification set holding the changes</param>
        public Change ModifyDesignMembers(ModificationSet<DesignMember> members)
        {
            var change = StartDesignChange();

            mDesignProject.ModifyDesignMembers(members, change);

            FinishDesignChange(change);

            return change;
        }

        /// <summary>
        /// Modifies the design points stored in this project
        /// </summary>
        public Change ModifyDesignPoints(ModificationSet<DesignPoint> points)
        {
            var change = StartDesignChange();
            mDesignProject.ModifyDesignPoint(points, change);
            FinishDesignChange(change);

            return change;
        }
        #endregion

        #region " Reports Methods "

        /// <summary>
        /// Gets the process script text report class of the active report.
        /// </summary>
        public Reporting.IProgramTextReport ActiveTextReport
        {
            get
            {
                return mReportManager.ActiveTextReport;
            }
        }
        public IEnumerable<ITextReport> ProjectReports
        {
            get { return mReportManager.ProjectReports; }
        }

        /// <summary>
        /// Creates a new report to view
        /// </summary>
        /// <param name="report">the report to set as the Active Report.</param>
        public Change CreateReport(ITextReport report)
        {
            Change change = new Change(ChangeType.ReportCreated);

            if (report == null)
            {
                mReportManager.CreateEmptyReport(change);
            }
            else
            {
                mReportManager.CreateReport(report, change);
            }

            return change;
        }

        /// <summary>
        /// Saves the active report in the the project.
        /// </summary>
        /// <param name="name">the name to save the report as in the project report list.</param>
        public Change SaveActiveReportInProject(string name)
        {
            Change change = new Change(ChangeType.ReportTemplate);

            mReportManager.SaveActiveReportInProject(name, change);

            return change;
        }

        /// <summary>
        /// Saves the active report as a style for later use.
        /// </summary>
        /// <param name="name">the name to save the report as.</param>
        public Change SaveActiveReportAsStyle(string name)
        {
            Change change = new Change(ChangeType.ReportTemplate);

            mReportManager.SaveActiveReportAsStyle(name, change);

            return change;
        }


        /// <summary>
        /// Renames the active report.
        /// </summary>
        /// <param name="name">the new name for the report.</param>
        public Change ActiveReportRename(string name)
        {
            Change change = new Change(ChangeType.ReportTemplate);

            mReportManager.ActiveReportRename(name, change);

            return change;
        }

        /// <summary>
        /// Removes the report from the project.
        /// </summary>
        /// <param name="name">the name of the report to remove.</param>
        public Change RemoveProjectReport(string name)
        {
            Change change = new Change(ChangeType.ReportTemplate);

            mReportManager.RemoveProjectReport(name, change);

            return change;
        }

        /// <summary>
        /// Removes styles from the project.
        /// </summary>
        /// <param name="styles">the styles to remove.</param>
        public Change RemoveStyles(IEnumerable<ITextReport> styles)
        {
            Change change = new Change(ChangeType.ReportTemplate);

            mReportManager.RemoveStyles(styles, change);

            return change;
        }

        /// <summary>
        /// Creates a new report to view from the currently selected model objects and the current case.
        /// This method does the checks to ensure something is selected and it is something shown by the current case.
        /// </summary>
        /// <param name="loadCase">the load case to use for the loads portion of the report.</param>
        public Change CreateSelectedModelReport(LoadCase loadCase)
        {
            List<IBaseData> items = new List<IBaseData>();
            items.AddRange(SelectedModelObjects);
            items.AddRange(SelectedLoads);

            if (items.Any())
            {
                IXRARIX.ConcreteBending.Data.Reporting.TextReport report = new IXRARIX.ConcreteBending.Data.Reporting.TextReport(this, loadCase, items);

                if (report.IncludedTables.Any())
                {
                    return CreateReport(report);
                }
            }

            // The change type stays ReportCreated even on failure, so the report panel still opens
            // and shows the message.
            return new Change(ChangeType.ReportCreated) // so that the report panel opens
            {
                ErrorMsg = "Nothing was found to report in the structure or '" + loadCase.Name + "'."
            };
        }

        /// <summary>
        /// Creates a new report to view from selected results.
        /// This method does the checks to ensure something is selected and it is something shown by the current case.
        /// </summary>
        /// <param name="resultCase">the result case to use for the report.</param>
        public Change CreateSelectedResultReport(ResultCase resultCase)
        {
            if (SelectedResultObjects.Any())
            {
                var report = new IXRARIX.ConcreteBending.Data.Reporting.TextReport(this, resultCase, SelectedResultObjects);

                if (report.IncludedTables.Any())
                {
                    return CreateReport(report);
                }
            }

            return new Change(ChangeType.ReportCreated) // so that the report panel opens
            {
                ErrorMsg = "Nothing was found to report in '" + resultCase.FullName + "'."
            };
        }

        public Change CreateSelectedDesignReport(IXRARIX.ConcreteBending.Data.Reporting.DesignViewResult type, IXRARIX.ConcreteBending.Data.Reporting.ReinforcingPatternBoundary pattern)
        {
            // A design report is built only when some result is selected, even though the report
            // itself is built from the type and pattern.
            if (SelectedResultObjects.Any())
            {
                var report = new IXRARIX.ConcreteBending.Data.Reporting.TextReport(this, type, pattern);

                if (report.IncludedTables.Any())
                {
                    return CreateReport(report);
                }
            }
            return new Change(ChangeType.ReportCreated)
            {
                ErrorMsg = "Nothing was found to report for design checks."
            };
        }

        public Change CreateFullProjectReport(Dictionary<Type, IEnumerable<BitmapSource>> images, IEnumerable<TableGroup> groups)
        {
            var report = new IXRARIX.ConcreteBending.Data.Reporting.ProjectTables.FullReport(this, images, groups);
            return CreateReport(report);
        }

        /// <summary>
        /// Selects a chosen table in the selected report.
        /// </summary>
        /// <param name="tableName">the table to select.</param>
        public Change ActiveReportSelectTable(string tableName)
        {
            Change change = new Change(ChangeType.ReportTableSelect);

            mReportManager.ActiveReportSelectTable(tableName, change);

            return change;

        }


        /// <summary>
        /// Sorts a chosen table in the selected report.
        /// </summary>
        /// <param name="tableName">the table to sort.</param>
        /// <param name="columnIndex">the index of the column to sort.</param>
        public Change ActiveReportSortTableColumn(string tableName, int columnIndex)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportSortTableOnColumn(tableName, columnIndex, change);

            return change;

        }

        public Change ActiveReportSetColumnJustification(ITableColumn column, Justification j)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportSetColumnJustification(column, j, change);

            return change;
        }

        /// <summary>
        /// Renames the currently selected table.
        /// </summary>
        /// <param name="tableName">the new name to give the table.</param>
        public Change ActiveReportRenameSelectedTable(string tableName)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportRenameSelectedTable(tableName, change);

            return change;
        }

        /// <summary>
        /// Moves a column in a specified table to another place in the selected report.
        /// </summary>
        /// <param name="tableName">the table in which to move the column.</param>
        /// <param name="iColumnFrom">the column to move.</param>
        /// <param name="iColumnTo">the column location to take.</param>
        public Change ActiveReportMoveTableColumn(string tableName, int iColumnFrom, int iColumnTo)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportMoveTableColumn(tableName, iColumnFrom, iColumnTo, change);

            return change;
        }

        /// <summary>
        /// Changes the ratio of column width to total width for the chosen table in the selected report.
        /// </summary>
        /// <param name="tableName">the table to change.</param>
        /// <param name="fractions">the fractions for the widths of the columns.</param>
        public Change ActiveReportChangeColumnWidths(string tableName, double[] fractions)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportChangeColumnWidths(tableName, fractions, change);

            return change;
        }

        /// <summary>
        /// Rearranges the location of tables in the selected report.
        /// </summary>
        /// <param name="includedTables">the list of tables in their new locations.</param>
        public Change ActiveReportRearrangeTables(IReadOnlyList<IReportTable> includedTables)
        {
            Change change = new Change(ChangeType.ReportTables);

            mReportManager.ActiveReportRearrangeTables(includedTables, change);

            return change;
        }

        /// <summary>
        /// Adds a new table to the selected report.
        /// </summary>
        /// <param name="table">the table to add.</param>
        /// <param name="beforeTable">the table location to put it before.</param>
        public Change ActiveReportAddTable(IReportTable table, int beforeTable)
        {
            Change change = new Change(ChangeType.ReportTables);

            mReportManager.ActiveReportAddTable(table, beforeTable, change);

            return change;
        }

        /// <summary>
        /// Removes the selected table from the selected report.
        /// </summary>
        /// <param name="table">the table to remove.</param>
        public Change ActiveReportRemoveTable(IReportTable table)
        {
            Change change = new Change(ChangeType.ReportTables);

            mReportManager.ActiveReportRemoveTable(table, change);

            return change;
        }

        /// <summary>
        /// Changes the filter for a specific table type.
        /// </summary>
        /// <typeparam name="T">the type of object to change the filter for.</typeparam>
        /// <param name="filter">the new filter to use.</param>
        public Change ActiveReportChangeFilter<T>(ModelObjectFilter filter)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportChangeFilter<T>(filter, change);

            return change;
        }

        /// <summary>
        /// Changes the prefix for a specific table type.
        /// </summary>
        /// <typeparam name="T">the type of object to change the prefix for.</typeparam>
        /// <param name="prefix">the new prefix to use.</param>
        public Change ActiveReportChangePrefix<T>(string prefix)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportChangePrefix<T>(prefix, change);

            return change;
        }

        /// <summary>
        /// Clears out all filtering.
        /// </summary>
        public Change ActiveReportClearFilters()
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportClearFilters(change);

            return change;

        }

        /// <summary>
        /// Toggles the direction of the sorting if the column is the main column, chooses a new column if not.
        /// </summary>
        /// <param name="header">the column header for the sort.</param>
        public Change ActiveReportSortColumn(string header)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportSortTableColumn(header, change);

            return change;
        }

        /// <summary>
        /// Changes the sort order of the active report.
        /// </summary>
        /// <param name="option">The new Sort Order.</param>
        public Change ActiveReportSortOrder(ColumnSortOrder option)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportSortOrder(option, change);

            return change;
        }

        /// <summary>
        /// Changes the column widths to percentages or fixed width columns for the active report.
        /// </summary>
        /// <param name="width">the new width type to use.</param>
        public Change ActiveReportWidthType(TableWidthType width)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportWidthType(width, change);

            return change;
        }

        /// <summary>
        /// Changes whether the design input is shown or hidden in the report.
        /// </summary>
        /// <param name="value">true to show the values.</param>
        public Change ActiveReportDesignShowInput(bool value)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportDesignShowInput(value, change);

            return change;
        }

        /// <summary>
        /// Changes whether the extreme values are shown or hidden in memeber design tables.
        /// </summary>
        /// <param name="value">the filter for the extreme values.</param>
        public Change ActiveReportShowExtremes(ExtremeFilter value)
        {

            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportShowExtremes(value, change);

            return change;
        }

        /// <summary>
        /// Called by the application to notify the engine that the column settings have changed.
        /// </summary>
        /// <param name="newCols">the changed settings.</param>
        public Change ActiveReportColumnsChanged(IReadOnlyList<ITableColumn> newCols)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportColumnsChanged(newCols, change);

            return change;
        }

        /// <summary>
        /// Called by the application to notify the engine that the service case filter has been modified.
        /// </summary>
        /// <param name="caseNames">the new filter.</param>
        public Change ActiveReportServiceCaseFilter(IReadOnlyList<string> caseNames)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportServiceCaseFilter(caseNames, change);

            return change;
        }

        /// <summary>
        /// Called by the application to notify the engine that the result case filter has been modified.
        /// </summary>
        /// <param name="caseNames">the new filter.</param>
        public Change ActiveReportResultCaseFilter(IReadOnlyList<string> caseNames)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportResultCaseFilter(caseNames, change);

            return change;
        }

        /// <summary>
        /// Called by the application to notify the engine that the member analysis output settings have been modified.
        /// </summary>
        /// <param name="locations">the new analysis output settings.</param>
        public Change ActiveReportMemberResultLocations(int locations)
        {
            Change change = new Change(ChangeType.ReportSettings);

            mReportManager.ActiveReportMemberResultLocations(locations, change);

            return change;
        }
        #endregion

        #region " Other Methods "

        /// <summary>
        /// Called when the project's units change.  Insures that the details, etc respond to the change.
        /// </summary>
        public Change UnitsChange()
        {
            Change change = new Change(ChangeType.Units);

            mReportManager.OnChange(change);

            return change;
        }

        /// <summary>
        /// Returns true if the model has no errors according to the IReadModel.Problems() and IReadLoadManager.Problems() methods.
        /// </summary>
        /// <returns>true if the model has no errors according to the IReadModel.Problems() and IReadLoadManager.Problems() methods.</returns>
        public bool IsModelFreeFromProblems(List<string> listOfMessages, List<string> warningMessages)
        {
            return IsModelFreeFromProblems(Model, LoadManager, this.Criteria, listOfMessages, warningMessages);
        }


        /// <summary>
        /// Returns true if the model has no errors according to the IReadModel.Problems() and IReadLoadManager.Problems() methods.
        /// </summary>
        /// <returns>true if the model has no errors according to the IReadModel.Problems() and IReadLoadManager.Problems() methods.</returns>
        public static bool IsModelFreeFromProblems(IReadonlyModel model, IReadonlyLoadManager loadManager, Criteria criteria, List<string> errors, List<string> warningMessages)
        {
            // clear out the message list
            errors.Clear();
            warningMessages.Clear();

            // get any new problems exposed
            errors.AddRange(model.Problems());
            errors.AddRange(loadManager.Problems());

            // notice any significant warnings
            warningMessages.AddRange(model.Warnings(criteria.OverlapThicknessType));

            return errors.Count == 0;
        }

        #endregion

        #region "Sticky note methods"
        /// <summary>
        /// Gets all the notes in the project
        /// </summary>
        public IEnumerable<StickeyNote> Notes
        {
            get { return mStickeyNotes; }
        }

        /// <summary>
        /// Adds a note to the model
        /// </summary>
        /// <param name="note">the note to add</param>
        /// <returns>a Change object</returns>
        public Change AddNote(StickeyNote note)
        {
            Debugging.AssertObject(note, "note sent to VAProject.AddNode");

            Change change = new Change(ChangeType.Data);

            mStickeyNotes.Add(note, change);

            FinishChange(change);

            return change;
        }

        /// <summary>
        /// Modifies a note already in the project
        /// </summary>
        /// <param name="original">the original uo change</param>
        /// <param name="template">the template for the modification</param>
        public Change ModifyNote(StickeyNote original, StickeyNote template)
        {
            Change change = new Change(ChangeType.Data);

            mStickeyNotes.Modify(original, template, change);

            FinishChange(change);

            return change;
        }

        #endregion

        #region "Base plate overrides"
        /// <summary>
        /// Writes the selected COLUMNS to an XML file
        /// </summary>
        /// <param name="xmlInputFileName">pathname to the file</param>
        /// <param name="columns">a collection of load points selected as columns</param>
        /// <returns>true if the export succeeded; false otherwise</returns>
        public bool BasePlateXML(string xmlInputFileName, IEnumerable<LoadPoint> columns)
        {
            Debugging.AssertCondition(xmlInputFileName != null, "Null filename in BasePlateXML");
            Debugging.AssertCondition(xmlInputFileName.Length > 0, "Zero Length file name in BasePlateXML");

            // No columns means nothing is written and false is returned. Only the first column's
            // shape goes into the file, while loads are written for every column.
            if (columns.Count() < 1)
            {
                return false;
            }

            // the base plate takes a single column only.
            var db = columns.ElementAt(0);
            Debugging.AssertCondition(db != null, "null connection in BasePlateXML");

            var bm = db;
            Debugging.AssertCondition(bm != null, "Null column in BasePlateXML");

            XElement xElement = new XElement("BasePlateProject");
            XComment tComment = new XComment("Exported from " + Product.Information.Name + " " +
                                             Product.Information.MajorVersion);
            xElement.Add(tComment);

            DateTime now = DateTime.Now;
            string nowString = now.ToShortDateString() + "; " + now.ToShortTimeString();
            xElement.Add(new XElement("DateTime", nowString));

            XElement xE1StructuralConnection = new XElement("Connection");
            xE1StructuralConnection.Add(new XElement("Name", mCriteria.Name));

            XComment tGeometry = new XComment("All the geometry information");
            xE1StructuralConnection.Add(tGeometry);

            XElement xE2Column = new XElement("Column", new XAttribute("UseDefault", false));
            writeMemberShape(ref xE2Column, bm);
            xE1StructuralConnection.Add(xE2Column);
            xElement.Add(xE1StructuralConnection);

            writeXMLDesignCriteria(xElement);

            // All the loads should be from service cases for our purposes
            XElement xE1Load = new XElement("Loading", new XAttribute("UseDefalt", false));
            for (int i = 0; i < columns.Count(); i++)
            {

                var pColumn = columns.ElementAt(i);
                Debugging.AssertCondition(pColumn != null, "Null connection in BasePlateXML");
                if (pColumn == null)
                {
                    return false;
                }

                XElement xE2LoadSet = new XElement("LoadSet");
                xE2LoadSet.Add(new XElement("Name", pColumn.Name));

                // First - record the factored results for the base plate
                XElement xE3FacResults = new XElement("ServiceCaseResults");

                // Second - record the service cases that generated the factored results
                foreach (ServiceCase sc in mLoadManager.ServiceCases)
                {
                    Debugging.AssertCondition(sc != null, "Null service case in write BaseplateXML");
                    if (sc != null)
                    {
                        // Only service cases with a node load on this column get a reactions
                        // entry.
                        if (sc.NodeLoads.Any(c=> c.Element == pColumn))
                        {
                            LoadSource nLS = sc.LoadSource;
                            var columnLoads = sc.NodeLoads.Where(l=> l.DataElement == pColumn);
                            Debugging.AssertCondition(columnLoads != null, "Null result in writeXML");

                            if (columnLoads != null)
                            {
                                // accumulate all the reactions on the column
                                double[] forceSum = new double[3];
                                double[] moSum = new double[2];
                                foreach (Load l in columnLoads)
                                {
                                    // Every node load on a load point is taken to be a PointLoad;
                                    // another type would fail this cast.
                                    var pl = (PointLoad)l;
                                    // The signs are flipped so that the applied column loads
                                    // become base reactions; for example, Fz = 10 on the column is
                                    // written as Fz = -10.
                                    forceSum[0] -= pl.Fx;
                                    forceSum[1] -= pl.Fy;
                                    forceSum[2] -= pl.Fz;
                                    moSum[0] -= pl.Mx;
                                    moSum[1] -= pl.My;
                                }

                                XElement xE4Node = new XElement("ColumnReactions");
                                xE4Node.Add(new XElement("ServiceCaseName", sc.Name));
                                xE4Node.Add(new XElement("LoadSource", LoadUtilities.LoadSourceNameShort(nLS)));
                                xE4Node.Add(new XElement("LoadPattern", LoadPattern(sc)));
                                writeBaseLoads(xE4Node, forceSum, moSum);

                                xE3FacResults.Add(xE4Node);
                            }
                        }
                    }
                }

                xE2LoadSet.Add(xE3FacResults);

                xE1Load.Add(xE2LoadSet);
            }

            xElement.Add(xE1Load);

            XDocument xDocument = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                xElement
                );
            // Save overwrites any existing file at this path.
            xDocument.Save(xmlInputFileName);

            return true;
        }

        /// <summary>
        /// Get the load pattern for the load (A, B, C, D)
        /// </summary>
        /// <param name="sc">ServiceCase</param>
        /// <returns></returns>
        private int LoadPattern(ServiceCase sc)
        {
            int loadPattern = 0;

            if (sc != null)
            {
                loadPattern = sc.LoadPattern;
            }
            return loadPattern;
        }

        /// <summary>
        /// Writes the geometry of a LoadPoint to the current XML file
        /// </summary>
        /// <param name="xE">The XML element we're going to write it under</param>
        /// <param name="pMember">The member being written</param>
        private void writeMemberShape(ref XElement xE, LoadPoint pMember)
        {
            XElement xE1Shape = new XElement("ConnectionShape");
            // A rectangle is written as a rectangle; every other shape is written
            // as a circle.
            if (pMember.Shape == LoadPointShape.Rectangle)
            {
                double width = pMember.Width;
                double height = pMember.Height;

                // A rectangle passes height as the strong dimension and width as the weak one.
                writeBaseShape(xE1Shape, "RECTANGLE", pMember.Shape.ToString(), height, width);

                xE1Shape.Add(new XElement("YDimension", height));
                xE1Shape.Add(new XElement("XDimension", width));
            }
            else
            {
                //Circular
                double diameter = pMember.Radius * 2;
                writeBaseShape(xE1Shape, "CIRCLE", pMember.Shape.ToString(), diameter, diameter);

                xE1Shape.Add(new XElement("Diameter", diameter));
            }

            xE.Add(xE1Shape);
        }

        /// <summary>
        /// Writes the design criteria to the XML File
        /// </summary>
        /// <param name="MyXml">The XML element to write these criteria under</param>
        private void writeXMLDesignCriteria(XElement MyXml)
        {
            XElement xE1DesignCriteria = new XElement("DesignCriteria");

            XElement xE2Omega = new XElement("Omega");
            xE2Omega.Add(new XElement("X", mCriteria.OmegaX));
            xE2Omega.Add(new XElement("Y", mCriteria.OmegaY));
            xE2Omega.Add(new XElement("Z", mCriteria.OmegaZ));
            xE1DesignCriteria.Add(xE2Omega);

            xE1DesignCriteria.Add(new XElement("RiskCategory", mCriteria.RiskCategory.ToString()));
            xE1DesignCriteria.Add(new XElement("SDS", mCriteria.SDS.ToString()));
            xE1DesignCriteria.Add(new XElement("VerticalDirection", mCriteria.VerticalDirection.ToString()));
            if (mCriteria.Type5Irregularity)
            {
                xE1DesignCriteria.Add(new XElement("SeismicType5", "True"));
            }
            else
            {
                xE1DesignCriteria.Add(new XElement("SeismicType5", "False"));
            }

            xE1DesignCriteria.Add(new XElement("SDC", mCriteria.SeismicDesignCategory.ToString()));

            XElement xE2Rho = new XElement("Rho");
            xE2Rho.Add(new XElement("X", mCriteria.RhoX));
            xE2Rho.Add(new XElement("Y", mCriteria.RhoY));
            xE2Rho.Add(new XElement("Z", mCriteria.RhoZ));
            xE1DesignCriteria.Add(xE2Rho);

            xE1DesignCriteria.Add(new XElement("ProjectName", mCriteria.ProjectTitle));
            xE1DesignCriteria.Add(new XElement("Billing", mCriteria.BillingInformation));
            xE1DesignCriteria.Add(new XElement("IsTrial", LicenseeInformation.IsFreeTrial));
            xE1DesignCriteria.Add(new XElement("EngineerName", LicenseeInformation.Engineer));
            xE1DesignCriteria.Add(new XElement("EngineerCompany", LicenseeInformation.Company));
            int version = 1164;
            xE1DesignCriteria.Add(new XElement("OPS", version));

            MyXml.Add(xE1DesignCriteria);
        }

        /// <summary>
        /// Writes the loads the bases shall conform to under the specified parameter
        /// </summary>
        /// <param name="MyXml">The XML element to write it to</param>
        /// <param name="forces">3 dimensions of force</param>
        /// <param name="moments">2 dimensions of moment</param>
        private void writeBaseLoads(XElement MyXml, double[] forces, double[] moments)
        {
            XElement xE1Loads = new XElement("Loads");

            // Components that are numerically zero are left out, so a pure axial reaction writes
            // only Fz.
            if (!DoubleUtility.IsZero(forces[0]))
            {
                xE1Loads.Add(new XElement("Fx", forces[0]));
            }

            if (!DoubleUtility.IsZero(forces[1]))
            {
                xE1Loads.Add(new XElement("Fy", forces[1]));
            }

            if (!DoubleUtility.IsZero(forces[2]))
            {
                xE1Loads.Add(new XElement("Fz", forces[2]));
            }

            if (!DoubleUtility.IsZero(moments[0]))
            {
                xE1Loads.Add(new XElement("Mx", moments[0]));
            }

            if (!DoubleUtility.IsZero(moments[1]))
            {
                xE1Loads.Add(new XElement("My", moments[1]));
            }

            MyXml.Add(xE1Loads);
        }

        /// <summary>
        /// Writes shape properties of a column to XML
        /// </summary>
        /// <param name="MyXml">The XML element in which to write</param>
        /// <param name="shapeType">RECTANGLE|CIRCLE</param>
        /// <param name="shapeName"></param>
        /// <param name="strongT"></param>
        /// <param name="weakT"></param>
        private void writeBaseShape(XElement MyXml, string shapeType, string shapeName, double strongT, double weakT)
        {
            MyXml.Add(new XElement("ShapeType", shapeType));
            MyXml.Add(new XElement("ShapeName", shapeName));
            MyXml.Add(new XElement("StrongConnectionT", strongT));
            MyXml.Add(new XElement("WeakConnectionT", weakT));
        }
        #endregion

        #region " Model Geometry Methods "


        /// <summary>
        /// Returns the size of the model.
        /// </summary>
        public Point3D Size
        {
            get
            {
                return mModel.Size;
            }
        }

        /// <summary>
        /// Computes the bounding box around the selected members only or all members if none selected.
        /// </summary>
        /// <param name="selectedItems">true if the box should be created around the selected items only.</param>
        /// <returns>the Box3D object enclosing the structure.</returns>
        public Box3D BoundingBox(bool selectedItems)
        {
            Box3D box = mModel.BoundingBox(selectedItems);
            // The box grows by 5% so that objects at the edge are not clipped in views; for
            // example, a width of 20 becomes 21.
            box.Scale(1.05);
            return box;
        }

        /// <summary>
        /// Returns true if the model has a boundary (Area) at the given x and y location.
        /// </summary>
        public bool HasBoundaryAt(double x, double y)
        {
            return mModel.HasBoundaryAt(x, y);
        }

        /// <summary>
        /// Returns the boundary for this model at the given x and y location.
        /// </summary>
        public Area BoundaryAt(double x, double y)
        {
            return mModel.BoundaryAt(x, y);
        }

        /// <summary>
        /// Finds the boundary or boundaries for this model at the given x and y location.
        /// </summary>
        public IEnumerable<Area> BoundariesAt(double x, double y)
        {
            return mModel.BoundariesAt(x, y);
        }
        #endregion

        #region "ColumnLines Stuff"

        private void FinishSelectionChange(Change c)
        {
            mReportManager.OnChange(c);
        }

        #endregion
    }
}
