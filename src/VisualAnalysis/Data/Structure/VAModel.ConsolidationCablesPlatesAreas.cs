/*
 * Extends the model with edits to cables, plates and areas, and with merging groups of nearby
 * nodes and vertices into one point. Each edit takes a Change that records added, modified and
 * removed objects and also carries ErrorMsg. Methods with several steps stop at the first non-null
 * ErrorMsg, and edits made earlier in the same call stay in place. Cables and plates are checked
 * by their own IsValid and then by their collection's Validate before being added. Area, vertex
 * and side edits are passed on to mAreaModel. ConsolidateCloseNodes queues member, spring, plate
 * and cable edits in modification sets and applies them only after every node of a group has been
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Engineering;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public partial class VAModel : IReadonlyModel
    {
        /// <summary>
        /// Merges each close group from nc into one node and one vertex at the group's target point
        /// (Item3), and rewires the objects that used the merged items. Returns a map from each
        /// group that had nodes to its surviving node. On an error it returns early, so the map
        /// holds only the groups finished so far, and edits already recorded in change remain.
        /// </summary>
        public Dictionary<Tuple<List<Node>, List<Vertex>, IPoint3D>, Node> ConsolidateCloseNodes(NodeConsolidator nc, Change change)
        {
            var closeGroups = nc.CloseGroups;
            Dictionary<Tuple<List<Node>, List<Vertex>, IPoint3D>, Node> groupToNewNodes = new Dictionary<Tuple<List<Node>, List<Vertex>, IPoint3D>, Node>();
            if (closeGroups == null || closeGroups.Count() == 0)
            {
                return groupToNewNodes;
            }
            foreach (Tuple<List<Node>, List<Vertex>, IPoint3D> group in closeGroups)
            {
                // A group needs at least two items in total. One node plus one vertex passes this
                // test, and each is then moved to the target point on its own, since nodes and
                // vertices are handled separately below.
                if (group == null || (group.Item1.Count + group.Item2.Count) < 2)
                {
                    continue;
                } 
                var newLocation = group.Item3;
                
                if (group.Item1.Count > 0)
                {
                    //the first node is kept, all others are removed with members updated to that node
                    Node keepNode = new Node(group.Item1[0]);
                    Node newNode = null;
                    // Starting from the copy of the first node, supports are united and masses
                    // summed. For example, if the copy is fixed in DX with mass 1 and the other
                    // two nodes are fixed in RZ with masses 2 and 3, the merged node is fixed in
                    // DX and RZ with mass 6.
                    for (var i = 1; i < group.Item1.Count(); i++)
                    {
                        var n = group.Item1[i];
                        if (n.IsSupportedIn(SupportDOFs.DX))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.DX;
                        }
                        if (n.IsSupportedIn(SupportDOFs.DY))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.DY;
                        }
                        if (n.IsSupportedIn(SupportDOFs.DZ))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.DZ;
                        }
                        if (n.IsSupportedIn(SupportDOFs.RX))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.RX;
                        }
                        if (n.IsSupportedIn(SupportDOFs.RY))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.RY;
                        }
                        if (n.IsSupportedIn(SupportDOFs.RZ))
                        {
                            keepNode.Support.DOFs |= SupportDOFs.RZ;
                        }
                        keepNode.TranslationalMass += n.TranslationalMass;
                    }
                    // newNode may turn out to be one of the group's own nodes, as the ID check
                    // before node removal allows. Later checks therefore compare against newNode
                    // itself instead of assuming it is a fresh node.
                    newNode = FindOrCreateNode(newLocation,keepNode,change);
                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                    groupToNewNodes.Add(group, newNode);

                    // Edits are collected here and applied only after every node of the group is
                    // visited. An object touching several group nodes is then changed once: its
                    // queued template is looked up by Original and updated in place.
                    ModificationSet<Member> modMembers = new ModificationSet<Member>();
                    ModificationSet<Spring> modSprings = new ModificationSet<Spring>();
                    ModificationSet<Plate> modPlates = new ModificationSet<Plate>();
                    ModificationSet<Cable> modCables = new ModificationSet<Cable>();

                    // The first node is visited too, because it is also replaced by newNode.
                    foreach (var n in group.Item1)
                    {
                        foreach (var m in mMembers.ToList<Member>())
                        {
                            if (m.Node1 == n)
                            {
                                // If the member's other end is already newNode, it would join a
                                // node to itself. It is removed together with any edit queued for
                                // it.
                                if (m.Node2 == newNode)
                                {
                                    mMembers.Remove(m, change);
                                    modMembers.RemoveAll(mop => mop.Original == m);
                                }
                                else
                                {
                                    ModificationPair<Member> matchingMp = modMembers.FirstOrDefault(mop => mop.Original == m);
                                    // Reusing the queued template lets both ends accumulate. Take
                                    // a member A–B with both ends in the group: visiting A queues
                                    // a copy with Node1 = newNode. Visiting B reuses that copy and
                                    // sets Node2 = newNode, then finds both ends equal and removes
                                    // the member.
                                    Member m2 = (matchingMp != null) ? matchingMp.Template : new Member(m);
                                    m2.Node1 = newNode;
                                    if (m2.Node1 == m2.Node2)//moving a node insomething to an existing node is like remvoing the object
                                    {

                                        mMembers.Remove(m,change);
                                        modMembers.RemoveAll(mop => mop.Original == m);
                                    }
                                    else if (matchingMp == null)
                                    {
                                        modMembers.Add(new ModificationPair<Member>(m, m2));
                                    }
                                } 
                            }
                            else if (m.Node2 == n)
                            {
                                if (m.Node1 == newNode)
                                {
                                    mMembers.Remove(m, change);
                                    modMembers.RemoveAll(mop => mop.Original == m);
                                }
                                else
                                {
                                    ModificationPair<Member> matchingMp = modMembers.FirstOrDefault(mop => mop.Original == m);
                                    Member m2 = (matchingMp != null) ? matchingMp.Template : new Member(m);
                                    // Same handling as the Node1 branch, applied to the member's
                                    // second end.
                                    m2.Node2 = newNode;
                                    if (m2.Node1 == m2.Node2) //moving a node insomething to an existing node is like remvoing the object
                                    {

                                        mMembers.Remove(m, change);
                                        modMembers.RemoveAll(mop => mop.Original == m);
                                    }
                                    else if (matchingMp == null)
                                    {
                                        modMembers.Add(new ModificationPair<Member>(m, m2));
                                    }
                                }
                            }
                            if (change.ErrorMsg != null) { return groupToNewNodes; }
                        }
                        foreach (Spring s in mSprings)
                        {
                            if (s.Node == n)
                            {
                                // The moved copy is queued only when no other existing spring is
                                // already attached to newNode. Otherwise nothing is queued for
                                // this spring.
                                var modSpring = new Spring(s);
                                modSpring.Node = newNode;
                                if (mSprings.FirstOrDefault(ms => ms != s && ms.Node == newNode) == null)
                                {
                                    modSprings.Add(new ModificationPair<Spring>(s,modSpring));
                                    if (change.ErrorMsg != null) { return groupToNewNodes; }

                                }

                                
                            }
                        }
                        // Cables follow the same rules as members, but removals are recorded
                        // directly on change instead of through the cable collection.
                        foreach (Cable c in mCables)
                        {
                            if (c.Node1 == n)
                            {
                                if (c.Node2 == newNode)
                                {
                                    change.Remove(c);
                                    modCables.RemoveAll(mop => mop.Original == c);
                                }
                                else
                                {
                                    ModificationPair<Cable> matchingMp = modCables.FirstOrDefault(mop => mop.Original == c);
                                    var modCable = (matchingMp != null) ? matchingMp.Template : new Cable(c);
                                    modCable.Node1 = newNode;
                                    if (modCable.Node1 == modCable.Node2)
                                    {
                                        change.Remove(c);
                                        modCables.RemoveAll(mop => mop.Original == c);
                                    }
                                    else if (matchingMp == null)
                                    {
                                        modCables.Add(new ModificationPair<Cable>(c,modCable));
                                    }
                                }
                            }
                            else if (c.Node2 == n)
                            {
                                if (c.Node1 == newNode)
                                {
                                    change.Remove(c);
                                    modCables.RemoveAll(mop => mop.Original == c);
                                }
                                else
                                {
                                    ModificationPair<Cable> matchingMp = modCables.FirstOrDefault(mop => mop.Original == c);
                                    var modCable = (matchingMp != null) ? matchingMp.Template : new Cable(c);
                                    modCable.Node2 = newNode;
                                    if (modCable.Node1 == modCable.Node2)
                                    {
                                        change.Remove(c);
                                        modCables.RemoveAll(mop => mop.Original == c);
                                    }
                                    else if (matchingMp == null)
                                    {
                                        modCables.Add(new ModificationPair<Cable>(c, modCable));
                                    }
                                }
                            }
                            if (change.ErrorMsg != null) { return groupToNewNodes; }
                        }

                        foreach (var p in mPlates) {
                            // c counts how many times newNode already appears among this plate's
                            // nodes, measured on its pending modification if one exists.
                            var pending = modPlates.FirstOrDefault(mop => mop.Original == p);
                            // Reading the pending template lets replacements made for earlier
                            // nodes of this group be seen here.
                            var current = (pending != null) ? pending.Template.ReferencedNodes.ToList<Node>() : p.ReferencedNodes.ToList<Node>();
                            var c = current.Count(a => a == newNode);
                            foreach (var rn in p.ReferencedNodes)
                            {
                                if (rn == n)
                                {
                                    // A triangle that already holds newNode would repeat a node,
                                    // so the plate is removed. For example, [A,B,X] with A and B
                                    // in the group becomes [N,B,X] when A is visited. Visiting B
                                    // then finds one N among three nodes and removes the plate.
                                    if (c > 0 && current.Count == 3)
                                    {
                                        change.Remove(p);
                                        modPlates.RemoveAll(mop => mop.Original == p);
                                        // A removed plate needs no more checks, so the scan of its
                                        // nodes stops.
                                        break;
                                    }
                                    else if (c == 1)
                                    {
                                        // A plate of four nodes that already holds newNode drops
                                        // this node instead. For example, [A,B,X,Y] becomes
                                        // [N,B,X,Y] when A is visited and [N,X,Y] when B is
                                        // visited.
                                        var nodes = current;
                                        nodes.Remove(rn);
                                        var modPlate = Plate.BuildFromTemplate(nodes, p.Name,p);
                                        modPlates.RemoveAll(mop => mop.Original == p);
                                        modPlates.Add(new ModificationPair<Plate>(p,modPlate));
                                    }
                                    else {
                                        // Otherwise this node is swapped for newNode at the same
                                        // index, so the plate's node order is kept.
                                        var nodes = current;
                                        var i = nodes.IndexOf(rn);
                                        nodes[i] = newNode;
                                        var modPlate = Plate.BuildFromTemplate(nodes, p.Name,p);
                                        modPlates.RemoveAll(mop => mop.Original == p);
                                        modPlates.Add(new ModificationPair<Plate>(p, modPlate));
                                    }
                                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                                }
                            }
                            if (change.ErrorMsg != null) { return groupToNewNodes; }
                        }

                        // Each group node is removed unless it is the surviving node itself,
                        // matched by ID.
                        if (newNode.ID != n.ID)
                        {
                            change.Remove(n);
                        }
                    }
                    //apply changes
                    if(modMembers.Count() > 0){
                        // The sets are applied in the order members, springs, plates, cables, each
                        // only if it is non-empty. Processing stops after any step that sets
                        // ErrorMsg.
                        ModifyMembers(modMembers, change);
                    }
                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                    if (modSprings.Count() > 0)
                    {
                        ModifySprings(modSprings, change);
                    }
                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                    if (modPlates.Count() > 0)
                    {
                        ModifyPlates(modPlates, change);
                    }
                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                    if (modCables.Count() > 0)
                    {
                        ModifyCables(modCables, change);
                    }
                    if (change.ErrorMsg != null) { return groupToNewNodes; }
                }
                // Vertices are handled after nodes and independently of them. The first vertex is
                // moved to the target point, and the others are folded into it.
                Vertex newVert = null;
                for (var i = 0; i < group.Item2.Count; i++)
                {
                    var v = group.Item2[i];
                    if (i == 0)
                    {
                        //the first vert is kept and changed to be at the new location
                        newVert = new Vertex(v.Name, newLocation);
                        // Every later vertex of the group is redirected to group.Item2[0], the
                        // vertex moved here.
                        ModifyVertex(v, newVert, change);
                        if (change.ErrorMsg != null) { return groupToNewNodes; }
                    }
                    else 
                    {
                        //replace the vertex with the verex at the new location which was moved from the first group
                        foreach (Area area in mAreaModel.Areas)
                        {
                            // v may appear in a sub-region boundary, in the outer boundary, or in
                            // both, so each is checked.
                            if (area.UsesVertex(v))
                            {
                                foreach(var embed in area.SubRegions){
                                    // When the boundary already contains the survivor, v is dropped
                                    // from it instead of swapped, because a swap would repeat a vertex.
                                    if(embed.Vertices.Count(c => c == v) > 0){
                                        var pts = embed.Vertices.ToList<Vertex>();
                                        var index = pts.IndexOf(v);
                                        // For example, with S as the surviving vertex, the
                                        // boundary [S,P,v,Q] becomes [S,P,Q], while [P,v,Q]
                                        // becomes [P,S,Q].
                                        if (pts.Contains(group.Item2[0])) { pts.RemoveAt(index); } else { pts[index] = group.Item2[0]; }
                                        // The ID check is suppressed only while the boundary is
                                        // replaced, and it is restored before IsValid runs. A
                                        // validation message becomes the change's error and ends
                                        // the whole consolidation.
                                        embed.PrivateProjectSuppressIDCheck(true);
                                        embed.SetBoundary(pts);
                                        embed.PrivateProjectSuppressIDCheck(false);
                                        change.ErrorMsg = embed.IsValid();
                                        if (change.ErrorMsg != null)
                                        {
                                            return groupToNewNodes;
                                        }
                                        change.Modify(embed);
                                    }
                                }
                                // Same replacement on the area's outer boundary, validated and
                                // then recorded as a modification of the area.
                                if (area.Vertices.Count(b => b == v) > 0)
                                {
                                    var pts = area.Vertices.ToList<Vertex>();
                                    var index = pts.IndexOf(v);
                                    if (pts.Contains(group.Item2[0])) { pts.RemoveAt(index); } else { pts[index] = group.Item2[0]; }
                                    area.PrivateProjectSuppressIDCheck(true);
                                    area.SetBoundary(pts);
                                    area.PrivateProjectSuppressIDCheck(false);
                                    change.ErrorMsg = area.IsValid();
                                    if (change.ErrorMsg != null)
                                    {
                                        return groupToNewNodes;
                                    }
                                    change.Modify(area);
                                }
                            }
                        }
                    }
                    // Only the later vertices are removed. The first one was moved rather than
                    // replaced, so it stays.
                    if (i > 0 && newVert.ID != v.ID)
                    {
                        change.Remove(v);
                    }
                }
            }
            return groupToNewNodes;
        }
        
        /// <summary>
        /// True as soon as the model has any cable at all, or any spring or member whose Action is
        /// not Normal. Null entries are skipped. The checks run over cables, then springs, then
        /// members, and return at the first hit.
        /// </summary>
        public bool HaveOneWayElements
        {
            get
            {
                if (mCables.Count() > 0) { return true; }
                foreach (Spring spring in mSprings)
                {
                    if (spring != null)
                    {
                        if (spring.Action != OneWayAction.Normal)
                            return true;
                    }
                }
                foreach (Member member in mMembers)
                {
                    if (member != null)
                    {
                        if (member.Action != OneWayAction.Normal)
                            return true;
                    }
                }
                return false;
            }
        }


        public MemberMeshResult MemberMeshResults 
        {
            // Stores whatever is assigned, including null.
            get { return mMemberMeshingResults; }
            set { mMemberMeshingResults = value; }
        }

        public IReadOnlyList<Cable> Cables { get { return mCables; } }

        /// <summary>
        /// Nodes at both points are found or created first. The cable then gets the next free name
        /// and default properties. It is added to mCables and recorded in change only if both its
        /// own check and the collection's check pass.
        /// </summary>
        public void AddCable(IPoint3D p1, IPoint3D p2, Change change)
        {
            Node n1 = FindOrCreateNode(p1, change);
            Node n2 = FindOrCreateNode(p2, change);
            Cable c = NextCable(n1, n2, change);
            change.ErrorMsg = c.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mCables.Validate(c);
                if (change.ErrorMsg == null)
                {
                    mCables.Add(c);
                    change.Add(c);
                }
            }
        }

        /// <summary>
        /// Works like the overload above, but copies section diameter, material and catenary length
        /// from template. The cable is returned even when a check fails and it was not added, so
        /// callers must look at change.ErrorMsg.
        /// </summary>
        public Cable AddCable(IPoint3D p1, IPoint3D p2, Change change, Cable template)
        {
            Node n1 = FindOrCreateNode(p1, change);
            Node n2 = FindOrCreateNode(p2, change);
            Cable c = NextCable(n1, n2, change, template);
            change.ErrorMsg = c.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mCables.Validate(c);
                if (change.ErrorMsg == null)
                {
                    mCables.Add(c);
                    change.Add(c);
                }
            }
            return c;
        }

        public void ModifyCable(Cable original, Cable template, Change change)
        {
            mCables.Modify(original, template, change);
        }

        public void ModifyCables(ModificationSet<Cable> cables, Change change)
        {
            mCables.Modify(cables, change);
        }

        /// <summary>
        /// Replaces the original cable with a chain through the splitter's points. N points give
        /// N-1 cables, and cable i spans points i and i+1 with catenary length
        /// CatenarySegmentLengths[i]. For example, points P0, P1, P2 give two cables using lengths
        /// [0] and [1]. Diameter and material come from the original.
        /// </summary>
        public void SplitCable(CableSplitter splitter, Change change)
        {
            // The original is removed first, and if that fails nothing else changes. If a later
            // segment fails, the original stays removed and the segments already added remain.
            if (!mCables.Remove(splitter.OriginalCable))
            {
                change.ErrorMsg = "Failed to remove original cable during split operation.";
                return;
            }
            change.Remove(splitter.OriginalCable);
            var splitPts = splitter.SplitPoints();
            for (int i = 0; i < splitPts.Count - 1; i++)
            {
                Node n1 = FindOrCreateNode(splitPts[i], change);
                Node n2 = FindOrCreateNode(splitPts[i + 1], change);
                Cable modCable = new Cable(mCables.NextName(), n1, n2, splitter.OriginalCable.SectionDiameter, splitter.OriginalCable.Material, splitter.CatenarySegmentLengths[i]);
                change.ErrorMsg = modCable.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mCables.Validate(modCable);
                    if (change.ErrorMsg == null)
                    {
                        mCables.Add(modCable);
                        change.Add(modCable);
                    }
                }
                if (change.ErrorMsg != null) { return; }
            }
        }

        private Cable NextCable(Node n1, Node n2, Change change)
        {
            return new Cable(mCables.NextName(), n1, n2);
        }

        /// <summary>
        /// Each new cable gets mCables.NextName(). Only section diameter, material and catenary
        /// length are taken from template.
        /// </summary>
        private Cable NextCable(Node n1, Node n2, Change change,Cable template)
        {
            return new Cable(mCables.NextName(), n1, n2, template.SectionDiameter, template.Material, template.CatenaryLength);
        }

        public IReadOnlyList<Plate> Plates { get { return mPlates; } }

        public Plate NextPlateTemplate 
        {
            get 
            {
                // When DefaultPersistantProperties is off, plates always start from preferences.
                // When it is on, the newest plate is reused, then the newest meshed plate, and
                // preferences are the last fallback.
                var templatePlate = !DefaultPersistantProperties.BoolValue ? PreferencePlate() :
                                    mPlates.LastOrDefault() ?? MeshedPlates.LastOrDefault() ?? PreferencePlate(); 
                // The template has no nodes and carries the next free plate name.
                return Plate.BuildFromTemplate(null, mPlates.NextName(), templatePlate);
            } 
        }

        private static Plate PreferencePlate()
        {
            // Thickness comes from DefaultPlateThickness and material from PreferredPlateMaterial.
            // All other properties keep Plate's defaults.
            return new Plate { Thickness = DefaultPlateThickness.DoubleValue, Material = PreferredPlateMaterial() };
        }

        public void AddPlate(IEnumerable<IPoint3D> nodePoints, Plate templatePlate, Change change)
        {
            // Wraps one boundary so the multi-plate path handles it, with its naming and template
            // fallback.
            AddPlates(new[] { nodePoints }, templatePlate, change);
        }

        public void AddPlate(IEnumerable<IPoint3D> nodePoints,string plateName, Plate templatePlate, Change change)
        {
            // Uses the caller's name instead of NextName. Nodes are found or created at each
            // point, in the order given.
            Plate p = Plate.BuildFromTemplate(FindOrCreateNodes(nodePoints, change), plateName, templatePlate);
            change.ErrorMsg = p.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mPlates.Validate(p);
                if(change.ErrorMsg == null){
                    mPlates.Add(p);
                    change.Add(p);
                }
            }
        }

        public void AddPlate(Plate plate, Change change)
        {
            // Rebinds the plate to this model's nodes. Each referenced node's position is looked
            // up or created, and the result replaces the plate's node at the same index before
            // validation.
            var nodes = FindOrCreateNodes(plate.ReferencedNodes, change);
            for (int i = 0; i < plate.NodeCount; i++)
            {
                plate.ReferencedNode(i, nodes[i]);
            }
            change.ErrorMsg = plate.IsValid();
            if (change.ErrorMsg == null)
            {
                change.ErrorMsg = mPlates.Validate(plate);
                if (change.ErrorMsg == null)
                {
                    mPlates.Add(plate);
                    change.Add(plate);
                }
            }
        }

        public void AddPlate(Plate plate,string suggestedName, Change change)
        {
            // The collection turns the suggestion into a free name. That name is written onto the
            // plate before it is added.
            var name = mPlates.NextNameFromSuggestion(suggestedName);
            plate.Name = name;
            AddPlate(plate, change);
        }

        public void AddPlates(IEnumerable<IEnumerable<IPoint3D>> plates, double thickness, bool isMembraneOnly, Material mat, Change change)
        {
            // Builds a template without nodes from the given thickness, membrane flag and
            // material.
            var templatePlate = new Plate();
            templatePlate.Thickness = thickness;
            templatePlate.MembraneOnly = isMembraneOnly;
            templatePlate.Material = mat;
            AddPlates(plates, templatePlate, change);
        }

        public void AddPlates(IEnumerable<IEnumerable<IPoint3D>> plates, Plate templatePlate, Change change)
        {           
            // Each boundary becomes one plate. A failure stops the loop, but plates added before
            // it stay in the model and in change.
            foreach (var nPts in plates)
            {
                List<Node> nodes = FindOrCreateNodes(nPts, change);
              
                Plate plate = NextPlate(nodes, templatePlate);
                change.ErrorMsg = plate.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mPlates.Validate(plate);
                    if (change.ErrorMsg == null)
                    {
                        mPlates.Add(plate);
                        change.Add(plate);
                    }
                }
                if (change.ErrorMsg != null) { return; }
            }
        }

        public void ModifyPlate(Plate original, Plate template, Change change)
        {
            mPlates.Modify(original, template, change);
        }

        public void ModifyPlates(ModificationSet<Plate> plates, Change change)
        {
            mPlates.Modify(plates, change);
        }

        private Plate NextPlate(IEnumerable<Node> nodes, Plate templatePlate)
        {
            // A null template falls back to NextPlateTemplate.
            return Plate.BuildFromTemplate(nodes, mPlates.NextName(), templatePlate != null ? templatePlate : NextPlateTemplate);
        }

        public void ReverseLocalAxes(IEnumerable<Plate> plates, Change change)
        {
            // Reverses each plate's node order in place: [n1,n2,n3] becomes [n2,n1,n3] and
            // [n1,n2,n3,n4] becomes [n2,n1,n4,n3]. Each result is the original cycle traversed
            // backwards. The first invalid plate stops the loop with its nodes already reordered,
            // and it is not recorded in change.
            foreach (Plate p in plates)
            {
                p.PrivateProjectSuppressIDCheck(true);
                // All nodes are read before any is written, because each write changes
                // ReferencedNodes.
                Node n1 = p.ReferencedNodes.ElementAt(0),
                     n2 = p.ReferencedNodes.ElementAt(1),
                     n3 = p.ReferencedNodes.ElementAt(2),
                     n4 = null;
                if (p.NodeCount == 4)
                {
                    n4 = p.ReferencedNodes.ElementAt(3);
                }
                p.ReferencedNode(0, n2);
                p.ReferencedNode(1, n1);
                if (p.NodeCount == 3)
                {
                    p.ReferencedNode(2, n3);
                }
                else
                {
                    p.ReferencedNode(2, n4);
                    p.ReferencedNode(3, n3);
                }
                p.PrivateProjectSuppressIDCheck(false);
                change.ErrorMsg = p.IsValid();
                if(change.ErrorMsg != null) { return; }
                change.Modify(p);
            }
        }

        public void AddVertex(string name, double x, double y, double z, Change change)
        {
            mAreaModel.AddVertex(name, x, y, z, change);
        }

        public void AddArea(IEnumerable<IPoint3D> nodes, CancelTaskProgress progress, Change change)
        {
            // Unlike the template overloads, this path goes through AddOrModifyArea and passes the
            // progress token on.
            mAreaModel.AddOrModifyArea(nodes, progress, change);
        }

        public void AddArea(IEnumerable<IPoint3D> nodes, Area template, Change change)
        {
            // An empty hole and embed list is passed, so the area has only its outer boundary.
            mAreaModel.AddArea(nodes, new List<Tuple<IEnumerable<IPoint3D>, AreaEmbedType>>(), template, change);
        }

        public void AddArea(IEnumerable<IPoint3D> nodes, List<Tuple<IEnumerable<IPoint3D>, AreaEmbedType>> holesEmbeds, Area template, Change change)
        {
            mAreaModel.AddArea(nodes, holesEmbeds, template, change);
        }

        internal void AddArea(Area area ,string suggestedName, Change change)
        {
            mAreaModel.AddOrModifyArea(area, suggestedName, null, change);
        }

        internal void GenerateAreas(GenerateArea where, CancelTaskProgress progress, Change change)
        {
            List<List<IPoint3D>> gens;
            // Outlines come from the current selection, the external hulls or all hulls, depending
            // on where.
            switch (where)
            {
                case GenerateArea.Selected:
                    gens = SelectionHull();
                    break;
                case GenerateArea.External:
                    gens = ExternalHulls();
                    break;
                case GenerateArea.All:
                    gens = AllHulls();
                    break;
                default:
                    // A GenerateArea value not handled here throws instead of yielding no
                    // outlines.
                    throw new IXRARIXException("Add new GnerateArea type?");
            }
            if (!gens.Any())
            {
                change.ErrorMsg = "Unable to generate any areas for the current model.";
                return;
            }
            int worked = 0;
            string fail = null;

            // Failures are tolerated per outline: ErrorMsg is cleared after each one. Only if none
            // succeeded is the last failure restored. For example, with three outlines where only
            // the first works, no error is reported; if all three fail, the third one's message
            // is.
            foreach (var boundary in gens)
            {
                mAreaModel.AddOrModifyArea(boundary, progress, change);
                if (change.ErrorMsg == null)
                {
                    worked++;
                }
                else
                {
                    fail = change.ErrorMsg;//report last failure to generate
                }
                change.ErrorMsg = null;
            }
            if (worked < 1)
            {
                change.ErrorMsg = fail;
            }
        }

        private List<List<IPoint3D>> SelectionHull()
        {
            var pf = new PlaneFinder(this);
            List<List<IPoint3D>> outlines;
            var selection = new List<BaseData>();
            // Only selected nodes, vertices, members and plates take part. PlaneFinder returns the
            // outlines through an out parameter.
            selection.AddRange(Nodes.Where(p => p.IsSelected));
            selection.AddRange(Vertices.Where(p => p.IsSelected));
            selection.AddRange(Members.Where(p => p.IsSelected));
            selection.AddRange(Plates.Where(p => p.IsSelected));
            pf.CreateInternalHullAreasFromSelection(selection, out outlines);
            return outlines;
        }

        private List<List<IPoint3D>> ExternalHulls()
        {
            var pf = new PlaneFinder(this);
            List<List<IPoint3D>> outlines;
            // External hull outlines are computed over the whole model, with no regard to
            // selection.
            pf.CreateExternalHullAreas(out outlines);
            return outlines;
        }

        private List<List<IPoint3D>> AllHulls()
        {
            var pf = new PlaneFinder(this);
            List<List<IPoint3D>> outlines;
            pf.CreateAllHullAreas(out outlines);
            return outlines;
        }

        internal void ModifyArea(Area original, Area template, Change change)
        {
            mAreaModel.ModifyArea(original, template, change);
        }

        internal void ModifyAreas(ModificationSet<Area> areas, Change change)
        {
            mAreaModel.ModifyAreas(areas, change);
        }

        internal void ModifyEmbeds(ModificationSet<AreaEmbed> embeds, Change change)
        {
            mAreaModel.ModifyEmbeds(embeds, change);
        }

        internal void ModifySides(ModificationSet<AreaSide> sides, Change change)
        {
            mAreaModel.ModifySides(sides, change);
        }

        internal void ModifyVertex(Vertex original, Vertex template, Change change)
        {
            mAreaModel.ModifyVertex(original, template, change);
        }

        internal void ModifyVertices(ModificationSet<Vertex> verts, Change change)
        {
            mAreaModel.ModifyVertices(verts, change);
        }

        internal void InsertVertex(Change change)
        {
            mAreaModel.InsertVertex(change);
        }
        public IReadOnlyList<Area> Areas { get { return mAreaModel.Areas; } }

        public string ValidateAreas()
        {
            return mAreaModel.ValidateAreas();
        }

        public IReadOnlyList<Vertex> Vertices { get { return mAreaModel.Vertices; } }

        public IReadOnlyList<AreaSide> AreaSides { get { return mAreaModel.AreaSides;} }

        public AreaSide FindAreaSide(Vertex v1,Vertex v2)
        {
            return mAreaModel.FindSide(v1,v2);
        }
        
        public bool AutoGenerateAreaSides { get { return mAreaModel.AutoGenerateAreaSides; } }

        public void SetAreaSideGeneration(bool shouldAutoGenerate, Change change)
        {
            mAreaModel.SetAreaSideGeneration(shouldAutoGenerate, change);
        }

        public void AddAreaSides(Change change)
        {
            mAreaModel.AddAreaSides(change);
        }
    }
}
