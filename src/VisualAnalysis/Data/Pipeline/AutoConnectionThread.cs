/*
 * Runs automatic connection grouping on a background pipeline thread, then rebinds its results to
 * the live project's objects. Work runs AutoConnections.Group on an input copy, giving it a
 * callback that throws on cancellation. FixReferences then maps each group and connection in the
 * result back to the project's instances by ID and swaps them into the same History object.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using IXRARIX.Core.Pipeline;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using static IXRARIX.VisualAnalysis.Data.Design.Connections.AutoConnections;

namespace IXRARIX.VisualAnalysis.Data.Pipeline {
    internal class AutoConnectionThread : BaseThread<Input, History> {
        /// <summary>
        /// Single shared instance; the private constructor stops other code from creating more.
        /// </summary>
        private static readonly AutoConnectionThread instance = new AutoConnectionThread();
        public static AutoConnectionThread Instance { get { return instance; } }
        private AutoConnectionThread() { }

        protected override History Work(Input copy, EventTaskProgress taskProgress, CancellationToken token) {
            Debugging.AssertObject(copy, "copy sent to AutoConnectionThread.Work");
            Debugging.AssertObject(taskProgress, "taskProgress sent to AutoConnectionThread.Work");
            Debugging.AssertObject(token, "cancel token sent to AutoConnectionThread.Work");

            // The same callback goes into Group, so a cancelled token can stop grouping partway
            // through by throwing OperationCanceledException.
            Action checkCancelled = () => token.ThrowIfCancellationRequested();
            checkCancelled();
            History history = AutoConnections.Group(copy, taskProgress, checkCancelled);
            checkCancelled();

            return history;
        }

        protected override void FixReferences(History history, Input data) {
            if (history == null)
                return;
            
            // A failed run has nothing worth rebinding, so the remapping below is skipped.
            if (history.TaskInfo.Error != null) {
                 history.ClearResults(); //Could be a large group, save memory.
                 return;
            }

            // Both maps are keyed by ID. ToDictionary throws on duplicate IDs, and the indexers
            // below throw if a result names an ID that is not in data.
            var projConns = data.Connections.ToDictionary(c => c.ID);
            var projGroups = data.Groups.ToDictionary(g => g.ID);

            // make a new history with the results fixed references
            History fixedHistory = new History();
            foreach (ConnectionGroup cg in history.NewGroups) {
                // New groups are built as fresh objects and filled with the project's connections,
                // not the copy's.
                ConnectionGroup group = new ConnectionGroup(cg, false);
                fixedHistory.RecordAdd(group);
                foreach (var conn in cg.Select(c => projConns[c.ID]))
                    group.Add(conn);
            }
            foreach (ConnectionGroup g in history.EmptyGroups) {
                // Groups that already exist are looked up in the project instead of being
                // recreated.
                ConnectionGroup group = projGroups[g.ID];
                fixedHistory.RecordRemove(group);
            }

            foreach (var (conn, g) in history.ToRemove) {
                ConnectionGroup group = projGroups[g.ID];
                Connection connection = projConns[conn.ID];
                fixedHistory.RecordRemove(group, connection);
            }

            foreach (var (conn, g) in history.ToAdd) {
                ConnectionGroup group = projGroups[g.ID];
                Connection connection = projConns[conn.ID];
                fixedHistory.RecordAdd(group, connection);
            }

            // The Record calls above do not carry CanCheck over, so it is copied across here.
            fixedHistory.ReplaceCanCheck(history.CanCheck);

            // push the history we just built into the caller's history object
            history.Replace(fixedHistory);
        }
        /// <summary>
        /// Wraps the pipeline error in a History, so callers get the same result type on failure.
        /// </summary>
        protected override History MakeFaultedTask(PipelineError error) {
            return new History(error);
        }
    }
}
