/*
 * A line that is also a vector: it adds start and end points to IVector3D's components and length.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface ILine3D : IVector3D
    {
        IPoint3D StartPoint { get; }
        IPoint3D EndPoint { get; }
    }
}
