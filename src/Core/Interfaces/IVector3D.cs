/*
 * Vector components with a length; ILine3D builds on this.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface IVector3D
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        double Length { get; }
    }
}
