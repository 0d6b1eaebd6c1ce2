/*
 * Writable member results, indexed by a quantity and an integer location, plus the enums that name
 * the quantities: six displacements, six forces and eleven stresses. Each indexer comes with a
 * SetWhen overload that takes the same enum type and location and attaches an IWhen tag.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
    public interface IMutableMemberResult : IMemberResult
    {
        /// <summary>
        /// The location is an integer key whose valid range is decided by the implementing class.
        /// The same location is also used by the matching SetWhen.
        /// </summary>
        double this[MemberDisplacement type, int location] { get; set; }
        void SetWhen(MemberDisplacement type, int location, IWhen when);
        double this[MemberForce type, int location] { get; set; }
        void SetWhen(MemberForce type, int location, IWhen when);
        double this[MemberStress type, int location] { get; set; }
        void SetWhen(MemberStress type, int location, IWhen when);
    }

    public enum MemberDisplacement
    {
        Dx, Dy, Dz, GlobalDX, GlobalDY, GlobalDZ
    }

    public enum MemberForce
    {
        Fx, Vy, Vz, Mx, My, Mz
    }

    public enum MemberStress
    {
        Fa, Fbpz, Fbmz, Fbpy, Fbmy, Fcpzpy, Fcpzmy, Fcmzpy, Fcmzmy, Fcmax, Fcmin
    }
}
