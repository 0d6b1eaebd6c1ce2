/*
 * Read-only results at one named node: each NodeResults quantity has a value and an IWhen tag, and
 * the node's undisplaced location is also kept.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
    public interface INodeResult
    {
        string NodeName { get; }
        IPoint3D UndisplacedLocation { get; }
        double this[NodeResults result] { get; }
        IWhen When(NodeResults result);
    }

    public enum NodeResults
    {
        DX, DY, DZ, RX, RY, RZ, //Dis
        FX, FY, FZ, MX, MY, MZ,
    }
}
