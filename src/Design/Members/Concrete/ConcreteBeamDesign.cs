/*
 * Searches for beam reinforcement that passes the design checks. It first builds the beam to get
 * its width and height. It then sizes the top continuous bars with a top-only check, the bottom
 * continuous bars with a bottom-only check, and the stirrup spacing with a shear-only check. Each
 * search takes the first candidate whose worst unity is below UnitySuccessLimit. The results are
 * folded into the parameters in that order, so the shear search sees the designed bars, and a full
 * MemberChecker run must pass at the end. A failure at any step gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.Design.Members.Concrete
{
    public
    class ConcreteBeamDesign
    {
        public class ReinforcementResult
        {
            private readonly BeamReinforcement bending;
            private readonly ShearReinforcement shear;
            private readonly MemberCheck check;

            public BeamReinforcement Bending => bending;

            public ShearReinforcement Shear => shear;

            public MemberCheck Check => check;

            public ReinforcementResult(MemberCheck check, BeamReinforcement bending, ShearReinforcement shear)
            {
                this.check = check;
                this.bending = bending;
                this.shear = shear;
            }

            /// <summary>
            /// Av is divided by the Center spacing as a nullable double. When that spacing is null
            /// the quotient is null, and 1 is shown instead.
            /// </summary>
            public override string ToString()
            {
                return "Bottom Reinf. = " + Bending.BarSet(BeamBarLocation.BottomContinuous).Text(true) +
                       " \nTop Reinf. = " + Bending.BarSet(BeamBarLocation.TopContinuous).Text(true) +
                       " \nShear Av/s = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT,
                           Shear.Stirrup.Av / Shear?.Spacing(BeamRegion.Center) ?? 1,
                           ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) +
                       " \nUnity = " + Unit.show(ETUnit.UNITLESS_UNIT, Check.WorstUnity,
                           ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
            }
        }
        
        public static ReinforcementResult DesignReinforcement(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel)
        {
            ConcreteBeam beam = GetBeam(member, parameters, cancel);
            if (beam != null)
            {
                BeamReinforcement bendingTop = DesignBending(member, parameters, cancel, beam.Bw, CheckTop, BeamBarLocation.TopContinuous);
                if (bendingTop != null)
                {
                    BeamReinforcement bendingBottom = DesignBending(member, parameters, cancel, beam.Bw, CheckBottom, BeamBarLocation.BottomContinuous);
                    if (bendingBottom != null)
                    {
                        // Rebuilds the reinforcement from Empty, so only the two designed
                        // continuous sets and the original Fy carry into the shear design and the
                        // final check. Any other bar locations in the incoming parameters are
                        // dropped.
                        parameters = parameters.With(
                        BeamReinforcement.Empty
                        .With(BeamBarLocation.TopContinuous, bendingTop.BarCount(BeamBarLocation.TopContinuous), bendingTop.BarSize(BeamBarLocation.TopContinuous))
                        .With(BeamBarLocation.BottomContinuous, bendingBottom.BarCount(BeamBarLocation.BottomContinuous), bendingBottom.BarSize(BeamBarLocation.BottomContinuous))
                        .With(parameters.Reinforcement.Fy)
                        );
                        ShearReinforcement shear = DesignShear(member, parameters, cancel, beam.Height);
                        if (shear != null)
                        {
                            parameters = parameters.With(shear);
                            MemberCheck results = MemberChecker.Check(member, parameters, cancel);
                            // The final check uses the same strict limit as the searches: a null
                            // result, or a unity at or above the limit, gives null.
                            if (results is object && results.WorstUnity < parameters.UnitySuccessLimit)
                            {
                                return new ReinforcementResult(results, parameters.Reinforcement, parameters.Stirrups);
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Candidates are sorted smallest first by summed top and bottom continuous area, then
        /// checked lazily, so the checker runs only until the first set passes. Null means none
        /// passed. Each candidate replaces the whole reinforcement in the parameters it is checked
        /// with.
        /// </summary>
        private static BeamReinforcement DesignBending(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel, 
            double width, Func<DesignMember, ConcreteBeamParameters, CancellationToken, MemberCheck> checker, BeamBarLocation location)
        {
            return SequenceBending(width, parameters.Cover.Side, parameters.MetricRebarSizes, location, parameters.Reinforcement.Fy)
                .OrderBy(r => r.As(BeamBarLocation.TopContinuous) + r.As(BeamBarLocation.BottomContinuous))
                .Select(reinf => new { Reinf = reinf, Check = checker(member, parameters.With(reinf), cancel) })
                .FirstOrDefault(c => c.Check.WorstUnity < parameters.UnitySuccessLimit)?.Reinf;
        }

        private static MemberCheck CheckTop(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel)
        {
            return Check(member, parameters, cancel, ConcreteBeamCheckProcess.TryConstructTopOnly);
        }

        private static MemberCheck CheckBottom(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel)
        {
            return Check(member, parameters, cancel, ConcreteBeamCheckProcess.TryConstructBottomOnly);
        }

        /// <summary>
        /// For each size that suits the width and matches the metric setting, yields bar counts 0
        /// and 2 up to DesiredLimit minus 1. Enumerable.Range stops before its count, and a count
        /// of 1 is skipped.
        /// </summary>
        private static IEnumerable<BeamReinforcement> SequenceBending(double width, double sideCover, bool metric, 
            BeamBarLocation location, double fy)
        {
            return Rebar.Sizes.Where(size => Rebar.LargeEnoughForWidth(size, width) && Rebar.IsMetric(size) == metric)
                .SelectMany(size => Enumerable.Range(0, DesiredLimit(size, width, sideCover))
                    .Where(count => count != 1)
                    .Select(count => InitialRebar(location, fy).With(location, count, size)));

        }

        /// <summary>
        /// The location not being designed holds two REBAR_3 bars. A top-only search therefore runs
        /// against that fixed bottom set, and a bottom-only search against that fixed top set.
        /// </summary>
        private static BeamReinforcement InitialRebar(BeamBarLocation location, double fy)
        {
            return(location == BeamBarLocation.TopContinuous ? BeamBarLocation.BottomContinuous : BeamBarLocation.TopContinuous)
                .Map(otherLoc => BeamReinforcement.Empty.With(otherLoc, 2, RebarSize.REBAR_3).With(fy));
        }

        /// <summary>
        /// Example: if RowLimit is 6, WidthLimit is 12. REBAR_3 and REBAR_4 are capped at 4, so
        /// SequenceBending tries 0, 2 and 3 of them, while other sizes try 0 and 2 through 11.
        /// </summary>
        private static int DesiredLimit(RebarSize size, double width, double sideCover)
        {
            var limit = WidthLimit(size, width, sideCover);
            return size == RebarSize.REBAR_3 || size == RebarSize.REBAR_4 ? System.Math.Min(4, limit) : limit;
        }

        private static int WidthLimit(RebarSize size, double width, double sideCover) =>
            2 * RowLimit(size, width, sideCover);

        /// <summary>
        /// This is the number of bars that fit in one row after side cover. Each bar takes its
        /// diameter plus 1 of spacing, and the result is rounded down. For a width of 12, side cover
        /// of 1.5 and diameter 0.5, that is floor(10/1.5) = 6.
        /// </summary>
        private static int RowLimit(RebarSize size, double width, double sideCover) =>
            (int)System.Math.Floor((width - 2 * sideCover + 1) / (Rebar.RebarDiameter(size) + 1));

        private static ShearReinforcement DesignShear(
            DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel, double height)
        {
            return SequenceShear(height, parameters.Stirrups.Stirrup)
                .Select(reinf => new { Reinf = reinf, Check = Check(member, parameters.With(reinf), cancel, ConcreteBeamCheckProcess.TryConstructShearOnly) })
                .FirstOrDefault(c => c.Check.WorstUnity < parameters.UnitySuccessLimit)?.Reinf;
        }

        /// <summary>
        /// After reversal the null spacing is tried first, then the widest real spacing down to 2.
        /// Every region gets the same spacing and the parameters' stirrup. Example: height 5.5
        /// gives null, 5, 4, 3, 2.
        /// </summary>
        private static IEnumerable<ShearReinforcement> SequenceShear(double height, Stirrup stirrup)
        {
            return
                Spacings(height)
                .Reverse()
                .Select(s => ShearReinforcement.Empty
                    .WithStirrup(stirrup)
                    .WithSpacing(BeamRegion.Left, s)
                    .WithSpacing(BeamRegion.Center, s)
                    .WithSpacing(BeamRegion.Right, s));
        }

        /// <summary>
        /// Yields whole steps from 2 while below the height, then null. A height of 2 or less
        /// yields only null.
        /// </summary>
        private static IEnumerable<double?> Spacings(double height) 
        {
            double spacing = 2.0;
            while (spacing < height)
            {
                yield return spacing;
                spacing+=1.0;
            }
            yield return null;
        }

        /// <summary>
        /// Matches the ConcreteBeamCheckProcess TryConstruct variants, which report failure through
        /// the out reason.
        /// </summary>
        private
        delegate ConcreteBeamCheckProcess ProcessCtor(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel, 
            out string failureReason);

        /// <summary>
        /// A null failure reason means the process is usable and its unity is computed. Otherwise
        /// the reason is wrapped in a MemberCheck for the member ID.
        /// </summary>
        private static MemberCheck Check(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel, ProcessCtor ctor)
        {
            ConcreteBeamCheckProcess process = ctor(member, parameters, cancel, out string failureReason);
            if (failureReason == null)
            {
                return process.CalculateUnity();
            }
            return new MemberCheck(member.ID, failureReason);
        }

        /// <summary>
        /// Returns the beam only when the check process was built without a failure reason;
        /// otherwise null.
        /// </summary>
        private static ConcreteBeam GetBeam(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel)
        {
            var proc = ConcreteBeamCheckProcess.TryConstruct(member, parameters, cancel, out string failureReason);
            return failureReason == null ? proc.Beam : null;
        }
    }
}
