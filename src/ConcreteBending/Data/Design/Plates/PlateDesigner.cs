/*
 * Designs reinforcement for every plate of the input model in parallel and packages each outcome
 * as a PlateDesign. For each plate it builds a design plate and computes demands at check points
 * against one shared CheckPointModel. It then runs the slab reinforcement design and re-checks the
 * chosen reinforcement with all checks enabled. Flexure, shear and minimum-steel results are
 * turned into plate checks. When design yields no reinforcement, the closest candidate, or else
 * the initial reinforcement from the slab parameters, is checked instead and the design carries a
 * failure record. The cancellation token reaches the parallel loop and each design step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    public class PlateDesigner
    {
        private readonly DesignInput mInput;
        private readonly CancellationToken mCheckCancel;

        /// <summary>
        /// The returned list has one entry per plate, in the same order as the model's plate list.
        /// </summary>
        internal static IReadOnlyList<PlateDesign> DesignAll(DesignInput input, CancellationToken checkCancel)
        {
            var designer = new PlateDesigner(input, checkCancel);
            return designer.DesignPlates();
        }

        private PlateDesigner(DesignInput input, CancellationToken checkCancel)
        {
            mInput = input;
            mCheckCancel = checkCancel;
        }

        private IReadOnlyList<PlateDesign> DesignPlates()
        {
            var model = new CheckPointModel(mInput.Model, mInput.Criteria, mInput.AnalysisResults);
            return DesignPlates(model);
        }

        private IReadOnlyList<PlateDesign> DesignPlates(CheckPointModel model)
        {
            var plates = mInput.Model.Plates;
            // Each parallel iteration writes only its own index of this array, so no locking is
            // needed.
            var result = new PlateDesign[plates.Count];
            var pOptions = new ParallelOptions
            {
                CancellationToken = mCheckCancel,
                MaxDegreeOfParallelism = Math.Max(Environment.ProcessorCount - 1, 1)
            };
            // Once the token is cancelled, Parallel.For stops starting iterations and throws
            // OperationCanceledException.
            Parallel.For(0, plates.Count, pOptions, i => result[i] = Design(plates[i], model));
            return result;
        }

        private PlateDesign Design(Plate plate, CheckPointModel model)
        {
            // Checked before each plate, so a cancelled run stops before starting more design
            // work.
            mCheckCancel.ThrowIfCancellationRequested();

            var thisPlate = MakePlate(plate);

            var demands = CheckPointCalculator.Calculate(thisPlate, model);

            var slabResult = DesignReinforcement(thisPlate, demands);
            // A null design result or a result without reinforcement takes the failure path below.
            if (slabResult?.Reinforcement != null)
            {
                var finalSlabCheck = CheckFinalConfiguration(thisPlate, demands, slabResult.Reinforcement);
                return BuildPlateDesign(finalSlabCheck, thisPlate, demands, slabResult.Reinforcement);
            }
            return HandleFailedDesign(thisPlate, demands, slabResult);
        }

        private SlabDesignResult DesignReinforcement(IXRARIX.Design.Plates.Model.DesignPlate plate, PlateDemandSet demands)
        {
            return ConcreteSlabDesign.DesignReinforcement(plate, GetSlabParameters(plate), demands, ReinfParams(plate).BarPatterns, mDummyProgress, mCheckCancel, true);
        }

        private ConcretePlateCheck CheckFinalConfiguration(IXRARIX.Design.Plates.Model.DesignPlate plate, PlateDemandSet demands, ISlabReinforcement reinforcement)
        {
            // The reinforcement and the check-all flag are layered onto freshly built parameters,
            // so every check runs against this exact configuration.
            var slabProcess = new ConcreteSlabCheckProcess(plate, GetSlabParameters(plate).WithReinforcement(reinforcement).WithCheckAll(true), demands, mCheckCancel);
            return slabProcess.CalculateUnityChecks() as ConcretePlateCheck;
        }


        private IXRARIX.Design.Plates.Model.DesignPlate MakePlate(Plate p)
        {
            return new IXRARIX.Design.Plates.Model.DesignPlate(
              p.ID,
              mInput.Model.Concrete,
              p.ToImmutable()
            );
        }

        /// <summary>
        /// Rebuilt from the criteria on each call. CustomRhoMin is passed for two consecutive
        /// arguments, and the initial reinforcement comes from the settings at the plate's
        /// centroid.
        /// </summary>
        private ConcreteSlabParameters GetSlabParameters(IXRARIX.Design.Plates.Model.DesignPlate plate)
        {
            var crit = mInput.Criteria.ConcreteCriteria;
            return new ConcreteSlabParameters(
                crit.CodeType,
                crit.UnitySuccessLimit,
                false,
                crit.HighSeismic,
                crit.UseSeismicOverstrength,
                crit.MinimumSteelOption,
                crit.CheckFlexuralAsMin,
                SpacingCheckOption.ONEWAYSLAB,
                false,
                crit.CustomRhoMin, crit.CustomRhoMin,
                crit.MinimumSteelPlacement,
                ReinfParams(plate).InitializeSlabReinforcement(crit.Fy),
                ImmutableVector.GlobalX,
                GetEnviroParams(ref crit),
                crit.NeglectSizeEffect);
        }

        /// <summary>
        /// The four minimum-steel values are passed in the order (positive, X), (positive, other
        /// direction), (negative, X), (negative, other direction). Each flexure check is paired
        /// with the minimum-steel check of the same moment sign and direction.
        /// </summary>
        private PlateDesign BuildPlateDesign(ConcretePlateCheck baseResult, IXRARIX.Design.Plates.Model.DesignPlate plate, PlateDemandSet demands,
          ISlabReinforcement reinf)
        {
            return new PlateDesign(
                Parent(plate),
                plate,
                reinf,
                GetAsMin(baseResult, true, true),
                GetAsMin(baseResult, true, false),
                GetAsMin(baseResult, false, true),
                GetAsMin(baseResult, false, false),
                baseResult.Checks.Select(c => c as ConcreteFlexureCheckResult)
                    .Where(c => c != null)
                    .Select(flexure => BuildFlexureCheck(flexure, GetAssociatedMinSteel(flexure, baseResult))),
                baseResult.Checks.Select(c => c as ConcreteShearCheckResult)
                    .Where(c => c != null)
                    .Select(shear => BuildShearCheck(shear)),
                demands,
                null,
                ReinfParams(plate).UseOneLayer);
        }

        private double GetAsMin(ConcretePlateCheck baseResult, bool isPositive, bool isX)
        {
            // A missing minimum-steel check yields 0 rather than null.
            return baseResult.MinSteelCheck(isPositive, isX)?.Unity.Demand ?? 0.0;
        }

        private static PlateShearCheck BuildShearCheck(ConcreteShearCheckResult shear)
        {
            // The "d" detail falls back to 0 when absent. A reference line is always appended to
            // the details, and the error text is appended only when Error is non-null.
            return new PlateShearCheck(shear.Point.Location.Point, shear.Point.Location.Index,
                shear.Point.Result.Parent.Name, shear.Point.Result.ResultCaseTag, shear.IsXDirection,
                shear.Unity.Demand, shear.Unity.Capacity, shear.Unity, shear.Unity.TryGetDetailValue("d").GetValueOrDefault(),
                shear.Unity.Details.Append(new TextDetail("Reference: " + shear.Unity.SpecReference))
                      .MapIf(shear.Unity.Error != null, dets => dets.Append(new TextDetail(shear.Unity.Error)))
            );
        }

        private static PlateFlexureCheck BuildFlexureCheck(ConcreteFlexureCheckResult flexure,
          MinimumSteelCheckResult minSteel)
        {
            Debugging.AssertObject(flexure, "flexure sent to PlateFlexureCheck");
            Debugging.AssertObject(flexure.Details, "flexure details sent to PlateFlexureCheck");
            Debugging.AssertObject(minSteel, "minSteel sent to PlateFlexureCheck");

            var det = flexure.Details;
            // When no required flexural area is reported, 1e10 is used in its place.
            var asFlex = det.AsFlexRequired ?? 1e10;
            var minAssoc = minSteel.Unity.Demand;

            return new PlateFlexureCheck(det.IsPositiveMoment, det.IsXDirection,
                flexure.Point.Location.Point, flexure.Point.Location.Index,
                flexure.Point.Result.Parent.Name, flexure.Point.Result.ResultCaseTag,
                flexure.Unity.Demand, flexure.Unity.Capacity, det.Phi, det.d, asFlex, minAssoc, det.AsProvided,
                Math.Max(flexure.Unity, minSteel.Unity),
                flexure.Unity.Details.Concat(minSteel.Unity.Details)
                    .Append(new TextDetail("Flexure: " + flexure.Unity.SpecReference))
                    .Append(new TextDetail("Min. Steel: " + minSteel.Unity.SpecReference)));
        }

        private static MinimumSteelCheckResult GetAssociatedMinSteel(ConcreteFlexureCheckResult flexure,
          ConcretePlateCheck baseResult)
        {
            return baseResult.MinSteelCheck(flexure.IsPositiveM, flexure.IsXDirection);
        }

        private IConcreteSlabSpec GetSpec()
        {
            return ConcreteCodes.GetSlabSpecification(mInput.Criteria.ConcreteCriteria.CodeType);
        }

        /// <summary>
        /// Environmental parameters are supplied only for ACI 350 codes; every other code gets
        /// null.
        /// </summary>
        private static EnvironmentalStructureParameters GetEnviroParams(ref ConcreteParameters crit)
        {
            if (!ConcreteCodes.IsACI350Spec(crit.CodeType))
                return null;
            return crit.EnviroParameters;
        }

        private PlateDesign HandleFailedDesign(IXRARIX.Design.Plates.Model.DesignPlate plate, PlateDemandSet demands, SlabDesignResult result)
        {
            // True only when the plate's reinforcement settings exist and use the Specify
            // approach. That flag shapes the printed log and the error record.
            var fromInput = ReinfParams(plate)?.Approach == DesignApproach.Specify;
            // Prefers the closest candidate from a design result. With no result, or no candidate,
            // it uses the initial reinforcement from the slab parameters.
            var slabReinf = result?.Closest() ?? GetSlabParameters(plate).Reinforcement;
            var finalSlabCheck = CheckFinalConfiguration(plate, demands, slabReinf);
            var req = result?.RepeatedError();
            var details = result?.PrintLog(fromInput);
            return BuildPlateDesign(finalSlabCheck, plate, demands, slabReinf)
              .WithFailure(new PlateDesignError(details, req, fromInput, slabReinf));
        }

        /// <summary>
        /// Reinforcement settings are looked up at the plate's centroid, so a plate takes the
        /// settings that apply at that point.
        /// </summary>
        private SlabReinforcement ReinfParams(IXRARIX.Design.Plates.Model.DesignPlate plate)
        {
            return mInput.Model.Reinforcement(((IPlate)plate).Centroid);
        }

        /// <summary>
        /// Returns the ID of the smallest non-hole area whose hit test at the plate centroid is
        /// AREA_HIT. For example, a centroid inside areas of gross area 100 and 25 gives the ID of
        /// the 25 one. It throws when no such area exists.
        /// </summary>
        public int Parent(IXRARIX.Design.Plates.Model.DesignPlate plate)
        {
            var pt = ((IPlate)plate).Centroid;
            var holeOrThickness = mInput.Model.Areas.Where(a => !a.IsHole && a.HitTest(pt) == ETAreaHit.AREA_HIT).ToArray();
            if (!holeOrThickness.Any())
                throw new IXRARIXException("huh?");
            return Enumerable.MinBy(holeOrThickness, a => a.GrossArea).ID;
        }

        private readonly Core.Utility.EventTaskProgress mDummyProgress = new Core.Utility.EventTaskProgress();

    }
}
