/*
 * Holds the nested collection types the Model keeps, and AreaModel, which owns the slab areas
 * together with the vertices they are built from. Every area add, modify or move in AreaModel
 * first maps its points to vertices through FindOrCreateVertex, so points within the nodal
 * tolerance share one Vertex. It then validates the area, records it in the Change, and rebuilds
 * the single ModelBoundary it keeps. Failures are reported through change.ErrorMsg rather than by
 * exceptions, and most methods return as soon as it is set. The collection types differ mainly in
 * their name prefix and in the rule their Validate override applies to a pair of objects: vertices
 * and nodes reject locations within the nodal tolerance of each other, members reject shared ends
 * or overlap, and areas and plates accept every pair. AreaModel writes and reads its material,
 * vertices and areas in that fixed order, between two copies of the file version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.TwoD;
using ReadWrite = IXRARIX.Core.Interfaces.ReadFile;

namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    partial class Model
    {
        /// <summary>
        /// Collection of slab areas whose pairwise rule never rejects anything, so overlapping
        /// areas can coexist here; overlaps are reported later through the boundary's overlap
        /// checks in Problems and Warnings.
        /// </summary>
        private class AreaCollection : ModelCollection<Area>
        {
            public AreaCollection()
                : base("Area")
            {
            }

            /// <summary>
            /// A null result means "no conflict" for this pair, and this override returns null for
            /// every pair.
            /// </summary>
            protected override string Validate(Area iObject, Area jObject)
            {
                return null;
            }

            /// <summary>
            /// The prefix is read from the shared slab-name preference each time it is needed, so
            /// changing the preference affects the next generated name without rebuilding the
            /// collection.
            /// </summary>
            protected override string DefaultPrefix { get { return DefaultAreaNamePrefix.Text; } }
        }

        /// <summary>
        /// Owns the areas, the vertices they reference, the single concrete material and the
        /// overall boundary derived from all three. Each geometry-changing path ends with
        /// ResetBoundary, so OverallBoundary reflects the current areas once an edit succeeds.
        /// </summary>
        private class AreaModel
        {
            private readonly VertexCollection mVertices;
            private readonly AreaCollection mAreas;

            /// <summary>
            /// Only the area and vertex collections; Model appends these to its own list, so
            /// validation, selection and lookup by type also cover them.
            /// </summary>
            private readonly IEnumerable<IModelCollection> mAllCollections;
            private readonly IModelCriteria mCriteria;

            /// <summary>
            /// One material shared by every area; ResetBoundary passes it to the boundary, and
            /// ChangeMaterial is the only method that replaces it after construction.
            /// </summary>
            private Concrete mConcrete;

            /// <summary>
            /// Created once and updated in place by ResetBoundary, so references handed out through
            /// OverallBoundary stay current and change.Modify can report the same object each time.
            /// </summary>
            private readonly ModelBoundary mOverallBoundary;

            public AreaModel(IModelCriteria criteria)
            {
                // The vertex collection needs the criteria for its tolerance-based uniqueness
                // check; the area collection does not.
                mAreas = new AreaCollection();
                mVertices = new VertexCollection(criteria);
                mCriteria = criteria;

                mAllCollections = new List<IModelCollection>() {mAreas, mVertices};

                // Looks the material up by a fixed database path; if the lookup returns nothing or
                // something that is not Concrete, the as-cast yields null and Concrete.Default is
                // used.
                mConcrete = (MaterialDatabase.DB.MaterialFromPath("IXRARIX\\Concrete\\Concrete (F'c = 4 ksi)")
                    as Concrete) ?? Concrete.Default;

                mOverallBoundary = new ModelBoundary();
            }

            public IReadOnlyList<Area> Areas { get { return mAreas; } }

            /// <summary>
            /// Snaps the center and each outline point to an existing vertex within the nodal
            /// tolerance, or creates a new one, before the Area is built, so adjacent areas end up
            /// sharing vertices.
            /// </summary>
            public void AddArea(IPoint3D center, IEnumerable<IPoint3D> areaPoints, Area.AreaType type, double meshThickness, Change change)
            {
                var newCenter = FindOrCreateVertex(center, change);
                var newVert = FindOrCreateVertices(areaPoints, change);
                var newArea = new Area(mAreas.NextName(), newCenter, type, newVert);
                // The requested thickness is applied only when it reaches the reinforcement's
                // minimum slab thickness; a smaller value is ignored and the area keeps the
                // thickness the Area constructor gave it.
                if (meshThickness >= newArea.SlabReinforcement.MinimumSlabThickness)
                    newArea.Mesh.Thickness = meshThickness;
                InternalAddArea(newArea, change);
            }

            /// <summary>
            /// Builds the area from the given points while copying every other property from the
            /// template; used by copy, mirror, spin and DXF import.
            /// </summary>
            public void AddArea(IEnumerable<IPoint3D> areaPoints, Area template, Change change)
            {
                var vertices = FindOrCreateVertices(areaPoints, change);
                var newArea = new Area(mAreas.NextName(), vertices, template);
                InternalAddArea(newArea, change);
            }

            /// <summary>
            /// Returns the new Area even when validation failed; in that case it was not added to
            /// the collection, and callers must check change.ErrorMsg to tell which happened.
            /// </summary>
            public Area AddArea(IEnumerable<IPoint3D> areaPoints, Change change)
            {
                var vertices = FindOrCreateVertices(areaPoints, change);
                var newArea = new Area(mAreas.NextName(), vertices, null);
                InternalAddArea(newArea, change);
                return newArea;
            }

            /// <summary>
            /// Checks the area on its own, then against the collection, decides the hole flag and
            /// only then adds it. The boundary is rebuilt and reported once, only after a
            /// successful add.
            /// </summary>
            private void InternalAddArea(Area area, Change change)
            {
                change.ErrorMsg = area.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mAreas.Validate(area);
                    if (change.ErrorMsg == null)
                    {
                        // c counts the new area's corner points that no existing area hits. With
                        // an empty collection every corner is counted, so c is zero only when
                        // existing areas cover all corners (or the area has none).
                        int c = 0;
                        foreach (var pt in area.OutsideBoundary.CornerPoints)
                        {
                            int n = 0;
                            foreach (Area t in mAreas)
                            {
                                if (t.HitTest(pt) != ETAreaHit.NO_HIT)
                                {
                                    n++;
                                }
                            }
                            if (n == 0)
                            {
                                c++;
                            }
                        }

                        // When every corner lies in or on some existing area, the new area takes
                        // IsHole from the last area in the collection. When at least one corner is
                        // outside all areas, IsHole is left as the Area already had it.
                        if (c == 0)
                        {
                            bool t = true;
                            if (mAreas.Count() > 0)
                            {
                                t = mAreas.Last().IsHole;
                            }
                            area.IsHole = t;
                        }

                        mAreas.Add(area);
                        change.Add(area);
                    }
                }
                // Rebuilding the boundary and reporting it as modified happens only on success, so
                // a failed add leaves both the boundary and the Change's modified list untouched.
                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                    change.Modify(mOverallBoundary);
                }
            }

            /// <summary>
            /// For area types whose outline comes from control points, the template's control
            /// points are turned into shared vertices before the collection applies the template.
            /// The flag passed to ModifyOutsideBoundary is true when the area type changes.
            /// </summary>
            public void ModifyArea(Area original, Area template, Change change)
            {
                if (template.NotUserVertexPolygon)
                {
                    var points = template.GetControlPoints();
                    var vertices = FindOrCreateVertices(points, change);
                    template.ModifyOutsideBoundary(vertices, original.Type != template.Type);
                }
                mAreas.Modify(original, template, change);
                // Runs after the modify so that vertices no longer referenced by any area, for
                // example the corners of a replaced outline, are queued for removal.
                CleanUpVertices(change);
                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                    change.Modify(mOverallBoundary);
                }
            }

            /// <summary>
            /// Batch form of ModifyArea: each template's vertices are resolved first, then the
            /// whole set is applied in one Modify call, followed by a single cleanup and boundary
            /// rebuild.
            /// </summary>
            public void ModifyAreas(ModificationSet<Area> areas, Change change)
            {
                foreach (var areaMod in areas)
                {
                    if (areaMod.Template.NotUserVertexPolygon)
                    {
                        var points = areaMod.Template.GetControlPoints();
                        var vertices = FindOrCreateVertices(points, change);
                        areaMod.Template.ModifyOutsideBoundary(vertices, areaMod.Original.Type != areaMod.Template.Type);
                    }
                }
                mAreas.Modify(areas, change);
                CleanUpVertices(change);
                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                    change.Modify(mOverallBoundary);
                }
            }

            /// <summary>
            /// Applies the set with no vertex snapping, cleanup or boundary rebuild, so any outline
            /// change passed through here would not reach the overall boundary.
            /// </summary>
            public void ModifyAreaReinforcement(ModificationSet<Area> areas, Change change)
            {
                mAreas.Modify(areas, change);
            }

            /// <summary>
            /// Hands the vertices and areas to Merger with two callbacks. The first lets it reuse
            /// or create vertices within the nodal tolerance. The second adds each resulting hole
            /// outline as a new area, and the lambda passed to Map sets IsHole on it.
            /// </summary>
            public void MergeAreas(Change change)
            {
                Merger.Merge(mVertices, mAreas, mCriteria.NodalTolerance,
                            (loc, c) => this.FindOrCreateVertex(loc, c as Change),
                            (hole, c) => this.AddArea(hole.CornerPoints, c as Change).Map(a => a.IsHole = true),
                            change);
            }

            public IReadOnlyList<Vertex> Vertices { get { return mVertices; } }

            /// <summary>
            /// Wraps the point in a one-element array so single and batch adds share one path.
            /// </summary>
            public void AddVertex(double x, double y, double z, Change change)
            {
                IPoint3D pt = new Point3D(x, y, z);
                AddVertices(new[] { pt }, change);
            }

            /// <summary>
            /// Adds each location as a new vertex, without a find-first step, and stops at the
            /// first failure; vertices added before it stay in the collection and in the Change.
            /// </summary>
            public void AddVertices(IEnumerable<IPoint3D> locations, Change change)
            {
                foreach (var pt in locations)
                {
                    Vertex vertex;
                    Vertex conflicting;
                    InternalAddVertex(pt, change, out vertex, out conflicting);
                    if (change.ErrorMsg != null) return;
                }
            }

            /// <summary>
            /// Translates a parametric area by moving its control points and center in X and Y; Z
            /// of every moved point is forced to 0. For example, control point (2,3,1) moved by
            /// (5,0,7) becomes (7,3,0).
            /// </summary>
            public void MoveArea(Area original, IPoint3D moveAmount, Change change)
            {
                // Customized vertex-list areas have no parametric center to move. They are
                // rejected here with an error, after the debug assertion has flagged the call.
                Debugging.AssertCondition(original.Type != Area.AreaType.CustomizedVertexList, "Can modify customized area center");
                if (original.Type == Area.AreaType.CustomizedVertexList)
                {
                    change.ErrorMsg = "Tried to modify a customized area's center";
                    return;
                }

                // A zero move is rejected, so a no-op never records a change or rebuilds the
                // boundary.
                if (new Point3D(0, 0, 0).DistanceSquaredTo(moveAmount).IsZero())
                {
                    change.ErrorMsg = "Move amount is zero";
                    return;
                }

                var origPts = original.GetControlPoints();
                var newControlPts = new List<Point3D>();
                foreach (var p in origPts)
                {
                    newControlPts.Add(new Point3D(p.X + moveAmount.X, p.Y + moveAmount.Y, 0));
                }
                // The moved points go through the same find-or-create path as new areas, so a move
                // that lands on an existing vertex attaches to it.
                var newVerts = FindOrCreateVertices(newControlPts, change);

                if (change.ErrorMsg != null)
                {
                    return;
                }

                var newCenter = new Point3D(original.Center.X + moveAmount.X, original.Center.Y + moveAmount.Y, 0);
                var newCtrPt = FindOrCreateVertex(newCenter, change);
                if (change.ErrorMsg != null)
                {
                    return;
                }

                // The moved area is built and validated before anything in the collection is
                // touched, so an invalid result leaves the original area unchanged.
                var newArea = new Area(newCtrPt, newVerts, original);
                change.ErrorMsg = newArea.IsValid();
                if (change.ErrorMsg != null)
                {
                    return;
                }

                // The collection applies the template's properties first; the original's center
                // and vertex list are then set directly to the new vertices, and vertices it no
                // longer uses are queued for removal.
                mAreas.Modify(original, newArea, change);
                original.PrivateProjectSetBoundary(newCtrPt, newVerts);
                CleanUpVertices(change);

                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                    change.Modify(mOverallBoundary);
                }
            }

            /// <summary>
            /// Applies vertex edits. A renamed vertex is modified in place. Parametric areas that
            /// use a moved vertex are queued to move by its XY offset. A moved vertex used by a
            /// customized vertex-list area is modified in place. The queued moves then run, every
            /// area's boundary is rebuilt, and the first failure stops the rest.
            /// </summary>
            public void ModifyVertices(ModificationSet<Vertex> verts, Change change)
            {
                Debugging.AssertObject(verts, "verts sent to area manager's ModifyVertices");
                // An empty set returns at once, without cleanup or a boundary rebuild.
                if (verts.Count < 1) return;

                var toMove = new List<Tuple<Area, IPoint3D>>();
                foreach (var mod in verts)
                {
                    var orig = mod.Original;
                    var changed = mod.Template;
                    // Only the XY offset is kept. For example, original (1,1,2) and template
                    // (4,5,9) give diff (3,4,0).
                    IPoint3D diff = new Point3D(changed.X - orig.X, changed.Y - orig.Y, 0);
                    if (!orig.IsSameLocation(changed) || orig.Name != changed.Name)
                    {
                        if (orig.Name != changed.Name)
                        {
                            mVertices.Modify(orig, changed, change);
                            if (change.ErrorMsg != null) return;
                        }

                        // Deferred query: the customized vertex-list areas that use the original
                        // vertex are found when Count is called below, not here.
                        var boundBox = Areas.Where(a => a.Type == Area.AreaType.CustomizedVertexList && a.UsesVertex(orig));
                        foreach (var pa in Areas.Where(a => a.Type != Area.AreaType.CustomizedVertexList && a.UsesVertex(orig)))
                        {
                            // Each parametric area is queued at most once, so when two of its
                            // vertices move it travels by the first vertex's offset only.
                            if (!orig.IsSameLocation(changed) && !toMove.Any(tup => tup.Item1 == pa))
                            {
                                toMove.Add(new Tuple<Area, IPoint3D>(pa, diff));
                            }
                        }

                        // Customized areas reference the vertex object directly, so modifying the
                        // vertex in place reshapes them, where parametric areas are moved as a
                        // whole instead.
                        if (boundBox.Count() > 0)
                        {
                            mVertices.Modify(orig, changed, change);
                            if (change.ErrorMsg != null) return;
                        }
                    }
                }
                if (toMove.Count() > 0)
                {
                    foreach (var mod in toMove)
                    {
                        // Each queued move goes through MoveArea, which snaps control points to
                        // vertices, validates the moved area and cleans up vertices.
                        MoveArea(mod.Item1, mod.Item2, change);
                        if (change.ErrorMsg != null) return;
                    }
                }

                // SetupBoundary re-derives each area's outline from its current vertices; the
                // first area that reports false aborts the edit with an error.
                foreach (var area in Areas)
                {
                    if (!area.SetupBoundary())
                    {
                        change.ErrorMsg = "Modifying vertices created an invalid boundary";
                        return;
                    }
                }

                CleanUpVertices(change);
                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                    change.Modify(mOverallBoundary);
                }
            }

            /// <summary>
            /// Creates a vertex with the next generated name and adds it when it passes its own
            /// check and the collection's uniqueness check. conflictingVert is set to null on every
            /// path. The boundary is rebuilt but not reported in the Change.
            /// </summary>
            private void InternalAddVertex(IPoint3D pt, Change change, out Vertex newVert, out Vertex conflictingVert)
            {
                Debugging.AssertCondition(pt != null && !pt.IsUndefined(), "bad pt sent to InternalAddVertex");
                var name = mVertices.NextName();
                newVert = new Vertex(name, pt);
                conflictingVert = null;
                change.ErrorMsg = newVert.IsValid();
                if (change.ErrorMsg == null)
                {
                    change.ErrorMsg = mVertices.Validate(newVert);
                    if (change.ErrorMsg == null)
                    {
                        mVertices.Add(newVert);
                        change.Add(newVert);
                    }
                    else
                    {
                        // newVert is cleared only when the collection check fails; when the
                        // vertex's own IsValid fails, newVert still refers to the vertex that was
                        // not added.
                        newVert = null;
                    }
                }
                if (change.ErrorMsg == null)
                {
                    ResetBoundary();
                }
            }

            //returns the created/found vertices
            private List<Vertex> FindOrCreateVertices(IEnumerable<IPoint3D> pts, Change change)
            {
                // One entry per input point, in input order, so two points within tolerance of
                // each other map to the same Vertex twice; an error does not stop the loop.
                var vs = new List<Vertex>();
                foreach (var pt in pts)
                {
                    var v = FindOrCreateVertex(pt, change);
                    vs.Add(v);
                }
                return vs;
            }

            /// <summary>
            /// Returns the first existing vertex within the nodal tolerance of pt, or adds a new
            /// one. For example, with a tolerance of 0.01 and a vertex at (0,0), the point
            /// (0.005,0) returns that vertex.
            /// </summary>
            public Vertex FindOrCreateVertex(IPoint3D pt, Change change)
            {
                var found = mVertices.FirstAt(pt, mCriteria.NodalTolerance);
                if (found == null)
                {
                    Vertex conflicting;
                    InternalAddVertex(pt, change, out found, out conflicting);
                    Debugging.AssertCondition(change.ErrorMsg == null && found != null && conflicting == null,
                        "failed in FindOrCreateVertex");
                }

                return found;
            }

            /// <summary>
            /// A vertex counts as unused when none of its observers is an Area. Such vertices are
            /// handed to change.Remove; this method itself does not remove them from mVertices.
            /// </summary>
            private void CleanUpVertices(Change change)
            {
                //delete unused verts
                foreach (var v in mVertices)
                {
                    var used = v.GetObservers().Where(obs => obs is Area);
                    if (used.Count() == 0)
                    {
                        change.Remove(v);
                    }
                }
            }

            /// <summary>
            /// The template comes from default preferences when remembering properties is off or no
            /// area exists, and otherwise copies the last area added. Either way it gets the next
            /// name and a placeholder triangle boundary built from standalone vertices that are not
            /// in the collection.
            /// </summary>
            public Area NextAreaTemplate
            {
                get
                {
                    //if should not persist based on selection, use the preferences
                    //else use properties from last area added (ignore other stuff)
                    Area template;
                    if (!DefaultPersistantProperties.BoolValue)
                    {
                        template = PreferenceArea();
                    }
                    else
                    {
                        var last = mAreas.LastOrDefault();
                        if (last == null)
                        {
                            template = PreferenceArea();
                        }
                        else
                        {
                            template = new Area(last);
                        }
                    }
                    // The name is generated after the template is chosen, so a copied last area
                    // never keeps its own name.
                    template.Name = mAreas.NextName();
                    template.PrivateProjectSetBoundary
                    (
                        new Vertex(0, 0, "center"),
                        new List<Vertex>()
                        {
                            new Vertex(-10, 0, "v1"),
                            new Vertex(10, 0, "v2"),
                            new Vertex(5, 10, "v3")
                        }
                    );

                    return template;
                }
            }

            /// <summary>
            /// The preference-based template is a plain default-constructed Area.
            /// </summary>
            private static Area PreferenceArea()
            {
                return new Area();
            }

            /// <summary>
            /// Recomputes the overall boundary from the element count in the criteria, every area
            /// and the current material; it is called after each geometry change and at the end of
            /// Read.
            /// </summary>
            public void ResetBoundary()
            {
                mOverallBoundary.UpdateBoundary(mCriteria.ElementCount, Areas, Concrete);
            }

            public ModelBoundary OverallBoundary { get { return mOverallBoundary; } }

            public Concrete Concrete { get { return mConcrete; } }

            /// <summary>
            /// An invalid material is rejected and the current one is kept; the boundary is not
            /// rebuilt here.
            /// </summary>
            public string ChangeMaterial(Concrete newMaterial)
            {
                Debugging.AssertObject(newMaterial, "newMaterial sent to ChangeMaterial");
                var error = newMaterial.IsValid();
                if (error == null) mConcrete = newMaterial;

                return error;
            }

            /// <summary>
            /// Checks the area collection, then the vertex collection, and returns the first error
            /// found, or null when both pass.
            /// </summary>
            public string ValidateAll()
            {
                foreach (var coll in mAllCollections)
                {
                    var ret = coll.IsValid();
                    if (ret != null) return ret;
                }
                return null;
            }

            public IEnumerable<IModelCollection> AllCollections { get { return mAllCollections; } }



            /// <summary>
            /// The version is written before and after the payload, and the material, vertices and
            /// areas must stay in the same order Read expects.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(FileVersion);

                MaterialFactory.Write(stream, mConcrete);
                mVertices.Write(stream);
                mAreas.Write(stream);

                stream.Write(FileVersion);
            }

            public void Read(BinaryReader stream, IReadReference project)
            {
                // Returns the version stored at the start of the stream; that value selects the
                // branches below.
                int version = ReadWrite.CheckVersion(stream, "VAModel", FileVersion);

                //introduced new concrete to this timeframe and before but oriented only to PT
                if (version < 20160620) mConcrete = Concrete.Default;
                else mConcrete = (Concrete)IXRARIX.Data.Materials.MaterialFactory.Read(stream);

                // Vertices are read before areas because the areas refer to them by reference
                // through project.
                mVertices.Read(stream, project);

                mAreas.Read(stream, project);
                // Reads the trailing version copy written by Write, so a payload of the wrong
                // length is detected here.
                ReadWrite.DoubleCheckVersion(stream, version);

                //to overall boundary after read
                ResetBoundary();
            }

            /// <summary>
            /// Builds four control points counterclockwise from the lower-left corner at Z = 0. For
            /// example, center (0,0), width 4, height 2 gives (-2,-1), (2,-1), (2,1) and (-2,1).
            /// </summary>
            public void AddRectangleBoundary(IPoint3D center, double width, double height, Change change)
            {
                if (width <= 0)
                {
                    change.ErrorMsg = "Rectangle width is not greater than zero";
                    return;
                }

                if (height <= 0)
                {
                    change.ErrorMsg = "Rectangle height is not greater than zero";
                    return;
                }

                List<Point3D> controlPts = new List<Point3D>();
                controlPts.Add(new Point3D(center.X - width / 2, center.Y - height / 2, 0));
                controlPts.Add(new Point3D(center.X + width / 2, center.Y - height / 2, 0));
                controlPts.Add(new Point3D(center.X + width / 2, center.Y + height / 2, 0));
                controlPts.Add(new Point3D(center.X - width / 2, center.Y + height / 2, 0));

                // Corners are resolved before the center; an error from either step returns before
                // any area is created.
                var vertices = FindOrCreateVertices(controlPts, change);
                if (change.ErrorMsg != null) return;

                var cntCtrlPt = FindOrCreateVertex(center, change);
                if (change.ErrorMsg != null) return;

                var newBoundary = new Area(mAreas.NextName(), cntCtrlPt, Area.AreaType.Rectangle, vertices);
                InternalAddArea(newBoundary, change);
            }

            /// <summary>
            /// Stores four control points at 0, 90, 180 and 270 degrees around the center. For
            /// example, center (1,1) and radius 2 give about (3,1), (1,3), (-1,1) and (1,-1).
            /// </summary>
            public void AddCircleBoundary(IPoint3D center, double radius, Change change)
            {
                if (radius <= 0)
                {
                    change.ErrorMsg = "Circle radius is not greater than zero";
                    return;
                }

                List<Point3D> controlPts = new List<Point3D>();

                double startAngle = 0;
                double deltaAngle = Math.PI / 2;
                for (int i = 0; i < 4; i++)
                {
                    controlPts.Add(new Point3D(center.X + radius * Math.Cos(startAngle), center.Y + radius * Math.Sin(startAngle), 0));
                    startAngle += deltaAngle;
                }

                var vertices = FindOrCreateVertices(controlPts, change);
                if (change.ErrorMsg != null) return;

                var cntCtrlPt = FindOrCreateVertex(center, change);
                if (change.ErrorMsg != null) return;

                var newCircleBoundary = new Area(mAreas.NextName(), cntCtrlPt, Area.AreaType.Circle, vertices);
                InternalAddArea(newCircleBoundary, change);
            }

            /// <summary>
            /// Places sides points evenly on a circle, starting at angle (radians) and stepping by
            /// 2π/sides. For example, 6 sides, angle 0 and radius 1 place points 60 degrees apart
            /// starting at (center.X+1, center.Y).
            /// </summary>
            public void AddEqualSidePolygonBoundary(IPoint3D center, double radius, int sides, double angle, Change change)
            {
                // Two sides pass this check; only counts below 2 are rejected here.
                if (sides < 2)
                {
                    change.ErrorMsg = "Not enough sides for generation";
                    return;
                }

                if (radius <= 0)
                {
                    change.ErrorMsg = "Polygon radius is not greater than zero";
                    return;
                }

                List<Point3D> controlPts = new List<Point3D>();

                double startAngle = angle;
                double deltaAngle = 2 * Math.PI / sides;
                for (int i = 0; i < sides; i++)
                {
                    controlPts.Add(new Point3D(center.X + radius * Math.Cos(startAngle), center.Y + radius * Math.Sin(startAngle), 0));
                    startAngle += deltaAngle;
                }

                var vertices = FindOrCreateVertices(controlPts, change);
                if (change.ErrorMsg != null) return;

                var cntCtrlPt = FindOrCreateVertex(center, change);
                if (change.ErrorMsg != null) return;

                var newPolyBoundary = new Area(mAreas.NextName(), cntCtrlPt, Area.AreaType.EqualSidedPolygon, vertices);
                InternalAddArea(newPolyBoundary, change);
            }
        }

        /// <summary>
        /// Beam collection: two beams conflict when they join the same two nodes in either order or
        /// overlap, and names can be chosen from the beam's orientation.
        /// </summary>
        private class BeamCollection : ModelCollection<Member>
        {
            public BeamCollection()
                : base("Beam")
            {
            }

            protected override string Validate(Member member, Member newMember)
            {
                // Both node orders are compared, so a beam from N2 to N1 duplicates an existing
                // one from N1 to N2.
                if ((member.Node1 == newMember.Node1 && member.Node2 == newMember.Node2) ||
                    (member.Node2 == newMember.Node1 && member.Node1 == newMember.Node2) ||
                    member.IsOverlapping(newMember))
                    return "Members cannot overlap.";
                return null;
            }

            public string NextName(Member member, Cartesian vertDirection)
            {
                // Starts from the collection's current prefix, which stays in use when orientation
                // naming is off or the orientation matches no case. Roof orientations reuse the
                // beam prefixes and both brace kinds use "B".
                string prefix = NamePrefix;
                if (NameBeamsByOrientation.BoolValue)
                {
                    switch (member.GetOrientation(vertDirection))
                    {
                        case Member.Orientation.Column:
                            prefix = "COL"; break;
                        case Member.Orientation.BeamX:
                            prefix = "BX"; break;
                        case Member.Orientation.BeamY:
                            prefix = "BY"; break;
                        case Member.Orientation.BeamZ:
                            prefix = "BZ"; break;
                        case Member.Orientation.RoofX:
                            prefix = "BX"; break;
                        case Member.Orientation.RoofY:
                            prefix = "BY"; break;
                        case Member.Orientation.RoofZ:
                            prefix = "BZ"; break;
                        case Member.Orientation.VBrace:
                            prefix = "B"; break;
                        case Member.Orientation.HBrace:
                            prefix = "B"; break;
                    }
                }
                // The base class turns the chosen prefix into a full name.
                return base.NextName(prefix);
            }

            protected override string DefaultPrefix { get { return DefaultBeamNamePrefix.Text; } }
        }

        /// <summary>
        /// Line-support counterpart of BeamCollection, with its own overlap message and orientation
        /// prefixes.
        /// </summary>
        private class LineSupportCollection : ModelCollection<Member>
        {
            public LineSupportCollection()
                : base("Line Support")
            {
            }

            protected override string Validate(Member member, Member newMember)
            {
                if ((member.Node1 == newMember.Node1 && member.Node2 == newMember.Node2) ||
                    (member.Node2 == newMember.Node1 && member.Node1 == newMember.Node2) ||
                    member.IsOverlapping(newMember))
                    return "Line supports cannot overlap.";
                return null;
            }

            public string NextName(Member member, Cartesian vertDirection)
            {
                string prefix = NamePrefix;
                // Orientations along X, Y or Z (beam or roof) get an axis-specific prefix;
                // columns, braces and any other orientation fall back to "Ls".
                if (NameLineSupportsByOrientation.BoolValue)
                {
                    switch (member.GetOrientation(vertDirection))
                    {
                        case Member.Orientation.BeamX:
                        case Member.Orientation.RoofX:
                            prefix = "LsX"; break;
                        case Member.Orientation.BeamY:
                        case Member.Orientation.RoofY:
                            prefix = "LsY"; break;
                        case Member.Orientation.BeamZ:
                        case Member.Orientation.RoofZ:
                            prefix = "LsZ"; break;
                        case Member.Orientation.Column:
                        case Member.Orientation.VBrace:
                        case Member.Orientation.HBrace:
                        default:
                            prefix = "Ls"; break;
                    }
                }
                return base.NextName(prefix);
            }

            protected override string DefaultPrefix { get { return DefaultLineSupportNamePrefix.Text; } }
        }

        /// <summary>
        /// Common base for the Model's collections: it adds the selectable-children view that
        /// IModelCollection requires to the managing behaviour of ManagingCollection. T must be a
        /// StructureObject with a parameterless constructor.
        /// </summary>
        private abstract class ModelCollection<T> : ManagingCollection<T>, IModelCollection
            where T : StructureObject, new()
        {
            public ModelCollection(string typeName)
                : base(typeName)
            {
            }

            public virtual IEnumerable<StructureObject> SelectableChildren
            {
                // Skip(0) yields every element; a subclass can override this to narrow what is
                // offered for selection.
                get { return this.Skip(0); }
            }
        }

        /// <summary>
        /// What the Model needs from every collection it keeps in mAllCollections: the managing
        /// behaviour plus the objects that can be selected.
        /// </summary>
        private interface IModelCollection : IManagingCollection
        {
            IEnumerable<StructureObject> SelectableChildren { get; }
        }

        /// <summary>
        /// Node collection: rejects a node within the nodal tolerance of another node, and offers
        /// Find using that same tolerance.
        /// </summary>
        private class NodeCollection : ModelCollection<Node>
        {
            //used to check node validity, probably shouldn't be there..
            private IModelCriteria mCriteria;

            public NodeCollection(IModelCriteria criteria)
                : base("Node")
            {
                Debugging.AssertObject(criteria, "criteria sent to NodeCollection");
                mCriteria = criteria;
            }

            protected override string Validate(Node iObject, Node jObject)
            {
                // IsClose uses the same tolerance as Find, so a point that Find misses also passes
                // this uniqueness check.
                if (iObject.IsClose(jObject, mCriteria.NodalTolerance))
                    return "Node locations must be unique.";
                return null;
            }

            protected override string DefaultPrefix { get { return DefaultNodeNamePrefix.Text; } }

            /// <summary>
            /// Returns the first node within the nodal tolerance of pt, or null; FindOrCreateNode
            /// depends on the null.
            /// </summary>
            public Node Find(IPoint3D pt)
            {
                return this.FirstAt(pt, mCriteria.NodalTolerance);
            }
        }

        /// <summary>
        /// Plate collection with no pairwise restriction; plates exposed by the Model come from the
        /// mesh rather than from this type.
        /// </summary>
        private class PlateCollection : ModelCollection<Plate>
        {
            public PlateCollection()
                : base("Plate")
            {
            }

            protected override string Validate(Plate iObject, Plate jObject)
            {
                return null;
            }

            protected override string DefaultPrefix { get { return DefaultPlateNamePrefix.Text; } }
        }

        /// <summary>
        /// Vertex collection: rejects vertices within the nodal tolerance of each other and names
        /// new ones with a fixed "V" prefix instead of a preference.
        /// </summary>
        private class VertexCollection : ModelCollection<Vertex>
        {
            //used to check node validity, probably shouldn't be there..
            private IModelCriteria mCriteria;

            public VertexCollection(IModelCriteria criteria)
                : base("Vertex")
            {
                Debugging.AssertObject(criteria, "criteria sent to VertexCollection");
                mCriteria = criteria;
            }

            protected override string Validate(Vertex iVert, Vertex jVert)
            {
                // Matches the tolerance FindOrCreateVertex searches with, so a vertex the search
                // did not find can still be added.
                if (iVert.IsClose(jVert, mCriteria.NodalTolerance))
                    return "Vertex locations must be unique.";
                return null;
            }

            protected override string DefaultPrefix { get { return "V"; } }
        }

        //from when member weren't structure objects
        private class DummyMemberSection : StructureObject
        {
            /// <summary>
            /// Exists only so Model.Read can consume section records in older files. Read takes a
            /// version marker, the base data with no reference table, a section through
            /// ISectionFactory and the trailing marker, and keeps none of it.
            /// </summary>
            public DummyMemberSection()
                : base("section")
            {
            }

            public override string IsValid()
            {
                // Every instance is valid, since its data is never used.
                return null;
            }

            public override void Read(BinaryReader stream, IReadReference project)
            {
                // The version check has to match the marker written with the section record; the
                // stream is left positioned after the trailing marker.
                int version = ReadWrite.CheckVersion(stream, "MemberSection", 20140923);
                base.Read(stream, null);
                ISectionFactory.Read(stream);
                ReadWrite.DoubleCheckVersion(stream, version);
            }
        }
    }
}
