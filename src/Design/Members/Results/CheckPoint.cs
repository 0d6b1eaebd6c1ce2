/*
 * Identifies one place on a member's demand results where checks are made by pairing a
 * MemberDemands with a DemandLocation, and gives check points value equality so they can be used
 * as keys or set members. Two points are equal when both their result and their location match.
 * The hash uses only the result's Parent, so points at different locations on one member land in
 * the same hash bucket. CompareCheckPoints passes the == operator to collections that take an
 * IEqualityComparer.
 */
using System.Collections.Generic;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Model;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Results
{
    /// <summary>A location on a member's demand results where checks are made</summary> 
    public class CheckPoint : ICheckPoint
    {
        private readonly MemberDemands m_MemberResult;
        private readonly DemandLocation m_Location;

        /// <summary></summary> 
        public CheckPoint(MemberDemands memberResult, DemandLocation location)
        {
            Debugging.AssertObject(memberResult, "memberResult sent to " + nameof(CheckPoint));
            Debugging.AssertObject(location, "location sent to " + nameof(CheckPoint));

            m_MemberResult = memberResult;

            // A null Index passes. Otherwise it must lie in 0..Locations-1, so with 5 locations
            // only indices 0 to 4 are accepted.
            Debugging.AssertCondition(location.Index == null || (location.Index >= 0 && location.Index < memberResult.Locations),
                "Index out of range in " + nameof(CheckPoint));

            // The offset may equal MemberLength, so both member ends are valid positions.
            Debugging.AssertCondition(location.Offset >= 0 && location.Offset <= memberResult.MemberLength,
                "offset out of range in " + nameof(CheckPoint));

            m_Location = location;
        }

        /// <summary></summary> 
        public DemandParent Parent => Result.Parent;

        /// <summary></summary> 
        public MemberDemands Result => m_MemberResult;

        /// <summary></summary> 
        public DemandLocation Location => m_Location;

        /// <summary></summary> 
        public override int GetHashCode() => Parent.GetHashCode(); // Just the result; don't include the "case". Offsets are doubles and messy.

        /// <summary></summary> 
        public override bool Equals(object obj) => Equals(obj as CheckPoint);

        /// <summary></summary> 
        public bool Equals(CheckPoint other) =>
            (object)other != null && Result == other.Result && Location == other.Location;

        /// <summary></summary> 
        public static bool operator ==(CheckPoint a, CheckPoint b)
        {
            // Casting b to object makes this a reference comparison rather than a recursive call
            // to this operator, and it returns true when both are null. The casts in the next test
            // work the same way.
            if (a == (object)b)
                return true;
            else if ((object)a == null || (object)b == null)
                return false;
            else
                return a.Equals(b);
        }

        /// <summary></summary> 
        public static bool operator !=(CheckPoint a, CheckPoint b) => !(a == b);
    }

    /// <summary>Equality comparer for check points</summary> 
    public class CompareCheckPoints : IEqualityComparer<CheckPoint>
    {
        /// <summary>
        /// There is one shared instance, and the private constructor keeps callers from creating
        /// others.
        /// </summary>
        private static readonly CompareCheckPoints s_Instance = new CompareCheckPoints();
        /// <summary></summary> 
        public static CompareCheckPoints Instance => s_Instance;

        /// <summary></summary> 
        private CompareCheckPoints() { }

        /// <summary></summary> 
        public bool Equals(CheckPoint x, CheckPoint y) => x == y;

        /// <summary></summary> 
        public int GetHashCode(CheckPoint obj) => obj == null ? 0 : obj.GetHashCode();
    }
}
