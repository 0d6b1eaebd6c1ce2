/*
 * Draws a concrete-bending area as a WPF 3D visual and supplies its label and hover text. In line
 * view the area is a thin slab with an outline; in picture view it is extruded to the model
 * thickness with a wireframe. RefreshGeometry and SetTransformation call CreateGeometry, which
 * gets its pieces from PictureDrawingMesh. That method clips this area's outline by every other
 * area, adds overlaps with other solid areas, drops pieces lying in holes, optionally shrinks each
 * piece, attaches merged contained boundaries as holes, and meshes it in 2D. Colors, sizes and
 * opacities are static and shared by all instances, reloaded by UpdateStaticObjects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Mesher;
using IXRARIX.Data.Materials;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.ConcreteBending.Data;
using static IXRARIX.UI.Graphics.GraphicObjectLayer;
using Point3D = System.Windows.Media.Media3D.Point3D;
// ReSharper disable SuggestVarOrType_SimpleTypes SuggestVarOrType_Elsewhere

namespace IXRARIX.ConcreteBending.Graphics
{
    public class AreaVisual : CBBaseVisual3D
    {
        /// <summary>
        /// The area this visual draws; Preferences tolerates null, but the geometry and text
        /// members read it without a check.
        /// </summary>
        private Area mArea;
        /// <summary>
        /// Zero means the static preferences are not loaded yet; InitializeClass and Preferences
        /// call UpdateStaticObjects while it is still zero.
        /// </summary>
        static int areaSize = 0;
        static double normalOpacity = 0.5;
        static double holeOpacity = 0.25;
        static System.Windows.Media.Color areaColor;
        static System.Windows.Media.Color areaHoleColor;
        static System.Windows.Media.Color areaHighlightColor;
        static System.Windows.Media.Color areaHighlightBorderColor;
        /// <summary>
        /// A single preference object shared by every AreaVisual; Preferences edits its brushes in
        /// place depending on whether the queried area is a hole.
        /// </summary>
        static PreferenceData areaPreferences;
        static public Brush highlightBorderBrush;

        // static method that allows the program to update the color of the object and the 
        // attributes.  Used by Style command

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            // Reloads the shared colors and sizes whenever the global preferences change.
            UpdateStaticObjects();
        }
        static AreaVisual()
        {
            // The color fields still hold default Color values here, so these brushes are
            // placeholders until UpdateStaticObjects replaces them.
            areaPreferences = new PreferenceData(areaSize, new SolidColorBrush(areaColor),
                                                 new SolidColorBrush(areaColor), normalOpacity,
                                                 new SolidColorBrush(areaHighlightColor),
                                                 0.0);
            highlightBorderBrush = new SolidColorBrush(areaHighlightBorderColor);
            // Static subscription, made once per process, so every later preference change reaches
            // all areas.
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        public static void UpdateStaticObjects()
        {
            // Setting areaSize to the configured thickness also marks the statics as loaded.
            areaSize = GraphicSizes.AreaThickness;
            areaColor = ProgramColors.ConcreteBoundaryColorPreference.ColorValue.ToMediaColor();
            areaHoleColor = ProgramColors.AreaHoleColorPreference.ColorValue.ToMediaColor();
            areaHighlightColor = ProgramColors.HighlightedColorPreference.ColorValue.ToMediaColor();
            // The highlight border uses the same preference as the highlight fill, so both always
            // get one color.
            areaHighlightBorderColor = ProgramColors.HighlightedColorPreference.ColorValue.ToMediaColor();
            

            // A fresh object replaces the shared one, dropping any hole brushes that Preferences
            // swapped in.
            areaPreferences = new PreferenceData(areaSize, new SolidColorBrush(areaColor),
                                                 new SolidColorBrush(areaColor), normalOpacity,
                                                 new SolidColorBrush(areaHighlightColor),
                                                 0.5);

            highlightBorderBrush = new SolidColorBrush(areaHighlightBorderColor);
        }

        public AreaVisual(Area a, GraphicObjectLayer myLayer) : base(a, VisualObjectType.MODEL_OBJECT, myLayer)
        {
            mArea = a;
            // Line view and picture view share one transform instance, so a centroid set on either
            // applies to both.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.OFFSET_TRANSFORM);
            pictureViewTransform = lineViewTransform;
        }

        protected override void InitializeClass()
        {
            if (areaSize == 0)
                UpdateStaticObjects();
        }

        /// <summary>
        /// Returns the shared preferences, recolored for a hole or a solid area before returning.
        /// </summary>
        protected override PreferenceData Preferences
        {
            get
            {
                if (areaSize == 0)
                    UpdateStaticObjects();

                if (mArea != null)
                {
                    var brushColor = areaColor;
                    var opacity = normalOpacity;
                    if (mArea.IsHole)
                    {
                        brushColor = areaHoleColor;
                        opacity = holeOpacity;
                    }

                    // Brushes are rebuilt only when the color differs, so alternating hole and
                    // solid areas swaps them each time. Example: after a hole was drawn,
                    // NormalBrush holds the hole color, so a solid area gets a new brush in
                    // areaColor with opacity 0.5. If both colors are equal, no rebuild happens and
                    // the opacity stays as it was.
                    if (areaPreferences.NormalBrush.Color != brushColor)
                    {
                        areaPreferences.NormalBrush = new SolidColorBrush(brushColor);
                        areaPreferences.NormalBrush.Opacity = opacity;
                        if (areaPreferences.MaterialBrush == null ||
                            areaPreferences.MaterialBrush.Color != brushColor)
                            areaPreferences.MaterialBrush = new SolidColorBrush(brushColor);
                        areaPreferences.MaterialBrush.Opacity = opacity;
                        // The line brush shares the normal brush, so outlines take the same color
                        // and opacity.
                        areaPreferences.LineBrush = areaPreferences.NormalBrush;
                    }
                }

                return areaPreferences;
            }
        }

        /// <summary>
        /// Shrink factor passed to Shrink for each drawn piece when the filter's ShowAreaShrink
        /// option is on.
        /// </summary>
        const double DrawnShrink = 0.15;

        // ok everything is in XY plane with +Z = up
        private void CreateGeometry() 
        {
            var drawingShrink = ModelFilter.Filter.ShowAreaShrink ? DrawnShrink : 0;

            // A new plane model is built on every call; the old one goes out with the cleared
            // children.
            lineViewPlane = new GeometryModel3D();
            ClearPixelTransformations();

            if (DrawingQuality == DrawingQualityType.LINE_VIEW_QUALITY ||
                DrawingQuality == DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                lineViewVisuals.Children.Clear();

                // PictureDrawingMesh catches its own exceptions and then returns an empty list, so
                // a failed clip or mesh draws no plane here, but the outline is still added below.
                IEnumerable<BasicMesh> lineMeshes = PictureDrawingMesh(drawingShrink);
                if (lineMeshes != null)
                {
                    MeshGeometry3D totalGeometry = new MeshGeometry3D();

                    foreach (BasicMesh area in lineMeshes)
                    {
                        IPolygon3D firstBoundary = area.FirstElementBoundary;
                        // Each piece becomes a slab 0.01 thick; the zOffset of -0.005 is half that
                        // length. The winding flag follows the orientation of the piece's first
                        // element boundary.
                        var geometry = CreateExtrudedMeshGeometry(area.Nodes.Select(n => new System.Windows.Point(n.X, n.Y)).ToList(), area.Elements,
                                                    !firstBoundary.HasClockwiseOrdering, true, extrudeLength: 0.01, 
                                                                  extrudeTrueLength: true, zOffset: -0.005);
                        // All pieces merge into one geometry, so the line view holds a single
                        // plane model.
                        MergeMeshGeometries(geometry, ref totalGeometry);
                    }

                    // Material must be set before it is read for the front and back faces.
                    SetMaterial(false);

                    lineViewPlane.Geometry = totalGeometry;
                    lineViewPlane.Material = this.Material;
                    // The same material on the back faces keeps the slab visible from below.
                    lineViewPlane.BackMaterial = this.Material;
                    List<Point3D> Points = new List<Point3D>();
                    // The outline comes from the area's full outside boundary, not from the
                    // clipped pieces.
                    foreach (var p in mArea.OutsideBoundary.CornerPoints)
                        Points.Add(new Point3D(p.X, p.Y, p.Z));

                    CreateLines(Points, UnitLine, ref lineViewVisuals);
                    lineViewVisuals.Children.Add(lineViewPlane);
                    lineViewVisuals.Transform = lineViewTransform.Transform;
                }
            }
            else
            {
                // In picture view each meshed piece becomes its own model with its own extrusion.
                var pictureMeshes = PictureDrawingMesh(drawingShrink);
                pictureViewVisuals.Children.Clear();

                foreach (BasicMesh area in pictureMeshes)
                {
                    IPolygon3D firstElementBoundary = area.FirstElementBoundary;
                    // triangulate
                    var geometry = new GeometryModel3D();
                    var points = area.Nodes.Select(n => new System.Windows.Point(n.X, n.Y)).ToList();
                    // Thickness is sampled once per piece, at the centroid of its first element
                    // boundary.
                    var thicknesses = Thickness(firstElementBoundary.Centroid);
                    geometry.Geometry = CreateExtrudedMeshGeometry(points, area.Elements,
                                                                   !firstElementBoundary.HasClockwiseOrdering, true, extrudeLength: thicknesses, extrudeTrueLength: true);
                    geometry.Material = this.Material;

                    pictureViewVisuals.Children.Add(geometry);
                }

                // The wireframe spans the mesh thickness centered on z = 0; for a thickness of 0.2
                // it runs from z = -0.1 to z = 0.1.
                var basePoints = mArea.OutsideBoundary.CornerPoints.Select(p => new System.Windows.Point(p.X, p.Y)).ToList();
                var thickness = mArea.Mesh.Thickness;
                AddWireFrame(new List<List<System.Windows.Point>> { basePoints },
                             p1: new Point3D(0, 0, -thickness / 2), p2: new Point3D(0, 0, thickness / 2),
                             ylocal: new IXRARIX.Core.Geometry.Vector3D(0, 1, 0),
                             reduceExtrusions: mArea.Type == Area.AreaType.Circle);
                pictureViewVisuals.Transform = pictureViewTransform.Transform;
            }
        }

        private double Thickness(IPoint3D point)
        {
            // Holes use a fixed 0.5 extrusion; solid areas ask the project model for the thickness
            // at the point.
            return mArea.IsHole ? 0.5 : CB.Controller.Project.Model.Thickness(point);
        }

        public static IVector3D GraphicsSpanDirection(Area a)
        {
            // The first side of the outside boundary sets the label direction and the direction
            // shown in the fly-over text.
            return a.OutsideBoundary.Side(0);
        }

        protected override void RefreshGeometry()
        {
            // Geometry is rebuilt before the base refresh, and snap points are updated last from
            // the new state.
            CreateGeometry();
            base.RefreshGeometry();
            UpdateSnapPoints();
        }

        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            Transform.Freeze();
            // Only the transform of the current quality gets the centroid, but both fields hold
            // one instance set in the constructor.
            if (DrawingQuality == DrawingQualityType.PICTURE_VIEW_QUALITY)
                pictureViewTransform.Centroid = new System.Windows.Media.Media3D.Vector3D(mArea.Centroid.X,
                                                             mArea.Centroid.Y,
                                                             mArea.Centroid.Z);
            else
                lineViewTransform.Centroid = new System.Windows.Media.Media3D.Vector3D(mArea.Centroid.X,
                                                          mArea.Centroid.Y,
                                                          mArea.Centroid.Z);
            base.SetTransformation(type);
            // Geometry is rebuilt only for full, freeze-point or property changes; other change
            // types keep the existing meshes.
            if (type == ETGraphicChangeType.Everything ||
                type == ETGraphicChangeType.FreezePoint ||
                type == ETGraphicChangeType.Properties)
                CreateGeometry();
        }

        /// <summary>
        /// Yields at most one text item, at the area centroid and aligned with the span direction,
        /// with one paragraph line per non-empty buffer; both buffers empty gives an empty list.
        /// </summary>
        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> getCurrText = new List<GraphicText>();

                GetAreaPropertyBuffers(out string buf1, out string buf2);
                if (buf1.Length > 0 || buf2.Length > 0)
                {
                    GraphicText gt = new GraphicText();
                    gt.Vector = GraphicsSpanDirection(mArea);

                    Point3D point = new Point3D(mArea.Centroid.X, mArea.Centroid.Y, mArea.Centroid.Z);
                    gt.LineSpacing = 0.0;
                    gt.Location3D = point;
                    if (buf1.Length > 0 && buf2.Length > 0)
                    {
                        gt.Paragraph = new string[2];
                        gt.Paragraph[0] = buf1;
                        gt.Paragraph[1] = buf2;
                        getCurrText.Add(gt);
                    }
                    else if (buf1.Length > 0)
                    {
                        gt.Paragraph = new string[1];
                        gt.Paragraph[0] = buf1;
                        getCurrText.Add(gt);
                    }
                    else if (buf2.Length > 0)
                    {
                        gt.Paragraph = new string[1];
                        gt.Paragraph[0] = buf2;
                        getCurrText.Add(gt);
                    }
                }

                return getCurrText;
            }
        }

        /// <summary>
        /// This function draws the appropriate area properties in either the line graphics
        /// or the text.
        /// </summary>
        void GetAreaPropertyBuffers(out string buf1, out string buf2)
        {
            // Items are added in a fixed order: name, gross area, then material, weight and
            // thickness for solid areas only. Each enabled item goes to addToBuffers with both
            // buffers, the running count and the 256 limit.
            buf1 = "";
            buf2 = "";
            int count = 1;  // newline counter
            const int maxStringLen = 256;
            var modelFilter = ModelFilter.Filter;
            var resultFilter = ResultFilter.Filter;
            var unitUsePreference = ETShowUnit.SHOW_UNIT;
            string buf;

            if (modelFilter.ShowAreaName)
            {
                string s = mArea.Name;
                addToBuffers(ref buf1, ref buf2, maxStringLen, ref count, s);
            }

            if (modelFilter.ShowAreaArea)
            {
                buf = "A(gross)=" + Unit.show(ETUnit.AREA_LARGE_UNIT, mArea.GrossArea,
                    ETUnitFormat.NICE_UNIT, -1, unitUsePreference);
                addToBuffers(ref buf1, ref buf2, maxStringLen, ref count, buf);
            }

            // Holes show only their name and gross area.
            if (!mArea.IsHole)
            {
                if (modelFilter.ShowAreaMaterial)
                    addToBuffers(ref buf1, ref buf2, maxStringLen, ref count, Concrete.ShortName);

                if (modelFilter.ShowAreaWeight)
                {
                    // Weight comes from the meshed area and the unit weight of the project's
                    // concrete.
                    buf = "W=" + Unit.show(ETUnit.FORCE_UNIT, mArea.MeshedWeight(Concrete.Gamma),
                            ETUnitFormat.NICE_UNIT, -1, unitUsePreference);
                    addToBuffers(ref buf1, ref buf2, maxStringLen, ref count, buf);
                }

                if (modelFilter.ShowAreaThickness)
                {
                    buf = "T=" + Unit.show(ETUnit.LENGTH_SMALL_UNIT, mArea.Mesh.Thickness,
                            ETUnitFormat.NICE_UNIT, -1, unitUsePreference);
                    addToBuffers(ref buf1, ref buf2, maxStringLen, ref count, buf);
                }
            }
        }

        public override string FlyOverText
        {
            get
            {
                string str = "Area: " + dataObject.Name + ", ";
                str += Unit.show(ETUnit.AREA_LARGE_UNIT, mArea.GrossArea,
                    ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
                str += " Local Direction " + GraphicsSpanDirection(mArea).PrintVector();

                // Plate details appear only for areas with AutoMeshPlates set; holes then show "
                // Hole" instead.
                if (mArea.AutoMeshPlates)
                {
                    if (!mArea.IsHole)
                        str += "\n" + " Meshed Plates: " +
                                "Material " + Concrete.ShortName + ",  " +
                                "Thickness " + Unit.show(ETUnit.LENGTH_SMALL_UNIT,
                                    mArea.Mesh.Thickness, ETUnitFormat.NICE_UNIT,
                                    -1, ETShowUnit.SHOW_UNIT);
                    else
                        str += "\n" +
                               " Hole";
                }
                return str;
            }
        }

        /// <summary>
        /// Every area uses the one concrete held by the project model.
        /// </summary>
        Concrete Concrete => CB.Controller.Project.Model.Concrete;

        IReadOnlyList<BasicMesh> PictureDrawingMesh(double shrinkFactor)
        {
            try
            {
                // Deferred query, so it is enumerated again for the hole list and for the solid
                // list.
                var otherAreas = CB.Controller.Project.Areas.Where(a => a != mArea);

                var otherHoles = otherAreas.Where(a => a.IsHole).Select(a => a.OutsideBoundary).ToImmutableList();
                var otherBoundaries = otherAreas.Where(a => !a.IsHole).Select(a => a.OutsideBoundary).ToImmutableList();
                // Holes come first, then solid areas; this list is both the clipping set and the
                // source of hole candidates.
                var otherAreaBoundaries = otherHoles.Concat(otherBoundaries).ToImmutableList();

                // Clipped pieces are this outline minus the other areas; overlaps are
                // intersections with other solid areas minus the other holes.
                var clippedBoundaries = ClipBoundary(otherAreaBoundaries);
                var overlaps = Overlaps(otherBoundaries, otherHoles);

                // Pieces repeated at the same location are kept once, pieces inside another hole
                // are dropped, and pieces that fail to mesh are filtered out.
                return clippedBoundaries.Concat(overlaps)
                                        .Distinct(IPolygon3DExtensions.LocationEqual)
                                        .Where(boundary => !InAHole(boundary, otherHoles))
                                        .Select(boundary => MakeMeshArea(boundary, shrinkFactor, otherAreaBoundaries))
                                        .Select(meshArea => MeshIt(meshArea))
                                        .Where(mesh => mesh != null)
                                        .ToImmutableList();
            }
            catch
            {
                // Any exception in clipping, shrinking or meshing means nothing is drawn for this
                // area.
                return ImmutableList<BasicMesh>.Empty;
            }            
        }

        private ImmutableList<IPolygon3D> ClipBoundary(ImmutableList<IPolygon3D> otherBoundaries)
        {
            // Starts with this area's outline as a one-element list.
            ImmutableList<IPolygon3D> boundaries = mArea.OutsideBoundary.SequenceOne<IPolygon3D>().ToImmutableList();
            // holes don't need to be clipped
            return mArea.IsHole ? boundaries : Clip(boundaries, otherBoundaries);
        }

        static ImmutableList<IPolygon3D> Clip(ImmutableList<IPolygon3D> boundary, ImmutableList<IPolygon3D> holes)
        {
            // Repeats single clips until a pass changes nothing, returning the last list that
            // changed.
            return WorkWhileChanging(boundary, x => ToFirstClip(x, holes));
        }

        static ImmutableList<IPolygon3D> ToFirstClip(ImmutableList<IPolygon3D> boundary, ImmutableList<IPolygon3D> holes)
        {
            // Returns right after the first hole and boundary pair that clips, so each pass
            // changes one piece; null means no pair clipped and ends WorkWhileChanging.
            foreach (var hole in holes)
            {
                foreach (var bndry in boundary)
                {
                    var clipped = Clip(bndry, hole);
                    if (clipped != null)
                        return UpdateBoundary(boundary, bndry, clipped);
                }
            }

            return null;
        }

        /// Note that there might be no clipping required so return "null"    
        static ImmutableList<IPolygon3D> Clip(IPolygon3D a, IPolygon3D b)
        {
            // A CLIPPED result counts only if the area changed; otherwise, when the containment
            // test on b and a passes, an empty list removes the piece entirely. Null leaves it
            // unchanged.
            ETClipResult result = Polygon3DClipper.Default.HoleOrClip(a, b, out List<Polygon3D> legs);
            if (result == ETClipResult.CLIPPED)
            {
                if (SignificantChange(a, legs))
                    return ImmutableList.CreateRange<IPolygon3D>(legs);
            }
            else if (Polygon3DClipper.Default.IsPolygonContained(b, a, true))
                return ImmutableList<IPolygon3D>.Empty;
            return null;
        }

        /// The resultant legs together differ in area from the original polygon.
        static bool SignificantChange(IPolygon3D one, IEnumerable<IPolygon3D> two)
        {
            // Legs whose summed area equals the original within the 0.01 tolerance are treated as
            // no clip, so that step is not reported as a change.
            return !one.Area.EqualsWithTolerance(two.Sum(p => p.Area), 0.01);
        }

        private static ImmutableList<IPolygon3D> UpdateBoundary(ImmutableList<IPolygon3D> current, IPolygon3D remove, ImmutableList<IPolygon3D> add)
        {
            // Swaps the clipped polygon for its legs, appended at the end of the list.
            return ImmutableList.ToImmutableList(current).Remove(remove).AddRange(add);
        }

        ImmutableList<IPolygon3D> MergeHoles(ImmutableList<IPolygon3D> shapes)
        {
            // Merges pairs repeatedly until no pair merges, leaving disjoint shapes.
            return WorkWhileChanging(shapes, ToFirstMerge);
        }

        ImmutableList<IPolygon3D> ToFirstMerge(ImmutableList<IPolygon3D> shapes)
        {
            // Scans pairs with i < j; the first pair that merges is removed and its merged shape
            // is appended, and a pass with no merges returns null.
            for (int i = 0; i < shapes.Count; ++i)
            {
                var one = shapes[i];
                for (int j = i + 1; j < shapes.Count; ++j)
                {
                    var two = shapes[j];
                    var merged = Merge(one, two);
                    if (merged != null)
                    {
                        return ImmutableList.ToImmutableList(shapes).Remove(one).Remove(two).Add(merged);
                    }
                }
            }

            return null;
        }

        static IPolygon3D Merge(IPolygon3D a, IPolygon3D b)
        {
            // Only the first merged polygon is kept.
            if (Polygon3DClipper.Default.Merge(a, b, out var merged, true))
                return merged.First();
            return null;
        }

        private static ImmutableList<IPolygon3D> WorkWhileChanging(ImmutableList<IPolygon3D> initial,
                                                                   Func<ImmutableList<IPolygon3D>, ImmutableList<IPolygon3D>> worker)
        {
            // Returns the last non-null list: initial if the first worker call gives null, and
            // null only when initial is null.
            ImmutableList<IPolygon3D> interim = null;
            ImmutableList<IPolygon3D> latest = initial;
            while (latest != null)
            {
                interim = latest;
                latest = worker(interim);
            }

            return interim;
        }

        ImmutableList<IPolygon3D> Overlaps(ImmutableList<IPolygon3D> otherBoundaries,
                                           ImmutableList<IPolygon3D> otherHoles)
        {
            // Holes have no overlaps; for a solid area the intersections with other solid areas
            // are then clipped by the other holes.
            return mArea.IsHole
                ? ImmutableList<IPolygon3D>.Empty
                : Intersect(mArea.OutsideBoundary, otherBoundaries)
                    .Map(intersections => Clip(intersections, otherHoles));
        }

        static ImmutableList<IPolygon3D> Intersect(IPolygon3D boundary, ImmutableList<IPolygon3D> otherBoundaries)
        {
            // Collects the intersection legs with every other boundary; boundaries that do not
            // intersect add nothing.
            return otherBoundaries.SelectMany(area => Intersect(boundary, area))
                                  .ToImmutableList();
        }

        static ImmutableList<IPolygon3D> Intersect(IPolygon3D b1, IPolygon3D b2)
        {
            return Polygon3DClipper.Default.Intersect(b1, b2, out var legs)
                ? ImmutableList.CreateRange<IPolygon3D>(legs)
                : ImmutableList<IPolygon3D>.Empty;
        }

        static bool InAHole(IPolygon3D boundary, ImmutableList<IPolygon3D> holes)
        {
            // True when any hole passes the containment test against the piece; such pieces are
            // not drawn.
            return holes.Any(hole => Polygon3DClipper.Default.IsPolygonContained(hole, boundary, true));
        }

        MeshArea MakeMeshArea(IPolygon3D boundary, double shrinkFactor, ImmutableList<IPolygon3D> holes)
        {
            // Candidates include both holes and other solid outlines, since the caller passes the
            // combined list; those inside the piece are merged and then added as holes.
            var area = MakeMeshArea(boundary, shrinkFactor);
            var wanted = holes.Where(h => area.BoundaryContains(h))
                              .ToImmutableList();
            foreach (var polygon in MergeHoles(wanted))
                area.AddHole(polygon);
            return area;
        }

        MeshArea MakeMeshArea(IPolygon3D boundary, double shrinkFactor)
        {
            // A zero factor keeps the boundary as is; otherwise the piece is shrunk before
            // orientation.
            return (shrinkFactor.IsZero()
                        ? boundary
                        : boundary.Shrink(shrinkFactor))
                .Map(shrunk => MakeOrientedMeshArea(shrunk));
        }

        private static BasicMesh MeshIt(MeshArea area)
        {
            // A failed mesh returns null; a successful one is frozen before BasicMesh.TryConstruct
            // wraps it.
            if (Mesher2D.Mesh(area, out Mesh mesh))
            {
                mesh.Freeze();
                return BasicMesh.TryConstruct(mesh);
            }

            return null;
        }

        MeshArea MakeOrientedMeshArea(IPolygon3D shrunk)
        {
            // Clockwise outlines are reversed on a new Polygon3D built from them, so the mesh area
            // always gets counterclockwise corners.
            return (shrunk.HasClockwiseOrdering
                        ? new Polygon3D(shrunk).Tee(p => p.ReverseCorners())
                        : shrunk)
                .Map(NewMeshArea);
        }

        MeshArea NewMeshArea(IPolygon3D bndry)
        {
            // Each mesh area carries the source area's ID and name with the given outline; holes
            // are added afterwards through AddHole.
            return new MeshArea(mArea.ID, mArea.Name, bndry, null, 1.0);
        }
    }
}
