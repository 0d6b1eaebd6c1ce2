/*
 * Summarizes one ResultCase as a set of ResultRange values: plate extremes come from
 * PlateExtremes, beam ranges from MemberExtremes, and support ranges are folded here from the
 * per-support results. Everything is computed once in the constructor and then exposed through
 * read-only properties. Any category with no results gets a zero-valued range named "empty"
 * instead of null, so callers can read every property without checking first.
 */
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Results
{
    /// <summary>
    /// This class just aggregates the extreme results for a given load case.
    /// </summary>
    public class Extremes
    {
        private readonly PlateExtremes mPlates;
        private readonly ResultRange mBeamVy;
        private readonly ResultRange mBeamMz;
        private readonly ResultRange mBeamDz;
        private readonly ResultRange mBeamMx;
        /// <summary>
        /// Overall vertical displacement range, covering both the plates and the beams.
        /// </summary>
        private readonly ResultRange mDZ;
        private readonly ResultRange mPointSupportFZ;
        private readonly ResultRange mPointSupportMX;
        private readonly ResultRange mPointSupportMY;
        private readonly ResultRange mLineSupportFz;
        private readonly ResultRange mLineSupportMoment;
        public PlateExtremes Plates
        {
            get
            {
                return mPlates;
            }
        }
        public ResultRange BeamVy
        {
            get
            {
                return mBeamVy;
            }
        }
        public ResultRange BeamMz
        {
            get
            {
                return mBeamMz;
            }
        }
        public ResultRange BeamDz
        {
            get
            {
                return mBeamDz;
            }
        }
        public ResultRange BeamMx
        {
            get
            {
                return mBeamMx;
            }
        }
        public ResultRange DZ
        {
            get
            {
                return mDZ;
            }
        }
        public ResultRange PointSupportFZ
        {
            get
            {
                return mPointSupportFZ;
            }
        }
        public ResultRange PointSupportMX
        {
            get
            {
                return mPointSupportMX;
            }
        }
        public ResultRange PointSupportMY
        {
            get
            {
                return mPointSupportMY;
            }
        }
        public ResultRange LineSupportFz
        {
            get
            {
                return mLineSupportFz;
            }
        }
        public ResultRange LineSupportMoment
        {
            get
            {
                return mLineSupportMoment;
            }
        }

        /// <summary>
        /// Beam ranges start as empty ranges and are replaced only when the case has member
        /// results, so that MemberExtremes is only ever built from a non-empty list.
        /// </summary>
        public Extremes(ResultCase rc)
        {
            this.mPlates = new PlateExtremes(rc.PlateResults);
            this.mBeamVy = Empty(ETUnit.FORCE_UNIT);
            this.mBeamMz = Empty(ETUnit.MOMENT_UNIT);
            this.mBeamDz = Empty(ETUnit.LENGTH_SMALL_UNIT);
            this.mBeamMx = Empty(ETUnit.MOMENT_UNIT);
            if (rc.MemberResults.Any()) {
                var we = new MemberExtremes(rc.MemberResults);
                this.mBeamVy = we.Forces.Vy;
                this.mBeamMz = we.Forces.Mz;
                this.mBeamDz = we.Displacements.Dz;
                this.mBeamMx = we.Forces.Mx;
            }
            // Must run after the beam assignments above because it reads BeamDz; with no members,
            // the zero-valued empty range takes part in this envelope alongside the plate
            // displacements.
            this.mDZ = this.Plates.GlobalDisplacements.DZ.Envelope(this.BeamDz);
            this.mPointSupportFZ = Build(rc.PointSupportResults, r => r.ForceZ, ETUnit.FORCE_UNIT);
            this.mPointSupportMX = Build(rc.PointSupportResults, r => r.MomentX, ETUnit.MOMENT_UNIT);
            this.mPointSupportMY = Build(rc.PointSupportResults, r => r.MomentY, ETUnit.MOMENT_UNIT);
            this.mLineSupportFz = Build(rc.LineSupportResults, r => r.ForceZ, ETUnit.FORCE_UNIT);
            this.mLineSupportMoment = Build(rc.LineSupportResults, r => r.Moment, ETUnit.MOMENT_UNIT);
        }

        /// <summary>
        /// Turns each result into a single-value range tagged with that result's name, then folds
        /// the ranges pairwise with Envelope; for three supports A, B and C it computes (A env B)
        /// env C.
        /// </summary>
        private static ResultRange Build<T>(System.Collections.Generic.IReadOnlyList<T> results, System.Func<T, double> getValue, ETUnit unit)
            where T : Result
        {
            // Aggregate without a seed throws on an empty sequence, so an empty list returns the
            // empty range instead.
            if (results.Any())
            {
                return results
                       .Select(result => new ResultRange(getValue(result), unit, result.Name))
                       .Map(ranges => ranges.Aggregate((r1, r2) => r1.Envelope(r2)));
            }
            return Empty(unit);
        }

        /// <summary>
        /// Zero-valued placeholder range in the given unit, named "empty".
        /// </summary>
        private static ResultRange Empty(ETUnit unit)
        {
            return new ResultRange(0, unit, "empty");
        }
    }
}
