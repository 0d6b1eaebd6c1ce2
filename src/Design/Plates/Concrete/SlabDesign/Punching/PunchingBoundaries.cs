/*
 * Builds punching-shear critical perimeters around the model's punchers and gathers punchers whose
 * perimeters overlap into groups. A perimeter starts as the convex hull of a puncher's outline
 * corners and is grown by an offset. It is then clipped to the model's outside boundary, with
 * holes subtracted. CreateGroups merges overlapping perimeters separately for punchers above and
 * below the slab, then may expand each group into its sub-combinations. Clip and Skip check the
 * cancellation token, so long runs stop between geometry steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.TwoD;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
{
    /// <summary>
    /// Keeps no state beyond the model and token, so one instance can serve every call for that
    /// model.
    /// </summary>
    public class PunchingBoundaries
    {
        private readonly PunchModel mModel;
        private readonly System.Threading.CancellationToken mCancel;

        public PunchingBoundaries(PunchModel model, System.Threading.CancellationToken cancel)
        {
            mModel = model;
            mCancel = cancel;
        }

        /// <summary>
        /// Punchers refused by GroupMe for the given wall aspect ratio never enter a group;
        /// above-slab and below-slab groups are never mixed.
        /// </summary>
        public IReadOnlyList<PunchingShearGroup> CreateGroups(double? wallAspectRatio, int? subGroups)
        {
            // Create groups
            var punchers = mModel.Punchers.Where(p => p.GroupMe(wallAspectRatio)).ToList();
            return SetupGroups(punchers, false)
                .Concat(SetupGroups(punchers, true))
                .Map(groups => SubDivideGroups(groups, subGroups));
        }
        
        /// <summary>
        /// Each puncher starts as its own group, with a perimeter at the slab thickness found at
        /// its location; perimeters that fail Skip are dropped before merging.
        /// </summary>
        private List<PunchingShearGroup> SetupGroups(IEnumerable<Puncher> punchers, bool aboveSlab)
        {
            // Create the left over groups of overlapping punchers 
            ImmutableList<Group> groups =
                punchers.Where(p => p.AboveSlab == aboveSlab)
                    .Select(puncher => Group.Initial(puncher, Perimeter(puncher, mModel.Thickness(puncher.Location))))
                    .Where(g => !Skip(g.Boundary, aboveSlab))
                    .ToImmutableList();
            // Check returns the very same list instance when no pair merged, and ImmutableList
            // Add/Remove return new instances, so reference equality ends the loop; each merge
            // cuts the count by one, so it terminates.
            while (true)
            {
                ImmutableList<Group> result = Check();
                if (result == groups)
                {
                    break;
                }

                groups = result;
            }

            // Groups still holding one puncher are not punching groups and are discarded.
            return groups
                .Where(g => g.Punchers.Count > 1)
                .Select(g => new PunchingShearGroup(g.Punchers, null))
                .ToList();

            // Merges only the first overlapping pair found. For A touching B and B touching C, the
            // first pass gives [C, AB], the second gives [ABC] through the wider merged hull, and
            // the third changes nothing.
            ImmutableList<Group> Check()
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    Group g1 = groups[i];
                    for (int j = i + 1; j < groups.Count; j++)
                    {
                        Group g2 = groups[j];
                        if (PunchesForGroup(g1.Boundary, g2.Boundary))
                        {
                            var combined = g1.WithAdd(g2)
                                .WithClip(Clip);
                            // A merged boundary that Skip rejects leaves both groups apart, and
                            // the search moves on to later pairs.
                            if (!Skip(combined.Boundary, aboveSlab))
                            {
                                return groups.Add(combined)
                                    .Remove(g1)
                                    .Remove(g2);
                            }
                        }
                    }
                }

                return groups;
            }
        }

        private static bool PunchesForGroup(IPolygon3D boundary1, IPolygon3D boundary2)
            => Polygon3DClipper.Default.HaveIntersection(boundary1, boundary2);

        private List<PunchingShearGroup> SubDivideGroups(IEnumerable<PunchingShearGroup> groups, int? subGroups)
        {
            return groups.SelectMany(group =>
            {
                int count = group.Objects.Count;
                // With no limit, or more punchers than the limit, the group is kept whole;
                // otherwise each subset of two or more members becomes a group pointing back to
                // its parent. A full power set of 4 punchers has 16 subsets, 11 of them with two
                // or more members.
                if (subGroups is {} maxCount && count <= maxCount)
                {
                    return group.Objects.PowerSet()
                        .Where(combo => combo.Length > 1)
                        .CheckCancel(mCancel)
                        .Select(combo => new PunchingShearGroup(combo, group));
                }

                return group.SequenceOne();
            }).ToList();
        }

        public IPolygon3D LoadedArea(Puncher obj) => LoadedArea(obj.SequenceOne());

        /// <summary>
        /// Loaded area is the clipped convex hull of all outline corners, so gaps between punchers
        /// are filled in.
        /// </summary>
        public IPolygon3D LoadedArea(IEnumerable<Puncher> objects)
        {
            var hull = new Convex2DHull(0d);
            foreach (Puncher p in objects)
            {
                foreach (IPoint3D pt in p.Outline.CornerPoints)
                {
                    hull.AddPoint(pt.X, pt.Y);
                }
            }

            return Clip(hull.Hull);
        }

        public IPolygon3D ReinforcedBoundary(Puncher obj, Double d, ConcreteCodes.Specification spec)
        {
            IReadOnlyList<IPoint3D> sides = obj.Outline.CornerPoints;

            PunchingReinforcement reinf = obj.Reinforcement;

            // Without reinforcement there is no reinforced boundary.
            if (reinf == null) return null;

            double offset = Offset(obj, d);
            // A perimeter offset that already reaches the reinforcement's offset distance gives no
            // separate reinforced boundary.
            if (offset >= reinf.OffsetDistance) return null;

            // Under the CSA specification the outer perimeter lies on the reinforcement hull
            // itself, with no added offset.
            if (ConcreteCodes.IsCSASpec(spec)) offset = 0;

            // Two crossing strips form a cross over the column. For a column 400 wide with
            // OffsetDistance 300, the first strip spans 400 + 2 × 300 = 1000.
            var b1 = new Box3D(
                obj.Location,
                // horizontal: total width of reinforcing group (to the left and right of the column)
                sides.Max(p => p.X) - sides.Min(p => p.X) + 2 * reinf.OffsetDistance,
                // horizontal thickness of the reinforcing group
                reinf.XReinfGroupWidth,
                0);

            var b2 = new Box3D(
                obj.Location,
                // vertical thickness of the reinforcing group
                reinf.YReinfGroupWidth,
                // vertical: total length of reinforcing group (above and below the column)
                sides.Max(p => p.Y) - sides.Min(p => p.Y) + 2 * reinf.OffsetDistance,
                0);

            // Create a single polygon that contains the reinforcing contained in b1 and b2.
            var points = Boundary(b1)
                .Concat(Boundary(b2));

            var hull = new Convex2DHull(0d);
            foreach (IPoint3D pt in points) hull.AddPoint(pt.X, pt.Y);
            // TryGetHull can yield null, which is passed on as no boundary.
            Polygon3D polygon = hull.TryGetHull();
            if (polygon == null) return null;

            return Perimeter(polygon, offset);
        }

        public IPolygon3D Perimeter(Puncher p, Double d)
        {
            var loadedArea = LoadedArea(p.SequenceOne());
            // The default offset is half of d; with d = 200 it is 100, unless the puncher
            // overrides it.
            var offset = Offset(p, d);
            return Perimeter(loadedArea, offset);
        }

        /// <summary>
        /// Punchers whose own perimeter clips away to nothing add no points to the combined hull.
        /// </summary>
        public IPolygon3D Perimeter(IEnumerable<Puncher> punchers, Double d)
        {
            var hull = new Convex2DHull(0d);
            foreach (Puncher p in punchers)
            {
                var sm = Perimeter(p, d);
                if (sm == null) continue;
                foreach (IPoint3D pt in sm.CornerPoints) hull.AddPoint(pt.X, pt.Y);
            }

            return Clip(hull.Hull);
        }

        public IPolygon3D Perimeter(IPolygon3D loadedArea, Double dOffset)
        {
            var temp = loadedArea;
            // A zero offset only clips the loaded area.
            if (dOffset.IsZero() == false)
            {
                var plyOffset = new Polygon3D(dOffset, 15, Point3D.Origin);

                var hull = new Convex2DHull(0d);
                // Adds each corner of an offset polygon built at the origin from dOffset to each
                // loaded-area corner; the hull of these sums is the loaded area grown outward.
                foreach (IPoint3D pt in loadedArea.CornerPoints)
                    foreach (IPoint3D o in plyOffset.CornerPoints)
                        hull.AddPoint(pt.X + o.X, pt.Y + o.Y);

                temp = hull.Hull;
            }

            return Clip(temp);
        }

        /// <summary>
        /// Returns null when the boundary misses the outside boundary or lies wholly in holes. If
        /// holes split it, it keeps the piece containing the unclipped boundary's centroid, or null
        /// if none does.
        /// </summary>
        private IPolygon3D Clip(IPolygon3D boundary)
        {
            mCancel.ThrowIfCancellationRequested();

            if (Polygon3DClipper.Default.Intersect(mModel.OutsideBoundary, boundary, out var intersections) == false) 
                return null;

            var removed = Polygon3DClipper.Default.Subtract(intersections, mModel.Holes);
            if (removed == null || removed.Any() == false) return null;
            if (removed.Count == 1) return removed[0].Item1;
            return removed.Select(x => x.Item1)
                .FirstOrDefault(x => x.IsPointContained(boundary.Centroid));
        }

        public Boolean Skip(IPolygon3D bndy, Boolean groupAboveSlab)
        {
            mCancel.ThrowIfCancellationRequested();

            // Null boundaries, such as those Clip discarded, are always skipped.
            if (bndy == null) return true;

            // check barriers on the other side of the slab
            foreach (IPolygon3D poly in groupAboveSlab ? this.mModel.BarriersBelow : this.mModel.BarriersAbove)
                if (poly.Overlaps(bndy)) return true;

            // check outside boundary
            if (Utilities.Punches(this.mModel.OutsideBoundary, bndy) == false)
                return true;

            return false;
        }

        /// <summary>
        /// Offset is independent of slab position; d is supplied by the caller.
        /// </summary>
        public Double Offset(Puncher p, Double d)
        {
            return p.OffsetOverride ?? 0.5 * d;
        }

        /// <summary>
        /// Yields the box corners in turn around its rectangle in plan, using X width and the two
        /// extreme points.
        /// </summary>
        private static IEnumerable<IPoint3D> Boundary(IBox3D box)
        {
            yield return box.MaximumPoint;
            yield return box.MaximumPoint.WithAdd(-box.Width(), 0, 0);
            yield return box.MinimumPoint;
            yield return box.MinimumPoint.WithAdd(box.Width(), 0, 0);
        }

        /// <summary>
        /// Immutable; merging returns a new group, so the reference check in SetupGroups sees every
        /// change.
        /// </summary>
        private class Group
        {
            public ImmutableList<Puncher> Punchers { get; }

            public IPolygon3D Boundary { get; }

            public static Group Initial(Puncher puncher, IPolygon3D boundary)
                => new Group(ImmutableList<Puncher>.Empty.Add(puncher), boundary);

            private Group(ImmutableList<Puncher> punchers, IPolygon3D boundary)
            {
                Punchers = punchers;
                Boundary = boundary;
            }

            /// <summary>
            /// The merged boundary is the hull of both boundaries' corners; a null result is later
            /// skipped, so such a merge is never kept.
            /// </summary>
            public Group WithAdd(Group other)
            {
                var punchers = Punchers.AddRange(other.Punchers);
                var hull = new Convex2DHull(0d);
                if (Boundary != null)
                {
                    foreach (IPoint3D pt in Boundary.CornerPoints) hull.AddPoint(pt.X, pt.Y);
                }

                if (other.Boundary != null)
                {
                    foreach (IPoint3D pt in other.Boundary.CornerPoints) hull.AddPoint(pt.X, pt.Y);
                }

                return new Group(punchers, hull.TryGetHull());
            }

            /// <summary>
            /// A null boundary is returned unchanged, since there is nothing to clip.
            /// </summary>
            public Group WithClip(Func<IPolygon3D, IPolygon3D> clipper)
            {
                if (Boundary != null)
                {
                    return new Group(Punchers, clipper(Boundary));
                }

                return this;
            }
        }
    }
}
