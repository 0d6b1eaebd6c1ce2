/*
 * Collects the data objects that one edit adds, modifies or removes, in three separate lists,
 * together with report tables, an error and warning text, and flags that ask for related items
 * such as meshes, loads, results and checks to be deleted. Callers fill the lists through the Add,
 * Modify and Remove methods, and can then call Clean to settle objects that appear in more than
 * one list. MergeIn folds another change of the same type into this one. It copies only the three
 * lists and the error text; tables, warning and flags stay as they are.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Management
{
	public class Change : ITrackingChange, IChange
	{
		private readonly List<BaseData> mAdded;
		private readonly List<BaseData> mModified;
		private readonly List<BaseData> mRemoved;
		private readonly List<IReportTable> mTables;
		private readonly ChangeType mType;
		private string mErrorMsg;
		private string mWarning;
		private bool mIsAutoGroup;
		private bool mIsOptimization;
		private bool mToManualMembers;
		private bool mToManualPlates;
		private bool mToManualConnections;
		private bool mDeleteMesh;
		private bool mDeleteMemberMesh;
		private bool mDeleteAreaLoads;
		private bool mDeleteAnalysisResults;
		private bool mDeleteUnityChecks;
		private bool mDeleteModelChecks;
		private bool mDeleteResultChecks;

		/// <summary>
		/// Starts with a null error, so HasError is false, and with all lists empty.
		/// </summary>
		public Change(ChangeType type)
		{
			mType = type;
			ErrorMsg = null;
			Warning = null;
			mAdded = new List<BaseData>();
			mModified = new List<BaseData>();
			mRemoved = new List<BaseData>();
			mTables = new List<IReportTable>();
			DeleteMesh = false;
			DeleteMemberMesh = false;
			DeleteAreaLoads = false;
			DeleteAnalysisResults = false;
			DeleteUnityChecks = false;
			DeleteModelChecks = false;
			DeleteResultChecks = false;
		}

		/// <summary>
		/// Any non-null error, even an empty string, makes HasError true.
		/// </summary>
		public Change(ChangeType type, string error)
			: this(type)
		{ ErrorMsg = error; }

		public void Add(BaseData data)
		{ mAdded.Add(data); }

		public void AddRange(IEnumerable<BaseData> data)
		{ mAdded.AddRange(data); }

		public void ModifyRange(IEnumerable<BaseData> data)
		{ mModified.AddRange(data); }

		public void Modify(BaseData data)
		{ mModified.Add(data); }

		public void Remove(BaseData data)
		{ mRemoved.Add(data); }

		public void RemoveRange(IEnumerable<BaseData> data)
		{ mRemoved.AddRange(data); }

		public void AddTable(IReportTable table)
		{ mTables.Add(table); }

		public void AddTables(IEnumerable<IReportTable> tables)
		{ mTables.AddRange(tables); }

		/// <summary>
		/// This removes the data that has been marked as removed from the added and modified list.
		/// </summary>
		public void Clean()
		{
			// Once an object is removed, it drops out of Added and Modified. Contains and Distinct
			// rely on the objects' Equals.
			mAdded.RemoveAll(a => mRemoved.Contains(a));
			mModified.RemoveAll(m => mRemoved.Contains(m));
			// This runs after Added has been pruned, so an object that is both added and modified
			// counts only as added. For example, X in all three lists ends up only in Removed.
			mModified.RemoveAll(m => mAdded.Contains(m));
			ElimiateDuplicates();
		}

		/// <summary>
		/// Rebuilds each list in place, because the read-only views stay bound to these same list
		/// instances. Distinct keeps the first occurrence of each object, in its original order.
		/// </summary>
		public virtual void ElimiateDuplicates()
		{
			foreach (var list in new[] { mAdded, mModified, mRemoved })
			{
				var src = list.ToList();
				list.Clear();

				list.AddRange(src.Distinct());
			}
		}

		public void MergeIn(Change other)
		{
			Debugging.AssertCondition(
				other.Type == Type,
				$"types must be the same in {nameof(Change)}.{nameof(MergeIn)}");

			// Joins the messages with a space, so "A" and "B" give "A B". If this change has no
			// real message, the other change's message replaces it, even when that message is
			// null.
			if (!string.IsNullOrWhiteSpace(ErrorMsg))
			{
				ErrorMsg += " ";
				ErrorMsg += other.ErrorMsg;
			}
			else
			{
				ErrorMsg = other.ErrorMsg;
			}

			mAdded.AddRange(other.mAdded);
			mModified.AddRange(other.mModified);
			mRemoved.AddRange(other.mRemoved);

			ElimiateDuplicates();
		}

		public ChangeType Type => mType;
		public string ErrorMsg { get => mErrorMsg; set => mErrorMsg = value; }

		public bool HasError => ErrorMsg != null;

		public string Warning { get => mWarning; set => mWarning = value; }

		public bool IsAutoGroup { get => mIsAutoGroup; set => mIsAutoGroup = value; }

		public bool IsOptimization { get => mIsOptimization; set => mIsOptimization = value; }

		public bool ToManualMembers { get => mToManualMembers; set => mToManualMembers = value; }

		public bool ToManualPlates { get => mToManualPlates; set => mToManualPlates = value; }

		public bool ToManualConnections { get => mToManualConnections; set => mToManualConnections = value; }

		public IReadOnlyList<BaseData> Added => mAdded;

		public IReadOnlyList<BaseData> Modified => mModified;

		public IReadOnlyList<BaseData> Removed => mRemoved;

		public IReadOnlyList<IReportTable> Tables => mTables;

		/// <summary>
		/// Built lazily over the live lists. Unless Clean has run, an object listed twice appears
		/// twice here.
		/// </summary>
		public IEnumerable<BaseData> AddedModifiedOrRemoved => Added.Concat(Modified).Concat(Removed);

		public bool IncludedDelete => mRemoved.Any();

		public bool DeleteMesh { get => mDeleteMesh; set => mDeleteMesh = value; }

		public bool DeleteMemberMesh { get => mDeleteMemberMesh; set => mDeleteMemberMesh = value; }

		public bool DeleteAreaLoads { get => mDeleteAreaLoads; set => mDeleteAreaLoads = value; }

		public bool DeleteAnalysisResults { get => mDeleteAnalysisResults; set => mDeleteAnalysisResults = value; }
		public bool DeleteUnityChecks { get => mDeleteUnityChecks; set => mDeleteUnityChecks = value; }
		public bool DeleteModelChecks { get => mDeleteModelChecks; set => mDeleteModelChecks = value; }
		public bool DeleteResultChecks { get => mDeleteResultChecks; set => mDeleteResultChecks = value; }
	}
}
