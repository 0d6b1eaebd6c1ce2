/*
 * Builds one finite-element mesh for a set of 3D plate areas in two stages that share the point
 * and segment constraint lists. MeshIt first orders the areas. It then records point constraints
 * for model nodes and members, and segment constraints for members, plate-to-plate intersections
 * and overlapping sides; CreatePointConstraint and CreateSegmentConstraint merge near-duplicates.
 * Each area then gathers the constraints it owns, is meshed in local 2D by Mesher2D, and is merged
 * into the global mesh. An optional last pass splits elements along fully shared boundaries so
 * that hanging nodes are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using Point3DList = System.Collections.Generic.List<IXRARIX.Core.Geometry.Point3D>;
using PointInformationList = System.Collections.Generic.List<IXRARIX.Core.Geometry.PointInformation>;
using MeshAreaList = System.Collections.Generic.List<IXRARIX.Core.Mesher.MeshArea>;

namespace IXRARIX.Core.Mesher
{
    //<summary>
    // Mesh a 3D plate model.
    //</summary>
    public class Mesher3D
    {
        /// <summary>
        /// Segment constraints built during MeshIt. Collinear overlapping ones are merged in
        /// CreateSegmentConstraint, and each entry records which areas it belongs to, with that
        /// area's crossing data.
        /// </summary>
        private List<CommonSegment> mSegmentArray;
        /// <summary>
        /// Point constraints. CreatePointConstraint returns an existing entry within mNodeTolerance
        /// rather than adding a near-duplicate, so areas meeting at one spot share a single
        /// CommonPoint.
        /// </summary>
        private List<CommonPoint> mPointArray;
        /// <summary>
        /// Areas to mesh. MeshIt replaces the contents with sorted copies, and
        /// AddInteriorConstraintPoints later acts on those copies.
        /// </summary>
        private List<MeshArea> mMeshAreas;

        /// <summary>
        /// Each node that lies on an area's plane, and not outside it or in a hole, becomes a point
        /// constraint tied to every such area.
        /// </summary>
        private List<IPoint3D> mModelNodes;
        private List<IPoint3D> mModelPlatesNodes;
        /// <summary>
        /// Member lines. Each becomes a point constraint where it meets a plate from off its plane,
        /// or a segment constraint where it lies in the plate's plane.
        /// </summary>
        private List<ILine3D> mModelMembers;
        /// <summary>
        /// Sum of all area values and running sum of generated element areas; their ratio drives
        /// PercentComplete.
        /// </summary>
        private double mTotalPlateArea;
        private double mGeneratedPlateArea;
        /// <summary>
        /// Distance under which two points count as one. It is also passed squared to MergeInMesh
        /// and is the starting tolerance for boundary cleaning.
        /// </summary>
        private double mNodeTolerance;
        /// <summary>
        /// Chooses which global axes act as the screen normal and the in-plane axes in the area
        /// sort key.
        /// </summary>
        private Cartesian mVerticalDirection;
        /// <summary>
        /// Weight in the area sort key, and the extent passed to MeshArea.Intersect.
        /// </summary>
        private double mMaximumModelSize;
        /// <summary>
        /// Passed to Mesher2D and to CommonSegment.GetConstraints to request quadrilateral
        /// elements.
        /// </summary>
        private bool mUseQuads;
        /// <summary>
        /// When false, MeshIt returns right after merging the per-area meshes and skips the
        /// hanging-node repair.
        /// </summary>
        private bool mCleanBoundaries;
        /// <summary>
        /// Created in the constructor but replaceable through ProgressReporter, including with
        /// null; ShowProgress and the log step both test for null first.
        /// </summary>
        private EventTaskProgress mProgressReporter;
        /// <summary>
        /// Cleared at the start of each MeshIt call and given one message per area whose element
        /// area differs from the area's own by more than 1%.
        /// </summary>
        private List<string> mWarnings;

        //<summary>
        // Default constructor.
        //</summary>
        public Mesher3D(IEnumerable<MeshArea> theAreas, IEnumerable<IPoint3D> theNodes,
                        IEnumerable<IPoint3D> thePlatesNodes, IEnumerable<ILine3D> theMembers, double nodeTolerance, Cartesian verticalDirection, double maxModelSize, bool useQuads = false, bool cleanBoundaries = true)
        {
            mSegmentArray = new List<CommonSegment>();
            mPointArray = new List<CommonPoint>();
            mMeshAreas = new List<MeshArea>();
            mModelNodes = new List<IPoint3D>();
            mModelPlatesNodes = new List<IPoint3D>();
            mModelMembers = new List<ILine3D>();

            // The areas must not be empty. MeshIt still counts them itself and returns false with
            // a null mesh if there are none.
            Debugging.AssertCondition(theAreas.Count() > 0, "area count must be positive");
            mTotalPlateArea = 0.0;
            mGeneratedPlateArea = 0.0;
            // The contents are copied into new lists, so later changes to the caller's collections
            // do not alter them; the items are still the caller's objects until MeshIt copies each
            // area.
            mMeshAreas = new List<MeshArea>(theAreas);
            mModelNodes = new List<IPoint3D>(theNodes);
            mModelPlatesNodes = new List<IPoint3D>(thePlatesNodes);
            mModelMembers = new List<ILine3D>(theMembers);
            mNodeTolerance = nodeTolerance;
            mVerticalDirection = verticalDirection;
            mMaximumModelSize = maxModelSize;
            mUseQuads = useQuads;
            mCleanBoundaries = cleanBoundaries;
            // A reporter exists from the start, so progress can be sent before any other reporter
            // is assigned.
            mProgressReporter = new EventTaskProgress();
            mWarnings = new List<string>();
        }

        /// <summary>
        /// Runs the whole pipeline. Returns true with the merged mesh, or false with a null mesh
        /// when there are no areas, when any area fails in Mesher2D or yields no elements, or when
        /// boundary cleaning runs out of retries. checkStopFlag returns nothing, so MeshIt never
        /// branches on it; it is just invoked between steps, and a null one becomes a no-op.
        /// </summary>
        public bool MeshIt(Action checkStopFlag, out Mesh finalMesh)
        {
            ShowProgress("Meshing Areas", 0);
            // Warnings cover only the latest run, so earlier messages are dropped here.
            mWarnings.Clear();
            if (checkStopFlag == null) checkStopFlag = () => { };

            // get total area count and compute total plate area
            int total_count = AccumulateTotalMeshArea();
            checkStopFlag();
            // AccumulateTotalMeshArea, called just above, returns the number of areas and resets
            // both area totals, so PercentComplete restarts from zero; with no areas the else
            // branch returns false.
            if (total_count > 0)
            {
                // First, create constraints for all corners, nodes and members
                //
                // Start by doing the sides and nodes so they
                // are perfectly aligned if plates are adjacent.
                //
                finalMesh = new Mesh();
                // Constraints from an earlier call are dropped, so every run starts with empty
                // point and segment lists.
                mSegmentArray.Clear();
                mPointArray.Clear();
                checkStopFlag();

                // Sort plates according to their distance from the coordinate origin of the screen's flat plane
                MeshAreaList adjustedMeshAreas = new MeshAreaList();
                // Each area is copied before sorting, so the constraint points added later go to
                // these copies; mMeshAreas is then refilled in sorted order.
                foreach (MeshArea meshArea in mMeshAreas)
                {
                    MeshArea newArea = new MeshArea(meshArea);
                    adjustedMeshAreas.Add(newArea);
                }
                mMeshAreas.Clear();
                MeshAreaList sortedMeshAreas = new MeshAreaList();

                // Default frame for vertical Z: normal along global Z, screen y along global X,
                // screen x along global Y. The two branches below swap in the frames for vertical
                // X and vertical Y.
                Vector3D screen_normal = new Vector3D(Vector3D.GlobalZ);
                Vector3D screen_yaxis = new Vector3D(Vector3D.GlobalX);
                Vector3D screen_xaxis = new Vector3D(Vector3D.GlobalY);
                if (mVerticalDirection == Cartesian.X)
                {
                    screen_normal.MoveTo(1, 0, 0);
                    screen_yaxis.MoveTo(0, 1, 0);
                    screen_xaxis.MoveTo(0, 0, 1);

                }
                else if (mVerticalDirection == Cartesian.Y)
                {
                    screen_normal.MoveTo(0, 1, 0);
                    screen_yaxis.MoveTo(0, 0, 1);
                    screen_xaxis.MoveTo(1, 0, 0);
                }
                // With adjValue 100 and centroid components x 2, y 3, z 1, the key is 2 + 300 +
                // 10000 = 10302. The normal component therefore outweighs screen y, and screen y
                // outweighs screen x, as long as each component stays smaller than adjValue;
                // distFromScreen is sized for all areas, so both groups fit in it.
                double adjValue = mMaximumModelSize;
                // Sort by the value x + adj_value * y + adj_value^2 * z where x, y and z are the coordinates with respect to the screen
                // Smallest values go first.
                //

                // Calculate the distances of all areas from the (0,0,0) coordinate origin plane
                double[] distFromScreen = new double[adjustedMeshAreas.Count];

                // First take the areas whose normal is perpendicular to the screen normal
                int distanceIndex = -1;
                // Walks backwards so that RemoveAt does not shift entries still to be visited.
                // Keys and areas are appended in the same order, so index i of distFromScreen and
                // of sortedMeshAreas refers to the same area.
                for (int areaIndex = adjustedMeshAreas.Count - 1; areaIndex >= 0; areaIndex--)
                {
                    MeshArea area = adjustedMeshAreas[areaIndex];
                    if (area.Boundary.Normal.Dot(screen_normal).IsZero())
                    {
                        distanceIndex++;
                        // Vector From The Coordinate Center to the Area Centroid
                        Vector3D CentroidPositionVector = new Vector3D(area.Centroid(), Point3D.Origin);

                        distFromScreen[distanceIndex] = CentroidPositionVector.Dot(new Vector3D(screen_xaxis)) + adjValue * (CentroidPositionVector.Dot(new Vector3D(screen_yaxis))) + adjValue * adjValue * (CentroidPositionVector.Dot(new Vector3D(screen_normal)));
                        sortedMeshAreas.Add(area);
                        adjustedMeshAreas.RemoveAt(areaIndex);
                    }
                }
                // Selection sort. Each pass takes the smallest remaining key, appends its area to
                // mMeshAreas, and shifts later keys left by one so the key array stays aligned
                // with sortedMeshAreas. Ties keep the earlier entry because the test is strict;
                // keys 5, 2, 2 give the order second, third, first.
                while (sortedMeshAreas.Count > 0)
                {
                    double smallest = distFromScreen[0];
                    int index = 0;
                    for (int i = 1; i < sortedMeshAreas.Count; i++)        // note new array is smaller
                    {
                        if (distFromScreen[i] < smallest)
                        {
                            smallest = distFromScreen[i];
                            index = i;
                        }
                    }

                    // add the entry from the array with the smallest element to the mesh areas
                    mMeshAreas.Add(sortedMeshAreas[index]);

                    // and remove it from the list.
                    for (int i = index; i < sortedMeshAreas.Count - 1; i++)        // note old array is the same size
                        distFromScreen[i] = distFromScreen[i + 1];

                    sortedMeshAreas.RemoveAt(index);
                }
                Debugging.AssertCondition(sortedMeshAreas.Count == 0, "candidate mesh area count must be zero");

                // Then sort the remaining areas the same way
                distanceIndex = -1;
                // The remaining, non-perpendicular areas get keys in list order, starting again at
                // index 0 and overwriting the first group's keys.
                foreach (MeshArea area in adjustedMeshAreas)
                {
                    distanceIndex++;

                    Point3D c = area.Centroid();
                    IPoint3D origin = Point3D.Origin;
                    if (c.DistanceTo(origin) > DoubleUtility.Tolerance)
                    {
                        Vector3D centroidToOrigin = new Vector3D(c, origin);
                        distFromScreen[distanceIndex] = centroidToOrigin.Dot(new Vector3D(screen_xaxis)) + adjValue * (centroidToOrigin.Dot(new Vector3D(screen_yaxis))) + adjValue * adjValue * (centroidToOrigin.Dot(new Vector3D(screen_normal)));
                    }
                    sortedMeshAreas.Add(area);
                }

                adjustedMeshAreas.Clear();

                // Same selection sort as above. This group is appended after the perpendicular
                // areas, so mMeshAreas holds the perpendicular areas first and each group is
                // ordered by key.
                while (sortedMeshAreas.Count > 0)
                {
                    double smallest = distFromScreen[0];
                    int index = 0;
                    for (int i = 1; i < sortedMeshAreas.Count; i++)        // note new array is smaller
                    {
                        if (distFromScreen[i] < smallest)
                        {
                            smallest = distFromScreen[i];
                            index = i;
                        }
                    }

                    // add the entry from the array with the smallest element to the mesh areas
                    mMeshAreas.Add(sortedMeshAreas[index]);

                    // and remove it from the list.
                    for (int i = index; i < sortedMeshAreas.Count - 1; i++)        // note old array is the same size
                        distFromScreen[i] = distFromScreen[i + 1];

                    sortedMeshAreas.RemoveAt(index);
                }

                Debugging.AssertCondition(sortedMeshAreas.Count == 0, "candidate mesh area count must be zero");

                // now mMeshAreas contains sorted mesh areas

                Debugging.AssertCondition(adjustedMeshAreas.Count == 0, "mesh area count must be zero");

                // CheckLocation with mustBeInArea true lists every area that returns any hit other
                // than off the plane, outside, or inside a hole. Only when there is at least one
                // such area is a point constraint made, and it is tied to each of those areas with
                // that area's hit kind.
                foreach (IPoint3D node in mModelNodes)
                {
                    if (node != null)
                    {
                        List<PointConstraintInformation> constraintInfo = new List<PointConstraintInformation>();
                        int count = CheckLocation(node, constraintInfo, true);
                        if (count > 0)
                        {
                            CommonPoint commonPoint = CreatePointConstraint(node);
                            for (int j = 0; j < constraintInfo.Count; j++)
                            {
                                commonPoint.AddArea(constraintInfo[j].pArea, constraintInfo[j].hit);
                            }
                        }
                    }
                }
                checkStopFlag();
                // Plate nodes go through the same test. A node close to one already handled reuses
                // that CommonPoint, and AddArea is called on it again for each area found.
                foreach (IPoint3D node in mModelPlatesNodes)
                {
                    if (node != null)
                    {
                        List<PointConstraintInformation> constraintInfo = new List<PointConstraintInformation>();
                        int count = CheckLocation(node, constraintInfo, true);
                        if (count > 0)
                        {
                            CommonPoint commonPoint = CreatePointConstraint(node);
                            for (int j = 0; j < constraintInfo.Count; j++)
                            {
                                commonPoint.AddArea(constraintInfo[j].pArea, constraintInfo[j].hit);
                            }
                        }
                    }
                }
                checkStopFlag();
                // Each member is tested against each area in sorted order; the stop action runs
                // for every member-area pair because this double loop can be long.
                foreach (ILine3D line in mModelMembers)
                {
                    if (line != null)
                    {
                        for (int i = 0; i < mMeshAreas.Count; i++)
                        {
                            checkStopFlag();
                            MeshArea plate = mMeshAreas[i];
                            int startIndex = 0;
                            // The out index names the hole that a hole hit refers to; it is used
                            // below to tell whether both ends fall in the same hole.
                            ETAdvancedAreaHit startHit = plate.AdvancedHitTest(line.StartPoint,out startIndex);
                            int endIndex = 0;
                            ETAdvancedAreaHit endHit = plate.AdvancedHitTest(line.EndPoint, out endIndex);
                            // At least one end is off the plate's plane, so the member can touch
                            // the plate only at a point. That point is the start if it lies on the
                            // plate, else the end, else, when both ends are off the plane, the
                            // member's crossing with the plate plane. When one end is off the
                            // plane and the other is outside or in a hole, nothing is added.
                            if (startHit == ETAdvancedAreaHit.NOT_ON_PLANE || endHit == ETAdvancedAreaHit.NOT_ON_PLANE)
                            {
                                if (startHit != ETAdvancedAreaHit.NOT_ON_PLANE && startHit != ETAdvancedAreaHit.OUTSIDE_AREA && startHit != ETAdvancedAreaHit.INSIDE_HOLE_HIT)
                                {
                                    CommonPoint commonPoint = CreatePointConstraint(new Point3D(line.StartPoint));
                                    commonPoint.AddArea(plate, startHit);
                                }
                                else if (endHit != ETAdvancedAreaHit.NOT_ON_PLANE && endHit != ETAdvancedAreaHit.OUTSIDE_AREA && endHit != ETAdvancedAreaHit.INSIDE_HOLE_HIT)
                                {
                                    CommonPoint commonPoint = CreatePointConstraint(new Point3D(line.EndPoint));
                                    commonPoint.AddArea(plate, endHit);
                                }
                                else if (startHit == ETAdvancedAreaHit.NOT_ON_PLANE && endHit == ETAdvancedAreaHit.NOT_ON_PLANE)
                                {
                                    // The crossing is kept only if its hit is not off the plane,
                                    // outside, or in a hole, and if it lies within the member's
                                    // own length, so a plane hit beyond the member's ends adds
                                    // nothing.
                                    Point3D crossPoint = plate.Boundary.SegmentIntersection(line, true, true);
                                    if (crossPoint != null)
                                    {
                                        Point3D crossPoint3D = new Point3D(crossPoint);
                                        ETAdvancedAreaHit hit = plate.AdvancedHitTest(crossPoint3D);
                                        if (hit != ETAdvancedAreaHit.NOT_ON_PLANE && hit != ETAdvancedAreaHit.OUTSIDE_AREA && hit != ETAdvancedAreaHit.INSIDE_HOLE_HIT)
                                        {
                                            if (line.IsOnSegment(crossPoint3D))
                                            {
                                                CommonPoint commonPoint = CreatePointConstraint(crossPoint3D);
                                                commonPoint.AddArea(plate, hit);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // If the segment is completely included in a hole then we don't add it to the Constraint Segments list.

                                if(startHit == ETAdvancedAreaHit.INSIDE_HOLE_HIT && endHit == ETAdvancedAreaHit.INSIDE_HOLE_HIT && startIndex == endIndex)
                                {
                                    // Both ends share hole index startIndex. When
                                    // GetAllBoundaryCrossings finds no crossing, the member never
                                    // leaves that hole and this area is skipped; when there are
                                    // crossings, the code falls through to the general handling
                                    // below.
                                    IPolygon3D hole = plate.Hole(startIndex);
                                    if(hole != null)
                                    {
                                        List<double> holeCrossings = hole.GetAllBoundaryCrossings(line, true);
                                        if(holeCrossings.Count == 0)        // this must be the case
                                        {
                                            continue;                       // do not add this segment as it's completely on the a hold boundary and won't cross any edges
                                        }
                                    }
                                }

                                PointInformationList isectionData = new PointInformationList();
                                // count is the number of crossing records that
                                // AdvancedCrossingData writes into isectionData; these records
                                // become the segment's data for this area.
                                int count = plate.AdvancedCrossingData(line, isectionData);

                                // With no crossings and both ends on corners, the member can run
                                // along a side, or lie across or outside the area between corners.
                                // The midpoint test tells these apart, and only a midpoint on the
                                // boundary keeps the member.
                                if (count == 0 && startHit == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT && endHit == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT)
                                {
                                    // check whether line is totally contained in the area or whether it's total outside of the area.
                                    Point3D testPoint = line.MidPoint();
                                    if (plate.AdvancedHitTest(testPoint) != ETAdvancedAreaHit.ON_BOUNDARY_HIT)
                                    {
                                        continue;
                                    }

                                    // line must be along plate boundary
                                    double length = line.Length;
                                    double assumedLength = AssumedElementDimension();
                                    // Length over element size is rounded to the nearest whole
                                    // count, at least 1, and count minus 1 evenly spaced interior
                                    // points are added as boundary hits. Length 10 and size 3 give
                                    // (int)(3.33 + 0.5) = 3, so points at ratios 1/3 and 2/3;
                                    // length 1 gives 0, which is raised to 1 and adds no point.
                                    int element_count = (int)((length / assumedLength) + 0.5);
                                    if (element_count < 1) element_count = 1;
                                    double increment = 1.0 / element_count;
                                    //First and last faces are at the each end so they are not included here
                                    double ratio = 0.0;
                                    for (int seg = 1; seg < element_count; ++seg)
                                    {
                                        ratio += increment;
                                        PointInformation info = new PointInformation();
                                        info.holeIndex = 0;
                                        info.point = line.PointAtRatio(ratio);
                                        info.ratio = ratio;
                                        info.status = ETAdvancedAreaHit.ON_BOUNDARY_HIT;
                                        isectionData.Add(info);
                                    }
                                }
                                else if (count <= 0)        // if line is completely inside a hole we don't need to close it
                                {
                                    continue;
                                }
                                // Reached with crossing data or with the side subdivision points.
                                // The segment may merge into an existing collinear constraint,
                                // which then records this area with these points.
                                CommonSegment commonSegment = CreateSegmentConstraint(line);
                                commonSegment.AddArea(plate, isectionData);
                            }
                        }
                    }
                }

                // Each unordered pair of areas is checked once. Where their planes meet, the
                // intersection line becomes a segment constraint on each area it actually crosses,
                // so both areas get constraints along the junction.
                for (int p1_index = 0; p1_index < mMeshAreas.Count - 1; p1_index++)
                {
                    checkStopFlag();
                    MeshArea p1 = mMeshAreas[p1_index];
                    for (int p2_index = p1_index + 1; p2_index < mMeshAreas.Count; p2_index++)
                    {
                        MeshArea p2 = mMeshAreas[p2_index];
                        if (p1 != null && p2 != null)
                        {
                            Line3D isect_line;
                            // The model size is passed to Intersect, and isect_line is used only
                            // when Intersect returns true.
                            if (p1.Intersect(p2, mMaximumModelSize, out isect_line))
                            {
                                // see if intersection line piereces p1
                                PointInformationList data = new PointInformationList();

                                if (p1.AdvancedCrossingData(isect_line, data) > 0)
                                {
                                    CommonSegment commonSegment = CreateSegmentConstraint(isect_line);
                                    commonSegment.AddArea(p1, data);
                                }

                                // see if intersection line pierces p2
                                data.Clear();
                                // The list is reused after Clear. CreateSegmentConstraint is
                                // called again with the same line, so p2's data goes through the
                                // same collinear merging as p1's.
                                if (p2.AdvancedCrossingData(isect_line, data) > 0)
                                {
                                    CommonSegment commonSegment = CreateSegmentConstraint(isect_line);
                                    commonSegment.AddArea(p2, data);
                                }
                            }

                            // additional check to see if two plates are tangent to each other but not at common vertices
                            TestAlignedBoundaries(p1, p2);
                        }
                    }
                }
                // create point constraints along segment constraints
                CreateSegmentConstraintPoints(finalMesh.Nodes); // an empty collection of nodes is fine

                // second mesh all plates using this accumulated constraint information
                foreach (MeshArea plate in mMeshAreas)
                {
                    // Each area is now meshed separately from the constraints gathered above; a
                    // single failing area ends the whole run.
                    checkStopFlag();
                    if (plate != null)
                    {
                        // Collects every constraint location that belongs to this area and lies on
                        // its material, its outer boundary, or a hole boundary with a valid hole
                        // index. Points outside, off the plane, or inside a hole are dropped.
                        List<IPoint3D> platePointList = new List<IPoint3D>();
                        foreach (CommonPoint commonPoint in mPointArray)
                        {
                            if (commonPoint != null)
                            {
                                // first check points that belong to this plate
                                for (int j = 0; j < commonPoint.Areas(); ++j)
                                {
                                    MeshArea owner = commonPoint.Area(j);
                                    if (owner == plate)
                                    {
                                        int holeIndex = -1;
                                        // The hit is recomputed here instead of being taken from
                                        // when the point was made; the out hole index is needed
                                        // for the hole-boundary case below.
                                        ETAdvancedAreaHit hit = owner.AdvancedHitTest(commonPoint.Point(), out holeIndex);
                                        if (CompoundPolygon<SubMeshArea, ISubMeshArea>.AdvancedHitIsInsideOverSolidMaterial(hit))
                                        {
                                            platePointList.Add(commonPoint.Point());
                                        }
                                        else if (hit == ETAdvancedAreaHit.ON_BOUNDARY_HIT)
                                        {
                                            platePointList.Add(commonPoint.Point());
                                        }
                                        else if (hit == ETAdvancedAreaHit.ON_HOLE_BOUNDARY_HIT)
                                        {
                                            // A hole-boundary point is kept only when its hole
                                            // index is within the area's hole count and that hole
                                            // exists; a negative index skips counting the holes.
                                            int holeCount = holeIndex < 0 ? 0 : owner.Holes.Count();
                                            if (holeIndex >= 0 && holeCount > holeIndex && owner.Hole(holeIndex) != null)
                                            {
                                                platePointList.Add(commonPoint.Point());
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        List<CommonSegment> plateSegments = new List<CommonSegment>();
                        foreach (CommonSegment commonSegment in mSegmentArray)
                        {
                            if (commonSegment != null)
                            {
                                for (int i = 0; i < commonSegment.AreaCount; ++i)
                                {
                                    MeshArea owner = commonSegment.Area(i);
                                    if (owner == plate)
                                    {
                                        plateSegments.Add(commonSegment);        // save in common array of segments on this plate
                                        List<IPoint3D> points = new List<IPoint3D>();
                                        List<ETAdvancedAreaHit> hits = new List<ETAdvancedAreaHit>();
                                        // GetConstraints fills the parallel lists points and hits
                                        // for this area and returns how many entries it filled;
                                        // hits[j] classifies points[j] against this area.
                                        int constraintCount = commonSegment.GetConstraints(plate, mUseQuads, points, hits);
                                        for (int j = 0; j < constraintCount; j++)
                                        {
                                            IPoint3D bpoint = points[j];
                                            if (bpoint != null)
                                            {
                                                ETAdvancedAreaHit hit = hits[j];
                                                if (CompoundPolygon<SubMeshArea, ISubMeshArea>.AdvancedHitIsInsideOverSolidMaterial(hit))
                                                {
                                                    platePointList.Add(bpoint);
                                                }
                                                else if (hit == ETAdvancedAreaHit.ON_BOUNDARY_HIT)
                                                {
                                                    platePointList.Add(bpoint);
                                                }
                                                else if (hit == ETAdvancedAreaHit.ON_HOLE_BOUNDARY_HIT)
                                                {
                                                    int holeIndex = -1;
                                                    // The hits from GetConstraints carry no hole index,
                                                    // so the point is hit-tested again only to learn its
                                                    // hole; the returned hit is not used.
                                                    owner.AdvancedHitTest(bpoint, out holeIndex);
                                                    int holeCount = holeIndex < 0 ? 0 : owner.Holes.Count();
                                                    if (holeIndex >= 0 && holeCount > holeIndex && owner.Hole(holeIndex) != null)
                                                    {
                                                        platePointList.Add(bpoint);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The gathered points, which may contain repeats, are given to the area
                        // before LocalClone, and the clone is what Mesher2D meshes.
                        plate.AddInteriorConstraintPoints(platePointList);
                        MeshArea adjusted = plate.LocalClone();
                        Mesh ele_array = null;
                        // mesh this plate in its local 2D coordinates
                        checkStopFlag();
                        bool ok = false;
                        try
                        {
                            // Any exception from Mesher2D, including one raised by checkStopFlag
                            // while it runs, is caught and treated as a failed mesh for this area.
                            ok = Mesher2D.MeshArea(adjusted, mUseQuads, mNodeTolerance, checkStopFlag, out ele_array);
                        }
                        catch(Exception)
                        {
                            ok = false;
                            ele_array = null;
                        }
                        checkStopFlag();
                        // A result counts only when Mesher2D reports success, returns a mesh, and
                        // that mesh has elements; otherwise the else branch drops the whole
                        // result.
                        if (ok && ele_array != null && ele_array.Elements.Count() > 0)
                        {
                            // Elements come back in the area's local frame and are moved onto its
                            // plane before merging. MergeInMesh receives the squared tolerance and
                            // then the tolerance, for example 0.000001 and 0.001 for a tolerance
                            // of 0.001.
                            ele_array.TransformToGlobal(plate.Boundary.Plane);
                            finalMesh.MergeInMesh(ele_array, mNodeTolerance * mNodeTolerance, mNodeTolerance, checkStopFlag);

                            double generatedArea = 0.0;
                            foreach (MeshElement ele in ele_array.Elements)
                            {
                                // generatedArea feeds this area's own check, while
                                // mGeneratedPlateArea feeds PercentComplete, so progress is
                                // reported after every element.
                                generatedArea += ele.Area;
                                mGeneratedPlateArea += ele.Area;
                                ShowProgress(false);
                            }

                            // check to see if the mesh area is pretty close to the polygon area; this is neccessary in case a hole is too
                            // close to the boundary or another hole so the mesher mesher misses it.
                            double error = Math.Abs(generatedArea - plate.area()) /  plate.area();
                            // Relative area error: an area of 10 with elements totalling 9.85
                            // gives 0.015, which is above 0.01, and the warning shows 1.50%.
                            if (error > 0.01)
                            {
                                // this can happen if holes are close to the boundary such that the mesher backs into a hole and it's triggered to look for
                                // the hole boundaries in ... it can get stuck and when it gets around the trouble areas it might be the case that some
                                // plate area is missed.
                                // Seems to mostly be with holes.
                                string warning = string.Format("Generated elements have a total area different from {0:s}'s area by {1:f}%.  This can happen when holes are close to sides or other holes and can be solved by: a) moving the holes, b) using more elements by changing the 'Auto. Mesh Count' in the project manager or c) changing to triangular elements.", plate.Name, error * 100.0);
                                // The warning is stored and meshing continues; only the failures
                                // handled elsewhere stop the run.
                                mWarnings.Add(warning);
                            }

                            if (mProgressReporter != null && ele_array != null)
                            {
                                // Messages are assigned in turn: the area name, the element and
                                // node counts, then the largest and smallest element areas in the
                                // small area unit. areaList cannot be empty here because the
                                // enclosing test requires at least one element.
                                mProgressReporter.LogMessage = string.Format("Finished meshing area {0}.", plate.Name);
                                mProgressReporter.LogMessage = string.Format("{0} elements and {1} nodes where created", ele_array.ElementCount, ele_array.NodeCount);
                                List<double> areaList = ele_array.Elements.Select(e => e.Area).ToList();
                                string maxArea = Unit.show(ETUnit.AREA_SMALL_UNIT, areaList.Max(), ETUnitFormat.NICE_UNIT, 2, ETShowUnit.SHOW_UNIT);
                                mProgressReporter.LogMessage = string.Format("Maximum element area = {0}", maxArea);
                                string minArea = Unit.show(ETUnit.AREA_SMALL_UNIT, areaList.Min(), ETUnitFormat.NICE_UNIT, 2, ETShowUnit.SHOW_UNIT);
                                mProgressReporter.LogMessage = string.Format("Minimum element area = {0}", minArea);
                            }

                        }
                        else
                        {
                            // One failed area fails the whole call, and the areas already merged
                            // are discarded with the null mesh.
                            finalMesh = null;
                            return false;
                        }
                    }
                }
                // Without boundary cleaning, the merged mesh is already the result.
                if (mCleanBoundaries == false) return true;

                //Start cleaning the common boundaries---------------------
                //-----------------------
                double tolerance = mNodeTolerance;
                int tryCount = 0;
                ShowProgress("Cleaning common boundaries", 0);
                int cbCounter = 0;
                // Every ordered pair of distinct areas is visited, so each shared boundary is
                // handled twice, with the roles swapped.
                foreach (MeshArea area1 in mMeshAreas)
                {
                    // cbCounter counts the areas visited, so the reported fraction runs from 0 up
                    // to (n-1)/n.
                    ShowProgress("Cleaning common boundaries", (double) (cbCounter ++  )/ mMeshAreas.Count);
                    checkStopFlag();
                    if (area1 != null)
                    {
                        foreach (MeshArea area2 in mMeshAreas)
                        {
                            checkStopFlag();
                            if (area1 != area2 && area2 != null)
                            {
                                Line3D line = new Line3D();
                                // Only pairs whose boundaries completely touch are cleaned. line
                                // receives the shared edge, and the two index outputs are not used
                                // here.
                                if (area1.BoundariesCompletelyTouch(area2, ref line, out int index1, out int index2))
                                {
                                    bool redo = true;
                                    int redoCount = 0;
                                    // Each pass splits at most one element and then rescans,
                                    // because splitting changes element indices. The loop ends
                                    // when a full scan changes nothing.
                                    while (redo == true)
                                    {
                                        checkStopFlag();
                                        redoCount++;
                                        // After 100 passes on one pair, the tolerance is halved
                                        // and the while loop for this pair is left through break;
                                        // once tryCount reaches 10, the call returns false
                                        // instead.
                                        if (redoCount > 100)
                                        {
                                            tryCount++;
                                            if (tryCount < 10)
                                            {
                                                tolerance = tolerance / 2.0;
                                                redo = true;
                                                break;
                                            }
                                            else
                                            {
                                                finalMesh = null;
                                                return false;
                                            }
                                        }
                                        redo = false;

                                        // Scans from the end. element is the candidate whose node
                                        // may hang on the other area's edge; first is its own area
                                        // and second is the other, matched by OwnerID.
                                        for (int elementIndex = finalMesh.ElementCount - 1; elementIndex >= 0; elementIndex--)
                                        {
                                            checkStopFlag();
                                            MeshElement element = finalMesh.Element(elementIndex);
                                            MeshArea first = null, second = null;

                                            if (element != null && element.OwnerID == area1.OwnerID)
                                            {
                                                first = area1;
                                                second = area2;

                                            }
                                            else if (element != null && element.OwnerID == area2.OwnerID)
                                            {
                                                first = area2;
                                                second = area1;
                                            }

                                            if (first != null && second != null)
                                            {
                                                for (int nodeIndex = 0; nodeIndex < element.NodeCount; nodeIndex++)
                                                {
                                                    Point3D elementNode = new Point3D(element.Node(nodeIndex));
                                                    // Only nodes strictly inside the shared line
                                                    // qualify; its two end points are never treated as
                                                    // hanging nodes.
                                                    if (line.IsOnSegment(elementNode) && line.StartPoint.DistanceTo(elementNode) > 0 && line.EndPoint.DistanceTo(elementNode) > 0)
                                                    {
                                                        // Searches the other area's elements for an edge,
                                                        // from node n to the next node and wrapping to 0,
                                                        // that lies wholly on the shared line.
                                                        for (int secondIndex = finalMesh.ElementCount - 1; secondIndex >= 0; secondIndex--)
                                                        {
                                                            if (secondIndex == elementIndex) continue;

                                                            MeshElement element2 = finalMesh.Element(secondIndex);
                                                            if (element2 != null && element2.OwnerID == second.OwnerID)
                                                            {
                                                                for (int n = 0; n < element2.NodeCount; n++)
                                                                {
                                                                    Point3D NodeOfTheSecond = new Point3D(element2.Node(n));
                                                                    if (line.IsOnSegment(NodeOfTheSecond))
                                                                    {
                                                                        int nextIndex = n + 1;
                                                                        if (nextIndex >= element2.NodeCount) nextIndex = 0;
                                                                        Point3D NodeOfTheSecondNext = new Point3D(element2.Node(nextIndex));
                                                                        if (line.IsOnSegment(NodeOfTheSecondNext))
                                                                        {
                                                                            Line3D smallLine = new Line3D(NodeOfTheSecond, NodeOfTheSecondNext);
                                                                            // The node must lie on that edge and be farther than
                                                                            // tolerance from both of its ends. It is then a
                                                                            // hanging node that the neighbouring element does
                                                                            // not contain.
                                                                            if (smallLine.IsOnSegment(elementNode, false) && smallLine.StartPoint.DistanceTo(elementNode) > tolerance && smallLine.EndPoint.DistanceTo(elementNode) > tolerance)
                                                                            {
                                                                                // The neighbour is replaced by a fan of triangles
                                                                                // from the hanging node H, keeping its owner and
                                                                                // mark. A quad A,B,C,D with H on edge AB becomes
                                                                                // H,B,C; H,C,D; H,D,A. A triangle A,B,C becomes
                                                                                // H,B,C and H,C,A. All node indices are read before
                                                                                // RemoveElementAt.
                                                                                bool secondHasFourNodes = element2.NodeCount == 4;
                                                                                int previousNodeIndex = element2.Node(n).Index;
                                                                                int nextNodeIndex = element2.Node(nextIndex).Index;
                                                                                int anohterIndex = nextIndex + 1;

                                                                                if (anohterIndex >= element2.NodeCount) anohterIndex = 0;
                                                                                int anotherNodeIndex = element2.Node(anohterIndex).Index;

                                                                                int currentNodeIndex = element.Node(nodeIndex).Index;

                                                                                if (secondHasFourNodes)
                                                                                {
                                                                                    int another2Index = anohterIndex + 1;
                                                                                    if (another2Index >= element2.NodeCount) another2Index = 0;
                                                                                    int another2NodeIndex = element2.Node(another2Index).Index;

                                                                                    finalMesh.RemoveElementAt(secondIndex);
                                                                                    finalMesh.AddTriangle(element2.OwnerID, element2.Mark, currentNodeIndex, nextNodeIndex, anotherNodeIndex);
                                                                                    finalMesh.AddTriangle(element2.OwnerID, element2.Mark, currentNodeIndex, anotherNodeIndex, another2NodeIndex);
                                                                                    finalMesh.AddTriangle(element2.OwnerID, element2.Mark, currentNodeIndex, another2NodeIndex, previousNodeIndex);
                                                                                    redo = true;
                                                                                    break;

                                                                                }
                                                                                else
                                                                                {
                                                                                    finalMesh.RemoveElementAt(secondIndex);
                                                                                    finalMesh.AddTriangle(element2.OwnerID, element2.Mark, currentNodeIndex, nextNodeIndex, anotherNodeIndex);
                                                                                    finalMesh.AddTriangle(element2.OwnerID, element2.Mark, currentNodeIndex, anotherNodeIndex, previousNodeIndex);

                                                                                    redo = true;
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                // These break checks at every loop level carry a
                                                                // split out to the while loop, which then starts a
                                                                // fresh pass.
                                                                if (redo == true)
                                                                    break;
                                                            }
                                                        }
                                                        if (redo == true)
                                                            break;
                                                    }
                                                }
                                                if (redo == true)
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached after every pair is cleaned, or after a pair ran out of passes while
                // retries remained.
                return true;
            }
            else
            {
                finalMesh = null;
                return false;
            }
        }

        /// <summary>
        /// Edge length estimate from the smallest MeshElementMaximumArea among all areas, as
        /// sqrt(0.5 * area); a smallest maximum area of 8 gives sqrt(4) = 2. Min throws if
        /// mMeshAreas is empty.
        /// </summary>
        private double AssumedElementDimension()
        {
            double smallerArea = mMeshAreas.Min(e => e.MeshElementMaximumArea);
            return Math.Sqrt(0.5 * smallerArea);
        }

        /// <summary>
        /// Can be replaced or set to null; with null, ShowProgress reports nothing.
        /// </summary>
        public EventTaskProgress ProgressReporter
        {
            get { return mProgressReporter; }
            set { mProgressReporter = value; }
        }

        /// <summary>
        /// The mesh-quality warnings of the last MeshIt run.
        /// </summary>
        public IEnumerable<string> Warnings
        {
            get { return mWarnings; }
        }

        /// <summary>
        /// Reports the running fraction while the run is not finished and below 100 percent, and
        /// otherwise a completion message at 1.0. Because PercentComplete rounds up, 99.91 percent
        /// already counts as complete.
        /// </summary>
        private void ShowProgress(bool bFinished)
        {
            if (bFinished == false && PercentComplete != 100)
            {
                ShowProgress("Meshing In Progress", PercentComplete / 100.0);
            }
            else
            {
                ShowProgress("Meshing Complete", 1.0);
            }
        }
        /// <summary>
        /// percent is a fraction from 0 to 1 here, since the callers pass PercentComplete / 100.0,
        /// explicit fractions, or 1.0.
        /// </summary>
        private void ShowProgress(string msg, double percent)
        {
            if (mProgressReporter != null)
            {
                mProgressReporter.ReportProgress(msg, percent);
            }
        }

        //<summary>
        // The percent of the wall mesh that is complete so far.
        //</summary>
        //<value>the percent complete.</value>
        private int PercentComplete
        {
            // Generated area over total area as a percent, clamped to 0 to 100 and rounded up; a
            // total below 0.00001 gives 0 and so avoids dividing by it. For example, 3.21 of 10
            // gives 32.1, which is reported as 33.
            get
            {
                if (mTotalPlateArea < 0.00001) return 0;
                double percent = 100.0 * mGeneratedPlateArea / mTotalPlateArea;
                if (percent < 0.0) percent = 0.0;
                if (percent > 100.0) percent = 100.0;
                return (int)Math.Ceiling(percent);
            }
        }

        /// <summary>
        /// Compares every side of area1's outer boundary with every side of area2's. For each
        /// overlapping pair, area1 is constrained along area2's side and area2 along area1's side.
        /// </summary>
        private void TestAlignedBoundaries(MeshArea area1, MeshArea area2)
        {
            // see if boundaries lie along the same line.  Insert constraints if tangency is found
            foreach (ILine3D boundary1 in area1.Boundary.Sides)
            {
                foreach (ILine3D boundary2 in area2.Boundary.Sides)
                {
                    if (boundary1.IsOverlapping(boundary2))
                    {
                        InsertConstraintForBoundaryTangency(area1, area2, boundary2);
                        InsertConstraintForBoundaryTangency(area2, area1, boundary1);
                    }
                }
            }
        }

        // return accumulated total plate area
        private int AccumulateTotalMeshArea()
        {
            // Resets both area totals, then sums area() over all areas; the value returned is the
            // area count, not the summed area.
            int count = 0;
            mGeneratedPlateArea = 0.0;
            mTotalPlateArea = 0.0;
            foreach (MeshArea area in mMeshAreas)
            {
                count++;
                mTotalPlateArea += area.area();
            }
            return count;
        }

        //<summary>
        // Determines the number of plates enclosing the location
        // and the integration point info.
        //</summary>
        //<param name="c"> the point of interest.</param>
        //<param name="results">the point constraint information.</param>
        //<param name="mustBeInArea">the flag whether the location must be in the area.</param>
        //<returns>the number of areas that encloses the point.</returns>
        private int CheckLocation(IPoint3D c, List<PointConstraintInformation> results, bool mustBeInArea)
        {
            // Results are appended, not cleared, and the return is the list's total length, so
            // callers pass a fresh list to get the count found now. Off-plane areas are always
            // skipped; with mustBeInArea true, outside and in-hole hits are skipped as well.
            foreach (MeshArea area in mMeshAreas)
            {
                if (area != null)
                {
                    ETAdvancedAreaHit hit = area.AdvancedHitTest(c);
                    if (hit != ETAdvancedAreaHit.NOT_ON_PLANE)
                    {
                        if (mustBeInArea == false || (hit != ETAdvancedAreaHit.INSIDE_HOLE_HIT && hit != ETAdvancedAreaHit.OUTSIDE_AREA))
                        {
                            PointConstraintInformation pci;
                            pci.hit = hit;
                            pci.pArea = area;
                            results.Add(pci);
                        }
                    }
                }
            }
            return results.Count;
        }

        //<summary>
        // This function creates a segment constraint.
        // Collinear segments are combined as this is very important
        // to prevent overlapping elements.
        //</summary>
        //<param name="_line">the line of the constraint.</param>
        //<returns>the created constraints.</returns>
        private CommonSegment CreateSegmentConstraint(ILine3D _line)
        {
            // A line of length 0 or less gets no constraint: after the assertion the method
            // returns null.
            Debugging.AssertCondition(_line.Length > 0.0, "line length must be positive");
            if (_line.Length <= 0.0) return null;

            // Looks for the first stored constraint that is parallel, on the same infinite line,
            // and overlapping or touching this line. That constraint is extended or given extra
            // points and returned instead of a new one being stored.
            foreach (CommonSegment constraint in mSegmentArray)
            {
                if (constraint != null)
                {
                    ILine3D baseLine = constraint.Line;
                    if (baseLine.IsParallel(_line))
                    {
                        Line3D line = new Line3D(_line);
                        // make the new starting point the start of line with respect to the direction of the base line
                        Vector3D v1 = new Vector3D(line.StartPoint, line.EndPoint);
                        Vector3D v2 = new Vector3D(baseLine.StartPoint, baseLine.EndPoint);
                        // The line is reversed when it points against the base line, so its start
                        // ratio is never above its end ratio.
                        if (v1.Dot(v2) < 0.0)
                        {
                            Point3D p = new Point3D(line.StartPoint);
                            line = new Line3D(new Point3D(line.EndPoint), p);
                        }

                        if (baseLine.IsOnInfiniteLine(line.StartPoint))
                        {
                            // Ratios along the base line are 0 at its start and 1 at its end.
                            // Because start is at most end, the two tests below hold exactly when
                            // start..end meets 0..1. Start 0.5 and end 1.5 add an interior point
                            // at 0.5 and move the end out; start -0.2 and end 0.4 move the start
                            // back and add a point at 0.4; ratios of exactly 0 or 1 change
                            // nothing.
                            double start = baseLine.RatioFromStart(line.StartPoint, true);
                            double end = baseLine.RatioFromStart(line.EndPoint, true);
                            if (start >= 0 || end >= 0)
                            {
                                if (start <= 1 || end <= 1)
                                {
                                    if (start < 0)
                                        constraint.SetStartPoint(line.StartPoint);
                                    else if (start > 0 && start < 1)
                                        constraint.AddPoint(line.StartPoint);

                                    if (end > 1 && end > 0)
                                        constraint.SetEndPoint(line.EndPoint);
                                    else if (end > 0 && end < 1)
                                        constraint.AddPoint(line.EndPoint);

                                    return constraint;
                                }
                            }
                        }
                    }
                }
            }

            // No overlapping collinear constraint exists, so a new one is stored from the line's
            // own end points.
            CommonSegment newConstraint = new CommonSegment(_line.StartPoint, _line.EndPoint);
            mSegmentArray.Add(newConstraint);
            return newConstraint;
        }

        //<summary>
        // Create a point constraint.
        //</summary>
        //<param name="point">the point we want to create a point constraint on.</param>
        //<returns>the new point constraint.</returns>
        private CommonPoint CreatePointConstraint(IPoint3D point)
        {
            // Linear search for the first stored point within mNodeTolerance of this one.
            // Returning it merges near-duplicates from nodes, members and crossings into one
            // constraint.
            foreach (CommonPoint commonPoint in mPointArray)
            {
                if (commonPoint != null && commonPoint.Point().IsClose(point, mNodeTolerance))
                {
                    return commonPoint;
                }
            }

            CommonPoint newCommonPoint = new CommonPoint(point);
            mPointArray.Add(newCommonPoint);
            return newCommonPoint;
        }

        //<summary>
        // This function divides each segment constraint
        // into sufficiently small regions.
        //</summary>
        private void CreateSegmentConstraintPoints(IEnumerable<IPoint3D> existingNodes)
        {
            // The spacing for each segment is the smaller of AssumedElementDimension and
            // MaximumHeuristic over the segment's areas. If any of those areas sets
            // SegmentConstraintSpacing, the smallest set value replaces it, even when larger.
            // Dimension 2, heuristic 1E20 and settings 0.5 and 3 give 0.5; with no settings, 2.
            foreach (CommonSegment constraint in mSegmentArray)
            {
                double minArea = AssumedElementDimension();
                double allMinArea = MaximumHeuristic(constraint.Areas);
                double actualMinLength = Math.Min(minArea, allMinArea);
                var sizes = constraint.Areas.Select(a => a.Options).Where(o => o.SegmentConstraintSpacing.HasValue).ToList();
                if (sizes.Any())
                    actualMinLength = sizes.Min(o => o.SegmentConstraintSpacing.Value);
                constraint.CreateConstraintPoints(actualMinLength, existingNodes);
            }
        }

        //<summary>
        // Computes the maximum minimum size of the areas in the segment
        // constraint.  This is needed in case a corner is on a plate
        //</summary>
        //<param name="areas">the areas of the segment constraint.</param>
        //<returns>the maximum size.</returns>
        internal static double MaximumHeuristic(IEnumerable<MeshArea> areas)
        {
            // Gathers the side lengths of all given areas' outer boundaries. The shortest is
            // returned only if it is at least 1% of the average; otherwise, or when there are no
            // sides, 1E20 is returned so that the caller's Math.Min keeps the other value. Sides
            // 10, 10, 10, 1 average 7.75 and return 1; sides 10, 10, 10, 0.05 give 0.05, below
            // about 0.075, so 1E20.
            double[] allSides = areas.SelectMany(area => area.Boundary.Sides.Select(side => side.Length)).ToArray();
            bool any = allSides.Any();
            if (any)
            {
                double minimum = allSides.Min();
                if (minimum >= allSides.Average() / 100)
                    return minimum;
            }
            return 1E20;  // do nothing as we should have enough info to properly size the maximum area
        }

        private void InsertConstraintForBoundaryTangency(MeshArea a1, MeshArea a2, ILine3D line)
        {
            // Both end points of line are hit-tested against a1 only; the hole index output is
            // overwritten and not used.
            ETAdvancedAreaHit hit1, hit2;
            int hitIndex;
            hit1 = a1.AdvancedHitTest(line.StartPoint, out hitIndex);
            hit2 = a1.AdvancedHitTest(line.EndPoint, out hitIndex);
            PointInformationList pInformationList = new PointInformationList();
            // a1 gets the constraint only when line crosses it, neither end is off a1's plane, and
            // at least one end is on a1's boundary or a corner. a2's data is then added without
            // checking a2's own crossing count.
            if (a1.AdvancedCrossingData(line, pInformationList) > 0 &&
                (CheckOneOfTheseTwoIsOnNodalBasedEdge(hit1, hit2)))
            {
                CommonSegment commonSegment = CreateSegmentConstraint(line);
                commonSegment.AddArea(a1, pInformationList);

                pInformationList.Clear();
                // The list is reused after Clear. CreateSegmentConstraint is called again with the
                // same line, so a2's data goes through the same collinear merging as a1's.
                a2.AdvancedCrossingData(line, pInformationList);
                commonSegment = CreateSegmentConstraint(line);
                commonSegment.AddArea(a2, pInformationList);
            }
        }

        /// <summary>
        /// Applied by InsertConstraintForBoundaryTangency to the hits of a side's two end points
        /// against the first area.
        /// </summary>
        internal static bool CheckOneOfTheseTwoIsOnNodalBasedEdge(ETAdvancedAreaHit hit1, ETAdvancedAreaHit hit2)
        {
            // Neither hit may be NOT_ON_PLANE, and at least one must be ON_BOUNDARY_HIT or
            // BOUNDARY_CORNER_HIT.
            return (hit1 != ETAdvancedAreaHit.NOT_ON_PLANE && hit2 != ETAdvancedAreaHit.NOT_ON_PLANE) && CheckOneOfTheseTwoIsOnBoundary(hit1, hit2);
        }

        internal static bool CheckOneOfTheseTwoIsOnBoundary(ETAdvancedAreaHit hit1, ETAdvancedAreaHit hit2)
        {
            // OUTSIDE_AREA with BOUNDARY_CORNER_HIT gives true; two OUTSIDE_AREA hits give false.
            return hit1 == ETAdvancedAreaHit.ON_BOUNDARY_HIT || hit1 == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT || hit2 == ETAdvancedAreaHit.ON_BOUNDARY_HIT || hit2 == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT;
        }
    }
}
