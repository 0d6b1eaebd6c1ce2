/*
 * Bundles named 3D polygons, lines and points into one container. The constructor asserts that
 * each input sequence is present and copies it into an array. The three properties then expose
 * those arrays as read-only lists.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    public class CadFileObjects
    {
        private readonly IReadOnlyList<NamedObject<Polygon3D>> mPolygons;
        private readonly IReadOnlyList<NamedObject<Line3D>> mLines;
        private readonly IReadOnlyList<NamedObject<Point3D>> mPoints;
        public IReadOnlyList<NamedObject<Polygon3D>> Polygons
        {
            get
            {
                return mPolygons;
            }
        }
        public IReadOnlyList<NamedObject<Line3D>> Lines
        {
            get
            {
                return mLines;
            }
        }
        public IReadOnlyList<NamedObject<Point3D>> Points
        {
            get
            {
                return mPoints;
            }
        }
        public CadFileObjects(IEnumerable<NamedObject<Polygon3D>> polygons, IEnumerable<NamedObject<Line3D>> lines, IEnumerable<NamedObject<Point3D>> points)
        {
            Debugging.AssertObject(polygons, "polygons sent to CadFileObjects");
            Debugging.AssertObject(lines, "lines sent to CadFileObjects");
            Debugging.AssertObject(points, "points sent to CadFileObjects");
            // ToArray enumerates each sequence once, here. A lazy query is therefore evaluated at
            // construction and not on each property read, and later changes to the caller's
            // collections do not show through.
            mPolygons = polygons.ToArray();
            mLines = lines.ToArray();
            mPoints = points.ToArray();
        }
    }
}
