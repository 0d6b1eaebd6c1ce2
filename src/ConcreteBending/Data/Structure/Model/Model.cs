/*
 * Holds the editable structure of a concrete slab model. That covers nodes, beams and line
 * supports built on shared nodes, point supports, load points and, through AreaModel, the areas
 * and their vertices, plus an optional mesh and member-meshing result. Edits take a Change that
 * collects added, modified and removed objects together with an ErrorMsg; most methods stop at the
 * first error, and callers must check it. Nodes are found or created within the nodal tolerance,
 * so members meeting at a point share one Node. Whole-model moves and rotations, pattern and
 * mirror copies, stability checks and warnings, DXF import and export, and binary persistence also
 * live here, with Write and Read keeping one fixed collection order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Windows;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.TwoD;
using IXRARIX.Data.UI;
using Media3D = System.Windows.Media.Media3D;
using ReadWrite = IXRARIX.Core.Interfaces.ReadFile;

namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    public partial class Model : IReadonlyModel
    {
        /// <summary>
        /// These preferences are static, so every Model shares them. The collections read the
        /// prefixes each time they make a name, and ImportDxf switches the two orientation-naming
        /// flags while it runs.
        /// </summary>
        public static readonly StringPreference DefaultAreaNamePrefix = new StringPreference("Slab Names", "S");
        public static readonly StringPreference DefaultBeamNamePrefix = new StringPreference("Beam Names", "B");
        public static readonly BoolPreference NameBeamsByOrientation = new BoolPreference("Beam names from orientation?", true, BoolPreference.Display.YesNo);
        public static readonly StringPreference DefaultLineSupportNamePrefix = new StringPreference("Line Support Names", "Ls");
        public static readonly BoolPreference NameLineSupportsByOrientation = new BoolPreference("Support names from orientation?", true, BoolPreference.Display.YesNo);
        public static readonly StringPreference DefaultPlateNamePrefix = new StringPreference("Plate Names", "P");
        /// <summary>
        /// When true, the next beam, line support or area template copies the last object added;
        /// when false, templates come from defaults.
        /// </summary>
        public static readonly BoolPreference DefaultPersistantProperties = new BoolPreference("Remember Properties", true, BoolPreference.Display.YesNo);
        public static readonly StringPreference DefaultNodeNamePrefix = new StringPreference("Node Names", "N");

        /// <summary>
        /// Written at both ends of the stream; Read compares the stored value against older
        /// versions to skip or default data that older files lack.
        /// </summary>
        private const int FileVersion = 20170622;

        private readonly NodeCollection mNodes;
        private readonly BeamCollection mBeams;
        /// <summary>
        /// Holds the line supports; the name is internal only, and the public property is
        /// LineSupports.
        /// </summary>
        private readonly LineSupportCollection mWalls;
        private readonly PointSupportCollection mPointSupports;
        private readonly LoadPointCollection mLoadPoints;

        private readonly AreaModel mAreaModel;

        /// <summary>
        /// The five point and member collections followed by the area model's collections; used for
        /// selectable objects and for looking up a collection by data type.
        /// </summary>
        private readonly IEnumerable<IModelCollection> mAllCollections;
        /// <summary>
        /// Null until SetMesh is called and again after DeleteMesh; it is not written by Write.
        /// </summary>
        private MeshData mMesh;
        /// <summary>
        /// Result of member meshing, or null when none exists; ElementsAt and Problems read it.
        /// </summary>
        private MemberMeshResult mMemberMeshingResults;
        private readonly IModelCriteria mCriteria;

        /// <summary>
        /// mCriteria is assigned before AreaModel is created, and mAllCollections is built only
        /// after the area model exists, so its collections can be appended.
        /// </summary>
        public Model(IModelCriteria criteria)
        {
            mNodes = new NodeCollection(criteria);
            mBeams = new BeamCollection();
            mWalls = new LineSupportCollection();
            mPointSupports = new PointSupportCollection(criteria);
            mLoadPoints = new LoadPointCollection(criteria);
            mCriteria = criteria;
            mAreaModel = new AreaModel(mCriteria);
            mMesh = null;

            var all = new List<IModelCollection>() { mNodes, mBeams, mWalls, mPointSupports, mLoadPoints };
            all.AddRange(mAreaModel.AllCollections);
            mAllCollections = all;
            mMemberMeshingResults = null;
        }


        /// <summary>
        /// Clones by writing this model to a memory stream and reading it into a new Model with the
        /// given criteria, so the clone gets its own collections and objects. The mesh is not part
        /// of Write, so it is cloned separately; the member-meshing result is assigned as is.
        /// </summary>
        public Model DeepClone(IReadReference project, IModelCriteria criteria)
        {
            Model clone = null;
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                Write(writer);
                // The stream must be rewound to the start before reading, or Read would begin at
                // the end of what Write produced.
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new BinaryReader(stream);
                clone = new Model(criteria);
                clone.Read(reader, project);
            }
            clone.mMesh = null;
            if (mMesh != null)
            {
                var mesh = mMesh.DeepClone(project);
                clone.mMesh = mesh;
            }
            clone.mMemberMeshingResults = mMemberMeshingResults;
            return clone;
        }

        public Concrete Concrete { get { return mAreaModel.Concrete; } }

        /// <summary>
        /// On success every area, beam and line support is reported modified, so anything that
        /// depends on them can refresh after the material change.
        /// </summary>
        public void ChangeMaterial(Concrete newMaterial, Change change)
        {
            change.ErrorMsg = mAreaModel.ChangeMaterial(newMaterial);
            if (change.ErrorMsg == null)
            {
                change.ModifyRange(Areas);
                change.ModifyRange(Beams);
                change.ModifyRange(LineSupports);
            }
        }

        public IEnumerable<Node> Nodes { get { return mNodes; } }

        public void AddNode(double x, double y, double z, Node template, Change change)
        {
            IPoint3D pt = new Point3D(x, y, z);
            AddNodes(new[] { pt }, template, change);
        }

        /// <summary>
        /// Each location becomes a new node, with no find-first step; the loop stops at the first
        /// failure, and nodes added before it stay in the collection and the Change.
        /// </summary>
        public void AddNodes(IEnumerable<IPoint3D> locations, Node template, Change change)
        {
            foreach (var pt in locations)
            {
                Node newNode;
                InternalAddNode(pt, change, out newNode);
                if (change.ErrorMsg != null) break;
            }
        }

        public void ModifyNode(Node original, Node template, Change change)
        {
            mNodes.Modify(original, template, change);
        }

        /// <summary>
        /// Applies each end move in turn. If a node already exists at the destination, the member
        /// end is re-pointed to it. If the old end node is shared with another beam or line
        /// support, a new node is made at the destination so the other member stays put. Otherwise
        /// the node itself is moved.
        /// </summary>
        public void MoveMembers(IReadOnlyList<MemberMove> moves, Change change)
        {
            foreach (var move in moves)
            {
                var atNode = mNodes.FirstAt(move.To, mCriteria.NodalTolerance);
                if (atNode != null)
                {
                    ChangeMemberNode(move.Member, atNode, move.Start, change);
                }
                else
                {
                    var toMove = move.Member.GetNode(move.Start);
                    // Collects the end nodes of every beam and line support except the one being
                    // moved, to see whether the old node is shared.
                    var pointMembers = Beams.Concat(LineSupports).Where(m => m != move.Member).SelectMany(m => MoreLinq.Enumerate(m.Node1, m.Node2));
                    var inUse = pointMembers.Any(n => n == toMove);
                    if (inUse)
                    {
                        // The new node is added directly, without the uniqueness check
                        // InternalAddNode performs, and then becomes the member's end.
                        var newNode = new Node(move.To, mNodes.NextName());
                        mNodes.Add(newNode);
                        change.Add(newNode);
                        ChangeMemberNode(move.Member, newNode, move.Start, change);
                    }
                    else
                    {
                        Modify(toMove, change, n => n.MoveTo(move.To));
                    }
                }
            }
            // The ?? chain keeps the first error from nodes, then beams, then line supports; null
            // means all three are valid.
            change.ErrorMsg = mNodes.IsValid() ?? mBeams.IsValid() ?? mWalls.IsValid();
        }

        private void ChangeMemberNode(Member member, Node newNode, bool atStart, Change change)
        {
            Modify(member, change, m => m.SetNode(atStart, newNode));
        }

        /// <summary>
        /// Mutates data in place between PrivateProjectSuppressIDCheck(true) and (false), then
        /// reports it as modified. Moves, rotations and node changes all go through here.
        /// </summary>
        private void Modify<T>(T data, Change change, Action<T> modify) where T : BaseData
        {
            data.PrivateProjectSuppressIDCheck(true);
            modify(data);
            data.PrivateProjectSuppressIDCheck(false);
            change.Modify(data);
        }

        private void InternalAddNode(IPoint3D pt, Change change, out Node newNode)
        {
            var name = mNodes.NextName();
            InternalAddNode(pt, name, change, out newNode);
        }

        /// <summary>
        /// newNode is cleared only when the collection's uniqueness check fails; if the node's own
        /// IsValid fails it still refers to the node that was not added.
        /// </summary>
        private void InternalAddNode(IPoint3D pt, string name, Change change, out Node newNode)
        {
            Debugging.AssertObject(pt, "bad pt sent to InternalAddNode");
            newNode = new Node(pt, name);
            change.ErrorMsg = newNode.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mNodes.Validate(newNode);
                if (change.ErrorMsg == null)
                {
                    mNodes.Add(newNode);
                    change.Add(newNode);
                }
                else
                {
                    newNode = null;
                }
            }
        }

        private List<Node> FindOrCreateNodes(IEnumerable<IPoint3D> pts, Change change)
        {
            // Same length and order as pts, so callers can pair result entries by index.
            var nodes = new List<Node>();
            foreach (var pt in pts)
            {
                var found = FindOrCreateNode(pt, change);
                nodes.Add(found);
            }
            return nodes;
        }

        //used when adding nodes at model level (like from a line segment)
        private Node FindOrCreateNode(IPoint3D pt, Node template, Change change, out bool isNew)
        {
            // A point within tolerance of an existing node returns that node with isNew false.
            // Otherwise AddNode appends a node, so mNodes.Last() is the new one, and isNew becomes
            // true only when no error was raised.
            var found = mNodes.Find(pt);
            isNew = false;
            if (found == null)
            {
                AddNode(pt.X, pt.Y, pt.Z, template, change);
                if (change.ErrorMsg == null)
                {
                    found = mNodes.Last();
                    isNew = true;
                }
            }
            return found;
        }

        //used when copying members
        private Node FindOrCreateNode(IPoint3D pt, Change change)
        {
            // Uses the same tolerance lookup as the other overload, but creates the node through
            // InternalAddNode directly, with no template.
            var found = mNodes.Find(pt);
            if (found == null)
            {
                InternalAddNode(pt, change, out found);
                Debugging.AssertCondition(change.ErrorMsg == null && found != null, "failed in FindOrCreateNode");
            }

            return found;
        }

        public IReadOnlyList<Member> Beams { get { return mBeams; } }

        /// <summary>
        /// With defaults the template gets a plain prefix name, not an orientation-based one, and
        /// placeholder nodes from PreferenceBeam. With a remembered beam the template copies the
        /// last beam's properties and has null nodes.
        /// </summary>
        public Member NextBeamTemplate
        {
            get
            {
                //if properties should not persist, return template based on preferences
                //else return template based on the last member added
                Member template;
                if (!DefaultPersistantProperties.BoolValue)
                {
                    template = PreferenceBeam();
                    template.Name = mBeams.NextName();
                }
                else
                {
                    var last = mBeams.LastOrDefault();
                    if (last == null)
                    {
                        template = PreferenceBeam();
                        template.Name = mBeams.NextName();
                    }
                    else
                    {
                        template = Member.BuildFromTemplate(null, null, mBeams.NextName(), last);
                    }
                }
                return template;
            }
        }

        /// <summary>
        /// The placeholder nodes (0,0) and (10,0) are not in mNodes; they only give the template a
        /// length and direction.
        /// </summary>
        private Member PreferenceBeam()
        {
            return new Member(MemberSource.Beam)
            {
                Node1 = new Node(0, 0, "TestNode1"),
                Node2 = new Node(10, 0,  "TestNode2")
            };
        }

        public void AddBeam(IPoint3D p1, IPoint3D p2, Member templateMember, Change change)
        {
            AddBeams(new[] { p1, p2 }, change, templateMember);
        }

        /// <summary>
        /// Every point is resolved to a node first; the nodes are then consumed in pairs, because
        /// nodes[++i] advances i inside the loop. Four points give beams (p0,p1) and (p2,p3); with
        /// an odd count the last point gets a node but no beam.
        /// </summary>
        public void AddBeams(IEnumerable<IPoint3D> members, Change change, Member templateMember = null)
        {
            var nodes = FindOrCreateNodes(members, change);
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                var member = NextBeam(nodes[i], nodes[++i], change, templateMember);
                change.ErrorMsg = member.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mBeams.Validate(member);
                    if (change.ErrorMsg == null)
                    {
                        mBeams.Add(member);
                        change.Add(member);
                    }
                }
                // The first invalid or conflicting beam stops the loop; beams added before it stay
                // in place.
                if (change.ErrorMsg != null) break;
            }
        }

        public void ModifyBeams(ModificationSet<Member> members, Change change)
        {
            mBeams.Modify(members, change);
        }

        /// <summary>
        /// The member is built with a placeholder name and renamed afterwards, because the
        /// orientation-based name needs the member's actual end nodes.
        /// </summary>
        private Member NextBeam(Node n1, Node n2, Change change, Member templateMember = null)
        {
            templateMember = templateMember ?? NextBeamTemplate;
            var member = Member.BuildFromTemplate(n1, n2, "member", templateMember);
            member.Name = mBeams.NextName(member, mCriteria.VerticalDirection);
            return member;
        }

        /// <summary>
        /// Determines whether we can extend the plot by checking for collinear members
        /// </summary>
        public void CanExtendBeam(Member member, out bool backward, out bool forward)
        {
            backward = true;                    //assume that we can extend the member at first
            forward = true;

            // Starts from both directions allowed and clears each one when a parallel beam shares
            // that end. For example, a parallel beam touching only Node2 leaves backward true and
            // forward false.
            foreach (var memb in Beams)
            {
                if (memb != member)
                {
                    if (memb.IsParallel(member))    //check if they are parallel
                    {
                        if (memb.Node1 == member.Node1 || memb.Node2 == member.Node1)   //check if the sharing the same starting point
                            backward = false;

                        if (memb.Node1 == member.Node2 || memb.Node2 == member.Node2)   //check if they are sharing the same end point
                            forward = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the member extend crossings.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <param name="backwardPoints">The extend points at member start</param>
        /// <param name="forwardPoints">The forward extend points.</param>
        public void GetBeamExtendCrossings(Member member, out List<IPoint3D> backwardPoints, out List<IPoint3D> forwardPoints)
        {
            //these are lists that will be used for computing the extend points
            backwardPoints = new List<IPoint3D>();
            forwardPoints = new List<IPoint3D>();
            // The tolerance scales with the member: a member 20 long gives 0.02 for both the
            // intersection and the on-segment tests.
            double tolerance = member.Length / 1000;

            //go trough all the members in document
            foreach (var memb in Beams)
            {
                //if the member is not the actuall member 
                if (memb != member)
                {
                    //and if they are not parallel
                    if (!memb.IsParallel(member))
                    {
                        //check for crossings
                        var pt = memb.InfiniteIntersection(member, tolerance);
                        //if there are crossing inside the segment of this member
                        if (pt != null && memb.IsOnSegment(pt, true, tolerance) && !member.IsOnSegment(pt, true, tolerance))
                        {
                            //start by checking which side of the member the crossing is
                            var dist1 = pt.DistanceSquaredTo(member.Node1);
                            var dist2 = pt.DistanceSquaredTo(member.Node2);
                            //make sure the member does not have 0 length
                            if (!DoubleUtility.IsZero(dist1) && !DoubleUtility.IsZero(dist2))
                            {
                                // A crossing counts as backward when it is nearer Node1 than
                                // Node2. Member (0,0)-(10,0) with a crossing at (-3,0) gives dist1
                                // 9 and dist2 169, so it is backward. Only crossings on the other
                                // beam's segment but off this member's segment, on its extension,
                                // reach here; duplicates are dropped.
                                if ((dist1 < dist2) && (backwardPoints.Count(p => p.DistanceSquaredTo(pt).IsZero()) == 0))
                                {
                                    backwardPoints.Add(pt);
                                }
                                else if (forwardPoints.Count(p => p.DistanceSquaredTo(pt).IsZero()) == 0)
                                {
                                    forwardPoints.Add(pt);
                                }
                            }
                        }
                    }
                }
            }

            //sort grounded by i.e closest to the start of beam and floating forward (closets to the end of beam)
            backwardPoints.Sort((a, b) => a.DistanceSquaredTo(member.Node1).CompareTo(b.DistanceSquaredTo(member.Node1)));
            forwardPoints.Sort((a, b) => a.DistanceSquaredTo(member.Node2).CompareTo(b.DistanceSquaredTo(member.Node2)));
        }

        public IReadOnlyList<Member> LineSupports { get { return mWalls; } }

        /// <summary>
        /// Picks defaults or the last line support the same way as NextBeamTemplate, then always
        /// replaces the nodes with placeholders at (0,0) and (19,0), which are not in mNodes.
        /// </summary>
        public Member NextLineSupportTemplate
        {
            get
            {
                //if should not persist based on selection, use the preferences
                //else use properties from last wall added (ignore other walls)
                Member template;
                if (!DefaultPersistantProperties.BoolValue)
                {
                    template = PreferenceWall();
                    template.Name = mWalls.NextName();
                }
                else
                {
                    var last = mWalls.LastOrDefault();
                    if (last == null)
                    {
                        template = PreferenceWall();
                        template.Name = mWalls.NextName();
                    }
                    else
                    {
                        template = Member.BuildFromTemplate(null, null, mWalls.NextName(), last);
                    }
                }

                template.Node1 = new Node(0, 0, "TestNode1");
                template.Node2 = new Node(19, 0, "TestNode2");
                return template;
            }
        }

        private Member PreferenceWall()
        {
            // Unlike PreferenceBeam, this sets no nodes; the caller assigns placeholders
            // afterwards.
            return new Member(MemberSource.LineSupport); ;
        }

        public void AddWall(IPoint3D p1, IPoint3D p2, Member templateMember, Change change)
        {
            AddWalls(new[] { p1, p2 }, change, templateMember);
        }

        /// <summary>
        /// Same pairing as AddBeams: nodes are consumed two at a time, and an odd last point gets a
        /// node but no line support.
        /// </summary>
        public void AddWalls(IEnumerable<IPoint3D> members, Change change, Member templateMember = null)
        {
            var nodes = FindOrCreateNodes(members, change);
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                var member = NextWall(nodes[i], nodes[++i], change, templateMember);
                change.ErrorMsg = member.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mWalls.Validate(member);
                    if (change.ErrorMsg == null)
                    {
                        mWalls.Add(member);
                        change.Add(member);
                    }
                }
                if (change.ErrorMsg != null) break;
            }
        }

        public void ModifyWalls(ModificationSet<Member> members, Change change)
        {
            mWalls.Modify(members, change);
        }

        /// <summary>
        /// Built with a placeholder name, then renamed from its orientation once the nodes are set.
        /// </summary>
        private Member NextWall(Node n1, Node n2, Change change, Member templateMember = null)
        {
            templateMember = templateMember ?? NextLineSupportTemplate;
            var member = Member.BuildFromTemplate(n1, n2, "member", templateMember);
            member.Name = mWalls.NextName(member, mCriteria.VerticalDirection);
            return member;
        }

        public IReadOnlyList<PointSupport> PointSupports { get { return mPointSupports; } }

        /// <summary>
        /// Always creates a new point support, with no find-first step; a name given here replaces
        /// the generated one before validation, and a location within tolerance of an existing
        /// support is rejected.
        /// </summary>
        public void AddPointSupport(IPoint3D p, Change change, string name = null)
        {
            var newPointSupport = NextPointSupport(p, change);
            if (name != null) newPointSupport.Name = name;
            change.ErrorMsg = newPointSupport.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mPointSupports.Validate(newPointSupport);
                if (change.ErrorMsg == null)
                {
                    mPointSupports.Add(newPointSupport);
                    change.Add(newPointSupport);
                }
            }
        }

        /// <summary>
        /// Returns the new object even when it failed validation and was not added; callers must
        /// check change.ErrorMsg.
        /// </summary>
        public PointSupport AddPointSupport(IPoint3D p, Change change, PointSupport template)
        {
            var newPointSupport = NextPointSupport(p, change, template);
            change.ErrorMsg = newPointSupport.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mPointSupports.Validate(newPointSupport);
                if (change.ErrorMsg == null)
                {
                    mPointSupports.Add(newPointSupport);
                    change.Add(newPointSupport);
                }
            }
            return newPointSupport;
        }

        public void ModifyPointSupport(PointSupport original, PointSupport template, Change change)
        {
            mPointSupports.Modify(original, template, change);
        }

        public void ModifyPointSupports(ModificationSet<PointSupport> pointSupports, Change change)
        {
            mPointSupports.Modify(pointSupports, change);
        }

        private PointSupport NextPointSupport(IPoint3D p, Change change)
        {
            PointSupport ms = new PointSupport(mPointSupports.NextName(), p);
            return ms;
        }

        /// <summary>
        /// Properties are copied from the template while the name and location are new.
        /// </summary>
        private PointSupport NextPointSupport(IPoint3D p, Change change, PointSupport template)
        {
            return new PointSupport(mPointSupports.NextName(), p, template);
        }

        public IReadOnlyList<LoadPoint> LoadPoints { get { return mLoadPoints; } }

        /// <summary>
        /// Mirrors AddPointSupport: an explicit name replaces the generated one, and the uniqueness
        /// check applies to load points.
        /// </summary>
        public void AddLoadPoint(IPoint3D p, Change change, string name = null)
        {
            var newLoadPoint = NextLoadPoint(p, change);
            if (name != null) newLoadPoint.Name = name;
            change.ErrorMsg = newLoadPoint.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mLoadPoints.Validate(newLoadPoint);
                if (change.ErrorMsg == null)
                {
                    mLoadPoints.Add(newLoadPoint);
                    change.Add(newLoadPoint);
                }
            }
        }

        /// <summary>
        /// Returns the load point whether or not it was added; change.ErrorMsg tells which.
        /// </summary>
        public LoadPoint AddLoadPoint(IPoint3D p, Change change, LoadPoint template)
        {
            var newLoadPoint = NextLoadPoint(p, change, template);
            change.ErrorMsg = newLoadPoint.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mLoadPoints.Validate(newLoadPoint);
                if (change.ErrorMsg == null)
                {
                    mLoadPoints.Add(newLoadPoint);
                    change.Add(newLoadPoint);
                }
            }
            return newLoadPoint;
        }

        public void ModifyLoadPoint(LoadPoint original, LoadPoint template, Change change)
        {
            mLoadPoints.Modify(original, template, change);
        }

        public void ModifyLoadPoint(ModificationSet<LoadPoint> loadPoints, Change change)
        {
            mLoadPoints.Modify(loadPoints, change);
        }

        private LoadPoint NextLoadPoint(IPoint3D p, Change change)
        {
            LoadPoint ml = new LoadPoint(mLoadPoints.NextName(), p);
            return ml;
        }

        private LoadPoint NextLoadPoint(IPoint3D p, Change change, LoadPoint template)
        {
            return new LoadPoint(mLoadPoints.NextName(), p, template);
        }



        /// <summary>
        /// Area edits are forwarded to AreaModel, which handles vertex sharing, cleanup and the
        /// boundary rebuild.
        /// </summary>
        internal void AddArea(IEnumerable<IPoint3D> nodes, Change change)
        {
            mAreaModel.AddArea(nodes, change);
        }

        internal void AddArea(IEnumerable<IPoint3D> nodes, Area template, Change change)
        {
            mAreaModel.AddArea(nodes, template, change);
        }

        internal void AddArea(IPoint3D center, IEnumerable<IPoint3D> nodes, Area.AreaType type, double meshThickness, Change change)
        {
            mAreaModel.AddArea(center, nodes, type, meshThickness, change);
        }

        internal void ModifyAreas(ModificationSet<Area> areas, Change change)
        {
            mAreaModel.ModifyAreas(areas, change);
        }

        internal void ModifyAreaReinforcement(ModificationSet<Area> areas, Change change)
        {
            mAreaModel.ModifyAreaReinforcement(areas, change);
        }

        public void MergeAreas(Change change)
        {
            mAreaModel.MergeAreas(change);
        }

        internal void ModifyVertices(ModificationSet<Vertex> verts, Change change)
        {
            mAreaModel.ModifyVertices(verts, change);
        }

        public IReadOnlyList<Area> Areas { get { return mAreaModel.Areas; } }
        public IReadOnlyList<Vertex> Vertices { get { return mAreaModel.Vertices; } }
        public Area NextAreaTemplate { get { return mAreaModel.NextAreaTemplate; } }

        public bool HasBoundaryAt(double x, double y)
        {
            return BoundaryAt(x, y) != null;
        }

        public Area BoundaryAt(double x, double y)
        {
            return BoundariesAt(x, y).FirstOrDefault();
        }

        /// <summary>
        /// Only AREA_HIT results count, so other hit kinds such as HOLE_HIT are excluded.
        /// </summary>
        public IEnumerable<Area> BoundariesAt(double x, double y)
        {
            return Areas.Where(a => a.HitTest(new Point3D(x, y)) == ETAreaHit.AREA_HIT);
        }

        public void AddRectangleBoundary(IPoint3D center, double width, double height, Change change)
        {
            mAreaModel.AddRectangleBoundary(center, width, height, change);
        }

        public void AddCircleBoundary(IPoint3D center, double radius, Change change)
        {
            mAreaModel.AddCircleBoundary(center, radius, change);
        }

        public void AddEqualSidePolygonBoundary(IPoint3D center, double radius, int sides, double angle, Change change)
        {
            mAreaModel.AddEqualSidePolygonBoundary(center, radius, sides, angle, change);
        }

        public ModelBoundary Boundary { get { return mAreaModel.OverallBoundary; } }

        /// <summary>
        /// Combines the thicknesses of the areas AreasAt returns, according to the overlap setting
        /// in the criteria. Areas of 6 and 8 give 14 for UseSum, 8 for UseLargest and 6 for
        /// UseSmallest. No area gives 0; an unrecognised setting throws.
        /// </summary>
        public double Thickness(IPoint3D pt)
        {
            var areas = AreasAt(pt).Select(a => a.Mesh.Thickness).ToArray();
            if (!areas.Any()) return 0.0;
            switch (mCriteria.OverlapThicknessType)
            {
                case ModelBoundary.OverlapThickness.UseSum:
                    return areas.Sum();
                case ModelBoundary.OverlapThickness.UseLargest:
                    return areas.Max();
                case ModelBoundary.OverlapThickness.UseSmallest:
                    return areas.Min();
                default:
                    throw new IXRARIXException("add a new OverlapThickness?");
            }
        }

        /// <summary>
        /// Gets the areas ordered by distance to center of area. At will be empty if pt is null.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public IReadOnlyList<Area> AreasAt(IPoint3D pt)
        {
            // A null point returns the shared empty immutable list rather than throwing.
            if (pt == null) return ImmutableList<Area>.Empty;

            //search in 2 phases, first pass does not count lines as area hits.
            Func<bool, IOrderedEnumerable<Area>> areaSearch = includeSides 
                => from a in Areas
                   where !a.IsHole && a.OutsideBoundary != null && a.OutsideBoundary.IsPointContained(pt, includeSides)
                   orderby a.Center.DistanceSquaredTo(pt)
                   select a;
            // The first pass counts only points strictly inside an outline and returns every
            // non-hole match, nearest area center first.
            var result = areaSearch(false);
            if (result.Any()) return result.ToArray();

            //if didn't find anything, search for intersects. use the closest
            return areaSearch(true).Take(1).ToArray();
        }

        public double Thickness(double x, double y)
        {
            return Thickness(new Point3D(x, y, 0));
        }

        /// <summary>
        /// A line's thickness is taken at its midpoint only.
        /// </summary>
        public double Thickness(ILine3D line)
        {
            return Thickness(line.MidPoint());
        }

        /// <summary>
        /// Returns 0 when no area covers pt; otherwise the reinforcement's minimum depth for the
        /// local thickness and the tension face requested.
        /// </summary>
        public double MinD(IPoint3D pt, bool bottomTension)
        {
            return Reinforcement(pt) == null ? 0.0 : Reinforcement(pt).MinD(Thickness(pt), bottomTension);
        }

        /// <summary>
        /// Where several areas cover the point, the one with the smallest gross area supplies the
        /// reinforcement; for example, a 4 m² drop panel inside a 100 m² slab wins.
        /// </summary>
        public SlabReinforcement Reinforcement(IPoint3D pt)
        {
            var areas = AreasAt(pt).ToArray();
            if (!areas.Any()) return null;
            return Enumerable.MinBy(areas, a => a.GrossArea).SlabReinforcement;
        }

        public void ResetBoundary()
        {
            mAreaModel.ResetBoundary();
        }

        /// <summary>
        /// Splits the edge between v1 and v2 at its midpoint. Only areas that use both vertices and
        /// have the midpoint on their outline, so that v1-v2 is an edge, are rebuilt with the new
        /// vertex inserted.
        /// </summary>
        public void InsertVertex(Vertex v1, Vertex v2, Change change)
        {
            IPoint3D pt = new Point3D((v1.X + v2.X) / 2, (v1.Y + v2.Y) / 2);
            // Deferred query: the matching areas are found when the foreach below runs, after the
            // new vertex has been added.
            var areas = Areas.Where(a => a.UsesVertex(v1) && a.UsesVertex(v2) && a.OutsideBoundary.IsPointOnBoundary(pt));
            mAreaModel.AddVertex(pt.X, pt.Y, pt.Z, change);
            if (change.ErrorMsg != null) return;
            // The new vertex is found again by position, with a squared-distance limit of 0.001,
            // which is about 0.0316 in distance.
            var v = mAreaModel.Vertices.FirstOrDefault(x => x.DistanceSquaredTo(pt) < 0.001);
            if (v == null)
            {
                change.ErrorMsg = "Could not create the vertex";
                return;
            }
            foreach (var area in areas)
            {
                var newArea = new Area(area);
                var newVert = new List<Vertex>();
                // The new vertex goes after the first vertex of the consecutive v1/v2 pair.
                // [A,B,C] with v1=A and v2=B gives [A,V,B,C]; wrapping j to 0 handles the closing
                // edge, so v1=C and v2=A give [A,B,C,V].
                for (var i = 0; i < area.Vertices.Count(); i++)
                {
                    newVert.Add(area.Vertices.ElementAt(i));
                    var j = i + 1;
                    if(j >= area.Vertices.Count()) j = 0;
                    if (area.Vertices.ElementAt(i) == v1 || area.Vertices.ElementAt(i) == v2)
                    {
                        if (area.Vertices.ElementAt(j) == v1 || area.Vertices.ElementAt(j) == v2)
                        {
                            newVert.Add(v);
                        }
                    }
                }
                // The flag is true for every type except customized vertex lists, then the change
                // goes through AreaModel.ModifyArea for validation, cleanup and the boundary
                // rebuild.
                newArea.ModifyOutsideBoundary(newVert, area.Type != Area.AreaType.CustomizedVertexList);
                mAreaModel.ModifyArea(area, newArea, change);
                if (change.ErrorMsg != null) return;
            }
        }

        #region ISelectable

        /// <summary>
        /// Counts beams and line supports ending at n, plates referencing n and, when a
        /// member-meshing result exists, the members it reports at n within the nodal tolerance.
        /// </summary>
        public int ElementsAt(Node n)
        {
            int cnt = Beams.Count(m => m.Node1 == n || m.Node2 == n);
            cnt += LineSupports.Count(m => m.Node1 == n || m.Node2 == n);
            cnt += Plates.Count(p => p.ReferencedNodes.Any(nod => nod == n));
            if (mMemberMeshingResults != null)
            {
                cnt += mMemberMeshingResults.MembersAt(n, AllMembers, mCriteria.NodalTolerance).Count();
            }
            return cnt;
        }

        /// <summary>
        /// Builds a new list on every call from each collection's selectable children, plus mesh
        /// nodes and plates when a mesh exists.
        /// </summary>
        public IEnumerable<StructureObject> AllSelectableObjects
        {
            get
            {
                var all = new List<StructureObject>();
                var cs = mAllCollections.SelectMany(c => c.SelectableChildren);
                all.AddRange(cs);
                if (mMesh != null)
                {
                    all.AddRange(mMesh.DataNodes);
                    all.AddRange(mMesh.DataPlates);
                }
                return all;
            }
        }

        /// <summary>
        /// Builds the full selectable list on every call and searches it linearly.
        /// </summary>
        public bool Contains(BaseData baseData)
        {
            return AllSelectableObjects.Contains(baseData);
        }

        /// <summary>
        /// Renames vertices, beams, line supports, point supports, load points and areas in that
        /// order, each with a function giving the object's position; the ?? chain skips the
        /// remaining lists after the first error.
        /// </summary>
        public void RenameModel(RenameData renamer, Change change)
        {
            string error = RenameList(Vertices, v => v, "Vertices", renamer, change)
                ?? RenameList(Beams, x => x.MidPoint(), "Beams", renamer, change)
                ?? RenameList(LineSupports, x => x.MidPoint(), "Line Supports", renamer, change)
                ?? RenameList(PointSupports, x => x, "Point Supports", renamer, change)
                ?? RenameList(LoadPoints, x => x, "Load Points", renamer, change)
                ?? RenameList(Areas, x => x.Centroid, "Boundaries", renamer, change);

            change.ErrorMsg = error;
        }

        private static string RenameList<T>(IEnumerable<T> collection, Func<T, IPoint3D> loc, string typeName, RenameData renamer, Change change) where T : BaseData, new()
        {
            return Rename.Run(renamer, collection, o => loc(o), change, typeName);
        }

        public IEnumerable<string> RenameOptions()
        {
            return Rename.Options((Vertices, "Vertices"), (Beams, "Beams"), 
                (LineSupports, "Line Supports"), (PointSupports, "Point Supports"), 
                (LoadPoints, "Load Points"), (Areas, "Boundaries"));
        }

        /// <summary>
        /// Moves only selected points, plus selected members' nodes and selected areas' vertices,
        /// or the whole model. The two centering methods ignore x and y and compute the offset
        /// themselves, and moveX and moveY report what was applied. Only X and Y change.
        /// </summary>
        public void MoveModel(double x, double y, StructureObject.MoveMethod method, Change change, out double moveX, out double moveY)
        {
            List<Node> nodes;
            List<Vertex> vertices;
            List<LoadPoint> loadPoints;
            List<PointSupport> pointSupports;
            GetMoveablePoints(method == StructureObject.MoveMethod.Selected, out nodes, out vertices, out loadPoints, out pointSupports);

            moveX = x;
            moveY = y;
            if (method == StructureObject.MoveMethod.EntireModelToGeometricCenter)
            {
                // Centering subtracts the extents' midpoint; minimum-origin subtracts the minimum.
                // Minimum coordinates (3,-2) give a move of (-3,2).
                moveX = -GeometricCentroid.X;
                moveY = -GeometricCentroid.Y;
            }
            else if (method == StructureObject.MoveMethod.EntireModelOriginAtMinCoordinate)
            {
                moveX = -MinimumCoordinates.X;
                moveY = -MinimumCoordinates.Y;
            }

            // The out parameters are copied to locals because C# does not allow out parameters
            // inside lambdas.
            double dx = moveX;
            double dy = moveY;
            foreach (var vert in vertices)
            {
                Modify(vert, change, v => { v.X += dx; v.Y += dy; });
            }
            foreach (var node in nodes)
            {
                Modify(node, change, n => { n.X += dx; n.Y += dy; });
            }
            foreach (var lp in loadPoints)
            {
                Modify(lp, change, l => { l.X += dx; l.Y += dy; });
            }
            foreach (var ps in pointSupports)
            {
                Modify(ps, change, p => { p.X += dx; p.Y += dy; });
            }

            // Areas re-derive their outlines from the moved vertices before the overall boundary
            // is rebuilt.
            foreach (var area in Areas)
            {
                area.SetupBoundary();
            }
            ResetBoundary();
        }

        /// <summary>
        /// Moves everything lying exactly on a grid line: vertices first through ModifyVertices,
        /// then nodes, then point supports and load points. Supports and load points are moved only
        /// if their new location is still on concrete. The grid line itself moves last, only when
        /// every step succeeded.
        /// </summary>
        public void MoveGridLine(ColumnLineXY gridLine, IPoint3D toPoint, Change change)
        {
            var nodes = new List<Node>();
            var pointSupports = new List<PointSupport>();
            var loadPoints = new List<LoadPoint>();
            double dx = 0;
            double dy = 0;
            // A line running along Y moves in X only, and a line along X moves in Y only.
            bool alongY = gridLine.Direction == ColumnLineXY.ETGridLineXYDir.Y;
            if (alongY)
            {
                dx = toPoint.X - gridLine.X;
            }
            else
            {
                dy = toPoint.Y - gridLine.Y;
            }
            if (DoubleUtility.IsZero(dx) && DoubleUtility.IsZero(dy)) return;

            // Membership uses DoubleUtility.Equals on the single coordinate, not the nodal
            // tolerance.
            Func<IPoint3D, bool> onLine = p => alongY ? DoubleUtility.Equals(p.X, gridLine.X) : DoubleUtility.Equals(p.Y, gridLine.Y);

            foreach (var node in mNodes)
            {
                if (onLine(node)) nodes.Add(node);
            }
            foreach (var ps in PointSupports)
            {
                if (onLine(ps)) pointSupports.Add(ps);
            }
            foreach (var lp in LoadPoints)
            {
                if (onLine(lp)) loadPoints.Add(lp);
            }

            var vertMods = new ModificationSet<Vertex>();
            foreach (var vert in Vertices)
            {
                if (onLine(vert))
                {
                    var moved = new Vertex(vert);
                    moved.X += dx;
                    moved.Y += dy;
                    vertMods.Add(new ModificationPair<Vertex>(vert, moved));
                }
            }
            // Vertices move first so the boundary checks for point supports and load points below
            // use the moved areas.
            if (vertMods.Count > 0)
            {
                mAreaModel.ModifyVertices(vertMods, change);
            }
            if (change.ErrorMsg != null) return;

            foreach (var node in nodes)
            {
                var moved = new Node(node);
                moved.X += dx;
                moved.Y += dy;
                ModifyNode(node, moved, change);
                if (change.ErrorMsg != null) return;
            }

            foreach (var ps in pointSupports)
            {
                // The destination is tested against the boundary after the areas have moved; the
                // first support that would leave the concrete stops the whole operation.
                if (!Boundary.IsPointOnConcreteBoundary(new Point3D(ps.X + dx, ps.Y + dy, 0), true))
                {
                    change.ErrorMsg = "Can not move point support off boundary";
                    return;
                }
                var moved = new PointSupport(ps);
                moved.X += dx;
                moved.Y += dy;
                ModifyPointSupport(ps, moved, change);
                if (change.ErrorMsg != null) return;
            }

            foreach (var lp in loadPoints)
            {
                if (!Boundary.IsPointOnConcreteBoundary(new Point3D(lp.X + dx, lp.Y + dy, 0), true))
                {
                    change.ErrorMsg = "Can not move load point off wall/slab";
                    return;
                }
                var moved = new LoadPoint(lp);
                moved.X += dx;
                moved.Y += dy;
                ModifyLoadPoint(lp, moved, change);
                if (change.ErrorMsg != null) return;
            }

            // The grid line is updated directly, not through the Change.
            gridLine.StartPos = new Point3D(gridLine.StartPos.X + dx, gridLine.StartPos.Y + dy);
            gridLine.EndPos = new Point3D(gridLine.EndPos.X + dx, gridLine.EndPos.Y + dy);
        }

        /// <summary>
        /// Rotates about the Z axis through aboutPoint, with angle in radians. Rotating (2,0) about
        /// (1,0) by π/2 gives (1,1). Nodes, load points and supports are rotated directly with Z
        /// set to 0. Parametric areas are re-applied through ModifyAreas, and the remaining
        /// vertices are rotated afterwards.
        /// </summary>
        public void RotateModel(IPoint3D aboutPoint, double angle, bool onlySelection, Change change)
        {
            IVector3D axis = Vector3D.GlobalZ;
            Debugging.AssertCondition(axis.X == 0 && axis.Y == 0 && axis.Z != 0, "Only Z axis rotation allowed");
            if (axis.X != 0 || axis.Y != 0 || axis.Z == 0)
            {
                change.ErrorMsg = "Can only rotate about Z axis";
                return;
            }

            var toAboutPoint = new Media3D.TranslateTransform3D(aboutPoint.X, aboutPoint.Y, aboutPoint.Z);
            var toOrigin = new Media3D.TranslateTransform3D(-aboutPoint.X, -aboutPoint.Y, -aboutPoint.Z);
            // The angle is converted to degrees because the WPF AxisAngleRotation3D takes degrees.
            var rotation = new Media3D.AxisAngleRotation3D(new Media3D.Vector3D(axis.X, axis.Y, axis.Z), angle * 180 / Math.PI);
            // Children apply in order: translate to the origin, rotate, translate back.
            var transform = new Media3D.Transform3DGroup();
            transform.Children.Add(toOrigin);
            transform.Children.Add(new Media3D.RotateTransform3D(rotation));
            transform.Children.Add(toAboutPoint);

            List<Node> nodes;
            List<Vertex> vertices;
            List<LoadPoint> loadPoints;
            List<PointSupport> pointSupports;
            GetMoveablePoints(onlySelection, out nodes, out vertices, out loadPoints, out pointSupports);

            foreach (var node in nodes)
            {
                var rotated = transform.Transform(new Media3D.Point3D(node.X, node.Y, 0));
                Modify(node, change, n => { n.X = rotated.X; n.Y = rotated.Y; });
            }
            foreach (var lp in loadPoints)
            {
                var rotated = transform.Transform(new Media3D.Point3D(lp.X, lp.Y, 0));
                Modify(lp, change, l => { l.X = rotated.X; l.Y = rotated.Y; });
            }
            foreach (var ps in pointSupports)
            {
                var rotated = transform.Transform(new Media3D.Point3D(ps.X, ps.Y, 0));
                Modify(ps, change, p => { p.X = rotated.X; p.Y = rotated.Y; });
            }

            // Each parametric area that uses any vertex being rotated is queued once with a copy
            // of itself as template; the break stops after the first such vertex.
            var areaMods = new ModificationSet<Area>();
            foreach (var area in Areas)
            {
                foreach (var vert in vertices)
                {
                    if (area.Type != Area.AreaType.CustomizedVertexList && area.UsesVertex(vert))
                    {
                        areaMods.Add(new ModificationPair<Area>(area, new Area(area)));
                        if (change.ErrorMsg != null) return;
                        break;
                    }
                }
            }
            if (areaMods.Count > 0)
            {
                ModifyAreas(areaMods, change);
            }
            if (change.ErrorMsg != null) return;

            // Vertices already modified or removed by the area changes are taken out of the list,
            // so the rotation below does not touch them again.
            foreach (var data in change.Modified)
            {
                var vert = data as Vertex;
                if (vert != null && vertices.Contains(vert)) vertices.Remove(vert);
            }
            foreach (var data in change.Removed)
            {
                var vert = data as Vertex;
                if (vert != null && vertices.Contains(vert)) vertices.Remove(vert);
            }

            foreach (var vert in vertices)
            {
                var rotated = transform.Transform(new Media3D.Point3D(vert.X, vert.Y, 0));
                Modify(vert, change, v => { v.X = rotated.X; v.Y = rotated.Y; });
            }

            // Each area adjusts itself to its rotated vertices before the boundary is rebuilt and
            // the result is validated.
            foreach (var area in Areas)
            {
                area.FixupAfterRotation();
            }
            ResetBoundary();
            ValidateMove(change);
        }

        /// <summary>
        /// Validates nodes, beams and line supports in turn; the first collection error stops the
        /// check. While the Change has not added or modified a ModelBoundary, the stability check
        /// also runs and its first finding becomes the error. The areas and vertices are validated
        /// last.
        /// </summary>
        public void ValidateMove(Change change)
        {
            var collections = new List<IModelCollection>();
            collections.Add(mNodes);
            collections.Add(mBeams);
            collections.Add(mWalls);
            foreach (var coll in collections)
            {
                string error = coll.IsValid();
                if (error != null)
                {
                    change.ErrorMsg = error;
                    return;
                }
                if (!(change.Added.Any(ob => ob is ModelBoundary) || change.Modified.Any(ob => ob is ModelBoundary)))
                {
                    var requirements = CheckRequirementsForStability();
                    if (requirements.Count() > 0)
                    {
                        change.ErrorMsg = "Cannot perform this operation because: " + requirements.ElementAt(0);
                        return;
                    }
                }
            }
            change.ErrorMsg = mAreaModel.ValidateAll();
        }

        /// <summary>
        /// The full form copies every collection. The selection form adds each selected member's
        /// nodes and each selected area's vertices, plus the center of parametric areas, and
        /// Contains keeps duplicates out.
        /// </summary>
        private void GetMoveablePoints(bool onlySelected, out List<Node> nodes, out List<Vertex> vertices, out List<LoadPoint> loadPoints, out List<PointSupport> pointSupports)
        {
            if (!onlySelected)
            {
                nodes = mNodes.ToList();
                vertices = Vertices.ToList();
                pointSupports = mPointSupports.ToList();
                loadPoints = mLoadPoints.ToList();
                return;
            }

            nodes = mNodes.Where(n => n.IsSelected).ToList();
            pointSupports = PointSupports.Where(p => p.IsSelected).ToList();
            loadPoints = LoadPoints.Where(l => l.IsSelected).ToList();
            vertices = Vertices.Where(v => v.IsSelected).ToList();

            var members = Beams.Where(m => m.IsSelected).ToList();
            members.AddRange(LineSupports.Where(m => m.IsSelected));
            foreach (var member in members)
            {
                if (!nodes.Contains(member.Node1)) nodes.Add(member.Node1);
                if (!nodes.Contains(member.Node2)) nodes.Add(member.Node2);
            }

            foreach (var area in Areas.Where(a => a.IsSelected))
            {
                foreach (var vert in area.Vertices)
                {
                    if (!vertices.Contains(vert)) vertices.Add(vert);
                }
                if (area.Type != Area.AreaType.CustomizedVertexList && area.Center != null && !vertices.Contains(area.Center))
                {
                    vertices.Add(area.Center);
                }
            }
        }

        public bool HasABoundaryAt(IPoint3D pt, bool includeOnBoundary)
        {
            // False when no boundary exists, before any hit test runs.
            return Boundary.HasABoundary && Boundary.IsPointOnConcreteBoundary(pt, includeOnBoundary);
        }

        public bool InAHole(IPoint3D pt)
        {
            return Boundary.HasABoundary && Boundary.HitTest(pt) == ETAreaHit.HOLE_HIT;
        }

        /// <summary>
        /// Beams first, then line supports, enumerated lazily.
        /// </summary>
        public IEnumerable<Member> AllMembers { get { return mBeams.Concat(mWalls); } }


        /// <summary>
        /// With no nodes and no vertices an empty Box3D is returned. The selected form with nothing
        /// selected would keep its starting MaxValue/MinValue extents.
        /// </summary>
        public Box3D BoundingBox(bool selectedItems)
        {
            if (mNodes.Any() || Vertices.Any())
            {
                var min = selectedItems ? MinimumSelectedCoordinates : MinimumCoordinates;
                var max = selectedItems ? MaximumSelectedCoordinates : MaximumCoordinates;
                var selectBox = new Box3D(min, max);
                return selectBox;
            }
            return new Box3D();
        }

        public Point3D Size
        {
            get
            {
                Point3D size = new Point3D(0, 0, 0);
                if (mNodes.Any() || Vertices.Any())
                {
                    Point3D min = MinimumCoordinates;
                    Point3D max = MaximumCoordinates;
                    size.X = max.X - min.X;
                    size.Y = max.Y - min.Y;
                    size.Z = max.Z - min.Z;
                }
                return size;
            }
        }

        /// <summary>
        /// Midpoint of the extents, not an area-weighted centroid: min (0,0) and max (10,4) give
        /// (5,2).
        /// </summary>
        public Point3D GeometricCentroid
        {
            get
            {
                var max = MaximumCoordinates;
                var min = MinimumCoordinates;
                return new Point3D((max.X + min.X) / 2, (max.Y + min.Y) / 2, (max.Z + min.Z) / 2);
            }
        }

        /// <summary>
        /// Scans only nodes and area vertices, in X and Y; point supports and load points do not
        /// widen the extents.
        /// </summary>
        public Point3D MaximumCoordinates
        {
            get
            {
                Point3D max = new Point3D(double.MinValue, double.MinValue);
                foreach (var node in mNodes)
                {
                    if (node.X > max.X) max.X = node.X;
                    if (node.Y > max.Y) max.Y = node.Y;
                }
                foreach (var vert in mAreaModel.Vertices)
                {
                    if (vert.X > max.X) max.X = vert.X;
                    if (vert.Y > max.Y) max.Y = vert.Y;
                }
                return max;
            }
        }

        public Point3D MinimumCoordinates
        {
            get
            {
                Point3D min = new Point3D(double.MaxValue, double.MaxValue);
                foreach (var node in mNodes)
                {
                    if (node.X < min.X) min.X = node.X;
                    if (node.Y < min.Y) min.Y = node.Y;
                }
                foreach (var vert in mAreaModel.Vertices)
                {
                    if (vert.X < min.X) min.X = vert.X;
                    if (vert.Y < min.Y) min.Y = vert.Y;
                }
                return min;
            }
        }

        /// <summary>
        /// Gathers blocking issues: the stability requirements, overlapping areas whose mesh
        /// settings differ, and member-meshing failures or points with no meshed node nearby.
        /// </summary>
        public IEnumerable<string> Problems()
        {
            List<string> all = new List<string>();

            //requirements
            all.AddRange(CheckRequirementsForStability());

            //overlaps
            if (Boundary != null && Boundary.HasOverlaps)
            {
                // Each kind of overlap conflict is reported at most once, however many overlapping
                // pairs share it.
                bool handledMesh = false;
                bool handledSize = false;

                var pairs = Boundary.OverlapPairs(Areas);
                if (pairs != null && pairs.Count() > 0)
                {
                    foreach (var p in pairs)
                    {
                        Area area1 = p.Item1;
                        Area area2 = p.Item2;

                        //mesh issues
                        if (area1.Mesh.IncludeSelfWeight != area2.Mesh.IncludeSelfWeight)
                        {
                            // Differing self weight only matters for projects that use self weight.
                            if (!handledMesh && mCriteria.ProjectType == ETProjectType.UseSelfWeight)
                            {
                                handledMesh = true;
                                all.Add("Boundaries overlap and also have different self weight settings.  The self weight settings must be the same to handle the overlap.");
                            }
                        }

                        if (!handledSize)
                        {
                            if (area1.Mesh.OverrideSize != area2.Mesh.OverrideSize ||
                                !DoubleUtility.Equals(area1.Mesh.MaxElementArea, area2.Mesh.MaxElementArea))
                            {
                                handledSize = true;
                                all.Add("Boundaries overlap and also have different mesh size settings.  The mesh size settings must be the same to handle the overlap.");
                            }
                        }
                    }
                }
            }

            //member meshing
            var heading = MemberMeshResults?.TaskInfo?.Error?.Heading;
            if (heading != null)
            {
                //member meshing failed report the problem
                all.AddRange(heading.Split('\n'));
            }
            else if (mMemberMeshingResults != null)
            {
                // Point supports, load points and both ends of each beam are checked only when
                // member meshing produced a result without an error heading.
                var pts = new List<Tuple<StructureObject, IPoint3D, string>>();
                foreach (var ob in PointSupports)
                {
                    pts.Add(new Tuple<StructureObject, IPoint3D, string>(ob, ob, "Point Support"));
                }
                foreach (var ob in LoadPoints)
                {
                    pts.Add(new Tuple<StructureObject, IPoint3D, string>(ob, ob, "Load Point"));
                }
                foreach (var ob in Beams)
                {
                    pts.Add(new Tuple<StructureObject, IPoint3D, string>(ob, ob.StartPoint, "Beam"));
                    pts.Add(new Tuple<StructureObject, IPoint3D, string>(ob, ob.EndPoint, "Beam"));
                }
                foreach (var tup in pts)
                {
                    // Distance to the nearest node, meshed nodes included; a point farther away
                    // than the nodal tolerance gets a message.
                    var distance = Math.Sqrt(AllNodes.Min(dn => dn.DistanceSquaredTo(tup.Item2)));
                    if (distance > mCriteria.NodalTolerance)
                    {
                        all.Add(tup.Item3 + " " + tup.Item1.Name + " point at " + tup.Item2.PrintXY() + " does not have a meshed node.  Consider moving it away from directly on the nearby object.");
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// Gathers non-blocking notes: the overlap rule in effect, point objects larger than the
        /// local thickness, line supports wider than it, and pairs of points closer together than
        /// half the typical mesh length.
        /// </summary>
        public IEnumerable<string> Warnings(ModelBoundary.OverlapThickness overlapThickness)
        {
            List<string> all = new List<string>();

            bool separatedInitial = false;
            if (Boundary.HasOverlaps)
            {
                all.Add("Boundaries overlap, the thickness at these location will be the\r\n" + ModelBoundary.OverlapName[overlapThickness] + " of all overlapping boundaries.\r\n");
                separatedInitial = true;
            }


            //objects too large for thickness
            foreach (var lp in LoadPoints)
            {
                if (lp != null && lp.LongestSide > Thickness(lp.X, lp.Y))
                {
                    all.Add("Load point " + lp.Name + " is larger than concrete thickness. "
                        + Product.Information.Name + " models load points as a point.");
                }
            }
            foreach (var ss in PointSupports)
            {
                if (ss != null && ss.LongestSide > Thickness(ss.X, ss.Y))
                {
                    all.Add("Point support " + ss.Name + " is larger than concrete thickness. "
                        + Product.Information.Name + " models point supports as a point.");
                }
            }
            foreach (var w in LineSupports)
            {
                if (w != null)
                {
                    var pt = w.MidPoint();
                    var thickness = Thickness(pt.X, pt.Y);
                    if (w.Width > thickness)
                    {
                        all.Add("Line support " + w.Name + " is wider than concrete thickness. "
                            + Product.Information.Name + " models beams as a line.");
                    }
                }
            }

            //show initial message if it exists
            if (all.Count > 1 || (!separatedInitial && (all.Count == 1)))
            {
                all.Insert(separatedInitial ? 1 : 0, "You have 1 or more thickness warnings that follow.  Innacurate\r\nresults might exist near the listed elements.\r\n" +
                    "Large structural elements might be best modeled using several \r\nclosely spaced smaller elements.  Forces and stresses around the large \r\nelement would be better approximated in the model if you did this.\r\n");
            }

            //find structure objects that don't have matching results
            //point supports, load points, beam start and end
            var pts = new List<Tuple<StructureObject, IPoint3D, string>>();
            foreach (var ps in PointSupports)
            {
                pts.Add(new Tuple<StructureObject, IPoint3D, string>(ps, ps, "Point Support"));
            }
            foreach (var lp in LoadPoints)
            {
                pts.Add(new Tuple<StructureObject, IPoint3D, string>(lp, lp, "Load Point"));
            }
            foreach (var b in Beams)
            {
                pts.Add(new Tuple<StructureObject, IPoint3D, string>(b, b.StartPoint, "Beam"));
                pts.Add(new Tuple<StructureObject, IPoint3D, string>(b, b.EndPoint, "Beam"));
            }

            // averageLength is sqrt(2 × average plate area): an average area of 8 gives 4, so two
            // points closer than 2 but not within the nodal tolerance are flagged. With no plates
            // the average is NaN and no pair is flagged.
            if (mMesh != null)
            {
                double totalArea = mMesh.DataPlates.Sum(x => x.Area);
                double count = mMesh.DataPlates.Count();
                var averageArea = totalArea / count;
                var averageLength = Math.Sqrt(2 * averageArea);

                // The j > i loop compares each pair once.
                for (int i = 0; i < pts.Count() - 1; i++)
                {
                    for (int j = i + 1; j < pts.Count(); j++)
                    {
                        IPoint3D pt1 = pts[i].Item2;
                        IPoint3D pt2 = pts[j].Item2;
                        var d = pt1.DistanceTo(pt2);
                        if (d >= mCriteria.NodalTolerance && d < (averageLength / 2))
                        {
                            all.Add(pts[i].Item3 + " " + pts[i].Item1.Name + " point at "
                                + pt1.PrintXY() + " is " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, d, ETUnitFormat.NICE_UNIT) + " away from "
                                + pts[j].Item3 + " " + pts[j].Item1.Name + " point at " + pt2.PrintXY() + ".  This might lead to meshing problems.");
                        }
                    }
                }
            }

            return all;
        }

        /// <summary>
        /// Lists the reasons the model cannot be solved; an empty list means all checks passed.
        /// </summary>
        private List<string> CheckRequirementsForStability()
        {
            var all = new List<string>();

            //this will report that there's either too few boundary points or too few non-collinear boundary points
            var outside = Boundary?.OutsideBoundary;
            // Fewer than three outline points makes every later check meaningless, so only this
            // message is returned.
            if ((outside?.Count() ?? 0) < 3)
            {
                all.Add("Can not define an outside boundary.  This could be the result of multiple separated areas.");
                return all;
            }

            if (Boundary.MaximumThickness <= 0)
            {
                all.Add("Thickness is zero or negative!. Change it.");
            }

            //load points should lie on an area and be a unique location
            foreach (var loadPt in LoadPoints)
            {
                bool nullPoint = false;
                if (loadPt == null) nullPoint = true;
                if (nullPoint)
                {
                    all.Add("Load point has invalid location.");
                }
                else
                {
                    if (!Boundary.IsPointOnConcreteBoundary(loadPt, true))
                        all.Add("Load point " + loadPt.Name + " does not lie on the wall/slab.");

                    //and unique
                    if (LoadPoints.Any(c => c.IsSameLocation(loadPt) && c != loadPt))
                        all.Add("Load point " + loadPt.Name + " has same location as another load point.");
                }
            }

            //point supports should lie on an area and be a unique location
            foreach (var pointS in PointSupports)
            {
                bool nullPoint = false;
                if (pointS == null) nullPoint = true;
                if (nullPoint)
                {
                    all.Add("Point support has invalid location.");
                }
                else
                {
                    if (!Boundary.IsPointOnConcreteBoundary(pointS, true))
                        all.Add("Point support " + pointS.Name + " does not lie on the structure.");

                    //and unique
                    if (PointSupports.Any(p => p.IsSameLocation(pointS) && p != pointS))
                        all.Add("Point support " + pointS.Name + " has same location as another point support.");
                }
            }

            //line supports should lie on an area
            foreach (var line in LineSupports)
            {
                bool nullPoints = false;
                if (line.StartPoint == null || line.EndPoint == null) nullPoints = true;
                if (nullPoints)
                {
                    all.Add("Line support " + line.Name + " has invalid end points.");
                }
                else if (!Boundary.IsPointOnConcreteBoundary(line.StartPoint, true) ||
                    !Boundary.IsPointOnConcreteBoundary(line.EndPoint, true))
                    all.Add("Line support " + line.Name + " does not lie on the slab/wall.");
            }

            //members and nodes should lie on an area
            foreach (var member in Beams)
            {
                bool nullPoints = false;
                if (member.StartPoint == null || member.EndPoint == null) nullPoints = true;
                if (nullPoints)
                {
                    all.Add("Beam " + member.Name + " has invalid end points.");
                }
                else if (!Boundary.IsPointOnConcreteBoundary(member.StartPoint, true) ||
                    !Boundary.IsPointOnConcreteBoundary(member.EndPoint, true))
                    all.Add("Beam " + member.Name + " does not lie on the slab/wall.");
            }

            //line supports should not overlap anything
            foreach (var lineSupport in LineSupports)
            {
                bool nullPoints = false;
                if (lineSupport.StartPoint == null || lineSupport.EndPoint == null) nullPoints = true;
                if (nullPoints)
                {
                    all.Add("Line support " + lineSupport.Name + " has invalid end points.");
                }
                else
                {
                    // Every ordered pair is compared, so an overlapping pair of line supports is
                    // reported once from each side.
                    foreach (var otherLine in LineSupports)
                    {
                        if (lineSupport != otherLine)
                        {
                            nullPoints = false;
                            if (otherLine.StartPoint == null || otherLine.EndPoint == null) nullPoints = true;
                            if (nullPoints)
                            {
                                all.Add("Line support " + otherLine.Name + " has invalid end points.");
                            }
                            else if (ILine3DExtensions.SegmentCompare(lineSupport, otherLine) == SegmentRelation.Overlap)
                                all.Add("Line support " + lineSupport.Name + " crosses line support " + otherLine.Name + ".  They can not cross.");
                        }
                    }
                    foreach (var beam in Beams)
                    {
                        nullPoints = false;
                        if (beam.StartPoint == null || beam.EndPoint == null) nullPoints = true;
                        if (nullPoints)
                        {
                            all.Add("Beam " + beam.Name + " has invalid end points.");
                        }
                        else if (ILine3DExtensions.SegmentCompare(lineSupport, beam) == SegmentRelation.Overlap)
                            all.Add("Line support " + lineSupport.Name + " crosses beam " + beam.Name + ".  They can not cross.");
                    }
                }
            }

            foreach (var beamLine in Beams)
            {
                bool nullPoints = false;
                if (beamLine.StartPoint == null || beamLine.EndPoint == null) nullPoints = true;
                if (nullPoints)
                {
                    all.Add("Beam " + beamLine.Name + " has invalid end points.");
                }
                else
                {
                    foreach (var otherBeam in Beams)
                    {
                        if (beamLine != otherBeam)
                        {
                            nullPoints = false;
                            if (otherBeam.StartPoint == null || otherBeam.EndPoint == null) nullPoints = true;
                            if (nullPoints)
                            {
                                all.Add("Beam " + otherBeam.Name + " has invalid end points.");
                            }
                            else if (ILine3DExtensions.SegmentCompare(beamLine, otherBeam) == SegmentRelation.Overlap)
                                all.Add("Beam " + beamLine.Name + " crosses beam " + otherBeam.Name + ".");
                        }
                    }
                }
            }

            //should have supports
            var tSupports = LineSupports.Concat<BaseData>(PointSupports);
            // Line supports and point supports both count toward having any support at all.
            if (tSupports.Count() == 0)
            {
                all.Add("No Supports");
            }
            else
            {
                // Any line support that is not pinned counts as enough on its own.
                bool adequate = LineSupports.Any(w => w.LineSupportType != LineSupportType.Pinned);
                if (!adequate)
                {
                    // With only pinned line supports, adequacy needs some vertical (DZ) restraint,
                    // from a point support or from any line support, plus some RX and some RY
                    // restraint among the point supports.
                    Func<GlobalDOF, bool> isSet = dof => PointSupports.Any(s => s.GetSupport(dof).Type != PointSupportType.Free);
                    adequate = (isSet(GlobalDOF.DZ) || LineSupports.Any()) && isSet(GlobalDOF.RX) && isSet(GlobalDOF.RY);
                }
                if (!adequate)
                {
                    // As a last test, line-support ends and vertically restrained point supports,
                    // deduplicated within tolerance, go into a 2D convex hull; the supports count
                    // as adequate when TryGetHull returns a hull.
                    var pnts = LineSupports.SelectMany(l => MoreLinq.Enumerate<IPoint3D>(l.StartPoint, l.EndPoint))
                        .Concat(PointSupports.Where(s => s.DZ.Type != PointSupportType.Free)).DistinctByLocation(mCriteria.NodalTolerance);
                    var chull = new Convex2DHull(0);
                    foreach (var p in pnts)
                    {
                        chull.AddPoint(p.X, p.Y);
                    }
                    adequate = chull.TryGetHull() != null;
                }
                if (!adequate) all.Add("Inadequate Supports");
            }
            return all;
        }

        #endregion
        #region ISelectableStructure

        /// <summary>
        /// Starts every coordinate at double.MinValue, so with nothing selected the result stays
        /// there.
        /// </summary>
        public Point3D MaximumSelectedCoordinates
        {
            get
            {
                Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                Action<IPoint3D> expand = n =>
                {
                    if (n.X > max.X) max.X = n.X;
                    if (n.Y > max.Y) max.Y = n.Y;
                    if (n.Z > max.Z) max.Z = n.Z;
                };
                SelectedExtents(expand);
                return max;
            }
        }

        public Point3D MinimumSelectedCoordinates
        {
            get
            {
                Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Action<IPoint3D> expand = n =>
                {
                    if (n.X < min.X) min.X = n.X;
                    if (n.Y < min.Y) min.Y = n.Y;
                    if (n.Z < min.Z) min.Z = n.Z;
                };
                SelectedExtents(expand);
                return min;
            }
        }

        /// <summary>
        /// Passes each selected object's defining points to expand: nodes, vertices, both member
        /// ends, area corner points, point supports and load points.
        /// </summary>
        private void SelectedExtents(Action<IPoint3D> expand)
        {
            foreach (var node in mNodes)
            {
                if (node.IsSelected)
                {
                    expand(node);
                }
            }

            foreach (var vert in mAreaModel.Vertices)
            {
                if (vert.IsSelected)
                {
                    expand(vert);
                }
            }

            foreach (var mem in mBeams)
            {
                if (mem.IsSelected)
                {
                    expand(mem.Node1);
                    expand(mem.Node2);
                }
            }

            foreach (var wall in mWalls)
            {
                if (wall.IsSelected)
                {
                    expand(wall.Node1);
                    expand(wall.Node2);
                }
            }

            foreach (var area in mAreaModel.Areas)
            {
                if (area.IsSelected)
                {
                    foreach (var p in area.OutsideBoundary.CornerPoints) expand(p);
                }
            }

            foreach (var ps in mPointSupports)
            {
                if (ps.IsSelected)
                {
                    expand(ps);
                }
            }

            foreach (var lp in mLoadPoints)
            {
                if (lp.IsSelected)
                {
                    expand(lp);
                }
            }
        }
        #endregion

        public MeshData Mesh => mMesh;

        /// <summary>
        /// Replaces the mesh reference without reporting anything in a Change.
        /// </summary>
        internal void SetMesh(MeshData meshData)
        {
            mMesh = meshData;
        }

        /// <summary>
        /// Reports every mesh node and plate as removed before dropping the mesh, so listeners can
        /// release them.
        /// </summary>
        public void DeleteMesh(Change change)
        {
            if (mMesh != null)
            {
                foreach (var node in mMesh.DataNodes)
                {
                    change.Remove(node);
                }
                foreach (var plate in mMesh.DataPlates)
                {
                    change.Remove(plate);
                }

                mMesh = null;
            }
        }

        public void DeleteMemberMesh()
        {
            mMemberMeshingResults = null;
        }


        public MemberMeshResult MemberMeshResults
        {
            get
            {
                return mMemberMeshingResults;
            }
            set
            {
                mMemberMeshingResults = value;
            }
        }

        public IEnumerable<Node> MeshedNodes => mMesh?.DataNodes ?? Enumerable.Empty<Node>();
        public IEnumerable<Node> AllNodes => mNodes.Concat(MeshedNodes);
        public IReadOnlyList<Plate> Plates => mMesh?.DataPlates ?? ImmutableList<Plate>.Empty;

        /// <summary>
        /// Linear and rectangular patterns translate each object by a list of offsets; circular
        /// patterns rotate and mirror patterns reflect, per object type. Objects of unhandled types
        /// are skipped: translation and circular patterns skip nodes, for example.
        /// </summary>
        public void GenerateCopies(IEnumerable<StructureObject> objectsToCopy, CopyInformation modelData, Change change, ref CopyMap map)
        {
            if (modelData.Method == CopyInformation.CopyMethod.LinearPattern)
            {
                List<IPoint3D> copyAmounts = new List<IPoint3D>();
                double runningSumX = 0;
                double runningSumY = 0;
                double runningSumZ = 0;
                // Offsets accumulate from the first spacing: 3 copies with spacing (5,0) give
                // offsets 5, 10 and 15. Z stays 0.
                for (int i = 0; i < modelData.LinearPattern.Copies; i++)
                {
                    runningSumX += modelData.LinearPattern.SpacingX;
                    runningSumY += modelData.LinearPattern.SpacingY;
                    copyAmounts.Add(new Point3D(runningSumX, runningSumY, runningSumZ));
                }
                foreach (Point3D loc in copyAmounts)
                {
                    foreach (StructureObject o in objectsToCopy)
                    {
                        GenerateTranslatedObject(o, loc, modelData, change, ref map);
                    }
                }
            }
            else if (modelData.Method == CopyInformation.CopyMethod.RectangularPattern)
            {
                double runningSumX = 0;
                double runningSumY = 0;
                double runningSumZ = 0;
                List<Point3D> locations = new List<Point3D>();
                // The grid starts at the origin: CopiesX 2, CopiesY 1 and spacings 4 and 3 give X
                // offsets 0, 4, 8 in rows Y 0 and 3, six points in all.
                locations.Add(new Point3D(runningSumX, runningSumY, runningSumZ));
                for (int i = 0; i < modelData.RectangularPattern.CopiesX; i++)
                {
                    runningSumX += modelData.RectangularPattern.SpacingX;
                    locations.Add(new Point3D(runningSumX, runningSumY, runningSumZ));
                }
                var intermediate = new List<Point3D>();
                foreach (Point3D p in locations)
                {
                    intermediate.Add(p);
                }
                for (int i = 0; i < modelData.RectangularPattern.CopiesY; i++)
                {
                    runningSumY += modelData.RectangularPattern.SpacingY;
                    foreach (Point3D p in locations)
                    {
                        intermediate.Add(new Point3D(p.X, runningSumY, p.Z));
                    }
                }
                var copyAmounts = new List<IPoint3D>();
                foreach (var p in intermediate)
                {
                    copyAmounts.Add(p);
                }
                // The origin offset is dropped, so the pattern above creates five copies and never
                // duplicates the original in place.
                copyAmounts.RemoveAt(0);
                foreach (Point3D loc in copyAmounts)
                {
                    foreach (StructureObject o in objectsToCopy)
                    {
                        GenerateTranslatedObject(o, loc, modelData, change, ref map);
                    }
                }
            }
            else if (modelData.Method == CopyInformation.CopyMethod.CircularPattern)
            {
                foreach (StructureObject o in objectsToCopy)
                {
                    if (o is PointSupport) spinPointSupport(o as PointSupport, modelData, change, ref map);
                    else if (o is LoadPoint) spinLoadPoint(o as LoadPoint, modelData, change, ref map);
                    else if (o is Member)
                    {
                        Member m = o as Member;
                        if (m.Source == MemberSource.LineSupport) spinWall(m, modelData, change, ref map);
                        else spinBeam(m, modelData, change, ref map);
                    }
                    else if (o is Area) spinArea(o as Area, modelData, change, ref map);
                }
            }
            else if (modelData.Method == CopyInformation.CopyMethod.MirrorCopy)
            {
                foreach (StructureObject o in objectsToCopy)
                {
                    if (o is Node) mirrorNode(o as Node, modelData, change, ref map);
                    else if (o is PointSupport) mirrorPointSupport(o as PointSupport, modelData, change, ref map);
                    else if (o is LoadPoint) mirrorLoadPoint(o as LoadPoint, modelData, change, ref map);
                    else if (o is Member)
                    {
                        Member m = o as Member;
                        if (m.Source == MemberSource.LineSupport) mirrorWall(m, modelData, change, ref map);
                        else mirrorBeam(m, modelData, change, ref map);
                    }
                    else if (o is Area) mirrorArea(o as Area, modelData, change, ref map);
                }
            }
        }

        /// <summary>
        /// Creates one translated copy of a supported object and records each new object against
        /// its original in map.
        /// </summary>
        private void GenerateTranslatedObject(StructureObject o, IPoint3D moveBy, CopyInformation copy, Change change, ref CopyMap map)
        {
            if (o is PointSupport)
            {
                var original = o as PointSupport;
                var pt = new Point3D(original);
                pt.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);

                // Skips the copy only when a point support sits exactly on the target (zero
                // squared distance), a stricter test than the nodal tolerance the collection uses.
                var found = mPointSupports.FirstOrDefault(p => p.DistanceSquaredTo(pt).IsZero());
                //don't do it if one is on top of it
                if (found == null)
                {
                    var newPointSupport = AddPointSupport(pt, change, original);
                    if (newPointSupport != null)
                    {
                        CopyItem<PointSupport> map1 = new CopyItem<PointSupport>();
                        map1.Original = original;
                        map1.New = newPointSupport;
                        map.PointSupports.Add(map1);
                    }
                }
            }
            else if (o is LoadPoint)
            {
                var original = o as LoadPoint;
                var pt = new Point3D(original);
                pt.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                var found = mLoadPoints.FirstOrDefault(p => p.DistanceSquaredTo(pt).IsZero());
                //don't do it if one is on top of it
                if (found == null)
                {
                    var newLoadPoint = AddLoadPoint(pt, change, original);
                    if (newLoadPoint != null)
                    {
                        CopyItem<LoadPoint> map1 = new CopyItem<LoadPoint>();
                        map1.Original = original;
                        map1.New = newLoadPoint;
                        map.LoadPoints.Add(map1);
                    }
                }
            }
            else if (o is Member)
            {
                var original = o as Member;
                var p1 = new Point3D(original.Node1);
                p1.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                bool isNew;
                // End nodes are found or created with the original node as template; only newly
                // created nodes are recorded in the map.
                var node1 = FindOrCreateNode(p1, original.Node1, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = original.Node1;
                    map1.New = node1;
                    map.Nodes.Add(map1);
                }
                var p2 = new Point3D(original.Node2);
                p2.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                var node2 = FindOrCreateNode(p2, original.Node2, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = original.Node2;
                    map1.New = node2;
                    map.Nodes.Add(map1);
                }

                if (original.Source == MemberSource.Beam)
                {
                    // The original is passed as template. AddBeam finds the nodes just resolved at
                    // p1 and p2, so the new beam uses them.
                    Member newBeam = new Member(original);
                    AddBeam(p1, p2, newBeam, change);
                    if (change.ErrorMsg == null)
                    {
                        // Add appends, so the last beam is the one just created when no error was
                        // raised.
                        Member newmem = mBeams.Last();
                        CopyItem<Member> map1 = new CopyItem<Member>();
                        map1.Original = original;
                        map1.New = newmem;
                        map.Members.Add(map1);
                    }
                }
                else
                {
                    Member newWall = new Member(original);
                    AddWall(p1, p2, newWall, change);
                    if (change.ErrorMsg == null)
                    {
                        Member newmem = mWalls.Last();
                        CopyItem<Member> map1 = new CopyItem<Member>();
                        map1.Original = original;
                        map1.New = newmem;
                        map.Members.Add(map1);

                    }
                }
            }
            else if (o is Area)
            {
                var original = o as Area;
                // Customized areas are copied by translating their vertices. Parametric areas
                // translate their control points and center and keep their type and thickness.
                if (original.Type == Area.AreaType.CustomizedVertexList)
                {
                    List<IPoint3D> newPoints = new List<IPoint3D>();
                    foreach (var v in original.Vertices)
                    {
                        var newPoint = new Point3D(v);
                        newPoint.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                        newPoints.Add(newPoint);
                    }
                    AddArea(newPoints, original, change);
                }
                else
                {
                    var copyPoints = original.GetControlPoints();
                    var newCenter = new Point3D(original.Center);
                    newCenter.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                    var newPoints = new List<IPoint3D>();
                    foreach (var v in copyPoints)
                    {
                        var newPoint = new Point3D((Point3D)v);
                        newPoint.MoveBy(moveBy.X, moveBy.Y, moveBy.Z);
                        newPoints.Add(newPoint);
                    }
                    AddArea(newCenter, newPoints, original.Type, original.Mesh.Thickness, change);
                }

                if (change.ErrorMsg == null)
                {
                    var newmem = mAreaModel.Areas.Last();
                    CopyItem<Area> map1 = new CopyItem<Area>();
                    map1.Original = original;
                    map1.New = newmem;
                    map.Areas.Add(map1);
                }
            }
        }

        /// <summary>
        /// Gives the distance d and angle a of pN around point in the plane perpendicular to axis.
        /// About Z with center (0,0), the point (0,2) gives d 2 and a π/2. The zero-component
        /// branches set the angle directly instead of calling Atan2.
        /// </summary>
        private void circularGeometry(Cartesian axis, IPoint3D pN, Point3D point, out double d, out double a)
        {
            double dX = pN.X - point.X;
            double dY = pN.Y - point.Y;
            double dZ = pN.Z - point.Z;
            d = 0;
            a = 0;
            switch (axis)
            {
                case Cartesian.X:
                    d = Math.Sqrt(dY * dY + dZ * dZ);
                    if (DoubleUtility.Equals(dY, 0))
                    {
                        if (DoubleUtility.Equals(dZ, 0)) a = 0;
                        else if (dZ > 0) a = Math.PI / 2;
                        else a = -Math.PI / 2;
                    }
                    else a = Math.Atan2(dZ, dY);
                    break;
                case Cartesian.Y:
                    d = Math.Sqrt(dX * dX + dZ * dZ);
                    if (DoubleUtility.Equals(dX, 0))
                    {
                        if (DoubleUtility.Equals(dZ, 0)) a = 0;
                        else if (dZ > 0) a = 0;
                        else a = Math.PI;
                    }
                    else a = Math.Atan2(dX, dZ);
                    break;
                case Cartesian.Z:
                    d = Math.Sqrt(dX * dX + dY * dY);
                    if (DoubleUtility.Equals(dX, 0))
                    {
                        if (DoubleUtility.Equals(dY, 0)) a = 0;
                        else if (dY > 0) a = Math.PI / 2;
                        else a = -Math.PI / 2;
                    }
                    else a = Math.Atan2(dY, dX);
                    break;
            }
        }


        /// <summary>
        /// Writes the two in-plane coordinates of np from center op plus the cosine and sine
        /// offsets; the axis coordinate keeps np's existing value, which starts as the original's.
        /// </summary>
        private void nextCircularPoint(Point3D op, Cartesian axis, double c, double s, ref Point3D np)
        {
            switch (axis)
            {
                case Cartesian.X:
                    np.Y = c + op.Y;
                    np.Z = s + op.Z;
                    break;
                case Cartesian.Y:
                    np.Z = c + op.Z;
                    np.X = s + op.X;
                    break;
                case Cartesian.Z:
                    np.X = c + op.X;
                    np.Y = s + op.Y;
                    break;
            }
        }

        /// <summary>
        /// Creates copies 1 to Copies at angle + i × increment. A support at (2,0) about the origin
        /// with increment π/2 and 2 copies gives (0,2) and (-2,0). A copy is skipped when a support
        /// already sits exactly there.
        /// </summary>
        private void spinPointSupport(PointSupport pointSupport, CopyInformation copy, Change change, ref CopyMap map)
        {
            PointSupport oPointSupport = pointSupport;
            double d = 0, angle = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oPointSupport, copy.CircularPattern.CenterPoint.Point, out d, out angle);

            Point3D newPoint1 = new Point3D(oPointSupport);
            double a = copy.CircularPattern.IncrementAngle;
            for (int i = 1; i <= copy.CircularPattern.Copies; i++)
            {
                double na = angle + i * a;
                double c = d * Math.Cos(na);
                double s = d * Math.Sin(na);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c, s, ref newPoint1);
                var found = mPointSupports.FirstOrDefault(p => p.DistanceSquaredTo(newPoint1).IsZero());
                //don't do it if one is on top of it
                if (found == null)
                {
                    AddPointSupport(newPoint1, change, pointSupport);

                    if (change.ErrorMsg == null)
                    {
                        // Mapped only when no error was raised, since Add appends the new support
                        // at the end.
                        var newmem = mPointSupports.Last();
                        CopyItem<PointSupport> map1 = new CopyItem<PointSupport>();
                        map1.Original = pointSupport;
                        map1.New = newmem;
                        map.PointSupports.Add(map1);
                    }
                }
            }
        }

        private void spinLoadPoint(LoadPoint loadPoint, CopyInformation copy, Change change, ref CopyMap map)
        {
            LoadPoint oLoadPoint = loadPoint;
            double d = 0, angle = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oLoadPoint, copy.CircularPattern.CenterPoint.Point, out d, out angle);

            Point3D newPoint1 = new Point3D(oLoadPoint);
            double a = copy.CircularPattern.IncrementAngle;
            for (int i = 1; i <= copy.CircularPattern.Copies; i++)
            {
                double na = angle + i * a;
                double c = d * Math.Cos(na);
                double s = d * Math.Sin(na);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c, s, ref newPoint1);
                var found = mLoadPoints.FirstOrDefault(p => p.DistanceSquaredTo(newPoint1).IsZero());
                //don't do it if one is on top of it
                if (found == null)
                {
                    AddLoadPoint(newPoint1, change, loadPoint);

                    if (change.ErrorMsg == null)
                    {
                        var newmem = mLoadPoints.Last();
                        CopyItem<LoadPoint> map1 = new CopyItem<LoadPoint>();
                        map1.Original = loadPoint;
                        map1.New = newmem;
                        map.LoadPoints.Add(map1);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates each end independently around the center, then finds or creates nodes there and
        /// adds a beam with m as template for each copy.
        /// </summary>
        private void spinBeam(Member m, CopyInformation copy, Change change, ref CopyMap map)
        {
            var oNode1 = m.Node1;
            double d1 = 0, angle1 = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oNode1, copy.CircularPattern.CenterPoint.Point, out d1, out angle1);

            var oNode2 = m.Node2;
            double d2 = 0, angle2 = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oNode2, copy.CircularPattern.CenterPoint.Point, out d2, out angle2);

            Point3D newPoint1 = new Point3D(oNode1);
            Point3D newPoint2 = new Point3D(oNode2);
            double a = copy.CircularPattern.IncrementAngle;
            for (int i = 1; i <= copy.CircularPattern.Copies; i++)
            {
                double na1 = angle1 + i * a;
                double c1 = d1 * Math.Cos(na1);
                double s1 = d1 * Math.Sin(na1);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c1, s1, ref newPoint1);
                double na2 = angle2 + i * a;
                double c2 = d2 * Math.Cos(na2);
                double s2 = d2 * Math.Sin(na2);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c2, s2, ref newPoint2);

                bool isNew;
                var node1 = FindOrCreateNode(newPoint1, oNode1, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = oNode1;
                    map1.New = node1;
                    map.Nodes.Add(map1);
                }
                var node2 = FindOrCreateNode(newPoint2, oNode2, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = oNode2;
                    map1.New = node2;
                    map.Nodes.Add(map1);
                }

                // The nodes are passed as points; AddBeam looks them up again and finds these same
                // nodes.
                AddBeam(node1, node2, m, change);

                if (change.ErrorMsg == null)
                {
                    var newmem = mBeams.Last();
                    CopyItem<Member> map1 = new CopyItem<Member>();
                    map1.Original = m;
                    map1.New = newmem;
                    map.Members.Add(map1);
                }
            }
        }

        /// <summary>
        /// Same procedure as spinBeam, producing line supports instead.
        /// </summary>
        private void spinWall(Member m, CopyInformation copy, Change change, ref CopyMap map)
        {
            var oNode1 = m.Node1;
            double d1 = 0, angle1 = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oNode1, copy.CircularPattern.CenterPoint.Point, out d1, out angle1);

            var oNode2 = m.Node2;
            double d2 = 0, angle2 = 0;
            circularGeometry(copy.CircularPattern.RotationAxis, oNode2, copy.CircularPattern.CenterPoint.Point, out d2, out angle2);

            Point3D newPoint1 = new Point3D(oNode1);
            Point3D newPoint2 = new Point3D(oNode2);
            double a = copy.CircularPattern.IncrementAngle;
            for (int i = 1; i <= copy.CircularPattern.Copies; i++)
            {
                double na1 = angle1 + i * a;
                double c1 = d1 * Math.Cos(na1);
                double s1 = d1 * Math.Sin(na1);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c1, s1, ref newPoint1);
                double na2 = angle2 + i * a;
                double c2 = d2 * Math.Cos(na2);
                double s2 = d2 * Math.Sin(na2);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c2, s2, ref newPoint2);

                bool isNew;
                var node1 = FindOrCreateNode(newPoint1, oNode1, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = oNode1;
                    map1.New = node1;
                    map.Nodes.Add(map1);
                }
                var node2 = FindOrCreateNode(newPoint2, oNode2, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = oNode2;
                    map1.New = node2;
                    map.Nodes.Add(map1);
                }

                AddWall(node1, node2, m, change);

                if (change.ErrorMsg == null)
                {
                    var newmem = mWalls.Last();
                    CopyItem<Member> map1 = new CopyItem<Member>();
                    map1.Original = m;
                    map1.New = newmem;
                    map.Members.Add(map1);
                }
            }
        }

        /// <summary>
        /// Spins the area's vertex polygon by x × increment for copy x. For parametric areas the
        /// center becomes the spun polygon's centroid; rectangles add the angle to Theta, and
        /// equal-sided polygons take Theta from the direction of the first corner.
        /// </summary>
        private void spinArea(Area a, CopyInformation copy, Change change, ref CopyMap map)
        {
            double i = copy.CircularPattern.IncrementAngle;
            for (int x = 1; x <= copy.CircularPattern.Copies; x++)
            {
                var newArea = new Area();
                var basedOff = new Area(a);
                double d = x * i;
                IPolygon3D pN = new Polygon3D(a.Vertices);
                spinChain(ref pN, copy, d);
                if (a.Type != Area.AreaType.CustomizedVertexList)
                {
                    Vertex c = mAreaModel.FindOrCreateVertex(pN.Centroid, change);

                    basedOff.Center = c;
                    if (a.Type == Area.AreaType.Rectangle)
                    {
                        basedOff.Theta += d;
                    }
                    else if (a.Type == Area.AreaType.EqualSidedPolygon)
                    {
                        basedOff.Theta = Math.Atan2(pN.CornerPoints.ElementAt(0).Y - c.Y, pN.CornerPoints.ElementAt(0).X - c.X);
                    }
                }
                mAreaModel.AddArea(pN.CornerPoints, basedOff, change);

                if (change.ErrorMsg == null)
                {
                    var newmem = mAreaModel.Areas.Last();
                    CopyItem<Area> map1 = new CopyItem<Area>();
                    map1.Original = a;
                    map1.New = newmem;
                    map.Areas.Add(map1);
                }
            }
        }

        /// <summary>
        /// Records each corner's radius and angle about the pattern center, then places every
        /// corner at its angle plus dA and replaces pCh with the new polygon.
        /// </summary>
        private void spinChain(ref IPolygon3D pCh, CopyInformation copy, double dA)
        {
            int n = pCh.CornerCount;
            IPoint3D sCloc;
            double[] radi = new double[n], angles = new double[n];
            Point3D[] changedLocs = new Point3D[n];
            Node testPoint = new Node();
            for (int j = 0; j < n; j++)
            {
                sCloc = pCh.Corner(j);
                if (sCloc != null)
                {
                    radi[j] = 0;
                    angles[j] = 0;
                    testPoint.X = sCloc.X;
                    testPoint.Y = sCloc.Y;
                    circularGeometry(copy.CircularPattern.RotationAxis, testPoint, copy.CircularPattern.CenterPoint.Point, out radi[j], out angles[j]);
                    changedLocs[j] = new Point3D(sCloc);
                }
            }
            for (int k = 0; k < n; k++)
            {
                double na = angles[k] + dA;
                double c = radi[k] * Math.Cos(na);
                double s = radi[k] * Math.Sin(na);
                nextCircularPoint(copy.CircularPattern.CenterPoint.Point, copy.CircularPattern.RotationAxis, c, s, ref changedLocs[k]);
            }
            pCh = new Polygon3D(changedLocs);
        }

        /// <summary>
        /// A node lying on the mirror plane is not copied, since its reflection would be itself.
        /// </summary>
        private void mirrorNode(Node n, CopyInformation copy, Change change, ref CopyMap map)
        {
            if (!DoubleUtility.IsZero(copy.MirrorPattern.Plane.DistanceTo(n)))
            {
                Point3D newPoint = copy.MirrorPattern.Plane.Mirror(n);
                bool isNew;
                var node = FindOrCreateNode(newPoint, n, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = n;
                    map1.New = node;
                    map.Nodes.Add(map1);
                }
            }
        }

        /// <summary>
        /// No coincidence check is made here, unlike the translated copy; the collection's
        /// uniqueness check decides whether the mirrored support is added.
        /// </summary>
        private void mirrorPointSupport(PointSupport point, CopyInformation copy, Change change, ref CopyMap map)
        {
            PointSupport cPointSupport = point;

            if (!DoubleUtility.IsZero(copy.MirrorPattern.Plane.DistanceTo(cPointSupport)))
            {
                Point3D newPoint = copy.MirrorPattern.Plane.Mirror(cPointSupport);
                AddPointSupport(newPoint, change, point);

                if (change.ErrorMsg == null)
                {
                    var newmem = mPointSupports.Last();
                    CopyItem<PointSupport> map1 = new CopyItem<PointSupport>();
                    map1.Original = point;
                    map1.New = newmem;
                    map.PointSupports.Add(map1);
                }
            }
        }

        private void mirrorLoadPoint(LoadPoint point, CopyInformation copy, Change change, ref CopyMap map)
        {
            LoadPoint cLoadPoint = point;

            if (!DoubleUtility.IsZero(copy.MirrorPattern.Plane.DistanceTo(cLoadPoint)))
            {
                Point3D newPoint = copy.MirrorPattern.Plane.Mirror(cLoadPoint);
                AddLoadPoint(newPoint, change, point);

                if (change.ErrorMsg == null)
                {
                    var newmem = mLoadPoints.Last();
                    CopyItem<LoadPoint> map1 = new CopyItem<LoadPoint>();
                    map1.Original = point;
                    map1.New = newmem;
                    map.LoadPoints.Add(map1);
                }
            }
        }

        /// <summary>
        /// Ends on the plane are reused, and off-plane ends are reflected and found or created. A
        /// beam is added only when at least one end was off the plane, since otherwise the copy
        /// would coincide with the original.
        /// </summary>
        private void mirrorBeam(Member m, CopyInformation copy, Change change, ref CopyMap map)
        {
            var oNode1 = m.Node1;
            var distN1 = copy.MirrorPattern.Plane.DistanceTo(oNode1);
            Node mirrorNode1;
            if (!DoubleUtility.IsZero(distN1))
            {
                Point3D newPoint1 = copy.MirrorPattern.Plane.Mirror(oNode1);
                bool isNew;
                mirrorNode1 = FindOrCreateNode(newPoint1, oNode1, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = m.Node1;
                    map1.New = mirrorNode1;
                    map.Nodes.Add(map1);
                }
            }
            else
            {
                mirrorNode1 = oNode1;
            }

            var oNode2 = m.Node2;
            var distN2 = copy.MirrorPattern.Plane.DistanceTo(oNode2);
            Node mirrorNode2;
            if (!DoubleUtility.IsZero(distN2))
            {
                var newPoint2 = copy.MirrorPattern.Plane.Mirror(oNode2);
                bool isNew;
                mirrorNode2 = FindOrCreateNode(newPoint2, oNode2, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = m.Node2;
                    map1.New = mirrorNode2;
                    map.Nodes.Add(map1);
                }
            }
            else
            {
                mirrorNode2 = oNode2;
            }

            if (!DoubleUtility.IsZero(distN1) || !DoubleUtility.IsZero(distN2))
            {
                AddBeam(mirrorNode1, mirrorNode2, m, change);

                if (change.ErrorMsg == null)
                {
                    var newmem = mBeams.Last();
                    CopyItem<Member> map1 = new CopyItem<Member>();
                    map1.Original = m;
                    map1.New = newmem;
                    map.Members.Add(map1);
                }
            }
        }

        /// <summary>
        /// Same rules as mirrorBeam, producing a line support.
        /// </summary>
        private void mirrorWall(Member m, CopyInformation copy, Change change, ref CopyMap map)
        {
            var oNode1 = m.Node1;
            var distN1 = copy.MirrorPattern.Plane.DistanceTo(oNode1);
            Node mirrorNode1;
            if (!DoubleUtility.IsZero(distN1))
            {
                Point3D newPoint1 = copy.MirrorPattern.Plane.Mirror(oNode1);
                bool isNew;
                mirrorNode1 = FindOrCreateNode(newPoint1, oNode1, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = m.Node1;
                    map1.New = mirrorNode1;
                    map.Nodes.Add(map1);
                }
            }
            else
            {
                mirrorNode1 = oNode1;
            }

            var oNode2 = m.Node2;
            var distN2 = copy.MirrorPattern.Plane.DistanceTo(oNode2);
            Node mirrorNode2;
            if (!DoubleUtility.IsZero(distN2))
            {
                var newPoint2 = copy.MirrorPattern.Plane.Mirror(oNode2);
                bool isNew;
                mirrorNode2 = FindOrCreateNode(newPoint2, oNode2, change, out isNew);
                if (isNew)
                {
                    CopyItem<Node> map1 = new CopyItem<Node>();
                    map1.Original = m.Node2;
                    map1.New = mirrorNode2;
                    map.Nodes.Add(map1);
                }
            }
            else
            {
                mirrorNode2 = oNode2;
            }

            if (!DoubleUtility.IsZero(distN1) || !DoubleUtility.IsZero(distN2))
            {
                AddWall(mirrorNode1, mirrorNode2, m, change);

                if (change.ErrorMsg == null)
                {
                    var newmem = mWalls.Last();
                    CopyItem<Member> map1 = new CopyItem<Member>();
                    map1.Original = m;
                    map1.New = newmem;
                    map.Members.Add(map1);
                }
            }
        }

        /// <summary>
        /// Reflects every corner not on the plane and keeps corners on it; a reflection reverses
        /// the winding of the corner list, and no reordering is done here.
        /// </summary>
        private void mirrorArea(Area a, CopyInformation copy, Change change, ref CopyMap map)
        {
            var originalArea = a.OutsideBoundary;
            List<Point3D> newLocations = new List<Point3D>();
            foreach (Point3D p in originalArea.CornerPoints)
            {
                var d = copy.MirrorPattern.Plane.DistanceTo(p);
                if (!DoubleUtility.IsZero(d))
                {
                    Point3D newPoint = copy.MirrorPattern.Plane.Mirror(p);
                    newLocations.Add(newPoint);
                }
                else
                {
                    newLocations.Add(p);
                }
            }
            mAreaModel.AddArea(newLocations, a, change);

            if (change.ErrorMsg == null)
            {
                var newmem = mAreaModel.Areas.Last();
                CopyItem<Area> map1 = new CopyItem<Area>();
                map1.Original = a;
                map1.New = newmem;
                map.Areas.Add(map1);
            }
        }

        /// <summary>
        /// Reports total and selected counts to the control and lets it collect options; returns
        /// false if it does not. Points and lines are scaled and optionally axis-swapped, circles
        /// are exported as radius and center, and the other areas as closed polygons.
        /// </summary>
        public bool ExportDxf(string filePath, IDXFExportControl control)
        {
            control.SetInitialCounts(mLoadPoints.Count(), mPointSupports.Count(), Vertices.Count(), mBeams.Count(), mWalls.Count(), Areas.Count(),
                mLoadPoints.Count(c => c.IsSelected), mPointSupports.Count(p => p.IsSelected), Vertices.Count(p => p.IsSelected), mBeams.Count(b => b.IsSelected), mWalls.Count(w => w.IsSelected), Areas.Count(a => a.IsSelected));

            if (!control.CollectInput()) return false;
            double mCoordinateScale = control.UnitFactor;
            bool mSwapYZ = control.SwapYandZ;

            var loadPts = new List<IPoint3D>();
            if (control.ExportLoadPoints)
            {
                IEnumerable<IPoint3D> lps = mLoadPoints;
                if (control.UseSelectedItems) lps = mLoadPoints.Where(p => p.IsSelected).ToList();
                foreach (var l in lps)
                {
                    var loadptdxf = Point3DTodxf(l, mCoordinateScale, mSwapYZ);
                    loadPts.Add(loadptdxf);
                }
            }

            var supps = new List<IPoint3D>();
            if (control.ExportPointSupports)
            {
                IEnumerable<IPoint3D> pss = mPointSupports;
                if (control.UseSelectedItems) pss = mPointSupports.Where(p => p.IsSelected).ToList();
                foreach (var ps in pss)
                {
                    var psdxf = Point3DTodxf(ps, mCoordinateScale, mSwapYZ);
                    supps.Add(psdxf);
                }
            }

            var verts = new List<IPoint3D>();
            if (control.ExportVertices)
            {
                IEnumerable<IPoint3D> ls = Vertices;
                if (control.UseSelectedItems) ls = Vertices.Where(p => p.IsSelected).ToList();
                foreach (var vs in ls)
                {
                    var vsdxf = Point3DTodxf(vs, mCoordinateScale, mSwapYZ);
                    verts.Add(vsdxf);
                }
            }

            var beams = new List<ILine3D>();
            if (control.ExportBeams)
            {
                IEnumerable<Member> bms = mBeams;
                if (control.UseSelectedItems) bms = mBeams.Where(p => p.IsSelected).ToList();
                foreach (var b in bms)
                {
                    var p1d = Point3DTodxf(b.Node1, mCoordinateScale, mSwapYZ);
                    var p2d = Point3DTodxf(b.Node2, mCoordinateScale, mSwapYZ);
                    var lbeam = new Line3D(p1d, p2d);
                    beams.Add(lbeam);
                }
            }

            var walls = new List<ILine3D>();
            if (control.ExportLineSupports)
            {
                IEnumerable<Member> lssups = mWalls;
                if (control.UseSelectedItems) lssups = mWalls.Where(p => p.IsSelected).ToList();
                foreach (var l in lssups)
                {
                    var p1d = Point3DTodxf(l.Node1, mCoordinateScale, mSwapYZ);
                    var p2d = Point3DTodxf(l.Node2, mCoordinateScale, mSwapYZ);
                    var lsups = new Line3D(p1d, p2d);
                    walls.Add(lsups);
                }
            }

            var slabcir = new List<IPolygon3D>();
            var slabcirdia = new List<Tuple<double, IPoint3D>>();
            if (control.ExportAreas)
            {
                IEnumerable<Area> areas = Areas;
                if (control.UseSelectedItems) areas = Areas.Where(p => p.IsSelected).ToList();
                foreach (var a in areas)
                {
                    var slab = new Polygon3D();
                    if (a.Type == Area.AreaType.Circle)
                    {
                        var center = Point3DTodxf(a.Centroid, mCoordinateScale, mSwapYZ);
                        // The circle radius is divided by the same unit factor as the coordinates.
                        slabcirdia.Add(new Tuple<double, IPoint3D>(a.Radius / mCoordinateScale, center));
                    }
                    else
                    {
                        for (int i = 0; i < a.Vertices.Count(); i++)
                        {
                            var p = Point3DTodxf(a.Vertices.ElementAt(i), mCoordinateScale, mSwapYZ);
                            // Passing true for the last corner marks the polygon as closed.
                            if (i == (a.Vertices.Count() - 1)) slab.AddCorner(p, true);
                            else slab.AddCorner(p, false);
                        }
                        slabcir.Add(slab);
                    }
                }
            }

            DXFSupport.Instance.WriteCADFile(filePath, loadPts, control.LoadPointLayer, supps, control.PointSupporsLayer, verts, control.VertexLayer,
                beams, control.BeamLayer, walls, control.LineSUpportLayer, slabcir, control.AreaLayer, slabcirdia);
            return true;
        }

        /// <summary>
        /// Divides by the scale factor and, when swapping, exchanges Y and Z and negates X: scale
        /// 12 and point (24,36,0) give (-2,0,3), or (2,3,0) without the swap. A non-positive scale
        /// leaves the origin. The insertion point is added after scaling, using the same axis
        /// mapping.
        /// </summary>
        private Point3D Point3DTodxf(IPoint3D p, double mCoordinateScale, bool mSwapYZ, IPoint3D insert = null)
        {
            Debugging.AssertCondition(mCoordinateScale > 0, "Zero or negative coordinate scale in DXF Export");
            var result = new Point3D(0, 0, 0);
            if (mCoordinateScale > 0)
            {
                result.X = p.X / mCoordinateScale;
                if (mSwapYZ)
                {
                    result.Y = p.Z / mCoordinateScale;
                    result.Z = p.Y / mCoordinateScale;
                    result.X *= -1;
                }
                else
                {
                    result.Y = p.Y / mCoordinateScale;
                    result.Z = p.Z / mCoordinateScale;
                }
            }
            if (insert != null)
            {
                if (mSwapYZ)
                {
                    result.X -= insert.X;
                    result.Z += insert.Y;
                    result.Y += insert.Z;
                }
                else
                {
                    result.X += insert.X;
                    result.Y += insert.Y;
                    result.Z += insert.Z;
                }
            }
            return result;
        }
        /// <summary>
        /// Set to true at the start of an import; cleared once the user chooses to continue after
        /// an error.
        /// </summary>
        private bool mShowImportMessages;

        /// <summary>
        /// Returns true when the import should stop. Answering No stops it; answering Yes clears
        /// mShowImportMessages, so later errors are neither shown nor stop the import.
        /// </summary>
        private bool ReportErrorsAndExit(string error)
        {
            if (!string.IsNullOrEmpty(error) && mShowImportMessages)
            {
                if (MessageBox.Show("Import error: " + error + "\r\n  Continue anyway (further messages will be suppressed)?", Product.Information.Name, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return true;
                }
                mShowImportMessages = false;
            }

            return false;
        }

        /// <summary>
        /// Reads layer counts, lets the control collect options, then extracts objects. Areas come
        /// first from circles, ellipses, solids and polylines, then load points, point supports,
        /// vertices, line supports and beams, each built from the control's template and converted
        /// with Point3DTodxf.
        /// </summary>
        public void ImportDxf(string filePath, IDXFImportControl control, Change change)
        {
            Debugging.AssertObject(control, "import dxf control is not defined");
            if (!File.Exists(filePath))
            {
                change.ErrorMsg = "The requested dxf file could not be found.";
                return;
            }

            List<DXFSupport.CadFileInformation> layers;
            Point3D points, lines;
            DXFSupport.Instance.GetCadFileCounts(filePath, out layers, out points, out lines);

            control.SetInitialCounts(layers, points, lines);
            if (!control.CollectInput())
            {
                change.ErrorMsg = "Import dialog was cancelled.";
                return;
            }

            List<Tuple<Point3D, string>> loadpts, pointsupp, vertdata;
            List<Tuple<Line3D, string>> wallData, beamData, linesup, beams;
            List<Tuple<Polygon3D, string>> circleData, ellipseData, polylineData, solidData;
            DXFSupport.Instance.GetCadObjects(filePath, control.ImportLoadPoints, out loadpts,
                control.ImportPointSupportsPoints, out pointsupp, control.ImportVertices, out vertdata,
                control.ImporLineSupportLines, out wallData, control.ImportBeamLines, out beamData,
                control.ImporLineSupportArcs, out linesup, control.ImportBeamArcs, out beams,
                control.ImportSlabCircles, out circleData, control.ImportSlabEllipse, out ellipseData,
                control.ImportSlabPolylines, out polylineData, control.ImportSlabSolids, out solidData,
                control.ImportLayers, control.ArcCircleSegments);

            mShowImportMessages = true;
            bool interchange = control.SwapYandZ;
            double factor = control.UnitFactor;

            var baseslab = control.Slab;

            // Areas take the template slab's name as their prefix; with layer names on, the layer
            // name is appended per object.
            SetSmartNamePrefix(typeof(Area), baseslab.Name);
            foreach (var dat in circleData)
            {
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Area), baseslab.Name + dat.Item2);
                var pts = new List<IPoint3D>();
                foreach (var p in dat.Item1.CornerPoints)
                {
                    pts.Add(Point3DTodxf(p, factor, interchange, control.InsertionPoint));
                }
                AddArea(pts, baseslab, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            foreach (var dat in ellipseData)
            {
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Area), baseslab.Name + dat.Item2);
                var pts = new List<IPoint3D>();
                foreach (var p in dat.Item1.CornerPoints)
                {
                    pts.Add(Point3DTodxf(p, factor, interchange, control.InsertionPoint));
                }
                AddArea(pts, baseslab, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            foreach (var dat in solidData)
            {
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Area), baseslab.Name + dat.Item2);
                var pts = new List<IPoint3D>();
                foreach (var p in dat.Item1.CornerPoints)
                {
                    pts.Add(Point3DTodxf(p, factor, interchange, control.InsertionPoint));
                }
                AddArea(pts, baseslab, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            foreach (var dat in polylineData)
            {
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Area), baseslab.Name + dat.Item2);
                var pts = new List<IPoint3D>();
                foreach (var p in dat.Item1.CornerPoints)
                {
                    pts.Add(Point3DTodxf(p, factor, interchange, control.InsertionPoint));
                }
                AddArea(pts, baseslab, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }

            var baseloadPt = control.PointLoadPoint;
            if (loadpts.Count > 0)
                SetSmartNamePrefix(typeof(LoadPoint), baseloadPt.Name);
            foreach (var dat in loadpts)
            {
                // The check runs before each add, so it looks at the error left by the previous
                // object.
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
                Point3D p1 = Point3DTodxf(dat.Item1, factor, interchange, control.InsertionPoint);
                AddLoadPoint(p1, change, baseloadPt);
            }

            var basePointSupp = control.PointSupport;
            if (pointsupp.Count > 0)
                SetSmartNamePrefix(typeof(PointSupport), basePointSupp.Name);
            foreach (var dat in pointsupp)
            {
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
                Point3D p1 = Point3DTodxf(dat.Item1, factor, interchange, control.InsertionPoint);
                AddPointSupport(p1, change, basePointSupp);
            }

            foreach (var dat in vertdata)
            {
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
                Point3D p1 = Point3DTodxf(dat.Item1, factor, interchange, control.InsertionPoint);
                mAreaModel.FindOrCreateVertex(p1, change);
            }

            var baseLineSupport = control.LineSupport;
            mWalls.NamePrefix = baseLineSupport.Name;
            // Orientation naming is switched off so imported line supports use the control's
            // prefix, then set back to true once all line supports are added.
            NameLineSupportsByOrientation.BoolValue = false;
            foreach (var dat in wallData)
            {
                if (control.UserLayerNames)
                    mWalls.NamePrefix = baseLineSupport.Name + dat.Item2;
                AddWall(Point3DTodxf(dat.Item1.StartPoint, factor, interchange, control.InsertionPoint),
                    Point3DTodxf(dat.Item1.EndPoint, factor, interchange, control.InsertionPoint),
                    baseLineSupport, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            foreach (var dat in linesup)
            {
                if (control.UserLayerNames)
                    mWalls.NamePrefix = baseLineSupport.Name + dat.Item2;
                AddWall(Point3DTodxf(dat.Item1.StartPoint, factor, interchange, control.InsertionPoint),
                    Point3DTodxf(dat.Item1.EndPoint, factor, interchange, control.InsertionPoint),
                    baseLineSupport, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            NameLineSupportsByOrientation.BoolValue = true;

            var baseBeam = control.Beam;
            mBeams.NamePrefix = baseBeam.Name;
            NameBeamsByOrientation.BoolValue = false;
            foreach (var dat in beamData)
            {
                // Beam prefixes are set through SetSmartNamePrefix for the Member type, which
                // updates the first collection whose DataType matches.
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Member), baseBeam.Name + dat.Item2);
                AddBeam(Point3DTodxf(dat.Item1.StartPoint, factor, interchange, control.InsertionPoint),
                    Point3DTodxf(dat.Item1.EndPoint, factor, interchange, control.InsertionPoint),
                    baseBeam, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            foreach (var dat in beams)
            {
                if (control.UserLayerNames)
                    SetSmartNamePrefix(typeof(Member), baseBeam.Name + dat.Item2);
                AddBeam(Point3DTodxf(dat.Item1.StartPoint, factor, interchange, control.InsertionPoint),
                    Point3DTodxf(dat.Item1.EndPoint, factor, interchange, control.InsertionPoint),
                    baseBeam, change);
                if (ReportErrorsAndExit(change.ErrorMsg)) return;
            }
            NameBeamsByOrientation.BoolValue = true;
        }
        #region IReadWrite
        /// <summary>
        /// Places the contents of this object into a stream ready for IO.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            // The collections are written in a fixed order (area model, nodes, beams, line
            // supports, point supports, load points) that Read must follow exactly.
            stream.Write(FileVersion);

            mAreaModel.Write(stream);
            mNodes.Write(stream);
            mBeams.Write(stream);
            mWalls.Write(stream);
            mPointSupports.Write(stream);
            mLoadPoints.Write(stream);

            stream.Write(FileVersion);
        }

        public void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadWrite.CheckVersion(stream, "Model", FileVersion);

            // The area model is read before the nodes, the same order Write uses.
            mAreaModel.Read(stream, project);
            mNodes.Read(stream, project);

            //dummy section for loading fail
            if (version < 20160613) {
                // Older files hold a section collection after the nodes and another after the
                // beams; each is read into a throwaway collection just to move the stream past it.
                var s = new DataCollection<DummyMemberSection>();
                s.Read(stream, project);
            }

            mBeams.Read(stream, project);

            //dummy section for loading fail
            if (version < 20160613)
            {
                var s = new DataCollection<DummyMemberSection>();
                s.Read(stream, project);
            }

            mWalls.Read(stream, project);

            mPointSupports.Read(stream, project);
            mLoadPoints.Read(stream, project);
            ReadWrite.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Registers every selectable object, mesh included when present, so a later Read can
        /// resolve references to them.
        /// </summary>
        public ReadReference BuildReadReference()
        {
            var project = new ReadReference();
            AllSelectableObjects.ToList().ForEach(obj => project.SetObject(obj));
            return project;
        }
        #endregion

        #region SmartNaming
        /// <summary>
        /// Does nothing when no collection holds objectType.
        /// </summary>
        public void SetSmartNamePrefix(Type objectType, string prefix)
        {
            var coll = GetCollection(objectType);
            if (coll != null) coll.NamePrefix = prefix;
        }

        public int MaxNameIndex(Type objectType, string prefix)
        {
            // Returns 0 when no collection holds objectType.
            return GetCollection(objectType)?.MaxNameIndex(prefix) ?? 0;
        }

        private IModelCollection GetCollection(Type dataType)
        {
            // Returns the first collection whose DataType equals dataType.
            return mAllCollections.FirstOrDefault(c => c.DataType == dataType);
        }
        #endregion

        #region Meshing
        /// <summary>
        /// Generates the polygons that define the pressure area of the specific boundary.
        /// Returns null if there is an error.
        /// </summary>
        public IEnumerable<IMeshArea> AreaLoadGeometryGenerator(AreaLoad areaLoad)
        {
            // Returns the boundary's full mesh areas for an all-boundaries load. Otherwise the
            // first constant-properties mesh area is intersected with the load's outline, both
            // sets of holes are subtracted, and each remaining piece becomes a MeshArea with its
            // holes.
            if (Boundary == null)
            {
                return null;
            }

            if (areaLoad.Type == AreaLoad.AreaLoadType.AllBoundariesLoad)
            {
                return Boundary.MeshAreas;
            }

            if (areaLoad.FullArea == null) return null;

            var firstMeshArea = Boundary.ConstantPropertiesMeshAreas?.FirstOrDefault();
            if (firstMeshArea == null) return null;

            if (Polygon3DClipper.Default.Intersect(firstMeshArea.Boundary, areaLoad.FullArea.Boundary, out var all))
            {
                var clippedPieces = Polygon3DClipper.Default.Subtract(all, 
                    firstMeshArea.Holes.Concat(areaLoad.FullArea.Holes).ToList());
                if (clippedPieces == null) return null;

                var meshAreas = new List<IMeshArea>();
                foreach (var intermediate in clippedPieces)
                {
                    MeshArea ma = new MeshArea(intermediate.Item1);
                    foreach (var hole in intermediate.Item2)
                    {
                        ma.AddTrustWorthyHole(hole);
                    }
                    meshAreas.Add(ma);
                }
                
                return meshAreas;
            }
            return null;
        }

        /// <summary>
        /// mergeType 0 gives first minus second, 1 gives second minus first, and 2 gives their
        /// intersection; any other value leaves all three outputs empty.
        /// </summary>
        public void Intersect(IEnumerable<IPoint3D> bnd1, IEnumerable<IPoint3D> bnd2, int mergeType,
            out List<IPoint3D> points, out List<List<IPoint3D>> holes, out List<List<IPoint3D>> additionalPieces)
        {
            points = new List<IPoint3D>();
            holes = new List<List<IPoint3D>>();
            additionalPieces = new List<List<IPoint3D>>();

            if (bnd1 == null || bnd2 == null) return;
            IPolygon3D first = new Polygon3D(bnd1);
            IPolygon3D second = new Polygon3D(bnd2);
            int tmpCorners = 0;
            List<Polygon3D> newPolys = new List<Polygon3D>();
            if (mergeType == 0)
            {
                Polygon3DClipper.Default.Subtract(first, second, out newPolys);
                if (newPolys.Count > 0) tmpCorners = newPolys[0].CornerCount;
            }
            else if (mergeType == 1)
            {
                Polygon3DClipper.Default.Subtract(second, first, out newPolys);
                if (newPolys.Count > 0) tmpCorners = newPolys[0].CornerCount;
            }
            else if (mergeType == 2)
            {
                Polygon3DClipper.Default.Intersect(first, second, out newPolys);
                if (newPolys.Count > 0) tmpCorners = newPolys[0].CornerCount;
            }

            // Results are used only when the first polygon has more than two corners. Clockwise
            // polygons are holes, the first counterclockwise one is the outside boundary, and any
            // further ones go to additionalPieces.
            if (tmpCorners > 2)
            {
                foreach (var p in newPolys)
                {
                    if (p.HasClockwiseOrdering) //these are the holes
                    {
                        holes.Add(p.CornerPoints.ToList());
                    }
                    else if (points.Count == 0) //outside boundary
                    {
                        points = p.CornerPoints.ToList();
                    }
                    else //other stuff
                    {
                        additionalPieces.Add(p.CornerPoints.ToList());
                    }
                }
            }
        }
        #endregion
    }
}
