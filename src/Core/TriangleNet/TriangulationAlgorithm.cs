namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// The different triangulation algorithms provided by this library.
    /// </summary>
    public enum TriangulationAlgorithm
    {
        /// <summary>
        /// Dwyer's algorithm.
        /// </summary>
        Dwyer,

        /// <summary>
        /// Incremental Delaunay algorithm.
        /// </summary>
        /// <remarks>
        /// This is the standard algorithm, used also by the original Triangle.
        /// </remarks>
        Incremental,

        /// <summary>
        /// Sweepline Delaunay algorithm.
        /// </summary>
        SweepLine,
    }
}
