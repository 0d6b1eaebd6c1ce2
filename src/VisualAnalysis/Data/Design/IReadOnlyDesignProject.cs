/*
 * Gives read-only access to the design side of a project. Lookups take a model or design object
 * and return the group or mesh that holds it. Flags tell whether any members, plates or
 * connections are still ungrouped and whether member or plate checks exist. The contract also
 * exposes the group, mesh and design-object collections, and proposes and validates names for new
 * groups and meshes.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Design.Connections;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    /// <summary>
    /// Provides a read only interface for the client design project.
    /// </summary>
    public interface IReadOnlyDesignProject
    {
        /// <summary>
        /// FindGroup is overloaded on its argument type: a model member and a design member each
        /// resolve to a DesignGroup, while a Connection resolves to a ConnectionGroup.
        /// </summary>
        DesignGroup   FindGroup(Member member);
        DesignGroup   FindGroup(DesignMember member);
        DesignMesh    FindMesh(DesignPlate p);
        ConnectionGroup FindGroup(Connection c);

        // Query
        bool HaveUngroupedMembers { get; }
        bool HaveUngroupedPlates { get; }
        bool HaveUngroupedConnections { get; }

        // IO.
        IReadOnlyList<DesignGroup>            DesignGroups     { get; }
        IReadOnlyList<DesignMesh>             DesignMeshes     { get; }
        IEnumerable<ConnectionGroup>         ConnectionGroups { get; }
        IEnumerable<DesignMember>             DesignMembers    { get; }
        IEnumerable<DesignPlate>              DesignPlates     { get; }
        IEnumerable<Connection>              Connections      { get; }
        bool HaveMemberChecks { get; }
        bool HavePlateChecks { get; }
        IEnumerable<BaseData> AllSelectableObjects { get; }
        /// <summary>
        /// Each Next...Name method proposes a name for a new member group, plate mesh or connection
        /// group, and its paired Validate... method gives a bool for a given name.
        /// </summary>
        string NextMemberGroupName();
        bool ValidateMemberGroupName(string name);
        string NextPlateMeshName();
        bool ValidatePlateMeshName(string name);
        string NextConnectionGroupName();
        bool ValidateConnectionGroupName(string Name);
    }
}
