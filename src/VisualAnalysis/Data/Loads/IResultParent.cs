using IXRARIX.Core.Interfaces;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// A case that can own results. Clone gives a copy that can be edited on its own. IsValid
    /// returns an error message, or null or an empty string when the case is valid.
    /// </summary>
    public interface IResultParent : IID
    {
        string Name { get; }
        string TypeName { get; }
        string Information { get; }            // This is for the user interface so that
                                               // the description of the current results can
                                               // be improved.  (e.g. modal participation factors)
        bool IncludeInAnalysis { get; set; }   // This is only valid for the envelope parent
        IResultParent Clone();
        string IsValid();

        // Clients should not touch this location.  The method will do nothing if the a valid project is not assigned.
        void PrivateProjectAssignment(IBaseData data);
    }
}
