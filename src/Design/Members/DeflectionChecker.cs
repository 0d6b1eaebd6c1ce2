/*
 * Checks a member's deflections against strong-axis and weak-axis limits and reports one
 * CheckResult per checked point. The static Check builds one checker per axis and joins their
 * lazily produced results. The two checkers differ only in limit, scale and the displacement they
 * read: Dy for strong, Dz for weak. Each checker keeps only non-seismic deflection cases that
 * match the live load reduction, then takes either every point or the single largest deflection
 * per case type. A point's demand is its displacement times the scale, and its capacity comes from
 * the limit for that point's case type and the member length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Design.Model;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

using ET = IXRARIX.Core.Units.ETUnit;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// Checks deflections for a given set of results and limits.
    /// </summary>
    public class DeflectionChecker
    {
        /// <summary>
        /// Cited on every unity this class produces, including the no-cases alert.
        /// </summary>
        public const string REFERENCE = "IBC 1604.3.1";

        private readonly DeflectionLimit mLimit;
        private readonly bool mIsWeak;
        private readonly double mMemberLength;
        private readonly IReadOnlyList<MemberDemands> mAnalysisResults;
        private readonly DeflectionScale mScale;
        private readonly bool mCheckAll;
        private readonly double? mLiveLoadReduction;

        /// <summary>
        /// Identifies the demand checking envelopes for all the cases.
        /// </summary>
        /// <param name="strong">The deflection limits for the strong axis direction.</param>
        /// <param name="weak">The deflection limits for the weak axis direction.</param>
        /// <param name="analysisResults">The analysis results containing deflections.</param>
        /// <param name="memberLength">The member length.</param>
        /// <param name="strongScale">The number to multiple the strong list results by.</param>
        /// <param name="weakScale">The number to multiple the weak list results by.</param>
        public static IEnumerable<CheckResult> Check(DeflectionLimit strong, DeflectionLimit weak, double memberLength,
            IReadOnlyList<MemberDemands> analysisResults, DeflectionScale strongScale, DeflectionScale weakScale,
            bool checkAll, double? liveLoadReduction)
        {
            // Nothing is computed here: CheckDeflection is an iterator, so filtering and unity
            // calculation run only when the caller enumerates the returned sequence.
            IEnumerable<CheckResult> strongResults = new DeflectionChecker(strong, isWeak: false, memberLength: memberLength,
                analysisResults: analysisResults, scale: strongScale, checkAll: checkAll, liveLoadReduction: liveLoadReduction).CheckDeflection();

            IEnumerable<CheckResult> weakResults = new DeflectionChecker(weak, isWeak: true, memberLength: memberLength,
                analysisResults: analysisResults, scale: weakScale, checkAll: checkAll, liveLoadReduction: liveLoadReduction).CheckDeflection();

            return strongResults.Concat(weakResults);
        }

        private DeflectionChecker(DeflectionLimit limit, bool isWeak, double memberLength,
            IReadOnlyList<MemberDemands> analysisResults, DeflectionScale scale, bool checkAll, double? liveLoadReduction)
        {
            // Length must be positive because it feeds both the limit calculation and the L/Δ
            // ratio.
            Debugging.AssertCondition(memberLength > 0.0, "member length sent to " + nameof(DeflectionChecker));
            Debugging.AssertObject(analysisResults, "analysis results sent to " + nameof(DeflectionChecker));
            Debugging.AssertObject(scale, "strongScale sent to " + nameof(DeflectionChecker));

            mLimit = limit;
            mIsWeak = isWeak;
            mMemberLength = memberLength;
            mAnalysisResults = analysisResults;
            mScale = scale;
            mCheckAll = checkAll;
            mLiveLoadReduction = liveLoadReduction;
        }

        private IEnumerable<CheckResult> CheckDeflection()
        {
            // A null limit for an axis yields no results at all for that axis, not even the
            // no-cases alert.
            if (HasLimit)
            {
                foreach (var demand in Locations)
                    yield return new CheckResult(Type, demand, Unity(demand));

                // returning none provides no check mark in the UI, so add an alert.
                if (!Locations.Any())
                    yield return NoCases(Type);
            }
        }

        /// <summary>
        /// A standard check result indicating no deflection load combinations have been identified.
        /// </summary>
        public static CheckResult NoCases(CheckType type)
        {
            return new CheckResult(type, null,
                new CheckUnity(0.0, ET.LENGTH_SMALL_UNIT, REFERENCE, "No deflection load combinations are defined in the Load Case Manager."));
        }

        private CheckUnity Unity(CheckPoint point)
        {
            // For example, a displacement of 0.25 with a scale of 2.0 gives a demand of 0.5.
            double demand = Deflection(point) * Scale;

            // Attaches the scale's details and, only for a non-zero demand, the span ratio L/Δ: a
            // length of 240 with a demand of 0.5 gives 480, and a zero demand skips the ratio
            // rather than divide by zero.
            return new CheckUnity(demand, Capacity(point), ET.LENGTH_SMALL_UNIT, REFERENCE)
                .WithDetails(mScale.Details)
                .MapIf(demand.NotZero(), unity => unity.WithDetail("L/Δ", Math.Abs(mMemberLength / demand), ET.UNITLESS_UNIT));
        }

        private double Deflection(CheckPoint point)
        {
            // The third argument is the negation of the limit's IsMemberDeflection flag, so the
            // limit decides which displacement measure is read.
            return point.Result.Displacement(point.Location, Direction, !mLimit.IsMemberDeflection);
        }

        private double Capacity(CheckPoint point)
        {
            // Each point is judged against the limit for its own case type.
            return mLimit.Limit(CaseType(point.Result), mMemberLength);
        }

        /// <summary>
        /// With mCheckAll, every point of every filtered result is checked. Otherwise only one
        /// extreme point per entry in DeflectionTypes.CaseTypes is checked, so results whose case
        /// type is missing from that list are checked only in the first mode.
        /// </summary>
        private IEnumerable<CheckPoint> Locations { get { return mCheckAll ? DeflectionResults.CheckPoints() : Extremes(); } }
        /// <summary>
        /// Case types with no points give null and are dropped here.
        /// </summary>
        private IEnumerable<CheckPoint> Extremes() => DeflectionTypes.CaseTypes.Select(type => ExtremeByType(type)).Where(pt => pt != null);

        private CheckPoint ExtremeByType(DeflectionCaseType type) => ResultsByType(type).CheckPoints().Map(Extreme);

        /// <summary>
        /// Gets the maximum absolute value point among the given points.
        /// </summary>
        private CheckPoint Extreme(IEnumerable<CheckPoint> points)
        {
            var demands = points.Select(pt => new Demand(Deflection(pt), pt));
            // Selects by absolute value, so a large negative deflection can outrank a smaller
            // positive one; gives null when Extreme finds nothing.
            return demands.Extreme(d => Scale, ExtremeMethod.Absolute)?.Point;
        }

        private IEnumerable<MemberDemands> ResultsByType(DeflectionCaseType caseType)
            => DeflectionResults.WithParent(p => CaseType(p) == caseType);

        /// <summary>
        /// Every path through Locations uses this filter: deflection cases only, non-seismic, and
        /// matching the given live load reduction.
        /// </summary>
        private IEnumerable<MemberDemands> DeflectionResults =>
            mAnalysisResults.WithDeflectionCases().WithSeismicType(false).WithLiveLoadMatch(mLiveLoadReduction);

        private bool HasLimit { get { return mLimit != null; } }

        private CheckType Type { get { return mIsWeak ? CheckType.WeakDeflection : CheckType.StrongDeflection; } }
        private MemberDisplacement Direction { get { return mIsWeak ? MemberDisplacement.Dz : MemberDisplacement.Dy; } }

        private double Scale { get { return mScale.Scale; } }

        private static DeflectionCaseType CaseType(MemberDemands result)
            => CaseType(result.Parent);
        /// <summary>
        /// A result with a null parent is treated as Other.
        /// </summary>
        private static DeflectionCaseType CaseType(DemandParent parent)
            => parent?.DeflectionType ?? DeflectionCaseType.Other;
    }
}
