using System.Collections.Generic;
using IXRARIX.Data;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data.Loads
{
	/// <summary>
	/// Defines an action to take when a load gets copied to objects. Each set pairs a load
	/// with the list of objects it is copied to.
	/// </summary>
	public class LoadToObjectCopier : LoadCopier
	{
		#region Fields

		/// <summary>
		/// Each tuple pairs one source load with the objects it is copied to. The lists start empty
		/// and are readonly, so only their contents change.
		/// </summary>
		public readonly List<System.Tuple<PointLoad, List<LoadPoint>>> LoadPointCopySets;
		public readonly List<System.Tuple<MemberLoad, List<Member>>> MemberCopySets;
        public readonly List<System.Tuple<AreaLoad, List<Area>>> AreaCopySets;

		#endregion Fields

		public LoadToObjectCopier()
		{
			LoadPointCopySets = new List<System.Tuple<PointLoad, List<LoadPoint>>>();
			MemberCopySets = new List<System.Tuple<MemberLoad, List<Member>>>();
            AreaCopySets = new List<System.Tuple<AreaLoad, List<Area>>>();
		}
	}
}
