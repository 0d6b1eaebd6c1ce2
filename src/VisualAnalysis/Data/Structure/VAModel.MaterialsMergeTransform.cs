/*
 * Holds the editing operations of the structure model: converting auto-meshed plates into manual
 * plates, reversing and reshaping areas, adding, removing and replacing materials, counting the
 * elements at a node, merging or adding an imported model, renaming, and moving or rotating the
 * geometry. Most operations report failure through the shared Change object by setting ErrorMsg
 * and stop at the first error. Objects already changed before that point stay changed. Merge works
 * type by type, with nodes first, because imported members, plates and springs are mapped onto
 * model nodes by location. For each type it splits the imported objects into ones that match an
 * existing part, which are modified, and new ones, which are added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.VisualAnalysis.Data.Meshing;
using VA = IXRARIX.VisualAnalysis;
using d = IXRARIX.VisualAnalysis.Data;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public partial class VAModel : IReadonlyModel
    {
        /// <summary>
        /// Copies each selected meshed plate into a new manual plate on newly created nodes. It
        /// gives an error when there is no mesh or when no area is selected.
        /// </summary>
        public void ConvertAutoMeshToPlates(MeshData mesh, CancelTaskProgress progress, Change change)
        {
            if (mesh == null)
            {
                change.ErrorMsg = "There are no meshed plates to convert.";
                return;
            }
            if (!mAreaModel.Areas.Any(a => a.IsSelected))
            {
                change.ErrorMsg = "Areas must be selected inorder to convert meshed plates to manual.";
                return;
            }
            // New node names continue from the highest existing name index; the pre-increment
            // below means a maximum of 12 gives the first new node index 13.
            int nodeCount = mNodes.MaxNameIndex(mNodes.NamePrefix);
            MeshedPlate[] toConvert = mesh.DataPlates.Where(p => p.IsSelected).ToArray();
            // Distinct makes a node shared by several plates map to a single new node, so adjacent
            // new plates stay connected and ToDictionary meets no duplicate key.
            Dictionary<Node, Node> nodeMap = toConvert.SelectMany(p => p.ReferencedNodes).Distinct().
                ToDictionary(n => n, n => new Node(n, string.Format("{0}{1}", mNodes.NamePrefix, ++nodeCount)));
            int plateCount = mPlates.MaxNameIndex(mPlates.NamePrefix);
            Counter pCount = new Counter(progress, "Creating Plate", toConvert.Length);
            foreach (MeshedPlate p in toConvert)
            {
                pCount.CheckIn();
                // The meshed plate serves as the template for the new plate's properties, while
                // its nodes are swapped for the new copies through nodeMap.
                Plate nPlate = Plate.BuildFromTemplate(p.ReferencedNodes.Select(m => nodeMap[m]).ToList(), string.Format("{0}{1}", mPlates.NamePrefix, ++plateCount), p);
                // If a plate is invalid the method returns, but the plates added before it stay in
                // mPlates and in the change, and the areas keep auto-meshing.
                change.ErrorMsg = nPlate.IsValid();
                if (change.HasError)
                    return;
                mPlates.Add(nPlate);
                change.Add(nPlate);
            }
            // The selected areas stop meshing their own plates only after every plate was added
            // without error.
            DataUtilities.ModifyData(mAreaModel.Areas.Where(a => a.IsSelected), a => a.AutoMeshPlates = false, change);
        }

        public void MergeAreas(CancelTaskProgress progress, Change change)
        {
            mAreaModel.MergeAreas(progress, change);
        }

        /// <summary>
        /// Reverses the vertex order of each area's boundary. It stops at the first area that
        /// becomes invalid: earlier areas stay modified and recorded, and the failing area keeps
        /// its reversed boundary without being passed to change.Modify.
        /// </summary>
        public void ReverseLocalAxes(IEnumerable<Area> areas, Change change)
        {
            foreach (Area a in areas)
            {
                // The ID check is suppressed only while the boundary is replaced, then restored
                // before validation.
                a.PrivateProjectSuppressIDCheck(true);
                List<Vertex> reversed = a.Reverse().ToList();
                a.SetBoundary(reversed);
                a.PrivateProjectSuppressIDCheck(false);
                change.ErrorMsg = a.IsValid();
                if (!string.IsNullOrEmpty(change.ErrorMsg))
                    return;
                change.Modify(a);
            }
        }

        public void ModifyBoundary(Area area, IEnumerable<Vertex> newBoundary, Change change)
        {
            mAreaModel.ModifyBoundary(area, newBoundary, change);
        }

        public string AddMaterial(Material material)
        {
            return MaterialDatabase.DB.Add(material);
        }

        /// <summary>
        /// Returns an error message instead of removing a material that any element still uses,
        /// compared with EqualMaterials.
        /// </summary>
        public string RemoveMaterial(Material material)
        {
            if (UsedMaterials.Contains(material, EqualMaterials.Instance))
                return "Material cannot be removed because it is currently in use.";
            return MaterialDatabase.DB.Remove(material);
        }

        /// <summary>
        /// Validates the new material, then gives every element using the old one a clone carrying
        /// the new material. Each clone is validated and its values are copied into the original,
        /// and only then is the database entry replaced. An invalid clone stops the loop after the
        /// earlier elements were already reassigned.
        /// </summary>
        public void ReplaceMaterial(Material remove, Material add, Change change)
        {
            change.ErrorMsg = add.IsValid();
            if (change.HasError)
                return;
            foreach (ModificationPair<IHaveMaterial> have in MaterialSet(remove, add))
            {
                change.ErrorMsg = have.Template.IsValid();
                if (change.HasError)
                    return;
                have.Original.PrivateProjectAssignment(have.Template);
            }
            change.ErrorMsg = MaterialDatabase.DB.ReplaceMaterial(remove, add);
        }

        /// <summary>
        /// Pairs each element whose material equals old by == with a clone using newMat. This
        /// differs from UsedMaterials, which compares with EqualMaterials.
        /// </summary>
        private ModificationSet<IHaveMaterial> MaterialSet(Material old, Material newMat)
        {
            return MaterialElements.Where(m => m.Material == old).Select(m => new ModificationPair<IHaveMaterial>(m, MakeCopy(m, newMat))).ToModificationSet();
        }

        /// <summary>
        /// Recomputed on every access by scanning all material-bearing elements.
        /// </summary>
        public IReadOnlyList<Material> UsedMaterials => GetAllMaterials();

        private List<Material> GetAllMaterials()
        {
            return MaterialElements.Select(GetMaterial).Distinct(EqualMaterials.Instance).ToList();
        }

        /// <summary>
        /// A null material is logged but still returned, so the list of used materials can contain
        /// null.
        /// </summary>
        private static Material GetMaterial(IHaveMaterial have)
        {
            Material mat = have.Material;
            if (mat == null)
                Log.Error("null material from " + have.GetType().Name);
            return mat;
        }

        /// <summary>
        /// Lists areas, embeds, members, plates and cables, in that order. Nodes and springs are
        /// not part of this sequence.
        /// </summary>
        private IEnumerable<IHaveMaterial> MaterialElements => mAreaModel.Areas.Concat<IHaveMaterial>(mAreaModel.AllEmbeds).Concat(mMembers).Concat(mPlates).Concat(mCables);

        /// <summary>
        /// Adds the members produced by member meshing at this node, found within NodalTolerance,
        /// to the user-interface element count.
        /// </summary>
        public int ElementsAt(Node n)
        {
            int nUIElements = UIElementsAt(n);
            if (mMemberMeshingResults != null)
                nUIElements += mMemberMeshingResults.MembersAt(n, Members, NodalTolerance).Count();
            return nUIElements;
        }

        /// <summary>
        /// Counts members and cables by either end, plates and meshed plates by any referenced
        /// node, and springs by their node.
        /// </summary>
        public int UIElementsAt(Node n)
        {
            return Members.Count(m => m.Node1 == n || m.Node2 == n) + Plates.Count(p => p.ReferencedNodes.Contains(n)) + Springs.Count(s => s.Node == n)
                + Cables.Count(c => c.Node1 == n || c.Node2 == n) + MeshedPlates.Count(mp => mp.ReferencedNodes.Contains(n));
        }

        public IEnumerable<StructureObject> UIElementsConnectedTo(Node n)
        {
            return Members.Where(m => m.Node1 == n || m.Node2 == n).
                Concat<StructureObject>(Plates.Where(p => p.ReferencedNodes.Contains(n))).
                Concat(Springs.Where(s => s.Node == n)).
                Concat(Cables.Where(c => c.Node1 == n || c.Node2 == n)).
                Concat(MeshedPlates.Where(mp => mp.ReferencedNodes.Contains(n)));
        }

        /// <summary>
        /// A member counts as a cantilever when one of its end nodes touches only one element. For
        /// example, counts of 1 at Node1 and 3 at Node2 give true. With nodesMustBeFree, that lone
        /// end must also have a Free support. When both ends have a count of 1, only Node1 is
        /// checked.
        /// </summary>
        public bool IsACantilever(Member m, bool nodesMustBeFree = false)
        {
            int count1 = ElementsAt(m.Node1);
            int count2 = ElementsAt(m.Node2);
            if (count1 == 1 || count2 == 1)
            {
                if (!nodesMustBeFree)
                    return true;
                else
                {
                    if (count1 == 1)
                        return m.Node1.Support.State == SupportCondition.SupportState.Free;
                    return m.Node2.Support.State == SupportCondition.SupportState.Free;
                }
            }
            return false;
        }

        public int AreasAt(Vertex v, bool includeSubRegions)
        {
            return mAreaModel.AreasAt(v, includeSubRegions);
        }

        /// <summary>
        /// Nodes are merged first so that Fix can find model nodes for the imported members, plates
        /// and springs. Areas, cables and foundations are not merged here.
        /// </summary>
        public void Merge(IReadonlyModel importModel, CancelTaskProgress progress, Change change)
        {
            ModifyAndAdd(importModel.Nodes, ModifyNodes, FixReferences, AddNode, progress, "Nodes", change);
            if (change.HasError)
                return;
            ModifyAndAdd(importModel.Members, ModifyMembersAndSections, FixReferences, (m, s, c) => AddMember(m.Node1, m.Node2, s, m, c), progress, "Members", change);
            if (change.HasError)
                return;
            ModifyAndAdd(importModel.Plates, ModifyPlates, FixReferences, AddPlate, progress, "Plates", change);
            if (change.HasError)
                return;
            ModifyAndAdd(importModel.Springs, ModifySprings, FixReferences, AddSpring, progress, "Springs", change);
        }

        private void ModifyMembersAndSections(ModificationSet<Member> members, Change change)
        {
            // Each template's section is replaced by a matching or newly created model shape
            // before the members are modified.
            foreach (ModificationPair<Member> mPair in members)
                mPair.Template.Section = CreateOrGetMemberShape(mPair.Template.Section, change);
            ModifyMembers(members, change);
        }

        private IEnumerable<T> GetAll<T>() where T : StructureObject
        {
            return GetCollection(typeof(T)).SelectableChildren.Cast<T>();
        }

        /// <summary>
        /// Keeps imported objects that have no counterpart in this model, or whose counterpart has
        /// a different name. An import matching an existing part with the same name is dropped
        /// entirely.
        /// </summary>
        private List<T> Other<T>(IEnumerable<T> import) where T : StructureObject
        {
            return import.Where(t => !EqualName(t, FindSystemPart(t))).ToList();
        }

        private ModificationSet<T> ToModify<T>(IEnumerable<T> all) where T : StructureObject
        {
            // Pairs the existing model part as the original with the imported object as its
            // template.
            return all.Select(t => new { t, o = FindSystemPart(t) }).Where(a => a.o != null).Select(a => new ModificationPair<T>(a.o, a.t)).ToModificationSet();
        }

        private List<T> ToAdd<T>(IEnumerable<T> all, ModificationSet<T> toModify) where T : StructureObject
        {
            // What remains after the matched templates are removed are the imported objects with
            // no counterpart, which get added as new objects.
            return all.Except(toModify.Select(m => m.Template)).ToList();
        }

        private void Split<T>(IEnumerable<T> import, out ModificationSet<T> toModify, out List<T> toAdd) where T : StructureObject
        {
            var other = Other(import);
            toModify = ToModify(other);
            toAdd = ToAdd(other, toModify);
        }

        /// <summary>
        /// References in the templates are repointed before modify runs, so the modifications use
        /// model nodes. Adding checks for cancellation and stops at the first error.
        /// </summary>
        private void ModifyAndAdd<T>(IEnumerable<T> import, Action<ModificationSet<T>, Change> modify, Action<T> fixReferences,
            Action<T, string, Change> add, CancelTaskProgress progress, string dataName, Change change) where T : StructureObject
        {
            progress.ProgressMessage = "Merging " + dataName;
            Split(import, out ModificationSet<T> toModify, out List<T> toAdd);
            DataUtilities.ModifyData(toModify.Templates, fixReferences);
            modify(toModify, change);
            if (change.HasError)
                return;
            foreach (T t in toAdd)
            {
                progress.ThrowIfCanceled();
                add(t, t.Name, change);
                if (change.HasError)
                    return;
            }
        }

        private static bool EqualName(StructureObject a, StructureObject b)
        {
            return b != null && NameComparer.AreEqual(a, b.Name, true);
        }

        private bool IsEqualLocation(Node a, Node b)
        {
            return a.IsClose(b, NodalTolerance);
        }

        /// <summary>
        /// Members match only in the same node direction, and plates only with the same node order.
        /// If Fix finds no model node, the imported element cannot match anything.
        /// </summary>
        private T FindSystemPart<T>(T t) where T : StructureObject
        {
            // The part of this model in the place of the imported one: the node at an equal location,
            // the element on the model nodes found for the imported element's nodes.
            switch (t)
            {
                case Node n: return Nodes.FirstOrDefault(o => IsEqualLocation(o, n)) as T;
                case Member m: return Members.FirstOrDefault(o => o.Node1 == Fix(m.Node1) && o.Node2 == Fix(m.Node2)) as T;
                case Plate p: return Plates.FirstOrDefault(o => o.ReferencedNodes.SequenceEqual(p.ReferencedNodes.Select(Fix))) as T;
                case Spring sp: return Springs.FirstOrDefault(o => o.Node == Fix(sp.Node)) as T;
            }
            return null;
        }

        private static IHaveMaterial MakeCopy(IHaveMaterial m, Material newMat)
        {
            IHaveMaterial copy = m.Clone();
            copy.Material = newMat;
            return copy;
        }

        /// <summary>
        /// A node already in the model is returned unchanged. Otherwise the first model node within
        /// NodalTolerance is returned, or null if none is that close.
        /// </summary>
        private Node Fix(Node node)
        {
            if (!Nodes.Contains(node))
                return Nodes.FirstOrDefault(n => IsEqualLocation(n, node));
            return node;
        }

        private void FixReferences(Node n)
        {
            // Attaches an imported node to this model's area sides collection.
            if (n.AreaSideReference != mAreaModel.AreaSides)
                n.AreaSideReference = mAreaModel.AreaSides;
        }

        private void FixReferences(Member m)
        {
            m.Node1 = Fix(m.Node1);
            m.Node2 = Fix(m.Node2);
        }

        private void FixReferences(Plate p)
        {
            for (int i = 0; i < p.NodeCount; ++i)
                p.ReferencedNode(i, Fix(p.ReferencedNode(i)));
        }

        private void FixReferences(Spring s)
        {
            s.Node = Fix(s.Node);
        }

        /// <summary>
        /// Adds every imported object as new, without matching it to existing parts. Each ID is
        /// reset to -1 before the add. The loops do not check errors, and ErrorMsg is cleared at
        /// the end.
        /// </summary>
        public void AddModel(IReadonlyModel importModel, CancelTaskProgress progress, Change change)
        {
            Counter count = new Counter(progress);
            count.Reset("Adding Node", importModel.Nodes.Count);
            foreach (Node n in importModel.Nodes)
            {
                count.CheckIn();
                n.PrivateProjectSetID(-1);
                AddNode(n, n.Name, change);
            }
            count.Reset("Adding Member", importModel.Members.Count);
            foreach (Member m in importModel.Members)
            {
                count.CheckIn();
                m.PrivateProjectSetID(-1);
                AddMember(m.Node1, m.Node2, m.Name, m, change);
            }
            count.Reset("Adding Plate", importModel.Plates.Count);
            foreach (Plate p in importModel.Plates)
            {
                count.CheckIn();
                p.PrivateProjectSetID(-1);
                AddPlate(p, p.Name, change);
            }
            count.Reset("Adding Spring", importModel.Springs.Count);
            foreach (Spring s in importModel.Springs)
            {
                count.CheckIn();
                s.PrivateProjectSetID(-1);
                AddSpring(s, s.Name, change);
            }
            count.Reset("Adding Area", importModel.Areas.Count);
            foreach (Area a in importModel.Areas)
            {
                count.CheckIn();
                // Invalid areas are skipped without any message.
                if (a.IsValid() == null)
                {
                    a.PrivateProjectSetID(-1);
                    // Each area is rebuilt from the corner points of its outside boundary and from
                    // each sub-region's corner points paired with its embed type, with the
                    // imported area as template.
                    AddArea(a.OutsideBoundary.CornerPoints, a.SubRegions.Select(region => new Tuple<IEnumerable<IPoint3D>, AreaEmbedType>(region.CornerPoints, region.Type)).ToList(),
                        a, change);
                }
            }
            count.Reset("Adding Foundation", importModel.Foundations.Count);
            foreach (Foundation f in importModel.Foundations)
            {
                count.CheckIn();
                // Foundations are rebuilt from their vertices and thickness only.
                AddFoundation(f.Vertices, f.Thickness, change);
            }
            change.ErrorMsg = null;
        }

        public IEnumerable<StructureObject> AllSelectableObjects
        {
            get
            {
                // Builds a new list on each access. Mesh nodes and plates are included only when a
                // mesh exists.
                List<StructureObject> alls = new List<StructureObject>();
                alls.AddRange(mAllCollections.SelectMany(c => c.SelectableChildren));
                if (mMesh != null)
                {
                    alls.AddRange(mMesh.DataNodes);
                    alls.AddRange(mMesh.DataPlates);
                }
                return alls;
            }
        }

        public void RenameModel(RenameData renamer, Change change)
        {
            // Automatic renaming is refused for the educational license.
            if (LicenseeInformation.License == LicenseType.Educational)
            {
                change.ErrorMsg = "Automatic renaming is not supported in the educational version, you may manually rename any object.";
                return;
            }
            // The ?? chain renames the collections in order and stops at the first one that
            // returns an error message. Only areas, sides and vertices pass a type name.
            change.ErrorMsg = bad(Nodes, n => n, null) ?? bad(Members, m => m.MidPoint(), null) ?? bad(Plates, p => p.Centroid, null) ??
                bad(Springs, s => s.Node, null) ?? bad(Cables, c=> c.Node1.MidPoint(c.Node2), null) ??
                bad(Areas, a => a.OutsideBoundary.Side(0).MidPoint(), "areas") ?? bad(AreaSides, a => a.MidPoint(), "sides") ??
                bad(Vertices, v => v, "vertices");

            // Renames one collection by the location of each object; null when it succeeds.
            string bad<T>(IEnumerable<T> collection, Func<T, IPoint3D> location, string typeName) where T : BaseData, new()
                => Rename.Run(renamer, collection, location, change, typeName);
        }

        public IEnumerable<string> RenameOptions()
        {
            // Each collection is paired with the label shown among the rename options.
            return Rename.Options((Nodes, "Nodes"), (Members, "Members"), (Plates, "Plates"), (Springs, "Springs"), (Cables, "Cables"),
                (Areas, "Areas"), (AreaSides, "Area Sides"), (Vertices, "Vertices"));
        }

        /// <summary>
        /// The given x, y and z are used only when the method does not compute its own offset. The
        /// same offset is added to every node, vertex and foundation moved. The model is validated
        /// at the end, but nothing is moved back when validation fails.
        /// </summary>
        public void MoveModel(double x, double y, double z, StructureObject.MoveMethod method, CancelTaskProgress progress, Change change)
        {
            List<Node> nodesToMove; List<Vertex> verticesToMove;
            GetMoveablePoints(method == StructureObject.MoveMethod.Selected, progress, out nodesToMove, out verticesToMove);
            double newX = x, newY = y, newZ = z;
            // For MoveOrigin, the first selected node is moved to the origin. A node at (3, 4, 5)
            // gives an offset of (-3, -4, -5) for every point moved.
            if (method == StructureObject.MoveMethod.MoveOrigin)
            {
                // The first selected node in collection order is the one moved to the origin.
                Node started = mNodes.FirstOrDefault(n => n.IsSelected);
                if (started == null)
                {
                    change.ErrorMsg = "No node is selected";
                    return;
                }
                newX = -started.X; newY = -started.Y; newZ = -started.Z;
            }
            else if (method == StructureObject.MoveMethod.EntireModelToGeometricCenter)
            {
                // Moves the geometric centroid to the origin: a centroid at (10, 0, 2) gives an
                // offset of (-10, 0, -2).
                newX = -GeometricCentroid.X; newY = -GeometricCentroid.Y; newZ = -GeometricCentroid.Z;
            }
            else if (method == StructureObject.MoveMethod.EntireModelOriginAtMinCoordinate)
            {
                // Shifts the model so its minimum coordinates land on the origin, which leaves no
                // coordinate negative.
                newX = -MinimumCoordinates.X; newY = -MinimumCoordinates.Y; newZ = -MinimumCoordinates.Z;
            }
            foreach (Node node in nodesToMove)
            {
                progress.ThrowIfCanceled();
                // The ID check is suppressed only while the coordinates change.
                node.PrivateProjectSuppressIDCheck(true);
                node.X += newX; node.Y += newY; node.Z += newZ;
                node.PrivateProjectSuppressIDCheck(false);
                change.Modify(node);
            }
            foreach (Vertex v in verticesToMove)
            {
                progress.ThrowIfCanceled();
                v.PrivateProjectSuppressIDCheck(true);
                v.X += newX; v.Y += newY; v.Z += newZ;
                v.PrivateProjectSuppressIDCheck(false);
                change.Modify(v);
            }
            // All foundations move unless only the selection is being moved, in which case just
            // the selected foundations move.
            IEnumerable<Foundation> moveFoundations = Foundations.ToList();
            if (method == StructureObject.MoveMethod.Selected)
                moveFoundations = Foundations.Where(f => f.IsSelected);
            foreach (Foundation f in moveFoundations)
            {
                progress.ThrowIfCanceled();
                f.Move(newX, newY, newZ);
                change.Modify(f);
            }
            change.ErrorMsg = ValidateMove(progress);
        }

        /// <summary>
        /// Rotates the points about an axis through aboutPoint. The angle is taken in radians and
        /// converted to degrees for AxisAngleRotation3D. For example, π/2 about the z axis through
        /// the origin takes (1, 0, 0) to (0, 1, 0). Foundations are not rotated.
        /// </summary>
        public void RotateModel(IPoint3D aboutPoint, Vector3D aboutAxis, double angle, bool onlySelection, CancelTaskProgress progress, Change change)
        {
            var moveToPointStart = new System.Windows.Media.Media3D.TranslateTransform3D(aboutPoint.X, aboutPoint.Y, aboutPoint.Z);
            var moveToPointEnd = new System.Windows.Media.Media3D.TranslateTransform3D(-1.0 * aboutPoint.X, -1.0 * aboutPoint.Y, -1.0 * aboutPoint.Z);

            aboutAxis.Normalize();
            var rotation = new System.Windows.Media.Media3D.AxisAngleRotation3D(new System.Windows.Media.Media3D.Vector3D(aboutAxis.X, aboutAxis.Y, aboutAxis.Z), angle * 180.0 / Math.PI);

            System.Windows.Media.Media3D.Transform3DGroup trans = new System.Windows.Media.Media3D.Transform3DGroup();
            // The group applies its children in order: shift aboutPoint to the origin, rotate,
            // then shift back. Any other order would rotate about the origin.
            trans.Children.Add(moveToPointEnd);
            trans.Children.Add(new System.Windows.Media.Media3D.RotateTransform3D(rotation));
            trans.Children.Add(moveToPointStart);

            List<Node> nodesToMove; List<Vertex> verticesToMove;
            GetMoveablePoints(onlySelection, progress, out nodesToMove, out verticesToMove);

            foreach (Node node in nodesToMove)
            {
                progress.ThrowIfCanceled();
                var point = new System.Windows.Media.Media3D.Point3D(node.X, node.Y, node.Z);
                point = trans.Transform(point);
                node.PrivateProjectSuppressIDCheck(true);
                node.X = point.X;
                node.Y = point.Y;
                node.Z = point.Z;
                node.PrivateProjectSuppressIDCheck(false);
                change.Modify(node);
            }
            foreach (Vertex v in verticesToMove)
            {
                progress.ThrowIfCanceled();
                var point = new System.Windows.Media.Media3D.Point3D(v.X, v.Y, v.Z);
                point = trans.Transform(point);
                v.PrivateProjectSuppressIDCheck(true);
                v.X = point.X;
                v.Y = point.Y;
                v.Z = point.Z;
                v.PrivateProjectSuppressIDCheck(false);
                change.Modify(v);
            }
            change.ErrorMsg = ValidateMove(progress);
        }

        /// <summary>
        /// Checks nodes, members and plates in that order and returns the first error. If all pass,
        /// the area model's own validation decides the result.
        /// </summary>
        private string ValidateMove(CancelTaskProgress progress)
        {
            List<IModelCollection> validations = new List<IModelCollection> { mNodes, mMembers, mPlates };
            foreach (IModelCollection coll in validations)
            {
                progress.ThrowIfCanceled();
                string err = coll.IsValid();
                if (err != null)
                    return err;
            }
            return mAreaModel.ValidateAll(progress);
        }
    }
}
