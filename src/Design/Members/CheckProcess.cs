using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members {
    /// <summary>
    /// Super-class of all design checks for individual members.
    /// </summary>
    /// <remarks>
    /// This is in contrast to the parameter classes, which include general parameters for all member checks,
    /// and then more specific parameters in sub-classes.
    /// 
    /// Things you want to put in this super-class:
    /// 
    /// - Things that the major sub-classes need for their own processes.
    /// For example, the strong-axis and weak-axis check sub-classes
    /// might re-use the same helper methods, which would therefore go here.
    /// 
    /// - Things that all checks need.
    /// For example, a couple of the shear check methods
    /// are always called.
    /// 
    /// Things you don’t want to put here:
    /// 
    /// - Things that only a few sub-classes doesn’t need,
    /// which only make the sub-class a few lines shorter.
    /// </remarks>
    public abstract partial class CheckProcess<TParameters> : IDesignProcess
        where TParameters : DesignParameters {
        private readonly DesignMember mMember;

        private readonly TParameters mParameters;

        private readonly CancellationToken mCancel;

        private readonly Dictionary<CbInput, MomentDistribution> mCbCache;

        /// <summary>
        /// The member being checked.
        /// </summary>
        protected DesignMember Member { get { return mMember; } }

        /// <summary>
        /// The design parameters being used.
        /// </summary>
        protected TParameters Parameters { get { return mParameters; } }

        /// <summary>
        /// The cancellation object used to monitor the design processes.
        /// </summary>
        protected CancellationToken Cancel { get { return mCancel; } }

        /// <summary>
        /// Each process is a one-shot thing to calculate the unity of a
        /// single member (and creating an instance of the class, of
        /// course).
        /// </summary>
        protected CheckProcess(DesignMember member,
                               TParameters parameters,
                               CancellationToken cancel) {
            Debugging.AssertObject(member, "member sent to CheckProcess");
            Debugging.AssertObject(parameters, "parameters sent to CheckProcess");
            // IsValid returns null when the parameters are valid and an error otherwise.
            Debugging.AssertCondition(parameters.IsValid() == null, "parameters should be valid in CheckProcess.");
            Debugging.AssertObject(cancel, "cancel sent to CheckProcess");

            mMember = member;
            mParameters = parameters;
            mCancel = cancel;
            mCbCache = new Dictionary<CbInput, MomentDistribution>();
        }

        /// <summary>
        /// Indicates whether the sub-class deals with taper or not.
        /// </summary>
        protected virtual bool ConsidersTaper { get { return false; } }

        /// <summary>
        /// Asks the sub-class for the factor used to scale the forces of the given result
        /// when searching for extremes.
        /// </summary>
        protected virtual double ForceScaleFactor(MemberDemands result) {
            // The default of 1.0 ranks extremes by raw force; sub-classes scale each result so
            // that different cases compare on the same basis.
            return 1.0;
        }

        /// <summary>
        /// Asks the subclass what to use for the deflection limit and with what defined direction (strong, weak or
        /// none).
        /// </summary>
        protected virtual DeflectionScale GetDeflectionRatio(bool isWeakCheck) {
            return DeflectionScale.One;
        }

        /// <summary>
        /// The section being checked.
        /// </summary>
        protected ISection Section { get { return Member.Section; } }

        /// <summary>
        /// The material being checked.
        /// </summary>
        protected Material Material { get { return Member.Material; } }

        /// <summary>
        /// The bracing of the member.
        /// </summary>
        protected Bracing Bracing { get { return Member.Bracing; } }

        /// <summary>
        /// Find out if we should be checking all the detail checks or not.
        /// 
        /// Only matters when there’s no solution yet
        /// and there's a possibility of reporting the first violation - which is
        /// much faster than calculating every check.
        /// </summary>
        protected virtual bool CheckAll { get { return Parameters.CheckLevel == CheckLevel.All; } }

        /// <summary>
        /// Perform the basic checks that are shared amongst the design services.
        /// </summary>
        /// <returns>The design check.</returns>
        /// <remarks>This method handles the error cases and also calls <see cref="Check"/>.</remarks>
        public MemberCheck CalculateUnity() {
            // Error cases return before Check runs, so sub-classes can assume at least one result
            // case exists, apart from the mixed-filter case described in MissingCaseError.
            var error = MissingCaseError();
            if (error != null) {
                return new MemberCheck(Member.ID, error);
            }

            // A tapered member is still checked when the sub-class ignores taper, and the warning
            // is attached to that result.
            if (Member.IsTapered && !ConsidersTaper) {
                return Check().WithWarning("Tapered members are checked as prismatic, based on the "
                    + "properties at the start of the member.");
            }

            return Check();
        }

        /// <summary>
        /// Performs a sub-class specific check for each step involved in the design checking.
        /// </summary>
        protected abstract MemberCheck Check();

        /// <summary>
        /// Calls <see cref="DesignUtilities.CheckLimitStates"/> with the current parameters.
        /// </summary>
        protected MemberCheck CheckLimitStates(params Func<IEnumerable<CheckResult>>[] limitStates) {
            return DesignUtilities.CheckLimitStates(limitStates, Parameters.CheckLevel, Parameters.UnitySuccessLimit,
                                                    Member.ID, Cancel);
        }

        /// <summary>
        /// Calls <see cref="SizeChecker.Check"/> with the current parameters.
        /// </summary>
        protected IEnumerable<CheckResult> CheckSize() {
            // Without both dimensions no size check is made, and an empty result list means a
            // pass.
            return HaveRealSection
                ? SizeChecker.Check(Parameters.SizeConstraints, ConstrainedDepth.Value, ConstrainedWidth.Value, true)
                : Enumerable.Empty<CheckResult>();
        }

        /// <summary>
        /// Return the two dependency properties needed for 'CheckSize'.
        /// </summary>
        protected abstract double? ConstrainedDepth { get; }

        protected abstract double? ConstrainedWidth { get; }

        private bool HaveRealSection {
            get {
                return ConstrainedDepth.HasValue && ConstrainedWidth.HasValue;
            }
        }

        /// <summary>
        /// Calls <see cref="DeflectionChecker.Check"/> with the current parameters.
        /// </summary>
        protected IEnumerable<CheckResult> CheckDeflection() {
            return DeflectionChecker.Check(Parameters.StrongDeflectionLimit,
                                           Parameters.WeakDeflectionLimit,
                                           Member.Length,
                                           Member.AnalysisResults,
                                           GetDeflectionRatio(false),
                                           GetDeflectionRatio(true),
                                           CheckAll,
                                           Parameters.LiveLoadReduction);
        }

        /// <summary>
        /// Create a value object representing the unbraced lengths of the current location.
        /// </summary>
        protected BracingLengths UnbracedLengths(double offset, double mz) {
            // The sign of mz picks the bracing side used for the bending length, matching the
            // choice in StrongBendingLb.
            return new BracingLengths(Bracing.UnbracedLength(BraceEnums.BendingLocation(mz > 0), offset),
                                      Bracing.UnbracedLength(BraceLocation.Strong, offset),
                                      Bracing.UnbracedLength_AnyWeak(offset),
                                      Bracing.UnbracedLength_AnyTorsion(offset),
                                      KFactor(false),
                                      KFactor(true),
                                      Member.KFactors.Ktorsion,
                                      Member.Length);
        }

        /// <summary>
        /// Report the slenderness factors on the axial check.
        /// </summary>
        protected static CheckUnity ReportAxial(CheckUnity unity, BracingLengths lengths, bool reportTorsion) {
            return unity.WithDetail("Kz", lengths.Kz, ETUnit.UNITLESS_UNIT)
                        .WithDetail("KLz", lengths.KLz, ETUnit.LENGTH_LARGE_UNIT)
                        .WithDetail("Ky", lengths.Ky, ETUnit.UNITLESS_UNIT)
                        .WithDetail("KLy", lengths.KLy, ETUnit.LENGTH_LARGE_UNIT)
                        .MapIf(reportTorsion, u => u.WithDetail("K(torsion)", lengths.Ktorsion, ETUnit.UNITLESS_UNIT)
                                                .WithDetail("KL(torsion)", lengths.KLtor, ETUnit.LENGTH_LARGE_UNIT));
        }

        /// <summary>
        /// Report the Lb value used in the bending check.
        /// </summary>
        protected static CheckUnity ReportBending(CheckUnity unity, BracingLengths lengths) {
            return unity.WithDetail("Lb", lengths.Lbz, ETUnit.LENGTH_LARGE_UNIT);
        }

        /// <summary>
        /// Returns the K factor based on user input
        /// </summary>
        protected double KFactor(bool isWeak) {
            return isWeak ? Member.KFactors.KWeak : Member.KFactors.KStrong;
        }

        /// <summary>
        /// Returns the SwayDirection based on user input
        /// </summary>
        protected bool IsSideSway(bool isWeak) {
            return isWeak ? Member.KFactors.SwayWeak : Member.KFactors.SwayStrong;
        }

        private IEnumerable<Demand> InternalShearLocations(Func<CheckPoint, double> force) {
            // With CheckAll every check point is checked; otherwise only the single largest scaled
            // absolute shear, and none at all if that shear is about zero.
            if (CheckAll) {
                return CheckPoints.Select(cp => new Demand(force(cp), cp));
            }

            var extreme = DemandSearch.Extreme(CheckPoints.Select(cp => new Demand(force(cp), cp)),
                                               ForceScaleFactor,
                                               ExtremeMethod.Absolute);
            // A null extreme, meaning no check points, gives an empty sequence.
            return extreme.Map(e => HasDemand(e) ? MoreLinq.SequenceOne(e) : Enumerable.Empty<Demand>());
        }

        private IEnumerable<CheckResult> CheckShear(Func<CheckPoint, double> force, Func<Demand, CheckResult> checker) {
            return InternalShearLocations(force).Select(loc => checker(loc));
        }

        private IEnumerable<CheckResult> CheckShear(
            Func<CheckPoint, double> primaryForce,
            Func<Demand, CheckResult> primaryCheck,
            Func<CheckPoint, double> secondaryForce,
            Func<Demand, CheckResult> secondaryCheck
        ) {
            return CheckShear(primaryForce, primaryCheck).Concat(CheckShear(secondaryForce, secondaryCheck));
        }

        /// <summary>
        /// Perform the shear checks at all required locations, relying on the actual axes that are supplied.
        /// </summary>
        /// <param name="checkStrong">A method that checks shear with the strong axis as the primary axis,
        /// which is passed the demand at a location.</param>
        /// <param name="checkWeak">A method that checks shear with the weak axis as the primary axis,
        /// which is passed the demand at a location.</param>
        protected IEnumerable<CheckResult> CheckNormalShear(
            Func<Demand, CheckResult> checkStrong,
            Func<Demand, CheckResult> checkWeak
        ) {
            return CheckShear(pt => Force(pt, MemberForce.Vy), checkStrong, pt => Force(pt, MemberForce.Vz), checkWeak);
        }

        /// <summary>
        /// Perform the shear checks at all required locations, relying on the geometric components of the force rather
        /// than the principal axes.
        /// </summary>
        /// <param name="checkGeoVy">A method that checks shear with the geometric 'y' axis as the primary axis,
        /// which is passed the demand at a location.</param>
        /// <param name="checkGeoVx">A method that checks shear with the geometric 'x' axis as the primary axis, which is
        /// passed the demand at a location.</param>
        protected IEnumerable<CheckResult> CheckGeometricShear(
            Func<Demand, CheckResult> checkGeoVy,
            Func<Demand, CheckResult> checkGeoVx
        ) {
            return CheckShear(GeometricVy, checkGeoVy, GeometricVx, checkGeoVx);
        }

        /// <summary>
        /// Get the locations of all axial extremes.
        /// </summary>
        protected IEnumerable<CheckPoint> AxialCheckLocations() {
            // Weak and strong bays are both searched, each for the maximum and the minimum, so one
            // bay can give up to two locations per method and the same point may show up more than
            // once.
            return Bracing.Bays_AnyWeak()
                          .Concat(Bracing.Bays(BraceLocation.Strong))
                          .SelectMany(bay => MoreLinq.Enumerate(new[] { ExtremeMethod.Maximum, ExtremeMethod.Minimum })
                                                        .SelectMany(method => BayLocations(bay,
                                                                                           MemberForce.Fx,
                                                                                           method)));
        }

        /// <summary>
        /// Get the locations of strong-axis bending extremes.
        /// </summary>
        protected IEnumerable<CheckPoint> StrongBendingCheckLocations() {
            // Top lateral bracing governs positive moment and bottom lateral bracing governs
            // negative moment; this pairing has to stay in step with StrongBendingLb.
            return new[] { BraceLocation.TopLateral, BraceLocation.BottomLateral }
                  .SelectMany(location => Bracing.Bays(location)
                                                 .SelectMany(bay => BayLocations(bay,
                                                                                 MemberForce.Mz,
                                                                                 location == BraceLocation.TopLateral
                                                                                     ? ExtremeMethod.Positive
                                                                                     : ExtremeMethod.Negative)));
        }

        protected double StrongBendingLb(double moment, CheckPoint point) {
            // Zero moment uses the bottom lateral bracing.
            var location = moment > 0 ? BraceLocation.TopLateral : BraceLocation.BottomLateral;
            return Bracing.UnbracedLength(location, point.Location.Offset);
        }

        /// <summary>
        /// Get the locations of weak-axis bending extremes.
        /// </summary>
        protected IEnumerable<CheckPoint> WeakBendingCheckLocations() {
            return MoreLinq.Enumerate(new[] { ExtremeMethod.Maximum, ExtremeMethod.Minimum })
                              .SelectMany(method => Bracing.Bays_AnyWeak()
                                                           .SelectMany(bay => BayLocations(bay,
                                                                                           MemberForce.My,
                                                                                           method)));
        }

        /// <summary>
        /// Return the weak-axis bending location that we'll be requesting an Lb (unbraced length) from.
        /// </summary>
        protected double WeakBendingLb(CheckPoint point) {
            return Bracing.UnbracedLength_AnyWeak(point.Location.Offset);
        }

        /// <summary>
        /// Retrieve all demand locations for a given bay.
        /// </summary>
        private IEnumerable<CheckPoint> BayLocations(BraceBay bay, MemberForce force, ExtremeMethod method) {
            // In full-check mode every point in the bay that passes the sign filter and has a
            // non-zero force is kept; otherwise only the bay's extreme is kept.
            if (CheckAll) {
                return
                    DemandSearch.CheckPoints(DesiredResults, bay).Where(
                        point =>
                            Filter(Force(point, force), method) && HasDemand(point, force));
            }

            var extreme = MemberRangeExtreme(force, method, bay);
            return extreme.Map(d => HasDemand(d) ? MoreLinq.SequenceOne(d.Point) : Enumerable.Empty<CheckPoint>());
        }

        /// <summary>
        /// Minimum, Maximum and Absolute keep every value; Positive and Negative keep only strictly
        /// signed values, so zero is dropped by both.
        /// </summary>
        protected bool Filter(double value, ExtremeMethod methods) {
            switch (methods) {
                case ExtremeMethod.Minimum:
                case ExtremeMethod.Maximum:
                case ExtremeMethod.Absolute:
                    return true;
                case ExtremeMethod.Negative:
                    return value < 0;
                case ExtremeMethod.Positive:
                    return value > 0;
                default:
                    // A new ExtremeMethod value has to be added here, otherwise full-check mode
                    // throws.
                    throw new IXRARIXException("unsupported extreme method");
            }
        }

        /// <summary>
        /// Calculates Cb for all bays at the given offset, and returns the minimum.
        /// </summary>
        protected double Cb(CbFunc calcCb,
                            MemberDemands result,
                            BraceLocation location,
                            double offset,
                            MemberForce direction = MemberForce.Mz) {
            // A point on a bay boundary belongs to both neighbouring bays, so the smallest Cb of
            // those bays is returned; this throws if no bay covers the offset, because Min over an
            // empty sequence fails.
            return Bracing.Bays(location, offset)
                          .Min(bay => Cb(calcCb, result, bay, direction));
        }

        private double Cb(CbFunc calcCb, MemberDemands result, BraceBay bay, MemberForce direction) {
            var input = new CbInput(result, bay, direction);
            // Cached per result, bay and direction, because Cb is asked for repeatedly at many
            // offsets of the same bay; the distribution is computed once and only calcCb runs
            // again.
            return calcCb(mCbCache.GetOrAdd(input, CalculateMomentDist));
        }

        private MomentDistribution CalculateMomentDist(CbInput input) {
            // Maps a fraction of the bay onto a member offset; for a bay from 2.0 to 6.0, 0.25
            // gives 2.0 + 4.0 × 0.25 = 3.0.
            Func<double, double> getOffset =
                fraction => input.Bay.StartOffset + (input.Bay.EndOffset - input.Bay.StartOffset)*fraction;
            Func<double, double> moment = fraction => Force(input.Result, getOffset(fraction), input.Direction);

            Func<ExtremeMethod, double> extreme = method => ResultRangeExtreme(input.Result,
                                                                               input.Direction,
                                                                               method,
                                                                               input.Bay);

            // When the bay holds no locations, ResultRangeExtreme falls back to 0.0, so both
            // values are zero instead of null.
            var minimum = extreme(ExtremeMethod.Minimum);
            var maximum = extreme(ExtremeMethod.Maximum);

            // Extreme is the larger magnitude of the two signed extremes; a minimum of -80 and a
            // maximum of 50 give 80, while Minimum and Maximum keep their signs.
            return new MomentDistribution(Math.Max(Math.Abs(minimum), Math.Abs(maximum)),
                                          moment(0.25),
                                          moment(0.5),
                                          moment(0.75),
                                          minimum,
                                          maximum);
        }

        /// <summary>
        /// Retrieves a force from a given member result at the given location.
        /// </summary>
        protected static double Force(CheckPoint point, MemberForce type) {
            // An indexed location reads the stored station value directly, which avoids
            // interpolation error at section points; otherwise the force is interpolated at the
            // offset.
            return point.Location.Index.HasValue
                ? Force(point.Result, point.Location.Index.Value, type)
                : Force(point.Result, point.Location.Offset, type);
        }

        /// <summary>
        /// Retrieves an interpolated force at the given offset.
        /// </summary>
        protected static double Force(MemberDemands result, double offset, MemberForce type) {
            // Reads from this result itself, never from its Parent, because the parent holds the
            // collapsed envelope and would mix in other cases.
            return result.InterpolatedForce(offset, type); // not 'Parent', which is the collapsed version!
        }

        /// <summary>
        /// Retrieves an untransformed force at the given section index directly out of the demand data.
        /// </summary>
        protected static double Force(MemberDemands result, int location, MemberForce type) {
            return result.Force(location, type); // not 'Parent', which is the collapsed version!
        }

        /// <summary>
        /// Return the geometric Vx component of a demand/result.
        /// </summary>
        protected double GeometricVx(CheckPoint pt) {
            return Force(pt, MemberForce.Vy).GeometricVx(Force(pt, MemberForce.Vz), PrincipalAngle);
        }

        /// <summary>
        /// Return the geometric Vy component of a demand/result.
        /// </summary>
        protected double GeometricVy(CheckPoint pt) {
            return GeometricVy(Force(pt, MemberForce.Vy), Force(pt, MemberForce.Vz));
        }

        /// <summary>
        /// Calculates the geometric Vy of the given result at the given offset.
        /// </summary>
        protected double GeometricVy(MemberDemands result, double offset) {
            return GeometricVy(Force(result, offset, MemberForce.Vy), Force(result, offset, MemberForce.Vz));
        }

        private double GeometricVy(double vy, double vz) {
            return vy.GeometricVy(vz, PrincipalAngle);
        }

        /// <summary>
        /// Return the geometric Mx component of a demand/result.
        /// </summary>
        protected double GeometricMx(CheckPoint pt) {
            return Force(pt, MemberForce.My).GeometricMx(Force(pt, MemberForce.Mz), PrincipalAngle);
        }

        /// <summary>
        /// Return the geometric My component of a demand/result.
        /// </summary>
        protected double GeometricMy(CheckPoint pt) {
            return Force(pt, MemberForce.My).GeometricMy(Force(pt, MemberForce.Mz), PrincipalAngle);
        }

        private double PrincipalAngle {
            get { return Section.PrincipalAngle; }
        }

        /// <summary>
        /// Retrieve the extreme demand for the given force
        /// type and extreme method possibilities.
        /// </summary>
        protected Demand MemberExtreme(MemberForce force, ExtremeMethod method) {
            return DemandSearch.Extreme(
                CheckPoints.Select(
                    checkPoint =>
                        MakeDemand(checkPoint, force)),
                ForceScaleFactor,
                method);
        }

        /// <summary>
        /// Retrieve the extreme demand for the given force
        /// type and extreme method possibilities, within the
        /// bounds of the given bay.
        /// </summary>
        protected Demand MemberRangeExtreme(MemberForce force, ExtremeMethod method, BraceBay bay) {
            return MemberRangeExtreme(force, method, bay.StartOffset, bay.EndOffset);
        }

        /// <summary>
        /// Retrieve the extreme demand for the given force
        /// type and extreme method possibilities, within the bounds of the start and end offsets.
        /// </summary>
        protected Demand MemberRangeExtreme(MemberForce force, ExtremeMethod method, double xStart, double xEnd) {
            return DemandSearch.Extreme(DemandSearch.CheckPoints(DesiredResults, xStart, xEnd)
                                                    .Select(checkPoint => MakeDemand(checkPoint, force)),
                                        ForceScaleFactor,
                                        method);
        }

        /// <summary>
        /// Retrieve the value of the extreme demand for the given
        /// result, force type and extreme method possibilities,
        /// within the bounds of the given bay.
        /// </summary>
        protected double ResultRangeExtreme(MemberDemands result,
                                            MemberForce force,
                                            ExtremeMethod method,
                                            BraceBay bay) {
            return ResultRangeExtreme(result, force, method, bay.StartOffset, bay.EndOffset);
        }

        /// <summary>
        /// Retrieve the value of the extreme demand for the given
        /// result, force type and extreme method possibilities,
        /// within the bounds of the given start offset and end offsets.
        /// </summary>
        protected double ResultRangeExtreme(MemberDemands result,
                                            MemberForce force,
                                            ExtremeMethod method,
                                            double xStart,
                                            double xEnd) {
            return DemandSearch.Extreme(DemandSearch.Locations(result, xStart, xEnd)
                                                    .Select(loc => new CheckPoint(result,
                                                                                  loc))
                                                    .Select(checkPoint =>
                                                        MakeDemand(
                                                            checkPoint,
                                                            force)),
                                        ForceScaleFactor,
                                        method)?.Value
                   ?? 0.0;
        }

        protected bool HasDemand(Demand demand) {
            // Forces within 1e-05 of zero count as no demand, so checks are skipped rather than
            // reported with zero unity.
            return demand != null
                && !demand.Value.IsZeroWithTolerance(1e-05);
        }

        protected bool HasDemand(CheckPoint point, MemberForce force) {
            return HasDemand(MakeDemand(point, force));
        }

        /// <summary>
        /// All result cases to be used in this check, according to whatever current parameters are set.
        /// </summary>
        protected IEnumerable<MemberDemands> DesiredResults {
            get {
                // These three filters have to match the ones MissingCaseError tests one at a time,
                // or its messages will name the wrong parameter.
                return Member.AnalysisResults.WithLevel(Parameters.SpecLevel)
                             .WithSeismicType(Parameters.UseSeismicOverstrength)
                             .WithLiveLoadMatch(Parameters.LiveLoadReduction);
            }
        }

        /// <summary>
        /// Find out if we need to error out with a warning about missing cases.
        /// </summary>
        protected bool HaveDesiredCases {
            get { return DesiredResults.Any(); }
        }

        /// <summary>
        /// Find out why we don’t have any cases.
        /// </summary>
        /// <returns>An error message if so, or null.</returns>
        private string MissingCaseError() {
            // This comes before the empty-results test, so a DAM result blocks ASD even when other
            // matching cases exist.
            if (Parameters.SpecLevel == SpecificationLevel.Allowable && Member.AnalysisResults.Any(r => r.IsDAM)) {
                return "ASD design cannot be used with AISC Direct Analysis (DAM) results.";
            }

            // Only when seismic cases exist but none carry overstrength does the specific message
            // appear; with no seismic cases at all, the general filter messages are used instead.
            if (Parameters.UseSeismicOverstrength) {
                var results = Member.AnalysisResults.WithLevel(Parameters.SpecLevel)
                                    .WithLiveLoadMatch(Parameters.LiveLoadReduction)
                                    .Where(r => r.Parent.ContainsSeismic);
                if (results.Any() && !results.WithSeismicType(true)
                                             .Any()) {
                    return "The design parameters are set to consider only seismic cases with overstrength.\r\n"
                         + "However, no result cases with overstrength exist\r\n"
                         + "so all of the seismic result are being filtered out. \r\n"
                         + "Turn off the OS setting or modify the combination criteria to generate OS cases.";
                }
            }

            // With any matching result there is no error; the tests below run only to name which
            // single filter removes every case.
            if (DesiredResults.Any()) {
                return null;
            }

            // Each filter is tested alone on the full set, so when every filter matches something
            // on its own but their combination matches nothing, null is returned and the check
            // goes ahead with no results.
            if (!Member.AnalysisResults.WithLevel(Parameters.SpecLevel)
                       .Any()) {
                return BuildErrorMessage("\"Specification\" (ASD vs. LRFD)");
            }

            if (!Member.AnalysisResults.WithSeismicType(Parameters.UseSeismicOverstrength)
                       .Any()) {
                return BuildErrorMessage("\"Overstrength?\"");
            }

            if (!Member.AnalysisResults.WithLiveLoadMatch(Parameters.LiveLoadReduction)
                       .Any()) {
                return BuildErrorMessage("\"Live Load Reduction\"");
            }
            return null;
        }

        private string BuildErrorMessage(string parameterName) {
            return
                $"There are no load combinations that match the design group's {parameterName}"
              + $" parameter. \nPlease edit the design group's parameters or use the Load Case"
              + $" Manager to edit the load combinations.";
        }

        protected IEnumerable<CheckPoint> CheckPoints {
            get { return DesiredResults.CheckPoints(); }
        }

        private Demand MakeDemand(CheckPoint point, MemberForce force) {
            return new Demand(Force(point, force), point);
        }
    }

    public abstract partial class CheckProcess<TParameters> {
        /// <summary>
        /// Values taken at the quarter points of one bay, plus its signed minimum and maximum, as
        /// inputs to a Cb formula.
        /// </summary>
        protected class MomentDistribution {
            private readonly double mExtreme;

            private readonly double mQuarter;

            private readonly double mHalf;

            private readonly double mThreeQuarter;

            private readonly double mMinimum;

            private readonly double mMaximum;

            public double Extreme { get { return mExtreme; } }

            public double Quarter { get { return mQuarter; } }

            public double Half { get { return mHalf; } }

            public double ThreeQuarter { get { return mThreeQuarter; } }

            public double Minimum { get { return mMinimum; } }

            public double Maximum { get { return mMaximum; } }

            public MomentDistribution(double extreme,
                                      double quarter,
                                      double half,
                                      double threeQuarter,
                                      double minimum,
                                      double maximum) {
                mExtreme = extreme;
                mQuarter = quarter;
                mHalf = half;
                mThreeQuarter = threeQuarter;
                mMinimum = minimum;
                mMaximum = maximum;
            }
        }

        private class CbInput {
            private readonly MemberDemands mResult;

            private readonly BraceBay mBay;

            private readonly MemberForce mDirection;

            public MemberDemands Result { get { return mResult; } }

            public BraceBay Bay { get { return mBay; } }

            public MemberForce Direction { get { return mDirection; } }

            public CbInput(MemberDemands result, BraceBay bay, MemberForce direction) {
                mResult = result;
                mBay = bay;
                mDirection = direction;
            }

            public override bool Equals(object obj) {
                return Equals(obj as CbInput);
            }

            public bool Equals(CbInput other) {
                // Result and Bay are compared with ==, so two inputs match only when they refer to
                // the same result and bay objects, unless those types overload the operator; an
                // equal-valued copy of a bay still misses the cache.
                return other != null && Result == other.Result && Bay == other.Bay && Direction == other.Direction;
            }

            public override int GetHashCode() {
                // Hashes on Result only, so every bay and direction of one result falls into the
                // same bucket; this stays consistent with Equals because equal inputs always share
                // a Result.
                return Result.GetHashCode();
            }
        }
    }
}
