/*
 * Settable points. The 2D form hides X and Y with setters, and the 3D form also hides Z. Each
 * Clone returns its own mutable interface type, not IPoint3D.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface IMutablePoint2D : IPoint3D
    {
        new double X { get; set; }
        new double Y { get; set; }
        IMutablePoint2D Clone();
    }

    public interface IMutablePoint3D : IPoint3D
    {
        new double X { get; set; }
        new double Y { get; set; }
        new double Z { get; set; }
        IMutablePoint3D Clone();
    }
}
