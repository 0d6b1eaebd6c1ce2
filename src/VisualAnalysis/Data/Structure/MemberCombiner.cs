/*
 * Checks whether a list of structural members can be merged into one straight member, and
 * describes the merged member that would result. MemberCombiner's constructor validates the input
 * first; that step builds an ordered open chain of lines. It then finds the two outer chain nodes
 * and the input members touching them, and its properties read end releases, semi-rigid
 * connections and end zones from the outer ends of those two members. Its MakeLoad overloads
 * re-express existing member loads and interior node loads as loads on a target member, positioned
 * by distance from the chain start. MemberExtender holds property-grid settings for extending
 * members and checks them against a model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Engineering;
using IXRARIX.VisualAnalysis.Data.Loads;
using Reflection = IXRARIX.Core.Utility.Reflection;
using Units = IXRARIX.Core.Units;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class MemberCombiner
    {
        #region Fields

        /// <summary>
        /// Ordered open chain of lines built by the private IsValid; it stays null when validation
        /// fails, and every end-related value depends on it.
        /// </summary>
        private List<ILine3D> mChain;
        /// <summary>
        /// Outer ends of the chain: the start of its first line and the end of its last line.
        /// </summary>
        private IPoint3D mStartNode, mEndNode;
        /// <summary>
        /// Copies, made with the Member copy constructor, of the input members whose nodes lie on
        /// the chain's outer ends.
        /// </summary>
        private Member mStartMember, mEndMember;
        /// <summary>
        /// Null when the members can be combined, otherwise a message giving the first rule that
        /// failed.
        /// </summary>
        private string mValid;
        private string mStartNodeID;
        private string mEndNodeID;
        /// <summary>
        /// Node names from all input members, each kept once, in the order first met.
        /// </summary>
        private List<string> mNodeIDs;
        /// <summary>
        /// Member names in input order, added without a duplicate check.
        /// </summary>
        private List<string> mMemberIDs;
        #endregion

        #region Constructor(s)
        public MemberCombiner(List<Member> members)
        {
            // IsValid must run first because it assigns mChain as a side effect; the block below
            // is skipped when the chain could not be built.
            mValid = IsValid(members);
            if (mChain != null)
            {
                mStartNode = mChain[0].StartPoint;
                mEndNode = mChain[mChain.Count() - 1].EndPoint;
                mNodeIDs = new List<string>();
                mMemberIDs = new List<string>();
                // Terminal members are matched by position within tolerance, not by name; if more
                // than one member touches a chain end, the later one in the list overwrites the
                // earlier match.
                foreach (Member m in members)
                {
                    // Node1 is tested before Node2, so the stored node name is that of whichever
                    // end sits on the chain end.
                    if (DoubleUtility.IsZero(m.Node1.DistanceTo(mStartNode)))
                    {
                        mStartMember = new Member(m);
                        mStartNodeID = m.Node1.Name;
                    }
                    else if (DoubleUtility.IsZero(m.Node2.DistanceTo(mStartNode)))
                    {
                        mStartMember = new Member(m);
                        mStartNodeID = m.Node2.Name;
                    }
                    if (DoubleUtility.IsZero(m.Node1.DistanceTo(mEndNode)))
                    {
                        mEndMember = new Member(m);
                        mEndNodeID = m.Node1.Name;
                    }
                    else if (DoubleUtility.IsZero(m.Node2.DistanceTo(mEndNode)))
                    {
                        mEndMember = new Member(m);
                        mEndNodeID = m.Node2.Name;
                    }
                    // Removes repeats of shared interior nodes; for example, members n1-n2 and
                    // n2-n3 give n1, n2, n3.
                    if (!mNodeIDs.Contains(m.Node1.Name))
                    {
                        mNodeIDs.Add(m.Node1.Name);
                    }
                    if (!mNodeIDs.Contains(m.Node2.Name))
                    {
                        mNodeIDs.Add(m.Node2.Name);
                    }
                    mMemberIDs.Add(m.Name);
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Counts chain lines, and returns 0 rather than failing when validation left mChain null.
        /// </summary>
        public int MemberCount
        {
            get
            {
                 if (mChain == null)
                {
                    return 0;
                }
                return mChain.Count;
            }
        }
        /// <summary>
        /// Null when validation failed.
        /// </summary>
        public IEnumerable<ILine3D> Members
        {
            get
            {
                return mChain;
            }
        }

        public IPoint3D StartNode
        {
            get
            {
                return mStartNode;
            }
        }

        public IPoint3D EndNode
        {
            get
            {
                return mEndNode;
            }
        }

        public string StartNodeID
        {
            get
            {
                return mStartNodeID;
            }
        }

        /// <summary>
        /// Null when validation failed, as are MemberIDs and the node names.
        /// </summary>
        public List<string> NodeIDs
        {
            get
            {
                return mNodeIDs;
            }
        }
        public string EndNodeID
        {
            get
            {
                return mEndNodeID;
            }
        }

        public Member StartMember
        {
            get
            {
                return mStartMember;
            }
        }

        public Member EndMember
        {
            get
            {
                return mEndMember;            
            }
        }

        public List<string> MemberIDs
        {
            get
            {
                return mMemberIDs;
            }
        }

        /// <summary>
        /// Copies the releases at the two outer ends of the chain onto a single member: flags from
        /// the start member's outer end become end-1 releases, and those from the end member's
        /// outer end become end-2 releases. Interior releases are ignored. If Node1 of the start
        /// member is not on StartNode, the Node2 flags are used; for example, a start member stored
        /// n2 to n1 maps ReleaseMz2 to Rz1.
        /// </summary>
        public EndReleases Releases
        {
            get
            {
                EndReleases r = EndReleases.None;

                // Tolerance is applied to the squared distance, so a coinciding node gives exactly
                // this test.
                if (DoubleUtility.IsZero(StartMember.Node1.DistanceSquaredTo(StartNode)))
                {
                    if (StartMember.ReleaseFx1)
                        r.Release(EndReleases.Dx1);
                    if (StartMember.ReleaseFy1)
                        r.Release(EndReleases.Dy1);
                    if (StartMember.ReleaseFz1)
                        r.Release(EndReleases.Dz1);
                    if (StartMember.ReleaseMx1)
                        r.Release(EndReleases.Rx1);
                    if (StartMember.ReleaseMy1)
                        r.Release(EndReleases.Ry1);
                    if (StartMember.ReleaseMz1)
                        r.Release(EndReleases.Rz1);
                }
                else
                {
                    if (StartMember.ReleaseFx2)
                        r.Release(EndReleases.Dx1);
                    if (StartMember.ReleaseFy2)
                        r.Release(EndReleases.Dy1);
                    if (StartMember.ReleaseFz2)
                        r.Release(EndReleases.Dz1);
                    if (StartMember.ReleaseMx2)
                        r.Release(EndReleases.Rx1);
                    if (StartMember.ReleaseMy2)
                        r.Release(EndReleases.Ry1);
                    if (StartMember.ReleaseMz2)
                        r.Release(EndReleases.Rz1);
                }

                // Same choice for the end member, checked against EndNode and written to the end-2
                // degrees of freedom.
                if (DoubleUtility.IsZero(EndMember.Node1.DistanceSquaredTo(EndNode)))
                {
                    if (EndMember.ReleaseFx1)
                        r.Release(EndReleases.Dx2);
                    if (EndMember.ReleaseFy1)
                        r.Release(EndReleases.Dy2);
                    if (EndMember.ReleaseFz1)
                        r.Release(EndReleases.Dz2);
                    if (EndMember.ReleaseMx1)
                        r.Release(EndReleases.Rx2);
                    if (EndMember.ReleaseMy1)
                        r.Release(EndReleases.Ry2);
                    if (EndMember.ReleaseMz1)
                        r.Release(EndReleases.Rz2);
                }
                else
                {
                    if (EndMember.ReleaseFx2)
                        r.Release(EndReleases.Dx2);
                    if (EndMember.ReleaseFy2)
                        r.Release(EndReleases.Dy2);
                    if (EndMember.ReleaseFz2)
                        r.Release(EndReleases.Dz2);
                    if (EndMember.ReleaseMx2)
                        r.Release(EndReleases.Rx2);
                    if (EndMember.ReleaseMy2)
                        r.Release(EndReleases.Ry2);
                    if (EndMember.ReleaseMz2)
                        r.Release(EndReleases.Rz2);
                }

                return r;
            }
        }

        /// <summary>
        /// Folds over every location reported by SemiRigidSet.Locations(), starting from None and
        /// adding the connection that the private overload finds for each end and degree of
        /// freedom.
        /// </summary>
        public SemiRigidSet GetSemiRigid()
        {
            return SemiRigidSet.Locations().Aggregate(SemiRigidSet.None, (semi, loc) => semi.With(loc.End, loc.DOF, GetSemiRigid(loc.End, loc.DOF)));
        }

        /// <summary>
        /// End 0 reads from the start member and any other value reads from the end member; i is
        /// that member's own end index (0 or 1), chosen as whichever end lies on the chain end.
        /// </summary>
        private SemiRigidConnection GetSemiRigid(int end, GlobalDOF dir)
        {
            int i;
            if(end == 0)
            {
                i = DoubleUtility.IsZero(StartMember.Node1.DistanceSquaredTo(StartNode)) ? 0 : 1;
                return StartMember.SemiRigidEnds.Get(i, dir);
            }
            i = DoubleUtility.IsZero(EndMember.Node1.DistanceSquaredTo(EndNode)) ? 0 : 1;
            return EndMember.SemiRigidEnds.Get(i, dir);
        }

        /// <summary>
        /// Each EndZone property below uses the same Node1 test: the end-1 values describe the
        /// start member's outer end, and the end-2 values describe the end member's outer end.
        /// </summary>
        public EndZoneType EndZone1
        {
            get
            {
                if (DoubleUtility.IsZero(StartMember.Node1.DistanceSquaredTo(StartNode)))
                    return StartMember.EndZone1;
                else
                    return StartMember.EndZone2;
            }
        }

        public double EndZonePercent1
        {
            get
            {
                if (DoubleUtility.IsZero(StartMember.Node1.DistanceSquaredTo(StartNode)))
                    return StartMember.EndZonePercent1;
                else
                    return StartMember.EndZonePercent2;
            }
        }

        public double EndZoneWidth1
        {
            get
            {
                if (DoubleUtility.IsZero(StartMember.Node1.DistanceSquaredTo(StartNode)))
                    return StartMember.EndZoneWidth1;
                else
                    return StartMember.EndZoneWidth2;
            }
        }

        public EndZoneType EndZone2
        {
            get
            {
                if (DoubleUtility.IsZero(EndMember.Node1.DistanceSquaredTo(EndNode)))
                    return EndMember.EndZone1;
                else
                    return EndMember.EndZone2;
            }
        }

        public double EndZonePercent2
        {
            get
            {
                if (DoubleUtility.IsZero(EndMember.Node1.DistanceSquaredTo(EndNode)))
                    return EndMember.EndZonePercent1;
                else
                    return EndMember.EndZonePercent2;
            }
        }

        public double EndZoneWidth2
        {
            get
            {
                if (DoubleUtility.IsZero(EndMember.Node1.DistanceSquaredTo(EndNode)))
                    return EndMember.EndZoneWidth1;
                else
                    return EndMember.EndZoneWidth2;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves a load from one original member onto the target member, with offsets measured from
        /// the chain's StartNode. offset1 and offset2 are the distances of the original member's
        /// nodes from that start. The sign is -1 when the original member points back toward the
        /// start, so its offsets shrink the distance. Example: Node1 at 20, Node2 at 10,
        /// StartOffset 3 gives startOffset = 20 - 3 = 17.
        /// </summary>
        public MemberLoad MakeLoad(MemberLoad load, Member member)
        {
            MemberLoad newLoad = new MemberLoad(load, member);

            double offset1 = load.Member.Node1.DistanceTo(StartNode);
            double offset2 = load.Member.Node2.DistanceTo(StartNode);
            double sign = 1;
            if (offset1 > offset2)
            {
                sign = -1;
            }
            double startOffset = offset1 + sign * load.StartOffset;
            double endOffset;
            // A point load has a single position, so its end offset matches its start offset.
            if (load.LoadType == MemberLoadType.SinglePoint)
                endOffset = startOffset;
            else
                endOffset = offset1 + sign * load.EndOffset;
            // A full-length load covers the original member's whole span, from offset1 to offset2,
            // in chain coordinates.
            if (load.IsFullLength && load.LoadType != MemberLoadType.SinglePoint)
            {
                startOffset = offset1;
                endOffset = offset2;
            }
            // Keeps start at or before end. Magnitudes are swapped too so that a varying load
            // keeps each value at the same place; temperature loads are left unswapped.
            if (endOffset < startOffset)
            {
                double temp = endOffset;
                endOffset = startOffset;
                startOffset = temp;
                if (load.LoadType != MemberLoadType.TempChange && load.LoadType != MemberLoadType.TempGradient)
                {
                    double tempMagnitude = newLoad.EndMagnitude;
                    newLoad.EndMagnitude = newLoad.StartMagnitude;
                    newLoad.StartMagnitude = tempMagnitude;
                }
            }
            // Cleared because the load now covers only part of the combined member; the
            // temperature cases set it back.
            newLoad.IsFullLength = false;
            switch (load.LoadType)
            {
                case MemberLoadType.SinglePoint:
                case MemberLoadType.Uniform:
                case MemberLoadType.Linear:
                case MemberLoadType.WindOnIce:
                case MemberLoadType.IceWeight:
                    newLoad.StartOffset = startOffset;
                    newLoad.EndOffset = endOffset;
                    break;
                // Temperature loads are spread over the whole combined length, the straight
                // distance between the chain ends.
                case MemberLoadType.TempChange:
                case MemberLoadType.TempGradient:
                    newLoad.StartOffset = 0;
                    newLoad.EndOffset = EndNode.DistanceTo(StartNode);
                    newLoad.IsFullLength = true;
                    break;
            }
            // For local-direction loads other than TempChange, the magnitudes are negated when the
            // original member's local axis points against the target's. For example, members whose
            // beta values are 180 apart have opposite LocalY vectors, so the dot product is
            // negative.
            if (load.LoadType != MemberLoadType.TempChange)
            {
                if (newLoad.Direction == MemberLoadDirection.MomentLocalY || newLoad.Direction == MemberLoadDirection.ShearLocalY)
                {
                    if (load.Member.LocalY.Dot(member.LocalY) < 0)
                    {
                        newLoad.StartMagnitude = -newLoad.StartMagnitude;
                        newLoad.EndMagnitude = -newLoad.EndMagnitude;
                    }
                }
                else if (newLoad.Direction == MemberLoadDirection.MomentLocalZ || newLoad.Direction == MemberLoadDirection.ShearLocalZ)
                {
                    if (load.Member.LocalZ.Dot(member.LocalZ) < 0)
                    {
                        newLoad.StartMagnitude = -newLoad.StartMagnitude;
                        newLoad.EndMagnitude = -newLoad.EndMagnitude;
                    }
                }
            }
            return newLoad;
        }

        /// <summary>
        /// Turns a node load at an interior chain node into a point load on the member. It returns
        /// null when the node coincides with either chain end, since such a load stays at an end of
        /// the combined member. A Direction value not listed in the switch keeps whatever the
        /// MemberLoad(member) constructor set.
        /// </summary>
        public MemberLoad MakeLoad(NodeLoad load, Member member)
        {
            if (DoubleUtility.IsZero(load.Node.DistanceSquaredTo(StartNode)) || DoubleUtility.IsZero(load.Node.DistanceSquaredTo(EndNode)))
                return null;
            MemberLoad newLoad = new MemberLoad(member);
            newLoad.LoadType = MemberLoadType.SinglePoint;
            switch (load.Direction)
            {
                case GlobalDOF.DX:
                    newLoad.Direction = MemberLoadDirection.ForceGlobalX;
                    break;
                case GlobalDOF.DY:
                    newLoad.Direction = MemberLoadDirection.ForceGlobalY;
                    break;
                case GlobalDOF.DZ:
                    newLoad.Direction = MemberLoadDirection.ForceGlobalZ;
                    break;
                case GlobalDOF.RX:
                    newLoad.Direction = MemberLoadDirection.MomentGlobalX;
                    break;
                case GlobalDOF.RY:
                    newLoad.Direction = MemberLoadDirection.MomentGlobalY;
                    break;
                case GlobalDOF.RZ:
                    newLoad.Direction = MemberLoadDirection.MomentGlobalZ;
                    break;
            }
            // Straight-line distance from the chain start; this serves as a position along the
            // member because validation requires the members to be aligned.
            newLoad.StartOffset = load.Node.DistanceTo(StartNode);
            newLoad.EndOffset = newLoad.StartOffset;
            newLoad.StartMagnitude = load.Magnitude;
            newLoad.EndMagnitude = load.Magnitude;
            return newLoad;
        }

        /// <summary>
        /// Returns the result stored at construction: null on success, otherwise the message.
        /// </summary>
        public string IsValid()
        {
            return mValid;
        }

        /// <summary>
        /// Applies the rules in order and returns the first failing message; mChain is reset first
        /// so a failure always leaves it null.
        /// </summary>
        private string IsValid(IEnumerable<Member> theList)
        {
            mChain = null;
            if (theList == null || theList.Count() < 2)
                return "Not enough members to combine";
            Member mFirst = theList.ElementAt(0);
            if (mFirst == null)
                return "Bad member in the list";

            // Every member is checked for taper, and every member other than the first is compared
            // with the first.
            foreach (Member m in theList)
            {
                if (m.IsTapered)
                {
                    return "Cannot combine tapered members";
                }
                if (!ReferenceEquals(mFirst, m))
                {
                    // The absolute value accepts members pointing either way; a dot product of
                    // 0.99 allows roughly 8 degrees of misalignment.
                    if (Math.Abs(mFirst.LocalX.Dot(m.LocalX)) < 0.99)
                        return "All members must be in the same direction";
                    // Different beta values are accepted only when they differ by pi and both
                    // sections are symmetric about both axes, since S1Minus equals S1Plus and
                    // S2Minus equals S2Plus.
                    if (!DoubleUtility.Equals(mFirst.Beta, m.Beta))
                    {
                        if (!DoubleUtility.Equals(Math.Abs(mFirst.Beta - m.Beta), Math.PI) ||
                            !DoubleUtility.Equals(mFirst.Section.BaseShape.S1Minus, mFirst.Section.BaseShape.S1Plus) ||
                            !DoubleUtility.Equals(mFirst.Section.BaseShape.S2Minus, mFirst.Section.BaseShape.S2Plus) ||
                            !DoubleUtility.Equals(m.Section.BaseShape.S1Minus, m.Section.BaseShape.S1Plus) ||
                            !DoubleUtility.Equals(m.Section.BaseShape.S2Minus, m.Section.BaseShape.S2Plus))
                            return "Rotated members must be double symmetric and rotated 180 apart";
                    }
                    if (!mFirst.Material.IsSameMaterial(m.Material))
                        return "Members must have the same material";
                    // Compares section instances by reference, so two equal but separate sections
                    // are rejected.
                    if (!ReferenceEquals(mFirst.Section, m.Section))
                        return "Members must have the same shape";
                }
            }

            List<ILine3D> memberLines = new List<ILine3D>();

            // lastVector is never updated, so every line is oriented to point the same way as the
            // first member, and opposite members are flipped from Node2 to Node1.
            IVector3D lastVector = theList.ElementAt(0).LocalX;
            foreach (Member member in theList)
            {
                if (lastVector.Dot(member.LocalX) > 0)
                {
                    memberLines.Add(new Line3D(member.Node1, member.Node2));
                }
                else
                {
                    memberLines.Add(new Line3D(member.Node2, member.Node1));
                }
            }
            // Orders the lines end to end; null means they do not form one open chain.
            mChain = ChainUtilities.GetOpenChain(memberLines);
            if (mChain == null)
                return "Not a valid chain";
            return null;
        }
        #endregion
    }
    /// <summary>
    /// Property-grid object holding the members to extend and the extension options, with
    /// validation against a model.
    /// </summary>
    public class MemberExtender : UIObject
    {
        #region Fields
        #region Enums
        public enum MemberExtenderMethod
        {
            Distance_Specified,
            To_First_Crossing,
            All_Crossings
        }
        #endregion
        /// <summary>
        /// Held by reference, so ClearMembers and AddMember change the caller's list.
        /// </summary>
        private List<Member> mMembers;

        private bool mExtendForward;
        private bool mExtendBackward;
        private double mExtendDistance;
        private MemberExtenderMethod mExtenderMethod;

        #region Static Fields
        /// <summary>
        /// Maps display text to enum values; EnumConverter returns it for the Method property.
        /// </summary>
        public static Dictionary<string, Enum> mExtendMethodMap =
            new Dictionary<string, Enum>()
            {
                {"By a distance", MemberExtenderMethod.Distance_Specified},
                {"To first crossing", MemberExtenderMethod.To_First_Crossing},
                {"Across all crossings", MemberExtenderMethod.All_Crossings}
            };
        #endregion
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Defaults to extending forward only, by a distance of 120.
        /// </summary>
        public MemberExtender(List<Member> members)
        {
            mMembers = members;
            mExtendForward = true;
            mExtendBackward = false;
            mExtendDistance = 120;
            mExtenderMethod = MemberExtenderMethod.Distance_Specified;
        }
        #endregion

        #region Properties
        #region UI Properties
        [Category("Extend Members")]
        [Description("The method used to extend the member")]
        [DisplayName("Extension Type")]
        public MemberExtenderMethod Method
        {
            get
            {
                return mExtenderMethod;
            }
            set
            {
                if (value != mExtenderMethod)
                {
                    mExtenderMethod = value;
                }
            }
        }

        [Reflection.BooleanText("Yes", "No")]
        [Description("Check yes if you would like the member to extend forward relative to its local x axis.")]
        [DisplayName("Extend Forward")]
        [Category("Extend Members")]
        public bool ExtendForward
        {
            get
            {
                return mExtendForward;
            }
            set
            {
                if (mExtendForward != value)
                {
                    mExtendForward = value;
                }
            }
        }

        [Reflection.BooleanText("Yes", "No")]
        [Description("Check yes if you would like the member to extend backward relative to its local x axis.")]
        [DisplayName("Extend Backward")]
        [Category("Extend Members")]
        public bool ExtendBackward
        {
            get
            {
                return mExtendBackward;
            }
            set
            {
                if (mExtendBackward != value)
                {
                    mExtendBackward = value;
                }
            }
        }

        /// <summary>
        /// The attributes mark the value as a large length that must be positive; IsValid checks
        /// this as well.
        /// </summary>
        [Reflection.Units(Units.ETUnit.LENGTH_LARGE_UNIT, Units.ETUnitRange.POSITIVE_VALUE)]
        [Description("The distance to extend the member by in each of the selected directions.")]
        [DisplayName("Extend by:")]
        [Category("Extend Members")]
        public double ExtendDistance
        {
            get
            {
                return mExtendDistance;
            }
            set
            {
                if (mExtendDistance != value)
                {
                    mExtendDistance = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<Member> OriginalMembers
        {
            get
            {
                return mMembers;
            }
        }
        #endregion

        #region Methods

        public void ClearMembers()
        {
            mMembers.Clear();
        }

        public void AddMember(Member m)
        {
            // Null and tapered members are skipped without notice.
            if (m == null || m.IsTapered)
                return;
            mMembers.Add(m);
        }

        /// <summary>
        /// ExtendDistance is shown only when extending by a distance.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == "ExtendDistance")
            {
                return mExtenderMethod == MemberExtenderMethod.Distance_Specified;
            }
            return base.Visible(propertyName, categoryName);
        }
        
        /// <summary>
        /// Returns the first problem found, or null. Distance is checked only for the distance
        /// method. For each member, the model reports which directions can be extended (backward is
        /// returned first), and the crossing methods need at least one crossing in each selected
        /// direction.
        /// </summary>
        public string IsValid(IReadonlyModel model)
        {
            if (mExtendDistance <= 0 && mExtenderMethod == MemberExtenderMethod.Distance_Specified)
                return "Extend distance must be positive.";
            foreach (Member member in mMembers)
            {
                bool forwardExtend;
                bool backwardExtend;
                model.CanExtendMember(member, out backwardExtend, out forwardExtend);
                if(!backwardExtend && ExtendBackward)
                {
                    return "Cannot extend member " + member.Name + " backward.";
                }
                if (!forwardExtend && ExtendForward)
                {
                    return "Cannot extend member " + member.Name + " forward.";
                }
                List<IPoint3D> BackwardCrossings;
                List<IPoint3D> ForwardCrossings;
                model.GetMemberExtendCrossings(member, out BackwardCrossings, out ForwardCrossings);
                if(ExtendBackward && Method != MemberExtenderMethod.Distance_Specified && BackwardCrossings.Count == 0)
                {
                    return "There are no backward crossing points for member " + member.Name;
                }
                if(ExtendForward && Method != MemberExtenderMethod.Distance_Specified && ForwardCrossings.Count == 0)
                {
                    return "There are no forward crossing points for member " + member.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Supplies display names only for Method; any other property gets null.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "Method")
            {
                return mExtendMethodMap;
            }
            return null;
        }
        #endregion
    }
}
