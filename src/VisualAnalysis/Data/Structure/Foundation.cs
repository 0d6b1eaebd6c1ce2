/*
 * Models a planar foundation slab as an ordered list of 3D vertices plus a thickness, from which a
 * compound polygon (outer boundary with embedded areas) and an axis-aligned normal are derived.
 * SetupBoundary rebuilds that geometry whenever the vertices change. The area, centroid, hit-test
 * and local-coordinate members all read the geometry, so they need the vertices to form a polygon.
 * Local 2D coordinates use a right-handed axis set picked from the normal, and the same mapping
 * drives outline points, hull creation and load-direction remapping. The object is written to a
 * versioned binary stream and read from binary or XML. It reacts to vertex or embed change
 * notifications by rebuilding and reporting its own state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.VisualAnalysis.Data.Loads;

// adding this to prevent compile errors from the old WPF framework when DirectX is activated
using Point = System.Windows.Point;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class Foundation : StructureObject
    {
        /// <summary>
        /// Hook that CreateVisual calls with this foundation to build its graphics; while it is
        /// null no visual is created.
        /// </summary>
        public static Action<Foundation> GraphicsFactory = null;

        List<IPoint3D> mVertices;
        CompoundPolygon<IPolygon3D, IPolygon3D> mGeometry; // first minus holes
        /// <summary>
        /// Axis-aligned direction of the boundary normal, set by SetupBoundary; it chooses the
        /// local axes used by GetLocal, global and load-source remapping.
        /// </summary>
        Cartesian mNormal;
        /// <summary>
        /// Must stay positive for IsValid to pass; it starts at 12 unless a template or a copied
        /// foundation supplies it.
        /// </summary>
        double mThickness;

        public Foundation() : base("foundation")
        {
            mGeometry = new CompoundPolygon<IPolygon3D, IPolygon3D>();
            mVertices = new List<IPoint3D>();
            mThickness = 12;
        }

        /// <summary>
        /// Only the thickness is taken from template, and the vertices are kept in the given order.
        /// If they don't form a polygon, SetupBoundary leaves mGeometry null and IsValid reports
        /// it.
        /// </summary>
        public Foundation(string name, IEnumerable<IPoint3D> verticies, Foundation template = null) : base(name)
        {
            mVertices = new List<IPoint3D>();
            foreach (IPoint3D p in verticies)
            {
                mVertices.Add(p);
            }

            if (template != null)
            {
                mThickness = template.mThickness;
            }
            else
            {
                mThickness = 12;
            }

            SetupBoundary();
        }

        /// <summary>
        /// The new vertex list holds the same point objects as toCopy, and the compound polygon,
        /// embeds included, is cloned rather than rebuilt.
        /// </summary>
        public Foundation(Foundation toCopy) : base(toCopy)
        {
            mVertices = new List<IPoint3D>();
            Copy(toCopy, false);
        }


        /// <summary>
        /// Outer polygon of the compound geometry; this and the members built on it throw when
        /// mGeometry is null because the vertices did not form a polygon.
        /// </summary>
        public IPolygon3D OutsideBoundary { get { return mGeometry.Boundary; } }

        public IPoint3D Centroid
        {
            get
            {
                return OutsideBoundary.Centroid;
            }
        }

        public IVector3D NormalDirection
        {
            get
            {
                return OutsideBoundary.Normal;
            }
        }

        public double GrossArea
        {
            get
            {
                return OutsideBoundary.Area;
            }
        }

        /// <summary>
        /// Embedded areas are not subtracted, so this always equals GrossArea.
        /// </summary>
        public double NetArea { get { return GrossArea; } }

        public IEnumerable<IPoint3D> Vertices { get { return mVertices; } }

        public bool UsesVertex(IPoint3D v)
        {
            return mVertices.Contains(v);
        }

        /// <summary>
        /// Containment is tested in both directions, so the answer is the same whichever foundation
        /// makes the call.
        /// </summary>
        public bool Overlaps(Foundation _foundation)
        {
            if (OutsideBoundary.IsPolygonContained(_foundation.OutsideBoundary, true))
            {
                return true;
            }
            else if (_foundation.OutsideBoundary.IsPolygonContained(OutsideBoundary, true))
            {
                return true;
            }
            return false;
        }

        public double Thickness
        {
            get { return mThickness; }
            set
            {
                // Non-positive values and the current value are ignored, so CheckID runs only when
                // the thickness really changes.
                if (value > 0 && value != mThickness)
                {
                    CheckID();
                    mThickness = value;
                }
            }
        }

        /// <summary>
        /// Gives a single list: the outer boundary's corners in local coordinates relative to the
        /// centroid; embedded areas are not included.
        /// </summary>
        public void GetOutlinePoints(out List<List<Point>> boundaries)
        {
            boundaries = new List<List<Point>>();
            List<Point> localCorners = new List<Point>();
            foreach (IPoint3D c in mGeometry.Boundary.CornerPoints)
            {
                double xLocal;
                double yLocal;
                GetLocal(c, out xLocal, out yLocal);
                Point localP = new Point(xLocal, yLocal);
                localCorners.Add(localP);
            }
            boundaries.Add(localCorners);
        }

        /// <summary>
        /// Each case is a cyclic permutation of the global axes, so x cross y equals the normal and
        /// the local frame stays right-handed; for a Y normal, local x is global Z and local y is
        /// global X. Any value other than X or Y falls back to the Z frame.
        /// </summary>
        public static void GetLocalAxes(out IVector3D xAxis, out IVector3D yAxis, out IVector3D zNormalAxis, Cartesian normal)
        {
            switch (normal)
            {
                case Cartesian.X:
                    xAxis = new Vector3D(0, 1, 0);
                    yAxis = new Vector3D(0, 0, 1);
                    zNormalAxis = new Vector3D(1, 0, 0);
                    break;
                case Cartesian.Y:
                    xAxis = new Vector3D(0, 0, 1);
                    yAxis = new Vector3D(1, 0, 0);
                    zNormalAxis = new Vector3D(0, 1, 0);
                    break;
                case Cartesian.Z:
                default:
                    xAxis = new Vector3D(1, 0, 0);
                    yAxis = new Vector3D(0, 1, 0);
                    zNormalAxis = new Vector3D(0, 0, 1);
                    break;
            }
        }

        public void GetLocalAxes(out IVector3D xAxis, out IVector3D yAxis, out IVector3D zNormalAxis)
        {
            GetLocalAxes(out xAxis, out yAxis, out zNormalAxis, mNormal);
        }

        public ETAreaHit HitTest(IPoint3D global)
        {
            return mGeometry.HitTest(global);
        }

        /// <summary>
        /// Checks run in order and the first failing message is returned; null means the foundation
        /// is valid.
        /// </summary>
        public override string IsValid()
        {
            if (mGeometry == null)
            {
                return "Foundation does not have a valid outside boundary.";
            }
            if (mThickness <= 0)
            {
                return "Foundation thickness is zero or negative";
            }
            return null;
        }

        protected override void CreateVisual()
        {
            if(GraphicsFactory != null)
            {
                GraphicsFactory(this);
            }
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            Foundation toAssignForm = idata as Foundation;
            base.PrivateProjectAssignment(toAssignForm);
            // Passing true makes Copy rebuild the geometry from the copied vertices instead of
            // cloning it.
            Copy(toAssignForm, true);
        }

        /// <summary>
        /// Only objects with a non-negative ID respond. A deleted vertex is removed and the
        /// boundary rebuilt; the foundation reports a modify if it is still valid and deletes
        /// itself otherwise, for example when too few vertices remain to form a polygon. A deleted
        /// embedded area is dropped and reported as a modify. Delete notices from any other sender,
        /// or for objects not held here, end without reaching the base handler.
        /// </summary>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            if (ID > -1)
            {
                if (args.State == DataState.NeedsDelete)
                {
                    Vertex v = sender as Vertex;
                    if (v != null)
                    {
                        if (mVertices.Remove(v))
                        {
                            // Unsubscribing stops further notifications from a vertex this
                            // foundation no longer uses.
                            v.ChangeEvent -= OnReferenceNotification;
                            UpdateGeometry(args);
                            if (IsValid() == null)
                                NotifyModify(args);
                            else
                                NotifyDelete(args);

                            return;
                        }
                    }
                    else
                    {
                        AreaEmbed ae = sender as AreaEmbed;
                        if (ae != null)
                        {
                            if (mGeometry.RemoveEmbed(ae))
                            {
                                ae.ChangeEvent -= OnReferenceNotification;
                                NotifyModify(args);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    if (args.State == DataState.Modified)
                    {
                        // A moved vertex changes the shape, so the boundary is rebuilt before
                        // validity decides between a modify and an invalid notice.
                        UpdateGeometry(args);
                        if (IsValid() == null)
                        {
                            NotifyModify(args);
                        }
                        else
                        {
                            NotifyInvalid(args);
                        }
                        return;
                    }
                    base.OnReferenceNotification(sender, args);
                }
            }
        }
        /// <summary>
        /// Layout: version marker, base data, Int16 vertex count and points, Int32 embed count and
        /// polygons, thickness, then the marker again; Read must consume the fields in exactly this
        /// order.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170801);
            base.Write(stream);

            // The count is stored as Int16, which Read expects, so it holds up to 32767 vertices.
            stream.Write((Int16)mVertices.Count);
            // Each vertex is cast to Point3D for writing, so the list must hold only Point3D
            // instances or the loop throws.
            foreach (Point3D point3D in mVertices)
            {
                point3D.Write(stream);
            }

            IReadOnlyList<IPolygon3D> embeds = mGeometry.EmbeddedAreas;
            stream.Write(embeds.Count());
            foreach (Polygon3D area in embeds)
            {
                area.Write(stream);
            }

            stream.Write(mThickness);

            stream.Write(20170801);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // Returns the stored version after checking the leading marker; DoubleCheckVersion
            // compares the trailing marker with it at the end.
            int version = ReadFile.CheckVersion(stream, "Foundation", 20170801);

            base.Read(stream, project);

            Int16 numVertices = stream.ReadInt16();
            for (int i = 0; i < numVertices; i++)
            {
                Point3D point3D = new Point3D();
                point3D.Read(stream);
                mVertices.Add(point3D);
            }
            // The boundary must exist before embeds are added to mGeometry below.
            SetupBoundary();

            // Streams with an older marker hold an extra Int16 count of points here; they are read
            // only to advance the stream and are discarded.
            if (version < 20170801)
            {
                Int16 numOpenings = stream.ReadInt16();
                for (int i = 0; i < numOpenings; i++)
                {
                    Point3D point3D = new Point3D();
                    point3D.Read(stream);
                }
            }

            // Registers this foundation with the reader under the ID that base.Read has just
            // loaded, so other objects can resolve it.
            project.SetObject(this);

            int numEmbeds = stream.ReadInt32();
            for (int i = 0; i < numEmbeds; i++)
            {
                Polygon3D embeds = new Polygon3D();
                embeds.Read(stream);
                //add as saved, it was saved close to not needing matching (polar planes, etc).
                mGeometry.AddEmbed(embeds, true);
            }

            mThickness = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Base fields come from the Area child element. Vertices are taken from every Point under
        /// any Chain descendant, in document order; embedded areas are not read from XML, so the
        /// geometry is the bare boundary.
        /// </summary>
        public override void Read(XElement xData, IReadReference project)
        {
            XElement xArea = xData.Element("Area");
            base.Read(xArea, project);

            // A negative ID is flipped to its positive value.
            if (ID < 0)
            {
                //why? how? if it's bad on read, it's got to be bad when resaved... but such is life, so better to live with a
                //default form (below) in exchange for not crashing.
                PrivateProjectSetID(-ID);
            }

            IEnumerable<XElement> vertexPoints = xData.Descendants("Chain").Descendants("Point");
            mVertices = new List<IPoint3D>();
            foreach (XElement vertexPoint in vertexPoints)
            {
                Point3D point3D = new Point3D(XML.ParseDouble(vertexPoint, "X"),
                    XML.ParseDouble(vertexPoint, "Y"), XML.ParseDouble(vertexPoint, "Z"));
                mVertices.Add(point3D);
            }

            mThickness = XML.ParseDouble(xData, "Thickness");

            SetupBoundary();
        }

        /// <summary>
        /// Replaces this foundation's vertices and thickness with those of toCopy, keeping the same
        /// point objects. With privateAssign the geometry is rebuilt from the vertices, which also
        /// refreshes mNormal; otherwise the source compound polygon is cloned. A source with no
        /// geometry leaves this one with none as well.
        /// </summary>
        private void Copy(Foundation toCopy, bool privateAssign)
        {
            mVertices.Clear();
            foreach (IPoint3D i in toCopy.mVertices)
            {
                mVertices.Add(i);
            }
            mThickness = toCopy.mThickness;
            if (toCopy.mGeometry != null)
            {
                if (privateAssign)
                {
                    UpdateGeometry();
                }
                else
                {
                    mGeometry = new CompoundPolygon<IPolygon3D, IPolygon3D>(toCopy.mGeometry);
                }
            }
            else
            {
                mGeometry = null;
            }
        }

        /// <summary>
        /// Builds the outer polygon from mVertices. Each rebuild starts a fresh compound polygon
        /// holding only that boundary, so embedded areas added earlier are not kept. When the
        /// vertices don't form a polygon, mGeometry stays null and mNormal keeps its previous
        /// value.
        /// </summary>
        private void SetupBoundary()
        {
            mGeometry = null;

            Polygon3D poly = Polygon3D.TryConstructPolygon3D(mVertices);
            if (poly != null)
            {
                mGeometry = new CompoundPolygon<IPolygon3D, IPolygon3D>(poly);
                mNormal = poly.Normal.CartesianDirection(out bool success);
            }
        }

        private void UpdateGeometry(DataChangeEventArgs args = null)
        {
            SetupBoundary();
        }

        /// <summary>
        /// Builds a conservative outline around points in the plane of normalDirection. Each point
        /// is projected onto the two in-plane axes, and the four corners of a square 72 units wide
        /// centred on it go into a 2D convex hull. For one point at (10, 20) with a Z normal the
        /// hull is (46, 56), (-26, 56), (-26, -16), (46, -16). Every result point is placed at the
        /// normal coordinate of the first point.
        /// </summary>
        public static IPolygon3D CreateHullBoundary(IEnumerable<IPoint3D> points, Cartesian normalDirection)
        {
            // An empty sequence would also make the indexing at points.ToList()[0] throw.
            Debugging.AssertCondition(points != null && points.Count() > 0, "no points in CreateHullBoundary");
            Polygon3D retval = new Polygon3D();

            // create 2D hull using substantial margins so that area increases are never inside the hull
            // it's just a rule of thumb: this area is supposed to be conservative
            const double kNormalMultiplier = 36; // in inches
            // Local coordinates: x = aPlane, y = bPlane, z = normal
            Convex2DHull hull = new Convex2DHull(0);
            // Running bounding box of the projected points, used only when the hull has fewer than
            // three distinct corners.
            double aLowest = 1e20;
            double aHighest = -1e20;
            double bLowest = 1e20;
            double bHighest = -1e20;

            double normalPlane = points.ToList()[0].XYZ(normalDirection);

            GetLocalAxes(out IVector3D firstAxisV, out IVector3D secondAxisV, out IVector3D thirdAxisV, normalDirection);

            foreach (IPoint3D vertex in points)
            {
                // Dot products with the local axes; with a Z normal aCoord is X and bCoord is Y.
                double aCoord = firstAxisV.X * vertex.X + firstAxisV.Y * vertex.Y + firstAxisV.Z * vertex.Z;
                double bCoord = secondAxisV.X * vertex.X + secondAxisV.Y * vertex.Y + secondAxisV.Z * vertex.Z;

                // add four points offset from each point in each direction
                hull.AddPoint(aCoord + kNormalMultiplier, bCoord + kNormalMultiplier);
                hull.AddPoint(aCoord - kNormalMultiplier, bCoord + kNormalMultiplier);
                hull.AddPoint(aCoord - kNormalMultiplier, bCoord - kNormalMultiplier);
                hull.AddPoint(aCoord + kNormalMultiplier, bCoord - kNormalMultiplier);

                aLowest = Math.Min(aLowest, aCoord);
                aHighest = Math.Max(aHighest, aCoord);
                bLowest = Math.Min(bLowest, bCoord);
                bHighest = Math.Max(bHighest, bCoord);
            }

            // Hull is read and its value discarded; HPtArray is read only after this.
            _ = hull.Hull;

            List<Point3D> hullPoints = new List<Point3D>();

            int hullSize = hull.HPtArray.Count();
            // A hull that repeats its first point at the end is treated as closed, and the
            // duplicate is dropped so no corner appears twice.
            if (DoubleUtility.Equals(hull.HPtArray[0].X, hull.HPtArray[hullSize - 1].X) &&
                DoubleUtility.Equals(hull.HPtArray[0].Y, hull.HPtArray[hullSize - 1].Y))
            {
                hullSize--;
            }

            // Fallback rectangle: the bounding box widened by the margin on each side, listed
            // corner by corner around the box.
            if (hullSize < 3)
            {
                Point3D pt1 = @global(aLowest - kNormalMultiplier, bLowest - kNormalMultiplier, normalDirection, normalPlane);
                hullPoints.Add(pt1);
                Point3D pt2 = @global(aHighest + kNormalMultiplier, bLowest - kNormalMultiplier, normalDirection, normalPlane);
                hullPoints.Add(pt2);
                Point3D pt3 = @global(aHighest + kNormalMultiplier, bHighest + kNormalMultiplier, normalDirection, normalPlane);
                hullPoints.Add(pt3);
                Point3D pt4 = @global(pt1.X = aLowest - kNormalMultiplier, bHighest + kNormalMultiplier, normalDirection, normalPlane);
                hullPoints.Add(pt4);
            }
            else
            {
                for (int i = 0; i < hullSize; ++i)
                {
                    double aPlane = hull.HPtArray[i].X;
                    double bPlane = hull.HPtArray[i].Y;

                    Point3D pt = @global(aPlane, bPlane, normalDirection, normalPlane);
                    hullPoints.Add(pt);
                }
            }

            retval = new Polygon3D(hullPoints);
            return retval;
        }

        /// <summary>
        /// Projects local plane coordinates into a 3D point on the foundation's plane
        /// </summary>
        /// <param name="x">first local component of point</param>
        /// <param name="y">second local component of point</param>
        /// <returns>Point for use in polygon</returns>
        public Point3D global(double x, double y)
        {
            // The plane's position along the normal comes from the first boundary corner. x and y
            // are absolute along the local axes, not offset from the centroid as GetLocal's
            // results are.
            double normalCoordinate = mGeometry.Boundary.Corner(0).XYZ(mNormal);
            return global(x, y, mNormal, normalCoordinate);
        }
        /// <summary>
        /// Inverse of the GetLocalAxes mapping: for an X normal, x goes to Y and y to Z; for a Y
        /// normal, x goes to Z and y to X.
        /// </summary>
        static Point3D global(double x, double y, Cartesian normalDir, double normalCoordinate)
        {
            Point3D retval = new Point3D();
            switch (normalDir)
            {
                case Cartesian.X:
                    retval.X = normalCoordinate;
                    retval.Y = x;
                    retval.Z = y;
                    break;
                case Cartesian.Y:
                    retval.Y = normalCoordinate;
                    retval.Z = x;
                    retval.X = y;
                    break;
                case Cartesian.Z:
                    retval.Z = normalCoordinate;
                    retval.X = x;
                    retval.Y = y;
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Projects a 3D point into local coordinates
        /// </summary>
        /// <param name="pt">point to project</param>
        /// <param name="x">local x coordinate, relative to the centroid</param>
        /// <param name="y">local y coordinate, relative to the centroid</param>
        public void GetLocal(IPoint3D pt, out double x, out double y)
        {
            // Offset from the centroid, then dotted with the local in-plane axes; with a Z normal
            // and centroid (5, 5, 0), point (8, 1, 0) gives x = 3 and y = -4.
            Vector3D v = new Vector3D(pt.X - OutsideBoundary.Centroid.X,
                pt.Y - OutsideBoundary.Centroid.Y,
                pt.Z - OutsideBoundary.Centroid.Z);
            GetLocalAxes(out IVector3D xAxis, out IVector3D yAxis, out IVector3D _);
            x = xAxis.Dot(v);
            y = yAxis.Dot(v);
        }

        public LoadSource GetServiceCaseLoadSource(ServiceCase pSC)
        {
            return GetServiceCaseLoadSource(pSC.LoadSource, mNormal);
        }

        /// <summary>
        /// Expresses a directional load source in the foundation's local frame by permuting the
        /// direction vector's components the same way as GetLocalAxes, so for an X normal (1, 0, 0)
        /// becomes (0, 0, 1). The replacement must be the one source with matching seismic, wind
        /// and wind-on-ice flags and that vector; Single throws if there is none or more than one.
        /// Non-directional sources and a Z normal return initialSource unchanged.
        /// </summary>
        public static LoadSource GetServiceCaseLoadSource(LoadSource initialSource, Cartesian normal)
        {
            if (LoadUtilities.IsDirectionalSource(initialSource))
            {
                if(normal == Cartesian.X)
                {
                    IVector3D srcVector = LoadUtilities.SourceDirectionVector(initialSource);
                    Vector3D rotatedVector = new Vector3D(srcVector.Y, srcVector.Z, srcVector.X);

                    LoadSource match = LoadUtilities.Sources.Single(s =>
                        LoadUtilities.IsSeismic(initialSource) == LoadUtilities.IsSeismic(s) &&
                        LoadUtilities.IsWind(initialSource) == LoadUtilities.IsWind(s) &&
                        LoadUtilities.IsWindOnIce(initialSource) == LoadUtilities.IsWindOnIce(s) &&
                        IsSameVector(s, rotatedVector));

                    return match;
                }
                else if(normal == Cartesian.Y)
                {
                    IVector3D srcVector = LoadUtilities.SourceDirectionVector(initialSource);
                    Vector3D rotatedVector = new Vector3D(srcVector.Z, srcVector.X, srcVector.Y);

                    LoadSource match = LoadUtilities.Sources.Single(s =>
                        LoadUtilities.IsSeismic(initialSource) == LoadUtilities.IsSeismic(s) &&
                        LoadUtilities.IsWind(initialSource) == LoadUtilities.IsWind(s) &&
                        LoadUtilities.IsWindOnIce(initialSource) == LoadUtilities.IsWindOnIce(s) &&
                        IsSameVector(s, rotatedVector));

                    return match;
                }
            }
            return initialSource;
        }

        static bool IsSameVector(LoadSource s, IVector3D v)
        {
            return LoadUtilities.SourceDirectionVector(s).IsSameVector(v);
        }

        /// <summary>
        /// Shifts every vertex object in place, then rebuilds the boundary from the moved points.
        /// </summary>
        public void Move(double x, double y, double z)
        {
            foreach (Point3D pt in mVertices)
            {
                pt.X += x;
                pt.Y += y;
                pt.Z += z;
            }

            UpdateGeometry();
        }
    }
}
