/*
 * A point that also carries mesh refinement and an offset outline polygon.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.TwoD
{
	public interface IRefine : IPoint3D
	{
		MeshRefinement Refinement { get; }

		Polygon3D OutlineWithOffset(double x);
	}
}
