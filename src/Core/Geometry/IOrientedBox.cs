/*
 * A box with a center, extents and three sizes, which may be rotated. Its orientation is given
 * both as one angle triple and as separate X, Y and Z angles. Includes tests whether a point is
 * inside it.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{

    public interface IOrientedBox
    {
        bool Includes(IPoint3D point);
        double Width { get; }
        double Height { get; }
        double Depth { get; }
        IPoint3D Center { get; }
        IPoint3D Extents { get; }
        bool IsRotated { get; }
        IPoint3D OrientationAngles { get; }
        double RotationAngleX { get; }
        double RotationAngleY { get; }
        double RotationAngleZ { get; }
    }
}
