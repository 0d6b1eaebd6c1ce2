using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.Model
{
    /// <summary>
    /// Fundamental FEA model class
    /// </summary>
    public class StructuralModel
    {
        private StructureType mStructureType;

        #region Nodes

        private List<Node> mNodes;
        private ReadOnlyCollection<Node> mReadOnlyNodes;

        #endregion

        #region Members

        private List<Member> mMembers;
        private ReadOnlyCollection<Member> mReadOnlyMembers;

        #endregion // Members

        #region Springs

        private List<Spring> mSprings;
        private ReadOnlyCollection<Spring> mReadOnlySprings;

        #endregion // Springs

        #region Cables

        private List<Cable> mCables;
        private ReadOnlyCollection<Cable> mReadOnlyCables;

        #endregion // Cables

        #region Plates

        private List<Plate> mPlates;
        private ReadOnlyCollection<Plate> mReadOnlyPlates;

        #endregion // Plates

        #region RigidDiaphragms

        private List<RigidDiaphragm> mRigidDiaphragms;
        private ReadOnlyCollection<RigidDiaphragm> mReadOnlyRigidDiaphragms;

        #endregion // RigidDiaphragms

        #region ModelAreas

        private List<ModelArea> mMeshedAreas; //!< Model areas created by the mesher and placed back into the model
        private ReadOnlyCollection<ModelArea> mReadOnlyMeshedAreas;

        #endregion

        #region AreaSides

        private List<AreaSide> mAreaSides; //!< Model area sides created by the mesher and placed back into the model
        private ReadOnlyCollection<AreaSide> mReadOnlyAreaSides;

        #endregion

        #region Project

        private StructuralProject mProject;

        #endregion

        /// <summary></summary>
        /// <param name="theProject"></param>
        public StructuralModel(StructuralProject theProject, StructureType scType)
        {
            mNodes = new List<Node>();
            mMembers = new List<Member>();
            mSprings = new List<Spring>();
            mCables = new List<Cable>();
            mPlates = new List<Plate>();
            mRigidDiaphragms = new List<RigidDiaphragm>();
            mMeshedAreas = new List<ModelArea>();
            mAreaSides = new List<AreaSide>();

            // These wrappers are live views over the private lists, not copies. Items added later
            // through Add appear in them, while callers cannot add or remove items.
            mReadOnlyNodes = new ReadOnlyCollection<Node>(mNodes);
            mReadOnlyMembers = new ReadOnlyCollection<Member>(mMembers);
            mReadOnlyPlates = new ReadOnlyCollection<Plate>(mPlates);
            mReadOnlySprings = new ReadOnlyCollection<Spring>(mSprings);
            mReadOnlyCables = new ReadOnlyCollection<Cable>(mCables);
            mReadOnlyRigidDiaphragms = new ReadOnlyCollection<RigidDiaphragm>(mRigidDiaphragms);
            mReadOnlyMeshedAreas = new ReadOnlyCollection<ModelArea>(mMeshedAreas);
            mReadOnlyAreaSides = new ReadOnlyCollection<AreaSide>(mAreaSides);

            mStructureType = scType;
            mProject = theProject;
        }

        #region Properties

        #region Nodes

        public ReadOnlyCollection<Node> Nodes
        {
            get { return mReadOnlyNodes; }
        }

        #endregion // Nodes

        #region Members

        public ReadOnlyCollection<Member> Members
        {
            get { return mReadOnlyMembers; }
        }

        #endregion // Members

        #region Springs

        public ReadOnlyCollection<Spring> Springs
        {
            get { return mReadOnlySprings; }
        }
        #endregion // Springs

        #region Plates

        public ReadOnlyCollection<Plate> Plates
        {
            get { return mReadOnlyPlates; }
        }

        #endregion // Plates

        #region Cables

        public ReadOnlyCollection<Cable> Cables
        {
            get { return mReadOnlyCables; }
        }

        #endregion // Cables

        #region RigidDiaphragms

        /// <summary>
        /// Returns the rigid diaphragms defined in this project.  
        /// Note: this is a read only collecton so you cannot Add or Remove diaphragms here.
        /// </summary>
        public ReadOnlyCollection<RigidDiaphragm> RigidDiaphragms
        {
            get { return mReadOnlyRigidDiaphragms; }
        }	

        #endregion // RigidDiaphragms

        #region ModelAreas

        public ReadOnlyCollection<ModelArea> ModelAreas
        {
            get { return mReadOnlyMeshedAreas; }
        }

        #endregion

        #region AreaSides

        /// <summary>
        /// When a area is created around entities (not from the selection) it creates a ModelArea for each area.
        /// The sides of the areas are maintained here and curve lines on undeflected shape are idetified here
        /// to be plotted without a gap at the intersections.
        /// 
        /// @warning Assuming that the number of sides per model area is fixed.
        /// </summary>
        public ReadOnlyCollection<AreaSide> AreaSides
        {
            get { return mReadOnlyAreaSides; }
        }

        #endregion

        #region Project

        /// <summary>
        /// Get the project this model belongs to
        /// </summary>
        public StructuralProject theProject
        {
            get { return mProject; }
        }

        #endregion // Project

        #region StructureType

        public StructureType StructureType
        {
            get { return mStructureType; }
        }

        #endregion // StructureType

        #region IsTorsionAnalysis

        public Boolean IsTorsionAnalysis
        {
            get { return (mStructureType == StructureType.TorsionShape); }
        }
        #endregion // IsTorsionAnalysis

        #region Size

        public IPoint3D Size
        {
            get
            {
                // The extent is computed from the nodes alone. Other elements do not enlarge it.
                return Nodes.Size();
            }
        }
        #endregion // Size

        /// <summary>
        /// Are there any nonlinear elements?
        /// </summary>
        public Boolean HaveNonlinearElements
        {
            get
            {
                foreach (Spring s in mSprings)
                {
                    // Null entries are skipped rather than faulting, in springs, members and
                    // plates alike. One-way springs that the project solves by linear lift-off
                    // iteration do not make the model nonlinear.
                    if (s != null && s.IsNonlinear && s.OneWayAction != mProject.LinearOneWayAction)
                        return true;
                }

                foreach (Member m in mMembers)
                {
                    if (m != null && m.IsNonlinear)
                        return true;
                }

                // Any cable at all makes the model nonlinear. Unlike springs, members and plates,
                // cables are not asked individually.
                if (mCables.Count > 0)
                {
                    return true;
                }

                foreach (Plate p in mPlates)
                {
                    if (p != null && p.IsNonlinear)
                        return true;
                }

                return false;
            }
        }

        public List<Node> ScissorNodes
        {
            get
            {
                // A new list is built on each read, so changing it does not affect the model.
                List<Node> scissorNodes = new List<Node>();
                foreach (Node n in mNodes)
                {
                    if (n.IsScissor)
                        scissorNodes.Add(n);
                }
                return scissorNodes;
            }
        }

        #endregion

        #region Node Methods

        /// <summary>
        /// Get a node at a location.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Node NodeAt(IPoint3D p)
        {
            foreach (Node n in mNodes)
            {
                // Returns the first node within the location tolerance, in insertion order. It
                // returns null if none is close.
                if (IsClose(n, p))
                    return n;
            }
            return null;
        }

        /// <summary>
        /// find a particular node based on ID
        /// </summary>
        /// <param name="ID"> node ID </param>
        /// <returns> found node </returns>
        public Node Find(Node n)
        {
            // Matches by ID, so the returned node can be a different object from the argument.
            return mNodes.Find(existing => existing.ID == n.ID);
        }

        public Node Find(IPoint3D p)
        {
            // Returns the first node in insertion order at the location. It returns null when none
            // is found.
            return mNodes.Find(existing => existing.IsSameLocation(p));
        }

        public Node NearestNode(IPoint3D p)
        {
            // Squared distance gives the same ordering as true distance while avoiding a square
            // root.
            return MoreLinq.MinBy(mNodes, existing => existing.DistanceSquaredTo(p));
        }

        /// <summary>
        /// Add a node to the structural model
        /// </summary>
        /// <param name="n"> node to be added to the model </param>
        public void Add(Node n)
        {
            Debugging.AssertCondition(n != null, "node does not exist");
            // Duplicates are judged by ID only. Two distinct nodes at one location are not
            // rejected here.
            Debugging.AssertCondition(Find(n) == null, "node already added");

            mNodes.Add(n);
        }

        /// <summary>
        /// Utility function to add a node to the model from a mesher node.  The node 
        /// is added from the mesher over to the model here before the model is meshed/partitioned.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public Node Add(MeshNode n)
        {
            // Meshed nodes are matched by location. A mesh node at the same spot as an existing
            // model node reuses that node instead of creating a duplicate, so the returned node
            // may not be new.
            Point3D location = new Point3D(n.X, n.Y, n.Z);
            Node existing = NodeAt(location);
            if (existing != null)
                return (existing);
            else
            {
                // The name is built from the location text. Two mesh nodes at one location
                // therefore map to the same node and never clash on name.
                Node newNode = new Node("Meshed:" + location.ToString(), location, false);
                Add(newNode);
                return (newNode);
            }
        }

        /// <summary>
        /// Provide support for node degrees of freedom
        /// Don't think we need to plot the rotational displacments
        /// </summary>
        /// <param name="aDirection"></param>
        /// <param name="structureType"></param>
        /// <returns></returns>
        public static Boolean CanNodesDisplace(GlobalDOF aDirection, StructureType structureType)
        {
            // Every structure type is allowed to move in a direction unless a case below rules it
            // out. A direction not listed in the switch is always allowed.
            Boolean canMove = true;  // by default all can displace

            switch (aDirection)
            {
                case GlobalDOF.DX:
                    // A plane grid has no in-plane X translation.
                    if (structureType == StructureType.PlaneGrid)
                        canMove = false;
                    break;
                case GlobalDOF.DY:
                    // Plane grid and torsion shape both suppress Y translation.
                    if ((structureType == StructureType.PlaneGrid) ||
                        (structureType == StructureType.TorsionShape)
                        )
                        canMove = false;
                    break;
                case GlobalDOF.DZ:
                    // Plane frame, torsion shape and section capacity all suppress Z translation.
                    if ((structureType == StructureType.PlaneFrame) ||
                        (structureType == StructureType.TorsionShape) ||
                        (structureType == StructureType.SectionCapacity)
                        )
                        canMove = false;
                    break;
                case GlobalDOF.RX:
                case GlobalDOF.RY:
                    // Rotations about X and Y are allowed only for space frames and plane grids.
                    // The torsion clause cannot change the result, because torsion shape is
                    // already neither of those.
                    if (((structureType != StructureType.SpaceFrame) &&
                        (structureType != StructureType.PlaneGrid)) ||
                        (structureType == StructureType.TorsionShape)
                        )
                        canMove = false;
                    break;
                case GlobalDOF.RZ:
                    // Rotation about Z is allowed only for plane frames and space frames.
                    if (((structureType != StructureType.PlaneFrame) &&
                        (structureType != StructureType.SpaceFrame)) ||
                        (structureType == StructureType.TorsionShape)
                        )
                        canMove = false;
                    break;
            }
            return (canMove);
        }

        public Boolean CanNodesDisplace(GlobalDOF aDirection)
        {
            return CanNodesDisplace(aDirection, mStructureType);
        }

        /// <summary>
        /// Get the index of the node.
        /// @note this is the node's place in the array, not node's ID.
        /// </summary>
        /// <param name="n"> node to be found </param>
        /// <returns> index of the node </returns>
        public Int32 Index(Node n)
        {
            Debugging.AssertCondition(n != null, "node does not exist");

            // Returns -1 if the node object is not held. The lookup uses the list's default
            // equality, not ID.
            return (mNodes.IndexOf(n));
        }

        /// <summary>
        /// Determine the nodes which have supports in DX, DY, DZ, RX, RY, RZ.
        /// Run a loop through and figure out which nodes have DX supports, etc.
        /// </summary>
        /// <returns></returns>
        public Int32[] nodeSupportCount()
        {
            // The six slots are indexed by casting 0 to 5 to GlobalDOF. This relies on the enum
            // values 0 to 5 meaning DX, DY, DZ, RX, RY and RZ in that order, matching the summary.
            Int32[] count = new int[6] { 0, 0, 0, 0, 0, 0 };
            foreach (Node n in mNodes)
            {
                for (Int32 i = 0; i < 6; i++)
                {
                    if (n.IsFixed((GlobalDOF)i))
                        count[i]++;
                }
            }
            return (count);
        }

        public String ValidateScissorNodes()
        {
            // Only the first failing scissor node is reported, as the message text. A null result
            // means every node marked as scissor passed, and that includes a model with no scissor
            // nodes.
            return Nodes.Where(n => n.IsScissor).Select(node =>
            {
                // A scissor node passes only if at least three members lying in a global plane are
                // attached to it, and at least two of those are parallel.
                bool hasTwoParallelMembersConnected = false;
                int numConnectedMembers = 0;

                // Holds the normalized directions of the qualifying members attached to this node
                // found so far. Each new direction is compared with all of them.
                var members = new List<Vector3D>();
                foreach (Member member in Members)
                {
                    // The member's X, Y and Z are read as its direction. They are normalized so
                    // that the parallel test works on direction alone, not length.
                    var vec = new Vector3D(member.X, member.Y, member.Z);
                    vec.Normalize();
                    // Members not lying in a global plane are ignored entirely. They count neither
                    // toward the three connections nor toward the parallel pair.
                    if (vec.IsInGlobalPlane())
                    {
                        // Attachment is tested by reference identity, not by location. A different
                        // node object at the same point does not count as connected.
                        if (member.Node1 == node || member.Node2 == node)
                        {
                            numConnectedMembers++;

                            //if we already determined that we have two parallel 
                            //members then just skip this step
                            if (!hasTwoParallelMembersConnected)
                            {
                                for (int i = 0; i < members.Count(); i++)
                                {
                                    //if any of two members are parallel to each other, 
                                    //then they will be on the same axis thus cannot 
                                    //then make a triangle -> valid scissors
                                    if (ScissorParallel(members[i], vec))
                                    {
                                        hasTwoParallelMembersConnected = true;
                                    }
                                }
                            }
                            members.Add(vec);
                        }
                    }

                    // Stop scanning members once both conditions hold. Further members cannot
                    // change the outcome.
                    if (hasTwoParallelMembersConnected && numConnectedMembers >= 3)
                    {
                        break;
                    }
                }

                members.Clear();

                if (numConnectedMembers < 3 || !hasTwoParallelMembersConnected)
                {
                    return "Node " + node.ProductID + " is not connected to members which qualify it as a scissor candidate.";
                }
                return null;
            }).FirstOrDefault(e => e != null);
        }
        public static bool ScissorParallel(IVector3D v1, IVector3D v2)
        {
            // The tolerance of .001 is what decides whether two member directions count as one
            // axis for the scissor check.
            return v1.IsParallel(v2, .001);
        }

        #endregion // Node Methods

        #region Members

        public Member MemberAt(IPoint3D p1, IPoint3D p2)
        {
            foreach (Member m in mMembers)
            {
                // Both node orders are tested, so a member from p2 to p1 is found by a search from
                // p1 to p2.
                if (IsClose(m.Node1, p1) && IsClose(m.Node2, p2))
                    return m;
                if (IsClose(m.Node1, p2) && IsClose(m.Node2, p1))
                    return m;
            }
            return null;
        }

        /// <summary>
        /// find a particular member based on IDId
        /// </summary>
        /// <param name="ID"> member ID </param>
        /// <returns> found member </returns>
        public Member Find(Member m)
        {
            return mMembers.Find(existing => existing.ID == m.ID);
        }

        /// <summary>
        /// Add a member to the structural model
        /// </summary>
        /// <param name="m"> member to be added to the model </param>
        public void Add(Member m)
        {
            Debugging.AssertCondition(m != null, "Failed to add a member to model: cannot add a null member.");
            Debugging.AssertCondition(Find(m) == null, "Failed to add member: " + m.ProductID + " to model.  A member with this ID already exists.");

            // Check if a member exists on this spot already.  This may be due to the user faliing to
            // check the nodal tolerance.  Throw an exception when this happens so we can throw it to the
            // application later on.

            Member existing = MemberAt(m.Node1, m.Node2);
            if (existing != null)
            {
                throw new IXRARIXException(("Failed to add member: " + m.ProductID + " to the model. Member: " + existing.ProductID + " is already at this location. ") +
                                            ("The members may be overlapping. You might try adjusting the nodal tolerance."));
            }

            mMembers.Add(m);
        }

        /// <summary>
        /// Handle the member's translational degrees of freedom.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="sType"></param>
        /// <returns></returns>
        public static Boolean CanMembersDisplace(SupportDOFs d, StructureType sType)
        {
            // Support directions are first mapped to global directions, so both overloads apply
            // the same table.
            return CanMembersDisplace(DegreesOfFreedom.SupportToGlobal(d), sType);
        }
        private static Boolean CanMembersDisplace(GlobalDOF d, StructureType sType)
        {
            // For members, DX is always allowed. DY and RZ need a plane or space frame. DZ, RX and
            // RY need a space frame.
            Boolean canMove = true;  // by default all can displace

            switch (d)
            {
                case GlobalDOF.DY:
                case GlobalDOF.RZ:
                    if ((sType != StructureType.PlaneFrame) &&
                        (sType != StructureType.SpaceFrame))
                        canMove = false;
                    break;
                case GlobalDOF.DZ:
                case GlobalDOF.RX:
                case GlobalDOF.RY:
                    if (sType != StructureType.SpaceFrame)
                        canMove = false;
                    break;
            }
            return (canMove);
        }

        public Boolean CanMembersDisplace(GlobalDOF d)
        {
            return CanMembersDisplace(d, mStructureType);
        }

        #endregion // Members

        #region Plates

        /// <summary>
        /// Find a plate with a particular Id (not to be confused with product ID)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Plate FindPlate(Int32 id)
        {
            return mPlates.Find(existing => existing.ID == id);
        }

        public Plate FindPlate(string id)
        {
            // Looks up by ProductID, the user-facing name, rather than the numeric ID used by the
            // integer overload.
            return mPlates.Find(existing => existing.ProductID == id);
        }

        /// <summary>
        /// Returns a member based on Id (to be provided to Ixrarix.Core)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Member FindMember(Int32 id)
        {
            return mMembers.Find(existing => existing.ID == id);
        }

        public Member FindMember(string id)
        {
            return mMembers.Find(existing => existing.ProductID == id);
        }

        /// <summary>
        /// Return a plate that was created by the mesher method.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="zeroBasedIndex"></param>
        /// <returns></returns>
        public Plate MeshedPlate(string area, Int32 zeroBasedIndex)
        {
            // The counter starts at -1 so the first plate owned by the named area brings it to 0
            // and matches index 0. Plates owned by other areas do not advance it, so the index
            // counts only within that area, in the order the plates were added.
            Int32 cnt = -1;
            foreach (Plate p in mPlates)
            {
                // Increment the count of the number of plates until the
                // set acquired so far matches the zero based index given.
                if (p.AreaOwner != null && p.AreaOwner.Area.Name == area)
                    cnt++;

                // This check also runs for plates of other areas. Once the counter reaches the
                // index, it stays there until a later plate of the same area advances it. A
                // negative index can never match, so it returns null.
                if (cnt == zeroBasedIndex)
                    return (p);
            }
            return (null);
        }

        /// <summary>
        /// Find a plate
        /// </summary>
        /// <param name="p"> plate to be found </param>
        /// <returns> found plate </returns>
        public Plate Find(Plate p)
        {
            return mPlates.Find(existing => existing.ID == p.ID);
        }

        /// <summary>
        /// Add a plate to the structural model
        /// </summary>
        /// <param name="p"></param>
        public void Add(Plate p)
        {
            Debugging.AssertCondition(p != null, "plate does not exist");
            Debugging.AssertCondition(Find(p) == null, "plate already added");

            mPlates.Add(p);
        }
        public Dictionary<Node, List<Plate>> GetPlateMap()
        {
            // Every model node gets an entry, so a node with no plates maps to an empty list
            // rather than being absent. A plate referencing a node not in this model makes the
            // dictionary indexer throw KeyNotFoundException.
            var dict = mNodes.ToDictionary(n => n, n => new List<Plate>());
            foreach (Plate plate in mPlates)
            {
                foreach (Node n in plate.Nodes)
                {
                    dict[n].Add(plate);
                }
            }

            return dict;
        }

        #endregion // Plates

        #region Springs

        public Spring SpringAt(IPoint3D p)
        {
            foreach (Spring s in mSprings)
            {
                if (IsClose(s.Node, p))
                    return s;
            }
            return null;
        }

        /// <summary>
        /// find a particular spring based on ID
        /// </summary>
        /// <param name="n"> spring to be found </param>
        /// <returns> found spring </returns>
        public Spring Find(Spring n)
        {
            return mSprings.Find(existing => existing.ID == n.ID);
        }

        /// <summary>
        /// Return a spring based on the spring's product ID distinction.
        /// </summary>
        /// <param name="name"></param>
        public Spring FindSpring(string name)
        {
            return mSprings.Find(existing => existing.ProductID == name);
        }
        public List<Spring> FindSprings(Point3D p)
        {
            // Unlike SpringAt, this collects every spring whose node is at zero distance from the
            // point.
            return mSprings.FindAll(existing => DoubleUtility.IsZero(existing.Node.DistanceTo(p)));
        }

        /// <summary>
        /// Add a spring to the structural model
        /// </summary>
        /// <param name="s"> spring to be added to the model </param>
        public void Add(Spring s)
        {
            Debugging.AssertCondition(s != null, "spring does not exist");
            Debugging.AssertCondition(s.Node != null, "node does not exist");
            Debugging.AssertCondition(Find(s) == null, "spring already added");
            // A spring's node must already be in the model, matched by location, so nodes have to
            // be added before the springs that use them.
            Debugging.AssertCondition(NodeAt(s.Node) != null, "node does not exist");

            mSprings.Add(s);
        }

        /// <summary>
        /// Get the index of the spring.
        /// @note this is the spring's place in the array, not spring's ID.
        /// </summary>
        /// <param name="n"> spring to be found </param>
        /// <returns> index of the spring </returns>
        public Int32 Index(Spring n)
        {
            Debugging.AssertCondition(n != null, "spring does not exist");

            return (mSprings.IndexOf(n));
        }

        #endregion // Springs

        #region Cables

        public Cable CableAt(IPoint3D p1, IPoint3D p2)
        {
            foreach (Cable c in mCables)
            {
                // As with members, a cable is matched in either direction between the two points.
                if (IsClose(c.Node1, p1) && IsClose(c.Node2, p2))
                    return c;
                if (IsClose(c.Node1, p2) && IsClose(c.Node2, p1))
                    return c;
            }
            return null;
        }

        /// <summary>
        /// find a particular cable based on ID
        /// </summary>
        /// <param name="ID"> cable ID </param>
        /// <returns> found cable </returns>
        public Cable Find(Cable c)
        {
            return mCables.Find(existing => existing.ID == c.ID);
        }

        public Cable FindCable(string name)
        {
            return mCables.Find(existing => existing.ProductID == name);
        }
        public List<Cable> FindCables(Point3D p)
        {
            // A cable is included if either end lies at the point.
            return mCables.FindAll(existing => DoubleUtility.IsZero(existing.Node1.DistanceTo(p)) || DoubleUtility.IsZero(existing.Node2.DistanceTo(p)));
        }

        /// <summary>
        /// Add a cable to the structural model
        /// </summary>
        /// <param name="c"> cable to be added to the model </param>
        public void Add(Cable c)
        {
            Debugging.AssertCondition(c != null, "cable does not exist");
            Debugging.AssertCondition(c.Node1 != null, "start point done does not exist");
            Debugging.AssertCondition(c.Node2 != null, "end point node does not exist");
            Debugging.AssertCondition(Find(c) == null, "cable already added");
            // Both end nodes must already be in the model, matched by location, so cables are
            // added after their nodes.
            Debugging.AssertCondition(NodeAt(c.Node1) != null, "cable start point node does not exist");
            Debugging.AssertCondition(NodeAt(c.Node2) != null, "cable end point node does not exist");

            mCables.Add(c);
        }

        /// <summary>
        /// Get the index of the cable.
        /// @note this is the cable's place in the array, not cable's ID.
        /// </summary>
        /// <param name="c"> cable to be found </param>
        /// <returns> index of the cable </returns>
        public Int32 Index(Cable c)
        {
            Debugging.AssertCondition(c != null, "cable does not exist");

            return (mCables.IndexOf(c));
        }

        #endregion // Cables

        #region Model Areas


        public ModelArea FindArea(Int32 id)
        {
            return (mMeshedAreas.FirstOrDefault(a => a.ID == id));
        }

        public ModelArea FindArea(String areaName)
        {
            Debugging.AssertString(areaName, "areaName");

            // Returns the first area with that name. Because names are not checked for uniqueness
            // on Add, later areas with the same name are unreachable here.
            return (mMeshedAreas.FirstOrDefault(a => a.Area.Name == areaName));
        }
        #endregion

        #region AreaSides
        public AreaSide FindAreaSide(Int32 id)
        {
            return (mAreaSides.FirstOrDefault(s => s.ID == id));
        }

        /// <summary>
        /// Determine the number of area and arrays of side indices that a side is contained within
        /// in an model.  If there are more than 1 areas then the call is to adjaceny logic to 
        /// resolve the area intersections
        /// </summary>
        /// <param name="pS">The area side for what is being used to find all area that the side is found in</param>
        /// <param name="indices">list of integer index arrays for finding the area sides in the areas.  Used for driving the shape logic later.</param>
        /// <param name="areas">the list of areas that contain the area side</param>
        /// <returns>the number of arrays containing indices</returns>
        public Int32 AreaSideAreaInformation(AreaSide pS, out List<Int32> indices, out List<ModelArea> areas)
        {
            indices = new List<int>();
            areas = new List<ModelArea>();

            Debugging.AssertCondition(pS != null, "area side does not exist");

            foreach (ModelArea area in ModelAreas)
            {
                Int32 i = 0;
                // The index is reset for each area, so each entry in indices is the side's
                // position within that area alone.
                if (area != null && area.ContainsSide(pS, ref i))
                {
                    areas.Add(area);
                    indices.Add(i);
                }
            }
            // The two output lists always have equal length, and the returned count equals that
            // length. A count above one means the side is shared between areas.
            return (areas.Count);
        }


        /// <summary>
        /// Add a area to the structural model: this is normally done with the areas will come from the area
        /// area mesher.
        /// </summary>
        /// <param name="a"> area to be added to the model </param>
        public void Add(ModelArea a)
        {
            Debugging.AssertCondition(a != null, "area does not exist");
            // The duplicate check uses the list's default equality, not the area ID as the other
            // Add methods do.
            Debugging.AssertCondition(!mMeshedAreas.Contains(a), "area already added");

            // The area is stored before its sides are merged. Each side either joins the shared
            // side list or updates an overlapping side already held.
            mMeshedAreas.Add(a);
            for (int s = 0; s < a.AreaSides(); ++s)
            {
                AreaSide aSide = a.AreaSide(s);
                Debugging.AssertCondition(aSide != null, "area side does not exist");

                if (!UpdateExisting(aSide))
                    mAreaSides.Add(aSide);

            }
        }

        /// <summary>
        /// When ModelAreas are generated the side of the plates will be recordered, the BC's will be applied, 
        /// but typicall a side (which is adjacent to another side) will not be found in the underlying meshed
        /// model. (each model area is logically seperate from each other)   UpdateExisting
        /// will check for common sides that are entirely overlapping.
        /// 
        /// This routine will set the model area bc if a same model side already exists and is the same. 
        /// The areas create around closed area from undeflected shape are fully meshed.
        /// 
        /// @warning this method of looking for already processed overlapping areas may cause problems if the BCs are different
        /// for each area.
        /// </summary>
        /// <param name="newSide"></param>
        /// <returns></returns>
        private Boolean UpdateExisting(AreaSide newSide)
        {

            // The first overlapping side already held wins. Its Support is replaced by the new
            // side's Support, and the new side is not stored. When sides are shared, the support
            // of the last area added is the one that remains.
            foreach (AreaSide existing in mAreaSides)
            {
                if (existing.IsOverlapping(newSide))
                {
                    //until code is setup to handle multiple supports (i.e. for when sides overlap)
                    //this will just overwrite support with the second area's support
                    existing.Support = newSide.Support;
                    return (true);
                }
            }
            return (false);
        }
        #endregion // AreaSides

        public RigidDiaphragm GetRigidDiaphragmContainingNode(Node node)
        {
            return null;
        }


        #region Helpers

        private Boolean IsClose(IPoint3D n, IPoint3D p)
        {
            return n.IsSameLocation(p);
        }

        #endregion
    }
}
