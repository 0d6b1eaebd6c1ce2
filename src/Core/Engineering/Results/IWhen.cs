/*
 * Tag attached to a result through SetWhen or INodeResult.When; implementers supply only ToString.
 */
namespace IXRARIX.Core.Engineering.Results
{
    public interface IWhen
    {
        string ToString();
    }
}
