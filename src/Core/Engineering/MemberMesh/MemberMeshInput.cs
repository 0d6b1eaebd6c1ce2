using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.MemberMesh
{
	/// <summary>
	/// What the member mesher works on: the nodes, members and plates of a model and the distance
	/// within which points count as one.
	/// </summary>
	public class MemberMeshInput
	{
		public MemberMeshInput(IEnumerable<INode> nodes, IEnumerable<IMember> members, IEnumerable<IPlate> plates, double nodalTolerance)
		{
			Debugging.AssertObject(nodes, "nodes sent to MemberMeshInput");
			Debugging.AssertObject(members, "members sent to MemberMeshInput");
			Debugging.AssertObject(plates, "plates sent to MemberMeshInput");
			Nodes = nodes.ToList();
			Members = members.ToList();
			Plates = plates.ToList();
			NodalTolerance = nodalTolerance;
		}

		public IReadOnlyList<INode> Nodes { get; }
		public IReadOnlyList<IMember> Members { get; }
		public IReadOnlyList<IPlate> Plates { get; }
		public double NodalTolerance { get; }
	}
}
