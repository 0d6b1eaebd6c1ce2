/*
 * Bundles what a design run consumes: analysis result cases, criteria, the read-only model, beam
 * design members and design points. The constructor copies each sequence into an immutable
 * collection. That fixes the contents at construction and runs any lazy query only once.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Contracts;

namespace IXRARIX.ConcreteBending.Data.Design
{
    class DesignInput
    {
        private readonly IEnumerable<Results.ResultCase> mAnalysisResults;
        
        private readonly IEnumerable<IXRARIX.ConcreteBending.Data.Design.Beams.DesignMember> mBeams;
        
        private readonly IEnumerable<DesignPoint> mDesignPoints;
        
        private readonly Criteria mCriteria;
        private readonly Structure.Model.IReadonlyModel mModel;
        
        public DesignInput(IEnumerable<Results.ResultCase> analysisResults,
                           Criteria criteria,
                           Structure.Model.IReadonlyModel model,
                           IEnumerable<IXRARIX.ConcreteBending.Data.Design.Beams.DesignMember> beams,
                           IEnumerable<DesignPoint> points)
        {
            // Snapshotting here means later changes to the caller's collections do not reach this
            // input.
            mAnalysisResults = analysisResults.ToImmutableList();
            mCriteria = criteria;
            mModel = model;
            mBeams = beams.ToImmutableList();
            mDesignPoints = points.ToImmutableArray();
        }

        public IEnumerable<Results.ResultCase> AnalysisResults => mAnalysisResults;
        public IEnumerable<IXRARIX.ConcreteBending.Data.Design.Beams.DesignMember> Beams => mBeams;
        public IEnumerable<DesignPoint> DesignPoints => mDesignPoints;
        /// <summary>
        /// Read through the model on each access, not stored.
        /// </summary>
        public Structure.ModelBoundary Boundary => Model.Boundary;

        public Criteria Criteria => mCriteria;
        public Structure.Model.IReadonlyModel Model => mModel;
    }
}
