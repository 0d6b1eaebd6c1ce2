using System.Collections.Generic;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Tools
{
    /// <summary>
    /// An interface for a Voronoi diagram implementation.
    /// </summary>
    public interface IVoronoi
    {
        /// <summary>
        /// Gets the set of Voronoi points.
        /// </summary>
        Point[] Points { get; }

        /// <summary>
        /// Gets a list of Voronoi regions.
        /// </summary>
        List<VoronoiRegion> Regions { get; }
    }
}
