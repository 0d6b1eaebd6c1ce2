using System;

namespace IXRARIX.Design.Members.KFactors
{
    public partial class KModel
    {
        /// <summary>
        /// Builds the K-factor node for a node of the data model.
        /// </summary>
        public delegate KNode NodeBuilder<in TNode>(TNode node);

        /// <summary>
        /// Builds the K-factor member for a member of the data model; the lookup gives the K-factor
        /// node for a node ID.
        /// </summary>
        public delegate KMember MemberBuilder<in TMember>(TMember member, Func<int, KNode> nodes);
    }
}
