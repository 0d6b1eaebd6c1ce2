/*
 * Integer identifier; IReadReference finds objects by it and requires it on its generic types.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface IID
    {
        int ID { get; }
    }
}
