using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Management.ViewModels.Model
{
    /// <summary>
    /// The view model of a member between two ends (a beam or a line support): its ends, whose
    /// templates say where an end is moved, and the member it wraps.
    /// </summary>
    public interface IUIMember
    {
        UILocation Location1 { get; }
        UILocation Location2 { get; }
        Member WrappedMember { get; }
    }
}
