using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Defines an interface for a collection of client project data.
    /// </summary>
    public interface IProjectData
    {
        /// <summary>
        /// Gets the current project model.
        /// </summary>
        IReadonlyModel Model { get; }

        /// <summary>
        /// Gets the project load manager.
        /// </summary>
        IReadonlyLoadManager LoadManager { get; }

        /// <summary>
        /// Gets the project design object.
        /// </summary>
        IReadOnlyDesignProject Design { get; }

        /// <summary>
        /// Gets the project criteria.
        /// </summary>
        VACriteria Criteria { get; }

        /// <summary>
        /// Gets the collection of sticky note objects in the project.
        /// </summary>
        IEnumerable<StickeyNote> Notes { get; }
    }
}
