/*
 * Draws an area load as 3D graphics and builds its on-screen labels. Colours, sizes and brushes
 * are static and shared by every instance; they are rebuilt by `UpdateStaticObjects` whenever the
 * preferences change, or on first use. `RefreshGeometry` gets the pressure extremes and scales
 * every magnitude by the largest absolute value. It then draws edge line loads along each area's
 * boundary and holes, plus a translucent triangulated cover whose height follows the pressure.
 * `Text` and `FlyOverText` use the same extremes to describe the load, or to report zero magnitude
 * or missing geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Meshing;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class AreaLoadVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Starts at 0, and `InitializeClass` treats a value of 0 or less as a sign that the shared
        /// objects have not been built yet.
        /// </summary>
        static int loadSize = 0;
        static Color loadColor;
        static Color fullLoadColor;
        static DiffuseMaterial loadCoverMaterial;

        /// <summary>
        /// These initial instances are built from a size of 0 and default colours;
        /// `UpdateStaticObjects` replaces them.
        /// </summary>
        public static PreferenceData loadPreferences = new PreferenceData(loadSize, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor));
        public static PreferenceData fullLoadPreferences = new PreferenceData(loadSize, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor));

        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// A static constructor subscribes exactly once per type, and the handler is static, so the
        /// event holds no reference to any instance.
        /// </summary>
        static AreaLoadVisual()
        {
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }
        /// <summary>
        /// Rebuilds every shared colour, brush and preference set from the current program
        /// preferences; existing visuals pick up the new objects only when they next read them.
        /// </summary>
        public static void UpdateStaticObjects()
        {
            loadSize = GraphicSizes.AreaLoadThickness;
            loadColor = ProgramColors.AreaLoadColorPreference.ColorValue.ToMediaColor();
            fullLoadColor = ProgramColors.FullBoundaryLoadColorPreference.ColorValue.ToMediaColor();
            loadPreferences = new PreferenceData(loadSize, new SolidColorBrush(loadColor), new SolidColorBrush(loadColor));
            fullLoadPreferences = new PreferenceData(loadSize, new SolidColorBrush(fullLoadColor), new SolidColorBrush(fullLoadColor));
            // The cover brush uses the area load colour at 35% opacity, so the slab shows through
            // the pressure surface.
            SolidColorBrush mat = new SolidColorBrush(loadColor);
            mat.Opacity = .35;
            loadCoverMaterial = new DiffuseMaterial(mat);

            // The selected brush comes from the area load colour at full opacity and is frozen,
            // which makes it read-only in WPF. One instance is assigned to both preference sets,
            // so selection looks the same for all-boundaries loads.
            var selectedBrush = loadPreferences.SelectedBrush.Clone();
            selectedBrush.Opacity = 1;
            selectedBrush.Freeze();
            loadPreferences.SelectedBrush = fullLoadPreferences.SelectedBrush = selectedBrush;
        }

        private AreaLoad mLoad;




        protected override void InitializeClass()
        {
            // Builds the shared objects lazily on the first instance, if no preference change has
            // done so yet.
            if (loadSize <= 0)
                UpdateStaticObjects();
        }

        public AreaLoadVisual(AreaLoad load, GraphicObjectLayer layer) : base(load, IXRARIX.UI.Graphics.BaseVisual3D.VisualObjectType.MODEL_OBJECT, layer)
        {
            mLoad = load;

            // The line view and the picture view share one pixel transform instance.
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.PIXEL_ALL_TRANFORM);
            pictureViewTransform = lineViewTransform;
        }

        public bool IsVisible
        {
            get
            {
                bool ret = false;
                // The visual counts as visible only when a visible service case exists and
                // contains this load; with no such case, the result is false.
                LoadCase sc = ModelFilter.Filter.VisibleServiceCase;
                if (sc != null)
                {
                    ret = sc.ContainsLoad(mLoad);
                }
                return ret;
            }
        }
        protected override PreferenceData Preferences
        {
            get
            {
                // All-boundaries loads get the separate full-boundary colour; every other load
                // type, and a null load, use the normal area load preferences.
                if (mLoad != null && mLoad.Type == AreaLoad.AreaLoadType.AllBoundariesLoad)
                    return fullLoadPreferences;
                return loadPreferences;
            }
        }


        protected override void RefreshGeometry()
        {
            // Drops the previously registered pixel transformations before `DrawArea` registers a
            // new one for the rebuilt cover.
            ClearPixelTransformations();

            lineViewVisuals.Children.Clear();
            //Load Lines
            double maxP;
            double minP;
            GetPressureExtremes(out maxP, out minP);
            // Line loads and the cover sit just above the slab's top face, at half the maximum
            // thickness; in the two line-view qualities they are drawn from z = 0 instead.
            double zTop = CB.Controller.Project.Model.Boundary.MaximumThickness / 2.0;
            if (DrawingQuality == GraphicObjectLayer.DrawingQualityType.LINE_VIEW_QUALITY ||
                DrawingQuality == GraphicObjectLayer.DrawingQualityType.TRANSPARENT_LINE_VIEW_QUALITY)
            {
                zTop = 0;
            }
            // Magnitudes are divided by the largest absolute extreme, so each factor falls in [-1,
            // 1]; for example, maxP 5 and minP -8 give max 8, and a corner at -8 becomes -1. When
            // max is 0, nothing is drawn, which also avoids dividing by zero.
            double max = Math.Max(Math.Abs(maxP), Math.Abs(minP));
            if (max > 0)
            {
                foreach (IMeshArea a in mLoad.Geometry)
                {
                    DrawLines(a.Boundary, max, zTop, ref lineViewVisuals);
                    foreach (IPolygon3D h in a.Holes)
                    {
                        DrawLines(h, max, zTop, ref lineViewVisuals);
                    }
                    DrawArea(a, max, zTop, ref lineViewVisuals);
                }
            }
            // The picture view reuses the same group, so both views show identical geometry.
            pictureViewVisuals = lineViewVisuals;
            base.RefreshGeometry();
        }


        private void DrawArea(IMeshArea ma, double max, double zTop, ref Model3DGroup group)
        {
            List<Point> boundary = ma.Boundary.CornerPoints.Select(p => new Point(p.X, p.Y)).ToList();
            List<List<Point>> holes = ma.Holes.Select(h => h.CornerPoints.Select(p => new Point(p.X, p.Y)).ToList()).ToList();

            List<Point> vertices;
            List<int> triangleIndices;
            // Triangulates the area in plan (XY only), with the holes cut out; Z is added
            // afterwards from the pressure.
            Triangulator.Triangulate(boundary, holes, out vertices, out triangleIndices);

            // A degenerate outline yields no triangles, and the cover is skipped while the edge
            // lines remain.
            if (vertices.Count < 3 || triangleIndices.Count < 1) { return; }

            // Gives one normalised pressure factor per triangulated vertex, in the same order as
            // `vertices`, which `Zip` below relies on.
            var pressureFactor = vertices.Select(p => new Core.Geometry.Point3D(p.X, p.Y)).Select(p => mLoad.MagnitudeAtPoint(p) / max).ToList();

            // Pairs each vertex with its factor and sets Z to `f(factor)` times the arrow length
            // in pixels; the Z scale below converts pixels to world units.
            IEnumerable<Point3D> GetPressureDimensions(IEnumerable<Point> points, Func<double, double> f)
            {
                return points.Zip(pressureFactor, (p, l) => new Point3D(p.X, p.Y, f(l) * BaseVisual3D.loadArrowPixelLength));
            }

            List<Point3D> verts3d = new List<Point3D>();

            // When `MoreLinq.Varies` reports varying factors, the height is the factor itself, or
            // factor + 1 if any factor is negative. For example, -0.5 and 1.0 become heights 0.5
            // and 2.0 arrow lengths, so the lowest point stays at or above the base. Otherwise
            // every vertex uses the absolute factor.
            verts3d.AddRange(GetPressureDimensions(vertices, f => MoreLinq.Varies(pressureFactor) ? (pressureFactor.All(v => v >= 0) ? 0 : 1) + f : Math.Abs(f)));

            //Now declare and initialize the point collection of positions
            Point3DCollection point3DCollection = new Point3DCollection();
            foreach (Point3D p in verts3d)
            {
                point3DCollection.Add(p);
            }

            // Declare a mesh geometry 3D object and set the collections
            // for positions and indices:
            MeshGeometry3D triangleMesh = new MeshGeometry3D()
            {
                Positions = point3DCollection
            };

            //Declare the integer collection geometry.TriangleIndices that represents 
            //clockwise list indices in vertex array (point3DCollection) to denote triangles:
            Int32Collection triangleIndicesCollection = new Int32Collection();
            foreach (int tri in triangleIndices)
            {
                triangleIndicesCollection.Add(tri);
            }

            triangleMesh.TriangleIndices = triangleIndicesCollection;

            // Now create a geometry model
            GeometryModel3D g = new GeometryModel3D(triangleMesh, loadCoverMaterial);
            // Scaling comes first and translation second: the pixel heights become world units via
            // `PixelSize`, and the surface is then lifted to zTop + 1, the same level as the edge
            // line loads.
            TranslateTransform3D translate = new TranslateTransform3D(0, 0, zTop + 1);
            translate.Freeze();
            ScaleTransform3D pixelTransformZ = new ScaleTransform3D(1, 1, BaseGraphics.PixelSize);
            pixelTransformZ.Freeze();
            Transform3DGroup tgroup = new Transform3DGroup();
            tgroup.Children.Add(pixelTransformZ);
            tgroup.Children.Add(translate);
            g.Transform = tgroup;
            RegisterZTransformation(g, 0);
            // Uses the same material on the back faces, so the cover stays visible when viewed
            // from below.
            g.BackMaterial = g.Material;

            group.Children.Add(g);
        }

        /// <summary>
        /// Draws one linear line load per polygon edge, using each corner's normalised magnitude as
        /// the edge's start and end values.
        /// </summary>
        private void DrawLines(IPolygon3D poly, double max, double zTop, ref Model3DGroup group)
        {
            int cornerCount = poly.CornerCount;
            double[] loads = new double[cornerCount];
            for (int i = 0; i < cornerCount; i++)
            {
                IPoint3D p = poly.Corner(i);
                loads[i] = mLoad.MagnitudeAtPoint(p);
            }
            // If any corner is negative, every arrow on this polygon gets an offset of one full
            // arrow length. This matches the +1 shift the cover gets when pressures change sign.
            bool antiParallel = false;
            for (int i = 0; i < cornerCount; i++)
            {
                loads[i] /= max;
                if (loads[i] < 0) { antiParallel = true; }
            }

            double z = zTop + 1;
            double arrowPixelLen = 0d;
            if (antiParallel)
                arrowPixelLen = BaseVisual3D.loadArrowPixelLength;

            for (int i = 0; i < cornerCount; i++)
            {
                // Wraps the last corner back to corner 0, so the closing edge is drawn; the next
                // argument is true only for that closing edge.
                int j = i + 1;
                if (j == cornerCount) j = 0;

                IPoint3D p0 = poly.Corner(i);
                IPoint3D p1 = poly.Corner(j);

                Point3D pt0 = new Point3D(p0.X, p0.Y, z);
                Point3D pt1 = new Point3D(p1.X, p1.Y, z);

                CreateLinearLineLoad(
                    pt0,
                    pt1,
                    i == (cornerCount - 1),
                    loads[i],
                    loads[j],
                    LoadDirection,
                    ref group,
                    1,
                    false,
                    true,
                    arrowPixelLen);
            }
        }

        /// <summary>
        /// Left empty so the base class does not rescale the load graphics.
        /// </summary>
        protected override void SetTransformation(ETGraphicChangeType type = ETGraphicChangeType.Everything)
        {
            //We don't want to resize load size
        }

        private Vector3D LoadDirection
        {
            // Loads are drawn along +Z in the model.
            get { return new Vector3D(0, 0, 1); }
        }

        /// <summary>
        /// Scans every point of every area, including hole points, for the largest and smallest
        /// magnitudes; a null geometry reports both as 0.
        /// </summary>
        private void GetPressureExtremes(out double maxP, out double minP)
        {
            if (mLoad.Geometry != null)
            {
                maxP = double.MinValue;
                minP = double.MaxValue;
                foreach (IMeshArea a in mLoad.Geometry)
                {
                    foreach (IPoint3D p in a.AllPoints)
                    {
                        double d = mLoad.MagnitudeAtPoint(p);
                        if (d > maxP) { maxP = d; }
                        if (d < minP) { minP = d; }
                    }
                }
            }
            else
            {
                maxP = 0;
                minP = 0;
            }
        }

        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> list = new List<GraphicText>();
                // Labels appear only when the filter asks for load values and the load has
                // geometry.
                if (ModelFilter.Filter.ShowLoadValues)
                {
                    if (mLoad.Geometry != null)
                    {
                        double maxP;
                        double minP;
                        GetPressureExtremes(out maxP, out minP);
                        // A load whose extremes are both zero gets no label.
                        if (!(DoubleUtility.IsZero(Math.Abs(maxP)) && DoubleUtility.IsZero(Math.Abs(minP))))
                        {
                            // A uniform load shows one value, and a varying load shows "min ->
                            // max"; for example, extremes of 2 and 5 print the minimum, then "->",
                            // then the maximum.
                            string s = Unit.show(ETUnit.PRESSURE_UNIT, minP, ETUnitFormat.NICE_UNIT);

                            if (DoubleUtility.Equals(maxP, minP) == false)
                            {
                                s = s + " -> " + Unit.show(ETUnit.PRESSURE_UNIT, maxP, ETUnitFormat.NICE_UNIT);
                            }

                            GraphicText gt = new GraphicText();
                            gt.Paragraph = new[] { String.Empty, String.Empty };
                            gt.Paragraph[0] = s;
                            gt.Paragraph[1] = "Resultant: " + Unit.show(ETUnit.FORCE_UNIT, mLoad.CalculateResultant(), ETUnitFormat.NICE_UNIT);

                            // The label is added only when a centroid exists. It sits over the
                            // centroid, one arrow length above the top face, converted to world
                            // units.
                            if (mLoad.FullAreaCentroid != null)
                            {
                                double zTop = CB.Controller.Project.Model.Boundary.MaximumThickness / 2.0;
                                gt.Location3D = new Point3D(mLoad.FullAreaCentroid.X, mLoad.FullAreaCentroid.Y, zTop + BaseVisual3D.loadArrowPixelLength * BaseGraphics.PixelSize);
                                // Text runs along the global X axis.
                                IVector3D glyphVector = new Core.Geometry.Vector3D(1, 0, 0);
                                gt.Vector = glyphVector;

                                list.Add(gt);
                            }
                        }
                    }
                }
                return list;
            }
        }


        public override string FlyOverText
        {
            get
            {
                // Builds a multi-line tooltip, starting with the parent service case name.
                string flyOverString = "Area Load, Service Case: " + mLoad.Parent.Name;

                if (mLoad.Geometry != null)
                {
                    double maxP;
                    double minP;
                    GetPressureExtremes(out maxP, out minP);
                    if (!(DoubleUtility.IsZero(Math.Abs(maxP)) && DoubleUtility.IsZero(Math.Abs(minP))))
                    {
                        // A uniform load lists one pressure. Linear loads list start and end
                        // pressures plus the start and end coordinates, along Y for `LinearY` and
                        // along X otherwise.
                        if (mLoad.PressureLoadType == AreaLoad.PressureType.Uniform)
                        {
                            flyOverString += "\n Uniform Pressure: " + Unit.show(ETUnit.PRESSURE_UNIT, mLoad.StartPressure, ETUnitFormat.NICE_UNIT);
                        }
                        else
                        {
                            flyOverString += "\n Start Pressure: " + Unit.show(ETUnit.PRESSURE_UNIT, mLoad.StartPressure, ETUnitFormat.NICE_UNIT);
                            flyOverString += "\n End Pressure: " + Unit.show(ETUnit.PRESSURE_UNIT, mLoad.EndPressure, ETUnitFormat.NICE_UNIT);
                            string startEndVariable = "X";
                            if
                                (mLoad.PressureLoadType == AreaLoad.PressureType.LinearY)
                            {
                                startEndVariable = "Y";
                            }
                            flyOverString += "\n Start " + startEndVariable + ": " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, mLoad.Start, ETUnitFormat.NICE_UNIT);
                            flyOverString += "\n End " + startEndVariable + ": " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, mLoad.End, ETUnitFormat.NICE_UNIT);
                        }
                        // Moments are listed only when they are non-zero.
                        if (mLoad.Mx.NotZero())
                        {
                            flyOverString += "\n Mx: " + Unit.show(ETUnit.MOMENT_UNIT, mLoad.Mx, ETUnitFormat.NICE_UNIT);
                        }
                        if (mLoad.My.NotZero())
                        {
                            flyOverString += "\n My: " + Unit.show(ETUnit.MOMENT_UNIT, mLoad.My, ETUnitFormat.NICE_UNIT);
                        }
                        flyOverString += "\n Resultant Load: " + Unit.show(ETUnit.FORCE_UNIT, mLoad.CalculateResultant(), ETUnitFormat.NICE_UNIT);

                    }
                    else
                    {
                        // Reached when both pressure extremes are zero; the moments and resultant
                        // are not listed in this case.
                        flyOverString += "\n Load Magnitude is zero";
                    }

                }
                else
                {
                    flyOverString += "\n Load Geometry is not defined";
                }
                return flyOverString;
            }
        }

    }
}
