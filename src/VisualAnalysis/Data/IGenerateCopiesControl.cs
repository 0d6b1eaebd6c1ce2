/*
 * Abstracts the user side of generating copies: it collects copy settings for given model objects
 * and loads, reports an empty selection, exposes the active load case and lets the user pick from
 * a list.
 */
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data
{
    public interface IGenerateCopiesControl
    {
        void ReportNothingToCopy();
        CopyInformation CollectCopyInformation(IEnumerable<StructureObject> model, IEnumerable<Load> loads, bool loadsToOtherObjects);
        LoadCase ActiveLoadCase { get; }
        bool UserSelect(IReadOnlyList<object> fullList, List<string> selectionList, string listName);
    }
}
