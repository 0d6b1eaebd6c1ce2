using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// A boundary made of model vertices.
    /// </summary>
    public interface IVertexBoundary : IEnumerable<Vertex>
    {
        bool CanHaveSides { get; }

        IPolygon3D OutsideBoundary { get; }
    }
}
