using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.MemberMesh
{
	/// <summary>
	/// Where the member mesher found crossings, and for each member the ratios (0 to 1 along it)
	/// at which it is to be split.
	/// </summary>
	public class MemberMeshResult : IPipelineResult
	{
		/// <summary>
		/// One crossing: a point on a member where another member, a node or (PlateCrossing) a
		/// plate meets it.
		/// </summary>
		public class MemberMeshItem
		{
			public MemberMeshItem(IPoint3D location, int memberID, int otherID, bool plateCrossing)
			{
				Location = location;
				MemberID = memberID;
				OtherID = otherID;
				PlateCrossing = plateCrossing;
			}

			public IPoint3D Location { get; }
			public int MemberID { get; }
			public int OtherID { get; }
			/// <summary>
			/// The ID of what crosses the member here (member, plate or node): OtherID.
			/// </summary>
			public int CrossingObjectID => OtherID;
			public bool PlateCrossing { get; }
		}

		public MemberMeshResult(PipelineError error)
		{
			mTaskInfo = new TaskInfo(error);
			mItems = new List<MemberMeshItem>();
			mMemberLocations = new Dictionary<int, IReadOnlyList<double>>();
		}

		public MemberMeshResult(IEnumerable<MemberMeshItem> items, IDictionary<int, IEnumerable<double>> memberLocations)
		{
			Debugging.AssertObject(items, "items sent to MemberMeshResult");
			Debugging.AssertObject(memberLocations, "memberLocations sent to MemberMeshResult");
			mTaskInfo = TaskInfo.Default;
			mItems = items.ToList();
			mMemberLocations = memberLocations.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<double>)kv.Value.ToList());
		}

		MemberMeshResult(MemberMeshResult toCopy, PipelineLog log)
		{
			mTaskInfo = toCopy.mTaskInfo.WithLog(log);
			mItems = toCopy.mItems;
			mMemberLocations = toCopy.mMemberLocations;
		}

		public TaskInfo TaskInfo => mTaskInfo;

		public IReadOnlyList<MemberMeshItem> Items => mItems;

		/// <summary>
		/// The crossings found (the same as Items).
		/// </summary>
		public IReadOnlyList<MemberMeshItem> Information => mItems;

		public bool HasCrossings => mItems.Count > 0;

		/// <summary>
		/// The members that the mesher splits at the point, that is that have a split ratio
		/// whose location along the member lies within tolerance of it.
		/// </summary>
		public IEnumerable<T> MembersAt<T>(IPoint3D point, IEnumerable<T> members, double tolerance) where T : IMember
		{
			return members.Where(m => (Results(m.ID) ?? new double[0]).Any(ratio =>
				point.IsClose(m.StartPoint.WithOffset(ratio * m.Length, m), tolerance)));
		}

		/// <summary>
		/// The split ratios of a member, ascending; null for a member the mesher didn't see.
		/// </summary>
		public IReadOnlyList<double> Results(int memberID)
		{
			IReadOnlyList<double> ratios;
			return mMemberLocations.TryGetValue(memberID, out ratios) ? ratios : null;
		}

		IPipelineResult IPipelineResult.WithLog(PipelineLog log)
		{
			return new MemberMeshResult(this, log);
		}

		readonly TaskInfo mTaskInfo;
		readonly IReadOnlyList<MemberMeshItem> mItems;
		readonly Dictionary<int, IReadOnlyList<double>> mMemberLocations;
	}
}
