/*
 * Checks one concrete column member against the design code that `IConcreteSpec` selects, and uses
 * a `ConcreteColumnShape` built from the member's section, concrete material, reinforcement and
 * cover. `Check` first tests slenderness; a column over the KL/r limit gets an error-only result
 * unless `AllowSlender` is set. Otherwise the interaction capacity is computed once and shared by
 * the biaxial and bending checks. The size, deflection, steel, shear, transverse, biaxial, bending
 * and axial checks then run over the member's check points. Moments are scaled by the parameter
 * magnifiers only where the spec reports the column as slender for that axis.
 */
namespace IXRARIX.Design.Members.Concrete {

    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading;
    using Column;
    using Core.Engineering.Results;
    using Core.Units;
    using Core.Utility;
    using Data.Materials;
    using Design.Results;
    using Results;

    public partial class ConcreteColumnCheckProcess : CheckProcess<ConcreteColumnParameters> {

        /// <summary>
        /// Chosen from `parameters.CodeType` during construction; it supplies every capacity and
        /// code limit check in this class.
        /// </summary>
        private readonly IConcreteSpec mSpec;
        /// <summary>
        /// Built once in the constructor and passed to every spec call; it also supplies the
        /// constrained depth and width and the radii used for KL/r.
        /// </summary>
        private readonly ConcreteColumnShape mColumnShape;

        #region Construction

