/*
 * Builds Ab3d line, arc, mesh and text models for a grid of column lines and their spacing
 * dimensions, and adds them to a caller's Model3DGroup. DrawColumnLines and
 * DrawColumnLineDimensions each store the given pixel size and font size in static fields.
 * GRIDLINE_EXTENSION, the bubble placement used by ColumnGridSymbol and Hits, and the dimension
 * text size all read those fields, so hit tests reflect the most recent draw call. DrawColumnLines
 * extends each line and draws a labelled bubble past its start. DrawColumnLineDimensions rebuilds
 * DimensionLine.CurrentLines from distinct grid positions and draws each entry through
 * DrawDimensionLine.
 */
using Ab3d.Common.Models;
using Ab3d.Meshes;
using Ab3d.Models;
using Ab3d.Utilities;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.UI;
using IXRARIX.UI.Utilities;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IXRARIX.UI.Graphics
{
    public static class ColumnLineDrawing
    {
        /// <summary>
        /// Shared by every method here; the bubble radius is 15 times this value.
        /// </summary>
        private static double mPixelSize = 10;
        private static double mFontSize = 11;

        public static void DrawColumnLines(ColumnLines columnLines, Model3DGroup visualGroup, double lineThickness, Color lineColor, Visual3D parent, double fontSize, double pixelSize, Color selectedColor, Color highlightColor, ColumnLineXY highlightColumnLine)
        {
            // The sizes are stored before the guard below, so even a call that draws nothing
            // changes the values later hit tests and extensions use.
            mPixelSize = pixelSize;
            mFontSize = fontSize;
            double minX, minY;

            if (mPixelSize <= 0 || mFontSize <= 0 || columnLines.GridLines.Count < 1)
            {
                return;
            }

            minX = columnLines.GridLines.Select(l => l.X).Min();
            minY = columnLines.GridLines.Select(l => l.Y).Min();

            // OrderBy is stable and each call re-sorts the whole sequence, so the final order is
            // by Direction, then by Y, then by X. Subtracting the minimums does not change the
            // order.
            var orderedGridLines = columnLines.GridLines.OrderBy(l => (l.X - minX)).OrderBy(l => (l.Y - minY)).OrderBy(l => l.Direction).ToList();
            // lastLabel holds the Location of the last line drawn in the current direction.
            // Starting at double.MinValue makes the first difference huge, so the first line
            // passes the spacing test.
            double lastLabel = double.MinValue;
            var lastDirLabel = orderedGridLines[0].Direction;
            double symbolRadius = 15 * mPixelSize;

            foreach (var gl in orderedGridLines)
            {
                if (gl.Direction != lastDirLabel)
                {
                    lastLabel = double.MinValue;
                }

                // A line closer than one bubble diameter to the last drawn line is skipped
                // entirely. With pixelSize 10 the radius is 150, so lines at 0, 200 and 400 draw
                // at 0, skip 200 and draw at 400.
                if ((gl.Location - lastLabel) > (2 * symbolRadius))
                {
                    Line3D line = GetExpandedLine(gl.Line);

                    // The selected colour and the doubled thickness apply only when both the line
                    // and the whole collection are selected. The highlight colour then overrides
                    // the colour but not the thickness.
                    Color gridColor = ((gl.Selected && columnLines.IsSelected) ? selectedColor : lineColor);
                    if (highlightColumnLine != null && gl == highlightColumnLine)
                    {
                        gridColor = highlightColor;
                    }
                    var gridThickness = ((gl.Selected && columnLines.IsSelected) ? 2 * lineThickness : lineThickness);

                    var line3D = Line3DFactory.CreateLine3D(new System.Windows.Media.Media3D.Point3D(line.StartPoint.X, line.StartPoint.Y, 0.1), new System.Windows.Media.Media3D.Point3D(line.EndPoint.X, line.EndPoint.Y, 0.1), gridThickness, gridColor, LineCap.Flat, LineCap.Flat, parent);
                    visualGroup.Children.Add(line3D);

                    var textCenter = ColumnLineTextCenterPoint(line);

                    var label3D = Text3DFactory.CreateCenteredText3D(textCenter, new System.Windows.Media.Media3D.Vector3D(1, 0, 0), new System.Windows.Media.Media3D.Vector3D(0, 1, 0), gl.Label, gridColor, fontSize, 1.5, parent);
                    visualGroup.Children.Add(label3D);

                    var gridCircle = Line3DFactory.CreateLineArc3D(textCenter, new System.Windows.Media.Media3D.Vector3D(0, 0, 1), symbolRadius, new System.Windows.Media.Media3D.Vector3D(1, 0, 0), 0, 360, 36, gridThickness, gridColor, LineCap.Flat, LineCap.Flat, parent);
                    visualGroup.Children.Add(gridCircle);

                    // A transparent filled disk covers the same circle as the arc, so the bubble
                    // interior is real geometry and not just an outline.
                    var circleMesh = new CircleMesh3D(textCenter, new System.Windows.Media.Media3D.Vector3D(0, 0, 1), new System.Windows.Media.Media3D.Vector3D(0, 1, 0), symbolRadius, 36);
                    var circleHit = new DiffuseMaterial(new SolidColorBrush(Colors.Transparent)); 
                    var gridGeometry = new GeometryModel3D(circleMesh.Geometry,circleHit);
                    visualGroup.Children.Add(gridGeometry);

                    lastLabel = gl.Location;
                }
                lastDirLabel = gl.Direction;
            } 
        }

        /// <summary>
        /// Returns the extended line's start, the bubble centre, and a square whose side is the
        /// bubble diameter (30 times mPixelSize), matching the radius DrawColumnLines uses.
        /// </summary>
        public static void ColumnGridSymbol(ColumnLineXY gl, out System.Windows.Media.Media3D.Point3D lineStartPt, out System.Windows.Media.Media3D.Point3D textCenterPoint, out System.Windows.Size size)
        {
            var line = GetExpandedLine(gl.Line);
            lineStartPt = line.StartPoint.ToMediaPoint3D();
            size = new System.Windows.Size(15 * mPixelSize * 2, 15 * mPixelSize * 2);
            textCenterPoint = ColumnLineTextCenterPoint(line);
        }

        private static System.Windows.Media.Media3D.Point3D ColumnLineTextCenterPoint(Line3D line)
        {
            // The ratio is minus one bubble radius over the line length, so the offset is a fixed
            // length whatever the line's length: pixelSize 10 and length 3000 give a ratio of
            // -0.05. Z is then forced to 0.1, the height used for all grid graphics here.
            var textCenterPoint = line.PointAtRatio((-15 * mPixelSize) / line.Length);
            textCenterPoint.Z = 0.1;

            return textCenterPoint.ToMediaPoint3D();
        }

        private static Line3D GetExpandedLine(Line3D line)
        {
            // add length for the bubble symbol
            Line3D expandedLine = line.WithExpand(line.Length + GRIDLINE_EXTENSION);
            // The new start uses a ratio based on the original length but is applied to the
            // expanded line. Font 11 gives an extension of 44, so a line of length 1000 expands to
            // 1044 and its start moves to ratio -0.011.
            IXRARIX.Core.Geometry.Point3D pt = expandedLine.PointAtRatio(-GRIDLINE_EXTENSION / line.Length * 0.25);
            expandedLine.StartPoint = pt;

            return expandedLine;
        }

        public static double GRIDLINE_EXTENSION
        {
            get
            {
                // Four times the last stored font size. When that size is not positive it returns
                // 44, which equals the value for the initial font size of 11.
                if (mFontSize > 0)
                {
                    return mFontSize * 4;
                }
                return 44;
            }
        }

        public static bool Hits(ColumnLineXY gridline, System.Windows.Media.Media3D.Point3D pt, double fontSize)
        {
            System.Windows.Media.Media3D.Point3D lineStartPt;
            System.Windows.Size size;
            System.Windows.Media.Media3D.Point3D textCenterPoint;
            ColumnGridSymbol(gridline, out lineStartPt, out textCenterPoint, out size);

            // The test is an axis-aligned square around the bubble with inclusive edges, so points
            // in its corners that lie outside the circle still count as hits.
            var xMin = textCenterPoint.X - size.Width / 2;
            var xMax = textCenterPoint.X + size.Width / 2;
            var yMax = textCenterPoint.Y + size.Height / 2;
            var yMin = textCenterPoint.Y - size.Height / 2;

            bool ret = (pt.X >= xMin && pt.X <= xMax && pt.Y <= yMax && pt.Y >= yMin);

            return ret;
        }

        public static void DrawColumnLineDimensions(ColumnLines columnLines, Model3DGroup visualGroup, double lineThickness, Color lineColor, Visual3D parent, double fontSize, double pixelSize, ETUnit unit = ETUnit.LENGTH_LARGE_UNIT)
        {
            double endY = 0, endX = 0;
            mPixelSize = pixelSize;
            mFontSize = fontSize;

            var yPositions = new System.Collections.Generic.List<double>();
            var xPositions = new System.Collections.Generic.List<double>();

            // CurrentLines is a shared static list, cleared here so it holds only this call's
            // dimensions.
            DimensionLine.CurrentLines.Clear();

            foreach (ColumnLineXY gridLine in columnLines.GridLines)
            {
                // Verticals
                if (gridLine.Direction == ColumnLineXY.ETGridLineXYDir.X)
                {
                    // X-direction lines contribute their start Y. endX keeps the end X of the last
                    // such line seen, and every vertical dimension is placed at that X.
                    if (!yPositions.Contains(gridLine.StartPos.Y))
                    {
                        yPositions.Add(gridLine.StartPos.Y);
                    }
                    endX = gridLine.EndPos.X;
                }
                // Horizontals
                else
                {
                    // The other lines contribute their start X. endY keeps the end Y of the last
                    // such line seen, and every horizontal dimension is placed at that Y.
                    if (!xPositions.Contains(gridLine.StartPos.X))
                    {
                        xPositions.Add(gridLine.StartPos.X);
                    }
                    endY = gridLine.EndPos.Y;
                }
            }

            xPositions.Sort();
            yPositions.Sort();

            int lineCount = xPositions.Count;
            // Dimensions are made only when there are more than two distinct positions; each
            // adjacent pair in sorted order becomes one DimensionLine.
            if (lineCount > 2)
            {
                for (int i = 0; i < lineCount - 1; i++)
                {
                    double xStart = xPositions[i];
                    double xEnd = xPositions[i + 1];

                    IXRARIX.Core.Geometry.Point3D start = new IXRARIX.Core.Geometry.Point3D(xStart, endY, 0);
                    IXRARIX.Core.Geometry.Point3D end = new IXRARIX.Core.Geometry.Point3D(xEnd, endY, 0);

                    IXRARIX.Core.Geometry.Vector3D toEnd = new IXRARIX.Core.Geometry.Vector3D(start, end, false);
                    var z = new IXRARIX.Core.Geometry.Vector3D(0, 0, 1);

                    // Crossing the pair's direction with +Z gives a perpendicular: from (0,endY)
                    // to (5,endY) it is (0,-5,0), which the flip turns into (0,5,0).
                    toEnd = IXRARIX.Core.Geometry.Vector3D.Cross(toEnd, z);
                    if (toEnd.Y < 0)
                    {
                        toEnd.X = -toEnd.X;  // flip vector to point "up"
                        toEnd.Y = -toEnd.Y;
                    }

                    var newDimLine = new DimensionLine(start, end, toEnd);

                    DimensionLine.CurrentLines.Add(newDimLine);
                }
            }

            lineCount = yPositions.Count;
            if (lineCount > 2)
            {
                for (int i = 0; i < lineCount - 1; i++)
                {
                    double yStart = yPositions[i];
                    double yEnd = yPositions[i + 1];
                    
                    IXRARIX.Core.Geometry.Point3D start = new IXRARIX.Core.Geometry.Point3D(endX, yStart, 0);
                    IXRARIX.Core.Geometry.Point3D end = new IXRARIX.Core.Geometry.Point3D(endX, yEnd, 0);
                    
                    IXRARIX.Core.Geometry.Vector3D toEnd = new IXRARIX.Core.Geometry.Vector3D(start, end, false);
                    var z = new IXRARIX.Core.Geometry.Vector3D(0, 0, 1);

                    toEnd = IXRARIX.Core.Geometry.Vector3D.Cross(toEnd, z);
                    // Here the perpendicular is made to point toward +X: a pair from (endX,0) to
                    // (endX,5) yields (5,0,0) and needs no flip.
                    if (toEnd.X < 0)
                    {
                        toEnd.X = -toEnd.X;
                        toEnd.Y = -toEnd.Y;
                    }

                    DimensionLine newDimLine = new DimensionLine(start, end, toEnd);
                    DimensionLine.CurrentLines.Add(newDimLine);
                }
            }

            foreach (var dl in DimensionLine.CurrentLines)
            {
                // Every dimension is drawn with thickness 1.5 and no extra offset.
                DrawDimensionLine(dl, visualGroup, 1.5, lineColor, parent, 0, unit);
            }
        }

        public static void DrawDimensionLine(DimensionLine dimLine, Model3DGroup visualGroup, double lineThickness, Color lineColor, Visual3D parent, double additionalOffsetMultiplier = 0, ETUnit unit = ETUnit.LENGTH_LARGE_UNIT)
        {
            var off = new System.Windows.Media.Media3D.Vector3D(dimLine.OffsetVector.X, dimLine.OffsetVector.Y, dimLine.OffsetVector.Z);
            // Only the offset's direction is kept. It is rescaled to GRIDLINE_EXTENSION times (1 +
            // additionalOffsetMultiplier) and then halved, so with font 11 and no multiplier the
            // dimension sits 22 away from the measured points.
            off.Normalize();
            off = off * (GRIDLINE_EXTENSION) * (1 + additionalOffsetMultiplier);

            IXRARIX.Core.Geometry.Point3D start = new IXRARIX.Core.Geometry.Point3D(dimLine.Start);
            IXRARIX.Core.Geometry.Point3D end = new IXRARIX.Core.Geometry.Point3D(dimLine.End);
            IXRARIX.Core.Geometry.Point3D offsetVector = new IXRARIX.Core.Geometry.Point3D(off.X, off.Y, off.Z);
            offsetVector *= 0.5;

            IXRARIX.Core.Geometry.Point3D textStart = start + offsetVector;
            IXRARIX.Core.Geometry.Point3D textEnd = end + offsetVector;

            double xLength = textEnd.X - textStart.X;
            double yLength = textEnd.Y - textStart.Y;
            if (xLength < 0)
            {
                xLength = xLength * -1;
                yLength = yLength * -1;
            }

            string txt = IXRARIX.Core.Units.Unit.show(unit, dimLine.Length, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            var centerPoint = new System.Windows.Media.Media3D.Point3D(0.5 * (textStart.X + textEnd.X), 0.5 * (textStart.Y + textEnd.Y), 0.1);

            System.Windows.Size textSize = Text3DFactory.MeasureText(txt, mFontSize);
            double frameLength = Math.Sqrt(xLength * xLength + yLength * yLength);
            double xOffset = 0;
            double yOffset = 0;

            // If the offset span is not longer than the measured label width, nothing is drawn for
            // this dimension: neither the lines nor the text.
            if (frameLength > textSize.Width)
            {
                Model3D line = Line3DFactory.CreateLine3D(new System.Windows.Media.Media3D.Point3D(start.X, start.Y, 0.1), new System.Windows.Media.Media3D.Point3D(textStart.X, textStart.Y, 0.1), lineThickness, lineColor, LineCap.Flat, LineCap.Flat, parent);
                visualGroup.Children.Add(line);

                Model3D line2 = Line3DFactory.CreateLine3D(new System.Windows.Media.Media3D.Point3D(end.X, end.Y, 0.1), new System.Windows.Media.Media3D.Point3D(textEnd.X, textEnd.Y, 0.1), lineThickness, lineColor, LineCap.Flat, LineCap.Flat, parent);
                visualGroup.Children.Add(line2);

                Model3D dimensionLine = Line3DFactory.CreateLine3D(new System.Windows.Media.Media3D.Point3D(textStart.X, textStart.Y, 0.1), new System.Windows.Media.Media3D.Point3D(textEnd.X, textEnd.Y, 0.1), 1.5, lineColor, LineCap.Arrow2, LineCap.Arrow2, parent);
                visualGroup.Children.Add(dimensionLine);

                // Angles outside [-π/2, π/2] are turned by π so the text never reads upside down.
                // A line running toward -X has angle π, which becomes 2π, so the text direction is
                // +X.
                double zangle = Math.Atan2((end.Y - start.Y), (end.X - start.X));
                
                if (zangle > (Math.PI / 2) || zangle < (-(Math.PI / 2)))
                {
                    zangle += Math.PI;
                }

                // up is the reading direction rotated 90° counterclockwise. The label moves half
                // its height along it, or 1.2 times that distance in the opposite direction when
                // WasSwapped is set.
                double angle = zangle + (Math.PI / 2);
                System.Windows.Media.Media3D.Vector3D up = new System.Windows.Media.Media3D.Vector3D(Math.Cos(angle), Math.Sin(angle), 0);

                if (dimLine.WasSwapped)
                {
                    xOffset = -up.X * 1.2 * (textSize.Height / 2);
                    yOffset = -up.Y * 1.2 * (textSize.Height / 2);
                }
                else
                {
                    xOffset = up.X * (textSize.Height / 2);
                    yOffset = up.Y * (textSize.Height / 2);
                }

                centerPoint.X += xOffset;
                centerPoint.Y += yOffset;

                Model3D dimensionText = Ab3d.Models.Text3DFactory.CreateCenteredText3D(centerPoint, new System.Windows.Media.Media3D.Vector3D(Math.Cos(zangle), Math.Sin(zangle), 0), up, txt, lineColor, mFontSize, 1.5, parent);
                visualGroup.Children.Add(dimensionText);
            }
        }
    }
}
