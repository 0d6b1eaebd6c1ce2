/*
 * Holds a project's connections and the connection groups that contain them, reads and writes them
 * as one versioned binary block, and records every edit on a Change. New connections come in pairs
 * per member and are deduplicated by location. Any manual group edit turns off auto mode on all
 * groups and flags the change as manual. DeepClone round-trips through Write and Read, and the
 * clone serves as scratch input for an auto-grouping run whose History is applied back by
 * OnAutoConnectionFinished.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    public class ConnectionManager
	{
        readonly GroupCollection mGroups;
		readonly DataCollection<Connection> mConnections;

		public ConnectionManager()
		{
            mGroups = new GroupCollection();
			mConnections = new DataCollection<Connection>();
		}

	    /// <summary>
	    /// Copies by writing this manager to a memory stream and reading it back against project,
	    /// then copies Check from each source connection onto the clone's connection with the same
	    /// ID, with the ID check suppressed only around that assignment.
	    /// </summary>
	    public ConnectionManager DeepClone(IXRARIX.Core.Interfaces.IReadReference project)
	    {
	        ConnectionManager temp;
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);

                Write(writer);

                // Rewinds so the reader starts at the first version marker Write produced.
                stream.Seek(0, SeekOrigin.Begin);

	            var reader = new BinaryReader(stream);
	            temp = new ConnectionManager();
                temp.Read(reader, project);
            }
            // ToDictionary throws on a repeated ID, and the lookup below throws if the copy lacks
            // a source ID, so the round trip must keep IDs intact.
            var dict = temp.mConnections.ToDictionary(m => m.ID);
            foreach (var connection in mConnections)
            {
                var dictEntry = dict[connection.ID];
                dictEntry.PrivateProjectSuppressIDCheck(true);
                dictEntry.Check = connection.Check;
                dictEntry.PrivateProjectSuppressIDCheck(false);
            }
            return temp;
	    }

		internal void Write(BinaryWriter stream)
		{
            // The same marker is written before and after the body so Read can confirm the whole
            // block was consumed.
            stream.Write(CurrentVersion);

			mConnections.Write(stream);
            mGroups.Write(stream);

            stream.Write(CurrentVersion);
		}

        const int CurrentVersion = 20170321;
		/// <summary>
		/// The read order must mirror Write: leading marker, connections, groups, then the trailing
		/// marker that DoubleCheckVersion compares with the leading one.
		/// </summary>
		internal void Read(BinaryReader stream, IXRARIX.Core.Interfaces.IReadReference project)
		{
		    var version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "ConnectionManager", CurrentVersion);
			mConnections.Read(stream, project);
            mGroups.Read(stream, project);
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
		}

        /// <summary>
        /// Each member yields two connections, one built with true and one with false; a candidate
        /// is skipped when an existing connection is at the same location per CompareConnections.
        /// </summary>
        internal void AddConnections(IEnumerable<Member> members, Change change)
        {
            var existing = new HashSet<Connection>(mConnections, CompareConnections.Instance);
            foreach (var newConnection in members.SelectMany(m => MoreLinq.Enumerate(new Connection(m, true), new Connection(m, false))).Where(c => !existing.Contains(c)))
            {
                AddConnection(newConnection, change);
            }
        }

        private void AddConnection(Connection connection, Change change)
        {
            mConnections.Add(connection);
            change.Add(connection);
        }

        /// <summary>
        /// Equality is IsSameLocation, but the hash uses only the member name, so two connections
        /// at the same location must share a member name or the set will miss the match.
        /// </summary>
        private class CompareConnections : IEqualityComparer<Connection>
        {
            public static readonly CompareConnections Instance = new CompareConnections();
            private CompareConnections() { }

            public bool Equals(Connection x, Connection y)
            {
                return x.IsSameLocation(y);
            }

            public int GetHashCode(Connection obj)
            {
                return obj.Member.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Groups go first so their removal and the switch to manual mode are recorded;
        /// mGroups.ToList() is passed so DeleteGroups does not remove from the collection being
        /// enumerated.
        /// </summary>
        internal void DeleteConnections(Change change)
        {
            DeleteGroups(mGroups.ToList(), change);

            foreach (var connection in mConnections)
            {
                change.Remove(connection);
            }
            mConnections.Clear();
        }

		#region Connection Group Administration

        #region Design Connections

        /// <summary>
        /// New group names take the prefix CG; Validate returns null when two groups share nothing,
        /// otherwise a message such as "C1, C2 cannot be in both CG1 and CG2." built from the
        /// shared items' names.
        /// </summary>
        private class GroupCollection : ManagingCollection<ConnectionGroup>
        {
            public GroupCollection() : base("Connection Group")
            {
            }

            protected override string DefaultPrefix { get { return "CG"; } }

            protected override string Validate(ConnectionGroup group1, ConnectionGroup group2)
            {
                var conflict = group1.Intersect(group2);
                if (conflict.Any())
                {
                    var memberNames = string.Join(", ", conflict.Select(m => m.Name));
                    return memberNames + " cannot be in both " + group1.Name + " and " + group2.Name + ".";
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a non-auto group, marks each added connection as modified, and keeps any error
        /// already on change before falling back to ConnectionController.ValidateGroup.
        /// </summary>
        public void AddGroup(string name, CxnType type, IEnumerable<Connection> connections, IReadonlyModel model, Change change)
		{
			var group = new ConnectionGroup(name, type, false);
            foreach (var connection in connections)
            {
                group.Add(connection);
                change.Modify(connection);
            }
            mGroups.Add(group, change);
            SwitchToManualGroups(change);

            change.ErrorMsg = change.ErrorMsg ?? ConnectionController.ValidateGroup(group, model);
		}

        /// <summary>
        /// Fills a copy of group with the new connections and hands it to mGroups.Modify, then
        /// clears the copy. Unlike AddGroup, the validation result here replaces any message
        /// already on change.
        /// </summary>
        public void AddToCxnGroup(ConnectionGroup group, IEnumerable<Connection> toAdd, IReadonlyModel model, Change change)
        {
            var newGroup = new ConnectionGroup(group, true);

            foreach (var connection in toAdd)
            {
                newGroup.Add(connection);
                change.Modify(connection);
            }

            mGroups.Modify(group, newGroup, change);
            newGroup.Clear();

            SwitchToManualGroups(change);

            change.ErrorMsg = ConnectionController.ValidateGroup(group, model);
        }

	    /// <summary>
	    /// Every group loses IsAutoGroup, so a later auto run sees the whole set as manual.
	    /// </summary>
	    private void SwitchToManualGroups(Change change)
	    {
	        mGroups.ModifyData(g => g.IsAutoGroup = false, change);
            change.ToManualConnections = true;
	    }

	    /// <summary>
	    /// Validation runs only when Modify reported no error, and change keeps the first non-null
	    /// message across the originals in the set.
	    /// </summary>
	    internal void ModifyGroup(ModificationSet<ConnectionGroup> group, Change change, IReadonlyModel model)
	    {
	        mGroups.Modify(group, change);
	        if (!change.HasError)
	        {
	            change.ErrorMsg = group.Select(g => ConnectionController.ValidateGroup(g.Original, model)).FirstOrDefault(e => e != null);
	        }
	    }

	    internal void DeleteGroups(IEnumerable<ConnectionGroup> groups, Change change)
	    {
            foreach (var group in groups)
            {
                mGroups.Remove(group, change);
                change.ModifyRange(group);
            }
            SwitchToManualGroups(change);
	    }

        /// <summary>
        /// cxns is a lazy query over the selected connections. Each one is looked up in its group;
        /// connections with no group are skipped.
        /// </summary>
        internal void UnGroupSelected(Change change)
        {
            var cxns = mConnections.Where(cxn => cxn.IsSelected);
            if (!cxns.Any())
            {
                return;
            }

            // Clear their group
            foreach (var set in cxns.GroupBy(FindGroup).Where(g => g.Key != null))
            {
                // Copies the loop variable into a local that the ModifyData lambda captures.
                var g = set;
                g.Key.ModifyData(gr => gr.RemoveRange(g), change);
                change.ModifyRange(g);
            }
            
            // Clear empty group
            change.RemoveRange(ConnectionGroups.Where(g => !g.Any()));
            
            SwitchToManualGroups(change);
        }

		/// <summary>
		/// Checks are cleared before designing, so a null result leaves the group with no stale
		/// check values.
		/// </summary>
		internal void DesignGroup(ConnectionGroup group, IReadOnlyVAProject project, Action<string> showFunction)
		{
            DeleteChecks(group);
            var result = ConnectionController.PerformDesign(group, project, showFunction);
            if (result != null)
            {
                SetChecks(group, result);
            }
		}

        private void DeleteChecks(ConnectionGroup group)
        {
            group.ModifyData(c => c.Check = null);
        }

        private void SetChecks(ConnectionGroup group, ConnectionController.Result result)
        {
            // Every connection in the group gets the same unity and report, tagged with its own
            // ID.
            group.ModifyData(c => c.Check = new ConnectionCheck(c.ID, result.Unity, result.Report));
        }

        #endregion

		public IEnumerable<Connection> Connections { get { return mConnections; } }
        public IEnumerable<ConnectionGroup> ConnectionGroups { get { return mGroups; } }

        /// <summary>
        /// Returns the first group containing cxn, or null; this is a linear scan, so
        /// HaveUngroupedConnections costs connections times groups.
        /// </summary>
        public ConnectionGroup FindGroup(Connection cxn)
        {
            return mGroups.FirstOrDefault(g => g.Contains(cxn));
        }

        public bool HaveUngroupedConnections
        {
            get { return mConnections.Any(c => FindGroup(c) == null); }
        }

        public string NextGroupName()
		{
			return mGroups.NextName();
		}

		public bool ValidateGroupName(string suggestedName)
		{
			// A name is rejected when it is blank or whitespace, or when NameComparer finds it
			// would duplicate an existing group name.
			return !string.IsNullOrWhiteSpace(suggestedName) && !NameComparer.WouldDuplicate(mGroups, suggestedName);
		}
		#endregion

        /// <summary>
        /// With copy set, the auto run gets a DeepClone, so it works on separate objects rather
        /// than the live ones; the clone's auto groups have their ID check suppressed.
        /// </summary>
        internal AutoConnections.Input AutoGroupInput(bool copy, bool needGroupWork, IXRARIX.Core.Interfaces.IReadReference references, IReadonlyModel model)
		{
		    var cxns = Connections;
		    var groups = ConnectionGroups;
            if (copy)
            {
                var modified = DeepClone(references);
                cxns = modified.Connections;
                groups = modified.ConnectionGroups;
                foreach (var g in groups.Where(g => g.IsAutoGroup))
                {
                    g.PrivateProjectSuppressIDCheck(true);
                }
            }
            return new AutoConnections.Input(cxns, groups, model, needGroupWork);
        }

        /// <summary>
        /// Nothing is applied when the task reports an error. Otherwise empty groups are dropped,
        /// new groups added, then moves applied removals before additions, so a connection leaving
        /// one group is out of it before joining another.
        /// </summary>
        internal void OnAutoConnectionFinished(AutoConnections.History history, Change change)
        {
            if (history.TaskInfo.Error == null)
            {
                foreach (var g in ConnectionGroups.Where(g => g.IsAutoGroup))
                {
                    g.PrivateProjectSuppressIDCheck(true);
                }

                foreach (var empty in history.EmptyGroups)
                {
                    mGroups.Remove(empty);
                    change.Remove(empty);
                }

                foreach (var newG in history.NewGroups)
                {
                    mGroups.Add(newG);
                    change.Add(newG);
                }

                foreach (var cxnMove in history.ToRemove)
                {
                    var g = cxnMove.Item2;
                    g.Remove(cxnMove.Item1);
                    change.Modify(g);
                }

                foreach (var cxnMove in history.ToAdd)
                {
                    var g = cxnMove.Item2;
                    g.Add(cxnMove.Item1);
                    change.Modify(g);
                }

                foreach (var cxn in mConnections)
                {
                    // A connection whose ID is absent from CanCheck gets false; with CanCheck {5:
                    // true}, connection 5 gets true and connection 7 gets false.
                    cxn.ModifyData(c => c.CanCheck = history.CanCheck.ContainsKey(c.ID) ? history.CanCheck[c.ID] : false, change);
                }

                // Re-enables the ID check on every group, including the groups just added.
                foreach (var g in ConnectionGroups)
                {
                    g.PrivateProjectSuppressIDCheck(false);
                }
            }
        }
    }

    /// <summary>
    /// Holds one design result for a connection: its ID, the unity value and the report file path,
    /// all fixed at construction.
    /// </summary>
    public class ConnectionCheck
    {
        readonly int mCxnID;
        readonly double mUnity;
        readonly string mReportFile;

        public ConnectionCheck(int cxnID, double unity, string reportFile)
        {
            mCxnID = cxnID;
            mUnity = unity;
            mReportFile = reportFile;
        }

        public int ConnectionID { get { return mCxnID; } }
        public double Unity { get { return mUnity; } }
        public string ReportFile { get { return mReportFile; } }
    }
}
