using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Plate
{
	/// <summary>
	/// A plate element: three or four corners (CornerPoints, in node order) and a thickness.
	/// </summary>
	public interface IPlate : IPoly
	{
		string Name { get; }
		double Thickness { get; }
		double Area { get; }
		IPoint3D Centroid { get; }
		IVector3D Normal { get; }
	}

	/// <summary>
	/// Where on a plate a result is given: at one of its nodes or at its centroid.
	/// </summary>
	public enum PlanarLocation
	{
		Node1, Node2, Node3, Node4, Centroid
	}

}
