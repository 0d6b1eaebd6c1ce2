/*
 * Holds an ordered list of beams: either one given member, or the currently selected beams
 * arranged end to end as an open chain. A second list of flags, kept the same length, records for
 * each member whether the chain runs through it from Node2 to Node1. The selection constructor
 * wraps beams in RMember lines oriented by that flag and asks ChainUtilities.GetOpenChain to order
 * them. Name, the end nodes, Length and the axis check all read these two lists.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.ConcreteBending.Filters
{
    /// <summary>
    /// Collection of member objects.  Includes chain-finding to depict a collection of members as a single list.
    /// </summary>
    public class MemberList
    {
        /// <summary>
        /// memberList and isReversed are parallel: isReversed[i] tells whether memberList[i] is
        /// walked from Node2 to Node1 in the chain.
        /// </summary>
        private List<Member> memberList;
        private List<bool> isReversed;

        /// <summary>
        /// Construct a single member list.
        /// </summary>
        public MemberList(Member m)
            : base()
        {
            memberList = new List<Member>();
            isReversed = new List<bool>();
            memberList.Add(m);
            isReversed.Add(false);
        }

        /// <summary>
        /// Construct MemberList as chain of selected members.
        /// </summary>
        public MemberList()
        {
            memberList = new List<Member>();
            isReversed = new List<bool>();

            // With no selected beams both lists stay empty, so Name returns "", Node1 and Node2
            // return null and Length is 0.
            var selected = CB.Controller.Project.Beams.Where(m => m.IsSelected).ToList();
            if (selected.Any())
            {
                // Trying both directions for each of n beams gives 2^n combinations (3 beams give
                // 8, 7 beams give 128). So the full search is used only up to 7 beams, and 8 or
                // more are chained in their stored direction only.
                var chain = (selected.Count > 7) ? GetChain(selected) : GetReversedChain(selected);
                // When no open chain can be formed, only the first selected beam is kept,
                // unflipped.
                if (chain != null)
                    foreach (var m in chain)
                    {
                        memberList.Add(m.Member);
                        isReversed.Add(m.Reversed);
                    }
                else
                {
                    memberList.Add(selected[0]);
                    isReversed.Add(false);
                }
            }
        }

        private class RMember : ILine3D, IVector3D
        {
            private readonly Member _member;
            private readonly bool _reversed;
            private ImmutableLine mLine;

            public Member Member { get { return _member; } }
            public bool Reversed { get { return _reversed; } }

            public RMember(Member m, bool reversed)
            {
                _member = m;
                _reversed = reversed;
                // A reversed wrapper swaps the end points so chain matching sees the beam running
                // from Node2 to Node1.
                mLine = reversed ? new ImmutableLine(m.Node2, m.Node1) : new ImmutableLine(m.Node1, m.Node2);
            }

            public IPoint3D StartPoint => mLine.StartPoint;

            public IPoint3D EndPoint => mLine.EndPoint;

            public double X => mLine.X;

            public double Y => mLine.Y;

            public double Z => mLine.Z;

            public double W => 0;

            public double Length => mLine.Length;
        }

        private static IEnumerable<RMember> GetChain(IEnumerable<Member> selected)
        {
            return ChainUtilities.GetOpenChain(selected.Select(c => new RMember(c, false)));
        }

        private static IEnumerable<RMember> GetReversedChain(IEnumerable<Member> selected)
        {
            // Each beam offers a forward and a reversed wrapper. CartesianProduct yields every
            // choice of one wrapper per beam, and the first combination that GetOpenChain turns
            // into a chain is returned. The result is null if no combination works.
            return selected.Select(member => new[] { new RMember(member, false), new RMember(member, true) }.Enumerate())
                           .CartesianProduct()
                           .Select(members => ChainUtilities.GetOpenChain(members))
                           .Where(chain => chain != null)
                           .FirstOrDefault();
        }

        /// <summary>
        /// All the Members in the list.
        /// </summary>
        public IReadOnlyList<Member> Members { get { return memberList; } }

        /// <summary>
        /// The Name of the Member.
        /// </summary>
        public string Name
        {
            // single member: use actual name
            // multiple members: use A...Z
            get
            {
                if (Members.Count == 1)
                    return Members.First().Name;
                else if (Members.Count > 1)
                    return Members.First().Name + "..." + Members.Last().Name;
                return "";
            }
        }

        public Node Node1
        {
            get
            {
                var m = memberList.FirstOrDefault();
                // The chain starts at the first member's Node1, or at its Node2 when that member
                // is flipped.
                return (m != null) ? ((isReversed.First()) ? m.Node2 : m.Node1) : null;
            }
        }

        public Node Node2
        {
            get
            {
                var m = memberList.LastOrDefault();
                // The chain ends at the last member's Node2, or at its Node1 when that member is
                // flipped.
                return (m != null) ? ((isReversed.Last()) ? m.Node1 : m.Node2) : null;
            }
        }

        public double Length
        {
            get { return memberList.Sum(m => m.Length); }
        }

        public bool IsReversed(Member m)
        {
            // Members are matched by Name, not by reference. A member not in the list gives index
            // -1, so the result is false.
            int i = memberList.FindIndex(mm => (mm.Name == m.Name));
            return (0 <= i && i < isReversed.Count) && isReversed[i];
        }

        public bool HasConsistentLocalAxes
        {
            get
            {
                if (memberList.Count > 1)
                {
                    // verify that the local axes of all members are consistent
                    for (int i = 1; i < memberList.Count; i++)
                    {
                        // Every member's local Y and Z axes are compared with the first member's,
                        // and both dot products must equal 1 under DoubleUtility.Equals. Lists of
                        // zero or one member count as consistent.
                        if (!DoubleUtility.Equals(memberList[0].LocalY.Dot(memberList[i].LocalY), 1) ||
                            !DoubleUtility.Equals(memberList[0].LocalZ.Dot(memberList[i].LocalZ), 1))
                            return false;
                    }
                }
                return true;
            }
        }
    }
}
