using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// The dialog side of generating copies and copying loads: it collects how to copy, and lets
    /// the user pick from lists.
    /// </summary>
    public interface IGenerateCopiesControl
    {
        void ReportNothingToCopy();
        CopyInformation CollectCopyInformation(IEnumerable<StructureObject> model, IEnumerable<Load> loads, bool loadsToOtherObjects);
        LoadCase ActiveLoadCase { get; }
        bool UserSelect(IReadOnlyList<object> fullList, List<string> selectionList, string listName);
    }
}
