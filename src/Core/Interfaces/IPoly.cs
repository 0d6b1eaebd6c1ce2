using System.Collections.Generic;

namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// Polygon-like shape that exposes only its corner points, as a read-only list.
    /// </summary>
    public interface IPoly
    {
        IReadOnlyList<IPoint3D> CornerPoints { get; }
    }
}
