using System;
using System.Collections.Generic;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	/// <summary>
	/// Settings for copying loads to other objects: each set pairs a source load with its target
	/// objects, with the factor inherited from LoadCopier.
	/// </summary>
	public class LoadToObjectCopier : LoadCopier
	{
		/// <summary>
		/// Each tuple is a nodal load and the list of nodes to copy the load to
		/// </summary>
		public readonly List<Tuple<NodeLoad, List<Node>>> NodeCopySets;

		/// <summary>
		/// Each tuple is a member load and the list of members to copy the load to
		/// </summary>
		public readonly List<Tuple<MemberLoad, List<Member>>> MemberCopySets;

		/// <summary>
		/// Each tuple is a plate load and the list of plates to copy the load to
		/// </summary>
		public readonly List<Tuple<PlateLoad, List<Plate>>> PlateCopySets;

		/// <summary>
		/// Each tuple is an area load and the list of areas to copy the load to.
		/// </summary>
		public readonly List<Tuple<AreaLoad, List<Area>>> AreaCopySets;

		public LoadToObjectCopier()
		{
			NodeCopySets = new List<Tuple<NodeLoad, List<Node>>>();
			MemberCopySets = new List<Tuple<MemberLoad, List<Member>>>();
			PlateCopySets = new List<Tuple<PlateLoad, List<Plate>>>();
			AreaCopySets = new List<Tuple<AreaLoad, List<Area>>>();
			AreaSideCopySets = new List<Tuple<AreaSideLoad, List<AreaSide>>>();
		}

		/// <summary>
		/// Each tuple is an area side load and the list of area sides to copy the load to.
		/// </summary>
		public readonly List<Tuple<AreaSideLoad, List<AreaSide>>> AreaSideCopySets;
	}
}
