/*
 * Checks a concrete wall or slab plate against the design specification named by the parameters'
 * code type, and returns a plate check that holds either one validation error or a list of
 * results. If IsValid passes, detailing results (minimum steel and bar spacing for each enabled
 * face and direction) come first, then strength results (flexure per face and direction, then
 * shear about X and Y). StopChecking can end the strength sequence early, and an in-plane stress
 * warning may be attached. Demand points are filtered to strength combinations that match the
 * overstrength setting. Plate forces are read in a frame aligned with the reinforcement X
 * direction, built once in the constructor. The With/Without methods return changed copies, so a
 * configured instance is never altered.
 */
using IXRARIX.Core;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IXRARIX.Design.Plates.Concrete
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    /// <summary>
    /// Each instance holds one plate, its parameters and its demand set, plus flags that switch off
    /// parts of the check; all fields are readonly.
    /// </summary>
    public class ConcreteSlabCheckProcess
    {
        private readonly IConcreteSlabSpec mSpec;
        private readonly DesignPlate mPlate;
        private readonly ConcreteSlabParameters mParameters;
        private readonly PlateDemandSet mAnalysisDemands;
        private readonly ImmutableTransformation mTransform;
        private readonly CancellationToken mCancel;

        /// <summary>
        /// All flags default to false in the public constructor and can only be set through the
        /// With/Without copies.
        /// </summary>
        private readonly bool mSuppressPositiveM;
        private readonly bool mSuppressNegativeM;
        private readonly bool mSuppressShear;
        private readonly bool mSuppressForceWarning;
        private readonly bool mErrorIfNoDemands;

        public ConcreteSlabCheckProcess(DesignPlate plate, ConcreteSlabParameters parameters, PlateDemandSet analysisDemands, CancellationToken cancel)
        {
            this.mSpec = ConcreteCodes.GetSlabSpecification(parameters.CodeType);
            this.mPlate = plate;
            this.mParameters = parameters;
            this.mAnalysisDemands = analysisDemands;
            // Null when the reinforcement direction is not in the plate plane; IsValid reports
            // this before any demand is read through the transform.
            this.mTransform = TryBuildTransformation(plate, parameters.ReinfXDirection);
            this.mCancel = cancel;
        }

        private ConcreteSlabCheckProcess(ConcreteSlabCheckProcess toCopy, bool suppressPositiveM, bool suppressNegativeM, bool suppressShear, bool suppressForceWarning, bool errorIfNoDemands)
        {
            // The specification is looked up again from the parameters' code type rather than
            // taken from the source instance.
            this.mSpec = this.mSpec = ConcreteCodes.GetSlabSpecification(toCopy.mParameters.CodeType);
            this.mPlate = toCopy.mPlate;
            this.mParameters = toCopy.mParameters;
            this.mAnalysisDemands = toCopy.mAnalysisDemands;
            this.mTransform = toCopy.mTransform;
            this.mCancel = toCopy.mCancel;
            this.mSuppressPositiveM = suppressPositiveM;
            this.mSuppressNegativeM = suppressNegativeM;
            this.mSuppressShear = suppressShear;
            this.mSuppressForceWarning = suppressForceWarning;
            this.mErrorIfNoDemands = errorIfNoDemands;
        }

        /// <summary>
        /// Suppressing positive bending removes PositiveMX and PositiveMY from Directions, so the
        /// flexure, minimum steel and spacing checks for those faces are all skipped.
        /// </summary>
        public ConcreteSlabCheckProcess WithoutPositiveBending()
        {
            return new ConcreteSlabCheckProcess(this, true, this.mSuppressNegativeM, this.mSuppressShear, this.mSuppressForceWarning, this.mErrorIfNoDemands);
        }
        public ConcreteSlabCheckProcess WithoutNegativeBending()
        {
            return new ConcreteSlabCheckProcess(this, this.mSuppressPositiveM, true, this.mSuppressShear, this.mSuppressForceWarning, this.mErrorIfNoDemands);
        }
        /// <summary>
        /// Affects only CheckShear; detailing and bending checks are unchanged.
        /// </summary>
        public ConcreteSlabCheckProcess WithoutShear()
        {
            return new ConcreteSlabCheckProcess(this, this.mSuppressPositiveM, this.mSuppressNegativeM, true, this.mSuppressForceWarning, this.mErrorIfNoDemands);
        }
        public ConcreteSlabCheckProcess WithoutForceWarning()
        {
            return new ConcreteSlabCheckProcess(this, this.mSuppressPositiveM, this.mSuppressNegativeM, this.mSuppressShear, true, this.mErrorIfNoDemands);
        }
        public ConcreteSlabCheckProcess WithErrorIfNoDemands()
        {
            return new ConcreteSlabCheckProcess(this, this.mSuppressPositiveM, this.mSuppressNegativeM, this.mSuppressShear, this.mSuppressForceWarning, true);
        }

        public PlateCheck CalculateUnityChecks()
        {
            // IsValid returns null on success, so a null error selects the full check and any
            // string becomes the check's only content.
            return this.IsValid().Map(error => 
                error == null ?
                    new ConcretePlateCheck(mPlate.ID, CheckDetailing().Concat(CheckStrength())).WithWarning(this.UnsupportedForcesWarning()) 
                    : new ConcretePlateCheck(mPlate.ID, error));
        }

        private IEnumerable<CheckResult> CheckDetailing()
        {
            return this.CheckMinimumSteel().Concat(this.CheckSpacing());
        }

        private IEnumerable<CheckResult> CheckStrength()
        {
            // Bending results come before shear results, so a bending failure can stop evaluation
            // before any shear check runs.
            return this.CheckBending().Concat(this.CheckShear()).TakeUntilInclusive(this.StopChecking);
        }

        /// <summary>
        /// Called once for each strength result as the sequence is read, so cancellation is polled
        /// between results and surfaces as an exception out of CalculateUnityChecks.
        /// </summary>
        private bool StopChecking(CheckResult result)
        {
            this.mCancel.ThrowIfCancellationRequested();

            if (result == null)
                return false;
            // An error result always stops the sequence, even when CheckAll is set.
            if (result.Unity.Error != null)
                return true;

            if (this.mParameters.CheckAll)
                return false;

            // With a limit of 1.0, a ratio of 1.05 returns true and 1.0 does not.
            return result.Unity.Ratio > this.mParameters.UnitySuccessLimit;
        }


        /// <summary>
        /// Returns the first problem found, or null; the material checks come first because later
        /// code casts the material to concrete and reads its Fc.
        /// </summary>
        public string IsValid()
        {
            if (!this.mPlate.Material.IsConcrete())
                return "Plate material must be concrete for design checks.";
            var matError = this.mPlate.Material.IsValid();
            if (matError != null)
                return "Cannot design plate with invalid concrete material (" + matError + ")";

            var paramError = this.mParameters.IsValid(this.mPlate.Thickness);
            if (paramError != null)
                return paramError;

            if (this.mTransform == null)
                return "Reinforcement span direction must be in the plane of the plate element";

            // Uses the filtered point sets, so demands that exist only in service or excluded
            // seismic combinations still count as having no demands.
            if (this.mErrorIfNoDemands && !(this.AllBendingPoints.Concat(this.AllShearPoints).Any()))
                return "Concrete Wall/Slab design requires strength level demands.";

            if (this.mParameters.UseOverstrength)
            {
                // Reads the unfiltered demands on purpose: these are the seismic strength points
                // that FilterByParent would drop when overstrength is on and none of them carries
                // the overstrength flag.
                var considered = this.mAnalysisDemands.BendingPoints.Concat(mAnalysisDemands.ShearPoints)
                    .Where(pt => pt.Parent.CombinationType == CombinationType.Strength)
                    .Where(pt => pt.Parent.ContainsSeismic);

                if (considered.Any() &&
                    !considered.Where(pt => pt.Parent.IsSeismicOS).Any())
                {
                    return @"The design parameters are set to consider only seismic cases with overstrength.
However, no result cases with overstrength exist
so all of the seismic result are being filtered out. 
Turn off the OS setting or modify the combination criteria to generate OS cases.";
                }
            }

            return null;
        }

        /// <summary>
        /// Lets callers test a candidate direction with the same in-plane rule the constructor
        /// uses, without building a process.
        /// </summary>
        public static bool ReinfDirectionIsValid(DesignPlate plate, IVector3D reinfX)
        {
            return TryBuildTransformation(plate, reinfX) != null;
        }

        private IEnumerable<CheckResult> CheckBending()
        {
            // One batch of flexure results for each direction from Directions.
            return Directions().SelectMany(this.CheckBending);
        }
        private IEnumerable<ConcreteFlexureCheckResult> CheckBending(SlabLocation direction)
        {
            // The face moment includes the twisting moment. Top faces take the largest positive
            // demand and bottom faces the most negative one. When the specification is the ACI350
            // instance, every nonzero point is checked whatever CheckAll says.
            return this.Locations(this.AllBendingPoints, pt => this.ReinforcementMoment(pt, direction), DirToSign(direction), this.mSpec == ACI350SlabSpec.Instance)
                .Select(input => this.mSpec.CheckFlexure(input.Ru, 
                                                         IsX(direction), 
                                                         this.mPlate.Thickness, 
                                                         this.mPlate.Material as IXRARIX.Data.Materials.Concrete, 
                                                         this.mParameters, 
                                                         input.Point.Parent.ContainsSeismic,
                                                         new Func<Return<double>>
                                                                (() => {
                                                                    // The delegate supplies the combined load factor γ
                                                                    // for this point, and it is called only if the
                                                                    // specification asks for it.
                                                                    var cp = input.Point;
                                                                    // A gamma override in the environmental parameters
                                                                    // takes priority over any value derived from the
                                                                    // combination.
                                                                    if (this.mParameters?.EnviroParameters?.Gamma.HasValue ?? false)
                                                                    {
                                                                        if (this.mParameters?.EnviroParameters?.Gamma is double sensGamma)
                                                                            return sensGamma;
                                                                        else
                                                                            return null;
                                                                    }

                                                                    if (cp.Parent is ParentCombination combine)
                                                                    {
                                                                        // For each case in the combination, looks up a point
                                                                        // at the same location whose parent is that single
                                                                        // case at factor 1.0, which is an unfactored run.
                                                                        // The search covers the unfiltered bending points,
                                                                        // because those runs are not strength combinations.
                                                                        var allParts = combine.CasesAndFactors.Select(c => this.mAnalysisDemands.BendingPoints.FirstOrDefault(p => {
                                                                            var cf = (p.Parent as ParentCombination)?.CasesAndFactors;
                                                                            return p.Location.IsSameLocation(cp.Location) &&
                                                                                    cf != null &&
                                                                                    cf.Count == 1 &&
                                                                                    cf.Single().ID == c.ID &&
                                                                                    DoubleUtility.Equals(cf.Single().Factor, 1.0);
                                                                        })).ToList();

                                                                        // If any component case has no unfactored result, γ
                                                                        // cannot be derived and a message is returned
                                                                        // instead.
                                                                        if (!allParts.Any() ||
                                                                            allParts.Any(c => c == null))
                                                                        {
                                                                            return "Unable to calculate the Combined Load Factor, γ (ACI 9.2.6).\nAnalyze unfactored cases or define the gamma override in the parameters.";
                                                                        }

                                                                        // Uses the plain Mx or My without the twisting term,
                                                                        // so the combined and unfactored moments are
                                                                        // compared on the same basis.
                                                                        double totalMoment(CheckPoint point) {
                                                                            return this.ReinforcementMoment(point, IsX(direction));
                                                                        }

                                                                        double sumMoments = allParts.Sum(totalMoment);

                                                                        // Avoids dividing by zero when the unfactored
                                                                        // moments cancel or vanish.
                                                                        if (DoubleUtility.IsZero(sumMoments))
                                                                            return 1.0;

                                                                        // Example: 1.2D + 1.6L with unfactored D = 10 and L
                                                                        // = 5 gives a combined moment of 20 over a sum of
                                                                        // 15, so the factor is 1.333. That exceeds the
                                                                        // smallest load factor of 1.2, so γ is 1.333.
                                                                        var factor = Math.Abs(totalMoment(cp) / sumMoments);

                                                                        return Math.Max(combine.CasesAndFactors.Min(c => c.Factor), factor);
                                                                    }
                                                                    else
                                                                    {
                                                                        return 1.0;
                                                                    }
                                                                }))
                                    .Map(c => new ConcreteFlexureCheckResult(input.Point, c.Item1, c.Item2)));
        }

        private IEnumerable<CheckResult> CheckMinimumSteel()
        {
            // Produces one result for each enabled direction, whether or not that face has any
            // demand.
            return Directions().Select(this.CheckMinimumSteelHere);
        }
        private CheckResult CheckMinimumSteelHere(SlabLocation direction)
        {
            // Merges the specification's minimum steel check with the flexural minimum into one
            // result, using CheckUnityComparer.Worst.
            return new MinimumSteelCheckResult(CheckUnityComparer.Worst(MinSteel(direction), FlexuralMin(direction)),
                                               IsTop(direction), IsX(direction));
        }
        private CheckUnity MinSteel(SlabLocation direction)
        {
            return this.mSpec.CheckMinimumSteel(IsTop(direction), IsX(direction), this.mPlate.Thickness, this.mParameters);
        }
        private CheckUnity FlexuralMin(SlabLocation direction)
        {
            // The flexural minimum applies only when the parameters enable it and the face
            // actually has tension demand; otherwise null is passed to Worst.
            if (!this.mParameters.CheckFlexuralAsMin || !this.MomentCausesTension(direction))
                return null;

            return this.mSpec.CheckFlexuralMinimumSteel(IsTop(direction), IsX(direction), this.mPlate.Thickness, this.mParameters);
        }
        private bool MomentCausesTension(SlabLocation direction)
        {
            // GetInput drops zero demands, and the face moment is clamped to zero on the wrong
            // sign, so only points that load this face remain.
            var max = GetInput(this.AllBendingPoints, pt => this.ReinforcementMoment(pt, direction));

            // The 0.02 threshold ignores very small moments; for example, a top demand of 0.01
            // does not count as tension.
            return IsTop(direction) ? max.Any(pt => pt.Ru > 0.02) : max.Any(pt => pt.Ru < -0.02);
        }


        #region Spacing


        private IEnumerable<CheckResult> CheckSpacing()
        {
            // Spacing limits depend only on the geometry and parameters, so there is one result
            // per enabled direction and no demand points are read.
            return Directions().Select(this.CheckSpacingHere);
        }
        private CheckResult CheckSpacingHere(SlabLocation direction)
        {
            return new BarSpacingCheckResult(this.mSpec.CheckSpacingLimits(IsTop(direction), 
                                                                           IsX(direction), 
                                                                           this.mPlate.Thickness,
                                                                           this.mParameters),
                                             IsTop(direction), IsX(direction));
        }

        #endregion

        private IEnumerable<CheckResult> CheckShear()
        {
            if(this.mSuppressShear == true)
                return Enumerable.Empty<CheckResult>();

            // Checks shear about X first, then about Y.
            return MoreLinq.Enumerate(true, false).SelectMany(CheckShear);
        }
        private IEnumerable<ConcreteShearCheckResult> CheckShear(bool isX)
        {
            // Only the largest shear by magnitude is checked unless CheckAll is set. The plain
            // moment about the same axis at that point is passed along with the shear.
            return this.Locations(this.AllShearPoints, pt => this.ReinforcementShear(pt, isX), ExtremeMethod.Absolute, false)
                .Select(pt => new ConcreteShearCheckResult(pt.Point, this.mSpec.CheckFlexuralShear(pt.Ru, this.ReinforcementMoment(pt.Point, isX), isX, 
                                                                                                    this.mPlate.Thickness, 
                                                                                                    this.mPlate.Material as IXRARIX.Data.Materials.Concrete, 
                                                                                                    this.mParameters), isX));
        }


        #region Validation


        /// <summary>
        /// Returns null when the warning is suppressed or no filtered point has significant
        /// midplane principal stress.
        /// </summary>
        private string UnsupportedForcesWarning()
        {

            // The cast to concrete is safe here because IsValid has already rejected non-concrete
            // materials before this warning is built.
            if (mSuppressForceWarning ||
                !(this.AllBendingPoints.Concat(this.AllShearPoints)
                                       .Select(pt => pt.ResultsHere())
                                       .Any(results => IsSignificant(results[PlatePrincipalStress.MaxPrincipal, PlatePlane.MidPlane], results[PlatePrincipalStress.MinPrincipal, PlatePlane.MidPlane], (this.mPlate.Material as IXRARIX.Data.Materials.Concrete).Fc))))
                return null;

            return "Significant in-plane stresses were detected. The wall/slab design process does not consider in-plane stresses.";
        }
        /// <summary>
        /// Tension counts as positive and compression as negative. With fc = 4, stresses above 0.08
        /// or below -0.4 are significant.
        /// </summary>
        private static bool IsSignificant(double s1, double s2, double fc)
        {
            const double FC_RATIO = 0.02;
            double triggerT1 = FC_RATIO * fc;
            if (s1 > triggerT1)
                return true;
            if (s2 > triggerT1)
                return true;

            double triggerT2 = -0.1 * fc;
            if (s1 < triggerT2)
                return true;
            if (s2 < triggerT2)
                return true;

            return false;
        }

        #endregion

        /// <summary>
        /// Pairs a demand value, such as a face moment or a shear, with the check point it came
        /// from.
        /// </summary>
        private class Input
        {
            public Input(double ru, CheckPoint point)
            {
                this.Ru = ru;
                this.Point = point;
            }

            public double Ru { get; }

            public CheckPoint Point { get; }
        }


        /// <summary>
        /// Returns every nonzero demand when all points are requested; otherwise returns at most
        /// the single extreme demand, or nothing when no demand has the required sign.
        /// </summary>
        private IEnumerable<Input> Locations(IEnumerable<CheckPoint> allPoints, Func<CheckPoint, double> getDemand, ExtremeMethod method, bool forceAll)
        {
            IEnumerable<Input> input = GetInput(allPoints, getDemand);

            if (this.mParameters.CheckAll || forceAll)
                return input;

            var extreme = FindExtreme(input, method);

            return extreme == null ? Enumerable.Empty<Input>() : MoreLinq.SequenceOne(extreme);
        }
        /// <summary>
        /// For demands {3, -5}, Absolute picks -5, Positive picks 3 and Negative picks -5. Positive
        /// and Negative return null when no demand has that sign.
        /// </summary>
        private static Input FindExtreme(IEnumerable<Input> input, ExtremeMethod method)
        {
            if (!input.Any())
                return null;

            switch (method)
            {
                case ExtremeMethod.Absolute:
                    return input.MaxBy(pt => Math.Abs(pt.Ru));
                case ExtremeMethod.Negative:
                    return input.MinBy(pt => pt.Ru).Map(pt => pt.Ru < 0 ? pt : null);
                case ExtremeMethod.Positive:
                    return input.MaxBy(pt => pt.Ru).Map(pt => pt.Ru > 0 ? pt : null);
                default:
                    // Reached only if ExtremeMethod gains a member that this switch does not
                    // handle.
                    throw new IXRARIXException("Add new ExtremeMethod?");
            }
        }
        /// <summary>
        /// The result is a deferred query, so each enumeration (such as Any followed by MaxBy)
        /// recomputes the demands.
        /// </summary>
        private static IEnumerable<Input> GetInput(IEnumerable<CheckPoint> allPoints, Func<CheckPoint, double> getDemand)
        {
            return allPoints.Select(pt => new Input(getDemand(pt), pt))
                            .Where(input => !input.Ru.IsZero());
        }

        #region Sets of Points


        /// <summary>
        /// Re-filtered on every access, so the point set always reflects the current overstrength
        /// setting.
        /// </summary>
        private IEnumerable<CheckPoint> AllBendingPoints
        {
            get
            {
                return this.mAnalysisDemands.BendingPoints.Where(this.FilterByParent);
            }
        }

        private IEnumerable<CheckPoint> AllShearPoints
        {
            get
            {
                return this.mAnalysisDemands.ShearPoints.Where(this.FilterByParent);
            }
        }


        private bool FilterByParent(CheckPoint pt) => FilterByParent(pt, this.mParameters.UseOverstrength);

        /// <summary>
        /// Keeps only strength combinations. Non-seismic ones always pass. A seismic one passes
        /// only when its overstrength flag matches useOverstrength, so overstrength and plain
        /// seismic cases are never mixed.
        /// </summary>
        public static bool FilterByParent(CheckPoint checkPoint, bool useOverstrength)
        {
            return checkPoint.Result.Parent.Map(parent =>
                   parent.CombinationType == CombinationType.Strength &&
                   (!parent.ContainsSeismic || parent.IsSeismicOS == useOverstrength));
        }



        #endregion

        #region Static tools

        /// <summary>
        /// Fixed order +MX, -MX, +MY, -MY; the positive flag controls both positive locations and
        /// the negative flag controls both negative ones.
        /// </summary>
        private IEnumerable<SlabLocation> Directions()
        {
            if (!this.mSuppressPositiveM)
                yield return SlabLocation.PositiveMX;
            if (!this.mSuppressNegativeM)
                yield return SlabLocation.NegativeMX;
            if (!this.mSuppressPositiveM)
                yield return SlabLocation.PositiveMY;
            if (!this.mSuppressNegativeM)
                yield return SlabLocation.NegativeMY;
        }
        private static bool IsX(SlabLocation direction)
        {
            return direction == SlabLocation.PositiveMX ||
                   direction == SlabLocation.NegativeMX;
        }
        private enum SlabLocation
        {
            PositiveMX,
            NegativeMX,
            PositiveMY,
            NegativeMY
        }
        private enum ExtremeMethod
        {
            Absolute,
            Negative,
            Positive
        }

        /// <summary>
        /// Top faces look for the largest positive moment and bottom faces for the most negative
        /// one.
        /// </summary>
        private static ExtremeMethod DirToSign(SlabLocation direction)
        {
            return IsTop(direction) ? ExtremeMethod.Positive : ExtremeMethod.Negative;
        }
        private static bool IsTop(SlabLocation direction)
        {
            return direction == SlabLocation.PositiveMX ||
                   direction == SlabLocation.PositiveMY;
        }

        /// <summary>
        /// The Y axis is Z × X, and its length is the sine of the angle between the unit X and Z
        /// vectors. It equals 1 only when the reinforcement direction lies in the plate plane; a 1°
        /// tilt gives 0.99985, which is outside the 0.0001 tolerance and rejected.
        /// </summary>
        private static ImmutableTransformation TryBuildTransformation(DesignPlate plate, IVector3D reinfX)
        {
            IVector3D xAxis = new Vector3D(reinfX, true);
            IVector3D zAxis = new Vector3D(plate.LocalZ, true);
            IVector3D yAxis = zAxis.Cross(xAxis);

            // must be in the plane
            if (!DoubleUtility.EqualsWithTolerance(yAxis.Length, 1, 0.0001))
                return null;

            // Corner points are expressed in the reinforcement frame before the planar matrix is
            // built, and the triangle flag selects the element shape.
            return plate.CornerPoints.Trasform(xAxis, yAxis, zAxis).ToList().Map(nodes => nodes.PlanarTransformationMatrix(plate.IsATriangle()));
        }

        #endregion

        /// <summary>
        /// Adds the magnitude of the twisting moment to the face moment, then clamps the result to
        /// that face's sign. With Mx = -3 and Mxy = 2, the top face gets max(-1, 0) = 0 and the
        /// bottom face gets min(-5, 0) = -5.
        /// </summary>
        private double ReinforcementMoment(CheckPoint point, SlabLocation location)
        {
            var maxMoment = this.ReinforcementMoment(point, IsX(location));
            var xyMoment = this.GetReinforcementDemand(point, PlateGlobalForce.MomentXY);

            return IsTop(location) ? Math.Max(maxMoment + Math.Abs(xyMoment), 0) : Math.Min(maxMoment - Math.Abs(xyMoment), 0);
        }

        private double ReinforcementMoment(CheckPoint point, bool isX)
        {
            return this.GetReinforcementDemand(point, isX ? PlateGlobalForce.MomentX : PlateGlobalForce.MomentY);
        }
        private double ReinforcementShear(CheckPoint point, bool xDirection)
        {
            return this.GetReinforcementDemand(point, xDirection ? PlateGlobalForce.ShearX : PlateGlobalForce.ShearY);
        }

        /// <summary>
        /// Every demand goes through mTransform, so it must be non-null; that is guaranteed only
        /// after IsValid has succeeded.
        /// </summary>
        private double GetReinforcementDemand(CheckPoint point, PlateGlobalForce force)
        {
            return point.ResultsHere().CalcGlobalForce(force, this.mTransform);
        }
    }
}
