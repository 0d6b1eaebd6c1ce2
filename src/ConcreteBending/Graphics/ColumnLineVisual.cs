/*
 * Draws a model's column grid lines and, when the dimension filter is on, the dimension lines for
 * those grids and for the outer boundary sides of every visible area. Preferences such as
 * thickness, colour and font size live in static fields that the static constructor fills and then
 * refills on each preferences-changed event. RefreshGeometry, UpdateSelection and HandleHighlight
 * all rebuild geometry through UpdateGeometry. UpdateGeometry clears the picture-view group,
 * redraws into it, and then shares that one group with the line view. HitTest and the highlight
 * path work together: the model view reports a hit grid line, and UpdateGeometry redraws it with
 * the highlight colour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Utilities;
using IXRARIX.ConcreteBending.Graphics.Views;
using IXRARIX.Data.UI;
using System.Linq;
using IXRARIX.ConcreteBending.Filters;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class ColumnLineVisual : CBBaseVisual3D
    {
        /// <summary>
        /// Drawn thickness of column lines, set in UpdateStaticObjects as the preference thickness
        /// times 1.33.
        /// </summary>
        public static double columnSize;
        public static Color columnColor;
        public static double columnLineFontSize;

        /// <summary>
        /// Field initializers run before the static constructor body, so this first instance is
        /// built from zero and default values and is then replaced by UpdateStaticObjects.
        /// </summary>
        public static PreferenceData columnPreferences = new PreferenceData(columnSize, Brushes.DimGray, new SolidColorBrush(columnColor), 0.8);
        /// <summary>
        /// Shared, frozen unit mesh, rebuilt whenever preferences change. A null value means the
        /// statics have not been filled yet.
        /// </summary>
        protected static MeshGeometry3D columnLine = null;

        protected double maxMemberDimension;

        protected Vector3D extrudeVector;
        protected ColumnLines mColumLines;
        
        /// <summary>
        /// Keeps the static sizes, colours and shared mesh in step with the user's preferences
        /// after they change.
        /// </summary>
        private static void OnPreferencesChange(object sender, EventArgs args)
        {
            UpdateStaticObjects();
        }

        static ColumnLineVisual()
        {
            UpdateStaticObjects();
            BaseGraphics.PreferencesChangedEvent += OnPreferencesChange;
        }

        public static void UpdateStaticObjects()
        {
            // For example, a thickness preference of 3 gives a column size of 3.99.
            columnSize = GraphicSizes.ColumnLineThickness * 1.33;
            columnColor = ProgramColors.ColumnLineColorPreference.ColorValue.ToMediaColor();
            columnLineFontSize = GraphicSizes.ColumnLineFontSize;
            columnPreferences = new PreferenceData(columnSize,
                        Brushes.DimGray, //normalBrush
                        new SolidColorBrush(columnColor), //selectedBrush,
                        0.8, //selectedOpacity,
                        new SolidColorBrush(Colors.Black), //textBrush
                        0);// textOpacity)
            // A unit-length line from the origin along +Z with the current thickness.
            columnLine = Line(new Point3D(0, 0, 0), new Point3D(0, 0, 1), columnSize, 4);
            // The mesh is frozen because it is shared through a static field. Frozen Freezables
            // are read-only and can be used from any thread.
            columnLine.Positions.Freeze();
            columnLine.TriangleIndices.Freeze();
            columnLine.Freeze();
        }

        public ColumnLineVisual(ColumnLines c, VisualObjectType type, GraphicObjectLayer myLayer) 
            : base(c, type, myLayer) 
        {
            mColumLines = c;

            // The picture and line views get separate transform instances of the same line kind.
            pictureViewTransform = new VisualTransform(VisualTransform.ETTransformType.LINE_TRANSFORM);
            lineViewTransform = new VisualTransform(VisualTransform.ETTransformType.LINE_TRANSFORM);
        }

        protected override void InitializeClass()
        {
            // A null shared mesh is the marker that the statics still need filling.
            if (columnLine == null)
            {
                UpdateStaticObjects();
            }
        }

        protected override PreferenceData Preferences
        {
            get
            {
                if (columnLine == null)
                {
                    UpdateStaticObjects();
                }
                // Keeps the normal brush matching the current column colour. A new brush is made
                // only when the colour differs, and the line brush is set to that same instance.
                if (mColumLines != null)
                {
                    Color col = columnColor;
                    if (columnPreferences.NormalBrush.Color != col)
                    {
                        columnPreferences.NormalBrush = new SolidColorBrush(col);
                        columnPreferences.LineBrush = columnPreferences.NormalBrush;
                    }
                }
                return columnPreferences;
            }
        }

        /// <summary>
        /// Converts the font-size preference into drawing units by multiplying it by the pixel
        /// size. For example, 12 times 0.5 gives 6.
        /// </summary>
        private double FontSize
        {
            get
            {
                return columnLineFontSize * BaseGraphics.PixelSize;
            }
        }

        /// <summary>
        /// Rebuilds everything drawn for the grid. When a grid line is passed in, it is drawn using
        /// the highlighted brush colour.
        /// </summary>
        private void UpdateGeometry(ColumnLineXY highlightColumnLine = null)
        {
            // Clears the group first so that repeated refreshes do not stack copies of the
            // drawing.
            pictureViewVisuals.Children.Clear();

            if (mColumLines != null)
            {
                if (ModelFilter.Filter.ShowColumnLines)
                {
                    ColumnLineDrawing.DrawColumnLines(mColumLines, pictureViewVisuals, ColumnLineVisual.columnSize, columnColor,
                        this, FontSize, BaseGraphics.PixelSize, Preferences.SelectedBrush.Color, Preferences.HighlightedBrush.Color, highlightColumnLine);
                }
                if (ModelFilter.Filter.ShowDimensionLines)
                {
                    ColumnLineDrawing.DrawColumnLineDimensions(mColumLines, pictureViewVisuals, ColumnLineVisual.columnSize, columnColor,
                        this, FontSize, BaseGraphics.PixelSize, ETUnit.LENGTH_LARGE_UNIT);

                    // "available" holds the area sides already accepted, and "possible" holds the
                    // dimension lines built from them.
                    List<ILine3D> available = new List<ILine3D>();
                    List<DimensionLine> possible = new List<DimensionLine>();
                    foreach (Area area in CB.Controller.Project.Areas)
                    {
                        if (area.HasVisual)
                        {
                            // LINQ OrderBy is stable, so the second sort puts X first and keeps
                            // the Y order among equal X. The result is sorted by X, then by Y.
                            List<ILine3D> lst = area.OutsideBoundary.Sides.ToList().OrderBy(l => l.MidPoint().Y).OrderBy(l => l.MidPoint().X).ToList();
                            foreach (ILine3D l in lst)
                            {
                                bool dup = false;
                                foreach (ILine3D avail in available)
                                {
                                    // A side counts as a duplicate of an accepted side only when
                                    // both have equal length and are parallel.
                                    if (DoubleUtility.Equals(avail.Length, l.Length))
                                    {
                                        if (l.IsParallel(avail))
                                        {
                                            if (l.StartPoint.IsSameLocation(avail.StartPoint) &&
                                                l.EndPoint.IsSameLocation(avail.EndPoint))
                                            {
                                                dup = true;
                                                break;
                                            }
                                            if (l.StartPoint.IsSameLocation(avail.EndPoint) &&
                                                l.EndPoint.IsSameLocation(avail.StartPoint))
                                            {
                                                dup = true;
                                                break;
                                            }
                                            else
                                            {
                                                //check for perpendicular sum of squared distance from test point to line intersection same as the other
                                                double dist1Sq = l.StartPoint.DistanceSquaredTo(avail.StartPoint) + l.StartPoint.DistanceSquaredTo(avail.EndPoint);
                                                double dist2Sq = l.EndPoint.DistanceSquaredTo(avail.StartPoint) + l.EndPoint.DistanceSquaredTo(avail.EndPoint);
                                                if (DoubleUtility.Equals(dist1Sq, dist2Sq))
                                                {
                                                    dup = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (!dup)
                                {
                                    IPoint3D st = l.StartPoint;
                                    IPoint3D en = l.EndPoint;
                                    // Crossing the side's direction with the area normal gives an
                                    // in-plane vector perpendicular to the side. The midpoint is
                                    // then offset by that vector's X and Y.
                                    IXRARIX.Core.Geometry.Vector3D normVect = new IXRARIX.Core.Geometry.Vector3D(en, st, false);
                                    IVector3D nRef = area.NormalDirection;
                                    normVect = normVect.Cross(nRef);
                                    IXRARIX.Core.Geometry.Point3D chkpt = new IXRARIX.Core.Geometry.Point3D((st.X + en.X) / 2, (st.Y + en.Y) / 2, 0);
                                    chkpt.X += normVect.X;
                                    chkpt.Y += normVect.Y;
                                    // If the offset point lands inside the area, the vector is
                                    // flipped so the dimension line sits on the outside.
                                    if (area.HitTest(chkpt) != ETAreaHit.NO_HIT)
                                    {
                                        normVect.X = -normVect.X;
                                        normVect.Y = -normVect.Y;
                                    }
                                    DimensionLine newLine = new DimensionLine(st, en, normVect);
                                    possible.Add(newLine);
                                    available.Add(l);
                                }
                            }
                        }
                    }

                    // Each new dimension line is tested against a snapshot of the current lines.
                    // If its segment overlaps any other line, it is drawn offset by 0.75 so the
                    // two do not sit on top of each other.
                    List<DimensionLine> currLines = DimensionLine.CurrentLines.ToList();
                    foreach (DimensionLine poss in possible)
                    {
                        double off = 0;
                        Line3D possLine = new Line3D(poss.Start, poss.End);
                        foreach (DimensionLine currLine in currLines)
                        {
                            // Skips comparing a line with the same instance of itself.
                            if (!ReferenceEquals(currLine, poss))
                            {
                                Line3D testLine = new Line3D(currLine.Start, currLine.End);
                                if (possLine.SegmentCompare(testLine) == SegmentRelation.Overlap)
                                {
                                    off = 0.75;
                                }
                            }
                        }
                        ColumnLineDrawing.DrawDimensionLine(poss, pictureViewVisuals, ColumnLineVisual.columnSize, columnColor, this, off, ETUnit.LENGTH_LARGE_UNIT);
                    }
                }
            }
            // Both views now refer to the same group, so the line view shows exactly what was just
            // drawn.
            lineViewVisuals = pictureViewVisuals;
            // Marking the material as unassigned makes the next SetMaterial call apply it to the
            // new children.
            materialState = CurrentMaterialState.UnAssigned;
        }

        protected override void RefreshGeometry()
        {
            // Geometry must exist before SetMaterial, which styles what UpdateGeometry produced,
            // and before the base refresh.
            UpdateGeometry();
            SetMaterial(false);
            base.RefreshGeometry();
        }

        /// <summary>
        /// Returns the first grid line whose drawing contains the point, using the font size as the
        /// hit size. Returns null when no grid line is hit.
        /// </summary>
        public ColumnLineXY HitTest(Point3D pt)
        {
            foreach (ColumnLineXY lin in mColumLines.GridLines)
            {
                if (ColumnLineDrawing.Hits(lin, pt, FontSize))
                {
                    return lin;
                }
            }
            return null;
        }

        public override List<GraphicText> Text
        {
            get
            {
                List<GraphicText> ret = new List<GraphicText>();
                string buf1, buf2;
                GetMemberPropertyBuffers(out buf1, out buf2);

                return ret;
            }
        }

        private void GetMemberPropertyBuffers(out String buf1, out String buf2)
        {
            buf1 = "";
            buf2 = "";
        }

        /// <summary>
        /// Reapplies the position transform and then redraws without any highlighted grid line.
        /// </summary>
        public override void UpdateSelection()
        {
            SetTransformation(ETGraphicChangeType.Position);
            UpdateGeometry();
        }

        /// <summary>
        /// Highlights only in Model view, and only when the main window's model view reports a grid
        /// line under the pointer. It returns true when it redrew with that line highlighted and
        /// false otherwise.
        /// </summary>
        public bool HandleHighlight(DiffuseMaterial mat)
        {
            if (BaseGraphics.ActiveViewType == GraphicMode.Model)
            {
                ModelView modV = ((MainWindow)System.Windows.Application.Current.MainWindow).TabbedWindowFrame.ModelView;
                if (modV != null)
                {
                    ColumnLineXY cl = modV.ColumnLineHit;
                    if (cl != null)
                    {
                        UpdateGeometry(cl);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
