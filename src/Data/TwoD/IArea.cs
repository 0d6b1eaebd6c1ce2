/*
 * A planar area bounded by a 3D polygon, with selection, validation and vertex-use queries.
 */
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.TwoD
{
	public interface IArea
	{
		bool IsSelected { get; }

		IPolygon3D OutsideBoundary { get; }

		void PrivateProjectModifyBoundary(IReadOnlyList<IVertex> list);

		string IsValid();

		bool UsesVertex(IVertex v);
	}
}
