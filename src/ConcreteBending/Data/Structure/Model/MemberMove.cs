/*
 * Records a requested change to one member: which end moves, chosen by the start flag, and the
 * point that end moves to. The target point is stored through ToImmutable, and all three values
 * are fixed after construction.
 */
namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    using IXRARIX.Core.Utility;
    using IXRARIX.Core.Interfaces;

    /// <summary>
    /// Describes things to change on a member.
    /// </summary>
    public class MemberMove
    {
        private readonly Member mMember;

        private readonly bool mIsStart;

        private readonly IPoint3D mTo;
        public Member Member
        {
            get
            {
                return mMember;
            }
        }

        public bool Start
        {
            get
            {
                return mIsStart;
            }
        }

        public IPoint3D To
        {
            get
            {
                return mTo;
            }
        }

        public MemberMove(Member m, bool isStart, IPoint3D to)
        {
            mMember = m;
            mIsStart = isStart;
            mTo = to.ToImmutable();
        }
    }
}
