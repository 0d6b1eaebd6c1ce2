/*
 * Splits one structural member into finite-element members, one per segment between consecutive
 * nodes. Segment ends come from the caller's node factory at the member ends, the requested
 * intermediate ratios and the end-zone boundaries, or at taper transitions for tapered members.
 * Each segment keeps the member's name, material, offsets and stiffness factors. End releases and
 * semi-rigid springs stay only on the segment ends that touch the original member ends. Segments
 * inside an end zone get a stiffness multiplier.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Node = IXRARIX.FEA.Model.Node;
using Member = IXRARIX.FEA.Model.Member;

namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Maps a <see cref="Structure.Member"/> to a <see cref="Member"/>
	/// </summary>
    internal class MemberFEAMapper
    {
        private readonly Structure.Member mMember;
        private readonly Func<IPoint3D, Node> mGetNode;
        private readonly ImmutableArray<double> mIntermediateNodes;
        private readonly Material mMaterial;
        private readonly MemberShape mSection;
        private readonly double mOffsetY, mOffsetZ;
        /// <summary>
        /// Cached once so that GetReleases and GetSemiRigid can tell a segment touching an original
        /// member end from an interior one.
        /// </summary>
        private readonly Node mN1, mN2; // nodes from the member
        private readonly SemiRigidSet mSemiRigid;
        private readonly OneWayAction mAction;
        #region Public

		/// <summary>
		/// Maps <param name="member"/> to finite-element members
		/// </summary>
		/// <param name="getNode">Finite-element node factory</param>
		/// <param name="beamTopAtNodes">Place beam tops at the nodes</param>
		/// <param name="ignoreNonLinear">Ignore non-linear springs and one-way action</param>
		/// <param name="ignoreManualBeamOffsets">Ignore manual offsets for beams</param>
		/// <param name="offsetsAddStiffness">Whether the offsets elongate the FEMember</param>
		/// <param name="verticalDirection">The direction being treated as vertical/positive-sense</param>
		/// <param name="intermediateNodes">Additional nodes to include along the length of the member</param>
		/// <returns>A finite-element member</returns>
		/// <exception cref="IXRARIXException">If the member cannot be mapped successfully or is invalid</exception>
		public static IEnumerable<Member> Map(
            Structure.Member member, 
            Func<IPoint3D, Node> getNode,
            bool ignoreNonLinear,
            bool beamTopAtNodes,
            bool ignoreManualBeamOffsets,
            bool offsetsAddStiffness,
            Cartesian verticalDirection,
            IEnumerable<double> intermediateNodes)
        {
            var mapper = new MemberFEAMapper(member, 
                getNode, 
                ignoreNonLinear,
                beamTopAtNodes,
                ignoreManualBeamOffsets,
                offsetsAddStiffness, 
                verticalDirection, 
                intermediateNodes);
			return mapper.ToFEA();
		}

        #endregion
        #region Implementation

        private MemberFEAMapper(Structure.Member member, 
            Func<IPoint3D, Node> getNode,
            bool ignoreNonLinear,
            bool beamTopAtNodes, 
            bool ignoreManualBeamOffsets, 
            bool offsetsAddStiffness,
            Cartesian verticalDirection,
            IEnumerable<double> intermediateNodes)
        {
            mMember = member;
            mGetNode = getNode;
            // Sorted, de-duplicated ratios that already include any end-zone boundaries, so those
            // boundaries become segment ends.
            mIntermediateNodes = WithEndZoneRatios(intermediateNodes, member);
            mMaterial = MaterialFEAMapper.Map(member.Material, member.Weightless);
            mSection = mMember.Section.ToFEA();
            // Offsets stay zero unless offsetsAddStiffness is set, in which case the member
            // computes them from the beam-top and manual-offset options.
            mOffsetY = mOffsetZ = 0;
            if (offsetsAddStiffness)
            {
                mMember.GetCenterlineOffsets(
                    beamTopAtNodes, 
                    ignoreManualBeamOffsets, 
                    verticalDirection, 
                    out mOffsetY, out mOffsetZ);
            }
            mN1 = mGetNode(mMember.Node1);
            mN2 = mGetNode(mMember.Node2);
            mSemiRigid = GetSemiRigid(member, ignoreNonLinear);
            // Ignoring non-linear behaviour also drops one-way action (for example tension-only)
            // and uses Normal.
            mAction = ignoreNonLinear ? OneWayAction.Normal : mMember.Action;
        }

        private IEnumerable<Member> ToFEA()
        {
            
            // IsValid returns null when the member is valid and a reason string otherwise; that
            // reason is put into the exception text.
            var invalid = mMember.IsValid();
            if (invalid != null) throw new IXRARIXException(mMember.Name + " failed to map to FEA: " + invalid);
            if (mMember.IsTapered)
            {
                return Taper();
            }
            else
            {
                return BuildMembers(mIntermediateNodes, Build);
            }
        }

        private List<Member> BuildMembers(IEnumerable<double> fractions, Func<Node, Node, Member> build)
        {
            var nodes = GetNodes(fractions);
            // Pairs each node with the next one, so n distinct nodes give n-1 members; a lone node
            // would give none.
            return nodes.Zip(nodes.Skip(1), (i, j) => build(i, j)).ToList();
        }

        private List<Node> GetNodes(IEnumerable<double> fractions)
        {
            // Ratios of 0 or 1 and anything outside that range are dropped, because the end nodes
            // are always added explicitly. Distinct then removes repeats, for example when the
            // factory returns an existing node for a coincident point, so no zero-length segment
            // is made.
            return
            (
                /*NodeStart*/ MoreLinq.cons(mN1,
                /*Others   */ fractions.Where(d => 0 < d && d < 1).Select(d => GetNode(mMember.PointAtRatio(d))))
                /*NodeEnd  */ .Append(mN2)
            )
            .Distinct()
            .ToList();
        }

        private Member Build(Node n1, Node n2)
        {
            // A rigid-link section builds a member without material, section or stiffness factors.
            if (mMember.Section.Source == IXRARIX.Data.Shapes.ShapeSource.RigidLink)
            {
                return new Member(NextName(), n1, n2, GetReleases(n1, n2), mAction, mMember.Transformation);
            }
            else
            {
                return Build(n1, n2, mSection);
            }
        }

        private Member Build(Node n1, Node n2, MemberShape section)
        {
            return new Member(
                /*name      */ NextName(), 
                /*node1     */ n1, 
                /*node2     */ n2, 
                /*material  */ mMaterial, 
                /*section   */ section,
                /*release   */ GetReleases(n1, n2), 
                /*action    */ mAction,
                /*beta      */ mMember.Beta,
                /*beamOffset*/ mOffsetY, mOffsetZ, 
                /*e         */ mMember.StiffnessFactor(MemberStiffness.Axial),
                /*g         */ mMember.StiffnessFactor(MemberStiffness.Torsion),
                /*iy        */ mMember.StiffnessFactor(MemberStiffness.WeakBending),
                /*iz        */ mMember.StiffnessFactor(MemberStiffness.StrongBending),
                /*stiffMult */ EndZoneFactor(n1, n2),
                /*isSemiRigid*/GetSemiRigid(n1, n2), 
                /*transform */ mMember.Transformation);
        }

        /// <summary>
        /// Every segment gets the parent member's name, so all segments of one member share it.
        /// </summary>
        private string NextName()
        {
            return mMember.Name;
        }

        private List<Member> Taper()
        {
            // One Split entry is dequeued per segment in chain order, so Split must give at least
            // as many entries as there are segments between the transition fractions; Dequeue
            // throws on an empty queue.
            var tapers = new Queue<Taper>(mMember.TaperData.Split());
            return BuildMembers(mMember.TaperData.TransitionFractions, (n1, n2) => TaperMember(n1, n2, tapers.Dequeue()));
        }

        private Member TaperMember(Node n1, Node n2, Taper taper)
        {
            // A null taper means the segment is prismatic; its section is looked up by distance
            // from Node1 to the segment start.
            if (taper != null)
            {
                return Build(n1, n2, taper);
            }
            else
            {
                var section = mSection;
                // This is a distance from the member's first node, not a ratio.
                var interp = mMember.Node1.DistanceTo(n1);
                if (!mMember.TaperData.IsBaseSection(interp))
                {
                    section = mMember.TaperData.Shape(interp);
                }
                return Build(n1, n2, section);
            }
        }

        private Member Build(Node n1, Node n2, Taper taper)
        {
            return new Member(NextName(), n1, n2, mMaterial, taper, GetReleases(n1, n2), 
                mAction, mMember.Beta, mOffsetY, mOffsetZ, 
                GetSemiRigid(n1, n2), mMember.Transformation);
        }

        private Node GetNode(IPoint3D point)
        {
            return mGetNode.Invoke(point);
        }

        private EndReleases GetReleases(Node n1, Node n2)
        {
            // A segment spanning the whole member keeps all its releases. A first segment keeps
            // the end-1 releases and passes every end-2 degree of freedom through Fix1, because
            // that end joins the next segment. A last segment does the same for end 1. Interior
            // segments get no releases.
            if (n1 == mN1 && n2 == mN2) 
            {
                return mMember.Releases;  
            }
            else if (n1 == mN1)
            {
                return mMember.Releases
                    .Fix1(EndReleases.Dx2)
                    .Fix1(EndReleases.Dy2)
                    .Fix1(EndReleases.Dz2)
                    .Fix1(EndReleases.Rx2)
                    .Fix1(EndReleases.Ry2)
                    .Fix1(EndReleases.Rz2);
            }
            else if (n2 == mN2)
            {
                return mMember.Releases
                    .Fix1(EndReleases.Dx1)
                    .Fix1(EndReleases.Dy1)
                    .Fix1(EndReleases.Dz1)
                    .Fix1(EndReleases.Rx1)
                    .Fix1(EndReleases.Ry1)
                    .Fix1(EndReleases.Rz1);
            }
            else
            {
                return EndReleases.None;
            }
        }

        static ImmutableArray<double> WithEndZoneRatios(IEnumerable<double> others, Structure.Member member)
        {
            var combined = others.ToList();
            // Example: Length 10, EndZoneWidth1 1 and EndZoneWidth2 2 add ratios 0.1 and 0.8.
            if (member.EndZone1 != EndZoneType.None && member.EndZoneWidth1 > 0)
            {
                combined.Add(member.EndZoneWidth1 / member.Length);
            }
            if (member.EndZone2 != EndZoneType.None && member.EndZoneWidth2 > 0)
            {
                combined.Add((member.Length - member.EndZoneWidth2) / member.Length);
            }
            // Repeated ratios are merged with the mesher's comparer and the rest sorted, so
            // GetNodes walks from Node1 to Node2.
            return combined.Distinct(IXRARIX.Core.Engineering.MemberMesh.MemberMesher.COMPARER)
                .OrderBy(d => d)
                .ToImmutableArray();
        }

        

        /// <summary>
        /// A segment counts as inside zone 1 when its far end lies within EndZoneWidth1 of Node1,
        /// with 0.01 tolerance. It counts as inside zone 2 when its near end lies within
        /// EndZoneWidth2 of Node2. Example: length 10, widths 1 and 2, segments 0–1, 1–8, 8–10:
        /// only the first and last get the zone factor, and the middle one gets 1.
        /// </summary>
        private double EndZoneFactor(IPoint3D start, IPoint3D end)
        {
            var infinity = EndZoneFactor(mMember.EndZone1, mMember.EndZonePercent1);
            var distToEnd = mMember.EndZoneWidth1 - mMember.Node1.DistanceTo(end);
            // A factor of 1 means no zone, so the zone-2 check still runs even if the segment lies
            // within width 1.
            if (!DoubleUtility.Equals(infinity, 1) && distToEnd > -0.01)
            {
                return infinity;
            }
            else
            {
                distToEnd = mMember.EndZoneWidth2 - mMember.Node2.DistanceTo(start);
                infinity = EndZoneFactor(mMember.EndZone2, mMember.EndZonePercent2);
                if (!DoubleUtility.Equals(infinity, 1) && distToEnd > -0.01)
                {
                    return infinity;
                }
                return 1;
            }
        }

        static double EndZoneFactor(EndZoneType type, double percent)
        {
            switch (type)
            {
                case EndZoneType.None:
                    return 1;
                case EndZoneType.Rigid:
                    return 1000; // relative allowance for potential intermediate nodes
                case EndZoneType.Flexible:
                    // Example: a flexible zone at 50 percent gives a multiplier of 0.5.
                    return percent / 100;
                default:
                    throw new IXRARIXException("Add a new EndZoneType?");
            }
        }

        /// <summary>
        /// Mirrors GetReleases. The internal end of a first or last segment has its RY and RZ
        /// springs cleared (index 1 is end 2, index 0 is end 1). Interior segments carry no
        /// springs.
        /// </summary>
        private SemiRigidSet GetSemiRigid(Node n1, Node n2)
        {
            if (n1 == mN1 && n2 == mN2)
            {
                return mSemiRigid;
            }
            else if (n1 == mN1)
            {
                return mSemiRigid
                    .With(1, GlobalDOF.RY, null)
                    .With(1, GlobalDOF.RZ, null);
            }
            else if (n2 == mN2)
            {
                return mSemiRigid
                    .With(0, GlobalDOF.RY, null)
                    .With(0, GlobalDOF.RZ, null);
            }
            return SemiRigidSet.None;
        }

        static SemiRigidSet GetSemiRigid(Structure.Member member, bool ignoreNonLinear)
        {
            var semiRigid = member.SemiRigidEnds; // to FEA
            if (ignoreNonLinear) // null out all non-linear spring stiffnesses
            {
                // Each end/DOF location is read and written back; With returns the updated set,
                // hence the reassignment.
                foreach (var semiRigidStiffness in SemiRigidSet.Locations())
                {
                    var spring = semiRigid.Get(semiRigidStiffness.End, semiRigidStiffness.DOF);
                    if (spring != null && spring.Type != SemiRigid.Constant)
                    {
                        spring = null;
                    }
                    semiRigid = semiRigid.With(semiRigidStiffness.End, semiRigidStiffness.DOF, spring);
                }
            }
            return semiRigid;
        }

        #endregion
    }

}
