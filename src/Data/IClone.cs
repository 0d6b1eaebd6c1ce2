/*
 * Generic clone contract that returns the copy typed as T.
 */
namespace IXRARIX.Data
{
    public interface IClone<T>
    {
        T Clone();
    }
}
