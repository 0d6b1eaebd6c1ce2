using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using IXRARIX.Design.Model;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Defines the Visual Analysis extensions to the ITextReport interface.
    /// </summary>
    public interface IVATextReport : ITextReport
    {
        /// <summary>
        /// Gets the project representation.
        /// </summary>
        IReadOnlyVAProject Project { get; }

        /// <summary>
        /// Gets the report tables generated from the model
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<IReportTable> GetGeneratedReportTables();

        // The externally visible tables.

        /// <summary>
        /// Gets the ordered list of all nodes (from the nodal ID).
        /// </summary>
        IEnumerable<Node> AllNodes { get; }

        /// <summary>
        /// Gets the unordered list of all visible springs.
        /// </summary>
        IEnumerable<Spring> Springs { get; }

        /// <summary>
        /// Gets the unordered list of all visible members.
        /// </summary>
        IEnumerable<Member> Members { get; }

        /// <summary>
        /// Gets the ordered list of all plates from the ID.
        /// </summary>
        IEnumerable<Plate> AllPlates { get; }

        /// <summary>
        /// Gets the unordered list of all visible cables.
        /// </summary>
        IEnumerable<Cable> Cables { get; }

        /// <summary>
        /// Gets the unordered list of all areas.
        /// </summary>
        IEnumerable<Area> Areas { get; }

        /// <summary>
        /// Gets the unordered list of all area sides.
        /// </summary>
        IEnumerable<AreaSide> AreaSides { get; }

        /// <summary>
        /// Gets the unordered list of all foundations.
        /// </summary>
        IEnumerable<Foundation> Foundations { get; }

        /// <summary>
        /// Gets the unordered list of area loads for a load case.
        /// </summary>
        /// <param name="lc">The load case to get the unordered area loads</param>
        /// <returns></returns>
        IEnumerable<AreaLoad> AreaLoads(LoadCase lc);

        /// <summary>
        /// Gets the unordered list of area side loads for a load case.
        /// </summary>
        /// <param name="lc">The load case to get the unordered area side loads</param>
        /// <returns></returns>
        IEnumerable<AreaSideLoad> AreaSideLoads(LoadCase lc);

        /// <summary>
        /// Gets the unordered list of member loads for a load case.
        /// </summary>
        /// <param name="lc">The load case to get the unordered member loads</param>
        /// <returns></returns>
        IEnumerable<MemberLoad> MemberLoads(LoadCase lc);

        /// <summary>
        /// Gets the unordered list of plate loads for a load case.
        /// </summary>
        /// <param name="lc">The load case to get the unordered plate loads</param>
        /// <returns></returns>
        IEnumerable<PlateLoad> PlateLoads(LoadCase lc);

        /// <summary>
        /// Gets the unordered list of node loads for a load case.
        /// </summary>
        /// <param name="lc">The load case to get the unordered node loads</param>
        /// <returns></returns>
        IEnumerable<NodeLoad> NodeLoads(LoadCase lc);

        /// <summary>
        /// Gets the materials used in the report.
        /// </summary>
        IEnumerable<Material> Materials { get; }

        /// <summary>
        /// Gets the member sections used in the report.
        /// </summary>
        IEnumerable<MemberSection> UsedMemberSections { get; }

        /// <summary>
        /// Gets the service cases in the report.
        /// </summary>
        IEnumerable<ServiceCase> ServiceCases { get; }

        /// <summary>
        /// Gets the loaded cases in the report.
        /// </summary>
        IEnumerable<LoadCase> LoadedCases { get; }

        /// <summary>
        /// Gets the moving load cases in the report.
        /// </summary>
        IEnumerable<MovingLoadCase> MovingLoadCases { get; }

        /// <summary>
        /// Gets the factored combinations in the report.
        /// </summary>
        IEnumerable<FactoredCombination> FactoredCombinations { get; }

        /// <summary>
        /// Gets the custom combinations in the report.
        /// </summary>
        IEnumerable<FactoredCombination> CustomCombinations { get; }

        /// <summary>
        /// Gets the result cases in the report.
        /// </summary>
        IEnumerable<ResultCase> ResultCases { get; }

        /// <summary>
        /// Gets the result cases that have real results.
        /// </summary>
        IEnumerable<ResultCase> ResultCasesWithRealResults { get; }

        /// <summary>
        /// Gets the design groups in the report.
        /// </summary>
        IEnumerable<DesignGroup> DesignGroups { get; }

        /// <summary>
        /// Gets the design meshes in the report.
        /// </summary>
        IEnumerable<DesignMesh> DesignMeshes { get; }

        /// <summary>
        /// Gets the connection groups in the report.
        /// </summary>
        IEnumerable<ConnectionGroup> ConnectionGroups { get; }

        /// <summary>
        /// Gets the filter for the design members to include.
        /// </summary>
        /// <returns></returns>
        Func<DesignMember, bool> IncludeMemberFunc();

        /// <summary>
        /// Gets the filter for the design plates to include.
        /// </summary>
        /// <returns></returns>
        Func<DesignPlate, bool> IncludePlateFunc();

        /// <summary>
        /// Gets the filter for the design cases to include.
        /// </summary>
        /// <returns></returns>
        Func<DemandParent, bool> DesignCaseFilter();

        /// <summary>
        /// Gets the IDs of the nodes in the structural connections
        /// </summary>
        IEnumerable<Vertex> Vertices { get; }

        // Member Mesh Results
        /// <summary>
        /// Gets the IDs of members that have sections but have not been associated to a load
        /// </summary>         
        IEnumerable<MemberMeshResult.MemberMeshItem> MemberMeshResults { get; }
        /// <summary>
        /// Gets if there are any selected filter options.
        /// </summary>
        bool HasFilters { get; }

        /// <summary>
        /// Returns the identifier for the specified Result.
        /// </summary>
        /// <param name="result">The Result for which the identifier is required.</param>
        /// <returns>The ResultCase identifier.</returns>
        string GetResultCaseID(Result result);

        /// <summary>
        /// Returns the identifier for the specified ResultCase.
        /// </summary>
        /// <param name="rc">The ResultCase for which the identifier is required.</param>
        /// <returns>The ResultCase identifier.</returns>
        string GetResultCaseID(ResultCase rc);
    }
}
