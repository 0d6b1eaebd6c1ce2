/*
 * An area embedded in a mesh area. It is itself a polygon and has its own material and thickness.
 * Unlike IMeshArea's, its element area limit is nullable, and CopyAndMove shifts it only in X and
 * Y.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
    public interface ISubMeshArea : IPolygon3D
    {
        IPolygon3D Boundary { get; }
        int OwnerID { get; }
        string Name { get; }
        IMeshMaterial Material { get; }
        double Thickness { get; }
        double? MeshElementMaximumArea { get; }
        bool UseQuads { get; }

        ISubMeshArea Clone();
        ISubMeshArea CopyAndMove(double dx, double dy);
    }
}
