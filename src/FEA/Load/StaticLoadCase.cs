/*
 * Collects the loads of one static load case for a structural model. Each load kind is kept in its
 * own list and exposed through a read-only wrapper built once over that live list, so later Add
 * calls show through the wrappers. The class also holds self-weight factors for three Cartesian
 * directions, a separate set of notional nodal loads, a notional-load type and optional
 * combination info. CommonConstruct builds the wrappers and resets the defaults. The constructor
 * runs it after the lists exist, and RemoveAllLoads runs it again after clearing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;

using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Load
{
    // Summary:
    //     Represents a static LoadCase holding the loads applied on the model.
    public class StaticLoadCase : LoadCase
    {
        // reference to StructuralModel
        private StructuralModel mModel;

        // self-weight factors
        private double[] mGravityFactor;

        // collections to hold loads applied on model
        private List<NodalLoad> mNodalLoads;
        /// <summary>
        /// Views mNodalLoads directly, so it never needs rebuilding when loads are added; clearing
        /// the list empties it as well.
        /// </summary>
        private ReadOnlyCollection<NodalLoad> mReadOnlyNodalLoads;

        private List<MemberLoad> mMemberLoads;
        private ReadOnlyCollection<MemberLoad> mReadOnlyMemberLoads;

        private List<PlateLoad> mPlateLoads;
        private ReadOnlyCollection<PlateLoad> mReadOnlyPlateLoads;

        private List<MovingLoad> mMovingLoads;
        private ReadOnlyCollection<MovingLoad> mReadOnlyMovingLoads;

        private List<RigidDiaphragmLoad> mRigidDiaphragmLoads;
        private ReadOnlyCollection<RigidDiaphragmLoad> mReadOnlyRigidDiaphragmLoads;

        /// <summary>
        /// Starts at 1 in CommonConstruct, and TimeSteps is virtual so derived cases can report a
        /// different count.
        /// </summary>
        protected int mTimeSteps;
        private ETNotionalLoad mNotionalType;
        /// <summary>
        /// Kept apart from mNodalLoads and replaced as a whole by SetNotionalLoads, never appended
        /// to.
        /// </summary>
        private ImmutableList<NodalLoad> mNotionalLoads;

        /// <summary>
        /// Stays null until the first AddComboInfo, so CombinationInfo can return null.
        /// </summary>
        private ImmutableList<CombinationCase> mCombination;

        public StaticLoadCase(string id, StructuralModel m)
            : base(id)
        {
            mNodalLoads = new List<NodalLoad>();
            mMemberLoads = new List<MemberLoad>();
            mPlateLoads = new List<PlateLoad>();
            mMovingLoads = new List<MovingLoad>();
            mRigidDiaphragmLoads = new List<RigidDiaphragmLoad>();
            // Set here rather than in CommonConstruct, so RemoveAllLoads must reset it separately.
            mNotionalLoads = ImmutableList<NodalLoad>.Empty;
            Debugging.AssertCondition(m != null, "structural model does not exist");
            mModel = m;
            // Must come after the lists are created, because the read-only wrappers wrap these
            // exact list instances.
            CommonConstruct();
        }


        /// <summary>
        /// Wraps the current lists and restores the default gravity factors, time steps and
        /// combination info; NotionalLoadType is not touched here.
        /// </summary>
        private void CommonConstruct()
        {
            mReadOnlyNodalLoads = new ReadOnlyCollection<NodalLoad>(mNodalLoads);
            mReadOnlyMemberLoads = new ReadOnlyCollection<MemberLoad>(mMemberLoads);
            mReadOnlyPlateLoads = new ReadOnlyCollection<PlateLoad>(mPlateLoads);
            mReadOnlyMovingLoads = new ReadOnlyCollection<MovingLoad>(mMovingLoads);
            mReadOnlyRigidDiaphragmLoads = new ReadOnlyCollection<RigidDiaphragmLoad>(mRigidDiaphragmLoads);
            // Three zeros, one per Cartesian direction, so no self-weight applies until
            // GravityFactors is called.
            mGravityFactor = new double[3];
            mTimeSteps = 1;
            mCombination = null;
        }


        public StructuralModel theModel
        {
            get { return mModel; }
        }

        public ReadOnlyCollection<NodalLoad> NodalLoads
        {
            get { return mReadOnlyNodalLoads; }
        }

        public ReadOnlyCollection<MemberLoad> MemberLoads
        {
            get { return mReadOnlyMemberLoads; }
        }

        public ReadOnlyCollection<PlateLoad> PlateLoads
        {
            get { return mReadOnlyPlateLoads; }
        }

        public ReadOnlyCollection<MovingLoad> MovingLoads
        {
            get { return mReadOnlyMovingLoads; }
        }

        public ReadOnlyCollection<RigidDiaphragmLoad> RigidDiaphragmLoads
        {
            get { return mReadOnlyRigidDiaphragmLoads; }
        }

        public bool IncludesSelfWeight
        {
            get
            {
                // A single non-zero factor is enough: {0, -1, 0} includes self-weight, and {0, 0,
                // 0} does not.
                foreach (var val in mGravityFactor)
                {
                    if (val.NotZero())
                        return true;
                }
                return false;
            }
        }

        public virtual int TimeSteps
        {
            get { return mTimeSteps; }
        }

        public bool HaveMovingLoads
        {
            get { return MovingLoads.Any(); }
        }

        public ETNotionalLoad NotionalLoadType
        {
            get { return mNotionalType; }
            set { mNotionalType = value; }
        }

        public IEnumerable<NodalLoad> NotionalLoads
        {
            get { return mNotionalLoads; }
        }

        public IReadOnlyList<CombinationCase> CombinationInfo
        {
            get { return mCombination; }
        }


        public void AddComboInfo(CombinationCase info)
        {
            Debugging.AssertObject(info, "info sent to AddComboInfo");
            // Creates the list on first use, which turns a null CombinationInfo into a populated
            // one.
            mCombination = mCombination ?? ImmutableList<CombinationCase>.Empty;
            // Combination entries must have unique names within this load case.
            Debugging.AssertCondition(!mCombination.Any(c => c.Name == info.Name), "duplicate name in AddComboInfo");
            mCombination = mCombination.Add(info);
        }


        public void AddNodalLoad(NodalLoad load)
        {
            mNodalLoads.Add(load);
        }

        public void AddSideLoad(double magnitude, GlobalDOF dof, bool isSettlement, IVector3D areaNormal, string sideName, ILine3D side, CombinationCase info)
        {
            // The generated loads go into the ordinary nodal list, so afterwards they cannot be
            // told apart from directly added nodal loads, and RemoveAllLoads clears them too.
            foreach (var load in AreaSideLoad.GenerateLoads(side, sideName, magnitude, dof, isSettlement, areaNormal, theModel.Nodes, info))
            {
                AddNodalLoad(load);
            }
        }

        public void AddMemberLoad(MemberLoad load)
        {
            mMemberLoads.Add(load);
        }

        public void AddPlateLoad(PlateLoad load)
        {
            mPlateLoads.Add(load);
        }

        public void AddMovingLoad(MovingLoad load)
        {
            mMovingLoads.Add(load);
        }

        public double GravityFactor(Cartesian dir)
        {
            // The enum value is used directly as the array index, so X, Y and Z must map to 0, 1
            // and 2.
            var index = (int)dir;
            var val = 0.0d;
            Debugging.AssertCondition(index >= 0, "index out of range");
            Debugging.AssertCondition(index < 3, "index out of range");
            // An out-of-range index skips the array read and returns 0.0, for example an index of
            // 3.
            if ((index >= 0) && (index < 3))
            {
                val = mGravityFactor[index];
            }
            return val;
        }

        public void GravityFactors(double[] gravityFactors)
        {
            // Copies into the existing array from index 0. A source shorter than three leaves the
            // later factors as they were, and one longer than three throws.
            gravityFactors.CopyTo(mGravityFactor, 0);
        }

        public bool HasConcentratedLoads(Member pM)
        {
            foreach (var member in mMemberLoads)
            {
                // Returns on the first concentrated load found on the given member; the other load
                // types are ignored.
                if ((member.Member == pM) &&
                    (member.LoadType == MemberLoadType.MEMBER_CONCENTRATED))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasPartialDistributedLoads(Member pM)
        {
            foreach (var member in mMemberLoads)
            {
                if (member.Member == pM)
                {
                    if ((member.LoadType == MemberLoadType.MEMBER_UNIFORM) ||
                        (member.LoadType == MemberLoadType.MEMBER_LINEAR))
                    {
                        // A uniform or linear load that does not span the full length counts as
                        // partial; concentrated loads never count.
                        if (!member.FullLength)
                            return true;
                    }
                }
            }
            return false;
        }

        public bool HasFullDistributedLoads(Member pM)
        {
            foreach (var member in mMemberLoads)
            {
                if (member.Member == pM)
                {
                    if ((member.LoadType == MemberLoadType.MEMBER_UNIFORM) ||
                        (member.LoadType == MemberLoadType.MEMBER_LINEAR))
                    {
                        // This is the mirror of HasPartialDistributedLoads, so a member can report
                        // both when it carries one full-length load and one partial load.
                        if (member.FullLength)
                            return true;
                    }
                }
            }
            return false;
        }

        public void NullCheck(object o)
        {
            Check.NullCheck(o);
            // The stop-flag call happens only when both the model and its project are set, and
            // only after the null check on the argument.
            if ((theModel != null) && (theModel.theProject != null))
            {
                theModel.theProject.CheckStopFlag();
            }
        }

        public void RemoveAllLoads()
        {
            mNodalLoads.Clear();
            mMemberLoads.Clear();
            mPlateLoads.Clear();
            mMovingLoads.Clear();
            mRigidDiaphragmLoads.Clear();
            mNotionalLoads = ImmutableList<NodalLoad>.Empty;
            // Reruns the defaults as well, so clearing the loads also zeroes the gravity factors,
            // resets time steps to 1 and drops combination info, while NotionalLoadType is kept.
            CommonConstruct();
        }

        public void SetNotionalLoads(IEnumerable<NodalLoad> loads)
        {
            Debugging.AssertObject(loads, "loads sent to SetNotionalLoads");
            // Snapshots the sequence, so later changes to the caller's collection do not alter
            // NotionalLoads.
            mNotionalLoads = loads.ToImmutableList();
        }

    }

}
