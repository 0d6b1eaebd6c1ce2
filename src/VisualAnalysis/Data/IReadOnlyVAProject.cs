using System;
using System.Collections.Generic;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Pipeline;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Pipeline;
using IXRARIX.VisualAnalysis.Data.Meshing;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Provides a read only interface for a collection of client project data.
    /// </summary>
    public interface IReadOnlyVAProject : IProjectData
    {
        /// <summary>
        /// Gets all selectable objects from Model, Design, and Load
        /// </summary>
        IEnumerable<BaseData> AllSelectableObjects { get; }

        /// <summary>
        /// Gets all selecetable objects from Model, Design, Loads, and Results.
        /// </summary>
        IEnumerable<BaseData> AllSelectableResultObjects { get; }

        /// <summary>
        /// Gets the meshing details for the model.
        /// </summary>
        MeshData Mesh { get; }

        /// <summary>
        /// Gets results from member meshing.
        /// </summary>
        MemberMeshResult MemberMeshResults { get; }

        /// <summary>
        /// Gets results from checking the model.
        /// </summary>
        ModelCheckInformation ModelCheck { get; }

        /// <summary>
        /// Gets results from checking for over stressing.
        /// </summary>
        ResultCheckInformation ResultCheck { get; }

        /// <summary>
        /// Gets a collection of results from the last analysis.
        /// </summary>
        IReadOnlyList<ResultCase> Results { get; }

        /// <summary>
        /// Gets the object that controls the pipeline interations and status.
        /// </summary>
        IPipelineProgress Progress { get; }

        /// <summary>
        /// Gets the first state of the pipeline for meshing.
        /// </summary>
        TaskInfo MeshingInfo { get; }

        /// <summary>
        /// Gets the second state of the pipeline for member meshing.
        /// </summary>
        TaskInfo MemberMeshInfo { get; }

        /// <summary>
        /// Gets the third state of the pipeline for load generation.
        /// </summary>
        TaskInfo LoadGenerationInfo { get; }

        /// <summary>
        /// Gets the fourth state of the pipeline for analysis.
        /// </summary>
        AnalysisTaskInfo AnalysisInfo { get; }

        /// <summary>
        /// Gets the fifth state of the pipeline for model checking.
        /// </summary>
        TaskInfo CheckModelInfo { get; }

        /// <summary>
        /// Gets the sixth state of the pipeline for result checking.
        /// </summary>
        TaskInfo CheckResultsInfo { get; }

        /// <summary>
        /// Gets the seventh state of the pipeline for design grouping members.
        /// </summary>
        TaskInfo AGMembersInfo { get; }

        /// <summary>
        /// Gets the eighth state of the pipeline for design grouping connections.
        /// </summary>
        TaskInfo AGConnectionInfo { get; }

        /// <summary>
        /// Gets the nineth state of the pipeline for design grouping plates.
        /// </summary>
        TaskInfo AGPlatesInfo { get; }

        /// <summary>
        /// Gets the tenth and final pipeline state for running the design.
        /// </summary>
        TaskInfo DesignInfo { get; }

        /// <summary>
        /// Gets if the project can export data to the client.
        /// </summary>
        bool CanExportToLegacy { get; }
    }
}
