/*
 * Copies structure objects together with their loads, and splits plates into smaller plates while
 * spreading their loads over the pieces. Both operations wrap their work in one Change opened by
 * StartModelChange and closed by FinishModelChange, so everything in between is recorded against
 * that single change. Copying first asks the model for a CopyMap of original-to-copy pairs. It
 * then collects load and target pairs in a LoadToObjectCopier and hands them to the load manager
 * in one call. Splitting walks each plate of a PlateSplitter, records the plate's removal and adds
 * the child plates, passing each child a weight matrix used to rebuild the original's loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using Application = System.Windows.Forms.Application;

namespace IXRARIX.VisualAnalysis.Data
{
    public partial class VAProject
	{
        #region Copy methods

        /// <summary>
        /// Copies the given model objects and, depending on the copy settings, their related or selected loads.
        /// </summary>
        private Change CopyModelAndLoads(IEnumerable<StructureObject> itemsToCopy, IEnumerable<Load> loadsToCopy, CopyInformation copyInformation, CancelTaskProgress progress)
        {
            // The change opened here is passed to GenerateCopies and CopyLoadsToOtherObjects, and
            // it is closed at the end whichever branch runs.
            Change change = StartModelChange();
            // copyMap pairs each original object with its new copy, grouped by type; the load
            // branches below only read it.
            CopyMap copyMap = mModel.GenerateCopies(itemsToCopy, copyInformation, change, progress);

            // Loads are copied only when model copying left no ErrorMsg. In this mode every load
            // observing an original is repeated on that original's copy, and loadsToCopy is not
            // read.
            if (change.ErrorMsg == null && copyInformation.What == CopyInformation.WhatToCopy.ModelAndAllRelatedLoads)
            {
                // Each copy set pairs one load with the list of objects it should be placed on; in
                // this branch that list holds only the single copy.
                LoadToObjectCopier copier = new LoadToObjectCopier();

                foreach (var (original, copy) in copyMap.Get<Node>())
                {
                    // Related loads are the original's observers of the load type; a node without
                    // loads adds no set.
                    List<NodeLoad> nodeLoads = FindRelatedLoads<Node, NodeLoad>(original);
                    if (nodeLoads != null && nodeLoads.Count > 0)
                    {
                        List<Node> targets = new List<Node> { copy };
                        foreach (NodeLoad load in nodeLoads)
                            copier.NodeCopySets.Add(Tuple.Create(load, targets));
                    }
                }

                // Member and plate loads follow the same pattern as node loads.
                foreach (var (original, copy) in copyMap.Get<Member>())
                {
                    List<MemberLoad> memberLoads = FindRelatedLoads<Member, MemberLoad>(original);
                    if (memberLoads != null && memberLoads.Count > 0)
                    {
                        List<Member> targets = new List<Member> { copy };
                        foreach (MemberLoad load in memberLoads)
                            copier.MemberCopySets.Add(Tuple.Create(load, targets));
                    }
                }

                foreach (var (original, copy) in copyMap.Get<Plate>())
                {
                    List<PlateLoad> plateLoads = FindRelatedLoads<Plate, PlateLoad>(original);
                    if (plateLoads != null && plateLoads.Count > 0)
                    {
                        List<Plate> targets = new List<Plate> { copy };
                        foreach (PlateLoad load in plateLoads)
                            copier.PlateCopySets.Add(Tuple.Create(load, targets));
                    }
                }

                // Areas carry two kinds of load: area loads go straight onto the copy, while side
                // loads need the copy's matching side.
                foreach (var (original, copy) in copyMap.Get<Area>())
                {
                    List<AreaLoad> areaLoads = FindRelatedLoads<Area, AreaLoad>(original);
                    if (areaLoads != null && areaLoads.Count > 0)
                    {
                        List<Area> targets = new List<Area> { copy };
                        foreach (AreaLoad load in areaLoads)
                            copier.AreaCopySets.Add(Tuple.Create(load, targets));
                    }

                    // A side load sits on an AreaSide, so the line on the copy that corresponds to
                    // the load's side on the original is computed, and the first AreaSide in the
                    // model close to that line becomes the target. If no corresponding side is
                    // found, or no AreaSide is close, that side load is not copied.
                    List<AreaSideLoad> sideLoads = FindRelatedLoads<Area, AreaSideLoad>(original);
                    if (sideLoads != null && sideLoads.Count > 0)
                    {
                        foreach (AreaSideLoad load in sideLoads)
                        {
                            if (original.CorrespondingSide(load.Side, copy, out Line3D copiedSide))
                            {
                                foreach (AreaSide side in mModel.AreaSides)
                                {
                                    // IsClose is called with true here and with false in the
                                    // selected-loads branch; the first close side wins and the
                                    // search stops.
                                    if (side.IsClose(copiedSide, true))
                                    {
                                        copier.AreaSideCopySets.Add(Tuple.Create(load, new List<AreaSide> { side }));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // All collected sets are applied in one call; superimposed reports whether a
                // copied load landed on top of an existing load.
                mLoadManager.CopyLoadsToOtherObjects(copier, progress, change, out bool superimposed);
                // The prompt appears only while wantSuperpositionMessage is set; answering No
                // clears the flag so later copies stay silent, and Yes keeps it.
                if (superimposed && wantSuperpositionMessage
                    && MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                       Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    wantSuperpositionMessage = false;
                }
            }
            else if (change.ErrorMsg == null && copyInformation.What == CopyInformation.WhatToCopy.ModelAndSelectedLoads)
            {
                // In selected-loads mode only loads in loadsToCopy are repeated, and only onto
                // copies whose original is the object that load sits on.
                LoadToObjectCopier copier = new LoadToObjectCopier();

                // Each load is matched by type against copies of its own kind. A load whose object
                // was not copied finds no pair and adds no set, and a load of none of the five
                // types is skipped.
                foreach (Load load in loadsToCopy)
                {
                    if (load is NodeLoad nodeLoad)
                    {
                        foreach (var (original, copy) in copyMap.Get<Node>())
                        {
                            // Matching is by reference, so a copy is a target only when its
                            // original is the very node the load refers to.
                            if (ReferenceEquals(original, nodeLoad.Node))
                                copier.NodeCopySets.Add(Tuple.Create(nodeLoad, new List<Node> { copy }));
                        }
                        continue;
                    }

                    if (load is MemberLoad memberLoad)
                    {
                        foreach (var (original, copy) in copyMap.Get<Member>())
                        {
                            if (ReferenceEquals(original, memberLoad.Member))
                                copier.MemberCopySets.Add(Tuple.Create(memberLoad, new List<Member> { copy }));
                        }
                        continue;
                    }

                    if (load is PlateLoad plateLoad)
                    {
                        foreach (var (original, copy) in copyMap.Get<Plate>())
                        {
                            if (ReferenceEquals(original, plateLoad.Plate))
                                copier.PlateCopySets.Add(Tuple.Create(plateLoad, new List<Plate> { copy }));
                        }
                        continue;
                    }

                    if (load is AreaLoad areaLoad)
                    {
                        foreach (var (original, copy) in copyMap.Get<Area>())
                        {
                            if (ReferenceEquals(original, areaLoad.Area))
                                copier.AreaCopySets.Add(Tuple.Create(areaLoad, new List<Area> { copy }));
                        }
                        continue;
                    }

                    if (load is AreaSideLoad sideLoad)
                    {
                        // Area copies are not matched to the load's area by reference here; each
                        // area copy is tried in turn with CorrespondingSide.
                        foreach (var (original, copy) in copyMap.Get<Area>())
                        {
                            bool found = false;
                            if (original.CorrespondingSide(sideLoad.Side, copy, out Line3D copiedSide))
                            {
                                foreach (AreaSide side in mModel.AreaSides)
                                {
                                    if (side.IsClose(copiedSide, false))
                                    {
                                        copier.AreaSideCopySets.Add(Tuple.Create(sideLoad, new List<AreaSide> { side }));
                                        found = true;
                                        break;
                                    }
                                }
                                // Breaking the outer loop after the first match gives each
                                // selected side load at most one target, even if several area
                                // copies could match.
                                if (found)
                                    break;
                            }
                        }
                    }
                }

                // Same application and superposition prompt as in the related-loads branch.
                mLoadManager.CopyLoadsToOtherObjects(copier, progress, change, out bool superimposed);
                if (superimposed && wantSuperpositionMessage
                    && MessageBox.Show("Copied loads were superimposed on existing loads.  Do you want to continue seeing these messages?",
                                       Application.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    wantSuperpositionMessage = false;
                }
            }

            // Reached in every copy mode, including when GenerateCopies set ErrorMsg, so the
            // returned change has been finished.
            FinishModelChange(change);
            return change;
        }

        /// <summary>
        /// True when at least one object has a load among its observers; Any stops at the first
        /// such object.
        /// </summary>
        private bool HaveAnyReferencedLoads(IEnumerable<StructureObject> objects)
        {
            return objects.Any(item => FindRelatedLoads<StructureObject, Load>(item).Count > 0);
        }

        /// <summary>
        /// Filters observers with an as-cast, so observers of other types drop out; the result is a
        /// new list that is empty, not null, when nothing matches.
        /// </summary>
        private List<TLoad> FindRelatedLoads<TModel, TLoad>(TModel modelObject)
            where TModel : StructureObject
            where TLoad : Load
        {
            return modelObject.GetObservers()
                              .Select(observer => observer as TLoad)
                              .Where(load => load != null)
                              .ToList();
        }

        #endregion

        #region Split methods

        /// <summary>
        /// Splits the selected plates to the specified level.
        /// </summary>
        /// <param name="splitter">The data on the desired split levels</param>
        /// <param name="progress">The class that shows progress amount and handles the cancellation of the operation</param>
        /// <returns>The change representing this operation</returns>
        public Change SplitPlates(PlateSplitter splitter, CancelTaskProgress progress)
        {
            // One change covers every plate, so splitting all selected plates is recorded as a
            // single operation.
            Change change = StartModelChange();

            //Creates all of the new plates with the correct positions, and transfers any loads
            Counter counter = new Counter(progress, "Splitting Plate", splitter.Plates.Count);
            // CheckIn advances the progress counter once per plate, before that plate is split.
            foreach (var plate in splitter.Plates)
            {
                counter.CheckIn();
                // Every plate gets the same division counts; a triangle uses only DivisionsX.
                SplitPlate(plate, splitter.DivisionsX, splitter.DivisionsY, progress, change);
            }

            FinishModelChange(change);
            return change;
        }

        //Creates all of the plates on the new mesh, updates all of the loads, then removes the old plate
        private void SplitPlate(Plate p, int xCount, int yCount, CancelTaskProgress progress, Change change)
        {
            // This is a deferred LINQ query. It is re-evaluated each time
            // TransferLoadsToChildPlate enumerates it, so it reflects the load list at that
            // moment. The loads on this plate are taken.
            var applicableLoads = LoadManager.Loads.Where((load) => load.DataElement == p);
            // Both shapes use these three nodes; the fourth node is read only for quads.
            IPoint3D points0 = p.ReferencedNode(0);
            IPoint3D points1 = p.ReferencedNode(1);
            IPoint3D points2 = p.ReferencedNode(2);
            int modifier = 0;
            // Ten suffix characters for making child names unique; modifier indexes into this
            // string and each naming loop stops after the tenth.
            string modifiers = ".-:_;*,#%+";
            // Child names are built from the original plate's name.
            string nodeName = p.Name;
            // Load-transfer weights: row r is original node r and column c is corner c of the
            // child plate. The same array is overwritten for each child; in the triangle branch
            // row 3 and column 3 are never written and stay zero.
            double[,] matrix = new double[4, 4];
            // The original's removal is recorded in the change before any child is added.
            change.Remove(p);

            #region Triangle Splitting
            // Strip i lies between the points at fractions (i-1)/xCount and i/xCount along the
            // edges from node 0 to nodes 1 and 2. Strip i holds i upright triangles and i - 1
            // inverted ones, so xCount = 2 gives 1 + 3 = 4 children, and xCount = n gives n * n.
            if (p.IsATriangle)
            {
                for (int i = 1; i <= xCount; i++)
                {
                    // Cancellation is checked once per strip here and once per cell for quads, and
                    // it surfaces as an exception.
                    progress.ThrowIfCanceled();
                    // S1 points bound the outer side of strip i and S2 points its inner side; for
                    // i = 1 both inner points are taken at fraction 0 of their edges.
                    Point3D _downS1 = PointLocation(points0, points1, i / (double)xCount);
                    Point3D _upS1 = PointLocation(points0, points2, i / (double)xCount);
                    Point3D _downS2 = PointLocation(points0, points1, (i - 1) / (double)xCount);
                    Point3D _upS2 = PointLocation(points0, points2, (i - 1) / (double)xCount);
                    for (int j = 0; j <= i - 1; j++)
                    {
                        // Equally spaced nodes which are created for the new plate
                        double _stap2;
                        // Upright triangle j has one corner on the inner line at j/(i-1) and two
                        // on the outer line at j/i and (j+1)/i. With i = 1 the inner line has only
                        // one position, so its fraction is fixed at 0.
                        if ((i - 1) <= 0) _stap2 = 0;
                        else _stap2 = j / (double)(i - 1);
                        Point3D _midPoint = PointLocation(_downS2, _upS2, _stap2);

                        double _stap1, _stap3;
                        if (i <= 0)
                        {
                            _stap1 = 0;
                            _stap3 = 0;
                        }
                        else
                        {
                            _stap1 = j / (double)i;
                            _stap3 = (j + 1) / (double)i;
                        }
                        Point3D _upMidPoint = PointLocation(_downS1, _upS1, _stap1);
                        Point3D _upMidPoint2 = PointLocation(_downS1, _upS1, _stap3);
                        List<Point3D> _points = new List<Point3D>();
                        _points.Add(new Point3D(_midPoint.X, _midPoint.Y, _midPoint.Z));
                        _points.Add(new Point3D(_upMidPoint.X, _upMidPoint.Y, _upMidPoint.Z));
                        _points.Add(new Point3D(_upMidPoint2.X, _upMidPoint2.Y, _upMidPoint2.Z));

                        // Calculates the distribution factors
                        double distance1 = points0.DistanceTo(_downS2);
                        double distance2 = points0.DistanceTo(_downS1);
                        double distanceDouble = points0.DistanceTo(points1);

                        double distanceDown1 = _downS2.DistanceTo(_midPoint);
                        double distanceUp1 = _upS2.DistanceTo(_midPoint);

                        double distanceUp2 = _downS1.DistanceTo(_upMidPoint);
                        double distanceBoth1 = _downS1.DistanceTo(_upMidPoint2);
                        double distanceBoth = _downS1.DistanceTo(_upS1);

                        // Calculates the load factors for the new plates
                        matrix[0, 0] = (distanceDouble - distance1) / distanceDouble;
                        // Row 0 depends only on which cut line a corner lies on: 1 -
                        // distance1/distanceDouble for the inner corner (column 0) and 1 -
                        // distance2/distanceDouble for the two outer corners.
                        matrix[0, 1] = (distanceDouble - distance2) / distanceDouble;
                        matrix[0, 2] = (distanceDouble - distance2) / distanceDouble;

                        // Rows 1 and 2 split the remaining share between nodes 1 and 2 by where
                        // the corner sits along its cut line; the guard covers an inner line with
                        // no length. Example: xCount = 2, i = 2, j = 0 gives column 0 = (0.5, 0.5,
                        // 0), column 1 = (0, 1, 0) and column 2 = (0, 0.5, 0.5) for nodes 0, 1 and
                        // 2.
                        if (distanceUp1 + distanceDown1 > 0)
                            matrix[1, 0] = distance1 / distanceDouble * (distanceUp1 / (distanceUp1 + distanceDown1));
                        else
                            matrix[1, 0] = 0;
                        matrix[1, 1] = distance2 / distanceDouble * ((distanceBoth - distanceUp2) / distanceBoth);
                        matrix[1, 2] = distance2 / distanceDouble * ((distanceBoth - distanceBoth1) / distanceBoth);

                        if (distanceUp1 + distanceDown1 > 0)
                            matrix[2, 0] = distance1 / distanceDouble * (distanceDown1 / (distanceUp1 + distanceDown1));
                        else
                            matrix[2, 0] = 0;
                        matrix[2, 1] = distance2 / distanceDouble * (distanceUp2 / distanceBoth);
                        matrix[2, 2] = distance2 / distanceDouble * (distanceBoth1 / distanceBoth);

                        // Adds a number or letter to the end of the plate name and confirms that it isn't taken
                        modifier = 0;
                        bool newNameAvailable = false;
                        string newPlateName = "";
                        // Tries name + suffix + i + '-' + j with each suffix in turn. For plate P
                        // with i = 2, j = 0, the first try is P.2-0. The first name not used by
                        // any model plate is taken; if all ten are taken, newNameAvailable stays
                        // false.
                        do
                        {
                            newPlateName = string.Format("{0}{1}{2}-{3}", nodeName, modifiers[modifier], i, j);
                            if (mModel.Plates.FirstOrDefault(temp => temp.Name == newPlateName) == null)
                            {
                                newNameAvailable = true;
                                break;
                            }
                            modifier += 1;
                        } while (modifier < 10);

                        // Creates and adds the new plate
                        Plate plate = new Plate(p);
                        // Only a free candidate replaces the Name the child received from new
                        // Plate(p).
                        if (newNameAvailable)
                        {
                            plate.Name = newPlateName;
                        }
                        // The child is added under plate.Name, with its corners in the order the
                        // matrix columns use.
                        mModel.AddPlate(_points, plate.Name, plate, change);

                        // Recreates all of the original plate's loads
                        TransferLoadsToChildPlate(newPlateName, applicableLoads, matrix, change);
                    }

                    // Creates the second plate in each split since triangle plates aren't flat but the same
                    for (int j = 0; j <= i - 2; j++)
                    {
                        // Inverted triangle j fills the gap between upright triangles j and j + 1.
                        // It has one corner on the outer line at (j+1)/i and two on the inner line
                        // at j/(i-1) and (j+1)/(i-1). For i = 1 this loop does not run.
                        double _stap2, _stap3;
                        if ((i - 1) <= 0)
                        {
                            _stap2 = 0;
                            _stap3 = 0;
                        }
                        else
                        {
                            _stap2 = j / (double)(i - 1);
                            _stap3 = (j + 1) / (double)(i - 1);
                        }
                        Point3D _downMidPoint = PointLocation(_downS1, _upS1, (j + 1) / (double)i);
                        Point3D _upMidPoint = PointLocation(_downS2, _upS2, _stap2);
                        Point3D _upMidPoint2 = PointLocation(_downS2, _upS2, _stap3);
                        // Corners go outer, inner at (j+1), then inner at j. Column 0 is therefore
                        // the outer corner, column 1 is _upMidPoint2 and column 2 is _upMidPoint,
                        // matching the distances used below.
                        List<Point3D> points = new List<Point3D>();
                        points.Add(new Point3D(_downMidPoint.X, _downMidPoint.Y, _downMidPoint.Z));
                        points.Add(new Point3D(_upMidPoint2.X, _upMidPoint2.Y, _upMidPoint2.Z));
                        points.Add(new Point3D(_upMidPoint.X, _upMidPoint.Y, _upMidPoint.Z));
                        double distance1 = points0.DistanceTo(_downS2);
                        double distance2 = points0.DistanceTo(_downS1);
                        double distanceDouble = points0.DistanceTo(points1);

                        double distanceDown1 = _downS2.DistanceTo(_upMidPoint2);
                        double distanceUp1 = _downS2.DistanceTo(_upMidPoint);

                        double distanceUp2 = _downS1.DistanceTo(_downMidPoint);
                        double distanceDown2 = _downMidPoint.DistanceTo(_upS1);
                        double distanceBoth = _downS2.DistanceTo(_upS2);

                        // The outer corner takes 1 - distance2/distanceDouble from node 0, and the
                        // inner corners take 1 - distance1/distanceDouble. The rest is split
                        // between nodes 1 and 2 as in the upright case.
                        matrix[0, 0] = (distanceDouble - distance2) / distanceDouble;

                        matrix[1, 0] = distance2 / distanceDouble * (distanceDown2 / (distanceDown2 + distanceUp2));
                        matrix[2, 0] = distance2 / distanceDouble * (distanceUp2 / (distanceDown2 + distanceUp2));

                        // When the inner line has no length, every inner-corner entry is set to
                        // zero, the node 0 row included, instead of dividing by distanceBoth.
                        if (distanceBoth.NotZero())
                        {
                            matrix[0, 1] = (distanceDouble - distance1) / distanceDouble;
                            matrix[0, 2] = (distanceDouble - distance1) / distanceDouble;

                            matrix[1, 1] = distance1 / distanceDouble * ((distanceBoth - distanceDown1) / distanceBoth);
                            matrix[1, 2] = distance1 / distanceDouble * ((distanceBoth - distanceUp1) / distanceBoth);

                            matrix[2, 1] = distance1 / distanceDouble * (distanceDown1 / distanceBoth);
                            matrix[2, 2] = distance1 / distanceDouble * (distanceUp1 / distanceBoth);
                        }
                        else
                        {
                            matrix[0, 1] = 0;
                            matrix[0, 2] = 0;

                            matrix[1, 1] = 0;
                            matrix[1, 2] = 0;

                            matrix[2, 1] = 0;
                            matrix[2, 2] = 0;
                        }

                        modifier = 0;
                        bool newNameAvailable = false;
                        string newPlateName = "";
                        do
                        {
                            // Candidates repeat those of the upright triangle with the same i and
                            // j. When that name is already held by a plate in mModel.Plates, the
                            // next suffix is tried, for example P-2-0 after P.2-0.
                            newPlateName = string.Format("{0}{1}{2}-{3}", nodeName, modifiers[modifier], i, j);
                            if (mModel.Plates.FirstOrDefault(temp => temp.Name == newPlateName) == null)
                            {
                                newNameAvailable = true;
                                break;
                            }
                            modifier += 1;
                        } while (modifier < 10);

                        Plate plate = new Plate(p);
                        if (newNameAvailable)
                        {
                            plate.Name = newPlateName;
                        }
                        mModel.AddPlate(points, plate.Name, plate, change);

                        //Recreates all of the original plate's loads
                        TransferLoadsToChildPlate(newPlateName, applicableLoads, matrix, change);
                    }
                }
                // Triangles end here; the quad code below needs a fourth node.
                return;
            }
            #endregion

            #region Rectangle Splitting
            // A quad is split into an xCount by yCount grid. Edges 0-1 and 3-2 are cut into xCount
            // steps, and each cut between them is divided into yCount cells.
            IPoint3D points3 = p.ReferencedNode(3);

            for (int i = 1; i <= xCount; i++)
            {
                for (int j = 1; j <= yCount; j++)
                {
                    progress.ThrowIfCanceled();
                    List<Point3D> corners = new List<Point3D>();

                    #region Corners of each new plate
                    // Equally spaced nodes which are created for the new plate
                    int stepx = i - 1;
                    int stepy = j - 1;

                    // for each plate that is created it is neccesary to calculate the loadfactors of the nodes
                    for (int spr = 0; spr < 4; spr++)
                    {
                        // First find the starting and ending points of all vertical cuts. This way we can calculate the coordinates of each node later.
                        switch (spr)
                        {
                            // Corners are collected counter-clockwise in the same order as the
                            // original nodes, (i-1,j-1), (i,j-1), (i,j), (i-1,j), so each column of
                            // the matrix matches a corner of the new plate.
                            case 0:
                                stepx = i - 1;
                                stepy = j - 1;
                                break;
                            case 1:
                                stepx = i;
                                stepy = j - 1;
                                break;
                            case 2:
                                stepx = i;
                                stepy = j;
                                break;
                            case 3:
                                stepx = i - 1;
                                stepy = j;
                                break;
                        }
                        // s = stepx/xCount places the points on edges 0-1 and 3-2, and t =
                        // stepy/yCount places the corner between them; the distances below recover
                        // s and t as ratios.
                        Point3D _down1 = PointLocation(points0, points1, stepx / (double)xCount);
                        Point3D _up1 = PointLocation(points3, points2, stepx / (double)xCount);
                        Point3D _middle = PointLocation(_down1, _up1, stepy / (double)yCount);
                        corners.Add(new Point3D(_middle.X, _middle.Y, _middle.Z));

                        // For each node in the plate we need to calculate the degree of distribution over the other nodes (called loadfactor)
                        // the nodeskale is x in this case and the degree in which the load is divided across the node is defined in this case as:
                        // 1 / n(distance between this plate and the total distance), in which n represents in which plate we are.
                        double distance1 = points0.DistanceTo(_down1);
                        // distance2/(distance1 + distance2) is 1 - s, and
                        // distanceDouble2/(distanceDouble1 + distanceDouble2) is 1 - t. The four
                        // rows are therefore (1-s)(1-t), s(1-t), st and (1-s)t, which sum to 1 for
                        // each corner.
                        double distance2 = points1.DistanceTo(_down1);
                        double distanceDouble1 = _down1.DistanceTo(_middle);
                        double distanceDouble2 = _up1.DistanceTo(_middle);

                        // Rectangle factor layout is the triangle one: the row is the original
                        // node 0 to 3 and the column is the new corner (spr). These
                        // are bilinear weights. Example: xCount = yCount = 2, corner at stepx = 1,
                        // stepy = 1 gives 0.5 * 0.5 = 0.25 for each of the four original nodes.
                        matrix[0, spr] = distance2 / (distance1 + distance2) * (distanceDouble2 / (distanceDouble1 + distanceDouble2));
                        matrix[1, spr] = distance1 / (distance1 + distance2) * (distanceDouble2 / (distanceDouble1 + distanceDouble2));
                        matrix[2, spr] = distance1 / (distance1 + distance2) * (distanceDouble1 / (distanceDouble1 + distanceDouble2));
                        matrix[3, spr] = distance2 / (distance1 + distance2) * (distanceDouble1 / (distanceDouble1 + distanceDouble2));
                    }
                    #endregion

                    modifier = 0;
                    bool newNameAvailable = false;
                    string newPlateName = "";
                    do
                    {
                        // Quad names put the suffix before both indices. For plate P and cell i =
                        // 2, j = 3, the first try is P.2.3.
                        newPlateName = string.Format("{0}{1}{2}{3}{4}", nodeName, modifiers[modifier], i, modifiers[modifier], j);
                        if (mModel.Plates.FirstOrDefault(temp => temp.Name == newPlateName) == null)
                        {
                            newNameAvailable = true;
                            break;
                        }
                        // Clearing the candidate means that when all ten names are taken,
                        // newPlateName is empty, and the transfer below receives that empty
                        // string.
                        newPlateName = "";
                        modifier += 1;
                    } while (modifier < 10);

                    // Creates and adds the new plate
                    Plate plate = new Plate(p);
                    if (newNameAvailable)
                    {
                        plate.Name = newPlateName;
                    }
                    // Corners were added in spr order, so column spr of the matrix belongs to
                    // corners[spr].
                    mModel.AddPlate(corners, plate.Name, plate, change);

                    // Recreates all of the original plate's loads
                    TransferLoadsToChildPlate(newPlateName, applicableLoads, matrix, change);
                }
            }
            #endregion
        }
        #endregion
    }
}
