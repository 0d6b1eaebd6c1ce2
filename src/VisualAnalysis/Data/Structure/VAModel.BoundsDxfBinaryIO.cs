/*
 * Provides the model's spatial queries, mesh access, DXF exchange and binary persistence. The
 * extent properties scan nodes and area vertices, either all of them or only selected items plus
 * the points of selected members, plates, areas, springs and cables, and BoundingBox, Size and
 * GeometricCentroid are built from those extents. One mesh field is shared by SetMesh, DeleteMesh
 * and the meshed and combined node and plate views. ExportDxf and ImportDxf take their options
 * from a control object, convert coordinates, and hand data to or from DXFSupport.Instance. Write
 * and Read must process the same sections in the same order, with a version value at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Materials;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public partial class VAModel : IReadonlyModel
    {
        /// <summary>
        /// Gathers the nodes and vertices an edit would move, as fresh lists the caller can change
        /// without touching the model's collections. When onlySelected is set, the endpoints and
        /// corners of selected members, plates, cables, springs and areas are added to the selected
        /// points, and each node or vertex appears once.
        /// </summary>
        private void GetMoveablePoints(bool onlySelected, CancelTaskProgress progress, out List<Node> nodes, out List<Vertex> vertices)
        {
            // Unfiltered case: copies of every node and vertex, with no cancellation check.
            if (!onlySelected)
            {
                nodes = mNodes.ToList();
                vertices = Vertices.ToList();
                return;
            }

            // Directly selected points come first; the loops below add only points not already in
            // the list.
            nodes = Nodes.Where(x => x.IsSelected).ToList();
            vertices = Vertices.Where(x => x.IsSelected).ToList();
            // Cancellation is checked once per selected object, so a long selection can be stopped
            // part way through.
            foreach (Member member in Members.Where(x => x.IsSelected))
            {
                progress.ThrowIfCanceled();
                if (!nodes.Contains(member.Node1))
                    nodes.Add(member.Node1);

                if (!nodes.Contains(member.Node2))
                    nodes.Add(member.Node2);
            }
            foreach (Plate plate in Plates.Where(x => x.IsSelected))
            {
                progress.ThrowIfCanceled();
                // Each of the plate's CornerCount corners is resolved to its node through
                // ReferencedNode.
                for (int i = 0; i < plate.CornerCount; i++)
                {
                    if (!nodes.Contains(plate.ReferencedNode(i)))
                        nodes.Add(plate.ReferencedNode(i));
                }
            }
            foreach (Cable cable in Cables.Where(x => x.IsSelected))
            {
                progress.ThrowIfCanceled();
                if (!nodes.Contains(cable.Node1))
                    nodes.Add(cable.Node1);

                if (!nodes.Contains(cable.Node2))
                    nodes.Add(cable.Node2);
            }
            foreach (Spring spring in Springs.Where(x => x.IsSelected))
            {
                progress.ThrowIfCanceled();
                if (!nodes.Contains(spring.Node))
                    nodes.Add(spring.Node);
            }
            // Both the outer vertices and the sub-vertices of a selected area are taken, and they
            // go into the vertex list, not the node list.
            foreach (Area area in Areas.Where(x => x.IsSelected))
            {
                progress.ThrowIfCanceled();
                foreach (Vertex vertex in area.Vertices)
                {
                    if (!vertices.Contains(vertex))
                        vertices.Add(vertex);
                }
                foreach (Vertex vertex in area.SubVertices)
                {
                    if (!vertices.Contains(vertex))
                        vertices.Add(vertex);
                }
            }
        }

        /// <summary>
        /// Finds the model collection whose DataType equals dataType. FirstOrDefault yields null
        /// when no collection matches, and the assertion flags that case.
        /// </summary>
        IModelCollection GetCollection(Type dataType)
        {
            var collection = mAllCollections.FirstOrDefault(x => x.DataType == dataType);
            Debugging.AssertObject(collection, "add a new collection to the model?");
            return collection;
        }

        /// <summary>
        /// Returns a box around all points, or around selected items only, with an empty Box3D when
        /// the model has no nodes or vertices or either extreme is undefined.
        /// </summary>
        public Box3D BoundingBox(bool selectedItems)
        {
            bool hasData = Nodes.Any() || Vertices.Any();
            if (hasData)
            {
                Point3D minCoordinates = selectedItems ? MinimumSelectedCoordinates : MinimumCoordinates;
                Point3D maxCoordinates = selectedItems ? MaximumSelectedCoordinates : MaximumCoordinates;
                // With selectedItems set and nothing selected, the extremes keep their starting
                // values, which is the case this check screens out.
                if (minCoordinates.IsUndefined() || maxCoordinates.IsUndefined())
                    return new Box3D();

                var box = new Box3D(minCoordinates, maxCoordinates);
                // The box is scaled by a factor of 1.05 so that the outermost points are not on
                // its boundary.
                box.Scale(1.05);
                return box;
            }
            return new Box3D();
        }

        /// <summary>
        /// Extent along each axis as maximum minus minimum. With no nodes or vertices it stays
        /// (0,0,0) instead of subtracting the starting values. Example: min (1,2,0) and max (4,6,3)
        /// give size (3,4,3).
        /// </summary>
        public Point3D Size
        {
            get
            {
                Point3D size = new Point3D(0.0, 0.0, 0.0);
                bool hasData = Nodes.Any() || Vertices.Any();
                if (hasData)
                {
                    Point3D minCoordinates = MinimumCoordinates;
                    Point3D maxCoordinates = MaximumCoordinates;
                    size.X = maxCoordinates.X - minCoordinates.X;
                    size.Y = maxCoordinates.Y - minCoordinates.Y;
                    size.Z = maxCoordinates.Z - minCoordinates.Z;
                }
                return size;
            }
        }

        /// <summary>
        /// Midpoint of the overall extents, not a weighted centre of the points. Example: min
        /// (0,0,0) and max (10,4,2) give (5,2,1). With no points the seeds double.MaxValue and
        /// double.MinValue cancel, so the result is (0,0,0).
        /// </summary>
        public Point3D GeometricCentroid
        {
            get
            {
                Point3D maxCoordinates = MaximumCoordinates;
                Point3D minCoordinates = MinimumCoordinates;

                return new Point3D((maxCoordinates.X + minCoordinates.X) / 2, (maxCoordinates.Y + minCoordinates.Y) / 2,
                        (maxCoordinates.Z + minCoordinates.Z) / 2);
            }
        }

        /// <summary>
        /// Per-axis maximum over all nodes and all area-model vertices; the three axes are tracked
        /// separately, so the result need not be an actual point.
        /// </summary>
        public Point3D MaximumCoordinates
        {
            get
            {
                // double.MinValue is the most negative double, so the first coordinate seen on
                // each axis always replaces it; with no points the seed is returned unchanged.
                Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);

                foreach (Node node in Nodes)
                {
                    if (node.X > max.X)
                        max.X = node.X;
                    if (node.Y > max.Y)
                        max.Y = node.Y;
                    if (node.Z > max.Z)
                        max.Z = node.Z;
                }

                foreach (Vertex vertex in mAreaModel.Vertices)
                {
                    if (vertex.X > max.X)
                        max.X = vertex.X;
                    if (vertex.Y > max.Y)
                        max.Y = vertex.Y;
                    if (vertex.Z > max.Z)
                        max.Z = vertex.Z;
                }

                return max;
            }
        }

        /// <summary>
        /// Per-axis minimum, mirroring MaximumCoordinates, seeded with double.MaxValue so that any
        /// real coordinate replaces it.
        /// </summary>
        public Point3D MinimumCoordinates
        {
            get
            {
                Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);

                foreach (Node node in Nodes)
                {
                    if (node.X < min.X)
                        min.X = node.X;
                    if (node.Y < min.Y)
                        min.Y = node.Y;
                    if (node.Z < min.Z)
                        min.Z = node.Z;
                }

                foreach (Vertex vertex in mAreaModel.Vertices)
                {
                    if (vertex.X < min.X)
                        min.X = vertex.X;
                    if (vertex.Y < min.Y)
                        min.Y = vertex.Y;
                    if (vertex.Z < min.Z)
                        min.Z = vertex.Z;
                }

                return min;
            }
        }

        /// <summary>
        /// Per-axis maximum over the points SelectedExtents reports; the lambda writes into the
        /// captured local, so the value built up during the walk is the one returned.
        /// </summary>
        public Point3D MaximumSelectedCoordinates
        {
            get
            {
                Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                // The same point may be passed several times, for example a node shared by two
                // selected members; repeats have no effect on a maximum.
                var expand = new Action<IPoint3D>(pt =>
                {
                    if (pt.X > max.X)
                        max.X = pt.X;

                    if (pt.Y > max.Y)
                        max.Y = pt.Y;

                    if (pt.Z > max.Z)
                        max.Z = pt.Z;
                });
                SelectedExtents(expand);
                return max;
            }
        }

        /// <summary>
        /// Same walk as MaximumSelectedCoordinates but keeping the smallest value on each axis.
        /// </summary>
        public Point3D MinimumSelectedCoordinates
        {
            get
            {
                Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                var expand = new Action<IPoint3D>(pt =>
                {
                    if (pt.X < min.X)
                        min.X = pt.X;

                    if (pt.Y < min.Y)
                        min.Y = pt.Y;

                    if (pt.Z < min.Z)
                        min.Z = pt.Z;
                });
                SelectedExtents(expand);
                return min;
            }
        }

        /// <summary>
        /// Calls expand for every point of selected content: selected nodes and vertices, both ends
        /// of selected members and cables, corners of selected plates, outer boundary corners of
        /// selected areas and the node of selected springs. It returns nothing; the callback
        /// accumulates the result.
        /// </summary>
        private void SelectedExtents(Action<IPoint3D> expand)
        {
            foreach (Node node in mNodes)
            {
                if (node.IsSelected)
                    expand(node);
            }

            foreach (Vertex vertex in mAreaModel.Vertices)
            {
                if (vertex.IsSelected)
                    expand(vertex);
            }

            foreach (Member member in mMembers)
            {
                if (member.IsSelected)
                {
                    expand(member.Node1);
                    expand(member.Node2);
                }
            }

            foreach (Plate plate in mPlates)
            {
                if (plate.IsSelected)
                {
                    foreach (IPoint3D pt in plate.CornerPoints)
                    {
                        expand(pt);
                    }
                }
            }

            // Only the outer boundary corners are visited, so sub-vertices of a selected area do
            // not widen the selected extents.
            foreach (Area area in mAreaModel.Areas)
            {
                if (area.IsSelected)
                {
                    foreach (IPoint3D pt in area.OutsideBoundary.CornerPoints)
                    {
                        expand(pt);
                    }
                }
            }

            foreach (Spring spring in mSprings)
            {
                if (spring.IsSelected)
                {
                    expand(spring.Node);
                }
            }

            foreach (Cable cable in mCables)
            {
                if (cable.IsSelected)
                {
                    expand(cable.Node1);
                    expand(cable.Node2);
                }
            }
        }

        public Cartesian VerticalDirection => mCriteria.VerticalDirection;
        public MeshData Mesh => mMesh;

        /// <summary>
        /// Stores the mesh and then calls SetAreaSides on its nodes with true, where Read calls the
        /// same method on the model's nodes with false.
        /// </summary>
        internal void SetMesh(MeshData meshData)
        {
            mMesh = meshData;
            SetAreaSides(mMesh.DataNodes, true);
        }

        /// <summary>
        /// Registers the mesh's plates and nodes as removals on the change and then clears the
        /// field, after which HasMesh is false and the meshed views return empty sequences. With no
        /// mesh, nothing happens.
        /// </summary>
        public void DeleteMesh(Change change)
        {
            if (mMesh != null)
            {
                // Plates are removed before the nodes they are built on.
                foreach (MeshedPlate plate in mMesh.DataPlates)
                    change.Remove(plate);
                foreach (Node node in mMesh.DataNodes)
                    change.Remove(node);
                mMesh = null;
            }
        }

        /// <summary>
        /// Only discards stored member meshing results; the plate mesh in mMesh is untouched.
        /// </summary>
        public void DeleteMemberMesh()
        {
            mMemberMeshingResults = null;
        }

        public bool HasMesh => mMesh != null;
        /// <summary>
        /// Returns an empty sequence instead of null when there is no mesh, so callers can
        /// enumerate without a check.
        /// </summary>
        public IEnumerable<Node> MeshedNodes
        {
            get
            {
                if (mMesh != null)
                    return mMesh.DataNodes;
                return Enumerable.Empty<Node>();
            }
        }
        /// <summary>
        /// Model nodes followed by mesh nodes, materialised into a new list on every access.
        /// </summary>
        public IReadOnlyList<Node> AllNodes => Nodes.Concat(MeshedNodes).ToList();
        public IEnumerable<MeshedPlate> MeshedPlates
        {
            get
            {
                if (mMesh != null)
                    return mMesh.DataPlates;
                return Enumerable.Empty<MeshedPlate>();
            }
        }
        /// <summary>
        /// Model plates followed by meshed plates; unlike AllNodes this stays a lazy sequence and
        /// reflects the mesh current when it is enumerated.
        /// </summary>
        public IEnumerable<Plate> AllPlates => Plates.Concat(MeshedPlates);

        #region Geometry Edit

        /// <summary>
        /// Copying is handled by ModelCopier.Generate, which receives this model, the copy
        /// settings, the change and the progress object.
        /// </summary>
        public CopyMap GenerateCopies(IEnumerable<StructureObject> objectsToCopy, CopyInformation modelData, Change change, CancelTaskProgress progress)
        {
            return ModelCopier.Generate(this, objectsToCopy, modelData, change, progress);
        }

        #endregion

        #region DXF Export

        /// <summary>
        /// Reports total and selected counts to the control, lets it collect the user's options,
        /// converts plates to polygons, members to lines and nodes to points, and writes them to
        /// one file on their chosen layers. Returns false only when the control's input step
        /// returns false; then no file is written.
        /// </summary>
        public bool ExportDxf(string filePath, IDXFExportControl control)
        {
            // collect info
            control.SetInitialCounts(
                mNodes.Count(),
                mMembers.Count(),
                mPlates.Count(),
                mNodes.Where(x => x.IsSelected).Count(),
                mMembers.Where(x => x.IsSelected).Count(),
                mPlates.Where(x => x.IsSelected).Count());

            // Everything after this point reads options the control gathered in this call, so the
            // counts have to be set first.
            if (!control.CollectInput())
                return false;

            double scale = control.UnitFactor;
            bool swapYZ = control.SwapYandZ;

            // convert plates
            var plates = new List<IPolygon3D>();
            // Unselected types give empty lists that are still passed to the writer.
            if (control.ExportPlates)
            {
                IEnumerable<Plate> filteredPlates = mPlates;
                // UseSelectedItems applies the same selected-only filter to plates, members and
                // nodes.
                if (control.UseSelectedItems)
                    filteredPlates = mPlates.Where(x => x.IsSelected).ToList();

                foreach (Plate plate in filteredPlates)
                {
                    var polygon = new Polygon3D();
                    for (int i = 0; i < plate.NodeCount; i++)
                    {
                        var pt = Point3DTodxf(plate.ReferencedNode(i), scale, swapYZ);
                        // The second argument is true only for the last corner. Example: with 4
                        // nodes it is true at i = 3.
                        polygon.AddCorner(pt, (i == plate.NodeCount - 1));
                    }
                    plates.Add(polygon);
                }
            }

            // convert members
            var lines = new List<ILine3D>();
            if (control.ExportMembers)
            {
                IEnumerable<Member> filteredMembers = mMembers;
                if (control.UseSelectedItems)
                    filteredMembers = mMembers.Where(x => x.IsSelected).ToList();
                foreach (Member member in filteredMembers)
                {
                    var p1 = Point3DTodxf(member.Node1, scale, swapYZ);
                    var p2 = Point3DTodxf(member.Node2, scale, swapYZ);
                    var line = new Line3D(p1, p2);
                    lines.Add(line);
                }
            }

            // convert points
            var points = new List<IPoint3D>();
            if (control.ExportNodes)
            {
                IEnumerable<Node> filteredNodes = mNodes;
                if (control.UseSelectedItems)
                    filteredNodes = mNodes.Where(x => x.IsSelected).ToList();

                foreach (Node node in filteredNodes)
                {
                    var point = Point3DTodxf(node, scale, swapYZ);
                    points.Add(point);
                }
            }

            // write
            DXFSupport.Instance.WriteCADFile(filePath, plates, control.PlateLayer, lines, control.MemberLayer, points, control.NodeLayer);

            return true;
        }

        /// <summary>
        /// Divides each coordinate by scale, so a scale of 1000 turns 5000 into 5. With swapYZ, Y
        /// and Z trade places and X is negated: (2,4,6) at scale 2 becomes (-1,3,2). An insertion
        /// point, if given, is added in the same swapped axes.
        /// </summary>
        private static Point3D Point3DTodxf(IPoint3D p, double scale, bool swapYZ, IPoint3D insertionPoint = null)
        {
            Debugging.AssertCondition(scale > 0, "Zero or negative coordinate scale in DXF Export");

            var pt = new Point3D(0, 0, 0);
            // A scale of zero or less skips the conversion, so the point stays at the origin,
            // apart from any insertion offset.
            if (scale > 0)
            {
                pt.X = p.X / scale;
                if (swapYZ)
                {
                    pt.Y = p.Z / scale;
                    pt.Z = p.Y / scale;
                    pt.X *= -1;
                }
                else
                {
                    pt.Y = p.Y / scale;
                    pt.Z = p.Z / scale;
                }
            }
            // ExportDxf never passes an insertion point, so inside this file this branch is not
            // reached.
            if (insertionPoint != null)
            {
                if (swapYZ)
                {
                    pt.X -= insertionPoint.X;
                    pt.Y += insertionPoint.Z;
                    pt.Z += insertionPoint.Y;
                }
                else
                {
                    pt.X += insertionPoint.X;
                    pt.Y += insertionPoint.Y;
                    pt.Z += insertionPoint.Z;
                }
            }
            return pt;
        }

        #endregion

        #region DXF Import

        /// <summary>
        /// Reads the file's layer counts and extents, lets the control collect options, pulls the
        /// chosen entity kinds from the file, and adds them as nodes, members, plates or areas
        /// through the change. Problems from individual adds are gathered and reported together as
        /// change.Warning. A missing file sets change.ErrorMsg and adds nothing.
        /// </summary>
        public void ImportDxf(string filePath, IDXFImportControl control, CancelTaskProgress progress, Change change)
        {
            Debugging.AssertObject(control, "import dxf control is not defined");
            if (!File.Exists(filePath))
            {
                change.ErrorMsg = "The requested dxf file could not be found.";
                return;
            }

            // collect info
            Point3D max;
            Point3D min;
            List<DXFSupport.CadFileInformation> layers;
            // This first pass only reads layer information and overall extents, which the control
            // shows before the user picks what to import.
            DXFSupport.Instance.GetCadFileCounts(filePath, out layers, out max, out min);
            control.SetInitialCounts(layers, max, min);

            if (!control.CollectInput())
                return;

            // extract CAD File
            progress.ProgressMessage = "Reading CAD File";
            List<Tuple<Point3D, string>> points;
            List<Tuple<Polygon3D, string>> circles;
            List<Tuple<Line3D, string>> lines, polylines;
            List<Tuple<Polygon3D, string>> solids, planars;
            List<Tuple<Line3D, string>> curves;
            List<Tuple<Polygon3D, string>> ellipses;
            // Circles, ellipses and solids or faces are read when either their member form or
            // their area form is requested, because both forms are built from the same list.
            DXFSupport.Instance.GetCadObjects(filePath,
                                control.ImportPoints, out points,
                                control.ImportLines, out lines,
                                control.ImportPolyLines, out polylines,
                                (control.ImportCircles || control.ImportCirclesAsAreas), out circles,
                                (control.ImportEllipse || control.ImportEllipseAsAreas), out ellipses,
                                control.ImportArcs, out curves,
                                (control.ImportSolidsOrFacess || control.ImportSolidsOrFacesAsAreas), out solids,
                                control.ImportClosedPolylines, out planars,
                                control.ImportLayers,
                                control.ArcCircleSegments);

            //---------- NODES ----------//
            Node node = control.PointNode;
            // Imported nodes are named from the template node's name, but only when the file has
            // points.
            if (points.Count > 0)
                SetSmartNamePrefix(typeof(Node), node.Name);

            var errorMessages = new List<string>();
            var counter = new Counter(progress, "Adding Nodes", points.Count);
            // Each DXF point maps as (x, y, z) to (x, z, -y); for example (1,2,3) becomes
            // (1,3,-2). The same mapping is used for every entity kind below.
            foreach (Tuple<Point3D, string> data in points)
            {
                counter.CheckIn();

                // transpose points!
                var pt = new Point3D(data.Item1.X, data.Item1.Z, -1 * data.Item1.Y);

                // Whenever change.ErrorMsg is set after an add, its text is kept and the loop
                // carries on with the next item.
                AddNode(pt.X, pt.Y, pt.Z, node, change);
                if (change.ErrorMsg != null)
                    errorMessages.Add(change.ErrorMsg);
            }
            //---------- MEMBERS ----------//

            {
                Member section = control.LinesMember;
                // Lines, polylines and arcs all arrive as single segments, and each becomes one
                // member of the section chosen for that kind.
                foreach (Tuple<Line3D, string> data in lines)
                {
                    // transpose points!
                    var p0 = new Point3D(data.Item1.StartPoint.X, data.Item1.StartPoint.Z, -1 * data.Item1.StartPoint.Y);
                    var p1 = new Point3D(data.Item1.EndPoint.X, data.Item1.EndPoint.Z, -1 * data.Item1.EndPoint.Y);

                    var line = new Line3D(p0, p1);
                    AddMember(line.StartPoint, line.EndPoint, section, change);
                    if (change.ErrorMsg != null)
                        errorMessages.Add(change.ErrorMsg);
                }
            }

            {
                Member section = control.PolyLinesMember;
                foreach (Tuple<Line3D, string> data in polylines)
                {
                    // transpose points!
                    var p0 = new Point3D(data.Item1.StartPoint.X, data.Item1.StartPoint.Z, -1 * data.Item1.StartPoint.Y);
                    var p1 = new Point3D(data.Item1.EndPoint.X, data.Item1.EndPoint.Z, -1 * data.Item1.EndPoint.Y);

                    var line = new Line3D(p0, p1);
                    AddMember(line.StartPoint, line.EndPoint, section, change);
                    if (change.ErrorMsg != null)
                        errorMessages.Add(change.ErrorMsg);
                }
            }

            if (control.ImportCircles)
            {
                Member section = control.CirclesMember;
                foreach (Tuple<Polygon3D, string> data in circles)
                {
                    // transpose points!
                    var corners = new List<Point3D>();
                    foreach (Point3D pt in data.Item1.CornerPoints)
                        corners.Add(new Point3D(pt.X, pt.Z, -1 * pt.Y));

                    // A ring needs at least two corners to give any member, so smaller ones are
                    // skipped.
                    if (corners.Count < 2)
                        continue;

                    for (int i = 0; i < corners.Count; i++)
                    {
                        // The modulo closes the ring: with 4 corners, i = 3 joins corners[3] back
                        // to corners[0], giving 4 members.
                        AddMember(corners[i], corners[(i + 1) % corners.Count], section, change);
                        if (change.ErrorMsg != null)
                            errorMessages.Add(change.ErrorMsg);
                    }
                }
            }

            // One area template serves circles, ellipses, solids or faces and closed polylines;
            // the area model does the conversion and adds its own messages to errorMessages.
            var area = control.Area;
            if (control.ImportCirclesAsAreas)
            {
                mAreaModel.ImportAreas(control, circles, area, change, progress, "Circles", errorMessages);
            }

            if (control.ImportEllipse)
            {
                Member section = control.EllipsesMember;
                foreach (Tuple<Polygon3D, string> data in ellipses)
                {
                    // transpose points!
                    var corners = new List<Point3D>();
                    foreach (Point3D pt in data.Item1.CornerPoints)
                        corners.Add(new Point3D(pt.X, pt.Z, -1 * pt.Y));

                    if (corners.Count < 2)
                        continue;

                    for (int i = 0; i < corners.Count; i++)
                    {
                        AddMember(corners[i], corners[(i + 1) % corners.Count], section, change);
                        if (change.ErrorMsg != null)
                            errorMessages.Add(change.ErrorMsg);
                    }
                }
            }

            if (control.ImportEllipseAsAreas)
            {
                mAreaModel.ImportAreas(control, ellipses, area, change, progress, "Ellipses", errorMessages);
            }

            {
                Member section = control.ArcsMember;
                foreach (Tuple<Line3D, string> data in curves)
                {
                    // transpose points!
                    var p0 = new Point3D(data.Item1.StartPoint.X, data.Item1.StartPoint.Z, -1 * data.Item1.StartPoint.Y);
                    var p1 = new Point3D(data.Item1.EndPoint.X, data.Item1.EndPoint.Z, -1 * data.Item1.EndPoint.Y);

                    var line = new Line3D(p0, p1);
                    AddMember(line.StartPoint, line.EndPoint, section, change);
                    if (change.ErrorMsg != null)
                        errorMessages.Add(change.ErrorMsg);
                }
            }

            //---------- PLATES ----------//

            if (control.ImportSolidsOrFacess)
            {
                Plate plate = control.SolidsOrFacesPlate;
                SetSmartNamePrefix(typeof(Plate), plate.Name);
                // The counter from the node stage is reused, so plates get their own progress
                // message and total.
                counter.Reset("Adding Plates", solids.Count);
                foreach (Tuple<Polygon3D, string> data in solids)
                {
                    counter.CheckIn();
                    // With UserLayerNames set, each plate's name prefix is switched to its DXF
                    // layer name before the plate is added.
                    if (control.UserLayerNames)
                        SetSmartNamePrefix(typeof(Plate), data.Item2);
                    var points3D = new List<Point3D>();
                    foreach (Point3D pt in data.Item1.CornerPoints)
                    {
                        points3D.Add(new Point3D(pt.X, pt.Z, -1 * pt.Y));
                    }
                    AddPlate(points3D, plate, change);
                    if (change.ErrorMsg != null)
                        errorMessages.Add(change.ErrorMsg);
                }
            }

            if (control.ImportSolidsOrFacesAsAreas)
            {
                mAreaModel.ImportAreas(control, solids, area, change, progress, "Solids/Faces", errorMessages);
            }

            if (control.ImportClosedPolylines)
            {
                mAreaModel.ImportAreas(control, planars, area, change, progress, "Poly Lines", errorMessages);
            }

            // The collected messages are joined with a comma and a line break between them under
            // one heading.
            if (errorMessages.Any())
            {
                change.Warning = "The following issues were encountered during import:\n" + String.Join("," + Environment.NewLine, errorMessages);
            }
            // ErrorMsg is cleared at the end, so errors from individual adds reach the caller only
            // as the warning.
            change.ErrorMsg = null;
        }

        #endregion

        #region Read / Write

        /// <summary>
        /// Layout: version, materials, area model, nodes, member sections, members, plates,
        /// springs, cables, foundations, then the version again. Read expects this exact order.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            // model version
            stream.Write(20161206);

            // materials
            WriteMaterials(stream);

            //write model
            mAreaModel.Write(stream);
            mNodes.Write(stream);
            mMemberSections.Write(stream);
            mMembers.Write(stream);
            mPlates.Write(stream);
            mSprings.Write(stream);
            mCables.Write(stream);
            mFoundations.Write(stream);

            stream.Write(20161206);
        }

        /// <summary>
        /// Reads the sections in the order Write produced them, checks the version at both ends,
        /// and records materials and objects in project so that later sections can resolve their
        /// references.
        /// </summary>
        public void Read(BinaryReader stream, VAReadReference project)
        {
            // CheckVersion returns the stored version, and the checks below skip sections older
            // files do not contain.
            int version = ReadFile.CheckVersion(stream, "VAModel", 20161206);

            // materials
            if (version >= 20161206)
                ReadMaterials(stream, project);

            // The area model and nodes are read before members, plates, springs and cables, which
            // come after them in the stream.
            mAreaModel.Read(stream, project);
            mNodes.Read(stream, project);
            // SetAreaSides runs on the model nodes here with false, once the nodes are loaded.
            SetAreaSides(mNodes, false);
            mMemberSections.Read(stream, project);
            mMembers.Read(stream, project);
            mPlates.Read(stream, project);
            mSprings.Read(stream, project);
            mCables.Read(stream, project);

            // Files older than 20150310 have no foundations section, so the foundations collection
            // is not read for them.
            if (version >= 20150310)
                mFoundations.Read(stream, project);

            // Reads the trailing value and compares it with the leading one, which catches a
            // stream where some section consumed the wrong number of bytes.
            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Writes the material count and then each material, the layout ReadMaterials expects.
        /// </summary>
        private void WriteMaterials(BinaryWriter stream)
        {
            List<Material> materials = GetAllMaterials();
            stream.Write(materials.Count);
            foreach (var material in materials)
            {
                MaterialFactory.Write(stream, material);
            }
        }

        /// <summary>
        /// Registers each material in project so that objects read later can look it up; a count of
        /// zero reads nothing more.
        /// </summary>
        private void ReadMaterials(BinaryReader stream, VAReadReference project)
        {
            int count = stream.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                Material material = MaterialFactory.Read(stream);
                project.SetMaterial(material);
            }
        }

        /// <summary>
        /// Builds a lookup of every selectable object and every material currently in the model,
        /// which Read can use as its reference.
        /// </summary>
        public VAReadReference BuildReadReference()
        {
            // store objects to be serialized
            var project = new VAReadReference();
            AllSelectableObjects.ToList().ForEach(a => project.SetObject(a));
            GetAllMaterials().ForEach(m => project.SetMaterial(m));
            return project;
        }

        #endregion
    }
}
