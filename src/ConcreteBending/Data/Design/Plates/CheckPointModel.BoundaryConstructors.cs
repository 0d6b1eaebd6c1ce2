using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    partial class CheckPointLoadPoint
    {
        /// <summary>
        /// The flexure zone is the load point's own outline; the shear zone reaches the effective
        /// depth d beyond it.
        /// </summary>
        public CheckPointLoadPoint(LoadPoint loadPoint, double d)
            : base(loadPoint.OutlineWithOffset(0), loadPoint.OutlineWithOffset(d))
        {
            mLoadPoint = loadPoint;
        }
    }

    partial class CheckPointSupport
    {
        /// <summary>
        /// The flexure zone is the support's own outline; the shear zone reaches the effective
        /// depth d beyond it.
        /// </summary>
        public CheckPointSupport(PointSupport pile, double d)
            : base(pile.OutlineWithOffset(0), pile.OutlineWithOffset(d))
        {
            mPile = pile;
        }
    }

    partial class CheckPointMember
    {
        /// <summary>
        /// One zone for flexure and shear: the member's footprint, as wide as the member.
        /// </summary>
        public CheckPointMember(Member member)
            : base(CreateRectangle(member, member.Width))
        {
        }
    }
}
