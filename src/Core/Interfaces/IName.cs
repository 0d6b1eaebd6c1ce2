/*
 * Anything that exposes a readable name string.
 */
namespace IXRARIX.Core.Interfaces
{
    public interface IName
    {
        string Name { get; }
    }
}
