/*
 * Runs the wood design checks for one member. A specification chosen by the code type supplies the
 * formulas, and a WoodShape built from the member's section and material is passed to every call.
 * Check runs the limit states through the base CheckLimitStates, then attaches an optional size
 * warning, then merges duplicate wood factors in each result's details. Each per-point check reads
 * forces at check points and gets a load duration factor from the demand's parent. It records that
 * factor on the unity under the label "Lambda" or "CD". Instances come only from TryConstruct,
 * because the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Wood
{
    public class WoodCheckProcess : CheckProcess<WoodParameters>
    {
        /// <summary>
        /// Built once in the constructor from the section, the material, the tension-flange side
        /// and the multi-piece lamination flag. Every specification call receives this same shape.
        /// </summary>
        private readonly WoodShape mShape;
        /// <summary>
        /// Selected by Parameters.CodeType. All strength, deflection, size and load-duration
        /// formulas go through this object.
        /// </summary>
        private readonly IWoodSpec mSpecification;

        /// <summary>
        /// Construction errors of the IXRARIXException type become an error string and a null
        /// return, so callers must check for null. Other exceptions still propagate.
        /// </summary>
        public static WoodCheckProcess TryConstruct(DesignMember member, WoodParameters parameters,
                                                    CancellationToken cancel, out string error)
        {
            try
            {
                error = null;
                return new WoodCheckProcess(member, parameters, cancel);
            }
            catch (IXRARIXException e)
            {
                error = e.Message;
                return null;
            }
        }

        private WoodCheckProcess(DesignMember member, WoodParameters parameters, CancellationToken cancel) 
                                    : base(member, parameters, cancel)
        {
            // Member and Parameters are read here after the base constructor has run. Both fields
            // are assigned here, so every check method can rely on them.
            mSpecification = WoodCodes.GetSpecification(parameters.CodeType);

            mShape = new WoodShape(Member.Section, Member.Material, Parameters.TensionFlangeOnBottom,
                                   Parameters.ConfigParams.HasMultiPieceLams);
        }

        protected override MemberCheck Check()
        {
            // The order matters. The strength results are built first, the warning is added to
            // them, and CleanDetails runs last so it sees the details of every check.
            return CheckMemberStrength()
                  .Map(_ => WithSizeWarning(_))
                  .Map(CleanDetails);
        }

        private MemberCheck CheckMemberStrength()
        {
            // Each limit state is handed over as a method group, not as a result. Each one
            // produces its CheckResult sequence only when it is invoked.
            return CheckLimitStates(CheckSize,
                                    CheckDeflection,
                                    CheckCombined,
                                    CheckAxial,
                                    CheckStrongBending,
                                    CheckWeakBending,
                                    CheckShear,
                                    CheckBearing);
        }

        /// <summary>
        /// The constrained dimensions come from the shape's actual depth and width, not from
        /// nominal section values.
        /// </summary>
        protected override double? ConstrainedDepth => mShape.ActualD;

        protected override double? ConstrainedWidth => mShape.ActualB;

        protected override DeflectionScale GetDeflectionRatio(bool isWeakCheck)
        {
            // isWeakCheck selects the axis. The specification returns the modulus factor together
            // with its explanatory details, and both go into the DeflectionScale.
            var (scale, details) = mSpecification.ModulusOfElasticityFactor(mShape, Parameters, isWeakCheck);

            return new DeflectionScale(scale, details);
        }

        protected override double ForceScaleFactor(MemberDemands demands)
        {
            // This is the reciprocal of the load duration factor. For example, CD = 1.25 gives 0.8
            // and CD = 0.9 gives about 1.11. ShearLocations passes this method to
            // DemandSearch.Extreme as its scaling function.
            return 1 / GetCD(demands);
        }

        private IEnumerable<CheckResult> CheckCombined()
        {
            // The combined check runs only at points where at least two of Fx, Mz and My are
            // significant.
            return CheckPoints.Where(cp => NeedCombinedCheck(cp))
                              .Select(cp => CheckCombinedHere(cp));
        }

        private CheckResult CheckCombinedHere(CheckPoint checkPoint)
        {
            // The bracing lengths are computed once per point. The same lengths feed the
            // specification and both reporting steps.
            return WoodUnbracedLengths(checkPoint).Map(lengths =>
                        new CheckResult(CheckType.Combined, checkPoint,
                                        mSpecification.CheckCombined(mShape, Parameters,
                                                                     Force(checkPoint, MemberForce.Fx),
                                                                     Force(checkPoint, MemberForce.Mz),
                                                                     Force(checkPoint, MemberForce.My),
                                                                     lengths, GetCD(checkPoint.Result))
                                                       .WithFactor(CD_Lambda, GetCD(checkPoint.Result))
                                                       .Map(unity => ReportAxial(unity, lengths, false))
                                                       .Map(unity => ReportBending(unity, lengths))));
        }

        private bool NeedCombinedCheck(CheckPoint checkPoint)
        {
            // Count > 1 means two or more components are nonzero. For example, Fx = 0, Mz = 5 and
            // My = 0.00005 give a count of one, so that point gets no combined check.
            return MoreLinq.Enumerate(MemberForce.Fx, MemberForce.Mz, MemberForce.My)
                           .Select(component => Force(checkPoint, component))
                           .Count(_ => Combined_Significant(_)) > 1;
        }

        private static bool Combined_Significant(double value)
        {
            // The tolerance is an absolute 0.0001 in whatever force units the results carry.
            return !DoubleUtility.IsZeroWithTolerance(value, 0.0001);
        }

        private IEnumerable<CheckResult> CheckAxial()
        {
            return CheckPoints.Where(cp => HasDemand(cp, MemberForce.Fx))
                              .Select(CheckAxialHere);
        }

        private CheckResult CheckAxialHere(CheckPoint checkPoint)
        {
            return new CheckResult(CheckType.Axial, checkPoint,
                                   CheckAxialHere(checkPoint, Force(checkPoint, MemberForce.Fx),
                                                  GetCD(checkPoint.Result)))
                      .WithDemandTitle("Demand fa")
                      .WithCapacityTitle("Capacity Fa");
        }

        private CheckUnity CheckAxialHere(CheckPoint checkPoint, double fx, double cd)
        {
            // A negative Fx is treated as compression. Zero and positive values go to the tension
            // check.
            if (fx < 0)
                return CheckCompressionHere(checkPoint, fx, cd);

            return CheckTensionHere(checkPoint, fx, cd);
        }

        private CheckUnity CheckCompressionHere(CheckPoint checkPoint, double fx, double cd)
        {
            // Only compression needs bracing lengths. KLz and KLy are taken from the lengths for
            // the current offset.
            return WoodUnbracedLengths(checkPoint).Map(
                                lengths => mSpecification.CheckCompression(mShape, Parameters,
                                                                           fx, cd, lengths.KLz, lengths.KLy)
                                                         .WithFactor(CD_Lambda, cd)
                                                         .Map(_ => ReportAxial(_, lengths, false)));
        }

        private CheckUnity CheckTensionHere(CheckPoint checkPoint, double fx, double cd)
        {
            return mSpecification.CheckTension(mShape, Parameters, Math.Abs(fx), cd)
                                 .WithFactor(CD_Lambda, cd);
        }

        private IEnumerable<CheckResult> CheckStrongBending()
        {
            return CheckPoints.Where(cp => HasDemand(cp, MemberForce.Mz))
                              .Select(CheckStrongBendingHere);
        }

        private CheckResult CheckStrongBendingHere(CheckPoint checkPoint)
        {
            return new CheckResult(CheckType.StrongFlexure, checkPoint,
                                   StrongBendingUnity(checkPoint, WoodUnbracedLengths(checkPoint),
                                                      GetCD(checkPoint.Result)))
                      .WithDemandTitle("Demand fbz")
                      .WithCapacityTitle("Capacity Fbz");
        }

        private CheckUnity StrongBendingUnity(CheckPoint checkPoint, BracingLengths lengths, double cd)
        {
            return mSpecification.CheckStrongBending(mShape, Parameters, Force(checkPoint, MemberForce.Mz), lengths, cd)
                                 .WithFactor(CD_Lambda, cd)
                                 .Map(_ => ReportBending(_, lengths));
        }

        private IEnumerable<CheckResult> CheckWeakBending()
        {
            // The locations come from the base class's WeakBendingCheckLocations. They are not
            // filtered by HasDemand here, unlike the axial and strong-bending checks.
            return WeakBendingCheckLocations().Select(CheckWeakBendingHere);
        }

        private CheckResult CheckWeakBendingHere(CheckPoint checkPoint)
        {
            return new CheckResult(CheckType.WeakFlexure, checkPoint,
                                   WeakBendingUnity(checkPoint, GetCD(checkPoint.Result)))
                      .WithDemandTitle("Demand fby")
                      .WithCapacityTitle("Capacity Fby");
        }

        private CheckUnity WeakBendingUnity(CheckPoint checkPoint, double cd)
        {
            // Weak-axis bending receives the full member length instead of bracing lengths.
            return mSpecification.CheckWeakBending(mShape, Parameters, Force(checkPoint, MemberForce.My),
                                                   cd, Member.Length)
                                 .WithFactor(CD_Lambda, cd);
        }

        private IEnumerable<CheckResult> CheckShear()
        {
            // Strong shear pairs Vy with the shape's StrongDepth, and weak shear pairs Vz with
            // WeakDepth. The strong results come first in the concatenated sequence.
            return CheckShear(MemberForce.Vy, mShape.StrongDepth, CheckStrongShearHere)
                          .Concat(CheckShear(MemberForce.Vz, mShape.WeakDepth, CheckWeakShearHere));
        }

        private IEnumerable<CheckResult> CheckShear(MemberForce type, double d,
                                                    Func<Demand, CheckResult> checker)
        {
            return ShearLocations(pt => Force(pt, type), d).Select(checker);
        }

        private CheckResult CheckStrongShearHere(Demand demand)
        {
            return new CheckResult(CheckType.StrongShear, demand.Point, 
                                    ShearUnity(demand, GetCD(demand.Point.Result), false))
                      .WithDemandTitle("Demand fvy")
                      .WithCapacityTitle("Capacity Fvy");
        }

        private CheckResult CheckWeakShearHere(Demand demand)
        {
            return new CheckResult(CheckType.WeakShear, demand.Point, 
                                    ShearUnity(demand, GetCD(demand.Point.Result), true))
                      .WithDemandTitle("Demand fvz")
                      .WithCapacityTitle("Capacity Fvz");
        }

        private CheckUnity ShearUnity(Demand demand, double cd, bool isWeak)
        {
            return mSpecification.CheckShear(mShape, Parameters, demand.Value, isWeak, cd)
                                 .WithFactor(CD_Lambda, cd);
        }

        /// <summary> Returns demand values in wood section to check for shear. </summary>
        private IEnumerable<Demand> ShearLocations(Func<CheckPoint, double> force, double d)
        {
            // For example, take a length of 10, bearing lengths of 0.5 at each end, d = 1 and both
            // ignore flags set. Then start = 1.5 and end = 8.5.
            var start = ShearStartX(d);
            var end = ShearEndX(d);

            // On short members the trimmed range can collapse or invert. In that case no shear
            // check is produced for this direction.
            if (start >= end)
                return Enumerable.Empty<Demand>();

            if (!CheckAll)
            {
                // Without CheckAll, only the single extreme by absolute value is kept, using the
                // 1/CD scaling. It is dropped if HasDemand rejects it, so this yields zero or one
                // demand.
                return DemandSearch.Extreme(CheckPoints(start, end), ForceScaleFactor, ExtremeMethod.Absolute)
                                   .Map(_ => HasDemand(_) ? _.SequenceOne() : Enumerable.Empty<Demand>());
            }

            return CheckPoints(start, end);

            // This local function takes its own start and end parameters. It captures the force
            // selector, so each demand carries the force value for the axis being checked.
            IEnumerable<Demand> CheckPoints(double start, double end)
            {
                return DemandSearch.CheckPoints(DesiredResults, start, end)
                                   .Select(_ => new Demand(force(_), _));
            }
        }

        private double ShearStartX(double d)
        {
            return Parameters.IgnoreShearFromStartToD ? XStart + d : XStart;
        }

        private double ShearEndX(double d)
        {
            return Parameters.IgnoreShearFromDToEnd ? XEnd - d : XEnd;
        }

        private double XStart => Parameters.BearingLengthStart;
        /// <summary>
        /// The end limit is measured from the member start, so this is the length minus the end
        /// bearing length.
        /// </summary>
        private double XEnd => Member.Length - Parameters.BearingLengthEnd;

        private IEnumerable<CheckResult> CheckBearing()
        {
            // && binds tighter than ||. A point qualifies when start bearing is enabled and the
            // point is at the start, or when end bearing is enabled and the point is at the end.
            return CheckPoints.Where(c => Parameters.CheckBearingAtStart && AtStartLocation(c) ||
                                          Parameters.CheckBearingAtEnd && AtEndLocation(c))
                              .Select(CheckBearingHere);
        }

        private CheckResult CheckBearingHere(CheckPoint checkPoint)
        {
            return new CheckResult(CheckType.WoodBearing, checkPoint,
                                   BearingUnity(checkPoint))
                      .WithDemandTitle("Demand fcp")
                      .WithCapacityTitle("Capacity Fcp");
        }

        private CheckUnity BearingUnity(CheckPoint checkPoint)
        {
            const MemberForce Vy = MemberForce.Vy;
            const MemberForce Vz = MemberForce.Vz;

            // The bearing reaction is read as Vy or Vz according to BearingForceIsVy. atStart
            // tells the specification which end's bearing data to use.
            return mSpecification.CheckBearing(mShape, Parameters, Force(checkPoint, 
                                                    Parameters.BearingForceIsVy ? Vy : Vz),
                                        atStart: AtStartLocation(checkPoint));
        }

        private bool AtStartLocation(CheckPoint cp)
        {
            // A point counts as the start when its offset is within DoubleUtility.Tolerance of
            // zero.
            return cp.Location.Offset <= DoubleUtility.Tolerance;
        }

        private bool AtEndLocation(CheckPoint cp)
        {
            // A point counts as the end when its offset is within the same tolerance of the member
            // length.
            return cp.Location.Offset >= Member.Length - DoubleUtility.Tolerance;
        }

        /// <summary>
        /// Only the label changes with the specification level. The numeric value attached under it
        /// is always GetCD's result.
        /// </summary>
        private string CD_Lambda => Parameters.SpecLevel == SpecificationLevel.Strength ? "Lambda" : "CD";

        private double GetCD(MemberDemands demands)
        {
            // The factor depends only on demands.Parent. Check points under the same parent
            // therefore share one factor.
            return mSpecification.LoadDurationFactor(demands.Parent);
        }

        private BracingLengths WoodUnbracedLengths(CheckPoint checkPoint)
        {
            // The unbraced lengths are looked up from the point's offset together with its
            // strong-axis moment.
            return UnbracedLengths(checkPoint.Location.Offset, Force(checkPoint, MemberForce.Mz));
        }

        private MemberCheck WithSizeWarning(MemberCheck result)
        {
            // A null warning leaves the result unchanged. Otherwise the result gains that warning.
            return SizeWarning().Map(warning => warning == null ? result : result.WithWarning(warning));
        }

        private string SizeWarning()
        {
            // When size constraints are neglected, the specification is not consulted for a
            // warning at all.
            if (Parameters.NeglectMaterialSizeConstraints)
                return null;

            return mSpecification.SizeWarning(mShape);
        }

        private static MemberCheck CleanDetails(MemberCheck result)
        {
            var checks = new List<CheckResult>();

            foreach (var check in result.Checks)
            {
                // WoodFactor details are grouped by name and each group keeps its smallest value.
                // For example, CD entries of 1.0 and 1.25 collapse to a single CD of 1.0.
                // Non-WoodFactor details are appended after the merged factors in their original
                // order.
                ImmutableList<Detail> details = check.Unity.Details
                                                             .Select(detail => detail as WoodFactor)
                                                             .Where(detail => detail != null)
                                                             .GroupBy(detail => detail.Name)
                                                             .Select(group => new WoodFactor(
                                                                                        group.Key,
                                                                                        group.Min(detail => detail.Value)))
                                                             .ToImmutableList<Detail>()
                                                             .AddRange(check.Unity.Details.Where(detail => !(detail is WoodFactor)));

                // Each check is rebuilt with the merged details. ReplaceResults then swaps in the
                // whole list, so the number of checks is unchanged.
                checks.Add(check.WithUnity(check.Unity.WithReplacedDetails(details)));
            }

            return result.ReplaceResults(checks);
        }
    }
}
