/*
 * Runs punching-shear checks for a slab at one loaded area. The inner and outer checks turn a
 * critical-section polygon into inputs for the slab specification picked in the constructor, and
 * get back a CheckUnity. The inner check also classifies the section as interior, edge or corner
 * and finds the loaded area's aspect ratio. Geometry is measured against the model's mesh area:
 * sides lying on its outer boundary or on a hole edge are left out of the perimeter.
 * TwoWayShearSlab and TwoWayShearInput only carry values into the spec.
 */
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;

namespace IXRARIX.Design.Plates.Concrete
{
    public class PunchingCheckProcess
    {
        private readonly IConcreteSlabSpec mSpec;
        private readonly bool mHighSeismic;
        private readonly bool mNeglectSizeEffect;
        private readonly IXRARIX.Data.Materials.Concrete mConcrete;
        private readonly IXRARIX.Core.Mesher.MeshArea mModelBoundary;
        public PunchingCheckProcess(IXRARIX.Design.Members.Concrete.ConcreteCodes.Specification spec,
            bool highE, bool neglectSizeEffect,
            IXRARIX.Data.Materials.Concrete concrete,
            IXRARIX.Core.Mesher.MeshArea modelBoundary)
        {
            // The code enum is turned into a slab spec once here, so both checks use the same code
            // rules.
            mSpec = IXRARIX.Design.Members.Concrete.ConcreteCodes.GetSlabSpecification(spec);
            mHighSeismic = highE;
            mNeglectSizeEffect = neglectSizeEffect;
            mConcrete = concrete;
            mModelBoundary = modelBoundary;
        }
        public IXRARIX.Design.Results.CheckUnity Inner(double d, double t,
            IXRARIX.Core.Interfaces.IPolygon3D loaded,
            IXRARIX.Core.Interfaces.IPolygon3D perimeter,
            PunchingReinforcement reinf, double vu)
        {
            // Alpha runs before the zero-perimeter test below, so a perimeter that leaves the
            // model throws even when the check would have returned null.
            TwoWayShearInput input = new TwoWayShearInput(Alpha(perimeter),
                Perimeter(perimeter), Beta(loaded), reinf);
            TwoWayShearSlab given = new TwoWayShearSlab(mConcrete, t, d);
            // A perimeter that lies entirely on model or hole edges has zero length, so there is
            // no check and null is returned instead of a CheckUnity.
            if (DoubleUtility.IsZero(input.bo))
                return null;
            else
            {
                IXRARIX.Design.Results.SpecCapacity phiVn = 
                    mSpec.PhiVnPunchingInner(input, given, mHighSeismic, mNeglectSizeEffect, vu);
                // The demand vu is passed with a factor of 1.0 against the spec's factored
                // capacity.
                return new IXRARIX.Design.Results.CheckUnity(vu, 1.0, phiVn);
            }
        }

        /// <summary>
        /// Unlike Inner, this check has no location class or aspect ratio and uses only the
        /// effective perimeter length.
        /// </summary>
        public IXRARIX.Design.Results.CheckUnity Outer(double d, double t, 
            IXRARIX.Core.Interfaces.IPolygon3D perimeter, PunchingReinforcement reinf,
            double vu)
        {
            TwoWayShearSlab given = new TwoWayShearSlab(mConcrete, t, d);
            double perim = Perimeter(perimeter);
            if (DoubleUtility.IsZero(perim))
                return null;
            else
            {
                IXRARIX.Design.Results.SpecCapacity phiVn = 
                    mSpec.PhiVnPunchingOuter(reinf, given, perim,
                        mHighSeismic, mNeglectSizeEffect, vu);
                return new IXRARIX.Design.Results.CheckUnity(vu, 1.0, phiVn);
            }
        }
        private double Perimeter(IXRARIX.Core.Interfaces.IPolygon3D boundary)
        {
            // A side counts only if no boundary or hole edge contains both of its endpoints, so
            // for an edge column the side along the slab edge adds nothing.
            return boundary.Sides.Where(s => HangsOffModel(s)).Sum(s => s.Length);
        }

        /// <summary>
        /// Sides whose endpoints do not test as inside the area (AREA_HIT or CORRIDOR_HIT) are
        /// counted as model-edge sides, and parallel ones are kept only once. Zero such sides gives
        /// Interior, one gives Edge, and two or more gives Corner. Two opposite sides on a narrow
        /// strip count once and give Edge.
        /// </summary>
        private PunchingLocation Alpha(IXRARIX.Core.Interfaces.IPolygon3D boundary)
        {
            System.Collections.Generic.List<IXRARIX.Core.Interfaces.ILine3D> hangingOffSides =
                new System.Collections.Generic.List<IXRARIX.Core.Interfaces.ILine3D>();
            foreach (var side in boundary.Sides)
            {
                // Any corner outside the area or inside a hole stops the check with an exception,
                // before the side is classified.
                if (PointOffModelBoundary(side.StartPoint)
                    || PointOffModelBoundary(side.EndPoint))
                    throw new IXRARIX.Core.Utility.IXRARIXException("Punching perimeter is off the model's boundary.");

                if (!HangsOffModel(side.StartPoint) && !HangsOffModel(side.EndPoint))
                {
                    if (!hangingOffSides.Any(s => s.IsParallel(side)))
                        hangingOffSides.Add(side);
                }
            }

            if (hangingOffSides.Count == 0)
                return PunchingLocation.Interior;
            else if (hangingOffSides.Count == 1)
                return PunchingLocation.Edge;
            else
                return PunchingLocation.Corner;
        }

