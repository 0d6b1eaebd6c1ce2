using System.Collections.Generic;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Tools
{
    /// <summary>
    /// The Voronoi cell of one mesh vertex: its corners in order around the generator.
    /// </summary>
    public class VoronoiRegion
    {
        private readonly List<Point> mVertices = new List<Point>();

        public VoronoiRegion(Point generator)
        {
            Generator = generator;
        }

        public Point Generator { get; }

        public List<Point> Vertices
        {
            get { return mVertices; }
        }

        /// <summary>
        /// False where the cell runs out past the mesh boundary.
        /// </summary>
        public bool Bounded { get; set; }
    }
}
