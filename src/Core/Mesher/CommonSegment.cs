using System;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
    /// <summary>
    /// A common segment is shared by two or more areas.  It can also contain points that
    /// form additional constraints on area formed by the mapped mesher.
    /// </summary>
    public class CommonSegment
    {
        #region Private Members

        /// <summary>
        /// the common line
        /// </summary>
        private Line3D mLine;

        /// <summary>
        /// an array of points that split the line internally
        /// </summary>
        private List<Point3D> mInternalPointArray;

        /// <summary>
        /// an array of area mAreaArray sharing the line
        /// </summary>
        private List<MeshArea> mAreaArray;

        /// <summary>
        /// an array of points that make up the index into the array below
        /// </summary>
        private List<IPoint3D> mConstraintPoints;

        /// <summary>
        /// an array of segment counts that that are the constraint for segment starting at index to index + mConstraintCount[index]
        /// </summary>
        private List<Int32> mConstraintCounts;
        #endregion

        #region Constructors
        /// <summary>
	    /// create a common segment
	    /// </summary>
	    /// <param name="_p1">the starting point</param>
	    /// <param name="_p2">the ending point</param>
        public CommonSegment(IPoint3D _p1, IPoint3D _p2)                                        
	    {
		    mInternalPointArray = new List<Point3D>();
		    mAreaArray = new List<MeshArea>();
            mConstraintPoints = new List<IPoint3D>();
            mConstraintCounts = new List<Int32>();
		    mLine = new Line3D(_p1, _p2);
            // Zero length is rejected because every ratio along the line is divided by its length.
            Debugging.AssertCondition(!_p1.DistanceTo(_p2).IsZero(), "distance between endpoints must be positive"); 
	    }
        #endregion

        #region Public Properties

        /// <summary>
        /// the starting point of the common segment
        /// </summary>
		public IPoint3D StartPoint                                         
		{
			get
			{
				return mLine.StartPoint;
			}
		}

        /// <summary>
        /// the ending point of the common segment
        /// </summary>
        public IPoint3D EndPoint 
		{
			get
			{
				return mLine.EndPoint;
			}
		}

        /// <summary>
        /// the internal line that makes up the segment without redundant points
        /// </summary>
		public ILine3D Line      
		{
			get
			{
				return mLine;
			}
		}

        /// <summary>
        /// the area count
        /// </summary>
        public int AreaCount
        {
            get
            {
                return mAreaArray.Count;
            }
        }

        /// <summary>
        /// an iterator for mesh areas
        /// </summary>
        public IEnumerable<MeshArea> Areas
        {
            get
            {
                return this.mAreaArray;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
	    /// Adds a mesh area and an array of points on the line that are end points of 
	    /// areas, remnants of the original line or internal points.
	    /// </summary>
	    /// <param name="pArea">an area that is sharing this line</param>
	    /// <param name="information">array of PointInformation structures that references points on this line</param>        
        public void AddArea(MeshArea pArea, List<PointInformation> information)  
	    {
            Debugging.AssertCondition(pArea != null, "mesh area does not exist");
            // An area already present is not added twice, but its points are still merged into the
            // line.
            if (AreaIndex(pArea) < 0)
		    {
			    mAreaArray.Add(pArea);
            }
            
            for (int i = 0; i < information.Count; i++)
            {
                PointInformation pi = information[i];
                Debugging.AssertObject(pi.point, "bad PointInformation");
                // The ratio is 0 at the start and 1 at the end, and may fall outside that range.
                // Points that land on either end add nothing new and are skipped.
                double offset = Line.RatioFromStart(pi.point, true);
                if (!offset.IsZero() && !DoubleUtility.Equals(offset, 1.0))
                {
                    // A point before the start or past the end stretches the line. The old end
                    // point is kept as an internal point, so the divisions still honor it.
                    if (offset < 0.0)
                    {
                        SetStartPoint(pi.point);
                    }
                    else if (offset > 1.0)
                    {
                        SetEndPoint(pi.point);
                    }
                    else
                    {
                        AddPoint(pi.point);
                    }
                }
            }
	    }
        /// <summary>
        /// Removes a mesh area from the common segment
        /// </summary>
        /// <param name="pArea">the mesh area to remove</param>
        public void RemoveArea(MeshArea pArea)
        {
            for (int i = 0; i < AreaCount; i++)
            {
                if (Area(i) == pArea)
                {
                    RemoveArea(i);
                    return;
                }
            }
            // Reached only when the area was not found, and the list is left unchanged.
            Debugging.AssertCondition(false, "remove area failed");
        }

        /// <summary>
        /// Removes a mesh area from the common segment
        /// </summary>
        /// <param name="zeroBasedIndex">the mesh area index to remove</param>
        public void RemoveArea(int zeroBasedIndex)
        {
            Debugging.AssertCondition(zeroBasedIndex >= 0 && zeroBasedIndex < AreaCount, "area index not valid");
            // The bounds check repeats the assert so that an invalid index is ignored rather than
            // throwing when asserts are not active.
            if (zeroBasedIndex < 0 || zeroBasedIndex >= AreaCount)
            {
                return;
            }
            mAreaArray.RemoveAt(zeroBasedIndex);
        }

        /// <summary>
        /// Returns the mesh area at the specified index
        /// </summary>
        /// <param name="zeroBasedIndex">the area index</param>
        /// <returns>the area at that index</returns>
        public MeshArea Area(int zeroBasedIndex)
        {
            Debugging.AssertCondition(zeroBasedIndex >= 0 && zeroBasedIndex < AreaCount, "area index not valid");
			return mAreaArray[zeroBasedIndex];
        }

        /// <summary>
        /// finds the area
        /// </summary>
        /// <param name="pArea">the area to find</param>
        /// <returns>the index</returns>
        public int AreaIndex(MeshArea pArea)
        {
            for (int i = 0; i < AreaCount; i++)
            {
                if (Area(i) == pArea)
                {
                    return i;
                }
            }
            return -1;
        }

		/// <summary>
		/// reset the start of the common segment line
		/// </summary>
		/// <param name="point">the point</param>        
        public void SetStartPoint(IPoint3D point)
		{
			double offset = mLine.RatioFromStart(point, true);
            // The assert flags misuse in debug builds. The check that follows keeps release builds
            // from moving the start inward.
            Debugging.AssertCondition(offset < 0.0, "offset cannot be past current start point");
			if (offset >= 0.0)
			{
				return;
			}
			// The old start is stored before it is overwritten. This keeps it as a division
			// boundary once the line grows.
			AddPoint(mLine.StartPoint);
            mLine.StartPoint = point;
		}

		/// <summary>
		/// reset the end of the common segment line
		/// </summary>
		/// <param name="point">the point</param>        
        public void SetEndPoint(IPoint3D point)
		{
			double offset = mLine.RatioFromStart(point, true);
            Debugging.AssertCondition(offset > 1.0, "offset must lie beyond the end of the line");
            // Moving the end inward or onto itself is refused, which mirrors SetStartPoint.
            if (offset <= 1.0)
			{
				return;
			}
			AddPoint(mLine.EndPoint);
			mLine.EndPoint = point;
        }

        /// <summary>
        /// create constraint points based on the characteristic length
        /// </summary>
        /// <param name="elementSize">the characteristic length</param>
        /// <param name="existingNodes">nodes that provide additional constraints</param>
        public void CreateConstraintPoints(double elementSize, IEnumerable<IPoint3D>existingNodes)
        {
            mConstraintCounts.Clear();
            mConstraintPoints.Clear();
            Int32 internalPointCount = mInternalPointArray.Count;
            Double[] internalPointRatios = new Double[internalPointCount+1];
            if (internalPointCount > 0)
            {
               // 
               // sort the internal line points from near start point to near end point
               // 
                for (int i = 0; i < internalPointCount; i++)
                {
                    // Ratios are recomputed here rather than stored when points are added, because
                    // SetStartPoint and SetEndPoint change the line and so shift every earlier
                    // ratio.
                    internalPointRatios[i] = mLine.RatioFromStart(mInternalPointArray[i], true);
                    // Comparing the new entry against each earlier one and swapping whenever it is
                    // smaller leaves the first i+1 entries in ascending order. Points and ratios
                    // are swapped together so that index i still pairs a point with its own ratio.
                    for (int j = 0; j < i; j++)
                    {
                        if (internalPointRatios[i] < internalPointRatios[j])
                        {
                            Point3D pointI = new Point3D(mInternalPointArray[i]);
                            Point3D pointJ = new Point3D(mInternalPointArray[j]);
                            mInternalPointArray[j] = pointI;
                            mInternalPointArray[i] = pointJ;
                            double offsetSwap = internalPointRatios[j];
                            internalPointRatios[j] = internalPointRatios[i];
                            internalPointRatios[i] = offsetSwap;
                        }
                    }
                }
            }
            Int32 lineCount = internalPointCount+1;
            Int32 preCount = 0;
            for (int i = 0; i < lineCount; i++)
            {
                IPoint3D p1 = null;
                Double r1;
                if (i == 0)
                {
                    p1 = mLine.StartPoint;
                    r1 = 0.0;
                }
                else
                {
                    p1 = mInternalPointArray[i-1];
                    r1 = internalPointRatios[i-1];
                }
                IPoint3D p2 = null;
                Double r2;
                if (i == lineCount-1)
                {
                    p2 = this.mLine.EndPoint;
                    r2 = 1.0;
                }
                else
                {
                    p2 = mInternalPointArray[i];
                    r2 = internalPointRatios[i];
                }
                // Rounds to the nearest whole number of elements. For example, a piece 10 long
                // with an element size of 3 gives 10/3 + 0.5 = 3.83, so 3 divisions. A piece
                // shorter than half an element rounds to 0 and is raised to 1 below.
                int countOfElements = (int)(p1.DistanceTo(p2)/elementSize + 0.50);
                if (countOfElements < 1)
                {
                    countOfElements = 1;
                }
                Double offsetSource = r1;
                // The step is a ratio of the whole line, not of this piece, because r1 and r2 were
                // measured from the start of the full line. A piece from 0.2 to 0.5 split into 3
                // advances by 0.1.
                Double advance = (r2-r1)/(countOfElements);
                // Each piece adds only its starting point. The end of one piece is the start of
                // the next, so no point is added twice. The far end of the whole line is added
                // once after all pieces.
                for (int j = 0; j < countOfElements; j++)
                {
                    Point3D point = mLine.PointAtRatio(offsetSource); 
                    mConstraintPoints.Add(point);
                    offsetSource += advance;
                    preCount++;
                }
            }
            // Existing nodes that lie on the segment are appended after the division points
            // without sorting. They count toward the total the same way.
            foreach (IPoint3D nd in existingNodes)
            {
                if (mLine.IsOnSegment(nd, true))
                {
                    mConstraintPoints.Add(nd);
                    preCount++;
                }
            }
            // The end point is copied so that later changes to the line's end do not alter this
            // stored constraint.
            Point3D refPoint = new Point3D(this.EndPoint);       
            mConstraintPoints.Add(refPoint);
            // The extra one accounts for the end point added just above.
            mConstraintCounts.Add(preCount+1);
        }

        /// <summary>
        /// get the constraints on this line segment for a given area
        /// </summary>
        /// <param name="pArea">the area</param>
        /// <param name="useQuads">has no effect on the result</param>
        /// <param name="constraints">array of where to put the constraints</param>
        /// <param name="hitInfo">array of what kind of hits the points were</param>
        /// <returns>the total number of points in the constraints array</returns>
        public int GetConstraints(MeshArea pArea, bool useQuads, List<IPoint3D>constraints, List<ETAdvancedAreaHit>hitInfo)
        {
            Debugging.AssertCondition(pArea != null, "mesh area does not exist");
            constraints.Clear();
            int index = AreaIndex(pArea);
            // An area that does not share this segment gets an empty list and a return value of 0.
            if (index >= 0 && index < AreaCount)
            {
                for (int j = 0; j  < mConstraintPoints.Count; j++)
                {
                    // Null entries are skipped so that the hit test never receives null.
                    if (mConstraintPoints[j] == null)
                    {
                        continue;
                    }
                    ETAdvancedAreaHit hit = pArea.AdvancedHitTest(mConstraintPoints[j]);
                    // Only points that hit the area itself or its boundary are kept. Misses,
                    // points outside, and points inside a hole are dropped.
                    if (hit != ETAdvancedAreaHit.NOT_ON_PLANE && hit != ETAdvancedAreaHit.OUTSIDE_AREA && hit != ETAdvancedAreaHit.INSIDE_HOLE_HIT)
                    {
                        constraints.Add(mConstraintPoints[j]);
                        hitInfo.Add(hit);
                    }
                }
            }
            return (constraints.Count);
        }

        /// <summary>
        /// Adds a point to the list of internal points along the line
        /// </summary>
        /// <param name="_p">the end point</param>
        /// <see cref="IPoint3D"/>
        public void AddPoint(IPoint3D _p)
        {
            //
            // test for coincidence
            //
            for (int i = 0; i < mInternalPointArray.Count; i++)
            {
                Point3D sp = mInternalPointArray[i];
                // A point within tolerance of an existing internal point is treated as a duplicate
                // and dropped.
                if (sp != null && sp.DistanceTo(_p).IsZero())
                {
			        return;
                }
            }
            // A copy is stored so that the sort in CreateConstraintPoints can replace entries
            // without touching the caller's object.
            mInternalPointArray.Add(new Point3D(_p));
        }
        #endregion
    }
}
