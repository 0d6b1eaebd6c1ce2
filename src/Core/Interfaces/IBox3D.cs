/*
 * A box given by a minimum point and a maximum point, and a provider that exposes such bounds.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface IBoundsProvider
    {
        IBox3D Bounds { get; }
    }

    public interface IBox3D
    {
        IPoint3D MinimumPoint { get; }
        IPoint3D MaximumPoint { get; }
    }
}
