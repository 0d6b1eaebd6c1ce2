/*
 * Builds the outline of the concrete slab from the project's areas and answers geometric queries
 * against it. UpdateBoundary must run before the queries. It binds the non-hole areas, with the
 * holes, into mesh areas, records whether any areas overlap, and derives the outside boundary
 * points and the areas of constant material and thickness. Hit tests, thickness, size and area
 * queries read that state and fall back to NO_HIT, null, false or 0 when no boundary exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Data;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using MoreLinq = IXRARIX.Core.Utility.MoreLinq;
using IXRARIX.Core.Mason;
using IXRARIX.Data.Materials;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    public class ModelBoundary : StructureObject
    {
        public enum OverlapThickness
        {
            UseSmallest,
            UseLargest,
            UseSum
        }

        /// <summary>
        /// Display text for each overlap rule, one entry per enum value.
        /// </summary>
        public static Dictionary<OverlapThickness, string> OverlapName = new Dictionary<OverlapThickness, string>()
        {
            {OverlapThickness.UseSmallest, "smallest"},
            {OverlapThickness.UseLargest, "largest"},
            {OverlapThickness.UseSum, "sum of"}
        };

        /// <summary>
        /// The bound mesh areas; starts as an empty list, so a boundary that was never updated has
        /// no mesh areas.
        /// </summary>
        private IEnumerable<MeshArea> mBoundary;
        private IEnumerable<MeshArea> mConstantMaterialAndThicknessBoundary;
        /// <summary>
        /// Corner points of the single outline around all areas; null means no boundary.
        /// </summary>
        private IEnumerable<IPoint3D> mOutsideBoundary;
        private IEnumerable<Area> mProjectAreas;
        private bool mHaveOverlaps;

        public ModelBoundary()
            : base("Concrete Boundary")
        {
            mBoundary = new List<MeshArea>();
        }

        /// <summary>
        /// Returns an empty list unless the last UpdateBoundary found overlaps; otherwise each
        /// overlapping pair appears twice, as (A, B) and as (B, A), and holes are skipped.
        /// </summary>
        public IEnumerable<Tuple<Area, Area>> OverlapPairs(IEnumerable<Area> areas)
        {
            var pairs = new List<Tuple<Area, Area>>();
            if (mHaveOverlaps)
            {
                foreach (Area s in areas.Where(a => !a.IsHole))
                {
                    foreach (Area s1 in areas.Where(a => a != s && !a.IsHole))
                    {
                        if (s1.OutsideBoundary.Overlaps(s.OutsideBoundary))
                        {
                            var pair = new Tuple<Area, Area>(s, s1);
                            pairs.Add(pair);
                        }
                    }
                }
            }
            return pairs;
        }

        /// <summary>
        /// When the list of areas is empty or binding fails, the outside boundary stays null, so
        /// HasABoundary reports false even though the mesh areas from an earlier call are kept.
        /// </summary>
        public void UpdateBoundary(int meshElementCount, IEnumerable<Area> areas, Concrete material)
        {
            mProjectAreas = areas;
            mHaveOverlaps = false;

            double grossArea = 0;
            mOutsideBoundary = null;

            if (areas.Count() > 0)
            {
                var shapes = new List<Tuple<IPolygon3D, int, string, double, IMeshMaterial>>();
                var noThickness = new List<Tuple<IPolygon3D, int, string, double, IMeshMaterial>>();
                var holes = new List<IPolygon3D>();
                var binder = new AreaBinder(false);
                var meshAreas = new List<MeshArea>();

                foreach (Area a in areas)
                {
                    if (!a.IsHole)
                    {
                        // Each solid area carries its own thickness and the given material; this
                        // is the binding used for meshing.
                        shapes.Add(new Tuple<IPolygon3D, int, string, double, IMeshMaterial>(a.OutsideBoundary, a.ID, a.Name, a.Mesh.Thickness, material));
                        // The same outlines with thickness 1.0 and default concrete, so a second
                        // binding can merge areas that differ only in their properties.
                        noThickness.Add(new Tuple<IPolygon3D, int, string, double, IMeshMaterial>(a.OutsideBoundary, a.ID, a.Name, 1.0, Concrete.Default));
                        grossArea += a.GrossArea;
                    }
                    else
                        holes.Add(a.OutsideBoundary);
                }

                // The overlap test compares every solid outline with every other one, so cost
                // grows with the square of the area count.
                if (shapes.Any(s => shapes.Any(s1 => s1 != s && s1.Item1.Overlaps(s.Item1))))
                    mHaveOverlaps = true;

                if (binder.Bind(shapes, holes, out meshAreas))
                {
                    // Target element size spreads the gross area over the requested element count
                    // with 50% slack; for example, 30 of area and 100 elements gives 30 / 100 ×
                    // 1.5 = 0.45 per element.
                    foreach (var m in meshAreas)
                        m.MeshElementMaximumArea = (grossArea / meshElementCount) * 1.5;

                    // Only the first mesh area's boundary is turned to counterclockwise order
                    // here; any other areas keep the order the binder gave them.
                    if (meshAreas[0].Boundary.HasClockwiseOrdering)
                        (meshAreas[0].Boundary as Polygon3D).ReverseCorners();

                    if (meshAreas.Count() > 1)
                    {
                        //
                        // The areas had different material or thicknesses so the full boundary is presenting the
                        // material and thickness from the first area.
                        // Check to see if all of the areas shapes together form a single boundary and then
                        // set the ConstantPropertiesBoundary to the binding and set the outside boundary for the
                        // whole boundary.
                        //
                        List<MeshArea> noThicknessMeshAreas = new List<MeshArea>();
                        var noThickness_binder = new AreaBinder(true);
                        if (noThickness_binder.Bind(noThickness, holes, out noThicknessMeshAreas) && noThicknessMeshAreas.Count() == 1)
                        {
                            if (noThicknessMeshAreas[0].Boundary.HasClockwiseOrdering)
                                (noThicknessMeshAreas[0].Boundary as Polygon3D).ReverseCorners();

                            // Only one merged area is accepted, so its corners form the whole
                            // outline.
                            mOutsideBoundary = noThicknessMeshAreas[0].Boundary.CornerPoints;
                        }
                        else
                        {
                            // The outside boundary was left null, so after this return the model
                            // reports no boundary and the hit and size queries fall back to their
                            // defaults.
                            mBoundary = new List<MeshArea>() { meshAreas[0] };
                            return; // Don't supply mConstantMaterialAndThicknessBoundary
                        }

                        mConstantMaterialAndThicknessBoundary = noThicknessMeshAreas;
                    }
                    else
                    {
                        // With a single bound area, it is both the outline and the only area of
                        // constant properties.
                        mOutsideBoundary = meshAreas[0].Boundary.CornerPoints;
                        mConstantMaterialAndThicknessBoundary = meshAreas;
                    }

                    mBoundary = meshAreas;
                }
            }
        }

        public IEnumerable<IPoint3D> OutsideBoundary
        {
            get { return mOutsideBoundary; }
        }

        public bool HasOverlaps
        {
            get { return mHaveOverlaps; }
        }

        /// <summary>
        /// True only when there is at least one mesh area and at least one outside-boundary point;
        /// every query below that checks this returns its default otherwise.
        /// </summary>
        public bool HasABoundary
        {
            get
            {
                return mBoundary != null && mBoundary.Count() > 0 &&
                        mOutsideBoundary != null && mOutsideBoundary.Count() > 0;
            }
        }

        public IEnumerable<MeshArea> MeshAreas
        {
            get { return mBoundary; }
        }

        public IEnumerable<MeshArea> ConstantPropertiesMeshAreas
        {
            get { return mConstantMaterialAndThicknessBoundary; }
        }

        /// <summary>
        /// Searches the raw project areas from the last UpdateBoundary rather than the mesh areas,
        /// returning the first solid area that reports AREA_HIT, or null.
        /// </summary>
        public Area AreaAt(IPoint3D pt)
        {
            foreach (Area a in mProjectAreas)
            {
                if (!a.IsHole && a.HitTest(pt) == ETAreaHit.AREA_HIT)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// The first mesh area that contains the point decides the result; a point inside one of
        /// its holes gives false, and because hole edges are tested as outside the hole, a point on
        /// a hole edge counts as concrete.
        /// </summary>
        public bool IsPointOnConcreteBoundary(IPoint3D pt, bool includeOnBoundary)
        {
            if (!HasABoundary) return false;

            foreach (var mbArea in mBoundary)
            {
                HitDetails hd;
                if (mbArea.IsPointInArea(pt, includeOnBoundary, DoubleUtility.Tolerance, out hd))
                {
                    if (mbArea.IsPointInHole(pt, false, DoubleUtility.Tolerance, out hd))
                        return false;
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches only the areas of constant properties, which are not set when the merged
        /// outline did not come out as one area, so null is returned then; points on an edge count
        /// as inside.
        /// </summary>
        public MeshArea BoundaryAt(IPoint3D pt)
        {
            if (!HasABoundary || mConstantMaterialAndThicknessBoundary == null) return null;

            foreach (MeshArea ma in mConstantMaterialAndThicknessBoundary)
            {
                HitDetails hd;
                if (ma.IsPointInArea(pt, true, DoubleUtility.Tolerance, out hd))
                    return ma;
            }
            return null;
        }

        /// <summary>
        /// Points on an outer edge are accepted, and the first mesh area that contains the point
        /// supplies the detailed hit result.
        /// </summary>
        public ETAreaHit HitTest(IPoint3D pt)
        {
            if (!HasABoundary) return ETAreaHit.NO_HIT;

            foreach (MeshArea ma in mBoundary)
            {
                HitDetails hd;
                if (ma.IsPointInArea(pt, true, DoubleUtility.Tolerance, out hd))
                    return ma.HitTest(pt);
            }
            return ETAreaHit.NO_HIT;
        }

        /// <summary>
        /// Like HitTest, but a point lying only on an outer edge is treated as outside and gives
        /// NO_HIT.
        /// </summary>
        public ETAreaHit InsideHitTest(IPoint3D pt)
        {
            if (!HasABoundary) return ETAreaHit.NO_HIT;

            foreach (MeshArea ma in mBoundary)
            {
                HitDetails hd;
                if (ma.IsPointInArea(pt, false, DoubleUtility.Tolerance, out hd))
                    return ma.HitTest(pt);
            }
            return ETAreaHit.NO_HIT;
        }

        /// <summary>
        /// A null result means the object is valid.
        /// </summary>
        public override string IsValid()
        {
            if (!HasABoundary)
                return "No boundary defined";

            return null;
        }

        /// <summary>
        /// Static hook that builds the graphics for a boundary; when it is unset, only the base
        /// visual is created.
        /// </summary>
        public static Action<ModelBoundary> GraphicsFactory;

        protected override void CreateVisual()
        {
            base.CreateVisual();
            if(GraphicsFactory != null)
            {
                GraphicsFactory(this);
            }
        }

        /// <summary>
        /// Largest thickness among the mesh areas; for example, areas 0.2 and 0.25 thick give 0.25.
        /// </summary>
        public double MaximumThickness
        {
            get
            {
                if (!HasABoundary) return 0;

                double max = Double.MinValue;
                foreach (var ma in mBoundary)
                {
                    max = Math.Max(max, ma.Thickness);
                }
                return max;
            }
        }

        /// <summary>
        /// Smallest thickness among the mesh areas, or 0 when there is no boundary.
        /// </summary>
        public double MinimumThickness
        {
            get
            {
                if (!HasABoundary) return 0;

                double min = Double.MaxValue;
                foreach (var ma in mBoundary)
                {
                    min = Math.Min(min, ma.Thickness);
                }
                return min;
            }
        }

        /// <summary>
        /// Sum of the mesh areas' net areas.
        /// </summary>
        public double NetArea
        {
            get
            {
                if (!HasABoundary) return 0;

                double netArea = 0;
                foreach (var ma in mBoundary)
                {
                    netArea += ma.NetArea;
                }
                return netArea;
            }
        }

        /// <summary>
        /// Extent in X of the outside boundary; corners with X running from 2 to 12 give a width of
        /// 10.
        /// </summary>
        public double OutsideWidth
        {
            get
            {
                if (!HasABoundary) return 0;

                double minX = Double.MaxValue;
                double maxX = Double.MinValue;
                foreach (var pt in mOutsideBoundary)
                {
                    minX = Math.Min(minX, pt.X);
                    maxX = Math.Max(maxX, pt.X);
                }
                return maxX - minX;
            }
        }

        /// <summary>
        /// Extent in Y of the outside boundary, found the same way as OutsideWidth.
        /// </summary>
        public double OutsideHeight
        {
            get
            {
                if (!HasABoundary) return 0;

                double minY = Double.MaxValue;
                double maxY = Double.MinValue;
                foreach (var pt in mOutsideBoundary)
                {
                    minY = Math.Min(minY, pt.Y);
                    maxY = Math.Max(maxY, pt.Y);
                }
                return maxY - minY;
            }
        }

        /// <summary>
        /// Does not check HasABoundary, so it sums whatever mesh areas are stored: 0 for the
        /// initial empty list, and for example 20 of net area at 0.25 thickness gives 5.
        /// </summary>
        public double ConcreteVolume
        {
            get
            {
                double volume = 0;
                foreach (var ma in mBoundary)
                {
                    volume += ma.NetArea * ma.Thickness;
                }
                return volume;
            }
        }
    }
}
