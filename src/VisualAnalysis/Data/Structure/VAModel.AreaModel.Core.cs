#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;


#endregion

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public partial class VAModel : IReadonlyModel
    {
        private partial class AreaModel
        {
            #region Variables

            private readonly VertexCollection mVertices;
            private readonly AreaCollection mAreas;
            private readonly AreaSideCollection mSides;
            private readonly IEnumerable<IModelCollection> mAllCollections;
            private bool mAutoGenerateAreaSides;
            private readonly IModelCriteria mCriteria;
            private AreaEmbedType mLastEmbedType;
            #endregion

            /// <summary>
            /// This counts each element individually as an IObject when 
            /// it comes to our model, but Legacy files prior to V6 are 
            /// only supposed to include the AreaSides as elements to count,
            /// (sometimes negative for nonflags).  FXP files at V6 and above
            /// now include all elements in the model.
            /// </summary>
            public int LegacyElementCount;

            #region Constructor

            public AreaModel(IModelCriteria criteria)
            {
                mAreas = new AreaCollection();
                mVertices = new VertexCollection(criteria);
                mSides = new AreaSideCollection(criteria);
                // Removing a side can leave an area edge uncovered; this handler regenerates it
                // while automatic side generation is on.
                mSides.ChangeEvent += CheckForMissingSides;
                mAutoGenerateAreaSides = DefaultGenerateAreaSides.BoolValue;
                mCriteria = criteria;
                mLastEmbedType = AreaEmbedType.Mesh;
                // ValidateAll checks these in this order and stops at the first message, so area
                // errors are reported before vertex and side errors.
                mAllCollections = new List<IModelCollection>
                {
                    mAreas,
                    mVertices,
                    mSides,
                };
            }

            #endregion

            #region Areas

            public IReadOnlyList<Area> Areas => mAreas;
            /// <summary>
            /// Materialised to a list so callers can enumerate it more than once without re-walking
            /// every area.
            /// </summary>
            public IEnumerable<AreaEmbed> AllEmbeds => mAreas.SelectMany(a => a.SubRegions).ToList();

            public string ValidateAreas()
            {
                // Returns the first overlap message over all area pairs, or null when no pair
                // overlaps.
                return mAreas.SelfCompare(OverlapTest).FirstOrDefault(s => s != null);
            }

            public void AddArea(IEnumerable<IPoint3D> areaPoints, List<Tuple<IEnumerable<IPoint3D>, AreaEmbedType>> embeds, Area template, Change change)
            {
                // Points within the nodal tolerance of an existing vertex reuse it, so adjoining
                // areas share corner vertices and therefore sides.
                var verts = FindOrCreateVertices(areaPoints, change);
                var area = new Area(mAreas.NextName(), verts, template);
                change.ErrorMsg = area.IsValid();
                if (change.ErrorMsg != null)
                    return;
                change.ErrorMsg = mAreas.Validate(area);
                if (change.ErrorMsg != null)
                    return;

                // Sides are linked before the area is added; when generation is off the area is
                // stored with no side elements.
                if (mAutoGenerateAreaSides)
                {
                    var sides = FindOrCreateSides(verts, change);
                    foreach (var side in sides)
                    {
                        //no need to add if missing since this side was just created
                        side.AddIfNew(area);
                    }
                }

                // The area is in the collection before embeds are added, so AddEmbed works on a
                // stored area.
                mAreas.Add(area);
				change.Add(area);
                foreach (var embed in embeds)
                {
                    var poly = new Polygon3D(embed.Item1);
                    AddEmbed(area, poly, embed.Item2, change);
                }
            }

            public void ImportAreas(IDXFImportControl control, IReadOnlyList<Tuple<Polygon3D,string>> shapes, Area template, Change change, CancelTaskProgress progress, string source, List<string> errorMessages)
            {
                var comparer = SpacialComparison.MinimumComparer(Cartesian.Z);
                //Only select finite areas, otherwise everything clips out and overlap detection is wrong.
                var sorted = mAreas.OrderBy(a => a, comparer).ToList();

                var counter = new Counter(progress, "Creating Areas from " + source, shapes.Count);
                foreach (var item in shapes)
                {
                    // Reports progress once per shape; a shape that fails adds a message and the
                    // rest still import.
                    counter.CheckIn();

                    var msg = AddImportedArea(control, item.Item1, sorted, comparer, template, change);

                    if (msg is not null)
                    {
                        errorMessages.Add(msg);
                    }
                }
            }

            private string OverlapTest(Area a, Area b)
            {
                if (!Validate_CheckOverlap(a, b))
                    return null;
                return "Area " + a.Name + " overlaps area " + b.Name;
            }

            public void ModifyArea(Area original, Area template, Change change)
            {
                mAreas.Modify(original, template, change);
            }

            public void ModifyAreas(ModificationSet<Area> areas, Change change)
            {
                // Only a change from meshing off to on is refused without the licence; areas
                // already meshed can still be edited.
                if (TurningOnMeshing(areas) && !MeshingSupported)
                {
                    change.ErrorMsg = "Meshing is not provided at your license level.";
                    return;
                }
                mAreas.Modify(areas, change);
            }

            private static bool MeshingSupported => LicenseeInformation.VAHasAdvanced;

            private static bool TurningOnMeshing(ModificationSet<Area> areas)
            {
                return areas.Any(TurningOnMeshing);
            }

            private static bool TurningOnMeshing(ModificationPair<Area> pair)
            {
                return !pair.Original.AutoMeshPlates && pair.Template.AutoMeshPlates;
            }

            public void ModifyEmbeds(ModificationSet<AreaEmbed> embeds, Change change)
            {
                var allEmbeds = AllEmbeds;
                ManagingCollection.ModifyData(embeds, change, allEmbeds, "ModifyEmbeds", mAreas.IsValid);
                // The type of the first edited embed becomes the default for embeds created later
                // by AddOrModifyArea.
                if (embeds.Count > 0)
                {
                    mLastEmbedType = embeds.First().Template.Type;
                }
                if (change.ErrorMsg == null && mAutoGenerateAreaSides)
                {
                    // Sides are generated for the pre-edit objects, which are the instances kept
                    // in the model.
                    var boundaries = embeds.Select(e => e.Original);
                    GenerateMissingSides(boundaries, change);
                }
            }

            public void ModifyBoundary(Area area, IEnumerable<Vertex> newBoundary, Change change)
            {
                // ID checks are suppressed only while the boundary is replaced, then restored
                // before validating.
                area.PrivateProjectSuppressIDCheck(true);
                area.SetBoundary(newBoundary);
                area.PrivateProjectSuppressIDCheck(false);
                change.ErrorMsg = area.IsValid();
                // Validation runs after the boundary is already changed, so on error the area
                // keeps the new boundary but the change is not recorded.
                if (!change.HasError)
                    change.Modify(area);
            }

            #endregion

            #region Area Sides

            public AreaSideCollection AreaSides => mSides;
            public bool AutoGenerateAreaSides => mAutoGenerateAreaSides;

            public void SetAreaSideGeneration(bool shouldAutoGenerate, Change change)
            {
                if (shouldAutoGenerate != mAutoGenerateAreaSides)
                {
                    mAutoGenerateAreaSides = shouldAutoGenerate;
                    // Switching on fills in sides for every existing area and embed; switching off
                    // removes no sides.
                    if (mAutoGenerateAreaSides)
                    {
                        //at the original user request 
                        GenerateMissingSides(Areas, change);
                        GenerateMissingSides(AllEmbeds, change);
                    }
                }
            }

            public void AddAreaSides(Change change)
            {
                var selected = new List<IVertexBoundary>(mAreas.Where(a => a.IsSelected));

                selected.AddRange(AllEmbeds.Where(e => e.IsSelected));

                // Manual generation is refused while automatic generation is on, and corridors
                // stop the whole request, not just themselves.
                if (mAutoGenerateAreaSides)
                {
                    change.ErrorMsg = "Turn off automatic side generation before generating sides manually.";
                    return;
                }
                if (!selected.Any())
                {
                    change.ErrorMsg = "There are no selected items to add sides to.";
                    return;
                }
                if (selected.Any(b => !b.CanHaveSides))
                {
                    change.ErrorMsg = "Sides cannot be added to corridors.";
                    return;
                }
                // Succeeds if at least one selected item has a gap; items already complete are
                // passed through and only their missing edges get new sides.
                if (!selected.Any(HasMissingSides))
                {
                    change.ErrorMsg = $"The selected {(selected.Count == 1 ? @"item" : @"items")} already {(selected.Count == 1 ? @"has" : @"have")} side elements along every edge.";
                    return;
                }
                GenerateMissingSides(selected, change);
            }

            private string AddImportedArea(IDXFImportControl control, Polygon3D shape, List<Area> sorted, IComparer<IBoundsProvider> comparer, Area template, Change change)
            {
                var verts = FindOrCreateVertices(shape.CornerPoints, change);

                //Its only minimum, bottom, cap if we pick the highest area that contains the vertecies
                //if we change the comparison then the area will be selected differently
                var minimumCap = sorted.LastOrDefault(a => verts.All(v => a.OutsideBoundary.IsPointContained(v, true)));

                var newArea = new Area(mAreas.NextName(), verts, template);
                change.ErrorMsg = newArea.IsValid();
                if (change.ErrorMsg != null)
                {
                    return $"{newArea} rejected, because {change.ErrorMsg}";
                }

                change.ErrorMsg = mAreas.Validate(newArea);
                if (change.ErrorMsg != null)
                {
                    return $"{newArea} rejected, because {change.ErrorMsg}";
                }

                // The shape is added as new when nothing contains it.
                if (minimumCap != null)
                {
                    return $"{newArea} rejected, because another area {minimumCap} shares the same space.";
                }

                var sides = FindOrCreateSides(verts, change);
                foreach (var side in sides)
                {
                    //no need to add if missing since this side was just created
                    side.AddIfNew(newArea);
                }

                mAreas.Add(newArea);
                change.Add(newArea);

                // Null means the shape was imported; any text is a rejection message for
                // the caller to collect.
                return null;
            }
            private void GenerateMissingSides(IEnumerable<IVertexBoundary> boundaries, Change change)
            {
                foreach (var b in boundaries)
                {    
                    if (b.CanHaveSides)
                    {
                        var sides = FindOrCreateSides(b, change);
                        foreach (var side in sides)
                        {
                            side.AddIfNew(b);
                        }
                    }
                }
            }

            private void CheckForMissingSides(object x, DataChangeEventArgs y)
            {
                // Only removals trigger regeneration; adds and edits to sides pass through.
                // Regeneration happens only while automatic generation is on.
                if (((DataCollection<AreaSide>)x).LastWasRemove && mAutoGenerateAreaSides)
                {
                    // A separate change collects the regenerated sides so each one can be reported
                    // as a cascading effect of the removal that caused it.
                    var change = new Change(ChangeType.Data);
                    CascadeGenerateMissingSides(change);
                    foreach (var item in change.Added)
                    {
                        var cascade = item.NotifyModify();
                        y.CascadingEffects.Add(cascade);
                    }
                }
            }

            private void CascadeGenerateMissingSides(Change change)
            {
                foreach (var area in mAreas)
                {
                    // Areas with a negative ID are skipped, and negative-ID vertices are filtered
                    // out of boundaries, so items not yet fully placed in the model get no sides.
                    if (area.ID >= 0)
                    {
                        var boundary = area.Vertices.Where(x => x.ID >= 0).ToList();
                        var sides = FindOrCreateSides(boundary, change);
                        foreach (var side in sides)
                        {
                            side.AddIfNew(area);
                        }
                        foreach (var embed in area.SubRegions)
                        {
                            // Embeds that cannot have sides, such as corridors, are skipped,
                            // matching GenerateMissingSides.
                            if (embed.CanHaveSides)
                            {
                                boundary = embed.Vertices.Where(x => x.ID >= 0).ToList();
                                sides = FindOrCreateSides(boundary, change);
                                foreach (var side in sides)
                                {
                                    side.AddIfNew(embed);
                                }
                            }
                        }
                    }
                }
            }

            private bool HasMissingSides(IEnumerable<Vertex> boundary)
            {
                // FindSide returns null for an edge with no side element, so any null means at
                // least one edge lacks a side.
                var edges = EnumerateEdges(boundary, FindSide);
                return edges.Any(s => s == null);
            }

            private List<AreaSide> FindOrCreateSides(IEnumerable<Vertex> boundary, Change change)
            {
                // Every edge returns a side, found or newly created, so the result always has one
                // entry per boundary edge in boundary order.
                return EnumerateEdges(boundary, (v1, v2) => FindOrCreateSide(v1, v2, change)).ToList();
            }

            private IEnumerable<AreaSide> FindSides(IEnumerable<Vertex> verts)
            {
                var edges = EnumerateEdges(verts, FindSide);
                // Unlike FindOrCreateSides this never creates sides; edges without a side are
                // dropped, so the result can be shorter than the boundary.
                return edges.Where(s => s != null).ToList();
            }

            private IEnumerable<T> EnumerateEdges<T, TPoint>(IEnumerable<TPoint> boundary, Func<TPoint, TPoint, T> func)
            {
                //Areas are perimeters, that are actually still open loops (the final vertex does not repeat itself)
                //So the first vertex and the last vertex is a trick to compare them like they are two separate vertecies
                //as if there is a loop, without changing the raw vertecies in the collection.

                //The list is [0,..., n]; pair up (0,1), (1,2), ..., (n, 0)
                var rotated = boundary.Skip(1).Concat(boundary.Take(1));
                // The list is [0..n]; pairing (0,1),(1,2)...,(n,0) closes the loop without storing
                // the first vertex twice. A boundary of 4 vertices yields 4 edges; a single vertex
                // pairs with itself, and an empty boundary yields no edges.
                return boundary.Zip(rotated, (p1, p2) => func(p1, p2));
            }

            private AreaSide FindOrCreateSide(Vertex v1, Vertex v2, Change change)
            {
                var side = FindSide(v1, v2);
                if (side == null)
                {
                    // A new side is added to the collection and recorded both as a collection
                    // change and as an added element so undo and notification see it.
                    side = new AreaSide(mSides.NextName(), v1, v2);
                    mSides.Add(side);
                    change.Modify(mSides);
                    change.Add(side);
                }
                else
                {
                    change.Modify(side);
                }
                return side;
            }

            public AreaSide FindSide(Vertex v1, Vertex v2)
            {
                // Takes the first side that shares the edge; a side is matched whatever order v1
                // and v2 are given in, so duplicates are not created here.
                return mSides.FirstOrDefault(s => (s.V1 == v1 && s.V2 == v2) || (s.V1 == v2 && s.V2 == v1));
            }

            public void ModifySides(ModificationSet<AreaSide> sides, Change change)
            {
                mSides.Modify(sides, change);
            }

            public void ModifySides(AreaSide original, AreaSide template, Change change)
            {
                mSides.Modify(original, template, change);
            }

            #endregion

            #region Vertex

            public IReadOnlyList<Vertex> Vertices => mVertices;

            public int AreasAt(Vertex v, bool countSubRegions)
            {
                // A vertex used by several areas is counted once per area; with sub-regions each
                // area with a matching embed adds one more.
                int num = mAreas.Count(a => a.Vertices.Contains(v));
                if (countSubRegions)
                    num += mAreas.Count(a => a.SubRegions.Any(b => b.Vertices.Contains(v)));
                return num;
            }

            public void AddVertex(string name, double x, double y, double z, Change change)
            {
                var pt = new Point3D(x, y, z);

                // The new vertex is not checked against existing ones here, only through the
                // collection's Validate.
                InternalAddVertex(pt, change, out Vertex newVert, out _);

                if (change.ErrorMsg != null)
                {
                    return;
                }

                if (name != null)
                {
                    // A name is applied as a separate modification after the add, so both steps
                    // appear in the change.
                    var clone = new Vertex(newVert) { Name = name };
                    ModifyVertex(newVert, clone, change);
                }
            }

            public void AddVertices(IEnumerable<IPoint3D> locations, Change change)
            {
                foreach (var location in locations)
                {
                    InternalAddVertex(location, change, out Vertex newVert, out _);
                    if (change.ErrorMsg != null)
                    {
                        return;
                    }
                }
            }

            public void ModifyVertex(Vertex original, Vertex template, Change change)
            {
                mVertices.Modify(original, template, change);
            }

            public void ModifyVertices(ModificationSet<Vertex> verts, Change change)
            {
                mVertices.Modify(verts, change);
            }

            public void InsertVertex(Change change)
            {
                var selected = Vertices.Where(v => v.IsSelected).ToArray();
                // Exactly two selected vertices are required; the midpoint is reused if a vertex
                // already lies within tolerance.
                if (selected.Length != 2)
                {
                    change.ErrorMsg = "Must have two verticies selected to insert a vertex.";
                    return;
                }
                var v1 = selected[0];
                var v2 = selected[1];

                var line = new Line3D(v1, v2);
                var segmentMidpoint = line.MidPoint();
                var vertex = FindOrCreateVertex(segmentMidpoint, change);
                if (change.HasError)
                    return;

                // The vertex is offered to areas first and to embeds only if that succeeded.
                mAreas.InsertVertex(vertex, change);
                if (change.HasError)
                    return;

                AllEmbeds.InsertVertex(vertex, change);
            }

            private void InternalAddVertex(IPoint3D pt, Change change, out Vertex newVert, out Vertex conflictingVert)
            {
                Debugging.AssertCondition(pt != null && !pt.IsUndefined(), "bad pt sent to InternalAddVertex");

                var theName = mVertices.NextName();
                var result = new Vertex(theName, pt);
                newVert = result;
                conflictingVert = null;
                change.ErrorMsg = result.IsValid();
                if (change.ErrorMsg != null)
                {
                    return;
                }

                change.ErrorMsg = mVertices.Validate(result);
                if (change.ErrorMsg == null)
                {
                    mVertices.Add(result);
                    change.Add(result);
                }
                else
                {
                    // On a failed validation newVert is null and the message stays in
                    // change.ErrorMsg.
                    newVert = null;
                }
            }

            private List<Vertex> FindOrCreateVertices(IEnumerable<IPoint3D> pts, Change change)
            {
                var result = new List<Vertex>();
                foreach (var pt in pts)
                {
                    Vertex v = FindOrCreateVertex(pt, change);
                    result.Add(v);
                }
                return result;
            }

            public Vertex FindOrCreateVertex(IPoint3D pt, Vertex template, Change change, out bool isNew)
            {
                // Matching uses the nodal tolerance, so a point close to an existing vertex
                // returns that vertex with isNew false.
                Vertex vert = mVertices.FirstAt(pt, mCriteria.NodalTolerance);
                isNew = false;
                if (vert == null)
                {
                    AddVertex(null, pt.X, pt.Y, pt.Z, change);
                    if (change.ErrorMsg == null)
                    {
                        // Relies on AddVertex appending the new vertex at the end of the
                        // collection.
                        vert = mVertices.Last();
                        isNew = true;
                    }
                }
                return vert;
            }

            /// <summary>
            /// Will not return null unless there's an internal failure
            /// </summary>
            private Vertex FindOrCreateVertex(IPoint3D pt, Change change)
            {
                Vertex vert = mVertices.FirstAt(pt, mCriteria.NodalTolerance);
                if (vert == null)
                {
                    InternalAddVertex(pt, change, out vert, out var conflictingVert);
                    Debugging.AssertCondition(change.ErrorMsg == null && vert != null && conflictingVert == null, "failed in FindOrCreateVertex");
                }
                return vert;
            }

            #endregion

            #region Validation

            public string ValidateAll(CancelTaskProgress progress)
            {
                foreach (var collection in mAllCollections)
                {
                    // Cancellation is checked between collections, not inside one.
                    progress.ThrowIfCanceled();
                    var msg = collection.IsValid();
                    if (msg != null)
                        return msg;
                }
                return null;
            }

            public IEnumerable<IModelCollection> AllCollections => mAllCollections;

            #endregion

            #region Read/Write Binary

            //WARNING: this write model is wrong because it writes all vertexes,
            //then all areas, and then all sides
            //SoundReport writes vertexes, areas (including firstVert), then sides,
            //then Areas.secondVert.
            //this is only used for development checking
            public void Write(BinaryWriter stream)
            {
                // The same marker is written at both ends so Read can confirm the whole block was
                // consumed.
                stream.Write(20140930);
                mVertices.Write(stream);
                mAreas.Write(stream);
                mSides.Write(stream);
                stream.Write(mAutoGenerateAreaSides);
                stream.Write(20140930);
            }


            public void Read(BinaryReader stream, IReadReference project)
            {
                //WARNING: this read model is wrong because it wants to read all vertexes,
                //then all areas, and then all sides
                //SoundReport writes vertexes, areas (including firstVert), then sides,
                //then Areas.secondVert.
                int ver = ReadFile.CheckVersion(stream, "VAModel", 20140930);
                mVertices.Read(stream, project);
                mAreas.Read(stream, project);
                mSides.Read(stream, project);
                mAutoGenerateAreaSides = stream.ReadBoolean();
                ReadFile.DoubleCheckVersion(stream, ver);
            }


            #endregion

            #region Read XML

            public void Read(XElement xModel, IReadReference readProject, Change change)
            {
                // Reset so a count from an earlier read never carries over when the file lacks
                // one.
                LegacyElementCount = 0;
                //always read the vertices
                foreach (var xVert in xModel.Descendants("Vertex"))
                {
                    var newVert = new Vertex();
                    newVert.Read(xVert, readProject);
                    //this is neccesary to prevent two complex polgons sharing an edge exactly
                    //from coming out with 4 vertecies at the same location;
                    if (mVertices.NoneAt(newVert, mCriteria.NodalTolerance))
                    {
                        mVertices.Add(newVert);
                        readProject.SetObject(newVert);
                    }
                }

                //for legacy runs we need to read the sides BEFORE reading the loops.
				//Then if there's more than one area.  This is because we will count
                //element different if there is more than one area, so we need to read
                //the legacy count
                var xArea = xModel.Element("AreaInformation");
                if (xArea != null)
                {
                    // Sides are read before areas so area edges can find them and reuse them
                    // rather than create duplicates.
                    LegacyElementCount = XML.ParseInt(xArea, "ElementCount");
                    foreach (var xSide in xArea.Descendants("AreaSide"))
                    {
                        var newSide = new AreaSide();
                        newSide.Read(xSide, readProject, mVertices);
                        if (FindSide(newSide.V1, newSide.V2) == null)
                        {
                            mSides.Add(newSide);
                            readProject.SetObject(newSide); 
                        }
                    }
                }

                // Areas read after this point see side generation turned on for this load.
                mAutoGenerateAreaSides = true; //if not set by the file, we want this to be on
                //It is overridden by the file if set

                //check all "Areas" nodes for the file
                int numskipped = 0;
                string skippedStr = "";
                foreach (var xAreas in xModel.Descendants("Areas").Descendants("Area"))
                {
                    var area = new Area();
                    area.ReadArea(xAreas, readProject, mVertices, change);
                    var msg = area.IsValid();
                    // Invalid areas are skipped and listed by name in one warning instead of
                    // stopping the read.
                    if (msg != null)
                    {
                        ++numskipped;
                        if (skippedStr.Length > 0)
                            skippedStr += ", ";
                        skippedStr += area.Name;
                        continue;
                    }
                    IReadOnlyList<IPoint3D> corners;
                    List<Vertex> verts;
                    corners = area.OutsideBoundary.CornerPoints;
                    //we know these are not going to return null because we 
                    //already created vertecies that should be good for this area
                    verts = FindOrCreateVertices(corners, change);
                    IEnumerable<AreaSide> toadd;
                    //for outside area perimeters we want to allow an area to create the sides
                    toadd = FindSides(verts);
                    foreach (var side in toadd)
                    {
                        side.AddIfNew(area);
                    }

                    //for embeds the project will want to create nonflag sides
                    //if the file didnt suuply them
                    foreach (var b in area.SubRegions)
                    {
                        corners = b.CornerPoints;
                        //we know these are not going to return null because we 
                        //already created vertecies that should be good for this area
                        verts = FindOrCreateVertices(corners, change);
                        toadd = FindOrCreateSides(verts, change).Cast<AreaSide>().ToList();
                        foreach (var side in toadd)
                        {
                            side.AddIfNew(b);
                        }
                    }

                    // The area is stored after its sides are linked, so a skipped area leaves no
                    // links behind.
                    mAreas.Add(area);
                    readProject.SetObject(area);
                }

                if (numskipped > 0)
                {
                    var warning = $"{numskipped} areas were not processed because they had bad geometry.  The areas were: {skippedStr}";
                    readProject.SetWarning(warning);
                }
            }
            #endregion

            #region IXRARIX APIs

            //also called by UI interface
            public void AddOrModifyArea(IEnumerable<IPoint3D> polygonPoints, CancelTaskProgress progress, Change change)
            {
                AddOrModifyArea(polygonPoints, null, progress, change);
            }

            //called either by UI interface which suggests no name, 
            //or by the IXRARIX API which may or may not supply a leading string on name that will be honored if possible
            public void AddOrModifyArea(IEnumerable<IPoint3D> polygonPoints, string suggestedName, CancelTaskProgress progress, Change change)
            {
                //we will create "outside" polygons and add them one at a time
                //the outject is to make sure we never have two overlapping areas
                if (!PlaneFinder.formsAPlane(polygonPoints) )
                {
                    // Points that do not form a plane are ignored without an error message.
                    return; //there's little sense tryig to clip out a bad area
                }

                var polygonsToAdd = new List<Polygon3D>();
                polygonsToAdd.Add(new Polygon3D(polygonPoints));
                var selectedExistingAreas = new List<Area>();
                // Starts true so the loop runs at least once; any clip or merge restarts the scan
                // because the list being walked has changed.
                bool existingAreaModified = true;
                var preClipAreas = new List<Area>();
                foreach (Area a in mAreas)
                {
                    // Copies are kept so modified areas can be reported against their state before
                    // clipping.
                    preClipAreas.Add(new Area(a));
                }
                while (existingAreaModified)
                {
                    existingAreaModified = false;
                    for (int ndx = 0; ndx < polygonsToAdd.Count; ndx++)
                    {
                        var shape = polygonsToAdd[ndx];
                        foreach (Area area in mAreas)
                        {
                            var okay = area.IsValid();
                            if(okay != null)
                            {
                                change.ErrorMsg = okay;
                                return;
                            }
                            progress?.ThrowIfCanceled();
                            // Each remaining piece is tested against every area; a bad area stops
                            // everything, since it would make clipping wrong.
                            var status = AreaClipper.Status(area.OutsideBoundary, shape, mVertices, mCriteria.NodalTolerance);
                            switch (status)
                            {
                                case CompoundPolygonOverlapStatus.NoOverlap:
                                    break;
                                case CompoundPolygonOverlapStatus.ContainsExistingPolygon:
                                    {
                                        //remove the new shape, because the new shape is already captured by the existing area
                                        //add any embeds from shape to area
                                        var originalPoly = area.OutsideBoundary; //save this in case we want to make
                                        //part of the outside boundary public and aadd that part separately
                                        AddArea(shape.CornerPoints, originalPoly.CornerPoints, change);
                                        // Removing the shape changes the list, so the scan
                                        // restarts.
                                        polygonsToAdd.Remove(shape);
                                        //can't add back the new shape because it is the same as it was on entry, so there's no chance
                                        //that it will get a smaller polygon to add back and the while loop will stop running prematurely.
                                        existingAreaModified = true;
                                    }
                                    break;
                                case CompoundPolygonOverlapStatus.EntirelyInsideExistingPolygon:
                                case CompoundPolygonOverlapStatus.InsideExistingButTouchingSide:
                                    {
                                        //remove shape and add embeds to  existing area
                                        List<IPolygon3D> subparts;
                                        // When the new shape meets existing openings, only the
                                        // pieces outside them are added as embeds.
                                        if (IntersectsEmbeds(area, shape, out subparts))
                                        {
                                            //we can't add the clip result because it creates sliver (even though non-zero) embed
                                            //parts that will create a bad shape beause all their points are very close together
                                            foreach (var embedShape in subparts)
                                            {
                                                AddEmbed(area, embedShape, mLastEmbedType, change);
                                            }
                                        }
                                        else
                                        {
                                            //embeds won't intersect, so just add this shape
                                            AddEmbed(area, shape, mLastEmbedType, change);
                                        }

                                        // Removing the shape changes the list, so the scan
                                        // restarts.
                                        polygonsToAdd.Remove(shape);
                                        //That's intentional there's no need to add back the removed origial shape because it is
                                        //a subset of the existing area so we're done with it.
                                        existingAreaModified = true;
                                    }
                                    break;
                                case CompoundPolygonOverlapStatus.OverlapsExistingPolygon:
                                    //remove the corridor part of the new shape
                                    //leave the new shape non-overlapping
                                    {
                                        var toRemove = area.OutsideBoundary; //save this in case we want to make
                                        //part of the outside boundary public and aadd that part separately
                                        List<Polygon3D> remainder;
                                        // The overlapping part is cut away and the leftover pieces
                                        // rejoin the list to be tested against the other areas.
                                        var noException = Subtract(shape, toRemove, out remainder);
                                        if (noException)
                                        {
                                            polygonsToAdd.Remove(shape);
                                            foreach (var item in remainder)
                                            {
                                                polygonsToAdd.Add(item);
                                            }
                                            existingAreaModified = true;
                                        }
                                        else
                                        {
                                            //we could never get here because the clip said the
                                            //corridors DID overlap
                                            Debugging.CheckCondition(false);
                                            change.ErrorMsg = "Unable to clip off the new area";
                                            return;
                                        }

                                    }
                                    break;
                            }
                            if (existingAreaModified)
                            {
                                break;
                            }
                        }
                        if (existingAreaModified)
                        {
                            break;
                        }
                    }
                }

                //we now have one or more poly gons to add, with non-overlapping sub parts of the original shape,
                //primoridal force may have created one of these, but if the programmed, is good, it should not have overlaps
                //when finished.

                //check for adding after setting change error message
                //rejection should not occur because we should be only be adding shapes that fit with the ones already in
                //the model.  It could produce a false rejection if there's a shape in the model that is bad (and unkown to us)
                //which is why we guarded against bad areas early in this routine.

                foreach (var polygon in polygonsToAdd)
                {
                    string name;
                    // Only the first piece gets the suggested name; later pieces get generated
                    // names.
                    if (suggestedName != null && suggestedName.Length > 0 && polygonsToAdd[0] == polygon)
                    {
                        name = mAreas.NextNameFromSuggestion(suggestedName);
                    }
                    else
                    {
                        name = mAreas.NextName();
                    }
                    AddArea(polygon.CornerPoints, name, change);
                    if (change.ErrorMsg != null)
                    {
                        return;
                    }
                }

                //some of the pre-existing areas, may have been modified as part of the add,
                //we need to notify the change object of that
                //No need to clear the ErrorMsg, because it always shows up, even at the start of
                //this routine.
                foreach (var area in selectedExistingAreas)
                {
                    var preClip = preClipAreas.FirstOrDefault(x => x.ID == area.ID);
                    ModifyArea(preClip, area, change);
                    if (change.ErrorMsg != null)
                    {
                        return;
                    }
                }
            }

            #endregion

        }
    }
}
