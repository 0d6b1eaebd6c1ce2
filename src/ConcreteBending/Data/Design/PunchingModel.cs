/*
 * Groups punching-shear checks in a concrete slab around point supports, load points and
 * line-support members, and builds the perimeter polygons those checks use. The constructor copies
 * the design points, then clusters nearby point supports, and separately nearby load points, whose
 * offset perimeters fuse into one outline; only clusters of two or more are stored. AllGroups
 * later adds a one-object group for each model puncher that gets an inner perimeter, with any
 * reinforced outline from its design point, and drops clusters that overlap the other kind of
 * object. Perimeters are offset by half the model's MinD at the object unless a design point
 * overrides it, and are clipped to the slab outline minus mesh-area holes.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using System.Collections.Generic;
using System.Linq;
using System;
using IXRARIX.Core.Mesher;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Data.TwoD;
#nullable enable
namespace IXRARIX.ConcreteBending.Data.Design
{
   /// <summary>
   /// The cluster lists are built once in the constructor, while AllGroups reads punchers, load
   /// points and point supports from the model again on every call.
   /// </summary>
   public class PunchingModel
   {
      #region Fields
      /// <summary>
      /// Chooses which neighbours make SkipPunchingShearCheck skip a perimeter: LOADPOINT and WALL
      /// skip when a point support lies inside, POINTSUPPORT skips when a load point lies inside,
      /// and LOADPOINT and POINTSUPPORT also skip when a line support crosses.
      /// </summary>
      public enum ETPunchingShearCheckType
      {
         LOADPOINT = 0,
         POINTSUPPORT,
         WALL
      }
      /// <summary>
      /// Clusters of two or more point supports, grown by SetupShearGroups and then reduced by
      /// merging clusters whose boundaries fuse.
      /// </summary>
      private List<PunchingShearGroup> mPointSupportShearGroups;
      /// <summary>
      /// Clusters of two or more load points, built and reduced the same way as the point-support
      /// clusters.
      /// </summary>
      private List<PunchingShearGroup> mLoadPointShearGroups;
      /// <summary>
      /// Created empty on the first read of WallPunchingShearGroups, so callers get an empty
      /// sequence rather than null.
      /// </summary>
      private List<PunchingShearGroup>? mWallPunchingShearGroups;
      private IReadonlyModel mModel;
      /// <summary>
      /// Copy taken at construction; searched by Item for override punching offsets and for
      /// punching reinforcement.
      /// </summary>
      List<DesignPoint> mDesignPoints;
      #endregion
      #region Creation
      public PunchingModel(IReadonlyModel model, IEnumerable<DesignPoint> dPoints)
      {
         mModel = model;
         // Must be filled before SetupShearGroups runs, because the perimeter builders read
         // override offsets from these design points.
         mDesignPoints = dPoints.ToList();
         SetupShearGroups();
      }
      #endregion
      #region Properties
      public IEnumerable<PunchingShearGroup> PointSupportPunchingShearGroups { get { return mPointSupportShearGroups; } }
      public IEnumerable<PunchingShearGroup> LoadPointPunchingShearGroups { get { return mLoadPointShearGroups; } }
      public IEnumerable<PunchingShearGroup> WallPunchingShearGroups {  get { if (mWallPunchingShearGroups == null) mWallPunchingShearGroups = new(); return mWallPunchingShearGroups; } }
      /// <summary>
      /// Builds a new list on each call, so removing groups here never changes the stored cluster
      /// lists.
      /// </summary>
      public IEnumerable<PunchingShearGroup> AllGroups(ConcreteCodes.Specification spec)
      {
         List<PunchingShearGroup> allGroups = new List<PunchingShearGroup>();
         allGroups.AddRange(PointSupportPunchingShearGroups);
         allGroups.AddRange(LoadPointPunchingShearGroups);
         allGroups.AddRange(WallPunchingShearGroups);

         // Each puncher gets its own group only when its inner perimeter exists and survives
         // SkipPunchingShearCheck; the reinforced outline passed along may still be null.
         foreach (StructureObject p in mModel.Punchers())
         {
            var boundaries = PunchingBoundary(p, spec);
            var boundaryToUse = boundaries.InnerBoundary;
            if (boundaryToUse != null)
            {
               PunchingShearGroup psg = new PunchingShearGroup(new List<StructureObject>() { p }, boundaryToUse.CornerPoints, boundaries.ReinforcedBoundary);
               allGroups.Add(psg);
            }
         }
         // Iterates over a snapshot so groups can be removed from allGroups inside the loop;
         // groups whose boundary cannot form a polygon are kept untouched.
         foreach (var grp in allGroups.ToList())
         {
            Polygon3D? checkThisBoundary = Polygon3D.TryConstructPolygon3D(grp.Boundary);
            if (checkThisBoundary != null)
            {
               // single point supports cannot overlap with a load point
               if (grp.PointSupports.Count() > 1 && !grp.LoadPoints.Any() && !grp.Walls.Any())
               {
                  // The cluster is dropped on the first load point whose outline, taken at zero
                  // offset, overlaps the cluster boundary; one removal is enough, hence the break.
                  foreach (LoadPoint p in mModel.LoadPoints)
                  {
                     Polygon3D outline = p.OutlineWithOffset(0);
                     if (outline.Overlaps(checkThisBoundary))
                     {
                        allGroups.Remove(grp);
                        break;
                     }
                  }
               }
               else if (grp.LoadPoints.Count() > 1 && !grp.PointSupports.Any())
               {
                  foreach (PointSupport p in mModel.PointSupports)
                  {
                     Polygon3D outline = p.OutlineWithOffset(0);
                     if (outline.Overlaps(checkThisBoundary))
                     {
                        allGroups.Remove(grp);
                        break;
                     }
                  }
               }
            }
         }
         return allGroups;
      }
      #endregion
      #region private methods
      /// <summary>
      /// Runs the same procedure twice, first for point supports and then for load points: grow
      /// clusters greedily from each unvisited seed, then merge stored clusters pairwise until a
      /// full scan finds no pair whose boundaries fuse.
      /// </summary>
      private void SetupShearGroups()
      {
         mPointSupportShearGroups = new List<PunchingShearGroup>();
         List<PointSupport> psVisted = new List<PointSupport>();
         // The outer loop repeats after any cluster is stored; visited supports are skipped, so it
         // ends on the first pass that stores nothing.
         bool isAnythingChanged = true;
         var lps = mModel.PointSupports;
         var loadPts = mModel.LoadPoints;
         while (isAnythingChanged)
         {
            isAnythingChanged = false;
            foreach (PointSupport pointSupport in lps)
            {
               // A support at the same location as a load point never seeds a cluster, though it
               // can still join another seed's cluster as a candidate below.
               if (!psVisted.Contains(pointSupport)
                  && !loadPts.Any(c => c.IsSameLocation(pointSupport)))
               {
                  // Marked visited even if it ends up alone, so a lone support is never retried in
                  // later passes.
                  psVisted.Add(pointSupport);
                  List<PointSupport> newGrp = new List<PointSupport>();
                  newGrp.Clear();
                  newGrp.Add(pointSupport);
                  // The seed's MinD sets both the perimeter offset and the closeness limit for
                  // every candidate tested for this cluster.
                  var minD = MinD(pointSupport);

                  var boundary = PunchingPerimeterPoints(pointSupport, minD / 2);
                  // Gathers the flat XY points of every member perimeter; the stored outline is
                  // their convex hull, while boundary tracks the exact union used for merge tests.
                  List<IPoint3D> cpHull = new List<IPoint3D>();
                  foreach (var c in boundary)
                  {
                     cpHull.Add(new Point3D(c.X, c.Y));
                  }
                  bool isSomethingAdded = true;
                  // Sweeps the candidates until a sweep adds none, so a support that only comes
                  // within reach of a later member still joins.
                  while (isSomethingAdded)
                  {
                     isSomethingAdded = false;
                     foreach (PointSupport ptToCheck in lps)
                     {
                        if (!psVisted.Contains(ptToCheck))
                        {
                           double minDist = 1e20;
                           // Treats each support as a disc whose diameter is its diagonal: width
                           // times 1.414 for a square, the true diameter for a circle, and the
                           // width-height diagonal for other shapes.
                           double ptToCheckToCloseSide = ptToCheck.Width * 1.414;
                           if (ptToCheck.Shape == PointSupportShape.Circle)
                              ptToCheckToCloseSide = 2 * ptToCheck.Radius;
                           else if (ptToCheck.Shape != PointSupportShape.Square)
                              ptToCheckToCloseSide = Math.Sqrt(ptToCheck.Width * ptToCheck.Width + ptToCheck.Height * ptToCheck.Height);
                           foreach (PointSupport support in newGrp)
                           {
                              double newGrpToTheClosestSide = support.Width * 1.414;
                              if (support.Shape == PointSupportShape.Circle)
                                 newGrpToTheClosestSide = 2 * support.Radius;
                              else if (support.Shape != PointSupportShape.Square)
                                 newGrpToTheClosestSide = Math.Sqrt(support.Width * support.Width + support.Height * support.Height);
                              // Clear gap to a member is the centre distance less both half sizes,
                              // kept as the minimum over all members. Example: two 400 squares
                              // with centres 1000 apart have half sizes of 282.8 each, giving 1000
                              // − 565.6 = 434.4.
                              double d = Math.Sqrt((support.X - ptToCheck.X) * (support.X - ptToCheck.X) + (support.Y - ptToCheck.Y) * (support.Y - ptToCheck.Y))
                                 - (ptToCheckToCloseSide / 2 + newGrpToTheClosestSide / 2);
                              if (d < minDist)
                                 minDist = d;
                           }
                           // With a MinD of 250 the limit is 500, so the 434.4 gap qualifies; the
                           // candidate still joins only if its perimeter fuses with the current
                           // union into one region.
                           if (minDist <= 2 * minD)
                           {
                              var boundaryPtToCheck = PunchingPerimeterPoints(ptToCheck, minD / 2);
                              List<IPoint3D> combinedBoundary1 = new List<IPoint3D>();
                              if (MergeTwoBoundaries(boundary, boundaryPtToCheck, out combinedBoundary1))
                              {
                                 newGrp.Add(ptToCheck);
                                 psVisted.Add(ptToCheck);
                                 boundary = combinedBoundary1;
                                 foreach (var c in boundaryPtToCheck)
                                 {
                                    cpHull.Add(new Point3D(c.X, c.Y));
                                 }
                                 isSomethingAdded = true;
                              }
                           }
                        }
                     }
                  }
                  // Only clusters of two or more are stored; a seed that gathered nobody is left
                  // out here.
                  if (newGrp.Count > 1)
                  {
                     Convex2DHull cvh = new Convex2DHull(0.0);
                     foreach (var c in cpHull)
                     {
                        cvh.AddPoint(c.X, c.Y);
                     }
                     // The hull corners are flattened to Z = 0 and replace the union outline held
                     // in boundary.
                     Polygon3D? convexHull = cvh.Hull;
                     int cnt = cvh.HPtArray.Count;
                     boundary.Clear();
                     for (int k = 0; k < cnt; k++)
                     {
                        Point3D newPnt = new Point3D();
                        newPnt.X = convexHull!.Corner(k).X;
                        newPnt.Y = convexHull.Corner(k).Y;
                        newPnt.Z = 0;
                        boundary.Add(newPnt);
                     }
                     List<IPoint3D> outBoundary = new List<IPoint3D>();
                     // Clips the hull to the slab piece around its centroid; when clipping fails
                     // the unclipped hull is kept.
                     if (IntersectWithOverallBoundary(boundary, out outBoundary))
                     {
                        boundary.Clear();
                        foreach (var cpt in outBoundary)
                        {
                           boundary.Add(cpt);
                        }
                     }
                     PunchingShearGroup psg = new PunchingShearGroup(newGrp, boundary, null);
                     // A cluster whose full perimeter works out to zero is discarded, though its
                     // supports stay visited.
                     if (psg.PunchingFullPerimeter > 0)
                     {
                        mPointSupportShearGroups.Add(psg);
                        isAnythingChanged = true;
                     }
                  }
               }
            }
         }
         // Reduction step: any two stored clusters whose boundaries fuse into one region are
         // replaced by one cluster holding both sets of supports.
         bool isReduced = mPointSupportShearGroups.Count > 1;
         while (isReduced)
         {
            bool stoppedAtMerge = false;
            // After a merge the list has changed, so the scan restarts from the first pair; it
            // stops on a scan without a merge, including when only one cluster is left.
            for (int i = 0; i < mPointSupportShearGroups.Count - 1; i++)
            {
               var grp1 = mPointSupportShearGroups[i];
               var boundary1 = grp1.Boundary;
               for (int j = i + 1; j < mPointSupportShearGroups.Count; j++)
               {
                  var grp2 = mPointSupportShearGroups[j];
                  var boundary2 = grp2.Boundary;
                  List<IPoint3D> combinedBoundary = new List<IPoint3D>();
                  // Holds the result of the last pair tried, so it is false after an inner loop
                  // that found no merge, which lets the outer checks tell the two cases apart.
                  stoppedAtMerge = MergeTwoBoundaries(boundary1, boundary2, out combinedBoundary);
                  if (stoppedAtMerge)
                  {
                     List<PointSupport> newGrpCol = new List<PointSupport>();
                     foreach (var c in grp1.PointSupports)
                     {
                        if (c != null)
                        {
                           newGrpCol.Add(c);
                        }
                     }
                     mPointSupportShearGroups.Remove(grp1);
                     foreach (var c in grp2.PointSupports)
                     {
                        if (c != null)
                        {
                           newGrpCol.Add(c);
                        }
                     }
                     mPointSupportShearGroups.Remove(grp2);
                     // The merged cluster keeps the union outline as returned by
                     // MergeTwoBoundaries, without the convex hull, slab clipping or
                     // zero-perimeter test applied in the growing phase.
                     PunchingShearGroup psg1 = new PunchingShearGroup(newGrpCol, combinedBoundary, null);
                     mPointSupportShearGroups.Add(psg1);
                     break;
                  }
               }
               if (stoppedAtMerge)
                  break;
            }
            if (!stoppedAtMerge)
               isReduced = false;
         }

         // Load-point pass: same flow as the point-support pass, with load points and point
         // supports swapped in the seed test.
         mLoadPointShearGroups = new List<PunchingShearGroup>();
         List<LoadPoint> loadPointVisted = new List<LoadPoint>();
         isAnythingChanged = true;
         while (isAnythingChanged)
         {
            isAnythingChanged = false;
            foreach (LoadPoint loadPoint in mModel.LoadPoints.ToList())
            {
               // MinD is read for every load point, visited or not, but only used when that load
               // point seeds a cluster.
               var minD = MinD(loadPoint);
               if (!loadPointVisted.Contains(loadPoint)
                  && !mModel.PointSupports.Any(p => p.IsSameLocation(loadPoint)))
               {
                  loadPointVisted.Add(loadPoint);
                  List<LoadPoint> newGrp = new List<LoadPoint>();
                  newGrp.Clear();
                  newGrp.Add(loadPoint);
                  var boundaryLp = PunchingPerimeterPoints(loadPoint, minD / 2);
                  List<IPoint3D> cpHull = new List<IPoint3D>();
                  foreach (var c in boundaryLp)
                  {
                     cpHull.Add(new Point3D(c.X, c.Y));
                  }
                  // Candidates come from a list taken once per seed.
                  var lpts = mModel.LoadPoints.ToList();
                  bool isSomethingAdded = true;
                  while (isSomethingAdded)
                  {
                     isSomethingAdded = false;
                     foreach (LoadPoint perCheck in lpts)
                     {
                        if (!loadPointVisted.Contains(perCheck))
                        {
                           double minDist = 1e20;
                           // Unlike point supports, only circles and rectangles get special sizes,
                           // so squares and octagons fall back to width times 1.414.
                           double endTToMiddle1 = perCheck.Width * 1.414;
                           if (perCheck.Shape == LoadPointShape.Circle)
                              endTToMiddle1 = 2 * perCheck.Radius;
                           else if (perCheck.Shape == LoadPointShape.Rectangle)
                              endTToMiddle1 = Math.Sqrt(perCheck.Width * perCheck.Width + perCheck.Height * perCheck.Height);
                           foreach (LoadPoint lPoint in newGrp)
                           {
                              double endTToMiddle2 = lPoint.Width * 1.414;
                              if (lPoint.Shape == LoadPointShape.Circle)
                              {
                                 endTToMiddle2 = 2 * lPoint.Radius;
                              }
                              else if (lPoint.Shape == LoadPointShape.Rectangle)
                                 endTToMiddle2 = Math.Sqrt(lPoint.Width * lPoint.Width + lPoint.Height * lPoint.Height);
                              double d = Math.Sqrt((lPoint.X - perCheck.X) * (lPoint.X - perCheck.X) + (lPoint.Y - perCheck.Y) * (lPoint.Y - perCheck.Y)) - (endTToMiddle2 / 2 + endTToMiddle1 / 2);
                              if (d < minDist)
                                 minDist = d;
                           }
                           if (minDist <= 2 * minD)
                           {
                              var boundary1 = PunchingPerimeterPoints(perCheck, minD / 2);
                              List<IPoint3D> combinedBoundary1 = new List<IPoint3D>();
                              if (MergeTwoBoundaries(boundaryLp, boundary1, out combinedBoundary1))
                              {
                                 newGrp.Add(perCheck);
                                 loadPointVisted.Add(perCheck);
                                 boundaryLp = combinedBoundary1;
                                 foreach (var c in boundary1)
                                 {
                                    cpHull.Add(new Point3D(c.X, c.Y));
                                 }
                                 isSomethingAdded = true;
                              }
                           }
                        }
                     }
                  }
                  if (newGrp.Count > 1)
                  {
                     Convex2DHull cvh = new Convex2DHull(0.0);
                     foreach (var c in cpHull)
                     {
                        cvh.AddPoint(c.X, c.Y);
                     }
                     Polygon3D? convexHull = cvh.Hull;
                     // Here the corner count comes from the hull polygon itself.
                     int cnt = convexHull!.CornerCount;
                     boundaryLp.Clear();
                     for (int k = 0; k < cnt; k++)
                     {
                        Point3D newPnt = new Point3D();
                        newPnt.X = convexHull.Corner(k).X;
                        newPnt.Y = convexHull.Corner(k).Y;
                        newPnt.Z = 0;
                        boundaryLp.Add(newPnt);
                     }
                     List<IPoint3D> outBoundary = new List<IPoint3D>();
                     if (IntersectWithOverallBoundary(boundaryLp, out outBoundary))
                     {
                        boundaryLp.Clear();
                        foreach (var cpt in outBoundary)
                        {
                           boundaryLp.Add(cpt);
                        }
                     }
                     PunchingShearGroup psg = new PunchingShearGroup(newGrp, boundaryLp, null);
                     if (psg.PunchingFullPerimeter > 0)
                     {
                        mLoadPointShearGroups.Add(psg);
                        isAnythingChanged = true;
                     }
                  }
               }
            }
         }
         // Same pairwise reduction as for point-support clusters, repeated until a scan merges
         // nothing.
         isReduced = mLoadPointShearGroups.Count > 1;
         while (isReduced)
         {
            bool stoppedAtMerge = false;
            for (int i = 0; i < mLoadPointShearGroups.Count - 1; i++)
            {
               var grp1 = mLoadPointShearGroups[i];
               var boundary1 = grp1.Boundary;
               for (int j = i + 1; j < mLoadPointShearGroups.Count; j++)
               {
                  var grp2 = mLoadPointShearGroups[j];
                  var boundary2 = grp2.Boundary;
                  List<IPoint3D> combinedBoundary = new List<IPoint3D>();
                  stoppedAtMerge = MergeTwoBoundaries(boundary1, boundary2, out combinedBoundary);
                  if (stoppedAtMerge)
                  {
                     List<LoadPoint> newGrpCol = new List<LoadPoint>();
                     foreach (var c in grp1.LoadPoints)
                     {
                        if (c != null)
                        {
                           newGrpCol.Add(c);
                        }
                     }
                     mLoadPointShearGroups.Remove(grp1);
                     foreach (var c in grp2.LoadPoints)
                     {
                        if (c != null)
                        {
                           newGrpCol.Add(c);
                        }
                     }
                     mLoadPointShearGroups.Remove(grp2);
                     PunchingShearGroup psg1 = new PunchingShearGroup(newGrpCol, combinedBoundary, null);
                     mLoadPointShearGroups.Add(psg1);
                     break;
                  }
               }
               if (stoppedAtMerge)
                  break;
            }
            if (!stoppedAtMerge)
               isReduced = false;
         }
      }
      /// <summary>
      /// Pairs the unreinforced inner perimeter with the outline of the reinforced zone; either
      /// part is null when it does not apply or its check is skipped.
      /// </summary>
      public (IPolygon3D? InnerBoundary, IPolygon3D? ReinforcedBoundary) PunchingBoundary(StructureObject obj, ConcreteCodes.Specification spec)
      {
         return (InnerBoundary: InnerPunchingBoundary(obj), ReinforcedBoundary: ReinforcedBoundary(obj, spec));
      }
      /// <summary>
      /// Point supports, load points and members sourced from a line support each get a perimeter
      /// at half their MinD; any other object yields null.
      /// </summary>
      private IPolygon3D? InnerPunchingBoundary(StructureObject obj)
      {
         if (obj is PointSupport p)
         {
            double minD = MinD(p);
            Polygon3D? newBoundary = Polygon3D.TryConstructPolygon3D(PunchingPerimeterPoints(p, minD / 2));
            if (SkipPunchingShearCheck(newBoundary, ETPunchingShearCheckType.POINTSUPPORT))
            {
               return null;
            }
            return newBoundary;
         }
         else if (obj is LoadPoint c)
         {
            double minD = MinD(c);
            Polygon3D? newBoundary = Polygon3D.TryConstructPolygon3D(PunchingPerimeterPoints(c, minD / 2));
            if (SkipPunchingShearCheck(newBoundary, ETPunchingShearCheckType.LOADPOINT))
            {
               return null;
            }
            return newBoundary;
         }
         else if (obj is Member column && column.Source == MemberSource.LineSupport)
         {
            // For a member, MinD is taken at its midpoint.
            double minD = MinD(column);

            Polygon3D? newBoundary = Polygon3D.TryConstructPolygon3D(PunchingPerimeterPoints(column, minD / 2));
            // Members use the WALL rules, which skip when a point support lies inside the
            // perimeter but ignore crossing line supports.
            if (SkipPunchingShearCheck(newBoundary, ETPunchingShearCheckType.WALL))
            {
               return null;
            }
            return newBoundary;
         }
         return null;
      }
      /// <summary>
      /// Builds the outline of the zone covered by punching reinforcement as the convex hull of a
      /// cross made from two boxes, one stretched along X and one along Y, then clips it to the
      /// slab.
      /// </summary>
      private IPolygon3D? ReinforcedBoundary(StructureObject obj, ConcreteCodes.Specification spec)
      {
         if (obj is not IDataPoint dataPoint) return null;
         DesignPoint? dp = mDesignPoints.FirstOrDefault(p => p.Item == obj);
         if(dp is null) return null;   // no design point
         PunchingReinforcement? pr = dp?.PunchingReinforcement;
         if (pr == null) return null;  // no reinforcement selected for design point
         // The offset is the design point's override when set, otherwise half the model MinD at
         // the data point.
         double offset = mDesignPoints.FirstOrDefault(p=> p.Item == obj)?.OverridePunchingOffset ?? 0.5 * mModel.MinD(dataPoint, false);     // punching offset, PunchingOffset is not specified for the reinforcement.
         // This test uses the offset before any CSA zeroing below, so a CSA design still needs
         // OffsetDistance to exceed that offset.
         if (offset >= pr.OffsetDistance) return null;   // offset is greater than reinforcement offset distance, ignore this
         if (ConcreteCodes.IsCSASpec(spec))
            offset = 0;  // punching is done at the perimeter for loaded points
         // The X arm is the section's X extent plus twice (OffsetDistance + offset) long and the X
         // reinforcement group width plus twice the offset wide. Example: a 400 section,
         // OffsetDistance 600 and offset 100 give 400 + 2 × 700 = 1800.
         Box3D xd = new Box3D(dataPoint, dataPoint.LocalSection.Max(p => p.X) - dataPoint.LocalSection.Min(p => p.X) + 2 * (pr.OffsetDistance + offset), pr.XReinfGroupWidth + 2 * offset, 0);
         Box3D yd = new Box3D(dataPoint, pr.YReinfGroupWidth + 2 * offset, dataPoint.LocalSection.Max(p => p.Y) - dataPoint.LocalSection.Min(p => p.Y) + 2 * (pr.OffsetDistance + offset), 0);
         // All eight box corners feed the hull, so the ends of the two arms are joined by diagonal
         // edges.
         var pts = Points(xd).Concat(Points(yd));
         Convex2DHull cvh2D = new Convex2DHull(0);
         foreach (var p in pts)
         {
            cvh2D.AddPoint(p.X, p.Y);
         }
         var rc = cvh2D.TryGetHull();
         if(rc is null) return null;
         // Clipping keeps only the slab piece containing the data point, after mesh-area holes are
         // removed.
         var rcLCl = Clip(dataPoint, rc);
         // Point supports use the POINTSUPPORT rules; every other data point uses the LOADPOINT
         // rules.
         if(rcLCl != null && !SkipPunchingShearCheck(rcLCl, obj is PointSupport ? ETPunchingShearCheckType.POINTSUPPORT : ETPunchingShearCheckType.LOADPOINT))
            return rcLCl;
         return null;
      }
      /// <summary>
      /// Returns true when the perimeter should not be checked; the rules run in order and the
      /// first match decides.
      /// </summary>
      private bool SkipPunchingShearCheck(IPolygon3D? bndy, ETPunchingShearCheckType obj)
      {
         // This test also covers the later read of Boundary.OutsideBoundary, which has no null
         // check of its own.
         if (bndy == null || Boundary?.OutsideBoundary == null) return true;
         foreach (var beam in mModel.Beams)
         {
            // Any beam crossing the perimeter skips it, whatever the check type.
            var ir = bndy.GetAllBoundaryCrossings(beam, true);
            if (ir != null && ir.Count > 0)
               return true;
         }
         if (obj == ETPunchingShearCheckType.LOADPOINT || obj == ETPunchingShearCheckType.WALL)   // skip check if the point support or a wall is inside 
         {
            foreach (var ct in mModel.PointSupports)
            {
               if (bndy.IsPointContained(ct, false))
                  return true;
            }
            if (obj == ETPunchingShearCheckType.LOADPOINT)
               foreach (var ct in mModel.LineSupports)
               {
                  if (IsIntersecting(bndy, ct))
                     return true;
               }
         }
         else if (obj == ETPunchingShearCheckType.POINTSUPPORT)   // skip check if the load point or a wall is inside 
         {
            foreach (var ct in mModel.LoadPoints)
            {
               if (bndy.IsPointContained(ct, false))
                  return true;
            }
            foreach (var ct in mModel.LineSupports)
            {
               if (IsIntersecting(bndy, ct))
                  return true;
            }
         }
         // Last rule: skip unless Utilities.Punches accepts the perimeter against the slab's
         // outside boundary.
         if (!Utilities.Punches(new Polygon3D(Boundary.OutsideBoundary), bndy))
            return true;
         return false;
      }
      /// <summary>
      /// Succeeds only when the two outlines unite into exactly one counter-clockwise region;
      /// resultOfMerge is a new list on every exit and stays empty on failure.
      /// </summary>
      private bool MergeTwoBoundaries(IEnumerable<IPoint3D> boundary1, IEnumerable<IPoint3D> boundary2, out List<IPoint3D> resultOfMerge)
      {
         resultOfMerge = new List<IPoint3D>();
         if (boundary1 == null || boundary2 == null || resultOfMerge == null)
            return false;
         // Fewer than three points cannot form a polygon, so such inputs never merge.
         if (boundary1.Count() < 3 || boundary2.Count() < 3) return false;
         Polygon3D newpoly = new Polygon3D(boundary1);
         if (!newpoly.IsWellDefined)
            return false;
         Polygon3D newpoly2 = new Polygon3D(boundary2);
         if (!newpoly2.IsWellDefined)
            return false;
         // Both inputs are made counter-clockwise before merging, and clockwise output regions are
         // filtered out below; more than one remaining region means the outlines did not fuse into
         // one piece.
         if (newpoly.HasClockwiseOrdering) newpoly.ReverseCorners();
         if (newpoly2.HasClockwiseOrdering) newpoly2.ReverseCorners();
         if (Polygon3DClipper.Default.Merge(newpoly, newpoly2, out List<Polygon3D>? regions, true))
         {
            regions = regions.Where(p => !p.HasClockwiseOrdering).ToList();
            if (regions != null && regions.Count == 1)
            {
               foreach (var p in regions[0].CornerPoints)
               {
                  resultOfMerge.Add(p);
               }
               return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Builds a rectangle around a line member, extending its axis by dOffset past each end and
      /// widening it by dOffset on each side; no design-point override is read here. Example:
      /// (0,0)–(3000,0) with dOffset 100 and width 200 spans x from −100 to 3100 and is 400 wide.
      /// </summary>
      public List<IPoint3D> PunchingPerimeterPoints(Member m, double dOffset)
      {
         List<IPoint3D> boundary = new List<IPoint3D>();
         double delX = m.EndPoint.X - m.StartPoint.X;
         var theta = Math.Atan2(m.EndPoint.Y - m.StartPoint.Y, delX);
         Point3D startPt = new Point3D(m.StartPoint.X - dOffset * Math.Cos(theta), m.StartPoint.Y - dOffset * Math.Sin(theta), 0.0);
         Point3D endPt = new Point3D(m.EndPoint.X + dOffset * Math.Cos(theta), m.EndPoint.Y + dOffset * Math.Sin(theta), 0.0);
         BoundaryCreator.CreateRectangle(startPt, endPt, m.Width + 2 * dOffset, ref boundary);
         // Clips to the slab only when both ends lie within a boundary; if clipping fails the
         // unclipped rectangle is returned.
         if(HasABoundaryAt(m.StartPoint) && HasABoundaryAt(m.EndPoint))
         {
            var combinedBoundaryAfterIntersection = new List<IPoint3D>();
            if (IntersectWithOverallBoundary(boundary, out combinedBoundaryAfterIntersection))
            {
               return combinedBoundaryAfterIntersection;
            }
         }
         return boundary;
      }
      #endregion
      /// <summary>
      /// A design-point override offset replaces dOffset, and the support outline is grown by
      /// dOffset on every side with no rotation.
      /// </summary>
      private List<IPoint3D> PunchingPerimeterPoints(PointSupport p, double dOffset)
      {
         List<IPoint3D> boundary = new List<IPoint3D>();
         var offset = mDesignPoints.FirstOrDefault(dp => dp.Item == p)?.OverridePunchingOffset;
         dOffset = offset ?? dOffset;
         // Circles become 25-point outlines of radius plus dOffset, IShape supports are treated as
         // a width-by-height rectangle, and any other shape leaves the list empty.
         if (p.Shape == PointSupportShape.Circle)
            BoundaryCreator.CreateCircle(new Point3D(p.X, p.Y), p.Radius + dOffset, ref boundary, 25);
         else if (p.Shape == PointSupportShape.Rectangle)
            BoundaryCreator.CreateRectangle(new Point3D(p.X, p.Y), p.Width + 2 * dOffset, p.Height + 2 * dOffset, ref boundary, 0);
         else if (p.Shape == PointSupportShape.Square)
            BoundaryCreator.CreateSquare(new Point3D(p.X, p.Y), p.Width + 2 * dOffset, ref boundary, 0);
         else if (p.Shape == PointSupportShape.IShape)
         {
            BoundaryCreator.CreateRectangle(new Point3D(p.X, p.Y), p.Width + 2 * dOffset, p.Height + 2 * dOffset, ref boundary, 0);
         }
         // An empty list has no vertices outside the boundary, so it counts as Interior and is
         // returned empty.
         var psLoc = PerimeterLocationStatus(p, boundary);
         if (psLoc == ETVertexLocation.Interior)
         {
            return boundary;
         }
         else if (psLoc == ETVertexLocation.Outside_Boundary)
         {
            // A support outside every boundary gets an empty outline.
            boundary.Clear();
            return boundary;
         }
         else
         {
            // Edge and Corner cases are handled alike: clipped to the slab, or an empty outline
            // plus a debug assertion when clipping fails.
            List<IPoint3D> combinedBoundaryAfterIntersection = new List<IPoint3D>();
            if (HasABoundaryAt(p) && IntersectWithOverallBoundary(boundary, out combinedBoundaryAfterIntersection))
            {
               return combinedBoundaryAfterIntersection;
            }
            boundary.Clear();
            Debugging.AssertCondition(false, "Could not intersect boundaries in point support perimeter");
            return boundary;
         }
      }
      /// <summary>
      /// Same flow as the point-support version, except shapes are rotated by the load point's
      /// Theta and octagons become eight-sided polygons of radius plus dOffset.
      /// </summary>
      private List<IPoint3D> PunchingPerimeterPoints(LoadPoint c, double dOffset)
      {
         List<IPoint3D> boundary = new List<IPoint3D>();
         var offset = mDesignPoints.FirstOrDefault(dp => dp.Item == c)?.OverridePunchingOffset;
         dOffset = offset ?? dOffset;
         if (c.Shape == LoadPointShape.Circle)
            BoundaryCreator.CreateCircle(new Point3D(c.X, c.Y), c.Radius + dOffset, ref boundary, 25);
         else if (c.Shape == LoadPointShape.Rectangle)
            BoundaryCreator.CreateRectangle(new Point3D(c.X, c.Y), c.Width + 2 * dOffset, c.Height + 2 * dOffset, ref boundary, c.Theta);
         else if (c.Shape == LoadPointShape.Square)
            BoundaryCreator.CreateSquare(new Point3D(c.X, c.Y), c.Width + 2 * dOffset, ref boundary, c.Theta);
         else if (c.Shape == LoadPointShape.Octagon)
            BoundaryCreator.CreatePolygon(new Point3D(c.X, c.Y), c.Radius + dOffset, 8, ref boundary, c.Theta);
         var psLoc = PerimeterLocationStatus(c, boundary);
         if (psLoc == ETVertexLocation.Interior)
         {
            return boundary;
         }
         else if (psLoc == ETVertexLocation.Outside_Boundary)
         {
            boundary.Clear();
            return boundary;
         }
         else
         {
            List<IPoint3D> combinedBoundaryAfterIntersection = new List<IPoint3D>();
            if (HasABoundaryAt(c) && IntersectWithOverallBoundary(boundary, out combinedBoundaryAfterIntersection))
            {
               return combinedBoundaryAfterIntersection;
            }
            boundary.Clear();
            Debugging.AssertCondition(false, "Could not intersect boundaries in point support perimeter");
            return boundary;
         }
      }
      /// <summary>
      /// Counts the perimeter vertices that miss the boundary area: none gives Interior, one or two
      /// give Edge, three or more give Corner. Example: a square perimeter overhanging a slab edge
      /// by two corners is Edge; a 25-point circle with 7 points outside is Corner.
      /// </summary>
      public ETVertexLocation PerimeterLocationStatus(IPoint3D center, List<IPoint3D> b)
      {
         if (HasABoundaryAt(center))
         {
            int cnt = 0;
            for (int i = 0; i < b.Count; i++)
            {
               IPoint3D point1 = b[i];
               if (Boundary.HitTest(point1) != ETAreaHit.AREA_HIT)
               {
                  cnt += 1;
               }
            }
            if (cnt == 0)
            {
               return ETVertexLocation.Interior;
            }
            else if (cnt <= 2)
            {
               return ETVertexLocation.Edge;
            }
            else
            {
               return ETVertexLocation.Corner;
            }
         }
         else
         {
            return ETVertexLocation.Outside_Boundary;
         }
      }
      /// <summary>
      /// resultOfMerge always holds a list; when false is returned it is a copy of the input
      /// outline.
      /// </summary>
      private bool IntersectWithOverallBoundary(List<IPoint3D> boundary2, out List<IPoint3D> resultOfMerge)
      {
         // With no boundary at all, the outline is accepted unclipped and reported as success.
         if (!Boundary.HasABoundary)
         {
            resultOfMerge = new List<IPoint3D>(boundary2);
            return true;
         }
         Polygon3D newpoly2 = new Polygon3D(boundary2);
         if (!newpoly2.IsWellDefined)
         {
            resultOfMerge = new List<IPoint3D>(boundary2);
            return false;
         }
         // A centroid outside every boundary area likewise keeps the outline unclipped but reports
         // success.
         var boundaryArea = Boundary.BoundaryAt(newpoly2.Centroid);
         if (boundaryArea is null)
         {
            resultOfMerge = new List<IPoint3D>(boundary2);
            return true;
         }
         // Clip returns the piece containing the centroid; if none does, the input copy is
         // returned with false.
         var rc = Clip(newpoly2.Centroid, newpoly2);
         if (rc is not null)
         {
            resultOfMerge = rc.CornerPoints.ToList();
            return true;
         }
         resultOfMerge = new List<IPoint3D>(boundary2);
         return false;
      }
      /// <summary>
      /// Intersects the polygon with the model's outside boundary, subtracts the holes of every
      /// mesh area, and returns the first resulting piece that contains item; any failed step
      /// yields null.
      /// </summary>
      private IPolygon3D? Clip(IPoint3D item, IPolygon3D boundary)
      {
         var outsideBoundary = mModel.Boundary.OutsideBoundary;
         if (outsideBoundary is null) return null;
         var poly = Polygon3D.TryConstructPolygon3D(outsideBoundary);
         if (poly is null) return null;
         if (!Polygon3DClipper.Default.Intersect(poly, boundary, out List<Polygon3D>? intPolys))
            return null;
         var clippedPolys = Polygon3DClipper.Default.Subtract(intPolys, mModel.Boundary.MeshAreas.SelectMany(c => c.Holes).ToList());
         if (clippedPolys is not null && clippedPolys.Any())
         {
            return clippedPolys.Select(c => c.Item1).FirstOrDefault(p => p.IsPointContained(item, true));
         }
         return null;
      }
      /// <summary>
      /// Every boundary lookup in this class passes true as the second argument.
      /// </summary>
      private bool HasABoundaryAt(IPoint3D pt)
      {
         return mModel.HasABoundaryAt(pt, true);
      }
      #region Readonly Access
      private ModelBoundary Boundary => mModel.Boundary;
      private double MinD(IPoint3D pt) => mModel.MinD(pt, false);
      /// <summary>
      /// Lines are measured at their midpoint, so a member gets a single MinD value.
      /// </summary>
      private double MinD(ILine3D l) => mModel.MinD(l.MidPoint(), false);
      #endregion
      /// <summary>
      /// Yields four corners of the box's XY face in order around it, starting from the maximum and
      /// minimum points and offsetting each by Width along X.
      /// </summary>
      internal static IEnumerable<IPoint3D> Points(IBox3D box)
      {
         Debugging.AssertObject(box, "box sent to Points");
         yield return box.MaximumPoint;
         yield return box.MaximumPoint.WithAdd(-box.Width(), 0, 0);
         yield return box.MinimumPoint;
         yield return box.MinimumPoint.WithAdd(box.Width(), 0, 0);
      }
      /// <summary>
      /// True when the line crosses the polygon edge at least once; a null crossing list counts as
      /// no crossing.
      /// </summary>
      internal static bool IsIntersecting(IPolygon3D boundary, ILine3D line)
      {
         var crossings = boundary.GetAllBoundaryCrossings(line, true);
         return crossings != null && crossings.Count > 0;
      }
   }
}
#nullable restore
