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
