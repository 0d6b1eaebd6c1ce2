/*
 * Runs the steel design checks for one member and picks one of two sets: a plain steel set, or a
 * composite beam set when composite parameters are present. The constructor chooses a
 * specification from the code type and builds one steel shape, which every check shares. Each
 * check gets check points from the base class demand search and reads member forces at them. It
 * passes the shape and those forces to the specification and wraps the returned unity in a
 * CheckResult. Shared helpers for Cb, braced lengths and studs to zero moment feed several checks.
 * For unshored composite beams, a nested model can build synthetic simple-span demands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Design.Model;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Steel
{
   
   /// <summary>
   /// Supplies the abstract Check of the generic base for SteelParameters; plain steel results go
   /// through CheckLimitStates, composite results through DesignUtilities.Check.
   /// </summary>
   public class SteelCheckProcess : CheckProcess<SteelParameters>
    {
       /// <summary>
       /// Attached to torsion results by NeedsWarpingWarning, which holds when no torsion solution
       /// exists for an open shape with |ExtremeMx| above 3.
       /// </summary>
       private const string WarpingWarning = "Warping stresses are neglected in this check. To consider warping, use a cross-section with Cw defined and turn on the design parameter override for Advanced Torsion.";
       
       /// <summary>
       /// Looked up once from parameters.CodeType; every capacity, unity and Cb calculation below
       /// delegates to it.
       /// </summary>
       private readonly ISteelSpec mSpecification;

       /// <summary>
       /// Built from the member section, the steel material and the HSS override; read by every
       /// check and also passed to the approximate composite model.
       /// </summary>
       private readonly SteelShape mShape;
       
       /// <summary>
       /// Turns an IXRARIXException from construction into a null return plus its message; other
       /// exception types still propagate. On success error is null.
       /// </summary>
       public static SteelCheckProcess TryConstruct(DesignMember member, SteelParameters parameters, System.Threading.CancellationToken cancel, out string error)
       {
          try
          {
             error = null;
             return new SteelCheckProcess(member, parameters, cancel);
          }
          catch (IXRARIXException e)
          {
             error = e.Message;
             return null;
          }
       }
       
       /// <summary>
       /// The base constructor runs first, so Member is set before the material test; a non-steel
       /// material throws, which TryConstruct reports as an error string.
       /// </summary>
       private SteelCheckProcess(DesignMember member, SteelParameters parameters, System.Threading.CancellationToken cancel) : base(member, parameters, cancel)
      {
         mSpecification = SteelCodes.GetSpecification(parameters.CodeType);

         // The pattern match both tests the material type and binds it as steel for SteelShape.
         if (!(Member.Material is Data.Materials.Steel material))
         {
            throw new IXRARIXException("Member's material is not steel.");
         }

         mShape = new SteelShape(Member.Section, material, parameters.HSStdesOverride);
      }
       
       /// <summary>
       /// The presence of CompositeParameters alone picks the composite path; the plain steel path
       /// ignores composite settings.
       /// </summary>
       protected override MemberCheck Check()
       {
          if (Parameters.CompositeParameters != null)
          {
             return CheckCompositeStrength();
          }

          return CheckSteelStrength();
       }

       private MemberCheck CheckSteelStrength()
       {
          // Each argument is a method group returning check results; the base CheckLimitStates
          // runs them and combines them into one MemberCheck.
          return CheckLimitStates(
             CheckSize, 
             CheckDeflection, 
             CheckTorsion,
             CheckCombined, 
             CheckAxial, 
             CheckStrongBending, 
             CheckWeakBending, 
             CheckShear,
             CheckSeismicCompact);
       }

       private MemberCheck CheckCompositeStrength()
       {
          var compositeBeam = Parameters.CompositeParameters;
          // When the shape does not support composite design, the result is a MemberCheck carrying
          // only the message and no check results.
          if (compositeBeam == null || mShape.SupportsCompositeDesign == false)
            return new MemberCheck(Member.ID, "Member's shape type is not supported for composite steel design.");
          // The composite set runs size, composite deflection, pre-composite (wet) bending,
          // composite bending, shear and seismic compactness, and no axial, weak bending, torsion
          // or combined checks; results are filtered by check level and unity success limit, with
          // cancellation.
          return new MemberCheck(Member.ID,
             DesignUtilities.Check(MoreLinq.Enumerate(
                CheckSize(),
                CheckCompDeflection(),
                CheckCompositeWetBending(compositeBeam),
                CheckCompositeBending(compositeBeam),
                CheckShear(),
                CheckSeismicCompact()),
                Parameters.CheckLevel, Parameters.UnitySuccessLimit, Cancel));
       }

       /// <summary>
       /// Size constraints compare against the shape's own depth and width.
       /// </summary>
       protected override double? ConstrainedDepth => mShape.Depth;

       protected override double? ConstrainedWidth => mShape.Width;

       private IEnumerable<CheckResult> CheckShear()
       {
          // Angles are checked along geometric axes through GeometricVy and GeometricVx; other
          // shapes use local Vy for strong shear and Vz for weak shear.
          if (mShape.Type != SteelShape.ShapeType.Angle)
          {
             return CheckNormalShear(d => CheckShearHere(d, false), d => CheckShearHere(d,true));
          }

          return CheckGeometricShear(d => CheckShearAngleHere(d, true), d => CheckShearAngleHere(d, false));
       }
       
       private CheckResult CheckShearHere(CheckPoint point, bool isWeak)
       {
          // Strong shear reads Vy and weak shear reads Vz.
          return CheckShearHere(new Demand(Force(point, isWeak ? MemberForce.Vz : MemberForce.Vy), point), isWeak);
       }

       private CheckResult CheckShearHere(Demand demand, bool isWeak)
       {
          return new CheckResult(isWeak ? CheckType.WeakShear : CheckType.StrongShear, demand.Point, mSpecification.CheckShear(mShape, demand.Value, isWeak));
       }

       private CheckResult CheckShearAngleHere(CheckPoint point, bool isGeoYDirection)
       {
          return CheckShearAngleHere(new Demand(isGeoYDirection ? GeometricVy(point) : GeometricVx(point), point), isGeoYDirection);
       }
       
       private CheckResult CheckShearAngleHere(Demand demand, bool isGeoYDirection)
       {
          return new CheckResult(isGeoYDirection ? CheckType.ShearAngleY : CheckType.ShearAngleX, demand.Point, mSpecification.CheckShearAngle(mShape, demand.Value, isGeoYDirection));
       }

       private IEnumerable<CheckResult> CheckAxial()
       {
          return AxialCheckLocations().Select(CheckAxialHere);
       }

       private CheckResult CheckAxialHere(CheckPoint point)
       {
          // Negative Fx is taken as compression; zero or positive Fx goes to the tension check.
          return Force(point, MemberForce.Fx).Map(fx => fx < 0 ? CompressionUnity(point, fx) : TensionUnity(point, fx)).Map(unity => new CheckResult(CheckType.Axial, point, unity));
       }

       private CheckUnity CompressionUnity(CheckPoint point, double fx)
       {
          // The compression check takes KLz, KLy and KLtor from the braced lengths at this point,
          // and ReportAxial adds the length details to the unity.
          return SteelBracedLengths(point).Map(lengths => mSpecification.CheckCompression(mShape, Math.Abs(fx), lengths.KLz, lengths.KLy, lengths.KLtor, Parameters.CheckConstrainedFTB).Map(unity =>  ReportAxial(unity, lengths, true)));
       }

       

       private CheckUnity TensionUnity(CheckPoint point, double fx)
       {
          // fx reaches here only when it is zero or positive, so it is passed without Math.Abs;
          // point is not used.
          return mSpecification.CheckTension(mShape, fx);
       }

       private IEnumerable<CheckResult> CheckStrongBending()
       {
          return StrongBendingCheckLocations().Select(CheckStrongBendingHere);
       }

       private CheckResult CheckStrongBendingHere(CheckPoint point)
       {
          // Lb depends on the moment sign and location, and Cb comes from GetCb. Both are attached
          // as details; Fx is passed so the specification can account for axial load.
          var moment = Force(point, MemberForce.Mz);
          var lb = StrongBendingLb(moment, point);
          return GetCb(point).Map(cb => new CheckResult(CheckType.StrongFlexure, point, mSpecification.CheckStrongBending(mShape, moment, Force(point, MemberForce.Fx), lb, cb).WithDetail("Lb", lb, ETUnit.LENGTH_LARGE_UNIT).WithDetail("Cb", cb, ETUnit.UNITLESS_UNIT)));
       }

       private IEnumerable<CheckResult> CheckWeakBending()
       {
          return WeakBendingCheckLocations().Select(CheckWeakBendingHere);
       }

       private CheckResult CheckWeakBendingHere(CheckPoint point)
       {
          // Weak-axis bending takes no Cb, only the weak-axis unbraced length and Fx.
          return new CheckResult(CheckType.WeakFlexure, point, mSpecification.CheckWeakBending(mShape, Force(point, MemberForce.My), Force(point, MemberForce.Fx), WeakBendingLb(point)));
       }

       /// <summary>
       /// Order of precedence: the user override, then 1.0 for envelopes, then 1.0 when the bending
       /// side is continuously braced, then a value computed from the moment distribution over the
       /// unbraced segment.
       /// </summary>
       private double GetCb(CheckPoint point)
       {
          if (Parameters.CbOverride.HasValue)
          {
             return Parameters.CbOverride.Value;
          }

          if (point.Result.IsEnvelope)
          {
             return 1.0; //Start this out with a 1 'cause it'll arrive from a permutation eventually...
          }

          // The bending location comes from the sign of Mz: Mz > 0 gives one location and zero or
          // negative gives the other.
          var location = BraceEnums.BendingLocation(Force(point, MemberForce.Mz) > 0);

          if (Bracing.IsContinuous(location))
          {
             return 1.0;
          }

          // Cb supplies the moment distribution of the segment around this offset: extreme,
          // quarter, half and three-quarter moments, plus the reversed-curvature flag.
          return Cb(m => mSpecification.CalculateCb(mShape, m.Extreme, m.Quarter, m.Half, m.ThreeQuarter, IsReversedCurvature(m)), point.Result, location, point.Location.Offset,
                    MemberForce.Mz);
       }

       /// <summary>
       /// Example: maximum 50 and minimum -20 have different signs, so the result is true; maximum
       /// 50 and minimum 0 give false because a zero end does not count.
       /// </summary>
       private static bool IsReversedCurvature(MomentDistribution moments)
       {
          var maximum = moments.Maximum;
          var minimum = moments.Minimum;
          return !minimum.IsZero() && !maximum.IsZero() && Math.Sign(minimum) != Math.Sign(maximum);
       }

       private IEnumerable<CheckResult> CheckCombined()
       {
          // CheckAll forces the combined check at every point; otherwise NeedCombinedCheck filters
          // the points.
          return CheckPoints.Where(pt => CheckAll || NeedCombinedCheck(pt)).Select(CheckCombinedHere);
       }
       private bool NeedCombinedCheck(CheckPoint point)
       {
          // Angles are always checked. Otherwise at least two of Fx, My and Mz must be non-zero;
          // for example Fx=0, My=5, Mz=12 counts 2 and is checked.
          return mShape.IsAngle || MoreLinq.Enumerate(MemberForce.Fx, MemberForce.My, MemberForce.Mz).Count(force => Force(point, force).NotZeroWithTolerance(0.0001)) > 1;
       }

       private CheckResult CheckCombinedHere(CheckPoint point)
       {
          // Cb is computed for strong-axis bending and reused as cbz in the interaction.
          return new CheckResult(CheckType.Combined, point, CombinedUnity(point, SteelBracedLengths(point), GetCb(point)));
       }

       private CheckUnity CombinedUnity(CheckPoint point, BracingLengths lengths, double cbz)
       {         
         // After the specification call, axial and bending length details are added, then Cb.
         return mSpecification.CheckCombined(mShape, Force(point, MemberForce.Fx), 
            StrongFlexForce(), 
            WeakFlexForce(), 
            lengths, cbz, Parameters.CheckConstrainedFTB)
            .Map(unity => ReportAxial(unity, lengths, true))
            .Map(unity => ReportBending(unity, lengths))
            .WithDetail("Cb", cbz, ETUnit.UNITLESS_UNIT);
         
         // For round and pipe shapes, strong-axis bending gets the resultant moment and weak-axis
         // bending gets zero, so the same moment is not counted twice.
         double StrongFlexForce()
         {
            if (ShouldUseResultant() == false)
               return Force(point, MemberForce.Mz);
            return CalcResult();
         }

         double WeakFlexForce()
         {
            if (ShouldUseResultant() == false)
               return Force(point, MemberForce.My);
            return 0;
         }
         
         double CalcResult()
         {
            var mz = Force(point, MemberForce.Mz);
            var my = Force(point, MemberForce.My);
            // Example: Mz=30 and My=40 give a resultant of 50.
            return Math.Sqrt(mz * mz + my * my);
         }

         bool ShouldUseResultant()
         {
            return mShape.IsRound || mShape.IsPipe;
         }
       }

       private IEnumerable<CheckResult> CheckTorsion()
       {
          // Each location yields one to three torsion results, paired with the twist set at its
          // offset, or null when there is no solution.
          return TorsionCheckLocations().SelectMany(loc => CheckTorsionHere(loc.Item1, loc.Item2));
       }

       private IEnumerable<Tuple<CheckPoint, TwistSet>> TorsionCheckLocations()
       {
          // Results with |ExtremeMx| of 0.01 or less are skipped unless CheckAll. The torsion ODE
          // is solved once per result and reused for all of its locations.
          return DesiredResults.Where(result => CheckAll || Math.Abs(result.ExtremeMx) > 0.01)
             .Select(result => new { MResult = result, TSolution = SolveTorsionProblem(result) })
             .SelectMany(result => DemandSearch.Locations(result.MResult).Select(loc => Tuple.Create(new CheckPoint(result.MResult, loc), result.TSolution?.TwistSet(loc.Offset))));
       }

       private TorsionSolution SolveTorsionProblem(MemberDemands result)
       {
          // Advanced torsion needs the parameter flag, a positive Cw and a torsionally open shape;
          // otherwise the result is null, which skips the normal-stress check and can trigger the
          // warping warning.
          if (Parameters.TorsionParameters.PerformAdvancedTorsion && mShape.Cw is double cw && cw > 0 && mShape.IsTorsionallyOpen)
          {
             return TorsionSolver.SolveODE(result, mShape.J, cw, mShape.E, mShape.G, Parameters.TorsionParameters.StartBC, Parameters.TorsionParameters.EndBC);
          }

          return null;
       }

       private IEnumerable<CheckResult> CheckTorsionHere(CheckPoint point, TwistSet twists)
       {
          // The combined torsion check is conditional, the shear check is always yielded, and the
          // normal-stress check needs a solution for Phi2.
          if (CheckAll || NeedCombinedTorsionCheck(point, twists))
          {
             yield return CheckCombinedTorsionHere(point, twists);
          }
          yield return CheckTorsionShearHere(point, twists);
          if (twists != null)
          {
             yield return CheckTorsionNormalHere(point, twists.Phi2);
          }
       }

       private static bool NeedCombinedTorsionCheck(CheckPoint point, TwistSet twists)
       {
          bool NotZero(MemberForce force) => Force(point, force).Map(demand => demand.NotZeroWithTolerance(tolerance: 0.0001));
          // Mx must be non-zero. With a torsion solution that is enough; without one, another
          // force must also be non-zero. Example: Mx=2 with all other forces zero and no solution
          // gives false.
          return NotZero(MemberForce.Mx) && (twists != null || MoreLinq.Enumerate(MemberForce.Fx, MemberForce.Mz, MemberForce.My, MemberForce.Vy, MemberForce.Vz).Any(force => NotZero(force)));
       }

       private CheckResult CheckCombinedTorsionHere(CheckPoint point, TwistSet twists)
       {
          // The nested Maps collect the axial, strong and weak bending ratios and two shear
          // ratios, then pass them to the combined torsion check. The twist detail is added only
          // with a solution, and the warning only when NeedsWarpingWarning holds.
          return new CheckResult(CheckType.CombinedTorsion, point, 
             CheckAxialHere(point).Unity
                                  .Ratio
                                  .Map(axial => 
                                     CheckStrongBendingHere(point)
                                        .Unity
                                        .Ratio
                                        .Map(strong =>
                                           CheckWeakBendingHere(point)
                                              .Unity
                                              .Ratio
                                              .Map(weak =>
                                                 ShearUnity(point, primaryDirection: true)
                                                    .Map(shear1 =>
                                                       ShearUnity(point, primaryDirection: false)
                                                          .Map(shear2 =>
                                                             mSpecification.CheckCombinedTorsion(mShape,
                                                                axial, strong, weak, shear1, shear2, Force(point, MemberForce.Mx),
                                                                twists?.Phi1, twists?.Phi2, twists?.Phi3, Member.Length)
                                                                .MapIf(twists != null, u => u.WithDetail(TorsionSolution.ReportTwist(twists.Phi, Twist.Phi))))
                                                          .MapIf(NeedsWarpingWarning(point.Result, twists), u => u.WithWarning(WarpingWarning)))))));
       }

       private double ShearUnity(CheckPoint point, bool primaryDirection)
       {
          // primaryDirection=true means the geometric Y direction for angles and strong-axis shear
          // (isWeak=false) for other shapes.
          return (mShape.Type == SteelShape.ShapeType.Angle ? CheckShearAngleHere(point, primaryDirection) : CheckShearHere(point, !primaryDirection)).Map(cr => cr.Unity.Ratio);
       }

       private CheckResult CheckTorsionShearHere(CheckPoint point, TwistSet twists)
       {
          // Phi1 and Phi3 are null without a torsion solution, leaving the specification to work
          // from Mx alone.
          return new CheckResult(CheckType.TorsionShear, point,
             mSpecification.CheckTorsionShear(mShape, Force(point, MemberForce.Mx), twists?.Phi1, twists?.Phi3, Member.Length)
                           .MapIf(twists != null, u => u.WithDetail(TorsionSolution.ReportTwist(twists.Phi, Twist.Phi)))
                           .MapIf(NeedsWarpingWarning(point.Result, twists), u => u.WithWarning(WarpingWarning)));
       }

       private CheckResult CheckTorsionNormalHere(CheckPoint point, double phi2)
       {
          return new CheckResult(CheckType.TorsionNormal, point, mSpecification.CheckTorsionNormal(mShape, phi2).WithDetail("Tr", Force(point, MemberForce.Mx), ETUnit.MOMENT_UNIT));
       }

       private bool NeedsWarpingWarning(MemberDemands result, TwistSet twist)
       {
          // The threshold of 3 on |ExtremeMx| is separate from the 0.01 used to pick torsion
          // results; both are in the demand's own units.
          return twist == null && mShape.IsTorsionallyOpen && Math.Abs(result.ExtremeMx) > 3;
       }

       private IEnumerable<CheckResult> CheckCompDeflection()
       {
          // This is a lazy iterator: nothing runs until it is enumerated, and with no strong
          // deflection limit it yields nothing.
          var limit = Parameters.StrongDeflectionLimit;
          if (limit == null)
             yield break;
          // The cases are the deflection cases, filtered by WithSeismicType with false, then
          // matched against the live load reduction setting.
          var cases = DemandSearch.WithLiveLoadMatch(DemandSearch.WithSeismicType(DemandSearch.WithDeflectionCases(Member.AnalysisResults), false), 
             Parameters.LiveLoadReduction).ToList();
          // Captured by the local CompositeDeflection; it is set only in approximate mode, where
          // the synthetic demands are also added as a case.
          MemberDemands approx = null;
          if(IsApproximate)
          {
             approx = ApproximateDemands(CombinationType.Deflections);
             cases.Add(approx);
          }
          var points = DemandSearch.CheckPoints(cases).ToArray();

          foreach (var point in points)
          {
             yield return new CheckResult(CheckType.StrongDeflection, point, UnityPoint(point));
          }
          // When no check points exist, a single no-cases result is yielded instead of silence.
          if(points.Any() == false)
             yield return DeflectionChecker.NoCases(CheckType.StrongDeflection);

          CheckUnity UnityPoint(CheckPoint point)
          {
             // Construction combinations report only the bare steel deflection against the limit.
             if (point.Parent.IsConstruction) // Pre-composite Deflection
             {
                return new CheckUnity(PreCompositeDeflection(point), Limit(point), ETUnit.LENGTH_SMALL_UNIT, "IBC 1604.3.1")
                   .WithDetail("Pre-composite Deflection")
                   .Map(AddDeflectionRatio);
             }

             // Both stages are scaled by the composite factor from the studs to zero moment; the
             // factor is One when the stud count can't be found.
             var scale = CompositeScale(point);
             var preComposite = PreCompositeDeflection(point) * scale.Scale;
             Return<double> compDefl = 0;
             // Construction-stage deflection is looked up only for combinations that contain a
             // dead load source; for other combinations compDefl stays 0.
             if (point.Parent is ParentCombination parent && parent.CasesAndFactors.Any(x => x.Source == LoadSource.Dead_Loads))
             {
                compDefl = CompositeDeflection(point, preComposite);
                if(compDefl.Error != null)
                   return new CheckUnity(0, ETUnit.LENGTH_SMALL_UNIT, "IBC 1604.3.1", compDefl.Error);

               // In approximate mode the scaled construction deflection is taken out of the scaled
               // total, but never past zero. Example: preComposite -0.8 and value -0.3 give -0.5;
               // value -1.0 exceeds 0.8 in magnitude, so preComposite becomes 0.
               if (IsApproximate)
               {
                  var value = (double) compDefl * scale.Scale;
                  if (Math.Abs(value) <= Math.Abs(preComposite))
                  {
                     preComposite -= value;
                  }
                  else
                  {
                     preComposite = 0;
                  }
               }
             }
             
             // The demand is the sum of both stages; the scale details are attached before the
             // stage values.
             return new CheckUnity((double)compDefl + preComposite, Limit(point), ETUnit.LENGTH_SMALL_UNIT, "IBC 1604.3.1")
                .WithDetails(scale.Details)
                .WithDetail("Δpre", (double)compDefl, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("Δcomp", preComposite, ETUnit.LENGTH_SMALL_UNIT)
                .Map(AddDeflectionRatio);

          }

          CheckUnity AddDeflectionRatio(CheckUnity unity)
          {
             // A zero demand skips the ratio to avoid dividing by zero. Example: length 360 and
             // demand 1.2 give L/Δ = 300.
             if (unity.Demand.NotZero())
             {
                return unity.
                   WithDetail("L/Δ", Math.Abs(Member.Length / unity.Demand), ETUnit.UNITLESS_UNIT);
             }
             return unity;
          }

          DeflectionScale CompositeScale(CheckPoint point)
          {
             // A null stud count, when the moment diagram has no zero on both sides, leaves
             // deflection unscaled.
             var studs = StudsToZeroMoment(point, Parameters.CompositeParameters);
             if (studs is int s)
             {
                return mSpecification.CalcCompositeDeflectionScale(mShape, Parameters.CompositeParameters, Member.Length, s);
             }

             return DeflectionScale.One;
          }

          Return<double> CompositeDeflection(CheckPoint point, double compDefl)
          {
             // Shored construction adds no construction-stage deflection.
             switch (Parameters.CompositeParameters.ConstructionType)
             {
                case CompositeConstructionType.Shored:
                   return 0;
                case CompositeConstructionType.Unshored_Approximate:
                {
                   var approxCheck = new CheckPoint(approx, DemandLocation.FromOffset(point.Location.Offset));
                   // The approximate model's deflection at the same offset is taken with sign 1
                   // when compDefl is zero or negative, and -1 otherwise.
                   var sign = compDefl <= 0 ? 1 : -1;
                   return sign * PreCompositeDeflection(approxCheck);
                }
                case CompositeConstructionType.Unshored_DefinedLoads:
                {
                   // Defined-loads mode uses construction combinations whose every source is dead
                   // load, sampled at the same offset.
                   var approx2 = cases.Where(c => IsDeadLoadConstruction(c.Parent)).Select(c =>
                      new CheckPoint(c, DemandLocation.FromOffset(point.Location.Offset))).ToArray();
                   if (approx2.Any() == false)
                   {
                      // The message is returned through Return<double>'s conversion, and
                      // UnityPoint reports its Error as a zero-demand unity.
                      return
                         "Deflection calculations require Construction load combinations containing only Dead Load sources be analyzed. Please define some in the Load Case Manager.";
                   }

                   var maximum = approx2.MaxOrZero(PreCompositeDeflection);
                   var minimum = approx2.MinOrZero(PreCompositeDeflection);
                   var max = Math.Abs(maximum + compDefl);
                   var min = Math.Abs(minimum + compDefl);
                   // Picks the extreme that gives the larger total magnitude with compDefl.
                   // Example: maximum 0.1, minimum -0.6 and compDefl -0.4 give 0.3 against 1.0, so
                   // -0.6 is returned.
                   return max >= min ? maximum : minimum;
                }
                default:
                   // Reached only by a construction type with no case above.
                   throw new IXRARIXException("added a new CompositeConstructionType");
             }
          }

          bool IsDeadLoadConstruction(DemandParent parent)
          {
             return parent.IsConstruction && parent is ParentCombination combination && combination.CasesAndFactors.All(x => x.Source == LoadSource.Dead_Loads);
          }

          double PreCompositeDeflection(CheckPoint point)
          {
             // Reads Dy; the third argument is true when the limit is not a member deflection
             // limit.
             return point.Result.Displacement(point.Location, MemberDisplacement.Dy, !Parameters.StrongDeflectionLimit.IsMemberDeflection);
          }

          double Limit(CheckPoint point)
          {
             // The allowed deflection depends on the case's deflection type and the member length;
             // a null parent counts as Other.
             return limit.Limit(DemandSource(point.Result), Member.Length);
          }

          DeflectionCaseType DemandSource(MemberDemands result)
          {
             return ParentDeflectionType(result.Parent);
          }

          DeflectionCaseType ParentDeflectionType(DemandParent parent)
          {
             return parent?.DeflectionType ?? DeflectionCaseType.Other;
          }
       }

       /// <summary>
       /// Dereferences CompositeParameters, so it is only valid on the composite path.
       /// </summary>
       bool IsApproximate => Parameters.CompositeParameters.ConstructionType == CompositeConstructionType.Unshored_Approximate;

       MemberDemands ApproximateDemands(CombinationType type)
       {
          // A load factor of 1.4 is used for strength combinations and 1.0 for every other type.
          return SimpleSpanApproximateModel.MakeDemands(Member, mShape, Parameters.CompositeParameters,
             type == CombinationType.Strength ? 1.4 : 1.0, type);
       }

       /// <summary>
       /// Builds a synthetic simply supported member under uniform self weight, sampled at 51
       /// locations, for unshored approximate checks.
       /// </summary>
       class SimpleSpanApproximateModel
       {
          public static MemberDemands MakeDemands(DesignMember designMember, SteelShape shape, CompositeBeamParameters cb, double loadFactor, CombinationType type)
          {
             return new MemberDemands(
                false,
                false,
                false,
                DefaultDemandParent( SteelParameterEnums.Name(cb.ConstructionType), type),
                SimpleSpan(designMember, shape, cb, loadFactor),
                designMember.ID);
          }

          private static DemandParent DefaultDemandParent(string name, CombinationType type)
          {
             // The parent is named after the construction type, with factor 1 and deflection type
             // Other; it is flagged as construction so the composite checks treat it as
             // pre-composite.
             return new DemandParent(name, 1, false, false, false, null, DeflectionCaseType.Other,
                type, isConstruction: true);
          }

          private static ImmutableMemberResult SimpleSpan(DesignMember designMember, SteelShape shape, CompositeBeamParameters cb, double loadFactor)
          {
             // wu is the factored weight of steel, wet concrete and deck per unit length.
             var wu = loadFactor * PreCompositeLoad(shape, cb);
             return SimpleSpan(designMember.Length, wu, shape.E, shape.Iz, 51);
          }

          static double PreCompositeLoad(SteelShape shape, CompositeBeamParameters cb)
          {
             //Concrete + Deck weights + steel weight 
             var b = cb.IsSpandrel ? ((.5* cb.BeamSpacing) + cb.EdgeDistance) : cb.BeamSpacing; //full slab width
             var conDensity = cb.ConcreteWeight.PCF()/1728000;
             var conWeight = ConWeight();
             var steelWeight = shape.Area * shape.Gamma;
             // Deck weight is DeckWeight times the slab width, and zero when there is no deck.
             var deckWeight = cb.DeckType == MetalDeck.None ? 0 : cb.DeckWeight * b;
             return steelWeight + conWeight + deckWeight;

             double ConWeight()
             {
                var tDeck = cb.SlabThickness;

                // Without a deck the concrete is a solid block of width b and slab thickness.
                if (cb.DeckType == MetalDeck.None)
                   return conDensity * b * tDeck;
                var tBelowCrown = tDeck - cb.DeckRibHeight;
                var aRib = cb.DeckRibWidth * cb.DeckRibHeight;
                // The rib concrete is spread over the rib spacing as an equivalent depth. Example:
                // slab 6, rib height 3, rib width 6, spacing 12 give 3 + 18/12 = 4.5.
                return conDensity * b * (tBelowCrown + (aRib / cb.DeckRibSpacing)); //Area/Width = Depth
             }
          }

          static ImmutableMemberResult SimpleSpan(double l, double wu, double E, double I, int loc)
          {
             // Moment is wu·x·(L−x)/2 and displacement is negative for positive wu; at midspan the
             // displacement works out to −5·wu·L⁴/(384·E·I).
             return Build(l, x => .5 * wu * (l * x - Math.Pow(x, 2)),  
                x => -wu * x * (Math.Pow(l, 3) - 2 * l * Math.Pow(x, 2) + Math.Pow(x, 3)) / (24 * E * I), loc);
          }

          static ImmutableMemberResult Build(double length, Func<double, double> moment, Func<double, double> displacement, int locations)
          {
             // Folds one builder across indices 0 to locations−1, filling Mz and Dy at each, then
             // freezes it.
             return Enumerable.Range(start: 0, locations).Aggregate(
                       new ImmutableMemberResult.Builder("CompositeApproximate", locations, new Line3D(Point3D.Origin, new Point3D(length, 0, 0))),
                       (builder, location) => Update(builder, length, locations, location, moment, displacement))
                    .ToImmutable();
          }

          static ImmutableMemberResult.Builder Update(ImmutableMemberResult.Builder builder, double length, int locations, int location, Func<double, double> moment,
             Func<double, double> displacement)
          {
             // x is the position that MoreLinq.Line returns for this index between 0 and length.
             var x = MoreLinq.Line(0, length, locations, location);
             builder[MemberForce.Mz, location] = moment(x);
             builder[MemberDisplacement.Dy, location] = displacement(x);
             return builder;
          }
       }

       IEnumerable<CheckResult> CheckCompositeBending(CompositeBeamParameters compositeBeam)
       {
          // Construction combinations are left out here; the detailing check is appended once, and
          // nulls from either source are dropped.
          return CheckPoints.Where(p => p.Parent.IsConstruction == false).Select(point =>
             CheckCompositeBendingHere(point, compositeBeam)).Append(CompositeDetailingCheck(compositeBeam)).Where(c => c != null);
       }

       private CheckResult CheckCompositeBendingHere(CheckPoint point, CompositeBeamParameters compositeBeam)
       {
          var moment = Force(point, MemberForce.Mz);
          var positiveMoment = moment >= 0;
          // Negative moment uses zero studs and a full-length Lb; positive moment counts the studs
          // to the nearest zero-moment points, with Lb zero.
          var studsToZeroMoment = positiveMoment ? StudsToZeroMoment(point, compositeBeam) : 0;
          // A null stud count means the diagram has no zero moment on one side, which is reported
          // as unsupported.
          if (!(studsToZeroMoment is int nseff))
          {
             return new CheckResult(CheckType.CompositeBeam, point, new CheckUnity(moment, ETUnit.MOMENT_UNIT, "none",
                "Moment diagram does not support composite beam design."));
          }

          return new CheckResult(CheckType.CompositeBeam, point,
             mSpecification.CheckCompositeBending(mShape, compositeBeam, moment, positiveMoment ? 0 : Member.Length,
                Member.Length,
                nseff).WithDetail("Lb", positiveMoment ? 0 : Member.Length,
                ETUnit.LENGTH_LARGE_UNIT));
       }

       private CheckResult CompositeDetailingCheck(CompositeBeamParameters cb)
       {
          // A null from the specification becomes a null result, which CheckCompositeBending
          // filters out.
          return mSpecification.CheckCompositeDetailing(mShape, cb).Map(c => c != null ? new CheckResult(CheckType.CompositeBeam, null, c) : null);
       }

       private int? StudsToZeroMoment(CheckPoint point, CompositeBeamParameters cb)
       {
          // Near-zero moment needs no studs and returns 0.
          if (Force(point, MemberForce.Mz).IsZeroWithTolerance(1e-05))
          {
             return 0;
          }

          var offset = point.Location.Offset;
          // Takes the nearest inflection strictly on each side of the offset; without both, the
          // result is null.
          var inflections = point.Result.Inflections(MemberForce.Mz, 1e-05).ToList();
          var left = MoreLinq.LastOrNull(inflections, i => i < offset);
          var right = MoreLinq.FirstOrNull(inflections, i => i > offset);
          if (left == null || right == null)
          {
             return null;
          }

          Debugging.AssertCondition(offset >= left, "location of left zero moment does not lie to the left of the check point");
          Debugging.AssertCondition(offset <= right, "location of right zero moment does not lie to the right of the check point");
          var studs = MoreLinq.Execute(cb.Studs.StudLocations(Member.Length));
          var leftStuds = studs.Count(stud => left <= stud && stud <= offset);
          var rightStuds = studs.Count(stud => offset <= stud && stud <= right);
          // Studs at the inflections and at the offset are counted on both sides. The smaller side
          // count times Nr is returned; for example 4 left, 6 right and Nr 2 give 8.
          return cb.Studs.Nr * Math.Min(leftStuds, rightStuds);
       }

       IEnumerable<CheckResult> CheckCompositeWetBending(CompositeBeamParameters compositeBeam)
       {
          // Shored beams have no wet-stage bending check.
          switch (compositeBeam.ConstructionType)
          {
             case CompositeConstructionType.Shored:
                return Enumerable.Empty<CheckResult>();
             case CompositeConstructionType.Unshored_Approximate:
             {
                // ASD codes build the approximate demands as Allowable with factor 1.0, other
                // codes as Strength with factor 1.4; only points with Mz demand are checked.
                var approximate = ApproximateDemands(SteelCodes.IsASD(Parameters.CodeType) ? CombinationType.Allowable : CombinationType.Strength);
                var locations = DemandSearch.CheckPoints(approximate.SequenceOne());
                return locations.Where(p => HasDemand(p, MemberForce.Mz)).Select(PreCompositeCheck);
             }
             case CompositeConstructionType.Unshored_DefinedLoads:
             {
                // Uses the member's analysed construction combinations; when none exist, a single
                // message result is returned.
                var approximate = Member.AnalysisResults.Where(r => r.Parent.IsConstruction).ToArray();
                if (approximate.Any() == false)
                {
                   return new CheckResult(CheckType.CompositeBeam, null, 
                      new CheckUnity(0, ETUnit.MOMENT_UNIT, "N/A", 
                         $"No Construction combinations with a {Parameters.SpecLevel.GetNiceName()} type exist. Please define some in the Load Case Manager.")).SequenceOne();
                }
                // A second process over the member restricted to these results supplies the strong
                // bending locations, which this process then checks.
                var max = TryConstruct(Member.WithResults(approximate), Parameters, Cancel, out var error).
                  StrongBendingCheckLocations();
                return max.Select(PreCompositeCheck);
             }
             default:
                throw new IXRARIXException("added a new CompositeConstructionType");
          }

          CheckResult PreCompositeCheck(CheckPoint pt)
          {
             // Runs this process's strong bending check at the point and relabels it as a
             // composite beam result with a pre-composite detail.
             var value = CheckStrongBendingHere(pt);
             return new CheckResult(CheckType.CompositeBeam, pt,
                value.Unity.WithDetail("Pre-composite Loading"));
          }
       }

       IEnumerable<CheckResult> CheckSeismicCompact()
       {
          return CheckPoints.Select(CheckSeismicCompactHere).Where(check => check != null);
       }

       CheckResult CheckSeismicCompactHere(CheckPoint point)
       {
          // Bending is flagged when Mz or My is non-zero; a null from the specification gives no
          // result, and the null is filtered out.
          return mSpecification.CheckSeismicCompact(mShape, Parameters, !Force(point, MemberForce.Mz).IsZero() || !Force(point, MemberForce.My).IsZero(), Force(point, MemberForce.Fx), Member.Framing)?.Map(unity => new CheckResult(CheckType.SeismicCompact, point, unity));
       }


       private BracingLengths SteelBracedLengths(CheckPoint point)
       {
          // The unbraced lengths depend on the offset and on the Mz demand at it.
          return UnbracedLengths(point.Location.Offset, Force(point, MemberForce.Mz));
       }
    }
}