        public static double Beta(IXRARIX.Core.Interfaces.IPolygon3D loadedBoundary)
        {
            // For a rectangle this is simply long side over short side, so 600 by 300 gives 2.0.
            if (loadedBoundary.IsARectangle())
                return loadedBoundary.LongestSide / loadedBoundary.ShortestSide;

            var pts = loadedBoundary.CornerPoints;
            // The pairs are put in an array because they are used twice. With fewer than two
            // corner points the array is empty and Max throws InvalidOperationException.
            var pairs = Pairs(pts.Count).ToArray();
            double dmax = pairs.Max(p => Distance(p));
            // Every pair that ties for the longest distance is kept. The smallest width across
            // these pairs is used, which gives the largest ratio.
            var candidates = pairs.Where(p => Distance(p) >= dmax);

            double min = candidates.Min(pair =>
            {
                var i = pair.Item1; var j = pair.Item2;

                var d = new Line3D(pts[i], pts[j]);
                // Both limits start at zero, so if all other points lie on one side of the line,
                // the width is just the farthest offset on that side.
                double dumax = 0.0;
                double dumin = 0.0;
                for (int k = 0; k < pts.Count; k++)
                {
                    if (k != i && k != j)
                    {
                        var pk = pts[k];
                        // The Z part of this cross product, divided by the line length, gives each
                        // point's signed offset to one side of the longest line.
                        Vector3D s = new Vector3D(d.StartPoint, pk).Cross(d);
                        if (s.Z > dumax)
                            dumax = s.Z;
                        else if (s.Z < dumin)
                            dumin = s.Z;
                    }
                }
                // For the diamond (0,0), (2,1), (4,0), (2,-1), the longest line is (0,0) to (4,0).
                // The offsets are +1 and -1, so the width is 2 and Beta is 4/2 = 2.
                return (dumax - dumin) / d.Length;
            });

            return dmax/ min;

            System.Collections.Generic.IEnumerable<(int, int)> Pairs(int n)
            {
                // Yields each unordered pair once, with i < j, so 4 points give 6 pairs.
                for (int i = 0; i < n - 1; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        yield return (i, j);
                    }
                }
            }

            double Distance((int, int) pair)
            {
                return pts[pair.Item1].DistanceTo(pts[pair.Item2]);
            }
        }
        public static string ReinfText(PunchingReinforcement reinf)
        {
            // A null reinforcement is allowed and is shown as "None Provided".
            if (reinf != null)
                return IXRARIX.Data.Report.DisplayDetails.Display(reinf.Text());
            else return "None Provided";
        }
        private bool HangsOffModel(IXRARIX.Core.Interfaces.ILine3D l)
        {
            // The outer boundary and all holes are searched together, so a side lying on a hole
            // edge is also treated as not hanging off.
            return !MoreLinq.cons<IXRARIX.Core.Interfaces.IPolygon3D>(mModelBoundary.Boundary, mModelBoundary.Holes).SelectMany(h => h.Sides)
                .Any(edge => edge.IsOnSegment(l.StartPoint) && edge.IsOnSegment(l.EndPoint));
        }
        private bool HangsOffModel(IXRARIX.Core.Interfaces.IPoint3D point)
        {
            // A point counts as hanging off only if it is inside the area within
            // DoubleUtility.Tolerance and its hit test gives AREA_HIT or CORRIDOR_HIT.
            bool insideArea = mModelBoundary.IsPointInArea(point, false,
                DoubleUtility.Tolerance, out HitDetails hit);
            if (insideArea)
            {
                var test = mModelBoundary.HitTest(point);
                return test == ETAreaHit.AREA_HIT || test == ETAreaHit.CORRIDOR_HIT;
            }
            else
                return false;
        }
        private bool PointOffModelBoundary(IXRARIX.Core.Interfaces.IPoint3D point)
        {
            var test = mModelBoundary.HitTest(point);
            // A point inside a hole is treated the same as a point outside the whole area.
            return test == ETAreaHit.NO_HIT || test == ETAreaHit.HOLE_HIT;
        }
    }

    /// <summary>
    /// Holds the concrete, slab thickness and effective depth d that the spec needs for both
    /// punching checks.
    /// </summary>
    public class TwoWayShearSlab
    {
        private readonly IXRARIX.Data.Materials.Concrete mConcrete;
        private readonly double mSlabThickness;
        private readonly double m_d;

        public IXRARIX.Data.Materials.Concrete Concrete => mConcrete;
        public double SlabThickness => mSlabThickness;
        public double d => m_d;

        public TwoWayShearSlab(IXRARIX.Data.Materials.Concrete concrete, double tSlab, double _d)
        {
            this.mConcrete = concrete;
            this.mSlabThickness = tSlab;            
            this.m_d = _d;
        }
    }
    /// <summary>
    /// Holds the values that Inner computes, namely location class, effective perimeter bo and
    /// aspect ratio beta, together with the reinforcement for the spec's inner check.
    /// </summary>
    public class TwoWayShearInput
    {
        private readonly PunchingLocation innerClassification;
        private readonly double _bo;
        private readonly double _beta;
        private readonly PunchingReinforcement _reinforcement;

        public TwoWayShearInput(PunchingLocation loc, double _bo, double _beta,
            PunchingReinforcement reinf)
        {
            innerClassification = loc;
            this._bo = _bo;
            this._beta = _beta;
            _reinforcement = reinf;
        }
        public PunchingLocation InnerClassification => innerClassification;
        public double bo => _bo;
        public double beta => _beta;
        public PunchingReinforcement Reinforcement => _reinforcement;
    }
}
