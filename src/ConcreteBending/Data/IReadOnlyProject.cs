using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Pipeline;
using IXRARIX.Data;
using IXRARIX.Data.UI;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// Provides a read only view of the project, for reports and views.
    /// </summary>
    public interface IReadOnlyProject
    {
        Criteria Criteria { get; }
        IReadonlyModel Model { get; }
        IReadonlyLoadManager LoadManager { get; }
        IReadOnlyDesignProject Design { get; }

        IReadOnlyList<Area> Areas { get; }
        IReadOnlyList<Vertex> Vertices { get; }
        IReadOnlyList<Member> Beams { get; }
        IReadOnlyList<Member> LineSupports { get; }
        IReadOnlyList<PointSupport> PointSupports { get; }
        IReadOnlyList<LoadPoint> LoadPoints { get; }
        IReadOnlyList<ServiceCase> ServiceCases { get; }
        IReadOnlyList<ResultCase> Results { get; }
        IEnumerable<Load> Loads { get; }
        IEnumerable<BaseData> AllSelectableObjects { get; }
        ColumnLines ColumnLines { get; }
        bool UseOneLayer { get; }

        TaskInfo AnalysisInfo { get; }
        TaskInfo DesignInfo { get; }

        bool IsModelFreeFromProblems(List<string> listOfMessages, List<string> warningMessages);
    }
}
