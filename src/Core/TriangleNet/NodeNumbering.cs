namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// Specifies the numbering scheme for elements or vertices of a mesh.
    /// </summary>
    public enum NodeNumbering
    {
        /// <summary>
        /// Do not number.
        /// </summary>
        None,
        /// <summary>
        /// Linear numbering.
        /// </summary>
        Linear,
        /// <summary>
        /// Cuthill and Mckee optimized numbering.
        /// </summary>
        CuthillMcKee,
    }
}
