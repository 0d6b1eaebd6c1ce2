using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.ConcreteBending.Data.Meshing;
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
        IEnumerable<StickeyNote> Notes { get; }
        MeshData Mesh { get; }
        Point3D Size { get; }
        bool IsDesignDone { get; }
        bool CanAnalyze { get; }
        bool CanExportToVA { get; }
        TaskInfo MeshingInfo { get; }
        IEventTaskProgress Progress { get; }
        IEnumerable<IStabilityItem> Stability { get; }
        IEnumerable<BaseData> SelectedItems { get; }
        IEnumerable<Load> SelectedLoads { get; }
        IEnumerable<StructureObject> SelectedModelObjects { get; }
        IEnumerable<StructureObject> AllSelectableModelObjects { get; }
        Area NextAreaTemplate { get; }
        Member NextBeamTemplate { get; }
        Member NextLineSupportTemplate { get; }
        string NextCaseName<T>() where T : BaseData;
        IReadOnlyList<NamedPoint> GetNamedPoints();
        ResultCase FindCase(Result result);
        bool HasBoundaryAt(double x, double y);
        Area BoundaryAt(double x, double y);
        IEnumerable<Area> BoundariesAt(double x, double y);
        void UpdateColumnLines();

        TaskInfo StabilityInfo { get; }
        TaskInfo LoadGenerationInfo { get; }
        TaskInfo AnalysisInfo { get; }
        TaskInfo DesignInfo { get; }

        bool IsModelFreeFromProblems(List<string> listOfMessages, List<string> warningMessages);
    }
}