        /// <summary>
        /// Only IXRARIXException is turned into an error message. Any other exception propagates to
        /// the caller.
        /// </summary>
        public static ConcreteColumnCheckProcess TryConstruct(Model.DesignMember member, ConcreteColumnParameters parameters, CancellationToken cancel, out string error) {
            // On success `error` is null and a new process is returned; on failure the result is
            // null and `error` holds the exception message, such as the non-concrete material
            // case.
            try {
                error = null;
                return new ConcreteColumnCheckProcess(member, parameters, cancel);
            } catch (IXRARIXException e) {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The base constructor runs first, so `Material` is already available when the concrete
        /// check below reads it.
        /// </summary>
        private ConcreteColumnCheckProcess(Model.DesignMember member, ConcreteColumnParameters parameters, CancellationToken cancel) : base(member, parameters, cancel) {
            mSpec = ConcreteCodes.GetSpecification(parameters.CodeType);
            var material = Material as Concrete;
            // The `as` cast gives null for any material that is not `Concrete`, so the column is
            // rejected with an `IXRARIXException`, which `TryConstruct` turns into an error
            // string.
            if (material == null) {
                throw new IXRARIXException("Member's material is not concrete.");
            }
            mColumnShape = new ConcreteColumnShape(member.Section, material, parameters.Reinforcement, parameters.ColumnCover);
        }

        #endregion

        #region Results

        /// <summary>
        /// A non-null slenderness message short-circuits the check: the result carries only the
        /// member ID and the error, and no limit state is evaluated.
        /// </summary>
        protected override MemberCheck Check() => AllowSlenderError()
                                                      .Map(error => error != null ? new MemberCheck(Member.ID, error) : CheckLimitStates());

        private MemberCheck CheckLimitStates() {
            // The capacity is computed once here and shared by `CheckBiaxial` and both
            // `CheckBending` calls; it is also stored on the returned check.
            var capacity = mSpec.InteractionCapacity(mColumnShape);
            // Each array element is a sequence of results; they are handed to
            // `DesignUtilities.Check` together with the check level, unity success limit and
            // cancellation token.
            var checks = DesignUtilities.Check(new[] { CheckSize(), CheckDeflection(), CheckMaxMinSteelAndFit(), CheckBiaxialShear(), CheckShear(MemberForce.Vy), CheckShear(MemberForce.Vz), CheckTransverseSpacing(), CheckTransverseArea(), CheckBiaxial(capacity), CheckBending(capacity, false), CheckBending(capacity, true), CheckAxial() }.Enumerate(),
                                             Parameters.CheckLevel, Parameters.UnitySuccessLimit, Cancel);
            return new ConcreteColumnCheck(Member.ID, checks, capacity);
        }

        protected override double? ConstrainedDepth => mColumnShape.Depth;

        protected override double? ConstrainedWidth => mColumnShape.Width;

        #region Major Checks

        /// <summary>
        /// A ratio of exactly 100 passes. For example, K = 1, L = 5000 and Rz = 40 give 125, which
        /// returns the message unless `AllowSlender` is true.
        /// </summary>
        private string AllowSlenderError() {
            return Parameters.AllowSlender || MaxKL_r() <= 100
                       ? null
                       : "Column slenderness exceeds KL/r < 100 limit.";
        }

        /// <summary>
        /// Pairs the strong-axis K factor with `Rz` and the weak-axis K factor with `Ry`, then
        /// takes the larger of the two ratios.
        /// </summary>
        private double MaxKL_r() {
            return Math.Max(KFactor(isWeak: false)*Member.Length/mColumnShape.Rz,
                            KFactor(isWeak: true)*Member.Length/mColumnShape.Ry);
        }

        /// <summary>
        /// The spec result depends on the splice type. It is reported under `MinLongSteel` with no
        /// check point, as a one-element sequence.
        /// </summary>
        private IEnumerable<CheckResult> CheckMaxMinSteelAndFit() {
            var result = mSpec.CheckColumnMaxMinSteel(mColumnShape, Parameters.SpliceType);
            return new CheckResult(CheckType.MinLongSteel, null, result)
                       .WithTitle("Max/Min Steel Check")
                       .SequenceOne<CheckResult>();
        }

        private IEnumerable<CheckResult> CheckTransverseSpacing() {
            return CheckTransverseShearLimits(mSpec.CheckTransverseSpacing, CheckType.MinTransSpacing);
        }

        private IEnumerable<CheckResult> CheckTransverseArea() {
            return CheckTransverseShearLimits(mSpec.CheckTransverseMinSteel, CheckType.MinTransArea);
        }

        /// <summary>
        /// Runs the spec check for both Vy and Vz at every check point and drops null results, so
        /// three check points give up to six results.
        /// </summary>
        private IEnumerable<CheckResult> CheckTransverseShearLimits(
                    Func<ConcreteColumnShape, ShearForceSet, bool, CheckUnity> specCheck, CheckType checkType) {
            return new[] { MemberForce.Vy, MemberForce.Vz }.Enumerate()
                          .SelectMany(dir => CheckPoints.Select(pt => CheckTransverseShearLimitsHere(pt, dir, specCheck, checkType)))
                          .Where(c => c != null);
        }

        private CheckResult CheckTransverseShearLimitsHere(
                    CheckPoint checkPoint, MemberForce dir, Func<ConcreteColumnShape, ShearForceSet, bool, CheckUnity> specCheck,
                    CheckType checkType) {
            // A null unity from the spec yields a null result, which `CheckTransverseShearLimits`
            // then filters out.
            var u = specCheck(mColumnShape, new ShearForceSet(checkPoint, dir), Parameters.HighSeismic);
            return u?.Map(u2 => new CheckResult(checkType, checkPoint, u2).WithTitle(LimitStateTitle(checkType)));
        }

        /// <summary>
        /// Gives custom titles for the two transverse checks and the default title for any other
        /// type.
        /// </summary>
        private static string LimitStateTitle(CheckType type) {
            return type switch
            {
                CheckType.MinTransArea => "Minimum Transverse Steel Area",
                CheckType.MinTransSpacing => "Max/Min Transverse Spacing Check",
                _ => CheckResult.GetDefaultCheckTitle(type)
            };
        }

        /// <summary>
        /// Only points with demand on both moment axes are checked; points with single-axis bending
        /// are left to `CheckBending`.
        /// </summary>
        private IEnumerable<InteractionCheckResult> CheckBiaxial(InteractionDiagramPair capacity) {
            return from pt in CheckPoints
                   where HasDemand(pt, MemberForce.Mz)
                   where HasDemand(pt, MemberForce.My)
                   select CheckBiaxialHere(pt, capacity);
        }

        /// <summary>
        /// Finds ϕMn on each axis diagram at the same axial load. The Parme contour then combines
        /// the absolute magnified moments with both capacities and `ParmeBeta` into a unity and its
        /// limit.
        /// </summary>
        private InteractionCheckResult CheckBiaxialHere(CheckPoint pt, InteractionDiagramPair capacity) {
            var pu = InteractionAxial(pt);
            var muz = Math.Abs(MagnifiedMoment(pt, false));
            var muy = Math.Abs(MagnifiedMoment(pt, true));
            var nz = ConcreteColumnInteraction.FindInteraction(pu, capacity.Points(false));
            var ny = ConcreteColumnInteraction.FindInteraction(pu, capacity.Points(true));
            var (parmeUnity, parmeLimit) = ConcreteColumnUtility.ParmeContourUnity(mColumnShape, muz, muy, nz.PhiMn, ny.PhiMn, Parameters.ParmeBeta);
            var u =
                new CheckUnity(parmeUnity, parmeLimit).WithDetails(new Detail[] {
                                                               new PhysicalDetail("Pu", ETUnit.FORCE_UNIT, pu),
                                                               new PhysicalDetail("Muz", ETUnit.MOMENT_UNIT, muz),
                                                               new PhysicalDetail("Muy", ETUnit.MOMENT_UNIT, muy),
                                                               new PhysicalDetail("ϕMnz", ETUnit.MOMENT_UNIT, nz.PhiMn),
                                                               new PhysicalDetail("ϕMny", ETUnit.MOMENT_UNIT, ny.PhiMn),
                                                               new PhysicalDetail("Beta (Parme)", ETUnit.UNITLESS_UNIT, Parameters.ParmeBeta)
                                                           }.Concat(PhiDetails(nz, "z"))
                                                            .Concat(PhiDetails(ny, "y"))
                                                            .ToList())
                    .WithDetails(AxialDetails());
            // The demand record keeps the point's parent name and result case tag with the ratio,
            // so the interaction point can be traced to its load case.
            return new InteractionCheckResult(CheckType.Combined, pt, u, new InteractionDemand(pt.Parent.Name, pt.Parent.ResultCaseTag, u.Ratio, pu, muz, muy));
        }

        /// <summary>
        /// Equal steel and concrete phi values give one detail, such as "ϕz". Unequal values give
        /// "ϕzs" and "ϕzc". A null `sub` or `mat` adds nothing to the name.
        /// </summary>
        private static IEnumerable<Detail> PhiDetails(InteractionPoint pt, string sub) {
            Detail PhiDetails(double phi, string mat) => new PhysicalDetail("ϕ" + sub + mat, ETUnit.UNITLESS_UNIT, phi);
            if (DoubleUtility.Equals(pt.PhiConcrete, pt.PhiSteel)) {
                yield return PhiDetails(pt.PhiSteel, null);
                yield break;
            }
            yield return PhiDetails(pt.PhiSteel, "s");
            yield return PhiDetails(pt.PhiConcrete, "c");
        }

        /// <summary>
        /// The weak axis uses My demand and the `My` diagram; the strong axis uses Mz demand and
        /// the `Mz` diagram.
        /// </summary>
        private IEnumerable<CheckResult> CheckBending(InteractionDiagramPair capacity, bool isWeak) {
            return from pt in CheckPoints
                   where HasDemand(pt, isWeak ? MemberForce.My : MemberForce.Mz)
                   select CheckBendingHere(pt, isWeak ? capacity.My : capacity.Mz, isWeak);
        }

        private CheckResult CheckBendingHere(CheckPoint pt, InteractionDiagram capacity, bool isWeak) {
            var pu = InteractionAxial(pt);
            var mu = Math.Abs(MagnifiedMoment(pt, isWeak));
            var d = ConcreteColumnInteraction.FindInteraction(pu, capacity.Points);
            // `InteractionAxial` negates Fx, so a positive Fx of 50 gives pu = -50, which is
            // labelled Tension and shown as 50.
            bool isTension = pu < 0;
            var comp = isTension ? "Tension" : "Compression";
            var d_d = new List<Detail> {
                          new PhysicalDetail("Pu (" + comp + ")", ETUnit.FORCE_UNIT, Math.Abs(pu)),
                          new PhysicalDetail("Mu", ETUnit.MOMENT_UNIT, mu),
                          new PhysicalDetail("ϕMn", ETUnit.MOMENT_UNIT, d.PhiMn)
                      };
            d_d.AddRange(PhiDetails(d, null));
            var checkTitle = isWeak ? "Weak Bending + Axial " + comp : "Strong Bending + Axial " + comp;
            // Ratio is Mu/ϕMn, for example 120/150 = 0.8. It is 10 when ϕMn is not positive.
            // Effective-length details are added only in compression.
            var u = new CheckUnity(d.PhiMn > 0 ? mu/d.PhiMn : 10, checkTitle)
                       .WithDetails(d_d)
                       .MapIf(!isTension, u2 => u2.WithDetails(AxialDetails()));
            // Only the bent axis gets a moment in the demand record; the other axis is zero.
            var muz = isWeak ? 0 : mu;
            var muy = isWeak ? mu : 0;
            // When a bearing splice is found to be in tension, that result replaces the
            // interaction result for this point.
            return CheckBearingSplice(pt, capacity, isWeak) ??
                   new InteractionCheckResult(CheckType.Combined, pt, u, new InteractionDemand(pt.Parent.Name, pt.Parent.ResultCaseTag, u.Ratio, pu, muz, muy));
        }

        /// <summary>
        /// Flips the sign so that compression is positive for interaction lookups, which means a
        /// positive Fx is tension.
        /// </summary>
        private static double InteractionAxial(CheckPoint pt) {
            return -Force(pt, MemberForce.Fx);
        }

        private IEnumerable<CheckResult> CheckAxial() {
            return from pt in CheckPoints
                   where HasDemand(pt, MemberForce.Fx)
                   select CheckAxialHere(pt);
        }

        /// <summary>
        /// A positive Fx is checked against the tension capacity and returns a plain result with no
        /// interaction demand. Any other Fx is checked against ϕPn, and its demand records |Fx|
        /// with zero moments.
        /// </summary>
        private CheckResult CheckAxialHere(CheckPoint pt) {
            var fx = Force(pt, MemberForce.Fx);
            if (fx > 0)
                return new CheckResult(CheckType.Axial, pt, new CheckUnity(-fx, 1, mSpec.PhiPnTension(mColumnShape)).WithDetail("Tension"));
            var u = new CheckUnity(-fx, 1, mSpec.PhiPn(mColumnShape));
            return new InteractionCheckResult(CheckType.Axial, pt, u,
                                              new InteractionDemand(pt.Parent.Name, pt.Parent.ResultCaseTag, u.Ratio, Math.Abs(fx), 0, 0));
        }

        private IEnumerable<CheckResult> CheckShear(MemberForce direction) {
            return from pt in CheckPoints
                   where HasDemand(pt, direction)
                   select CheckShearHere(pt, direction);
        }

        /// <summary>
        /// `ShearForceSet` marks Vz as weak shear, so Vz results get `WeakShear` and Vy results get
        /// `StrongShear`.
        /// </summary>
        private CheckResult CheckShearHere(CheckPoint pt, MemberForce direction) {
            var f = new ShearForceSet(pt, direction);
            return new CheckResult(f.IsWeakShear ? CheckType.WeakShear : CheckType.StrongShear, pt, mSpec.CheckShear(mColumnShape, f, Parameters.HighSeismic));
        }

        /// <summary>
        /// Points need demand in both shear directions; a null from the spec means no biaxial
        /// result for that point, and it is dropped.
        /// </summary>
        private IEnumerable<CheckResult> CheckBiaxialShear() {
            return from pt in CheckPoints
                   where HasDemand(pt, MemberForce.Vy)
                   where HasDemand(pt, MemberForce.Vz)
                   select CheckBiaxialShearHere(pt)
                   into sr
                   where sr != null
                   select sr;
        }

        private CheckResult CheckBiaxialShearHere(CheckPoint pt) {
            var unity = mSpec.CheckBiaxialShear(mColumnShape, Parameters.HighSeismic,
                                                new ShearForceSet(pt, MemberForce.Vy),
                                                new ShearForceSet(pt, MemberForce.Vz));
            return unity?.Map(u => new CheckResult(CheckType.BiaxialShear, pt, u));
        }

        #endregion

        #region Axial Detail

        /// <summary>
        /// Effective lengths K·L for each axis, added to compression interaction details.
        /// </summary>
        private IEnumerable<Detail> AxialDetails() {
            return new List<Detail> {
                       new PhysicalDetail("KLz", ETUnit.LENGTH_LARGE_UNIT, KFactor(isWeak: false)*Member.Length),
                       new PhysicalDetail("KLy", ETUnit.LENGTH_LARGE_UNIT, KFactor(isWeak: true)*Member.Length)
                   };
        }

        #endregion

        #region Slenderness

        /// <summary>
        /// The result keeps the moment's sign; callers take its absolute value.
        /// </summary>
        private double MagnifiedMoment(CheckPoint point, bool isWeak) {
            return MomentMagnifier(point, isWeak)*Force(point, isWeak ? MemberForce.My : MemberForce.Mz);
        }

        /// <summary>
        /// The magnifier is 1 for a column that is not slender on this axis; otherwise `MagnifierY`
        /// applies to the weak axis and `MagnifierZ` to the strong axis.
        /// </summary>
        private double MomentMagnifier(CheckPoint point, bool isWeak) {
            if (!CheckForSlenderness(point, isWeak))
                return 1;
            return isWeak ? Parameters.MagnifierY : Parameters.MagnifierZ;
        }

        /// <summary>
        /// For a non-sway axis, m1 and m2 are the smaller and larger absolute moments at the first
        /// and last result locations, so begin -80 and end 50 give m1 = 50 and m2 = 80. For a sway
        /// axis both stay 0. Fx is passed with its raw sign.
        /// </summary>
        private bool CheckForSlenderness(CheckPoint point, bool isWeak) {
            var isSway = IsSideSway(isWeak);
            var kl = KFactor(isWeak)*Member.Length;
            var pu = Force(point, MemberForce.Fx);
            var m1 = 0.0;
            var m2 = 0.0;
            if (!isSway) {
                const int beginLocation = 0;
                // `Locations` is a count, so the last location index is one less than it.
                var endLocation = point.Result.Locations - 1;
                var f = isWeak ? MemberForce.My : MemberForce.Mz;
                var begin = Force(point.Result, beginLocation, f);
                var end = Force(point.Result, endLocation, f);
                m1 = Math.Min(Math.Abs(begin), Math.Abs(end));
                m2 = Math.Max(Math.Abs(begin), Math.Abs(end));
            }
            return mSpec.CheckForSlenderColumn(mColumnShape, kl, m1, m2, pu, isWeak, isSway);
        }

        #endregion

        /// <summary>
        /// Applies only to bearing splices. A splice in tension gives a unity of 10 under clause
        /// "25.5.6"; otherwise the result is null and the interaction result stands.
        /// </summary>
        private CheckResult CheckBearingSplice(CheckPoint pt, InteractionDiagram capacity, bool isWeak) {
            if (Parameters.SpliceType != SpliceType.Bearing)
                return null;
            var inTension = BearingSpliceInTension(pt, capacity, isWeak);
            return inTension ? new CheckResult(CheckType.Combined, pt, new CheckUnity(10, "25.5.6").WithDetail("Bearing splice is in tension")) : null;
        }

        /// <summary>
        /// Both loads are taken as absolute values. A zero magnified moment returns false before
        /// the ratio is formed, which avoids dividing by zero.
        /// </summary>
        private bool BearingSpliceInTension(CheckPoint pt, InteractionDiagram capacity, bool isWeak) {
            var pu = Math.Abs(Force(pt, MemberForce.Fx));
            var mu = Math.Abs(MagnifiedMoment(pt, isWeak));
            if (DoubleUtility.IsZero(mu))
                return false;
            // This compares the load ratio P/M with the ratio at the diagram's compression point.
            // For example, pu = 500 and mu = 100 give 5. PhiPn = 2000 and PhiMn = 200 give 10.
            // Since 5 is below 10, this is reported as tension.
            var e_k = pu/mu;
            // `CompressionPoint` is an index into the diagram's points and selects the point used
            // as the reference ratio.
            var pt_pure = capacity.Points[capacity.CompressionPoint];
            Debugging.AssertCondition(pt_pure.PhiMn > 0, "Interaction diagram should have PhiMn capacity greater than zero.");
            var e_kb = pt_pure.PhiPn/pt_pure.PhiMn;
            return e_k < e_kb;
        }

        #endregion

        public partial class ShearForceSet {

            /// <summary>
            /// Only Vz sets `IsWeakShear`; Vy and any other direction count as strong shear. The
            /// direction itself is not stored.
            /// </summary>
            public ShearForceSet(double vu, double mu, double fx, MemberForce direction) {
                IsWeakShear = direction == MemberForce.Vz;
                Vu = vu;
                Mu = mu;
                Fx = fx;
            }

            public bool IsWeakShear { get; }

            public double Vu { get; }

            public double Mu { get; }

            public double Fx { get; }
        }
    }
}
