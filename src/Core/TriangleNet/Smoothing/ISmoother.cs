namespace IXRARIX.Core.TriangleNet.Smoothing
{
    /// <summary>
    /// Defines a smoothing algorithm.
    /// </summary>
    public interface ISmoother
    {
        /// <summary>
        /// Smooth the given mesh.
        /// </summary>
        void Smooth();
    }
}
