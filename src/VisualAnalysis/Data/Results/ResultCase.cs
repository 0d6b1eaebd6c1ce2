/*
 * Holds the element results of one analysis case (nodes, springs, members, cables, plates and area
 * sides) along with the statics check and self-weight, and derives combined sets and extremes on
 * demand. Concrete subclasses supply the name, parent, type and nonlinearity flags, and may supply
 * a load builder. The result lists are copied at construction, while the combined result set, the
 * extremes and the factored loads are each built lazily on first access and then reused.
 * Displacement queries go through the extremes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.FEA.Results;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
  public abstract class ResultCase
    {
        /// <summary>
        /// Friend Project
        /// </summary>
        public int Tag => mTag;
        /// <summary>
        /// Stays -1 until PrivateProjectSetTag assigns it; deep clones copy the current value.
        /// </summary>
        private int mTag = -1;
        public void PrivateProjectSetTag(int tag) => mTag = tag;

        /// <summary>
        /// Carries the six result sequences into the protected constructor, which copies each into
        /// its own list, so adding to the source sequences later does not change the case.
        /// </summary>
        public class ResultSet
        {
            public readonly IEnumerable<NodeResult> NodeResults;
            public readonly IEnumerable<SpringResult> SpringResults;
            public readonly IEnumerable<MemberResult> MemberResults;
            public readonly IEnumerable<CableResult> CableResults;
            public readonly IEnumerable<PlateResult> PlateResults;
            public readonly IEnumerable<AreaSideResult> SideResults;

            public ResultSet(IEnumerable<NodeResult>  nodeResults,
                             IEnumerable<SpringResult> springResults,
                             IEnumerable<MemberResult>  memberResults,
                             IEnumerable<CableResult>  cableResults,
                             IEnumerable<PlateResult>  plateResults,
                             IEnumerable<AreaSideResult>  sideResults)
            {
                NodeResults   = nodeResults;
                SpringResults = springResults;
                MemberResults = memberResults;
                CableResults  = cableResults;
                PlateResults  = plateResults;
                SideResults   = sideResults;
            }
        }

        private readonly List<NodeResult>       mNodeResults;
        private readonly List<SpringResult>       mSpringResults;
        private readonly List<MemberResult>       mMemberResults;
        private readonly List<CableResult>        mCableResults;
        private readonly List<PlateResult>        mPlateResults;
        private readonly List<AreaSideResult>     mSideResults;

        private readonly Lazy<HashSet<Result>>   mAllResults;
        private readonly Lazy<ResultCaseExtremes> mExtremes;

        private readonly StaticsCheck _staticsCheck;

        private readonly ImmutableVector mSelfWeight;
        private readonly ImmutablePoint3D mSelfWeightLocation;

        protected ResultCase(ResultCase.ResultSet results, 
                             StaticsCheck staticsCheck, IVector3D selfWeight, IPoint3D selfWeightLocation)
        {
            // Each sequence is enumerated once here; passing a null sequence makes ToList throw at
            // this point.
            mNodeResults       = results.NodeResults.ToList();
            mSpringResults     = results.SpringResults.ToList();
            mMemberResults     = results.MemberResults.ToList();
            mCableResults      = results.CableResults.ToList();
            mPlateResults      = results.PlateResults.ToList();
            mSideResults       = results.SideResults.ToList();
         
            _staticsCheck = staticsCheck;

            // Deferred so the combined set and the extremes cost nothing until first read; the
            // lists never change after construction, so the cached values stay valid.
            mAllResults = new Lazy<HashSet<Result>>(BuildAll);
            mExtremes   = new Lazy<ResultCaseExtremes>(BuildExtremes);

            // A missing self-weight becomes the zero vector at the origin, which makes
            // HasSelfWeight false.
            mSelfWeight         = selfWeight?.ToImmutable()          ?? ImmutableVector.Zero;
            mSelfWeightLocation = selfWeightLocation?.ToImmutable() ?? ImmutablePoint3D.Origin;
            // LoadBuilder is virtual and is read only when Loads is first accessed, after the
            // subclass is constructed; with no builder, Loads is null.
            mLoads = new Lazy<FactoredLoads>(()=>LoadBuilder?.Build());
        }

        protected ResultCase(ResultCase toDeepClone, IReadReference reference)
        {
            // The tag, statics check and self-weight are shared, while each result is deep cloned
            // against the new reference. The lazies are recreated, so the clone builds its own set
            // and extremes from its cloned results.
            mTag = toDeepClone.mTag;
            mNodeResults       = toDeepClone.mNodeResults.Select(r => r.DeepClone(reference)).ToList();
            mSpringResults     = toDeepClone.mSpringResults.Select(r => r.DeepClone(reference)).ToList();
            mMemberResults     = toDeepClone.mMemberResults.Select(r => r.DeepClone(reference)).ToList();
            mPlateResults      = toDeepClone.mPlateResults.Select(r => r.DeepClone(reference)).ToList();
            mCableResults      = toDeepClone.mCableResults.Select(r => r.DeepClone(reference)).ToList();
            mSideResults       = toDeepClone.mSideResults.Select(r => r.DeepClone(reference)).ToList();
            _staticsCheck = toDeepClone._staticsCheck;

            mAllResults = new Lazy<HashSet<Result>>(BuildAll);
            mExtremes   = new Lazy<ResultCaseExtremes>(BuildExtremes);

            mSelfWeight = toDeepClone.mSelfWeight;
            mSelfWeightLocation = toDeepClone.mSelfWeightLocation;
            mLoads = new Lazy<FactoredLoads>(()=>LoadBuilder?.Build());
        }



        /// <summary>
        /// Merges all six lists into one set, so a result that appears in more than one list is
        /// held once; Contains uses this set for its lookup.
        /// </summary>
        private HashSet<Result> BuildAll()
        {
            var all = new HashSet<Result>();
            all.AddRange(mNodeResults);
            all.AddRange(mSpringResults);
            all.AddRange(mMemberResults);
            all.AddRange(mCableResults);
            all.AddRange(mPlateResults);
            all.AddRange(mSideResults);
            return all;
        }

        private ResultCaseExtremes BuildExtremes()
        {
            return new ResultCaseExtremes(mNodeResults, mSpringResults, mMemberResults, mPlateResults, mCableResults, mSideResults);
        }

        public abstract ResultCase DeepClone(IReadReference reference);

        public abstract ResultCaseType ResultCaseType { get; }

        public abstract IResultParent Parent { get; }

        public abstract void SetParent(IResultParent parent);

        public abstract string FullName { get; }

        public StaticsCheck StaticsCheck => _staticsCheck;

        protected virtual FactoredLoads.Builder LoadBuilder => null;

        /// <summary>
        /// True exactly when a subclass overrides LoadBuilder with a non-null builder.
        /// </summary>
        public bool HasLoads => LoadBuilder != null;

        private readonly Lazy<FactoredLoads> mLoads;

        public FactoredLoads Loads => mLoads.Value;

        /// <summary>
        /// Either subclass flag on its own is enough to mark the case as nonlinear.
        /// </summary>
        public bool IsNonlinear => HasNonlinearElements || IncludesGeometricK;

        /// <summary>
        /// Only to be used to ensure it's a one-ness, i.e. no scaling.
        /// </summary>
        public virtual double Scale => 1.0;

        /// <summary>
        /// Length of the stored vector, which is zero when no self-weight was given.
        /// </summary>
        public bool HasSelfWeight => SelfWeight.Length > 0;

        public ImmutableVector      SelfWeight         => mSelfWeight;
        public ImmutablePoint3D SelfWeightLocation => mSelfWeightLocation;

        public IEnumerable<NodeResult>     NodeResults     => mNodeResults;
        public IEnumerable<SpringResult>   SpringResults   => mSpringResults;
        public IEnumerable<MemberResult>   MemberResults   => mMemberResults;
        public IEnumerable<CableResult>    CableResults    => mCableResults;
        public IEnumerable<PlateResult>    PlateResults    => mPlateResults;
        public IEnumerable<AreaSideResult> AreaSideResults => mSideResults;

        public abstract bool HasNonlinearElements { get; }

        public abstract bool IncludesGeometricK { get; }

        public IEnumerable<Result> Results => mAllResults.Value;
        public bool Contains(Result r) => Results.Contains(r);

        public ResultCaseExtremes Extremes => mExtremes.Value;

        public GlobalDisplacementSummary DisplacementSummary => Extremes.GlobalDisplacements;

        public NodeExtremes NodeExtremes => Extremes.NodeExtremes;

        public MemberExtremes   MemberExtremes   => Extremes.MemberExtremes;
        public PlateExtremes    PlateExtremes    => Extremes.PlateExtremes;
        public CableExtremes    CableExtremes    => Extremes.CableExtremes;
        public AreaSideResultSummary    AreaSideExtremes => Extremes.AreaSideExtremes;

        public double MaximumDisplacement(GlobalDOF dir) => DisplacementRange(dir).Max;

        public double MinimumDisplacement(GlobalDOF dir) => DisplacementRange(dir).Min;

        /// <summary>
        /// Considers only the three translations and returns the largest magnitude of their most
        /// extreme values; for DX -0.5, DY 0.3 and DZ 0.1 it returns 0.5. Rotations are left out
        /// here but are available through the single-direction overload.
        /// </summary>
        public double AbsMaximumDisplacement()
        {
            var dx = Math.Abs(DisplacementRange(GlobalDOF.DX).MostExtreme);
            var dy = Math.Abs(DisplacementRange(GlobalDOF.DY).MostExtreme);
            var dz = Math.Abs(DisplacementRange(GlobalDOF.DZ).MostExtreme);

            return Math.Max(Math.Max(dx, dy), dz);
        }

        public double AbsMaximumDisplacement(GlobalDOF dir) => Math.Abs(DisplacementRange(dir).MostExtreme);

        /// <summary>
        /// Translations come from the global displacement summary and rotations from the node
        /// extremes; any other direction value throws. Both paths force the lazy extremes to be
        /// built.
        /// </summary>
        private ResultRange DisplacementRange(GlobalDOF dir)
        {
            switch (dir)
            {
                case GlobalDOF.DX : return DisplacementSummary.DX;
                case GlobalDOF.DY : return DisplacementSummary.DY;
                case GlobalDOF.DZ : return DisplacementSummary.DZ;

                case GlobalDOF.RX : return NodeExtremes.RotationResults.RX;
                case GlobalDOF.RY : return NodeExtremes.RotationResults.RY;
                case GlobalDOF.RZ : return NodeExtremes.RotationResults.RZ;

                default : throw new IXRARIXException("add new cartesian?");
            }
        }
    }
}
