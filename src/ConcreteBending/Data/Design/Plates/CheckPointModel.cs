/*
 * Builds, from a read-only structural model, the list of boundaries around load points, point
 * supports and members that plate check points are measured against, plus the non-null result
 * cases to check. Each boundary holds a flexure polygon and a shear polygon. SmartShearBoundary
 * returns the flexure polygon for a result case when the subclass reports tension at its support,
 * and the shear polygon otherwise. Hole and outside-boundary queries are passed straight to the
 * model.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    abstract class CheckPointBoundary
    {
        public IPolygon3D FlexureBoundary { get; }
        private readonly IPolygon3D mShearBoundary;

        protected CheckPointBoundary(IPolygon3D flexureBoundary, IPolygon3D shearBoundary)
        {
            FlexureBoundary = flexureBoundary;
            mShearBoundary = shearBoundary;
        }

        /// <summary>
        /// With a single polygon, both boundaries are the same, so SmartShearBoundary returns this
        /// polygon whatever the result case.
        /// </summary>
        protected CheckPointBoundary(IPolygon3D boundary) : this(boundary, boundary) { }

        public IPolygon3D SmartShearBoundary(ResultCase resultCase)
        {
            if(IsTensionAtSupport(resultCase))
                return FlexureBoundary;
            return mShearBoundary;
        }

        protected abstract bool IsTensionAtSupport(ResultCase resultCase);
    }

    partial class CheckPointLoadPoint : CheckPointBoundary
    {
        private readonly LoadPoint mLoadPoint;

        protected override bool IsTensionAtSupport(ResultCase resultCase)
        {
            // Returns Fz of the first node load in case c that belongs to this load point, or 0
            // when that case has none.
            double ForceZ(ServiceCase c)
            {
                var cLp = c.NodeLoads.FirstOrDefault(l => l.Element == mLoadPoint);
                return cLp?.Fz ?? 0.0;
            }

            // Each service case's Fz is weighted by its factor in the parent combination. For
            // example, factors 1.2 and 1.6 with Fz of -10 and 5 give -12 + 8 = -4, so the result
            // is false. A total of exactly zero counts as tension, and so does a load point with
            // no loads in any case.
            var total = resultCase.Parent.CasesAndFactors.Sum(c => c.Value * ForceZ(c.Key));
            return total >= 0.0;
        }
    }
    partial class CheckPointSupport : CheckPointBoundary
    {
        private readonly PointSupport mPile;

        protected override bool IsTensionAtSupport(ResultCase resultCase)
        {
            var foundPile = resultCase.PointSupportResults
                .FirstOrDefault(pr => pr.DataObject == mPile);
            // When no result exists for this support, the +1 default makes the answer false. A
            // reaction of exactly zero is also not tension.
            return (foundPile?.ForceZ ?? +1) < 0;
        }
    }
    partial class CheckPointMember : CheckPointBoundary
    {
        private static IPolygon3D CreateRectangle(ILine3D line, double thickness)
        {
            var pts = new List<IPoint3D>();
            BoundaryCreator.CreateRectangle(new Point3D(line.StartPoint), new Point3D(line.EndPoint), thickness, ref pts);
            return new Polygon3D(pts);
        }

        /// <summary>
        /// Always true, so SmartShearBoundary always gives members their flexure boundary.
        /// </summary>
        protected override bool IsTensionAtSupport(ResultCase resultCase)
        {
            return true;
        }
    }

    class CheckPointModel
    {
        public IReadOnlyList<CheckPointBoundary> Boundaries { get; }
        public IReadOnlyList<ResultCase> DesiredResultCases { get; }
        private readonly IReadonlyModel mModel;
        public Criteria Criteria { get; }
        public CheckPointModel(IReadonlyModel model, Criteria criteria, IEnumerable<ResultCase> analysisResults)
        {
            // Boundaries are ordered as load points, then point supports, then members, and are
            // kept as an immutable list.
            Boundaries = MakeLoadPoints(model, criteria)
                .Concat(MakePointSupport(model, criteria))
                .Concat(MakeBeamsAndWalls(model))
                .ToImmutableList();
            // Null entries among the analysis results are dropped here, so later code can walk
            // DesiredResultCases without null checks.
            DesiredResultCases = analysisResults.Where(r => r != null)
                .ToImmutableList();
            mModel = model;
            Criteria = criteria;
        }

        private IEnumerable<CheckPointBoundary> MakeLoadPoints(IReadonlyModel model, Criteria criteria)
        {
            return model.LoadPoints.Select(loadPoint => new CheckPointLoadPoint(loadPoint, model.MinD(loadPoint, true)));
        }

        private IEnumerable<CheckPointBoundary> MakePointSupport(IReadonlyModel model, Criteria criteria)
        {
            return model.PointSupports.Select(pointSupport => new CheckPointSupport(pointSupport, model.MinD(pointSupport, false)));
        }

        private static IEnumerable<CheckPointBoundary> MakeBeamsAndWalls(IReadonlyModel model)
        {
            return model.AllMembers.Select(member => new CheckPointMember(member));
        }

        public bool IsPointInOutsideBoundary(IPoint3D pt, bool includeSides)
        {
            return mModel.HasABoundaryAt(pt, includeSides);
        }

        public bool IsPointInHole(IPoint3D pt)
        {
            return mModel.InAHole(pt);
        }
    }
}
