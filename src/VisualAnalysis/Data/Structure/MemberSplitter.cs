using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class MemberSplitter : UIObject
    {
        #region Fields

        /// <summary>
        /// The list of members to be split.  
        /// </summary>
        List<Member> mMembers;

        /// <summary>
        /// Indicates whether the members have any interior nodes
        /// </summary>
        bool mHaveTouchingNodes;

        /// <summary>
        /// Member meshing if any was done.
        /// </summary>
        MemberMeshResult mMeshingResults;

        #region Split Method Parameters

        /// <summary>
        /// The method we will employ to split the member
        /// </summary>
        MemberSplitMethod mSplitMethod;   // Split by Segment length?  By equal segments?

        /// <summary>
        /// If EqualSegments, the number of equal segments
        /// </summary>
        int mSegmentCount;

        /// <summary>
        /// The length of each segment in an equal segment split.  We hold this so that changing to equal segments
        /// from another split method will put some sensible values in the dialog.
        /// </summary>
        List<double> mSegmentLengths;

        /// <summary>
        /// The fraction of the total length of each segment in an equal segment split.
        /// We hold this so that changing to equal segments from another split method will put some sensible values
        /// in the dialog.
        /// </summary>
        List<double> mSegmentFractions;

        /// <summary>
        /// Indicates whether the members have planes crossing them
        /// </summary>
        bool mHaveCrossingPlanes;

        #endregion



        #endregion

        #region Constructors

        /// <summary>
        /// Collects the members to split and picks a starting split method from the model; later
        /// checks overwrite earlier ones, so crossing planes win over crossing members, which win
        /// over interior nodes.
        /// </summary>
        public MemberSplitter(IEnumerable<Member> members, IReadonlyModel theModel) :base()
        {
            Debugging.AssertObject(members, "member list sent to MemberSplitter");

            mMembers = new List<Member>(members);
            mSplitMethod = MemberSplitMethod.EqualSegments;
            // Two equal segments is the smallest count the SegmentCount range allows.
            mSegmentCount = 2;

            // We assume an arbitrary length of 24" and define segment lengths and fractions to match.
            mSegmentLengths = new List<double>() { 24 };
            // One length and one fraction match the default two segments: the lists always hold
            // SegmentCount - 1 entries, the interior break points.
            mSegmentFractions = new List<double>() { 0.5 };

            // Stops at the first member that has a node lying on it other than its own end nodes.
            foreach (var m in mMembers)
            {
                // See if any of the members have any touching nodes, and if so, set the method to InteriorNodes.
                foreach (Node n in theModel.Nodes)
                {
                    // Make sure this isn't one of our two nodes
                    if (n != m.Node1 && n != m.Node2)
                    {
                        // Now see if n touches m properly
                        if (m.IsOnSegment(n))
                        {
                            mHaveTouchingNodes = true;
                            mSplitMethod = MemberSplitMethod.InteriorNodes;
                            break;
                        }
                    }
                }

                if (mHaveTouchingNodes)
                    break;
            }

            // See if any of the members are crossing - that is, they contain the end point of another
            // member (and the rest of that member extends past the member in question.
            mMeshingResults = theModel.MemberMeshResults;

            if (mMeshingResults != null)
            {
                // Use the meshing results to see whether there are crossing members.
                foreach (Member m in mMembers)
                {
                    // Mesh results are ratios along the member, which PointAtRatio turns back into
                    // points.
                    IReadOnlyList<double> results = mMeshingResults.Results(m.ID);
                    if (results != null && results.Count > 0)
                    {
                        // Check each mesh point for a matching node
                        bool existsNodesInBetween = false;
                        foreach (double offset in results)
                        {
                            var pt = new Point3D(m.PointAtRatio(offset));
                            var n = theModel.Nodes.FirstOrDefault(node => node.IsSameLocation(pt));

                            // No node there, or a node already used by an element, marks a crossing.
                            if (n == null || theModel.UIElementsAt(n) >= 1)
                                existsNodesInBetween = true;

                        }

                        // Only the first member with meshing results decides
                        if (existsNodesInBetween == false)
                            break;

                        // Reached only when a mesh point has no node or its node already has an
                        // element, so this overrides InteriorNodes.
                        mSplitMethod = MemberSplitMethod.CrossingMembers;
                        break;
                    }

                }
            }


            // Plates and area outer boundaries are gathered as polygons and tested alike.
            List<IPolygon3D> allPlanes = new List<IPolygon3D>();

            if (theModel.Plates.Count > 0)
                allPlanes.AddRange(theModel.Plates);

            if (theModel.Areas.Count > 0)
                allPlanes.AddRange(theModel.Areas.Select(a => a.OutsideBoundary));


            // See if any of the planes cross our members 
            if (allPlanes.Any())
            {
                foreach (var m in mMembers)
                {
                    foreach (var p in allPlanes)
                    {
                        // The intersection is with the plane extended without bound, so it still
                        // has to be checked against the member's own segment.
                        var intersection = p.Plane.InfiniteLineIntersection(m);

                        if (intersection != null)
                        {
                            // Only a point lying within the member segment counts as a crossing.
                            if (m.IsOnSegment(intersection))
                            {
                                mHaveCrossingPlanes = true;
                                mSplitMethod = MemberSplitMethod.CrossingPlanes;
                                break;
                            }

                        }
                    }

                    if (mHaveCrossingPlanes)
                        break;
                }
            }

        }
        
        #endregion

        #region Properties 

        [Category("Split Members")]
        [Description("The method used to split the member")]
        public MemberSplitMethod Method
        {
            get { return mSplitMethod; }
            set
            {
                if (value != mSplitMethod)
                {
                    mSplitMethod = value;
                }
            }
        }

        [DisplayName("Number of segments")]
        [Category("Split Members")]
        [Description("The number of segments you wish to divide the member into.")]
        [IntValueRange(2, false)]
        public int SegmentCount
        {
            get { return mSegmentCount; }
            set
            {
                if (mSegmentCount != value)
                {
                    // Runs before mSegmentCount is stored, because ChangeSegmentCount reads the
                    // old count through SegmentCount.
                    ChangeSegmentCount(value);

                    mSegmentCount = value;

                    // The visible rows of the length and fraction grids depend on the count, so
                    // the property categories are rebuilt.
                    InvalidateCategories();
                }
            }
        }

        /// <summary>
        /// Grows or shrinks the segment length and fraction lists to match a new segment count.
        /// </summary>
        /// <param name="value"></param>
        private void ChangeSegmentCount(int value)
        {
            // Read from the property, which still holds the count from before the change.
            int oldSegmentCount = SegmentCount;

            if (value < oldSegmentCount)
            {
                // With SegmentCount - 1 entries, dropping from 4 to 2 segments removes 2 entries
                // starting at index 1 and leaves one.
                mSegmentLengths.RemoveRange(value - 1, oldSegmentCount - value);
                mSegmentFractions.RemoveRange(value - 1, oldSegmentCount - value);
                return;
            }

            // New entries start at zero, so IsValid rejects them until they are filled in.
            var emptyDoubles = Enumerable.Repeat(0.0, value - oldSegmentCount);
            
            mSegmentLengths.AddRange(emptyDoubles);
            // The same zero sequence is added to both lists, so they stay the same size.
            mSegmentFractions.AddRange(emptyDoubles);
        }

        [DisplayName("Segment Lengths")]
        [Category("Split By Segment Length")]
        [Description("Specify the lengths of the segments you wish to create, starting from the start node.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Dictionary<string, double> SegmentLengthsDisplay
        {
            get 
            {
                Dictionary<string, double> ret = new Dictionary<string, double>();

                // Count - 1 rows, one for each interior break point; 3 segments shows "Segment 1"
                // and "Segment 2".
                for (int i = 0; i < SegmentCount - 1; i++)
                {
                    // Each value is the length of one segment; SplitPoints adds them up to get
                    // break positions.
                    double len = mSegmentLengths[i];

                    ret.Add("Segment " + (i + 1).ToString(), len);
                }

                return ret;
            }
        }

        [Description("Specify fractions along the length at which to break the member (i.e. (0.0 -> 1.0))\r\nIf selected members have different lengths, they will split at different offsets\r\naccording to these proportions.")]
        [DisplayName("Segment Fractions")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Split By Fractions")]
        public Dictionary<string, double> SegmentFractionsDisplay
        {

            get 
            {
                Dictionary<string, double> ret = new Dictionary<string, double>();

                // Each fraction is a break position from 0 to 1 along the member, not the size of
                // a segment.
                for (int i = 0; i < SegmentCount - 1; i++)
                {
                    double len = mSegmentFractions[i];

                    ret.Add("Fraction " + (i + 1).ToString(), len);
                }

                return ret;
            }
        }

        [Browsable(false)]
        public IEnumerable<Member> OriginalMembers
        {
            get { return mMembers; }
        }



        #endregion

        #region Methods


        /// <summary>
        /// Clears out all the member we're planning to split.
        /// </summary>
        public void ClearMembers()
        {
            mMembers.Clear();
            // The crossing-planes flag and the chosen method are left as they are.
            mHaveTouchingNodes = false;
        }

        /// <summary>
        /// Adds a non-tapered member to the list of members to be split (when splitting at interior nodes,
        /// only if it has any), then updates whether any of the members have interior nodes.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="model"></param>
        public void AddMember(Member m, IReadonlyModel model)
        {
            // Tapered members are never added, though the interior-node flag below is still
            // recomputed.
            if (m != null && !m.IsTapered)
            {
                // Only add interior nodes if desired
                if (mSplitMethod == MemberSplitMethod.InteriorNodes)
                {
                    bool hasTouching = false;

                    foreach (Node n in model.Nodes)
                    {
                        // Make sure this isn't one of our two nodes
                        if (n != m.Node1 && n != m.Node2)
                        {
                            // Now see if n touches m properly
                            if (m.IsOnSegment(n))
                            {
                                hasTouching = true;
                                break;
                            }
                        }
                    }
                    // No point in adding them if they don't have interior nodes.
                    if (hasTouching == false)
                        return;
                }

                mMembers.Add(m);
            }

            // Recomputed over the whole list, not just the new member, so it stays accurate.
            mHaveTouchingNodes = false;

            foreach (var mem in mMembers)
            {
                foreach (Node n in model.Nodes)
                {
                    // Make sure this isn't one of our two nodes
                    if (n != mem.Node1 && n != mem.Node2)
                    {
                        // Now see if n touches m properly
                        if (mem.IsOnSegment(n))
                        {
                            mHaveTouchingNodes = true;
                            break;
                        }
                    }
                }

                if (mHaveTouchingNodes)
                    break;
            }
        }

        /// <summary>
        /// Returns one ordered point list per member, end points included, in the same order as
        /// OriginalMembers.
        /// </summary>
        public List<Point3D>[] SplitPoints(IReadonlyModel theModel)
        {
            List<Point3D>[] result = new List<Point3D>[mMembers.Count];

            int cnt = 0;


            List<IPolygon3D> allPlanes = new List<IPolygon3D>();

            if (theModel.Plates.Count > 0)
                allPlanes.AddRange(theModel.Plates);

            if (theModel.Areas.Count > 0)
                allPlanes.AddRange(theModel.Areas.Select(a => a.OutsideBoundary));

            foreach (Member m in mMembers)
            {
                List<Point3D> oneResult = new List<Point3D>();

                switch (mSplitMethod)
                {
                    case MemberSplitMethod.EqualSegments:
                        // With 3 segments the ratios are 0, 1/3, 2/3 and 1: count + 1 points
                        // including both ends.
                        double eqFraction = 1.0 / mSegmentCount;

                        for (int i = 0; i <= mSegmentCount; i++)
                        {
                            double ratio = i * eqFraction;
                            oneResult.Add(m.PointAtRatio(ratio));
                        }
                        break;
                    case MemberSplitMethod.SpecifyFractions:
                        oneResult.Add(new Point3D(m.StartPoint));

                        // Sorts the stored fractions in place, so the dialog will show them in
                        // order afterwards too.
                        mSegmentFractions.Sort();

                        for (int i = 0; i < mSegmentFractions.Count; i++)
                            oneResult.Add(m.PointAtRatio(mSegmentFractions[i]));

                        oneResult.Add(new Point3D(m.EndPoint));
                        break;
                    case MemberSplitMethod.SpecifyLengths:
                        {
                            oneResult.Add(new Point3D(m.StartPoint));

                            // Lengths add up from the start node; a running total that reaches the
                            // member length stops the loop, so the end is never duplicated.
                            double mLength = m.Length;
                            double farthestPoin = 0;


                            for (int i = 0; i < mSegmentLengths.Count; i++)
                            {
                                farthestPoin += mSegmentLengths[i];
                                // For a 100-long member with lengths 40, 40, 40, breaks fall at 40
                                // and 80, and the last total of 120 is dropped.
                                if (farthestPoin >= mLength)
                                    break;

                                oneResult.Add(m.PointAtRatio(farthestPoin / mLength));
                            }

                            oneResult.Add(new Point3D(m.EndPoint));
                        }
                        break;

                    // Find the nodes on the member
                    case MemberSplitMethod.InteriorNodes:
                        {
                            oneResult.Add(new Point3D(m.Node1));
                            oneResult.Add(new Point3D(m.Node2));

                            foreach (Node n in theModel.Nodes)
                            {
                                // Make sure this isn't one of our two nodes
                                if (n != m.Node1 && n != m.Node2)
                                {
                                    // Now see if it actually touches the member
                                    if (m.IsOnSegment(n))
                                    {
                                        oneResult.Add(new Point3D(n));
                                    }
                                }
                            }
                            // The end nodes are added first and sorting places them at the start
                            // and end of the list.
                            oneResult.SortByDistance(m.Node1);                       
                        }
                        break;

                    case MemberSplitMethod.CrossingMembers:
                        {
                            // Checks every other member in the model, not just the selected ones,
                            // for an intersection on this member's segment.
                            IEnumerable<Point3D> interiors = theModel.Members.Where(m2 => m != m2)
                                                                      .Select(m2 => m.SegmentIntersection(m2, true, theModel.NodalTolerance))
                                                                      .Where(pt2 => pt2 != null);

                            // Removes points that fall within nodal tolerance of each other, such
                            // as crossings that land on the member's own end nodes.
                            oneResult.AddRange(interiors.Append(new Point3D(m.Node1)).Append(new Point3D(m.Node2)).DistinctByLocation(theModel.NodalTolerance));

                            oneResult.SortByDistance(m.Node1);
                        }

                        break;

                    // Find any boundary intersections of this member and sort them
                    case MemberSplitMethod.CrossingPlanes:
                        {
                            oneResult.Add(new Point3D(m.Node1));
                            oneResult.Add(new Point3D(m.Node2));

                            if (allPlanes.Any())
                            { 

                                foreach (var p in allPlanes)
                                {
                                    var intersection = p.Plane.InfiniteLineIntersection(m);

                                    if (intersection != null)
                                    {
                                        if (m.IsOnSegment(intersection))
                                        {
                                            // Only points that lie within the member segment are
                                            // added, matching the check done in the constructor.
                                            oneResult.Add(intersection);
                                        }
                                    }
                                }
                            }
                            oneResult.SortByDistance(m.Node1);
                        }

                        break;


                    default:
                        // Reached only if a new enum value is added without a case here.
                        throw new IXRARIXException("Created new MemberSplitMethod?");
                }

                result[cnt] = oneResult;
                cnt++;

            }

            return result;
        }

        public string IsValid()
        {
            // Class data errors are generated by properties, while multi-field errors are generated by methods.
            if (this.SegmentCount == 0)
                return "You must specify at least one member segment.";

            switch(Method)
            {
                case MemberSplitMethod.SpecifyFractions:
                    // Fractions must lie strictly between 0 and 1; a value at an end would make a
                    // zero-length piece.
                    if (mSegmentFractions.Any(s => s <= 0))
                        return "Please make sure that all segment fractions are greater than zero.";
                    if (mSegmentFractions.Any(s => s >= 1))
                        return "Please make sure that all segment fractions are less than one.";
                    // Duplicate fractions would give two identical split points and a zero-length
                    // segment.
                    if (mSegmentFractions.HasDuplicates())
                        return "Please make sure all segment fractions are unique.";

                    break;
                case MemberSplitMethod.SpecifyLengths:
                    if (mSegmentLengths.Any(l => l <= 0))
                        return "Please make sure that all segment lengths are greater than zero.";
                    break;
            }

            return null;
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if(propertyName == "Method")
            {
                Dictionary<string, Enum> returnValue = new Dictionary<string, Enum>();

                foreach(MemberSplitMethod m in Enum.GetValues(typeof(MemberSplitMethod)))
                    returnValue.Add(m.ToString().SplitCamelCase(), m);

                return returnValue;
            }

            return null;
        }


        public override void SetDynamicValue(string propertyName, string key, object value)
        {
            if (propertyName == "SegmentLengthsDisplay")
            {
                // Keys look like "Segment 2" or "Fraction 2"; the second word is the 1-based row
                // number, which becomes index 1.
                key = key.Split(null)[1];
                int i = int.Parse(key) - 1;

                mSegmentLengths[i] = (double)value;
            }

            else if (propertyName == "SegmentFractionsDisplay")
            {
                key = key.Split(null)[1];
                int i = int.Parse(key) - 1;

                mSegmentFractions[i] = (double)value;
            }


            base.SetDynamicValue(propertyName, key, value);
        }

        /// <summary>
        /// Shows the segment count only for methods that use it, and the lengths or fractions only
        /// for the method that specifies them.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public override bool Visible(string propertyName, string categoryName)
        {
            // These methods take their split points from the model, so a count means nothing for
            // them.
            if (propertyName == "SegmentCount")
                return (mSplitMethod != MemberSplitMethod.InteriorNodes &&
                        mSplitMethod != MemberSplitMethod.CrossingMembers &&
                        mSplitMethod != MemberSplitMethod.CrossingPlanes);


            else if (propertyName == "SegmentLengthsDisplay")
                    return (mSplitMethod == MemberSplitMethod.SpecifyLengths);

            else if (propertyName == "SegmentFractionsDisplay")
                return (mSplitMethod == MemberSplitMethod.SpecifyFractions);

            return base.Visible(propertyName, categoryName);
        }



        #endregion

        public enum MemberSplitMethod
        {
            /// <summary>
            /// Split the member into X different equal segments.
            /// </summary>
            EqualSegments,
            /// <summary>
            /// Split the member at particular fractional locations.
            /// </summary>
            SpecifyFractions,
            /// <summary>
            /// Split the member into segments of particular lengths.
            /// </summary>
            SpecifyLengths,
            /// <summary>
            /// Split the member at any interior nodes that lie on it
            /// </summary>
            InteriorNodes,

            /// <summary>
            /// Split members at the locations of crossing nodes
            /// </summary>
            CrossingMembers,
            /// <summary>
            /// Split members at the locations of planes crossing them (without an existing node) - for instance, crossing members or areas
            /// </summary>
            CrossingPlanes
        };
    }
}
