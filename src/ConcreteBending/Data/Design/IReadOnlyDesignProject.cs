using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Design.Beams;

namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    /// Provides a read only view of the project's design data and results.
    /// </summary>
    public interface IReadOnlyDesignProject
    {
        IEnumerable<DesignPlate> DesignPlates { get; }
        IEnumerable<DesignMember> DesignMembers { get; }
        IEnumerable<DesignPunchingGroup> DesignPunchingGroups { get; }
        IEnumerable<DesignPoint> DesignPoints { get; }
        bool HavePlateChecks { get; }
        bool HaveMemberChecks { get; }
    }
}
