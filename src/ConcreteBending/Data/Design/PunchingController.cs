/*
 * Runs a punching-shear check for slabs. CheckPunching wraps each load point, line support and
 * point support as a Puncher and packs them, with beam outlines and per-plate depths, into a
 * PunchModel. It then hands the model to a Worker, along with the code criteria and only the
 * strength-combination results. The inherited controller drives the check and calls back into
 * GetPunchingLoads for each result case and punch boundary.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;
using IXRARIX.Core.Geometry;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Data.Load;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data;
using IXRARIX.ConcreteBending.Data.Structure.Model;

namespace IXRARIX.ConcreteBending.Data.Design
{
	internal class PunchingController
    {
        internal static IEnumerable<PunchingCheck> CheckPunching(DesignInput input, IReadOnlyList<PlateDesign> plateDesign, 
            CancellationToken cancel)
        {
            // Load points are the only punchers built with the flag set to true. Walls are located
            // at their midpoint and get no offset or reinforcement override, but they do get a
            // length-to-width aspect ratio.
            var linePunchers = input.Model.LoadPoints.Select(lPoint => new Puncher(lPoint.Name, lPoint.ID, lPoint, true, criticalSectionOffsetFromLoadPoint: GetPunchingOffset(lPoint),
                reinforcement: GetPunchingReinforcement(lPoint), outline: lPoint.OutlineWithOffset(0), aspectRatio: null)).ToList();
            var lineSupportPunchers = input.Model.LineSupports.Select(wall => new Puncher(wall.Name, wall.ID, wall.MidPoint(), false,
                null, null, wall.Outline(), wall.Length / wall.Width)).ToList();
            var pointSupportPunchers = input.Model.PointSupports.Select(pile => new Puncher(pile.Name, pile.ID, pile, false,
                criticalSectionOffsetFromLoadPoint: GetPunchingOffset(pile), GetPunchingReinforcement(pile), pile.OutlineWithOffset(0),
                aspectRatio: null)).ToList();

            var beams = input.Model.Beams.Select(x => x.Outline()).ToList();

            // Single() throws unless the boundary has exactly one constant-properties mesh area.
            // The two outline sets pair the beams with load-point outlines and with support
            // outlines respectively. Each plate gets two depths: one for bottom tension and one
            // for top tension.
            PunchModel model =
                new(
                    linePunchers.Concat(lineSupportPunchers).Concat(pointSupportPunchers),
                    input.Boundary.ConstantPropertiesMeshAreas.Single(),
                    beams.Concat(linePunchers.Select(x => x.Outline)),
                    beams.Concat(pointSupportPunchers.Select(x => x.Outline))
                        .Concat(lineSupportPunchers.Select(x => x.Outline)),
                    input.Model.Plates, input.Model.Plates.Select(p => p.Thickness), Enumerable.Range(0, input.Model.Plates.Count).Select(i => CalculateReinforcement(i, true)),
                    Enumerable.Range(0, input.Model.Plates.Count).Select(i => CalculateReinforcement(i, false)));
            PunchingCriteria punchCriteria = new PunchingCriteria(input.Criteria.ConcreteCriteria.CodeType, input.Criteria.ConcreteCriteria.HighSeismic, input.Criteria.ConcreteCriteria.NeglectSizeEffect,
                    input.Model.Concrete, input.Criteria.ConcreteCriteria.LineGroupAspectRatio, input.Criteria.ConcreteCriteria.MaxSubGroup);

            // Only results whose parent combination is a strength combination reach the worker.
            var results = input.AnalysisResults.Where(rc => rc.Parent.CombinationType == CombinationType.Strength);

            Worker worker = new(model, punchCriteria, results, input.Model, input.Criteria.ProjectType, cancel);
            return worker.Work();


            // An empty plateDesign list means no design results exist yet, so the model's minimum
            // depth at the plate centroid is used instead. A non-empty list is indexed by plate
            // index, so it must line up with input.Model.Plates. Note that the reinforcement
            // lookup receives the inverted flag.
            double CalculateReinforcement(int i, bool bottomTension)
            { 
                var plate = input.Model.Plates[i];
                var h = plate.Thickness;
                var rft = plateDesign.Any() ? plateDesign[i].Reinforcement : null;
                if (rft == null) //No results, design not yet performed
                    return input.Model.MinD(plate.Centroid, bottomTension);
                return rft.MinD(!bottomTension, h);
            }

            // Returns the override from the first design point whose Item equals d. It returns
            // null when no design point matches.
            double? GetPunchingOffset(BaseData d)
            {
                return input.DesignPoints.FirstOrDefault(p => p.Item == d)?.OverridePunchingOffset;
            }

            PunchingReinforcement GetPunchingReinforcement(BaseData d)
            {
                return input.DesignPoints.FirstOrDefault(p => p.Item == d)?.PunchingReinforcement;
            }
        }


        private class Worker : IXRARIX.Design.Plates.Concrete.SlabDesign.Punching.PunchingController<ResultCase>
        {
            private readonly IReadonlyModel mDataModel;
            private readonly ETProjectType mProjectType;
            public Worker(PunchModel m, PunchingCriteria c, IEnumerable<ResultCase> results, IReadonlyModel dataModel, 
                ETProjectType projType, CancellationToken cancel) : base(m, c, results, cancel)
            {
                mDataModel = dataModel;
                mProjectType = projType;
            }

            /// <summary>
            /// A line support contributes only the share of its force that lies inside the
            /// boundary. For example, a 4 m wall with 1 m inside and ForceZ 100 adds 25.
            /// </summary>
            protected override PunchingDemand GetPunchingLoads(ResultCase rc, IPolygon3D punchBoundary)
            {
                double del = rc.Parent.CasesAndFactors.Sum(x => CalcDeLocal(x.Key, x.Value));
                double pu = rc.PointSupportResults.Where(p => p != null && punchBoundary.IsPointContained(p.ModelObject, true)).Sum(r => r.ForceZ) +
                                    rc.LineSupportResults.Where(l => l != null).Sum(lr => punchBoundary.Intersect(lr.ModelObject).Sum(i => i.Length) / lr.ModelObject.Length * lr.ForceZ);
                var ext = 0d;
                // Self weight is added only for this project type, and only if the mesh area at
                // the boundary centroid includes self weight. For example, dead-load factors
                // summing to 1.2, Gamma 25, thickness 0.3 and area 2 give 1.2 × 25 × 0.3 × 2 = 18.
                if (mProjectType == ETProjectType.UseSelfWeight)
                {//Calculate self weight
                    var p = punchBoundary.Centroid;
                    var area = mDataModel.Boundary.AreaAt(p);
                    if (area is { Mesh.IncludeSelfWeight: true })
                    {
                        double h = Thickness(p);
                        ext = rc.Parent.CasesAndFactors.Where(c => c.Key.LoadSource == LoadSource.Dead_Loads).Sum(c => c.Value) * mDataModel.Concrete.Gamma
                            * h * punchBoundary.Area;
                    }
                }
                return new PunchingDemand(del, pu, 0, ext, DesignController.GetFCInfo(rc.Parent));


                // A null service case propagates null through the multiplication, and the ?? then
                // turns that into 0.
                double CalcDeLocal(ServiceCase serviceCase, double factor)
                {
                    return factor * serviceCase?.ResultantLoads.Sum(l => l.ResultantOverBoundary(punchBoundary)) ?? 0;
                }
            }
        }
    }
}
