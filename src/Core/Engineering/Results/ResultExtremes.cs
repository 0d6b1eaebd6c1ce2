/*
 * Builds fixed-length summaries of result ranges for plates, springs and a whole result case.
 * ResultSummary holds an array of ResultRange slots, and each subclass fixes the slot count and
 * which quantity sits in each slot. Subclasses fill the slots from given ranges, from a
 * slot-by-slot copy of another summary, from a slot-by-slot envelope of several summaries, or from
 * raw element results. ResultCaseExtremes builds a summary only for element kinds that have
 * results, and folds displacements from nodes, members, plates and cables into one
 * GlobalDisplacementSummary. SummaryExtensions adds a select that a static flag switches to PLINQ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    /// <summary>
    /// Slot 0 holds sigma x, slot 1 sigma y and slot 2 tau xy; the properties below read these
    /// fixed indices.
    /// </summary>
    public class PlateLocalStressSummary : ResultSummary
    {
        public PlateLocalStressSummary(ResultRange sigmaX,
                                       ResultRange sigmaY,
                                       ResultRange tauXY) : base(3) // ResultLength
        {
            Debugging.AssertObject(sigmaX, "sigmaX sent to PlateLocalStressSummary");
            Debugging.AssertObject(sigmaY, "sigmaY sent to PlateLocalStressSummary");
            Debugging.AssertObject(tauXY,  "tauXY sent to PlateLocalStressSummary");
            this.mResults[0] = sigmaX;
            this.mResults[1] = sigmaY;
            this.mResults[2] = tauXY;
        }

        public PlateLocalStressSummary(PlateLocalStressSummary toCopy) : base(toCopy) { }

        public PlateLocalStressSummary(IEnumerable<PlateLocalStressSummary> sums) : base(sums, 3 /*Sigma_x, Sigma_y, Tau_xy*/) {}

        /// <summary>
        /// The three Select queries are deferred, so GetRange and getID run per result when each
        /// Envelope reads its query, not at this point.
        /// </summary>
        public PlateLocalStressSummary(IEnumerable<IPlateResult> results, PlatePlane plane, Func<IPlateResult, string> getID)
            : base(3)
        {
            Debugging.AssertObject(results, "results sent to PlateLocalStressSummary");
            Debugging.AssertObject(getID, "getID sent to PlateLocalStressSummary");

            var sigmaX = results.Select(r => r.GetRange(PlateLocalStress.SigmaX, plane, getID(r)));
            var sigmaY = results.Select(r => r.GetRange(PlateLocalStress.SigmaY, plane, getID(r)));
            var tauXY  = results.Select(r => r.GetRange(PlateLocalStress.TauXY,  plane, getID(r)));

            mResults[0] = ResultRange.Envelope(sigmaX);
            mResults[1] = ResultRange.Envelope(sigmaY);
            mResults[2] = ResultRange.Envelope(tauXY);
        }

        public ResultRange Sigma_x { get { return mResults[0]; } }
        public ResultRange Sigma_y { get { return mResults[1]; } }
        public ResultRange Tau_xy  { get { return mResults[2]; } }
    }

    public class PlatePrincipalStressSummary : ResultSummary
    {
        public PlatePrincipalStressSummary(ResultRange sigma1,
                                           ResultRange sigma2,
                                           ResultRange tauMax,
                                           ResultRange vonMises) : base(4)
        {
            Debugging.AssertObject(sigma1, "sigma1 sent to PlatePrincipalStressSummary");
            Debugging.AssertObject(sigma2,  "sigma2 sent to PlatePrincipalStressSummary");
            Debugging.AssertObject(tauMax,  "tauMax sent to PlatePrincipalStressSummary");
            this.mResults[0] = sigma1;
            this.mResults[1] = sigma2;
            this.mResults[2] = tauMax;
            this.mResults[3] = vonMises;
        }

        public PlatePrincipalStressSummary(PlatePrincipalStressSummary toCopy) : base(toCopy) { }

        public PlatePrincipalStressSummary(IEnumerable<PlatePrincipalStressSummary> sums) : base(sums, 4 /*Sigma_1, Sigma_2, TauMax, VonMises*/) {}

        /// <summary>
        /// Like the local-stress constructor, but every range is requested with a null id instead
        /// of one from a callback.
        /// </summary>
        public PlatePrincipalStressSummary(IEnumerable<IPlateResult> results, PlatePlane plane) : base(4)
        {
            var sigma1  = results.Select(r => r.GetRange(PlatePrincipalStress.MaxPrincipal, plane, null));
            var sigma2  = results.Select(r => r.GetRange(PlatePrincipalStress.MinPrincipal, plane, null));
            var tauMax  = results.Select(r => r.GetRange(PlatePrincipalStress.TauPrincipal, plane, null));
            var vonMises = results.Select(r => r.GetRange(PlatePrincipalStress.VonMises, plane, null));

            mResults[0] = ResultRange.Envelope(sigma1);
            mResults[1] = ResultRange.Envelope(sigma2);
            mResults[2] = ResultRange.Envelope(tauMax);
            mResults[3] = ResultRange.Envelope(vonMises);
        }

        /// <summary>
        /// Stores the four ranges of a single result as returned, with no enveloping.
        /// </summary>
        public PlatePrincipalStressSummary(IPlateResult result, PlatePlane plane) : base(4)
        {
            var sigma1 = result.GetRange(PlatePrincipalStress.MaxPrincipal, plane, null);
            var sigma2 = result.GetRange(PlatePrincipalStress.MinPrincipal, plane, null);
            var tauMax = result.GetRange(PlatePrincipalStress.TauPrincipal, plane, null);
            var vonMises = result.GetRange(PlatePrincipalStress.VonMises, plane, null);

            mResults[0] = sigma1;
            mResults[1] = sigma2;
            mResults[2] = tauMax;
            mResults[3] = vonMises;
        }

        public ResultRange Sigma1 { get { return mResults[0]; } }
        public ResultRange Sigma2 { get { return mResults[1]; } }
        public ResultRange TauMax { get { return mResults[2]; } }
        public ResultRange VonMises { get { return mResults[3]; } }

        /// <summary>
        /// Folds the four slots pairwise: ((Sigma1 env Sigma2) env TauMax) env VonMises, giving one
        /// range that spans every principal-stress quantity.
        /// </summary>
        public ResultRange StressRange
        {
            get { return this.mResults.Aggregate((r1, r2) => r1.Envelope(r2)); }
        }
    }

    /// <summary>
    /// Each summary field stays null when its input sequence is empty, so readers must check for
    /// null before use.
    /// </summary>
    public class ResultCaseExtremes
    {
        public readonly NodeExtremes NodeExtremes;
        public readonly SpringResultSummary SpringExtremes;
        public readonly MemberExtremes MemberExtremes;
        public readonly PlateExtremes PlateExtremes;
        public readonly CableExtremes CableExtremes;
        public readonly AreaSideResultSummary AreaSideExtremes;

        public readonly GlobalDisplacementSummary GlobalDisplacements;

        public ResultCaseExtremes(IEnumerable<INodeResult>       nodeResults,
                                  IEnumerable<ISpringResult>     springResults,
                                  IEnumerable<IMemberResult>     memberResults,
                                  IEnumerable<IPlateResult>      plateResults,
                                  IEnumerable<ICableResult>      cableResults,
                                  IEnumerable<ISideResult>       sideResults)
        {
            // Starts null; the first non-empty source among nodes, members, plates and cables, in
            // that order, sets it, and each later non-empty source is enveloped into it.
            this.GlobalDisplacements = null;

            this.NodeExtremes = null;
            // Any() starts enumerating the input, and the summary constructor enumerates it again,
            // so inputs must be re-enumerable.
            if (nodeResults.Any())
            {
                this.NodeExtremes = new NodeExtremes(nodeResults);
                this.GlobalDisplacements = this.NodeExtremes.DisplacementResults;
            }

            this.SpringExtremes = null;
            if (springResults.Any())
            {
                this.SpringExtremes = new SpringResultSummary(springResults);
            }

            this.MemberExtremes = null;
            if (memberResults.Any())
            {
                this.MemberExtremes = new MemberExtremes(memberResults);

                // For example, with no node results but member and plate results, this takes the
                // member displacements, and the plate block then envelopes the plate displacements
                // into them.
                if (this.GlobalDisplacements == null)
                {
                    this.GlobalDisplacements = this.MemberExtremes.GlobalDisplacements;
                }
                else
                {
                    this.GlobalDisplacements = this.GlobalDisplacements.Envelope(this.MemberExtremes.GlobalDisplacements);
                }
            }

            this.PlateExtremes = null;
            if (plateResults.Any())
            {
                this.PlateExtremes = new PlateExtremes(plateResults);

                if (this.GlobalDisplacements == null)
                {
                    this.GlobalDisplacements = this.PlateExtremes.GlobalDisplacements;
                }
                else
                {
                    this.GlobalDisplacements = this.GlobalDisplacements.Envelope(this.PlateExtremes.GlobalDisplacements);
                }
            }

            this.CableExtremes = null;
            if (cableResults.Any())
            {
                this.CableExtremes = new CableExtremes(cableResults);
                // Cable displacements come from a separate summary built from the raw cable
                // results, not from CableExtremes.
                var cableDisp = new GlobalDisplacementSummary(cableResults);

                if (this.GlobalDisplacements == null)
                {
                    this.GlobalDisplacements = cableDisp;
                }
                else
                {
                    this.GlobalDisplacements = this.GlobalDisplacements.Envelope(cableDisp);
                }
            }

            this.AreaSideExtremes = null;
            if (sideResults.Any())
            {
                // Spring and area-side results never feed GlobalDisplacements.
                this.AreaSideExtremes = new AreaSideResultSummary(sideResults);
            }
        }
    }

    /// <summary>
    /// Base for fixed-length summaries whose slot count is set once in the constructor and never
    /// changes.
    /// </summary>
    public abstract class ResultSummary
    {
        /// <summary>
        /// Slot meaning is defined by each subclass; mResultCount always equals this array's
        /// length.
        /// </summary>
        protected readonly ResultRange[] mResults;
        protected readonly int mResultCount;
        protected ResultSummary(int resultLength)
        {
            Debugging.AssertCondition(resultLength > 0, "resultLength must be greater than zero");
            this.mResultCount = resultLength;
            this.mResults   = new ResultRange[mResultCount];
        }
        /// <summary>
        /// Each slot gets a new ResultRange built from the source's, so the copy does not share its
        /// array with toCopy.
        /// </summary>
        protected ResultSummary(ResultSummary toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent to ResultSummary");
            this.mResultCount = toCopy.mResultCount;
            this.mResults = new ResultRange[this.mResultCount];
            for (var i = 0; i < this.mResultCount; i++)
            {
                this.mResults[i] = new ResultRange(toCopy.mResults[i]);
            }

        }
        /// <summary>
        /// Slot i of the result is the envelope of slot i across all summaries; for example, two
        /// spring summaries give an F that spans both F ranges.
        /// </summary>
        protected ResultSummary(IEnumerable<ResultSummary> summaries, int resultLength)
        {
            Debugging.AssertObject(summaries, "summaries sent to ResultSummary");
            Debugging.AssertCondition(resultLength > 0, "resultLength sent to ResultSummary");

            this.mResultCount = resultLength;
            this.mResults = new ResultRange[this.mResultCount];
            for (var i = 0; i < mResultCount; i++)
            {
                this.mResults[i] = ResultRange.Envelope(GetRanges(summaries, i, this.mResultCount));
            }
        }
        /// <summary>
        /// Lazy: the null and length assertions run only when Envelope enumerates the returned
        /// sequence.
        /// </summary>
        private static IEnumerable<ResultRange> GetRanges(IEnumerable<ResultSummary> summaries, int index, int resultCount)
        {
            return summaries.Select(s =>
            {
                Debugging.AssertCondition(s != null, "summary sent to ResultSummary");
                // A summary of another length would index out of range or pair unrelated
                // quantities, so lengths must match.
                Debugging.AssertCondition(s.mResultCount == resultCount, "summaries must be same length in the ResultSummary envelope constructor");

                return s.mResults[index];
            });
        }
    }

    public class SpringResultSummary : ResultSummary
    {
        public SpringResultSummary(ResultRange f,
                                   ResultRange m) : base(2) // ResultLength
        {
            Debugging.AssertObject(f, "f sent to SpringResultSummary");
            Debugging.AssertObject(m, "m sent to SpringResultSummary");
            mResults[0] = f;
            mResults[1] = m;
        }

        /// <summary>
        /// Each slot is a range built from a single value, with force and moment units and the same
        /// id on both.
        /// </summary>
        public SpringResultSummary(Double f, Double m, String id) : base(2) // ResultLength
        {
            mResults[0] = new ResultRange(f, ETUnit.FORCE_UNIT,  id);
            mResults[1] = new ResultRange(m, ETUnit.MOMENT_UNIT, id);
        }

        public SpringResultSummary(SpringResultSummary toCopy) : base(toCopy) { }

        public SpringResultSummary(IEnumerable<SpringResultSummary> sums) : base(sums, 2 /*F, M*/) { }

        /// <summary>
        /// Execute turns the input into a list, so the two Envelope calls filter the same items
        /// without running the source query again.
        /// </summary>
        public SpringResultSummary(IEnumerable<ISpringResult> _results) : base(2)
        {
            var results = _results.Execute();
            this.mResults[0] = Envelope(results, DOFType.Translation);
            this.mResults[1] = Envelope(results, DOFType.Rotation);
        }

        /// <summary>
        /// Translation springs are reported in force units; any other spring type is treated as
        /// rotational and uses moment units.
        /// </summary>
        private static ResultRange Envelope(IReadOnlyList<ISpringResult> results, DOFType type)
        {
            var unit = type == DOFType.Translation ? ETUnit.FORCE_UNIT : ETUnit.MOMENT_UNIT;

            var typeResults = results.Where(r => r.Spring.SpringType == type);

            // With no spring of this kind the slot still gets a zero range tagged "empty", so F
            // and M are never null; for example, a model with only translational springs gets M =
            // 0.
            if (!typeResults.Any())
                return new ResultRange(0.0, unit, "empty");

            // Each spring contributes its LocalForce as a one-value range labelled with the spring
            // name, and these ranges are enveloped together.
            return ResultRange.Envelope(typeResults.Select(r => new ResultRange(r.LocalForce, unit, r.Spring.Name)));
        }

        public ResultRange F { get { return mResults[0]; } }
        public ResultRange M { get { return mResults[1]; } }
    }
    
    public static class SummaryExtensions
    {
        /// <summary>
        /// Process-wide mutable flag read on every SelectResult call, so changing it affects all
        /// callers.
        /// </summary>
        public static bool BUILD_IN_PARALLEL = false;
        
        /// <summary>
        /// When the flag is set, the selector may run on several threads at once, and without
        /// AsOrdered the output order need not match the source order.
        /// </summary>
        public static IEnumerable<T2> SelectResult<T2, T1>(this IEnumerable<T1> source, Func<T1, T2> selector)
        {
            return BUILD_IN_PARALLEL ? source.AsParallel().Select(selector) : source.Select(selector);
        }
    }

}
