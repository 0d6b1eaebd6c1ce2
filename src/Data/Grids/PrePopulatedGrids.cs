/*
 * Supplies a fixed catalogue of ready-made grids, plus a default rectangular grid whose spacing
 * and division counts come from user preferences. The default grid is built lazily from the six
 * preference values on first access. If the grid built from preferences fails validation, a
 * hard-coded equivalent replaces it. The other grids are static instances created once with the
 * type, so every enumeration of Grids or XYGrids hands out the same objects.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Grids
{
    public class PrePopulatedGrids
    {
        /// <summary>
        /// Spacing preferences for the default grid; a Z-spacing of 0 makes the default grid
        /// planar, because RectangularGrid collapses an axis with zero spacing to a single layer.
        /// </summary>
        public static readonly PhysicalPreference DefaultXSpacing = new PhysicalPreference("Default X-Spacing", 24d, ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE, -1);
        public static readonly PhysicalPreference DefaultYSpacing = new PhysicalPreference("Default Y-Spacing", 24d, ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE, -1);
        public static readonly PhysicalPreference DefaultZSpacing = new PhysicalPreference("Default Z-Spacing", 0d, ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE, -1);
        /// <summary>
        /// Division-count preferences whose last two arguments, 0 and 1000, match the range
        /// RectangularGridBuilder enforces when it reads divisions from a stream.
        /// </summary>
        public static readonly IntPreference DefaultXDivisions = new IntPreference("Default X-Divisions", 50, 0, 1000);
        public static readonly IntPreference DefaultYDivisions = new IntPreference("Default Y-Divisions", 50, 0, 1000);
        public static readonly IntPreference DefaultZDivisions = new IntPreference("Default Z-Divisions", 0, 0, 1000);
        /// <summary>
        /// Lazy evaluates GetDefaultGrid once, so the preference values are read only at the first
        /// DefaultGrid access, and later preference changes do not alter the cached grid.
        /// </summary>
        private static readonly Lazy<RectangularGrid> mDefaultGrid = new Lazy<RectangularGrid>(GetDefaultGrid);

        private static RectangularGrid GetDefaultGrid()
        {
            var g = new RectangularGrid(false, "Default", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 
                DefaultXSpacing.DoubleValue, DefaultYSpacing.DoubleValue, DefaultZSpacing.DoubleValue, 
                DefaultXDivisions.IntValue, DefaultYDivisions.IntValue, DefaultZDivisions.IntValue);
            // IsValid returns an error message or null, so any message (for example a negative
            // spacing) selects the fallback, whose 24, 24, 0 spacing and 50, 50, 0 divisions equal
            // the preferences' default values.
            if (g.IsValid() != null)
                return new RectangularGrid(false, "Default", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 24, 24, 0, 50, 50, 0);
            return g;
        }

        public static RectangularGrid DefaultGrid => mDefaultGrid.Value;

        private static LineGrid LineGrid = new LineGrid(false, "Line", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 100, 12);
        private static RectangularGrid PlaneGrid = new RectangularGrid(false, "2D Plane", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 12, 12, 0, 100, 100, 0);
        private static IrregularGrid PlaneIrregularGrid = new IrregularGrid(false, "2D Plane Irregular", new Point3D(0, 0, 0), new Point3D(0, 0, 0), new List<double> { 360, 360 }, new List<double> { 240, 240, 240 }, new List<double> { });
        private static RectangularGrid Grid3D = new RectangularGrid(false, "3D Space", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 120, 120, 120, 10, 10, 10);
        private static IrregularGrid IrregularGrid3D = new IrregularGrid(false, "3D Space Irregular", new Point3D(0, 0, 0), new Point3D(0, 0, 0), new List<double> { 360, 360 }, new List<double> { 240, 240, 240 }, new List<double> { 120, 120, 120, 120, 120, 120 });
        private static PolarGrid PolarGrid = new PolarGrid(false, "Polar", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 60, 0, 2, 24, 0);
        private static SphericalGrid SphericalGrid = new SphericalGrid(false, "Spherical", new Point3D(0, 0, 0), new Point3D(0, 0, 0), 120, Math.PI / 6, Math.PI / 12, 1, 12, 12);

        public static IEnumerable<BaseGrid> Grids
        {
            get
            {
                yield return DefaultGrid;
                yield return LineGrid;
                yield return PlaneGrid;
                yield return PlaneIrregularGrid;
                yield return Grid3D;
                yield return IrregularGrid3D;
                yield return PolarGrid;
                yield return SphericalGrid;
            }
        }

        /// <summary>
        /// XY-only subset that leaves out the 3D rectangular, 3D irregular and spherical grids, and
        /// keeps the default grid first, as in Grids.
        /// </summary>
        public static IEnumerable<BaseGrid> XYGrids
        {
            get
            {
                yield return DefaultGrid;
                yield return LineGrid;
                yield return PlaneGrid;
                yield return PlaneIrregularGrid;
                yield return PolarGrid;
            }
        }
    }
}
