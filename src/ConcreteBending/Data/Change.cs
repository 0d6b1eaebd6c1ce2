/*
 * Collects the outcome of one edit: the data objects added, modified and removed, report tables,
 * an error message, a warning and flags naming derived data to delete. Callers append items
 * through the single and range methods, which keep every call, duplicates included. Clean then
 * reconciles the three lists and ends by calling ElimiateDuplicates. HasError is derived only from
 * ErrorMsg. The constructor starts with no error, empty lists, TrySelectNew true and each Delete
 * flag false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data
{
    public class Change : ITrackingChange
    {
        /// <summary>
        /// The three lists can overlap and repeat items until Clean or ElimiateDuplicates runs.
        /// </summary>
        private List<BaseData> mAdded;
        private List<BaseData> mModified;
        private List<BaseData> mRemoved;

        /// <summary>
        /// Report tables are kept in the order they were added, duplicates included.
        /// </summary>
        private List<IReportTable> mTables;

        public IEnumerable<IReportTable> Tables { get { return mTables; } }

        public void AddTable(IReportTable table)
        {
            mTables.Add(table);
        }

        public void AddTables(IEnumerable<IReportTable> tables)
        {
            mTables.AddRange(tables);
        }

        ChangeType mType;
        string mErrorMsg;


        public void Add(BaseData data)
        {
            mAdded.Add(data);
        }

        public void AddRange(IEnumerable<BaseData> data)
        {
            mAdded.AddRange(data);
        }

        public void ModifyRange(IEnumerable<BaseData> data)
        {
            mModified.AddRange(data);
        }

        public void Modify(BaseData data)
        {
            mModified.Add(data);
        }

        public void Remove(BaseData data)
        {
            mRemoved.Add(data);
        }

        public void RemoveRange(IEnumerable<BaseData> data)
        {
            mRemoved.AddRange(data);
        }

        // Deletes items that are both in the added and removed collection
        public void Clean()
        {
            // The order matters: Modified is checked against Removed first, and then against
            // Added. An item in all three lists ends up only in Removed. An item in Added and
            // Modified stays only in Added.
            mAdded.RemoveAll(a => mRemoved.Contains(a));
            mModified.RemoveAll(m => mRemoved.Contains(m));
            mModified.RemoveAll(m => mAdded.Contains(m));

            ElimiateDuplicates();
        }

        public void ElimiateDuplicates()
        {
            // Each list is rebuilt in place, so the Added and Removed views handed out earlier see
            // the result. Distinct keeps the first occurrence in order, so [a, b, a] becomes [a,
            // b].
            foreach(var list in new List<BaseData>[]{mAdded, mModified, mRemoved})
            {
                // The copy is needed because the list is cleared before its items are added back.
                var temp = list.ToList();

                list.Clear();
                list.AddRange(temp.Distinct());
            }
        }


        /// <summary>
        /// Constructs a change of the given type
        /// </summary>
        /// <param name="type">Type of the change</param>
        public Change(ChangeType type)
        {
            mTrySelectNew = true;

            mType = type;
            mErrorMsg = null;
            mAdded = new List<BaseData>();
            mModified = new List<BaseData>();
            mRemoved = new List<BaseData>();
            mTables = new List<IReportTable>();

            DeleteMesh = false;
            DeleteMemberMesh = false;
            DeleteAreaLoads = false;
            DeleteAnalysisResults = false;
            DeleteUnityChecks = false;
        }

        /// <summary>
        /// Creates a change restuction with the given type and error message
        /// </summary>
        /// <param name="type">Type of chage attempted</param>
        /// <param name="error">Error message</param>
        public Change(ChangeType type, string error)
            : this(type)
        {
            // The error is set after the chained constructor, which first resets it to null.
            mErrorMsg = error;
        }


        public ChangeType Type { get { return mType; } }

        public string ErrorMsg
        {
            get { return mErrorMsg; }
            set { mErrorMsg = value; }
        }

        /// <summary>
        /// Any non-null message counts as an error, including an empty string.
        /// </summary>
        public bool HasError { get { return ErrorMsg != null; } }

        private string mWarning;
        public string Warning
        {
            get { return mWarning; }
            set { mWarning = value; }
        }

        public IReadOnlyList<BaseData> Added { get { return mAdded; } }
        public IReadOnlyList<BaseData> Removed { get { return mRemoved; } }
        public IEnumerable<BaseData> Modified { get { return mModified; } }
        /// <summary>
        /// Concat is lazy, so enumerating later includes items appended after this property was
        /// read.
        /// </summary>
        public IEnumerable<BaseData> AddedModifiedOrRemoved { get { return Added.Concat(Modified).Concat(Removed); } }
        /// <summary>
        /// This only looks at Removed, so it can change after Clean drops items from the other
        /// lists.
        /// </summary>
        public bool IncludedDelete { get { return mRemoved.Count > 0; } }

        private bool mTrySelectNew;
        public bool TrySelectNew { get { return mTrySelectNew; } set { mTrySelectNew = value; } }

        private bool mDeleteStability;
        public bool DeleteStability { get { return mDeleteStability; } set { mDeleteStability = value; } }

        private bool mDeleteMesh;
        public bool DeleteMesh { get { return mDeleteMesh; } set { mDeleteMesh = value; } }

        private bool mDeleteMemberMesh;
        public bool DeleteMemberMesh { get { return mDeleteMemberMesh; } set { mDeleteMemberMesh = value; } }

        private bool mDeleteAreaLoads;
        public bool DeleteAreaLoads { get { return mDeleteAreaLoads; } set { mDeleteAreaLoads = value; } }

        private bool mDeleteAnalysisResults;
        public bool DeleteAnalysisResults { get { return mDeleteAnalysisResults; } set { mDeleteAnalysisResults = value; } }

        private bool mDeleteUnityChecks;
        public bool DeleteUnityChecks { get { return mDeleteUnityChecks; } set { mDeleteUnityChecks = value; } }
    }
}
