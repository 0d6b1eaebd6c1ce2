using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// Provides a read only view of the project's load cases, combinations and loads, for the
    /// pipeline stages that run beside the user's edits.
    /// </summary>
    public interface IReadonlyLoadManager
    {
        IReadOnlyList<ServiceCase> ServiceCases { get; }
        IEnumerable<FactoredCombination> FactoredCombinations { get; }
        IEnumerable<Load> AllLoads { get; }
        IEnumerable<string> Problems();
        IEnumerable<string> BuildingCodeNames { get; }
        bool IsCodeEnabled(string codeName);
    }
}
