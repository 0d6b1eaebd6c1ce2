using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// K factor model of a given "level" of the structure.
    /// </summary>
    public partial class KModel
    {
        private readonly bool mUseDAM;
        private readonly ImmutableDictionary<int, int> mMap;
        private readonly ImmutableArray<KMember> mMembers;

        /// <summary>
        /// Builds a K-Factor model for Direct Analysis Method, where K is always exactly 1
        /// </summary>
        public static KModel BuildForDirectAnalysisMethod()
        {
            // No members are stored; CalcK returns 1 before the member map is ever used.
            return new KModel(useDAM: true, members: ImmutableArray<KMember>.Empty);
        }

        /// <summary>
        /// Builds a K-Factor model
        /// </summary>
        /// <typeparam name="TNode">The type of the nodes</typeparam>
        /// <typeparam name="TMember">The type of the members</typeparam>
        /// <param name="dataNodes">Nodes to build and include in the model</param>
        /// <param name="nodeBuilder">Function which builds a KNode from a data model node</param>
        /// <param name="dataMembers">Members to build and include in the model</param>
        /// <param name="memberBuilder">Function whick builds a KMember from a data model member</param>
        /// <returns>A K-Factor model for the inputs</returns>
        public static KModel Build<TNode, TMember>(IEnumerable<TNode> dataNodes, NodeBuilder<TNode> nodeBuilder,
            IEnumerable<TMember> dataMembers, MemberBuilder<TMember> memberBuilder)
            where TNode : IID
            where TMember : IID
        {
            // Duplicate node IDs throw here, and a member that refers to an unknown node ID throws
            // from the lookup.
            var nodes = dataNodes.ToDictionary(n => n.ID, n => nodeBuilder(n));
            var members = dataMembers.Select(m => memberBuilder(m, i => nodes[i])).ToImmutableArray();
            return new KModel(useDAM: false, members:members);
        }

        private KModel(bool useDAM, ImmutableArray<KMember> members)
        {
            mUseDAM = useDAM;
            mMembers = members;
            // Maps member ID to array index; duplicate member IDs throw.
            mMap = Enumerable.Range(0, mMembers.Length).ToImmutableDictionary(i => mMembers[i].ID, i => i);
        }

        /// <summary>
        /// K Factors for the given member
        /// </summary>
        /// <param name="memberID">The id of the member</param>
        /// <param name="Ky">The parameters for Ky</param>
        /// <param name="Kz">The parameters for Kz</param>
        /// <returns>The pair of K factors for this member.</returns>
        public KPair K(int memberID, KParameters Ky, KParameters Kz)
        {
            // Ky is the weak-axis (isWeak true) case and Kz the strong-axis case.
            return new KPair(K(memberID, Ky, true), Ky.IsSideSway, K(memberID, Kz, false), Kz.IsSideSway,
                KCalculator.Ktorsion);
        }

        private double CalcK(int memberID, bool isWeak, bool isSway)
        {
            // Every member in the model is scanned, so this costs time proportional to the model
            // size on each call.
            return mUseDAM ? 1.0 : KCalculator.Calculate(mMembers[mMap[memberID]], isWeak, isSway, mMembers);
        }

        private double K(int memberID, KParameters parameters, bool isWeak)
        {
            // An override wins over both DAM and calculation, and its value is used exactly as
            // given.
            var kOverride = parameters.Override;
            if (kOverride != null)
            {
                return kOverride.Value;
            }
            return CalcK(memberID, isWeak, parameters.IsSideSway);
        }

    }
}
