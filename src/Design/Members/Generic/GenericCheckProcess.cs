/*
 * Runs the generic member design checks and turns their results into a MemberCheck. TryConstruct
 * wraps the private constructor, which throws when the member's material is invalid. Check passes
 * seven check functions to CheckLimitStates. Each function shown here returns nothing when its
 * parameter group is switched off; otherwise it returns one CheckResult per check point, built
 * from a GenericSpec call or a CheckUnity. The section at each point comes from CrossSection, and
 * GetCheckPoints can narrow the points to a force's extremes.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IXRARIX.Design.Members.Generic
{
    public class GenericCheckProcess : CheckProcess<GenericParameters>
    {
        /// <summary>
        /// Turns a IXRARIXException from construction, such as an invalid material, into an error
        /// string and a null result instead of a throw.
        /// </summary>
        public static GenericCheckProcess TryConstruct(DesignMember member,
            GenericParameters parameters, CancellationToken cancel, out string error)
        {
            // Only IXRARIXException is caught, so any other exception from construction still
            // reaches the caller.
            try
            {
                // The out parameter must be set on every path, so it is cleared before
                // construction can throw.
                error = null;
                return new GenericCheckProcess(member, parameters, cancel);
            }
            catch (IXRARIXException e)
            {
                error = e.Message;
                return null;
            }
        }

        private GenericCheckProcess(DesignMember member, GenericParameters parameters, CancellationToken cancel)
            : base(member, parameters, cancel)
        {
            // IsValid returns null for a valid material; any other value is a message, which is
            // embedded in the exception and surfaces as TryConstruct's error string.
            string validity = Member.Material.IsValid();
            if (validity != null)
                throw new IXRARIXException($"Invalid material in generic design process, {validity}.");
        }

        // Overrides
        protected override MemberCheck Check()
        {
            return CheckLimitStates(CheckSize, CheckDeflection, CheckTorsion,
                CheckCombined, CheckAxial, CheckStrongBending, CheckWeakBending);
        }

        protected override bool ConsidersTaper => true;

        /// <summary>
        /// The depth is null when the section does not implement ICrossSectionProperties.
        /// </summary>
        protected override double? ConstrainedDepth
            => (Member.Section as ICrossSectionProperties)?.Depth;

        protected override double? ConstrainedWidth
            => (Member.Section as ICrossSectionProperties)?.Width;

        // Private
        private IEnumerable<CheckResult> CheckCombined()
        {
            // Combined uses every check point rather than GetCheckPoints, since it mixes Fx, Mz
            // and My and no single force's extreme locates where their combination peaks.
            if (!Parameters.Combined.DoCheck)
                return Enumerable.Empty<CheckResult>();
            return CheckPoints.Select(CheckCombinedHere);
        }

        private CheckResult CheckCombinedHere(
        CheckPoint checkPoint)
        {
            return new CheckResult(
                CheckType.Combined,
                checkPoint,
                GenericSpec.CheckCombined(
                    CrossSection(checkPoint),
                    Force(checkPoint, MemberForce.Fx),
                    Force(checkPoint, MemberForce.Mz),
                    Force(checkPoint, MemberForce.My),
                    Parameters.Combined.TensionLimit,
                    Parameters.Combined.CompressionLimit)
            );
        }

        private IEnumerable<CheckResult> CheckAxial()
        {
            if (!Parameters.Axial.DoCheck)
                return Enumerable.Empty<CheckResult>();
            // Axial results are taken only where GetCheckPoints selects for Fx, which on a
            // prismatic member without CheckAll means the minimum and maximum axial force.
            return GetCheckPoints(MemberForce.Fx).Select(CheckAxialHere);
        }

        private CheckResult CheckAxialHere(CheckPoint checkPoint)
        {
            // The area is read at this check point, so on a tapered member both the spec call and
            // the reported detail use the local section.
            return new CheckResult(
                CheckType.Axial,
                checkPoint,
                GenericSpec.CheckAxial(
                    Force(checkPoint, MemberForce.Fx),
                    CrossSection(checkPoint).Area,
                    Parameters.Axial.TensionLimit,
                    Parameters.Axial.CompressionLimit)
                .WithDetail("Area", CrossSection(checkPoint).Area,
                    ETUnit.AREA_SMALL_UNIT))
                .WithDemandTitle("Demand fa")
                .WithCapacityTitle("Limit Fa");
        }

        private IEnumerable<CheckResult> CheckStrongBending()
        {
            if (!Parameters.StrongBending.DoCheck)
                return Enumerable.Empty<CheckResult>();
            return GetCheckPoints(MemberForce.Mz).Select(CheckStrongBendingHere);
        }

        private CheckResult CheckStrongBendingHere(CheckPoint checkPoint)
        {
            return new CheckResult(
                CheckType.StrongFlexure,
                checkPoint,
                GenericSpec.CheckStrongBending(
                    CrossSection(checkPoint),
                    Force(checkPoint, MemberForce.Mz),
                    Parameters.StrongBending.TensionLimit,
                    Parameters.StrongBending.CompressionLimit))
                .WithDemandTitle("Demand fb")
                .WithCapacityTitle("Capacity Fb");
        }

        private IEnumerable<CheckResult> CheckWeakBending()
        {
            if (!Parameters.WeakBending.DoCheck)
                return Enumerable.Empty<CheckResult>();
            return GetCheckPoints(MemberForce.My).Select(CheckWeakBendingHere);
        }

        private CheckResult CheckWeakBendingHere(CheckPoint checkPoint)
        {
            return new CheckResult(
                CheckType.WeakFlexure,
                checkPoint,
                GenericSpec.CheckWeakBending(
                    CrossSection(checkPoint),
                    Force(checkPoint, MemberForce.My),
                    Parameters.WeakBending.TensionLimit,
                    Parameters.WeakBending.CompressionLimit))
                .WithDemandTitle("Demand fb")
                .WithCapacityTitle("Capacity Fb");
        }

        private IEnumerable<CheckResult> CheckTorsion()
        {
            // Torsion has a single optional limit rather than a GenericLimit, so the check is off
            // when TorsionLimit is null, and the same value is used whatever the sign of Mx.
            if (!Parameters.TorsionLimit.HasValue)
                return Enumerable.Empty<CheckResult>();
            return GetCheckPoints(MemberForce.Mx).Select(CheckTorsionHere);
        }

        private CheckResult CheckTorsionHere(CheckPoint checkPoint)
        {
            return new CheckResult(
                CheckType.Torsion,
                checkPoint,
                new CheckUnity(Force(checkPoint, MemberForce.Mx),
                    Parameters.TorsionLimit.Value,
                    ETUnit.MOMENT_UNIT, "Torsion"))
                .WithDemandTitle("Mz Demand")
                .WithCapacityTitle("Mz Capacity");
        }

        private ISection CrossSection(CheckPoint point)
        {
            // A prismatic member has one section everywhere; a tapered one is sampled at the check
            // point's offset along its length.
            if (!Member.IsTapered)
                return Member.Section;
            return Member.SectionAtOffset(point.Location.Offset);
        }

        private IEnumerable<CheckPoint> GetCheckPoints(MemberForce force)
        {
            // Without CheckAll, a prismatic member is checked only at the two extremes of the
            // force, after HasDemand drops those without demand, so it gives at most two results
            // per check. A tapered member always gets every check point, because its section
            // changes along the length and the largest force need not give the largest stress.
            if (!CheckAll && !Member.IsTapered)
                return new Demand[]
                    {
                        MemberExtreme(force, ExtremeMethod.Minimum),
                        MemberExtreme(force, ExtremeMethod.Maximum)
                    }.Enumerate().Where(d => HasDemand(d)).Select(d => d.Point);
            return CheckPoints;
        }
    }
}
