/*
 * Gathers what a design pass reads into one object: model nodes and members, the member mesh, live
 * load reductions, analysis result cases, the AISC direct flag, design groups, design meshes, and
 * cached member and plate checks. The constructor takes a fixed snapshot of most sequences. Each
 * property only returns its field, so reading the same property again gives the same list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Contracts;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    [Pure]
    internal class DesignInput
    {
        private readonly IReadOnlyList<Node> mNodes;
        private readonly IReadOnlyList<Member> mMembers;
        private readonly MemberMeshResult mMemberMesh;
        private readonly IReadOnlyList<double> mLiveLoadReductions;
        private readonly IReadOnlyList<ResultCase> mAnalysisResults;
        private readonly bool mUsedAISCDirect;
        private readonly IReadOnlyList<DesignGroup> mDesignGroups;
        private readonly IReadOnlyList<DesignMesh> mDesignMeshes;
        private readonly IReadOnlyList<MemberCheckInfo> mMemberCache;
        private readonly IReadOnlyList<PlateCheckInfo> mPlateCache;

        public DesignInput(IEnumerable<Node> nodes, IEnumerable<Member> members, MemberMeshResult memberMesh,
            IEnumerable<double> liveLoadReductions, IEnumerable<ResultCase> analysisResults,
            bool isAISCDirect, IEnumerable<DesignGroup> groups, IEnumerable<DesignMesh> meshes,
            IReadOnlyList<MemberCheckInfo> memberCache, IReadOnlyList<PlateCheckInfo> plateCache)
        {
            // ToImmutableArray enumerates each sequence once into a fixed array, so later adds or
            // removes in the caller's collections do not show here. The elements, such as
            // DesignGroup instances, are still shared references and can change.
            mNodes = nodes.ToImmutableArray();
            mMembers = members.ToImmutableArray();
            // The mesh result is stored as the given reference, not copied.
            mMemberMesh = memberMesh;
            mLiveLoadReductions = liveLoadReductions.ToImmutableArray();
            mAnalysisResults = analysisResults.ToImmutableArray();
            mUsedAISCDirect = isAISCDirect;
            mDesignGroups = groups.ToImmutableArray();
            mDesignMeshes = meshes.ToImmutableArray();
            // Both caches are kept as the given list objects rather than snapshotted, so they are
            // the same lists the caller holds.
            mMemberCache = memberCache;
            mPlateCache = plateCache;
        }

        public IReadOnlyList<Node> Nodes => mNodes;

        public IReadOnlyList<Member> Members => mMembers;

        public MemberMeshResult MemberMeshResults => mMemberMesh;

        public IReadOnlyList<double> LiveLoadReductions => mLiveLoadReductions;

        public IReadOnlyList<ResultCase> AnalysisResults => mAnalysisResults;

        public bool UsedAISCDirect => mUsedAISCDirect;

        public IReadOnlyList<DesignGroup> DesignGroups => mDesignGroups;

        public IReadOnlyList<DesignMesh> DesignMeshes => mDesignMeshes;

        public IReadOnlyList<MemberCheckInfo> MemberCache => mMemberCache;

        public IReadOnlyList<PlateCheckInfo> PlateCache => mPlateCache;
    }
}
