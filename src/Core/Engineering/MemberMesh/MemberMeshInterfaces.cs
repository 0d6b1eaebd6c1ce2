using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.MemberMesh
{
	/// <summary>
	/// A node as the member mesher sees it.
	/// </summary>
	public interface INode : IPoint3D, IBoundsProvider, IID
	{
	}

	/// <summary>
	/// A member as the member mesher sees it: a line between two nodes that may be split where
	/// other members, nodes or plates cross it.
	/// </summary>
	public interface IMember : ILine3D, IBoundsProvider, IID
	{
		string Name { get; }
		/// <summary>
		/// Only members that connect crossings are split or split others.
		/// </summary>
		bool ConnectCrossings { get; }
		INode Node1 { get; }
		INode Node2 { get; }
	}

	/// <summary>
	/// A plate as the member mesher sees it: members crossing it are split there.
	/// </summary>
	public interface IPlate : IPolygon3D, IBoundsProvider, IID
	{
	}
}
