using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Ab3d.Meshes;
using Ab3d.Visuals;
using Ab3d.Cameras;

using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Grids;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Graphics.Grids
{
    /// <summary>
    /// This class renders the Grids (grids are a set of points to build a workplane in IXRARIX).
    /// </summary>
    public class GraphicGrids : Ab3d.Visuals.MultiLineVisual3D
    {
        #region Fields

        public static int AdornerPixelSize;
        public static Color AdornerBrushColor;
        private static GeometryModel3D Adorner = null;
        public static byte AlphaChannel = 110;

        private Visibility mVisibility;
        private ModelVisual3D mGridPoints;

        #endregion

        #region Properties

        public Visibility Visibility
        {
            get { return mVisibility; }
            set
            {
                // Only Hidden triggers a clear. Setting Visible again does not restore the line
                // colour, so a later redraw is needed for that.
                if (mVisibility != value)
                {
                    mVisibility = value;
                    if (value == Visibility.Hidden)
                    {
                        Children.Clear();
                        this.LineColor = Colors.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// the point adorners associated with the grid.
        /// </summary>
        public ModelVisual3D GridPoints
        {
            get { return mGridPoints; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Both hit-test planes and spheres share one frozen transparent material. They can be
        /// picked by the mouse but are never seen, and freezing lets them share it without copying.
        /// </summary>
        private static readonly Lazy<DiffuseMaterial> mMaterial = new Lazy<DiffuseMaterial>(() =>
            {
                DiffuseMaterial ret = new DiffuseMaterial(Brushes.Transparent);
                ret.Freeze();
                return ret;
            });

        /// <summary>
        /// handler for the BaseGraphics.PreferencesChangedEvent event.
        /// if the user changes any preferences, the graphics will update. 
        /// if the user changes a preference that doesn't affect the graphics, no harm done... 
        /// </summary>
        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        /// <summary>
        /// Static constructor, called once, loads the Grid Point graphics member and wires up the PreferenceChangeEvent.
        /// </summary>
        static GraphicGrids()
        {
            // The static event keeps a reference to this handler for the life of the process. Any
            // preference change rebuilds the adorner at pixel size 1.
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
            UpdateStaticObjects();
        }

        /// <summary>
        /// Updates the static grid adorner of a point used in grids
        /// </summary>
        public static void UpdateStaticObjects()
        {
            MakeAdorner(1);
        }

        /// <summary>
        /// Makes the static adorner for the grid point based on pixel size of the viewport
        /// </summary>
        public static void MakeAdorner(double pixelSize)
        {
            // because the scale we use for a MeshVisual is with respect to the radius... we need to divide by the pixelsize by ihalf.
            AdornerPixelSize = GridManager.GridHighlightSize.IntValue / 2;
            AdornerBrushColor = GridManager.GridHighlightColorPreference.ColorValue.ToMediaColor();
            // create sphere geometry
            var sphere = new SphereMesh3D(new Point3D(), AdornerPixelSize * pixelSize, 3);
            // create and add geometry model
            Adorner = new GeometryModel3D();
            Adorner.Geometry = sphere.Geometry;
            var material = new SolidColorBrush(Colors.Transparent);
            Adorner.Material = new DiffuseMaterial(material);
            // The adorner is frozen so every GridPointAdorner can share its geometry and material.
            Adorner.Freeze();
        }

        #endregion

        #region Graphics Methods
        public class GridPoint : ModelVisual3D
        {
            public Point3D Point;

            public GridPoint(Point3D pt)
            {
                this.Point = pt;
            }
        }

        public class GridPointAdorner : ModelVisual3D
        {
            public Point3D Point;

            public GridPointAdorner(Point3D pt)
            {
                this.Point = pt;
                Create();
            }

            private void Create()
            {
                GeometryModel3D gmodel = new GeometryModel3D();
                Transform = new TranslateTransform3D(Point.X, Point.Y, Point.Z);
                // Adorner must be built before any GridPointAdorner is created. The static
                // constructor guarantees this.
                gmodel.Geometry = Adorner.Geometry;
                gmodel.Material = Adorner.Material;
                Content = gmodel;
            }
        }
       
        /// <summary>
        /// Constructor, needs to initialize the mGridPoints member so it doesn't crash.
        /// </summary>
        public GraphicGrids() 
        {
             mGridPoints = new ModelVisual3D();
        }      
        #endregion

        #region DrawGrids

        /// <summary>
        /// This will draw all the grids in the grids list.
        /// </summary>
        public void DrawGrid(ref ModelVisual3D hitTester)
        {
            // clear out the grid adorner stuffs
            mGridPoints.Children.Clear();
            // Adorners are cleared before this check, so a hidden grid also loses its point
            // markers.
            if (Visibility == Visibility.Hidden)
            {
                return;
            }

            // list of visible grid points, used to draw lines
            var lines = new Point3DCollection();

            // list of visible grid points... used to collect discrete markers for each point
            var gridPoints = new List<IPoint3D>();

            foreach (BaseGrid grid in GridManager.Manager.Grids)
            {
                if (grid != null)
                {
                    // draw the lines if visible
                    if (grid.IsVisible)
                    {
                        DrawLines(grid, ref lines);
                        gridPoints.AddRange(grid.GridPoints);
                    }

                    // add hit testers, used to do mouse event raycasts to control the grids.
                    if (grid.IsVisible || !HasVisibleGrids)
                    {
                        hitTester.Children.Add(GetHitTestModel(grid));
                    }
                }
            }

            // Point adorners are never created on this path because createPointAdorners is false,
            // so gridPoints is collected here but not used for drawing.
            CreateGraphics(lines, gridPoints, false);
        }

        private void DrawLines(BaseGrid grid, ref Point3DCollection parent)
        {
            foreach (GridLine line in grid.GridLines)
            {
                parent.Add(grid.GridPoints[line.StartIndex].ToMediaPoint3D());
                parent.Add(grid.GridPoints[line.EndIndex].ToMediaPoint3D());
            }
        }

        private ModelVisual3D GetHitTestModel(BaseGrid g)
        {
            switch (g)
            {
                case RectangularGrid rect:
                    return CubeGrid(rect);
                case IrregularGrid irr:
                    return CubeGrid(irr);
                case LineGrid line:
                    // I want to avoid making a line visual
                    return GetHitTestModel(
                        new RectangularGrid(
                            line.IsVisible,
                            line.Name,
                            line.Center,
                            line.Orientation,
                            line.Spacing,
                            12,
                            12,
                            line.Divisions,
                            3,
                            3));
                case PolarGrid polar:
                    // A polar grid is picked through a rectangular box that uses SpacingR for both
                    // in-plane spacings and PointsR for both in-plane counts.
                    return GetHitTestModel(
                        new RectangularGrid(
                            polar.IsVisible,
                            polar.Name,
                            polar.Center,
                            polar.Orientation,
                            polar.SpacingR,
                            polar.SpacingR,
                            polar.SpacingZ,
                            polar.PointsR,
                            polar.PointsR,
                            polar.PointsZ));
                case SphericalGrid sphere:
                    return Spherical_GetHitTestModel(sphere);
                default:
                    throw new IXRARIXException("Add a new grid type?");
            }
        }

        private ModelVisual3D Spherical_GetHitTestModel(SphericalGrid s)
        {
            ModelVisual3D ret = new ModelVisual3D();
            double rad = s.SpacingR;
            for (int i = 0; i < s.PointsR; ++i)
            {
                try
                {
                    IXRARIXSphereVisual3D model = new IXRARIXSphereVisual3D()
                    {
                        CenterPosition = new Point3D(s.Center.X, s.Center.Y, s.Center.Z),
                        Radius = rad,
                        Segments = 36,
                        Material = mMaterial.Value,
                        BackMaterial = mMaterial.Value
                    };
                    ret.Children.Add(model);
                    // The radius grows by SpacingR on each pass, so with SpacingR 2 and PointsR 3
                    // the spheres have radii 2, 4 and 6.
                    rad += s.SpacingR;
                }
                catch (Exception)
                {
                    // currently it's lazy about handling the transparent successive drawings of these.

                }
            }

            return ret;
        }

        /// <summary>
        /// Used in a planar edge mouse-down raycast, to see if the mouse event should be applied to a grid.
        /// </summary>
        private static ModelVisual3D CubeGrid(BaseGrid g)
        {
            var visual = new ModelVisual3D();

            AddPlanesXY(g, visual);
            AddPlanesYZ(g, visual);
            AddPlanesZX(g, visual);
            return visual;
        }

        #endregion

        public bool HasVisibleGrids => GridManager.Manager.Grids.Any(g => g.IsVisible);

        /// <summary>
        /// In the event a free floating point was selected which is not constrained by a Grid, this function will
        /// take a point and return the closest grid point from all the point of all grids, including all point grids.
        /// </summary>
        public Point3D NearestGridPoint(IEnumerable<Point3D> points)
        {
            double minDistance = double.MaxValue;
            Point3D retPt = new Point3D();
            // An empty sequence returns the default Point3D at (0, 0, 0).
            foreach (Point3D point in points)
            {
                Point3D tempPt = NearestGridPoint(point.X, point.Y, point.Z);
                var dist = tempPt.ToIXRARIXPoint3D().DistanceTo(point.ToIXRARIXPoint3D());
                // Strict less-than means that on a tie the first point examined wins.
                if (dist < minDistance)
                {
                    retPt = tempPt;
                    minDistance = dist;
                }
            }
            return retPt;
        }

        public Point3D NearestGridPoint(double x, double y, double z)
        {
            return GridManager.Manager.ClosestPoint(x, y, z).ToMediaPoint3D();
        }
        #region Create Graphics

        /// <summary>
        /// This functions sets the member variables for the grid thigy.
        /// </summary>
        private void CreateGraphics(Point3DCollection lines, List<IPoint3D> gridPoints, bool createPointAdorners)
        {
            // With no line positions the visual hides itself and keeps its previous Positions.
            if ((lines == null) || (lines.Count < 1))
            {
                IsVisible = false;
                return;
            }
            IsVisible = true;

            // The collection is frozen before it is assigned, so no one can change it after it
            // becomes Positions.
            lines.Freeze();
            Positions = lines;
            var lc = GridManager.GridLineColorPreference.ColorValue.ToMediaColor();
            // Line colour comes from preferences, but alpha is always replaced by AlphaChannel, so
            // grid lines are drawn semi-transparent.
            lc.A = AlphaChannel;
            LineColor = lc;
            LineThickness = GridManager.GridLineThickness.IntValue;

            // clean up
            mGridPoints.Children.Clear();

            if (createPointAdorners)
            {
                foreach (IPoint3D pt in gridPoints)
                {
                    GridPointAdorner adorner = new GridPointAdorner(new Point3D(pt.X, pt.Y, pt.Z));
                    mGridPoints.Children.Add(adorner);
                }
            }
        }
        /// <summary>
        /// This will update the static grid point image when the size changes.
        /// </summary>
        /// <param name="pixelSize"></param>
        public void UpdateStaticObjects(double pixelSize)
        {
            MakeAdorner(pixelSize);
            // This cast expects every child of mGridPoints to be a GridPointAdorner. Any other
            // child type would throw.
            foreach (var item in mGridPoints.Children)
            {
                var geo = (GeometryModel3D)((GridPointAdorner)item).Content;
                geo.Geometry = Adorner.Geometry;
            }
        }


        #region IGrid.grid visuals
        private static void AddPlanesXY(BaseGrid grid, ModelVisual3D visual)
        {
            AddPlanes(Cartesian.X, Cartesian.Y, Cartesian.Z, grid, visual);
        }

        private static void AddPlanesYZ(BaseGrid grid, ModelVisual3D visual)
        {
            AddPlanes(Cartesian.Y, Cartesian.Z, Cartesian.X, grid, visual);
        }

        private static void AddPlanesZX(BaseGrid grid, ModelVisual3D visual)
        {
            AddPlanes(Cartesian.Z, Cartesian.X, Cartesian.Y, grid, visual);
        }

        private static void AddPlanes(Cartesian a, Cartesian b, Cartesian c, BaseGrid grid, ModelVisual3D visual)
        {
            Size size = new Size()
            {
                Width = GetExtent(a, grid),
                Height = GetExtent(b, grid),
            };
            // When either in-plane extent is zero, for example a flat grid with no divisions on
            // one axis, no planes are made for this pair of axes.
            if (IsEmptySize(size))
            {
                return;
            }

            // The plane normal is the third axis c, rotated into the grid's orientation, and the
            // offsets below step along that same normal, so each plane is a parallel slice of the
            // grid.
            var dirA = IXRARIX.Core.Geometry.Vector3D.GlobalVector(c).ToPoint3D();
            dirA = grid.Rotate(dirA);

            var dirB = IXRARIX.Core.Geometry.Vector3D.GlobalVector(b).ToPoint3D();
            dirB = grid.Rotate(dirB);

            foreach (double offset in GetOffsets(c, grid))
            {
                double x = grid.Center.X + offset * dirA.X;
                double y = grid.Center.Y + offset * dirA.Y;
                double z = grid.Center.Z + offset * dirA.Z;
                visual.Children.Add(CreatePlane(dirA, dirB, x, y, z, size));
            }
        }

        private static IEnumerable<double> GetOffsets(
           Cartesian c,
           BaseGrid grid)
        {
            // segments along c
            switch (grid)
            {
                case RectangularGrid rect:
                    return GetRectangularOffsets(rect, c);
                case IrregularGrid irr:
                    return GetIrregularOffsets(irr, c);
                default:
                    throw new InvalidOperationException();
            }
        }

        #endregion
        #endregion

        internal static PlaneVisual3D CreatePlane(
            IXRARIX.Core.Geometry.Point3D normal,
            IXRARIX.Core.Geometry.Point3D up,
            double x,
            double y,
            double z,
            Size size)
        {
             // create grid material
            return new PlaneVisual3D()
            {
                CenterPosition = new Point3D(x, y, z),
                HeightCellsCount = 2,
                WidthCellsCount = 2,
                Size = new Size(size.Width * 50, size.Height * 50),
                Normal = new Vector3D(normal.X, normal.Y, normal.Z),
                HeightDirection = new Vector3D(up.X, up.Y, up.Z),
                Material = mMaterial.Value,
                BackMaterial = mMaterial.Value
            };
        }

        /// <summary>
        /// Rectangular extent is divisions times spacing, for example 4 divisions at spacing 2.5
        /// give 10. Irregular extent is the sum of its segments.
        /// </summary>
        private static double GetExtent(Cartesian dir, BaseGrid grid)
        {
            switch (grid)
            {
                case IrregularGrid irr:
                    switch(dir)
                    {
                        case Cartesian.X:
                            return irr.SegmentsX.Sum();
                        case Cartesian.Y:
                            return irr.SegmentsY.Sum();
                        case Cartesian.Z:
                            return irr.SegmentsZ.Sum();
                        default:
                            break;
                    }
                    break;
                case RectangularGrid rect:
                    switch (dir)
                    {
                        case Cartesian.X:
                            return rect.DivisionsX * rect.SpacingX;
                        case Cartesian.Y:
                            return rect.DivisionsY * rect.SpacingY;
                        case Cartesian.Z:
                            return rect.DivisionsZ * rect.SpacingZ;

                    }
                    break;
                default:
                    break;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The emptiness check tests the product, so a zero in either dimension counts as empty.
        /// </summary>
        internal static bool IsEmptySize(Size s) => (s.Height * s.Width).IsZero();

        private static IEnumerable<double> GetRectangularOffsets(RectangularGrid rect, Cartesian c)
        {
            // A rectangular grid with N divisions along an axis has N + 1 planes. For extent 10
            // and 4 divisions, d is 2.5 and offsets run -5, -2.5, 0, 2.5, 5, centred on the grid
            // centre.
            int divs = GetDivisions(rect, c) + 1;
            // With zero divisions there is a single plane, and this guard keeps the spacing at 0
            // instead of dividing by zero.
            double d = divs > 1
                ? GetExtent(c, rect) / (divs - 1)
                : 0;
            double os = -GetExtent(c, rect) / 2;
            return Enumerable.Range(0, divs).Select(i => os + d * i);
        }

        private static int GetDivisions(RectangularGrid rect, Cartesian c)
        {
            switch (c)
            {
                case Cartesian.X:
                    return rect.DivisionsX;
                case Cartesian.Y:
                    return rect.DivisionsY;
                case Cartesian.Z:
                    return rect.DivisionsZ;
                default:
                    throw new IXRARIXException("add a new cartesian?");
            }
        }

        private static IEnumerable<double> GetIrregularOffsets(IrregularGrid irr, Cartesian c)
        {
            double ret = 0;
            // Irregular offsets start at the grid centre and step by cumulative segment sums, so
            // segments 1, 2, 3 give offsets 0, 1, 3, 6. Unlike the rectangular case, they are not
            // centred.
            yield return ret;
            foreach (double segment in GetSegments(irr, c))
            {
                ret += segment;
                yield return ret;
            }
        }

        private static IReadOnlyList<double> GetSegments(IrregularGrid irr, Cartesian c)
        {
            switch (c)
            {
                case Cartesian.X:
                    return irr.SegmentsX;
                case Cartesian.Y:
                    return irr.SegmentsY;
                case Cartesian.Z:
                    return irr.SegmentsZ;
                default:
                    throw new IXRARIXException("add a new cartesian?");
            }
        }
    }
}
