namespace IXRARIX.Core.TriangleNet.IO
{
    /// <summary>
    /// Reads and writes meshes from and to files.
    /// </summary>
    public interface IMeshFormat
    {
        /// <summary>
        /// Import and Write are meant to round trip a mesh through one file format.
        /// </summary>
        Mesh Import(string filename);
        void Write(Mesh mesh, string filename);
    }
}
