/*
 * Collects the results of one FactoredCombination: plate, member, point-support and line-support
 * results, a statics check, and the self-weight vector with its location. The combined result set
 * and the Extremes summary are built lazily on first access and then cached. DeepClone makes a
 * copy for another project by finding the parent combination by ID there and deep-cloning every
 * result, while the statics and self-weight values are carried over as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Results;
using System.Collections.Immutable;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public class ResultCase
    {
        private FactoredCombination mParent;
        private readonly int mTag;
        private readonly IReadOnlyList<PlateResult> mPlateResults;
        private readonly IReadOnlyList<MemberResult> mMemberResults;
        private readonly IReadOnlyList<PointSupportResult> mPointSupportResults;
        private readonly IReadOnlyList<LineSupportResult> mLineSupportResults;
        private readonly StaticsCheck mStaticsCheck;
        private readonly ImmutableVector mSelfWeight;
        private readonly ImmutablePoint3D mSelfWeightLocation;

        /// <summary>
        /// A null self weight or location falls back to the zero vector and the origin, so
        /// HasSelfWeight reports false and later reads never see null.
        /// </summary>
        public ResultCase(int tag, FactoredCombination combo,
                          ImmutableArray<LineSupportResult> lineSupports,
                          ImmutableArray<MemberResult> beams,
                          ImmutableArray<PointSupportResult> pointSupports,
                          ImmutableArray<PlateResult> plates,
                          StaticsCheck statics,
                          IVector3D selfWeight,
                          IPoint3D selfWeightLocation)
        {
            Parent = combo;
            mTag = tag;
            this.mPlateResults = plates;
            this.mMemberResults = beams;
            this.mPointSupportResults = pointSupports;
            this.mLineSupportResults = lineSupports;
            this.mStaticsCheck = statics;
            mSelfWeight = selfWeight?.ToImmutable() ?? ImmutableVector.Zero;
            mSelfWeightLocation = selfWeightLocation?.ToImmutable() ?? ImmutablePoint3D.Origin;
            // Both lazies capture this, so they read whatever lists this instance holds when they
            // are first used.
            mAll = new Lazy<HashSet<Result>>(BuildAll);
            mExtremes = new Lazy<Extremes>(() => new Extremes(this));
        }

        public ResultCase DeepClone(IReadReference reference)
        {
            return new ResultCase(this, reference);
        }

        private ResultCase(ResultCase toCopy, IReadReference reference)
        {
            // Parent must be set on the source, since its ID is looked up in the target project.
            Parent = reference.FindObjectByID<FactoredCombination>(toCopy.Parent.ID);
            mTag = toCopy.Tag;
            this.mPlateResults = Clone(toCopy.PlateResults, r => r.DeepClone(reference));
            this.mMemberResults = Clone(toCopy.MemberResults, r => r.DeepClone(reference));
            this.mPointSupportResults = Clone(toCopy.PointSupportResults, r => r.DeepClone(reference));
            this.mLineSupportResults = Clone(toCopy.LineSupportResults, r => r.DeepClone(reference));
            this.mStaticsCheck = toCopy.StaticsCheck;
            this.mSelfWeight = toCopy.SelfWeight;
            this.mSelfWeightLocation = toCopy.SelfWeightLocation;
            // Recreated rather than copied, so the clone's set and extremes are built from its own
            // cloned results and not from the source's.
            mAll = new Lazy<HashSet<Result>>(BuildAll);
            mExtremes = new Lazy<Extremes>(() => new Extremes(this));
        }

        private ImmutableArray<T> Clone<T>(IEnumerable<T> results, Func<T, T> clone)
        {
            return results.Select(clone).ToImmutableArray();
        }

        /// <summary>
        /// Merges the four lists into one set; a result equal to one already added is kept only
        /// once.
        /// </summary>
        private HashSet<Result> BuildAll()
        {
            var toReturn = new HashSet<Result>();
            toReturn.AddRange(LineSupportResults);
            toReturn.AddRange(MemberResults);
            toReturn.AddRange(PointSupportResults);
            toReturn.AddRange(PlateResults);
            return toReturn;
        }

        /// <summary>
        /// Settable after construction; FullName and DependsOn read it, so it must be set before
        /// they are used.
        /// </summary>
        public FactoredCombination Parent
        {
            get
            {
                return mParent;
            }
            set
            {
                mParent = value;
            }
        }

        public string FullName
        {
            get
            {
                return Parent.Name;
            }
        }

        public int Tag
        {
            get
            {
                return mTag;
            }
        }

        #region the results
        public IReadOnlyList<PlateResult> PlateResults
        {
            get { return this.mPlateResults; }
        }
        public IReadOnlyList<MemberResult> MemberResults
        {
            get { return this.mMemberResults; }
        }
        public IReadOnlyList<PointSupportResult> PointSupportResults
        {
            get { return this.mPointSupportResults; }
        }
        public IReadOnlyList<LineSupportResult> LineSupportResults
        {
            get { return this.mLineSupportResults; }
        }

        private readonly Lazy<HashSet<Result>> mAll;
        public IEnumerable<Result> Results
        {
            get { return mAll.Value; }
        }
        /// <summary>
        /// Checks against the cached set, building it on the first call.
        /// </summary>
        public bool Contains(Result r)
        {
            return this.Results.Contains(r);
        }
        #endregion

        #region extremes

        private readonly Lazy<Extremes> mExtremes;
        public Extremes Extremes
        {
            // First access runs the Extremes constructor over all result lists; later reads return
            // the same instance.
            get { return mExtremes.Value; }
        }
        public StaticsCheck StaticsCheck
        {
            get { return mStaticsCheck; }
        }

        #endregion

        #region self weight

        /// <summary>
        /// False for the zero vector used when no self weight was given.
        /// </summary>
        public bool HasSelfWeight
        {
            get
            {
                return this.SelfWeight.Length > 0;
            }
        }

        public ImmutableVector SelfWeight
        {
            get
            {
                return mSelfWeight;
            }
        }

        public ImmutablePoint3D SelfWeightLocation
        {
            get
            {
                return mSelfWeightLocation;
            }
        }
        #endregion

        /// <summary>
        /// Only service cases can count: any other load case type returns false, and for a service
        /// case the parent combination decides.
        /// </summary>
        public bool DependsOn(LoadCase lc)
        {
            var sc = lc as ServiceCase;
            return sc != null && Parent.ContainsServiceCase(sc);
        }
    }
}
