using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.IO
{
    /// <summary>
    /// Reads geometry data from a file.
    /// </summary>
    public interface IGeometryFormat
    {
        /// <summary>
        /// Reads the contents of a file.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns>Input geometry.</returns>
        InputGeometry Read(string filename);
    }
}
