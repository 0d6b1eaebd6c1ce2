/*
 * Builds the flexure and shear check points for one plate across every desired result case. For
 * each case, the plate's corner nodes are classified against each boundary's flexure polygon and
 * its case-specific shear polygon. Flexure checks are then placed at nodes outside support, and
 * shear checks at nodes outside critical shear. Unless every node lies outside critical shear, the
 * plate's edges and diagonals are intersected with the boundaries touching the plate, and the
 * resulting points are pruned and checked as well. All checks gather in two lists owned by a
 * per-call Calculator and are handed to the returned PlateDemandSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Units;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    internal class CheckPointCalculator
    {
        /// <summary>
        /// Radius of the probe circle used to test whether a point shared by several boundary edges
        /// has any open field around it.
        /// </summary>
        private const double tolerance = 0.01;

        /// <summary>
        /// Ordered from strongest to weakest. A node found WithinSupport by any boundary keeps that
        /// status for the rest of the classification pass.
        /// </summary>
        private enum Classification
        { 
            WithinSupport,
            WithinCriticalShear,
            OutsideCriticalShear
        }

        internal static PlateDemandSet Calculate(IXRARIX.Design.Plates.Model.DesignPlate plate, CheckPointModel model)
        {
            // A fresh Calculator is made per call, so its accumulated check-point lists are never
            // shared between plates or calls.
            Calculator co = new Calculator(plate, model);
            return co.Run();
        }

        private class Calculator
        {
            private readonly IXRARIX.Design.Plates.Model.DesignPlate mPlate;
            private readonly CheckPointModel mModel;
            private readonly List<CheckPoint> mFlexurePoints;
            private readonly List<CheckPoint> mShearPoints;

            internal Calculator(IXRARIX.Design.Plates.Model.DesignPlate plate, CheckPointModel model)
            {
                mPlate = plate;
                mModel = model;
                mFlexurePoints = new List<CheckPoint>();
                mShearPoints = new List<CheckPoint>();
            }

            internal PlateDemandSet Run()
            {
                mFlexurePoints.Clear();
                mShearPoints.Clear();
                // One status per corner node, reused across result cases and reset to
                // OutsideCriticalShear at the start of each classification.
                Classification[] nodeStatus = new Classification[mPlate.NodeCount()];

                // Collects the flexure and shear polygons that actually touch a node in the
                // current result case; cleared and refilled by each classification.
                var bflexure = new List<IPolygon3D>();
                var bshear = new List<IPolygon3D>();

                foreach (var rc in mModel.DesiredResultCases)
                {
                    // Classification is redone for every result case because each boundary's shear
                    // polygon is derived from that case.
                    ClassifyNodesForDesign(rc, nodeStatus, bflexure, bshear);
                    // If a case leaves every node inside support, Empty is returned at once, so
                    // points gathered for earlier cases are not returned either.
                    if (nodeStatus.All(status => status == Classification.WithinSupport))
                        return PlateDemandSet.Empty;

                    CheckRealNodes(rc, nodeStatus);

                    // Crossing points are only sought when some node touches a support or shear
                    // zone; otherwise there is no boundary line crossing the plate to interpolate
                    // at.
                    if (!nodeStatus.All(status => status == Classification.OutsideCriticalShear))
                    { 
                        List<IPoint3D> additionalFlexurePoints = new List<IPoint3D>();
                        List<IPoint3D> additionalShearPoints = new List<IPoint3D>();
                        GenerateCrossingPoints(nodeStatus, bflexure, bshear, out additionalFlexurePoints, out additionalShearPoints);
                        var flexureCount = additionalFlexurePoints.Count;
                        var shearCount = additionalShearPoints.Count;
                        if (flexureCount > 0 || shearCount > 0)
                        { 
                            // Pruning must precede CheckInterpolatedNodes so that points at
                            // corners or strictly inside a zone do not get duplicate or
                            // meaningless checks.
                            RemoveExtraPoints(rc, additionalFlexurePoints, additionalShearPoints);
                            CheckInterpolatedNodes(rc, additionalFlexurePoints, additionalShearPoints);
                        }
                    }
                }

                // The lists hold checks from all result cases in case order, flexure and shear
                // separately.
                return new PlateDemandSet(mFlexurePoints, mShearPoints);
            }

            // classificiation
            private void ClassifyNodesForDesign(ResultCase rc, Classification[] nodeStatus,
                                                    List<IPolygon3D> bflexure, List<IPolygon3D> bshear)
            {
                // Resetting first matters because ClassifyEachNode only ever raises a node's
                // status and never lowers it back to OutsideCriticalShear.
                for (int n = 0; n < mPlate.NodeCount(); n++) 
                    nodeStatus[n] = Classification.OutsideCriticalShear;

                bflexure.Clear();
                bshear.Clear();

                //store all flex and shear data to assist the elimination of non-essential nodes
                var allFlex = new List<IPolygon3D>();
                var allShear = new List<IPolygon3D>();

                foreach (var b in mModel.Boundaries)
                {
                    var bflexure1 = b.FlexureBoundary;
                    // The flexure polygon is taken as is, while the shear polygon is rebuilt from
                    // the result case, so shear zones may differ between cases.
                    var bshear1 = b.SmartShearBoundary(rc);
                    allFlex.Add(bflexure1);
                    allShear.Add(bshear1);

                    ClassifyEachNode(bflexure1, bshear1, bflexure, bshear, nodeStatus);
                }

                // Now that bflexure and bshear may have changed, and for earlier,
                // we add nodes to fill in empty infield zones so that the meshes
                // stay connected.
                CheckChainedObjects(nodeStatus, allFlex, allShear, bflexure, bshear);
            }

            /// <summary>
            /// Applies one boundary to every node. A node strictly inside the flexure polygon, or
            /// on the outside boundary's edge and inside or on the flexure polygon, becomes
            /// WithinSupport. Otherwise the same two tests against the shear polygon give
            /// WithinCriticalShear, unless an earlier boundary already made it WithinSupport. Each
            /// polygon that claims a node is recorded once in the matching list.
            /// </summary>
            private void ClassifyEachNode(IPolygon3D bflexure1, IPolygon3D bshear1, 
                                                List<IPolygon3D> bflexure, List<IPolygon3D> bshear,
                                                Classification[] nodeStatus)
            {
                for (int n = 0; n < mPlate.NodeCount(); n++)
                {
                    IPoint3D pt = mPlate.CornerPoints[n];

                    // True when the node counts as inside the outside boundary only once its sides
                    // are included, i.e. the node lies on that boundary's edge.
                    bool outerShear = (!IsPointInOutsideBoundary(pt, false) && IsPointInOutsideBoundary(pt, true));
                    bool inBFlexure = bflexure1.IsPointContained(pt, true);
                    bool inBShear = bshear1.IsPointContained(pt, true);

                    if (bflexure1.IsPointContained(pt) || outerShear && inBFlexure)
                    {
                        nodeStatus[n] = Classification.WithinSupport;
                        // Both polygons are registered for a supported node, since its shear
                        // polygon also needs crossing points.
                        if (!bflexure.Contains(bflexure1))
                            bflexure.Add(bflexure1);
                        if (!bshear.Contains(bshear1))
                            bshear.Add(bshear1);

                    }
                    else if (nodeStatus[n] != Classification.WithinSupport && (bshear1.IsPointContained(pt) || 
                                outerShear && inBShear))
                    {
                        nodeStatus[n] = Classification.WithinCriticalShear;
                        if(!bshear.Contains(bshear1))
                            bshear.Add(bshear1);
                    }
                }

            }

            //this must run after all boundaries have been classified because otherwise we wont be aware of them when checking for Chains. 
            private void CheckChainedObjects(Classification[] nodeStatus, IEnumerable<IPolygon3D> allFlex,
                                                    IEnumerable<IPolygon3D> allShear,
                                                    List<IPolygon3D> bFlexure, List<IPolygon3D> bShear)
            {

                // Handles nodes that sit on the edges of two or more zone polygons without being
                // strictly inside any. A node closed in by zones on all sides is promoted, even
                // though no single polygon contains it.
                for (int ii = 0; ii < mPlate.NodeCount(); ii++)
                {
                    if (nodeStatus[ii] != Classification.WithinSupport)
                    { 
                        IPoint3D pt = mPlate.CornerPoints[ii];
                        //get all the boundaries this node is a part of                        
                        var boundariesFlex = allFlex.Where(b => !b.IsPointContained(pt) && b.IsPointContained(pt, true)).ToList();
                        var boundariesShear = allShear.Where(b => !b.IsPointContained(pt) && b.IsPointContained(pt, true)).ToList();

                        //if we have two directions at this point, then check that this point has support on the bottom & top or both sides
                        if ( boundariesFlex.Count >= 2 || boundariesShear.Count >= 2 )
                        {
                            // Thirteen probe points at most: the node itself plus twelve around it
                            // at the tolerance radius.
                            var circle = Circle(pt, tolerance, 12);
                            //if this node has nothing at all around it within a small circle
                            if (!circle.Any(p => PointInField(p, allFlex)))
                            {
                                nodeStatus[ii] = Classification.WithinSupport;
                                AddIfNew(boundariesFlex, bFlexure);
                                AddIfNew(boundariesShear, bShear);
                            }
                            //if the shear criteria around this point does not have anything
                            else if (nodeStatus[ii] != Classification.WithinCriticalShear)
                            {
                                if (!circle.Any(p => PointInField(p, allShear)))
                                {
                                    nodeStatus[ii] = Classification.WithinCriticalShear;
                                    AddIfNew(boundariesShear, bShear);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Same chain test as for nodes, but applied to interpolated points: a point on the
            /// edges of two or more polygons with no open field around it is dropped instead of
            /// promoted.
            /// </summary>
            private void CheckChainedObjects(List<IPoint3D> interpolatedPts, IEnumerable<IPolygon3D> allBoundaries )
            {

                // check the interpolatedPts against all the boundaries to see
                // if we need any to build chains.

                for (int ii = interpolatedPts.Count - 1; ii >= 0; ii-- )
                {
                    IPoint3D pt = interpolatedPts[ii];

                    //get all the boundaries this node is a part of                        
                    var boundaries = allBoundaries.Where(b => !b.IsPointContained(pt) && b.IsPointContained(pt, true)).ToList();

                    //if we have two directions at this point, then check that this point has support on the bottom & top or both sides
                    if (boundaries.Count >= 2)
                    {
                        var circle = Circle(pt, tolerance, 12);
                        //if this node has nothing at all around it within a small circle
                        if (!circle.Any(p => PointInField(p, boundaries)))
                        {
                            interpolatedPts.RemoveAt(ii);
                        }
                    }
                }
            }

            /// <summary>
            /// A point is field when it is inside or on the outside boundary, not in a hole, and
            /// not inside or on any of the given zone polygons. Each test that fails returns false
            /// straight away.
            /// </summary>
            private bool PointInField(IPoint3D pt, IEnumerable<IPolygon3D> nonFieldZones)
            {
                if (!IsPointInOutsideBoundary(pt, true))
                    return false;

                if (IsPointInHole(pt))
                    return false;

                foreach (var b in nonFieldZones)
                    if (b.IsPointContained(pt, true))
                        return false;
                return true;
            }

            /// <summary>
            /// Keeps the collection free of repeats, as judged by List.Contains.
            /// </summary>
            private static void AddIfNew(IEnumerable<IPolygon3D> canidates, List<IPolygon3D> collection)
            {
                foreach (var boundary in canidates)
                    if (!collection.Contains(boundary))
                        collection.Add(boundary);
            }

            //build a circle from a point as the center
            private static IEnumerable<IPoint3D> Circle(IPoint3D center, double radius, int pointCount)
            {
                // The center comes first, so the probe set includes the tested point itself.
                var returnList = new List<IPoint3D>();
                returnList.Add(center);

                // Angle step; for 12 points it is π/6, giving points at 0, 30, 60 degrees and so
                // on while the angle stays below 2π.
                double da = 2 * Math.PI / pointCount;
                double angle = 0;
                while (angle < 2 * Math.PI)
                {
                    double x = radius * Math.Cos(angle) + center.X;
                    double y = radius * Math.Sin(angle) + center.Y;
                    // Z is set to 0 whatever the center's Z, so the probe points lie in the XY
                    // plane.
                    returnList.Add(new Point3D(x, y, 0));
                    angle += da;
                }

                return returnList;
            }


            // build additional nodes
            private void GenerateCrossingPoints(Classification[] nodeStatus,
                                                        List<IPolygon3D> bflexureList, List<IPolygon3D> bshearList,
                                                        out List<IPoint3D> additionalFlexurePoints, out List<IPoint3D> additionalShearPoints)
            {
                // Assigned up front because out parameters must be set before the method returns,
                // even when no node qualifies.
                additionalFlexurePoints = new List<IPoint3D>();
                additionalShearPoints = new List<IPoint3D>();

                // nodes attached to support or critical shear zone
                for (int n = 0; n < mPlate.NodeCount(); n++)
                {
                    // each node has 2-3 sides
                    if (nodeStatus[n] != Classification.OutsideCriticalShear)
                    { 
                        IPoint3D pt = mPlate.CornerPoints[n];
                        // build radial boundary for node using previous and next node
                        List<ILine3D> vlist = new List<ILine3D>();

                        // side 1
                        int prevN = n - 1;
                        // Wraps node 0 back to the last node so the closing edge is used.
                        if (prevN < 0) prevN = mPlate.NodeCount() - 1;
                        IPoint3D pt1 = mPlate.CornerPoints[prevN];
                        vlist.Add(new Line3D(pt1, pt));

                        // side 2
                        int nextN = n + 1;
                        // Wraps the last node to node 0.
                        if (nextN > mPlate.NodeCount() - 1) nextN = 0;
                        IPoint3D pt2 = mPlate.CornerPoints[nextN];
                        vlist.Add(new Line3D(pt, pt2));

                        // side 3
                        if (!mPlate.IsATriangle())
                        {
                            // Picks the opposite corner of a four-node plate: node 0 pairs with 2,
                            // 1 with 3, 2 wraps to 0, and 3 wraps to 1.
                            int thirdN = n + 2;
                            if (thirdN == 4) thirdN = 0;
                            if (thirdN == 5) thirdN = 1;
                            IPoint3D pt3 = mPlate.CornerPoints[thirdN];
                            vlist.Add(new Line3D(pt, pt3));
                        }

                        IPoint3D crossingPt;

                        // check all 3 radial boundaries
                        foreach (IPolygon3D bflex in bflexureList)
                        {
                            foreach (ILine3D line in vlist)
                            {
                                // if the radial boundary line crosses the primary boundary line
                                if (bflex != null && HasCrossingPoint(bflex, line, out crossingPt) && !PointListContains(additionalFlexurePoints, crossingPt) && PlateContains(crossingPt))
                                {
                                    additionalFlexurePoints.Add(crossingPt);
                                }
                            }
                        }

                        // check all 3 radial boundaries
                        foreach (IPolygon3D bshear in bshearList)
                        {
                            foreach (ILine3D line in vlist)
                            {
                                // if the radial boundary line crosses the primary boundary line
                                if (bshear != null && HasCrossingPoint(bshear, line, out crossingPt) && !PointListContains(additionalShearPoints, crossingPt) && PlateContains(crossingPt))
                                {
                                    additionalShearPoints.Add(crossingPt);
                                }
                            }
                        }
                    }
                }

            }

            //checks if a point is in a point list within a small tolerance
            private bool PointListContains(List<IPoint3D> list, IPoint3D crossingPt)
            {
                // Matching is by location within tolerance, not by reference.
                return list.AnyAt(crossingPt);
            }

            /// <summary>
            /// Prunes the interpolated points in three stages. It drops points at plate corners,
            /// which CheckRealNodes already covers. It then drops points strictly inside any
            /// flexure or shear polygon for this case. Finally it drops points where several
            /// polygon edges meet with no field around them.
            /// </summary>
            private void RemoveExtraPoints(ResultCase rc, List<IPoint3D> additionalFlexurePoints, List<IPoint3D> additionalShearPoints)
            {
                int n = additionalFlexurePoints.Count;

                if (n > 0)
                {
                    // Backward iteration keeps removal from shifting the points yet to be visited.
                    for (int ii = n - 1; ii >= 0; ii--)
                    {
                        // remove points that are nodes
                        IPoint3D addPt = additionalFlexurePoints[ii];
                        foreach (IPoint3D cornerPt in mPlate.CornerPoints)
                        {
                            if (addPt.IsSameLocation(cornerPt))
                            {
                                additionalFlexurePoints.RemoveAt(ii);
                            }
                        }
                    }

                }

                int count = additionalShearPoints.Count;

                if (count > 0)
                {
                    for (int ii = count - 1; ii >= 0; ii--)
                    {
                        // remove points that are nodes
                        IPoint3D addPt = additionalShearPoints[ii];
                        foreach (IPoint3D cornerPt in mPlate.CornerPoints)
                        {
                            if (addPt.IsSameLocation(cornerPt))
                            {
                                additionalShearPoints.RemoveAt(ii);
                            }
                        }
                    }
                }

                var allFlex = new List<IPolygon3D>();
                var allShear = new List<IPolygon3D>();
                foreach (var b in mModel.Boundaries)
                {
                    var bflexure1 = b.FlexureBoundary;
                    // Shear polygons are rebuilt for this result case so pruning uses the same
                    // zones as node classification.
                    var bshear1 = b.SmartShearBoundary(rc);
                    allFlex.Add(bflexure1);
                    allShear.Add(bshear1);

                    ClassifyEachPoint(bflexure1, bshear1, additionalFlexurePoints, additionalShearPoints);
                }

                // Flexure points are only tested against flexure polygons and shear points only
                // against shear polygons.
                CheckChainedObjects(additionalFlexurePoints, allFlex);
                CheckChainedObjects(additionalShearPoints, allShear);
            }

            // remove extra points from every boundary
            private void ClassifyEachPoint(IPolygon3D bflexure1, IPolygon3D bshear1, List<IPoint3D> additionalFlexurePoints, List<IPoint3D> additionalShearPoints)
            {
                int n = additionalFlexurePoints.Count;

                if (n > 0)
                {
                    for (int ii = n - 1; ii >= 0; ii--)
                    {
                        IPoint3D pt = additionalFlexurePoints[ii];

                        // if this pt lies in a flexure boundary
                        if (bflexure1.IsPointContained(pt))
                        {
                            additionalFlexurePoints.RemoveAt(ii);
                        }
                    }

                }

                int count = additionalShearPoints.Count;

                if (count > 0)
                {
                    for (int ii = count - 1; ii >= 0; ii--)
                    {
                        IPoint3D pt = additionalShearPoints[ii];

                        // if this pt lies in a shear boundary
                        if (bshear1.IsPointContained(pt))
                        {
                            additionalShearPoints.RemoveAt(ii);
                        }
                    }
                }

            }


            // set check points for node status and additional check points
            private void CheckRealNodes(ResultCase rc, Classification[] nodeStatus)
            {
                // nodes
                for (int n = 0; n < mPlate.NodeCount(); n++)
                {
                    // WithinCriticalShear nodes still get a flexure check; only supported nodes
                    // are skipped.
                    if (nodeStatus[n] != Classification.WithinSupport)
                    { 
                        // flexure for this node
                        IPoint3D pt = mPlate.CornerPoints[n];
                        // The node index is turned into a corner location so the demand can be
                        // tied to that corner.
                        BuildFlexureCheck(rc, pt, IPlateExtensions.Location(n));
                    }

                    // Shear is checked at a corner only when it is clear of every critical shear
                    // zone.
                    if (nodeStatus[n] == Classification.OutsideCriticalShear)
                    {
                        // shear for this node
                        IPoint3D pt = mPlate.CornerPoints[n];
                        BuildShearCheck(rc, pt, IPlateExtensions.Location(n));
                    }
                }
            }


            private void CheckInterpolatedNodes(ResultCase rc, List<IPoint3D> additionalFlexurePoints, List<IPoint3D> additionalShearPoints)
            {
                // additional flexure nodes
                foreach (IPoint3D pt in additionalFlexurePoints)
                {
                    // A null node marks the check as an interpolated location rather than a plate
                    // corner.
                    BuildFlexureCheck(rc, pt, null);
                }

                // additional shear nodes
                foreach (IPoint3D pt in additionalShearPoints)
                {
                    BuildShearCheck(rc, pt, null);
                }
            }

            private void BuildFlexureCheck(ResultCase result, IPoint3D point, PlanarLocation? node)
            {
                // Each check gets its own demand object built from the result case.
                mFlexurePoints.Add(new CheckPoint(MakeDemand(result), new DemandLocation(node, point)));
            }
            private void BuildShearCheck(ResultCase result, IPoint3D point, PlanarLocation? node)
            {
                mShearPoints.Add(new CheckPoint(MakeDemand(result), new DemandLocation(node, point)));
            }

            private PlateDemands MakeDemand(ResultCase result)
            {                
                // A design parent is only built for results that have a parent; otherwise the
                // demands carry null.
                ParentCombination parent = result.Parent != null ? DesignController.MakeDesignParent(result.Parent, result.Tag) : null;
                // Picks the first plate result whose model object ID equals this plate's ID.
                var pr = result.PlateResults.FirstOrDefault(r => mPlate.ID == r.ModelObject.ID);
                Debugging.AssertObject(pr, "plate result in CheckPointCalculator.MakeDemand");
                return new PlateDemands(parent, pr.Core);
            }

            internal bool IsPointInOutsideBoundary(IPoint3D pt, bool includeSides)
            {
                return mModel.IsPointInOutsideBoundary(pt, includeSides);
            }

            internal bool IsPointInHole(IPoint3D pt)
            {
                return mModel.IsPointInHole(pt);
            }

            private bool PlateContains(IPoint3D point)
            {
                // Rebuilt from the corner points on every call; sides are included so crossing
                // points on the plate's own edges are kept.
                Polygon3D poly = new Polygon3D(mPlate.CornerPoints);
                return poly.IsPointContained(point, true, null);
            }

            private static bool HasCrossingPoint(IPolygon3D poly, ILine3D line, out IPoint3D crossingPt)
            {
                // Sides are tried in order and the first non-null segment intersection wins.
                crossingPt = poly.Sides.Select(side => side.SegmentIntersection(line, true, null)).FirstOrDefault(pt => pt != null);
                return crossingPt != null;
            }

        }

    }

}
