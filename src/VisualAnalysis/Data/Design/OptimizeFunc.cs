using System.Collections.Generic;
using IXRARIX.Design.Members;
using MemberModel = IXRARIX.Design.Members.Model;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    /// <summary>
    /// Checks candidate sections for the members of a design group and returns the results.
    /// </summary>
    internal delegate IReadOnlyList<OptimizationResult> OptimizeFunc(IEnumerable<MemberModel.DesignMember> members,
                                                                     DesignParameters parameters,
                                                                     ISectionSearchParameters options);
}
