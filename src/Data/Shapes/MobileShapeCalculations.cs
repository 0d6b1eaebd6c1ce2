/*
 * Looks up section shapes in ShapeDatabase.DB and turns their geometry, section properties and
 * simple beam and column checks into plain tuples and display strings for mobile callers. Each
 * public method builds its own database key by joining the category path and shape name with a
 * backslash, then runs FindShape. The methods hold no state of their own. They depend only on the
 * shared database and on Unit's formatting settings, so any call order works. Numbers are
 * formatted through Unit.show, and the calculation methods return ordered lists of lines rather
 * than structured results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.TriangleNet.Geometry;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// A simplified library of functions to compute shape calculations
    /// Designed to be easier to use from mobile apps
    /// </summary>
    public static class MobileShapeCalculations
    {
        /// <summary>
        /// Get the list of units and the current unit
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="currentUnit"></param>
        /// <returns></returns>
        public static IEnumerable<string> CurrentUnitList(ETUnit unit, out string currentUnit)
        {
            // Unit.unitOptionNames supplies the selectable names for this unit kind, and
            // Unit.showUnit supplies the name currently in use, so a picker can list the options
            // and preselect one from a single call.
            IEnumerable<string> units = Unit.unitOptionNames(unit);
            currentUnit = Unit.showUnit(unit);
            return units;
        }

        /// <summary>
        /// Convert a value to internal units
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <param name="unitString"></param>
        /// <returns></returns>
        public static double ConvertInternalUnitValue(double value, ETUnit unit, string unitString)
        {
            // The value is scaled by whatever factor Unit.unitFactor returns for the chosen unit
            // name. For example, a factor of 3 turns an input of 2 into 6. Zero stays zero for any
            // factor.
            return value * Unit.unitFactor(unit, unitString);
        }

        /// <summary>
        /// Retrieve the outline polygons for a shape
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="categoryPath"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<Tuple<double, double>>> GetOutlines(string shapeName, string categoryPath)
        {
            List<List<Tuple<double, double>>> polygons = new List<List<Tuple<double, double>>>();
            // The key is the category path, one backslash, then the shape name. Every lookup in
            // this class builds it the same way, so callers must pass the category without a
            // trailing separator to get the same key.
            string path = categoryPath + @"\" + shapeName;
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            // A failed lookup returns an empty list, not null, so callers can loop over the result
            // without a check.
            if (shape == null) { return polygons; }

            for (int i = 0; i < shape.Outlines; i++)
            {
                IPolygon3D poly = shape.OutlinePolygon(i);
                // Polygons that are not well defined are skipped. The n-th list returned is
                // therefore not always the shape's n-th outline.
                if (poly.IsWellDefined)
                {
                    List<Tuple<double, double>> points = new List<Tuple<double, double>>();
                    foreach (IPoint3D p in poly.CornerPoints)
                    {
                        // Only X and Y of each corner are kept, in the polygon's corner order.
                        points.Add(new Tuple<double, double>(p.X, p.Y));
                    }
                    polygons.Add(points);
                }
            }
            return polygons;
        }

        /// <summary>
        /// Retrieve the hole polygons for a shape
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="categoryPath"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<Tuple<double, double>>> GetHoles(string shapeName, string categoryPath)
        {
            List<List<Tuple<double, double>>> polygons = new List<List<Tuple<double, double>>>();
            // Same key rule as GetOutlines, so outlines and holes for one shape come from the same
            // database entry.
            string path = categoryPath + @"\" + shapeName;

            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            // A missing shape gives an empty list, and so does a shape with no holes; callers
            // cannot tell these two cases apart.
            if (shape == null) { return polygons; }

            for (int i = 0; i < shape.Holes; i++)
            {
                IPolygon3D poly = shape.HolePolygon(i);
                // Ill-defined hole polygons are dropped, which can shift the positions of later
                // holes in the result.
                if (poly.IsWellDefined)
                {
                    List<Tuple<double, double>> points = new List<Tuple<double, double>>();
                    foreach (IPoint3D p in poly.CornerPoints)
                    {
                        points.Add(new Tuple<double, double>(p.X, p.Y));
                    }
                    polygons.Add(points);
                }
            }
            return polygons;
        }

        /// <summary>
        /// Retrieve the dimensions for a shape
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="shapePath"></param>
        /// <param name="lines"></param>
        /// <param name="polygons"></param>
        /// <param name="textHeight"></param>
        public static void GetDimensions(string shapeName, string shapePath, out IEnumerable<Tuple<double, double, double, double>> lines, out IEnumerable<IEnumerable<Tuple<double, double>>> polygons, out IEnumerable<Tuple<string, double, double, double>> text, double textHeight, double scaleFactor, int decimalPlaces)
        {
            // All three outputs are set to empty lists before the lookup, so a missing shape still
            // leaves the caller with non-null, empty collections.
            lines = new List<Tuple<double, double, double, double>>();
            polygons = new List<List<Tuple<double, double>>>();
            text = new List<Tuple<string, double, double, double>>();

            string path = shapePath + @"\" + shapeName;
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            if (shape == null) { return; }

            // DimensionGenerator works from the found shape, and GetPrimitives overwrites all
            // three out values with its line, polygon and text tuples, built with the given
            // textHeight and scaleFactor.
            DimensionGenerator dg = new DimensionGenerator(shape);
            dg.GetPrimitives(out lines, out polygons, out text, textHeight, scaleFactor);
        }

        /// <summary>
        /// Get properties for a shape
        /// </summary>
        /// <param name="shapeName"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetProperties(string shapeName, string categoryPath)
        {
            string path = categoryPath + @"\" + shapeName;
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            List<string> properties = new List<string>();
            // On a failed lookup the list holds one message naming the shape and category instead
            // of property lines, so the result is never empty.
            if (shape == null) { properties.Add(shapeName + " not found at " + categoryPath); return properties; }

            DB_BaseDesign db = null;
            // Shapes that are DB_BaseDesign report geometric-axis values. Any other shape falls
            // back to the principal-axis values available on DB_Base.
            if (shape is DB_BaseDesign) { db = (shape as DB_BaseDesign); }
            if (db == null)
            {
                properties.Add("Principal Axis Properties: ");
                // Every value is formatted by Unit.show with a fixed unit, the shared
                // Unit.DisplayDecimalPlaces and the unit symbol, so changing the global decimal
                // setting changes all of these lines.
                properties.Add("A = " + Unit.show(ETUnit.AREA_SMALL_UNIT, shape.Area, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("I1 = " + Unit.show(ETUnit.INERTIA_UNIT, shape.I1, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("I2 = " + Unit.show(ETUnit.INERTIA_UNIT, shape.I2, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Principal Angle = " + Unit.show(ETUnit.ANGLE_UNIT, shape.PrincipalAngle, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                // Nullable values such as J and Cw appear only when the shape supplies them, so
                // the line count varies from shape to shape.
                if (shape.J.HasValue)
                    properties.Add("J = " + Unit.show(ETUnit.INERTIA_UNIT, shape.J.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (shape.Cw.HasValue)
                    properties.Add("Cw = " + Unit.show(ETUnit.WARPING_CONSTANT_UNIT, shape.Cw.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                // When the minus and plus moduli compare equal through DoubleUtility.Equals, they
                // collapse into one S1 line. Otherwise both sides are listed; for example, S1Minus
                // 10 and S1Plus 12 give an S1_neg_2 line and an S1_pos_2 line.
                if (DoubleUtility.Equals(shape.S1Minus, shape.S1Plus))
                {
                    properties.Add("S1 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S1Minus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else
                {
                    properties.Add("S1_neg_2 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S1Minus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("S1_pos_2 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S1Plus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                // Same collapse rule for the second principal axis.
                if (DoubleUtility.Equals(shape.S2Minus, shape.S2Plus))
                {
                    properties.Add("S2 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S2Minus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else
                {
                    properties.Add("S2_neg_1 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S2Minus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("S2_pos_1 = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, shape.S2Plus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
            }
            else
            {
                // Design shapes list area, the inertias about x and y, the product of inertia, Zx,
                // Zy, the angle and the radii first, then the optional values.
                properties.Add("Geometric Axis Properties:");
                properties.Add("A = " + Unit.show(ETUnit.AREA_SMALL_UNIT, db.Area, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Ix = " + Unit.show(ETUnit.INERTIA_UNIT, db.Ix, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Iy = " + Unit.show(ETUnit.INERTIA_UNIT, db.Iy, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Ixy = " + Unit.show(ETUnit.INERTIA_UNIT, db.Ixy, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Zx = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.Zx, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Zy = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.Zy, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Principal Angle = " + Unit.show(ETUnit.ANGLE_UNIT, db.PrincipalAngle, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Rx = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.Rx, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Ry = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.Ry, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                // Ro, J, Cw, H and the shear center coordinates are nullable and are added only
                // when present.
                if (db.Ro.HasValue)
                    properties.Add("Ro = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.Ro.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Ip = " + Unit.show(ETUnit.INERTIA_UNIT, db.Ip, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (db.J.HasValue)
                    properties.Add("J = " + Unit.show(ETUnit.INERTIA_UNIT, db.J.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (db.Cw.HasValue)
                    properties.Add("Cw = " + Unit.show(ETUnit.WARPING_CONSTANT_UNIT, db.Cw.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (db.H.HasValue)
                    properties.Add("H = " + Unit.show(ETUnit.UNITLESS_UNIT, db.H.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Centroid x = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.CentroidX, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Centroid y = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.CentroidY, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (db.ShearCenterX.HasValue)
                    properties.Add("Shear center x = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.ShearCenterX.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                if (db.ShearCenterY.HasValue)
                    properties.Add("Shear center y = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db.ShearCenterY.Value, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                // Sx and Sy collapse to one line each when both sides match, and otherwise split
                // into _neg and _pos lines, as in the principal branch.
                if (DoubleUtility.Equals(db.SxMinus, db.SxPlus))
                {
                    properties.Add("Sx = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SxMinus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else
                {
                    properties.Add("Sx_neg_y = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SxMinus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("Sx_pos_y = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SxPlus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                if (DoubleUtility.Equals(db.SyMinus, db.SyPlus))
                {
                    properties.Add("Sy = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SyMinus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else
                {
                    properties.Add("Sy_neg_x = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SyMinus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("Sy_pos_x = " + Unit.show(ETUnit.SECTION_MODULUS_UNIT, db.SyPlus, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
            }

            // add width / height
            List<LineGeometry> lineGeom = new List<LineGeometry>();
            // Width and height come from the drawing geometry's bounding box and are skipped when
            // the shape has none. For example, a minimum of (−3, 0) and a maximum of (3, 10) give
            // a width of 6 and a height of 10.
            var sg = shape.DrawingGeometry;
            if (sg != null)
            {
                var max = sg.MaxBoundary();
                var min = sg.MinBoundary();
                double width = max.X - min.X;
                double height = max.Y - min.Y;
                properties.Add("Width = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, width, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Height = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, height, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));

                double xcenter = (max.X + min.X) / 2.0;
                double ycenter = (max.Y + min.Y) / 2.0;
                for (int i = 0; i < sg.Outlines; i++)
                {
                    IPoint3D last = sg.OutlinePolygon(i).CornerPoints.Last();
                    foreach (IPoint3D p in sg.OutlinePolygon(i).CornerPoints)
                    {
                        double x1 = last.X - xcenter;
                        double y1 = -(last.Y - ycenter);
                        double x2 = p.X - xcenter;
                        double y2 = -(p.Y - ycenter);

                        lineGeom.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2)));
                        last = p;
                    }
                }
                for (int i = 0; i < sg.Holes; i++)
                {
                    IPoint3D last = sg.HolePolygon(i).CornerPoints.Last();
                    foreach (IPoint3D p in sg.HolePolygon(i).CornerPoints)
                    {
                        double x1 = last.X - xcenter;
                        double y1 = -(last.Y - ycenter);
                        double x2 = p.X - xcenter;
                        double y2 = -(p.Y - ycenter);

                        lineGeom.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2)));
                        last = p;
                    }
                }
            }

            // add material specific properties
            if (shape is DB_IShape)
            {
                // The type checks run in order and at most one branch adds lines. I, channel, tee
                // and zee shapes report flange and web thickness, read from the subtype's own
                // properties.
                DB_IShape db_db = shape as DB_IShape;
                properties.Add("Flange Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.FlangeThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Web Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.WebThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (shape is DB_Channel)
            {
                DB_Channel db_db = shape as DB_Channel;
                properties.Add("Flange Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.FlangeThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Web Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.WebThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (shape is DB_Tee)
            {
                DB_Tee db_db = shape as DB_Tee;
                properties.Add("Flange Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.FlangeThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Web Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.WebThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (shape is DB_Pipe)
            {
                DB_Pipe db_db = shape as DB_Pipe;
                // Pipes and rectangular tubes report a single wall thickness instead of flange and
                // web values.
                properties.Add("Wall Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.Thickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (shape is DB_RectangularTube)
            {
                DB_RectangularTube db_db = shape as DB_RectangularTube;
                properties.Add("Wall Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.Thickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (shape is DB_Zee)
            {
                DB_Zee db_db = shape as DB_Zee;
                properties.Add("Flange Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.FlangeThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("Web Thickness = " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, db_db.WebThickness, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }

            // Lines come out in a fixed order: header, axis properties, width and height, then
            // thickness lines.
            return properties;
        }

        /// <summary>
        /// Perform simplified bending calculation using properties from AISC shapes
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="categoryPath"></param>
        /// <returns></returns>
        public static IEnumerable<string> BeamCalculations(string shapeName, string categoryPath, bool strongAxis, double spanLength,
            double uniformLoad, List<Tuple<double, double>> pointLoads, double fy)
        {
            // The first line names the axis. strongAxis also chooses between the x and y moduli
            // and between the shear formulas further down.
            List<string> properties = new List<string>
            {
                strongAxis
                    ? "Strong Axis Beam Analysis:"
                    : "Weak Axis Beam Analysis:"
            };

            // The inputs are echoed first, using length, linear force and force units, so the
            // caller sees the values as they are formatted.
            properties.Add("Beam length = " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, spanLength, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            properties.Add("Uniform load = " + Unit.show(ETUnit.LINEAR_FORCE_UNIT, uniformLoad, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            // One point load gets a single line, and several get a count line followed by one
            // indented line each. An empty list adds nothing, but pointLoads must not be null
            // because Count is read. Each tuple is (force, distance from the left end).
            if (pointLoads.Count == 1)
            {
                properties.Add("Concentrated load = " +
                          Unit.show(ETUnit.FORCE_UNIT, pointLoads[0].Item1, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces,
                              ETShowUnit.SHOW_UNIT) + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, pointLoads[0].Item2, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (pointLoads.Count > 1)
            {
                properties.Add(pointLoads.Count + " Concentrated loads:");
                foreach (Tuple<double, double> pl in pointLoads)
                {
                    properties.Add("   " +
                          Unit.show(ETUnit.FORCE_UNIT, pl.Item1, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces,
                              ETShowUnit.SHOW_UNIT) + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, pl.Item2, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
            }
            // The extremes start at the opposite limits of double, so the first sample always
            // replaces them. The x values record where each extreme occurs.
            double m_max = double.MinValue, x_max = 0;
            double m_min = double.MaxValue, x_min = 0;
            double v_max = double.MinValue, xv_max = 0;
            double v_min = double.MaxValue, xv_min = 0;
            // 101 samples give 100 equal steps that include both ends: x = i/100 × spanLength, so
            // a span of 10 is sampled every 0.1. An extreme between samples is only approximated.
            int num = 101;
            for (int i = 0; i < num; i++)
            {
                double x = ((double)i / (num - 1)) * spanLength;
         
                // These are the uniform-load terms for a beam whose moment is zero at both ends,
                // with a left reaction of wL/2. For w = 2 and L = 10 at x = 5, v = 10 − 10 = 0 and
                // m = 50 − 25 = 25.
                double v = uniformLoad * spanLength / 2 - uniformLoad * x;
                double m = uniformLoad * spanLength / 2 * x - uniformLoad * x * x / 2;

                foreach (Tuple<double, double> pl in pointLoads)
                {
                    double force = pl.Item1;
                    double dist = pl.Item2;
                    // Loads with a distance outside 0..spanLength are ignored rather than clamped,
                    // and they still appear in the echoed input lines.
                    if (dist < 0 || dist > spanLength) { continue; }
                    // This is the left support's share of the point load. For P = 6 at dist = 4 on
                    // L = 10 it is 6 × 6 / 10 = 3.6.
                    double point_reaction = force * (spanLength - dist) / spanLength;
                    // Left of the load only that reaction acts; at or right of it, the load itself
                    // is also subtracted. In the example, x = 2 adds 3.6 to v and 7.2 to m, while
                    // x = 5 adds −2.4 to v and 18 − 6 = 12 to m. A sample exactly at dist takes
                    // the second branch, so it records the shear just right of the load.
                    if (x < dist)
                    {
                        v += point_reaction;
                        m += point_reaction * x;
                    }
                    else
                    {
                        v += point_reaction - force;
                        m += (point_reaction * x) - (force * (x - dist));
                    }                    
                }

                // Strict comparisons keep the first x at which a tied extreme occurs.
                if (v > v_max) { v_max = v; xv_max = x; }
                if (v < v_min) { v_min = v; xv_min = x; }
                if (m > m_max) { m_max = m; x_max = x; }
                if (m < m_min) { m_min = m; x_min = x; }
            }
            
            // A negative product means the moment takes both signs along the span, so both
            // extremes are printed. Otherwise only the larger magnitude is printed. With only
            // positive loads, m_min is 0 at the supports, the product is 0, and the single M line
            // shows m_max.
            if (m_max * m_min < 0) 
            {
                properties.Add("M,min = " + Unit.show(ETUnit.MOMENT_UNIT, m_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, x_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("M,max = " + Unit.show(ETUnit.MOMENT_UNIT, m_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, x_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (Math.Abs(m_min) > Math.Abs(m_max))
            {
                properties.Add("M = " + Unit.show(ETUnit.MOMENT_UNIT, m_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, x_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else
            {
                properties.Add("M = " + Unit.show(ETUnit.MOMENT_UNIT, m_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, x_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }

            // Shear follows the same rule. Under a uniform load alone, v runs from wL/2 down to
            // −wL/2, so both V,min and V,max are printed.
            if (v_max * v_min < 0)
            {
                properties.Add("V,min = " + Unit.show(ETUnit.FORCE_UNIT, v_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, xv_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                properties.Add("V,max = " + Unit.show(ETUnit.FORCE_UNIT, v_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, xv_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else if (Math.Abs(v_min) > Math.Abs(v_max))
            {
                properties.Add("V,min = " + Unit.show(ETUnit.FORCE_UNIT, v_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, xv_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            else
            {
                properties.Add("V,max = " + Unit.show(ETUnit.FORCE_UNIT, v_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                    + " @ " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, xv_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }

            // get shape properties
            string path = categoryPath + @"\" + shapeName;
            // The shape is looked up only after the diagram lines are written. A missing or
            // non-design shape therefore still returns the loads, moments and shears, followed by
            // "No design information".
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            DB_BaseDesign db = null;
            if (shape != null && shape is DB_BaseDesign)
            {
                db = (DB_BaseDesign)shape;
            }
            // From here on, v_max holds the largest shear magnitude rather than the signed
            // maximum, and only the fv formulas read it.
            v_max = Math.Max(Math.Abs(v_max), Math.Abs(v_min));
            // mp, lp and lr stay 0 unless a branch sets them, and zero values are suppressed in
            // the AISC lines.
            double mp = 0.0, lp = 0.0, lr = 0.0;
            if (db != null)
            {
                double fv = 0.0;
                if (db is DB_IShape)
                {
                    DB_IShape db_db = (DB_IShape)db;
                    if (strongAxis)
                    {
                        fv = v_max / (db_db.Depth * db_db.WebThickness);
                        if (fy > 0)
                        {
                            // mp is fy times Zx. lp is 1.76 × Ry × √(29000/fy). The fy > 0 guard
                            // keeps both square roots from dividing by zero or taking a negative
                            // argument.
                            mp = fy * db_db.Zx;
                            lp = 1.76 * db_db.Ry * Math.Sqrt(29000.0 / fy);
                            // c is depth minus one flange thickness. j combines Iy, c and SxMinus,
                            // and lr takes its square root together with √(29000/(0.7·fy)).
                            double c = db_db.Depth - db_db.FlangeThickness;
                            double j = (db_db.Iy * c) / (2 * db_db.SxMinus);
                            lr = Math.PI * Math.Sqrt(j) * Math.Sqrt(29000.0 / (0.7 * fy));
                        }
                    }
                    else
                    {
                        fv = v_max / (2.0 * db_db.Width * db_db.FlangeThickness);
                        if (fy > 0)
                        {
                            mp = fy * db_db.Zy;
                        }
                    }
                }
                else if (db is DB_Rectangle && ! (db is DB_RectangularTube))
                {
                    DB_Rectangle db_db = (DB_Rectangle)db;
                    // Solid rectangles use 1.5 times the average shear V/A, so V = 12 on A = 6
                    // gives 3. Rectangular tubes are excluded by the type test and get no fv.
                    fv = (v_max / db_db.Area) * 1.5;
                }
                else if (db is DB_Channel)
                {
                    DB_Channel db_db = (DB_Channel)db;
                    if (strongAxis)
                    {
                        fv = v_max / (db_db.Depth * db_db.WebThickness);
                        if (fy > 0)
                        {
                            mp = fy * db_db.Zx;
                            lp = 1.76 * db_db.Ry * Math.Sqrt(29000.0 / fy);
                            // For channels, lr is computed only when Cw is available, with j taken
                            // as √(Iy·Cw)/SxMinus. Without Cw, only Mp and Lp can appear.
                            if (db_db.Cw.HasValue)
                            {
                                double j = Math.Sqrt(db_db.Iy * db_db.Cw.Value) / db_db.SxMinus;
                                lr = Math.PI * Math.Sqrt(j) * Math.Sqrt(29000.0 / (0.7 * fy));
                            }
                        }
                    }
                    else
                    {
                        fv = v_max / (2.0 * db_db.Width * db_db.FlangeThickness);
                        if (fy > 0)
                        {
                            mp = fy * db_db.Zy;
                        }
                    }
                }
                else if (db is DB_Tee)
                {
                    DB_Tee db_db = (DB_Tee)db;
                    if (strongAxis)
                    {
                        fv = v_max / (db_db.Depth * db_db.WebThickness);
                        // Tee strong-axis mp is set without checking fy. When fy ≤ 0, the later fy
                        // > 0 test still keeps the AISC lines from appearing.
                        mp = fy * db_db.Zx;
                    }
                    else
                    {
                        fv = v_max / (db_db.Width * db_db.FlangeThickness);
                    }
                }
                // fv is printed only when it is nonzero, so shapes without a shear branch show no
                // Fv line.
                if (!DoubleUtility.IsZero(fv)) {
                    properties.Add("Fv = " + Unit.show(ETUnit.STRESS_UNIT, fv, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }

                double fb_max = 0, fb_min = 0;

                // The minus-side modulus divides the moments as they are, and the plus side
                // divides their negatives. This gives stresses of opposite sign at the two extreme
                // fibers. Weak-axis analysis swaps in the y moduli.
                double sx_inv = db.SxMinus;               // section modulus
                double sx_inv_pos = db.SxPlus;
                if (!strongAxis)
                {
                    sx_inv = db.SyMinus;
                    sx_inv_pos = db.SyPlus;
                }
                // fb_min collects only negative stresses and fb_max only positive ones, and both
                // start at 0. With m_max 25, m_min 0 and both moduli 5, fb2 = 5 sets fb_max and
                // fb4 = −5 sets fb_min.
                double fb1 = m_min / sx_inv, fb2 = m_max / sx_inv;
                if (fb1 < 0 && fb1 < fb_min) { fb_min = fb1; }
                if (fb2 < 0 && fb2 < fb_min) { fb_min = fb2; }
                if (fb1 > 0 && fb1 > fb_max) { fb_max = fb1; }
                if (fb2 > 0 && fb2 > fb_max) { fb_max = fb2; }

                double fb3 = -m_min / sx_inv_pos, fb4 = -m_max / sx_inv_pos;
                if (fb3 < 0 && fb3 < fb_min) { fb_min = fb3; }
                if (fb4 < 0 && fb4 < fb_min) { fb_min = fb4; }
                if (fb3 > 0 && fb3 > fb_max) { fb_max = fb3; }
                if (fb4 > 0 && fb4 > fb_max) { fb_max = fb4; }

                double fb_pipe_min = Math.Min(fb_min, fb_min);
                double fb_pipe_max = Math.Max(fb_max, fb_max);

                // When both signs are present, two lines are printed. When only a negative stress
                // exists, a single Fb line shows it. Otherwise the single line shows fb_max, which
                // may be 0.
                if (!DoubleUtility.IsZero(fb_pipe_min) && !DoubleUtility.IsZero(fb_pipe_max))
                {
                    properties.Add("Fb,min = " + Unit.show(ETUnit.STRESS_UNIT, fb_pipe_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("Fb,max = " + Unit.show(ETUnit.STRESS_UNIT, fb_pipe_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else if (!DoubleUtility.IsZero(fb_pipe_min))
                {
                    properties.Add("Fb = " + Unit.show(ETUnit.STRESS_UNIT, fb_pipe_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                else
                {
                    properties.Add("Fb = " + Unit.show(ETUnit.STRESS_UNIT, fb_pipe_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                }
                // The AISC lines appear only when both fy and mp are positive. Lp and Lr each need
                // a positive value, so weak-axis and tee results show Mp alone.
                if (fy > 0 && mp > 0)
                {
                    properties.Add("AISC Steel:");
                    properties.Add("   Mp = " + Unit.show(ETUnit.MOMENT_UNIT, mp, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    if (lp > 0)
                    {
                        properties.Add("   Lp = " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, lp, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    }
                    if (lr > 0)
                    {
                        properties.Add("   Lr = " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, lr, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    }
                }
                // The warning compares only the largest absolute bending stress with fy. Shear
                // stress and Mp are not part of this test, and fy ≤ 0 disables it.
                if (fy > 0 && Math.Max(Math.Abs(fb_pipe_min), Math.Abs(fb_pipe_max)) > fy)
                {
                    properties.Add("Material yield stress has been exceeded!");
                }
            }
            else
            {
                // This line is reached when the lookup failed or when the shape is not a
                // DB_BaseDesign.
                properties.Add("No design information");
            }
            return properties;
        }

        /// <summary>
        /// Return whether the shape has a plastic moment
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="shapePath"></param>
        /// <returns></returns>
        public static bool HasPlasticMoment(string shapeName, string shapePath)
        {
            // Same key rule as the other lookups, so a name found by GetProperties is found here
            // too.
            string path = shapePath + @"\" + shapeName;
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            if (shape == null) { return false; }

            // The category test is a case-insensitive substring match. The three accepted types
            // are the ones for which BeamCalculations can set mp, so true means an Mp line is
            // possible when fy > 0. Shapes outside such categories return false whatever their
            // type.
            if (shapePath.ToLower().Contains("aisc"))
            {
                if (shape is DB_IShape || shape is DB_Channel || shape is DB_Tee)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Perform simplified column calculation using properties from AISC shapes
        /// </summary>
        /// <param name="shapeName"></param>
        /// <param name="categoryPath"></param>
        /// <returns></returns>
        public static IEnumerable<string> ColumnCalculations(string shapeName, string categoryPath, double columnLength, 
            double axialLoad, double ex, double ey)
        {
            List<string> properties = new List<string>();

            // Length and load are echoed together on one line before any lookup, so they appear
            // even when the shape is missing.
            properties.Add("KL = " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, columnLength, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT)
                + ", P = " + Unit.show(ETUnit.FORCE_UNIT, axialLoad, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));

            // Each eccentricity times the axial load gives the moment about the other axis. For
            // example, P = 100 with ey = 2 gives Mx = 200. Zero moments are left out of the
            // output.
            double mx = axialLoad * ey;
            double my = axialLoad * ex;
            if (!DoubleUtility.IsZero(mx)) {
                properties.Add("Mx = " + Unit.show(ETUnit.MOMENT_UNIT, mx, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            if (!DoubleUtility.IsZero(my))
            {
                properties.Add("My = " + Unit.show(ETUnit.MOMENT_UNIT, my, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
            }
            
            string path = categoryPath + @"\" + shapeName;
            DB_Base shape = ShapeDatabase.DB.FindShape(path, false, true);
            DB_BaseDesign db = null;
            // Only DB_BaseDesign shapes carry the moduli used below. Anything else ends with "No
            // design information" after the echoed lines.
            if (shape != null && shape is DB_BaseDesign)
            {
                db = (DB_BaseDesign)shape;
            }

            if (db != null)
            {
                // The radii of gyration are recomputed from Ix/A and Iy/A here, not read from the
                // shape's stored Rx and Ry.
                double rx = Math.Sqrt(db.Ix / db.Area);
                double ry = Math.Sqrt(db.Iy / db.Area);

                // compute the axial stress
                double fa = -axialLoad / db.Area;

                // compute the bending stress
                double fb_sp1 = mx / db.SxPlus - my / db.SyPlus;
                // The four combinations pair each sign of mx with each sign of my, using the plus
                // or minus modulus for the fiber on that side. The largest and smallest are kept
                // as the bending extremes.
                double fb_sp2 = mx / db.SxPlus + my / db.SyMinus;
                double fb_sp3 = -mx / db.SxMinus - my / db.SyPlus;
                double fb_sp4 = -mx / db.SxMinus + my / db.SyMinus;
                double fb_max = Math.Max(Math.Max(Math.Max(fb_sp1, fb_sp2), fb_sp3), fb_sp4);
                double fb_min = Math.Min(Math.Min(Math.Min(fb_sp1, fb_sp2), fb_sp3), fb_sp4);

                // The slenderness ratios are unitless and use NICE_UNIT, −1 decimal places and no
                // unit symbol, unlike the fixed-format lines around them.
                properties.Add("Kl/rx =" + Unit.show(ETUnit.UNITLESS_UNIT, columnLength / rx, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
                properties.Add("Kl/ry =" + Unit.show(ETUnit.UNITLESS_UNIT, columnLength / ry, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
                // Fa is −P/A, so a positive axial load prints as a negative stress.
                properties.Add("Fa = " + Unit.show(ETUnit.STRESS_UNIT, fa, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));

                // Bending lines appear only when there is an eccentricity, and combined lines only
                // when fa is nonzero. For example, with P = 100, A = 10, ey = 2, ex = 0 and Sx =
                // 50 on both sides, fa = −10 and fb = ±4, giving combined values of −6 and −14.
                if (!DoubleUtility.IsZero(ex) || !DoubleUtility.IsZero(ey)) 
                { 
                    properties.Add("Fb max = " + Unit.show(ETUnit.STRESS_UNIT, fb_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    properties.Add("Fb min = " + Unit.show(ETUnit.STRESS_UNIT, fb_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    if (!DoubleUtility.IsZero(fa)) 
                    {
                        properties.Add("Fb combined max = " + Unit.show(ETUnit.STRESS_UNIT, fa + fb_max, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                        properties.Add("Fb combined min = " + Unit.show(ETUnit.STRESS_UNIT, fa + fb_min, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.SHOW_UNIT));
                    }
                }
            }
            else
            {
                properties.Add("No design information");
            }
            return properties;
        }

        /// <summary>
        /// Holds one straight segment as two public endpoint fields, set once by the constructor.
        /// GetProperties creates these while walking polygon edges.
        /// </summary>
        public class LineGeometry
        {
            public Point p1;
            public Point p2;

            public LineGeometry(Point _p1, Point _p2)
            {
                p1 = _p1;
                p2 = _p2;
            }
        }
    }
}
