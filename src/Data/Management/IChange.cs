/*
 * Result of a change: a settable error message, an error flag and a warning.
 */
namespace IXRARIX.Data.Management
{
    public interface IChange
    {
        string ErrorMsg { get; set; }
        bool HasError { get; }
        string Warning { get; }
    }
}
