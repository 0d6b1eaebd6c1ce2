using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using IXRARIX.ConcreteBending.Data.Analysis;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Loads.Manager;
using IXRARIX.ConcreteBending.Data.LoadGeneration;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using IXRARIX.Data.TwoD;
using IXRARIX.Data.UI;
using IXRARIX.VisualAnalysis.Data.Analysis;
using IXRARIX.FEA;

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
        ColumnLines ColumnLines { get; }
        bool UseOneLayer { get; }

        TaskInfo AnalysisInfo { get; }
        TaskInfo DesignInfo { get; }

        bool IsModelFreeFromProblems(List<string> listOfMessages, List<string> warningMessages);
    }
}
