/*
 * Wraps a mesher area with its material and per-side model objects, and builds tables of the
 * structural model's nodes that lie on the area's outer boundary, its hole boundaries and any
 * added interior lines. SetUpAreaResultInformation must run after the model's nodes and plates
 * exist; it clears and refills those tables, orders each side's nodes by distance from the side's
 * start corner, and records how many boundary plates touch each node along that side. The counting
 * and lookup methods read the tables through flat indices, in which each side's or line's nodes
 * form one consecutive run, so their results mean something only after setup. In the per-side
 * count table, outer boundary sides come first, then the sides of each non-null hole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.FEA;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Mesher;

namespace IXRARIX.FEA.Model
{
    //----------------------------------------
    /// <summary>
    /// Used just for mesh information - NOT a regular area
    /// </summary>
    //----------------------------------------
	public class ModelArea
	{
        /// <summary>
        /// Mesher area that supplies the boundary, holes, embedded areas, plane and tolerances;
        /// every geometric query in this class goes through it.
        /// </summary>
        private IXRARIX.Core.Mesher.MeshArea mArea;
        private Material mMaterial;
        private string mName;
        private int    mID;

        /// <summary>
        /// Model side objects indexed in parallel with AreaSides(); the constructor asserts that
        /// the lengths match, and AreaSide, SideLength, SideContains and SideDirection index into
        /// it.
        /// </summary>
        private AreaSide[]  mAreaSides;

		/// <summary>
		/// One record per node-on-side occurrence: a corner node is stored twice, once for each of
		/// the two sides that meet there.
		/// </summary>
		private class SideNodeData
		{
            public Node fea_node;
            public int  holeIndex;  // -1 regular area, else can be 0..HoleCount - 1
            /// <summary>
            /// For boundary or hole records this is the corner where the side starts, so the side
            /// runs from corner side to corner side+1, wrapping to 0; for interior-line records it
            /// is the index into mInteriorLines.
            /// </summary>
            public int  side;
			/// <summary>
			/// Number of boundary plates, capped at 2, that contain this node and at least one
			/// other node lying on the same side segment.
			/// </summary>
			public int	plateCount;
		}
        // order of nodes on an area's side from corner to corner - sizeof systemNodes == relevent sides
        private List<SideNodeData> mSideNodeInformation;
        /// <summary>
        /// One count per AreaSides() entry; entry i is the length of side i's run in
        /// mSideNodeInformation, so side i's flat indices start at the sum of the earlier counts.
        /// </summary>
        private List<int>  mSideMeshNodeCounts;
        //----------------------------------------
        private List<Core.Geometry.Line3D> mInteriorLines;
        /// <summary>
        /// Parallel to mInteriorLines: AddInteriorLine appends a zero, and
        /// SetUpAreaResultInformation refills it with the number of nodes found on each line.
        /// </summary>
        private List<int> mInteriorLineNodeCounts;
        // order of nodes on an area's side from corner to corner - sizeof systemNodes == relevent lines
        private List<SideNodeData> mInteriorLineNodeInformation;
		//----------------------------------------
        public ModelArea( IXRARIX.Core.Mesher.MeshArea a, AreaSide[] modelAreaSides, Material m )
		{
            mSideNodeInformation = new List<SideNodeData>();
            mSideMeshNodeCounts = new List<int>();

            mInteriorLines = new List<Line3D>();
            mInteriorLineNodeCounts = new List<int>();
            mInteriorLineNodeInformation = new List<SideNodeData>();


            Debugging.AssertCondition( a != null && m != null,"mesh area and material must exist" );
            mArea		= a;
            mMaterial	= m;
            // AreaSides() reads mArea, so this check has to follow the assignment above; it ties
            // mAreaSides to the combined side count of the boundary, holes and embedded areas.
            Debugging.AssertCondition( modelAreaSides.Length == AreaSides(), "number of area sides is not valid" );
            mAreaSides	= modelAreaSides;

            // Name and ID are copied once here, so later changes to the mesh area's name or owner
            // are not reflected.
            mName = a.Name;
            mID = a.OwnerID;
		}
        //----------------------------------------
        public IXRARIX.Core.Mesher.MeshArea Area
        {
            get
            {
                return mArea;
            }
        }
        //----------------------------------------
        public double Thickness
        {
            get
            {
                // Unlike Name and ID, the thickness is read from the mesh area on every call.
                return mArea.Thickness;
            }
        }
        //----------------------------------------
        public Material Material
        {
            get
            {
                return mMaterial;
            }
        }
        //----------------------------------------
        public string Name
        {
            get
            {
                return mName;
            }
        }
        //----------------------------------------
        public int ID
        {
            get
            {
                return mID;
            }
        }
        //----------------------------------------
        public bool HavePlates( StructuralModel theModel )
        {
            bool b = false;

            // Needs the side tables filled by SetUpAreaResultInformation; without side nodes the
            // method returns false and never looks at plates.
            if ( AreaSides() > 0 && HasSideResultEntities() )
            {
                // iic walks the flat side-node list in the same order that the per-side counts lay
                // it out; it starts at -1 so that the first increment gives index 0.
                int iic = -1;  
                for ( int i = 0, j = AreaSides(); i < j; i++ )
                {
                    for ( int k = 0; k < MeshedSideNodeCount( i ); k++ )
                    {
                        iic++;
                        // A nonzero plate count on any side node means some boundary plate runs
                        // along one of this area's sides.
                        if ( GetMeshedSideNodePlanarCount(iic) > 0 )
                        {
                            b = true;
                            break;
                        }
                    }
                    if ( b )
                        break;
                }

                // Second test: a plate counts when any of its per-node area sides maps back to
                // this area in the model's side-to-area lookup. This loop still runs when the
                // first test has already succeeded, but it then stops after the first plate.
                foreach ( Plate p in  theModel.Plates )
                {
                    for ( int  i = 0; i < p.NodeCount; i++ )
                    {
                        AreaSide eas = p.AreaSides[i];
                        if ( eas != null )
                        {
                            List<int> iaside;
                            List<ModelArea> vpArea;
                            // nA is the number of areas that share side eas; vpArea lists them,
                            // and each is compared with this instance using ==.
                            int nA = theModel.AreaSideAreaInformation( eas, out iaside, out vpArea );

                            for ( int j = 0; j < nA; j++ )
                            {
                                if (vpArea[j] == this )
                                {
                                    b = true;
                                    // This break leaves only the j loop; the loop over the plate's
                                    // nodes carries on until the check after it.
                                    break;
                                }
                            }
                        }
                    }
                    if ( b )
                        break;
                }
            }
            return b;
        }
        //----------------------------------------
		public AreaSide AreaSide( int zeroBasedSide )
		{
            Debugging.AssertCondition(zeroBasedSide >= 0 && zeroBasedSide < mAreaSides.Length, "zeroBasedSide is out of range");
            return mAreaSides[zeroBasedSide];
		}
		//----------------------------------------
        public int InteriorLineCount()
        {
            return mInteriorLines.Count();
        }
		//----------------------------------------
        public void AddInteriorLine( Point3D pt1, Point3D pt2 )
        {
            Line3D line3d = new Line3D( pt1, pt2 );

            // A new line that overlaps any stored line is dropped silently, so repeated or partly
            // coincident lines are kept only once, and the first one added wins.
            foreach ( Line3D line in mInteriorLines )
            {
                if ( line.IsOverlapping( line3d ) )
                {
                    return;
                }
            }
            mInteriorLines.Add( line3d );

            // The zero count keeps mInteriorLineNodeCounts aligned with mInteriorLines until the
            // next setup computes the real counts.
            mInteriorLineNodeCounts.Add( 0 );

            return;
        }
		//----------------------------------------
        public Core.Geometry.Line3D InteriorLine( int iZeroBasedLineIndex )
        {
			Debugging.AssertCondition( iZeroBasedLineIndex >= 0 && iZeroBasedLineIndex < mInteriorLines.Count, "iZeroBasedLineIndex is out of range" );
            return mInteriorLines[iZeroBasedLineIndex];
        }
		//----------------------------------------
        public int InteriorLineNodeCount( int iZeroBasedLineIndex )
        {
            Debugging.AssertCondition(iZeroBasedLineIndex >= 0 && iZeroBasedLineIndex < mInteriorLineNodeCounts.Count, "iZeroBasedLineIndex is out of range");
            return mInteriorLineNodeCounts[iZeroBasedLineIndex];
        }
		//----------------------------------------
        public int TotalInteriorLineNodeCount()
		{
            // Sum of the per-line counts, which after setup equals the length of the flat interior
            // node list.
            int num = 0;
            foreach ( int i in mInteriorLineNodeCounts )
                num += i;
            return num;
        }
		//----------------------------------------
        public void GetInteriorLineNodeLocation( int iZeroBasedInternalNodeIndex, ref double x, ref double y, ref double z )
		{
			// The index is flat across all interior lines, as InteriorLineContains returns it; if
			// the stored node is null, x, y and z are left unchanged.
			Debugging.AssertCondition( iZeroBasedInternalNodeIndex >= 0 && iZeroBasedInternalNodeIndex < mInteriorLineNodeInformation.Count , "iZeroBasedInternalNodeIndex is out of range" );

            Node n = mInteriorLineNodeInformation[iZeroBasedInternalNodeIndex].fea_node;
            if (n != null)
            {
                x = n.X;
                y = n.Y;
                z = n.Z;
            }
		}
		//----------------------------------------
        public bool InteriorLineContains( IPoint3D node, ref int iZeroBasedLine, ref int iZeroBasedNodeIndex )
		{
            int cumii = 0 + 1;


            Node n;

            for ( int jj = 0; jj < this.InteriorLineCount(); jj++ )
            {
                int ii2 = cumii + this.mInteriorLineNodeCounts[jj] - 1;

                for ( int kk = cumii; kk <= ii2; kk++ )
                {
                    n = this.mInteriorLineNodeInformation[kk- 1].fea_node;
                    if (n != null )
                    {
                        // A match is found by distance within DoubleUtility's zero test, not by
                        // node identity, and the first match in line order wins.
                        if (DoubleUtility.IsZero(node.DistanceTo(n)))
                        {
                            iZeroBasedLine = jj;
                            // The node index returned is flat across all lines, not an offset
                            // within line jj.
                            iZeroBasedNodeIndex = kk-1;  // zero based
                            return true;
                        }
                    }
                }
                cumii = ii2 + 1;
            }
			return false;
		}
		//----------------------------------------
        public int AreaSides()
        {
            // Counts the outer boundary sides plus the sides of every non-null hole and every
            // non-null embedded area; null entries add nothing. The total is recomputed from the
            // mesh area on each call, and SideContains and ContainsSide call it on every loop
            // pass.
            int count = mArea.Boundary.SideCount;
            for ( int i = 0; i < mArea.Holes.Count(); i++ )
            {
                if ( mArea.Hole( i ) != null )
                    count += mArea.Hole( i ).SideCount;
            }
            for ( int i = 0; i < mArea.EmbeddedAreas.Count(); i++ )
            {
                SubMeshArea sa = mArea.Embed( i );
                if ( sa != null )
                    count += sa.SideCount;
            }
            return count;
        }
        //----------------------------------------
        public double SideLength( int zeroBased )
        {
            Debugging.AssertCondition( zeroBased >= 0 && zeroBased < mAreaSides.Length, "zeroBased is out of range" );
            AreaSide pSide = mAreaSides[zeroBased];
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );
            return pSide.Length;
        }
        //----------------------------------------
        public bool SideContains( int zeroBased, IPoint3D c )
        {
            Debugging.AssertCondition( zeroBased >= 0 && zeroBased < mAreaSides.Length, "zeroBased is out of range" );
            AreaSide pSide = mAreaSides[zeroBased];
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );
            return pSide.IsOnSegment( c, true );
        }
        //----------------------------------------
        public bool SideContains( AreaSide pSide, IPoint3D c )
		{
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );
            // pSide must be one of this area's own side entries, matched with ==; when no entry
            // matches, the result is false even if the point lies on pSide.
            for ( int i = 0; i < this.AreaSides(); i++ )
            {
                AreaSide s = this.AreaSide( i );
                if ( s == pSide )
                {
                    return s.IsOnSegment( c, true );
                }
            }
			return false;
		}
        //----------------------------------------
        public bool ContainsSide( AreaSide pSide, ref int sideIndex )
		{
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );
            // sideIndex is written only when a match is found; on false it keeps the caller's
            // value.
            for ( int i = 0; i < this.AreaSides(); i++ )
            {
                if ( this.AreaSide( i ) == pSide )
                {
                    sideIndex = i;
                    return true;
                }
            }
            return false;
        }
        //----------------------------------------
        public IVector3D SideDirection( int index )
        {

            Debugging.AssertCondition( index >= 0 && index < mAreaSides.Length, "index is out of range" );

            // The AreaSide itself is returned as the direction vector, so its length and sense are
            // those of the side.
            AreaSide pSide = this.AreaSide( index );
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );
			// This fallback is reached only when the side entry is null and the assertion above
			// does not stop execution.
			if ( pSide != null )
                return pSide;
			else
				return new Vector3D(new Point3D(1,0,0),new Point3D(0,0,0), false);
        }
        //----------------------------------------
        public Vector3D SideInwardNormalDirection( int index )
        {
            Debugging.AssertCondition( index >= 0 && index < mAreaSides.Length, "index is out of range" );
            AreaSide pSide = this.AreaSide( index );
            Debugging.AssertCondition( pSide != null, "pSide does not exist" );

            if ( pSide != null )
            {
                IVector3D e3 = mArea.Boundary.Plane.Normal;
                // The boundary plane normal crossed with the side gives the in-plane
                // perpendicular. It points inward because the plane normal follows the boundary's
                // winding.
                Vector3D em = e3.Cross( pSide );
                // Normalizing makes the result a unit vector whatever the side's length.
                em.Normalize();
                return em;
            }
            else
                return new Vector3D(new Point3D(1,0,0),new Point3D(0,0,0), false);
        }
        //----------------------------------------
        public int TotalMeshedSideNodeCount()
        {            
            // Counts occurrences, not distinct nodes: a corner node appears once for each of its
            // two sides.
            return mSideNodeInformation.Count();

        }
        //----------------------------------------
        public int MeshedSideNodeCount( int iSide )
        {
            // Valid only after a setup that found side nodes; setup's early return leaves
            // mSideMeshNodeCounts empty, and the last assertion then fails.
            Debugging.AssertCondition( TotalMeshedSideNodeCount() > 0, "Total meshed side node count must be positive" );
			Debugging.AssertCondition( iSide >= 0 && iSide < AreaSides(), "iSide is out of range" );
			Debugging.AssertCondition( iSide < mSideMeshNodeCounts.Count, "iSide is out of range" );
			return mSideMeshNodeCounts[iSide];
        }
		//----------------------------------------
        public void GetMeshedSideNodeLocation( int iInternalPointCounter, ref double x, ref double y, ref double z )
		{
			// The index is flat over all sides: side i's nodes follow the runs of the earlier
			// sides, in the order of mSideMeshNodeCounts.
			Debugging.AssertCondition( iInternalPointCounter >= 0 && iInternalPointCounter < TotalMeshedSideNodeCount(), "iInternalPointCounter is out of range" );
			x = y = z = 0;
            SideNodeData pData = mSideNodeInformation[iInternalPointCounter];
            Debugging.AssertCondition( pData != null, "pData does not exist" );

            x = pData.fea_node.X;
            y = pData.fea_node.Y;
            z = pData.fea_node.Z;
        }
		//----------------------------------------
        public int GetMeshedSideNodePlanarCount( int iInternalPointCounter )
		{
            Debugging.AssertCondition( iInternalPointCounter >= 0 && iInternalPointCounter < TotalMeshedSideNodeCount(), "iInternalPointCounter is out of range" );
            SideNodeData pData = mSideNodeInformation[iInternalPointCounter];
            Debugging.AssertCondition( pData != null, "pData does not exist" );
            return pData.plateCount;
		}
		//----------------------------------------
        public bool HasSideResultEntities()
		{
            // True only after a setup that placed at least one node on a boundary or hole side;
            // interior-line nodes alone do not count.
            return TotalMeshedSideNodeCount() > 0 && mSideMeshNodeCounts != null;
		}
		//----------------------------------------
        private void CleanUpAreaResultInformation()
		{
            // mInteriorLines is kept, so interior lines survive a rebuild; only the derived counts
            // and node lists are reset.
            mSideMeshNodeCounts.Clear();
            mSideNodeInformation.Clear();
            mInteriorLineNodeCounts.Clear();
            mInteriorLineNodeInformation.Clear();
		}
        //----------------------------------------
        public void SetUpAreaResultInformation( StructuralModel theModel )
        {
            // Each call rebuilds every table from scratch, so it can be repeated after the model's
            // nodes or plates change.
            CleanUpAreaResultInformation();
			
			// gather together all nodes that are on this slab's boundary, they do not have to be parents nodes
            List<SideNodeData> nodalInformation = new List<SideNodeData>();
            List<SideNodeData> internalNodalInformation = new List<SideNodeData>();

            // Phase 1 classifies each model node that lies in the boundary plane, within the
            // boundary's close tolerance. The hole test comes first, so a node on a hole edge is
            // never also filed against the outer boundary, and a node strictly inside the area or
            // a hole gets no side record.
            foreach ( Node n in theModel.Nodes )
            {
                if ( n != null && Area.Boundary.Plane.IsPointInPlane(n,Area.Boundary.CloseTolerance) )
                {
                    SideNodeData nrd = null;
                    HitDetails hitDetails;

                    if ( Area.IsPointInHole( n, true, Area.Boundary.CloseTolerance, out hitDetails ) )
                    {
                        // ccVal starts as the hit side; when the hit reports no side index, it
                        // becomes the hole's corner count, so the decrement below yields the
                        // hole's last side.
                        int ccVal = hitDetails.SideIndex;
                        if ( ccVal < 0 && Area.Hole( hitDetails.ItemIndex ) != null )
                            ccVal = Area.Hole( hitDetails.ItemIndex ).CornerCount;

                        // A hole corner belongs to two hole sides, so two records are added: one
                        // for the reported side and one for the side before it, wrapping from 0 to
                        // the last side.
                        if ( hitDetails.HitCorner )
                        {
                            nrd = new SideNodeData();
                            nrd.fea_node = n;
                            nrd.holeIndex = hitDetails.ItemIndex;
                            nrd.side = hitDetails.SideIndex;
                            nrd.plateCount = 0;
                            nodalInformation.Add( nrd );

                            if ( Area.Hole( hitDetails.ItemIndex ) != null )
                            {
                                ccVal--;
                                if ( ccVal < 0 )
                                    ccVal = Area.Hole( hitDetails.ItemIndex ).CornerCount - 1;

                                nrd = new SideNodeData();
                                nrd.fea_node = n;
                                nrd.holeIndex = hitDetails.ItemIndex;
                                nrd.side = ccVal;
                                nrd.plateCount = 0;
                                nodalInformation.Add( nrd );
                            }
                        }
                        else if ( hitDetails.HitBoundary )
                        {
                            nrd = new SideNodeData();
                            nrd.fea_node = n;
                            nrd.holeIndex = hitDetails.ItemIndex;
                            nrd.side = hitDetails.SideIndex;
                            nrd.plateCount = 0;
                            nodalInformation.Add( nrd );
                        }
                    }
                    else if ( Area.IsPointInArea( n, true, Area.Boundary.CloseTolerance, out hitDetails ) )
                    {
                        // On the outer boundary, a missing side index is mapped straight to the
                        // last side.
                        int ccVal = hitDetails.SideIndex;
                        if ( ccVal < 0 )
                            ccVal = Area.Boundary.CornerCount - 1;

                        // A corner node is recorded for side ccVal and for the side before it.
                        // Example: with 4 corners and ccVal 0, the records go to sides 0 and 3.
                        if ( hitDetails.HitCorner )
                        {
                            nrd = new SideNodeData();
                            nrd.fea_node = n;
                            nrd.holeIndex = -1;
                            nrd.side = ccVal;
                            nrd.plateCount = 0;
                            nodalInformation.Add( nrd );

                            ccVal--;
                            if ( ccVal < 0 )
                                ccVal = Area.Boundary.CornerCount - 1;

                            nrd = new SideNodeData();
                            nrd.fea_node = n;
                            nrd.holeIndex = -1;
                            nrd.side = ccVal;
                            nrd.plateCount = 0;
                            nodalInformation.Add( nrd );
                        }
                        else if ( hitDetails.HitBoundary )
                        {
                            nrd = new SideNodeData();
                            nrd.fea_node = n;
                            nrd.holeIndex = -1;
                            nrd.side = ccVal;
                            nrd.plateCount = 0;
                            nodalInformation.Add( nrd );
                        }
                    }

                    // Interior-line membership is tested for every in-plane node apart from the
                    // side tests, so a node can be both a side node and an interior-line node, and
                    // a node on several lines gets one record per line.
                    for ( int li = 0; li < mInteriorLines.Count(); li++ )
                    {
                        if ( mInteriorLines[li] != null )
                        {
                            if ( mInteriorLines[li].IsOnSegment( n, false ) )
                            {
                                nrd = new SideNodeData();
                                nrd.fea_node = n;
                                nrd.holeIndex = -1;
                                nrd.side = li;
                                nrd.plateCount = 0;
                                internalNodalInformation.Add( nrd );
                            }
                        }                    
                    }
                }
            }

            // Nothing is built when no side nodes were found and there are no interior lines; the
            // cleared tables stay empty.
            if (nodalInformation.Count() < 1 && mInteriorLines.Count() < 1)
                return;

            // get a list of plates that are on the boundary of this area
            List<Plate> vPlates = new List<Plate>();
            foreach ( Plate p in theModel.Plates )
            {
                if ( p != null )
                {
                    // Phase 2: a plate qualifies when more than one of its nodes hits the boundary
                    // or a hole boundary, at a corner or along an edge; plates that touch at a
                    // single node are ignored.
                    int iCount = 0;
                    for ( int j = 0; j < p.NodeCount; j++ )
                    {
                        Node n = p.Node(j);
                        if ( n != null )
                        {
                            ETAdvancedAreaHit at = Area.AdvancedHitTest( n );

                            if ( at == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT || at == ETAdvancedAreaHit.HOLE_CORNER_HIT || at == ETAdvancedAreaHit.ON_BOUNDARY_HIT || at == ETAdvancedAreaHit.ON_HOLE_BOUNDARY_HIT )
                            {
                                iCount++;
                            }
                        }
                    }
                    if ( iCount > 1 )
                        vPlates.Add( p );
                }
            }
            // establish the plate count value for each node on this area's boundary
            foreach ( SideNodeData nrd  in nodalInformation )
            {
                if ( nrd != null )
                {
                    // Phase 3 rebuilds the segment for the record's side, from its start corner to
                    // the next corner, wrapping the last side back to corner 0.
                    Line3D s = new Line3D();
                    if ( nrd.holeIndex == -1 )
                    {
                        int ea = nrd.side + 1;
                        if ( ea >= Area.Boundary.CornerCount )
                            ea = 0;

                        s.StartPoint = Area.Boundary.Corner( nrd.side );
                        s.EndPoint = Area.Boundary.Corner( ea );
                    
                    }
                    else
                    {
                        int ea = nrd.side + 1;
                        IXRARIX.Core.Interfaces.IPolygon3D aobj = Area.Hole( nrd.holeIndex );
                        if ( ea >= aobj.CornerCount )
                            ea = 0;
                        s.StartPoint = aobj.Corner( nrd.side );
                        s.EndPoint = aobj.Corner( ea );                   
                    }

                    Node pNode = nrd.fea_node;
                    if (pNode != null)
                    {
                        foreach ( Plate p in vPlates )
                        {
                            if ( p != null )
                            {
                                for ( int j = 0; j < p.NodeCount; j++ )
                                {
                                    Node ppN = p.Node(j);

                                    // Each plate can add at most one to a record, and only while
                                    // that record's count is below 2.
                                    if ( ppN.ID == pNode.ID && nrd.plateCount < 2 )
                                    {
                                        bool b = false;
                                        for ( int k = 0; k < p.NodeCount; k++ )
                                        {
                                            Node pqN = p.Node(k);
                                            if ( pqN != null && pqN.ID != ppN.ID )
                                            {
                                                // The plate counts when any other of its nodes lies
                                                // on this side's segment, so the plate runs along
                                                // the side rather than only touching it at this
                                                // node.
                                                if ( s.IsOnSegment( pqN, false ) )
                                                {
                                                    b = true;
                                                }
                                            }
                                        }
                                        if ( b )
                                            nrd.plateCount++;
                                        // Scanning of this plate stops after its matching node,
                                        // whether or not it added to the count.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // count how many nodes are on each side
            int ncnt = AreaSides();
            // Phase 4 zeroes a count for every side in AreaSides(), including embedded-area sides,
            // which the loops below do not reach.
            mSideMeshNodeCounts.Clear();
            for ( int i = 0; i < ncnt; i++ )
            {
                mSideMeshNodeCounts.Add( 0 );
            }

            // vCounter indexes mSideMeshNodeCounts: outer boundary sides first, then each non-null
            // hole's sides in hole order.
            int vCounter = -1;

            for ( int i = 0; i < Area.Boundary.CornerCount; i++ )
            {
                vCounter++;

                // Count marks where this side's run begins; new records are inserted only at or
                // after it, so the runs of earlier sides are left untouched.
                int Count = mSideNodeInformation.Count();
                IPoint3D corn = Area.Boundary.Corner( i );

                // Iterating backwards lets RemoveAt drop matched records without skipping the
                // record that follows.
                for ( int j = nodalInformation.Count() - 1; j >= 0; j-- )
                {
                    SideNodeData pnd = nodalInformation[j];
                    if ( pnd != null )
                    {
                        if ( pnd.holeIndex == -1 && pnd.side == i )
                        {
                            mSideMeshNodeCounts[vCounter]++;
                            nodalInformation.RemoveAt( j );
                            // Insertion sort by distance from the side's start corner. Example:
                            // records at distances 2.0 and then 1.0 end up as 1.0, 2.0, and a node
                            // on the start corner, at distance 0, goes first; a record at a
                            // distance equal to one already placed goes after it.
                            double len = pnd.fea_node.DistanceTo( corn );
                            if ( mSideNodeInformation.Count() == Count )
                            {
                                mSideNodeInformation.Add( pnd );
                            }
                            else
                            {
                                bool b = false;
                                for ( int k = Count; k < mSideNodeInformation.Count(); k++ )
                                {
                                    double len2 = mSideNodeInformation[k].fea_node.DistanceTo( corn );
                                    if ( (len) < len2 )
                                    {
                                        mSideNodeInformation.Insert( k, pnd );
                                        b = true;
                                        break;
                                    }
                                }
                                if ( !b )
                                {
                                    mSideNodeInformation.Add( pnd );
                                }
                            }
                        }
                    }
                }
            }
            // Hole sides are sorted the same way, measured from each hole corner; null holes are
            // skipped and take no vCounter slots, matching AreaSides().
            for ( int i = 0; i < Area.Holes.Count(); i++ )
            {
                if ( Area.Hole( i ) == null )
                    continue;
                for ( int j = 0; j < Area.Hole( i ).CornerCount; j++ )
                {
                    vCounter++;
                    int Count = mSideNodeInformation.Count();
                    IPoint3D corn = Area.Hole( i ).Corner( j );

                    for ( int k = nodalInformation.Count() - 1; k >= 0; k-- )
                    {
                        SideNodeData pnd = nodalInformation[k];
                        if ( pnd != null )
                        {
                            if ( pnd.holeIndex == i && pnd.side == j )
                            {
                                mSideMeshNodeCounts[vCounter]++;
                                nodalInformation.RemoveAt( k );
                                double len = pnd.fea_node.DistanceTo( corn );
                                if ( mSideNodeInformation.Count() == Count )
                                {
                                    mSideNodeInformation.Add( pnd );
                                }
                                else
                                {
                                    bool b = false;
                                    for ( int kk = Count; kk < mSideNodeInformation.Count(); kk++ )
                                    {
                                        double len2 = mSideNodeInformation[kk].fea_node.DistanceTo( corn );
                                        if ( (len) < len2 )
                                        {
                                            mSideNodeInformation.Insert( kk, pnd );
                                            b = true;
                                            break;
                                        }
                                    }
                                    if ( !b )
                                    {
                                        mSideNodeInformation.Add( pnd );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Phase 5 groups interior-line records per line, in line order, and sorts each group
            // by distance from the line's start point, the same way side nodes are sorted.
            mInteriorLineNodeInformation.Clear();
            // Every interior line gets a count entry, which stays zero when no node lies on it.
            if ( InteriorLineCount() > 0 )
            {
                // Rebuilt here because CleanUpAreaResultInformation cleared it; with no interior
                // lines it stays empty.
                mInteriorLineNodeCounts.Clear();
                for ( int i = 0; i < InteriorLineCount(); i++ )
                {
                    mInteriorLineNodeCounts.Add( 0 );
                }

                for ( int i = 0; i < InteriorLineCount(); i++ )
                {
                    mInteriorLineNodeCounts[i] = 0;
                    Line3D corn = mInteriorLines[i];
                    if ( corn  != null)
                    {
                        int Count = mInteriorLineNodeInformation.Count();
                        IPoint3D strt = corn.StartPoint;

                        for ( int j = internalNodalInformation.Count() - 1; j >= 0; j-- )
                        {
                            if ( internalNodalInformation[j].side == i )
                            {
                                SideNodeData pnd = internalNodalInformation[j];
                                mInteriorLineNodeCounts[i]++;
                                internalNodalInformation.RemoveAt( j );
                                double len = pnd.fea_node.DistanceTo( strt );

                                if ( mInteriorLineNodeInformation.Count() == Count )
                                {
                                    mInteriorLineNodeInformation.Add( pnd );
                                }
                                else
                                {
                                    bool b = false;
                                    for ( int k = Count; k < mInteriorLineNodeInformation.Count(); k++ )
                                    {
                                        double len2 = mInteriorLineNodeInformation[k].fea_node.DistanceTo( strt );
                                        if ( (len) < len2 )
                                        {
                                            mInteriorLineNodeInformation.Insert( k, pnd );
                                            b = true;
                                            break;
                                        }
                                    }
                                    if ( !b )
                                    {
                                        mInteriorLineNodeInformation.Add( pnd );
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Every gathered record is expected to have been moved into a side run or a line run
            // by now.
            Debugging.AssertCondition( nodalInformation.Count() == 0, "side node count should be zero" );
            Debugging.AssertCondition( internalNodalInformation.Count() == 0, "interior node count should be zero" );
            // Only the local lists are cleared; the Node objects they referenced are the model's
            // own, and the kept tables still point to them.
            vPlates.Clear();
            nodalInformation.Clear();
        }
    }
}
