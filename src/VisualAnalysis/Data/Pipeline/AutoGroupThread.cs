/*
 * Runs automatic grouping as a pipeline stage through one shared instance. Work groups the input
 * copy with AutoGroup.Group and returns a History of changes. FixReferences then rebuilds that
 * History so each change points at the groups and members of the data it is given, matched by ID.
 * MakeFaultedTask wraps a pipeline error in a History.
 */
using System;
using System.Linq;
using IXRARIX.Core.Pipeline;
using static IXRARIX.VisualAnalysis.Data.Design.AutoGroup;
using IXRARIX.VisualAnalysis.Data.Design;
using System.Threading;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
    class AutoGroupThread : BaseThread<Input, History>
    {
        public static AutoGroupThread Instance
        {
            get
            {
                return mInstance;
            }
        }

        private AutoGroupThread()
        {
        }

        protected override History Work(Input copy, EventTaskProgress taskProgress, CancellationToken token)
        {
            // Wrapped as an Action so AutoGroup.Group can poll for cancellation itself; once the
            // token is cancelled it throws OperationCanceledException.
            Action checkCancelled = () => token.ThrowIfCancellationRequested();

            Debugging.AssertObject(copy, "copy sent to AutoGroupThread.Work");
            Debugging.AssertObject(taskProgress, "taskProgress sent to AutoGroupThread.Work");
            Debugging.AssertObject(token, "cancel token sent to AutoGroupThread.Work");

            checkCancelled();

            History h = AutoGroup.Group(copy, taskProgress, checkCancelled);

            // Checked again after grouping so that a run cancelled late does not return its
            // History.
            checkCancelled();

            return h;
        }

        protected override void FixReferences(History history, Input data)
        {
            if (history != null)
            {
                if (history.TaskInfo.Error == null)
                {
                    // These are lookups by ID. ToDictionary throws on a duplicate ID, and the
                    // indexers below throw KeyNotFoundException if the history names an ID that
                    // data lacks.
                    var projMembers = data.Members.ToDictionary(m => m.ID);
                    var projGroups = data.Groups.ToDictionary(m => m.ID);

                    var newHistory = new History();
                    foreach (var newGroup in history.NewGroups)
                    {
                        //recreate new groups
                        //add just the groups now so that calls to group's count will be correct
                        var copiedGroup = new DesignGroup(newGroup, false);
                        newHistory.RecordAdd(copiedGroup);
                        // Each member of the new group is replaced by the object in data with the
                        // same ID before it is added to the copied group.
                        foreach (var mem in newGroup.Select(m => projMembers[m.ID]))
                        {
                            copiedGroup.Add(mem);
                        }
                    }
                    // Emptied groups and the member moves in ToRemove and ToAdd (member in Item1,
                    // group in Item2) are recorded again against data's own objects, with removals
                    // recorded before additions.
                    foreach (var g in history.EmptyGroups)
                    {
                        var realG = projGroups[g.ID];
                        newHistory.RecordRemove(realG);
                    }
                    foreach (var tuple in history.ToRemove)
                    {
                        var realG = projGroups[tuple.Item2.ID];
                        var realM = projMembers[tuple.Item1.ID];
                        newHistory.RecordRemove(realG, realM);
                    }
                    foreach (var tuple in history.ToAdd)
                    {
                        var realG = projGroups[tuple.Item2.ID];
                        var realM = projMembers[tuple.Item1.ID];
                        newHistory.RecordAdd(realG, realM);
                    }
                    history.Replace(newHistory);
                }
                else
                {
                    // An errored History is not remapped; ClearResults is called on it instead.
                    history.ClearResults();
                }
            }
        }

        protected override History MakeFaultedTask(PipelineError error)
        {
            return new History(error);
        }

        readonly static AutoGroupThread mInstance = new AutoGroupThread();

    }
}
