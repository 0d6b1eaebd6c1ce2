/*
 * Turns the arc-based outlines and holes of a shape geometry into 3D polygons with many points
 * along curves, shifted by an offset and given a fixed winding. The constructor does all the work
 * once through a local helper, and the count and index members then only read the two stored
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// Convert an IShapeGeometry into roughened polygons
    /// </summary>
    public class GraphicGeometry : IShapePolygons, IShapeOutline
    {

        // will only have 3d and lots of points along all curves
        readonly Polygon3D[] mPolyOutlines;
        readonly Polygon3D[] mPolyHoles;

        readonly double dy;

        public GraphicGeometry(IShapeGeometry toRoughen, double dx, double dy, bool isTaper)
        {
            this.dy = dy; 
            mPolyOutlines = toRoughen.GetOutlines().Select(o => RoughOut(o, false)).ToArray();
            mPolyHoles = toRoughen.GetHoles().Select(h => RoughOut(h, true)).ToArray();

            // Outlines come out counter-clockwise and holes clockwise. A null boundary yields a
            // null array entry instead of being skipped, so indexes stay aligned with the source
            // geometry.
            Polygon3D RoughOut(IEnumerable<IArc2D> outline, bool wantCW)
            {
                if (outline == null)
                {
                    return null;
                }
                else
                {
                    // For tapers the third argument is fixed at 1e-6; otherwise it is a quarter of
                    // the mean arc length capped at 0.5, e.g. arcs averaging 1.2 give 0.3 and arcs
                    // averaging 4 give 0.5.
                    Polygon3D p = new Polygon3D(
                        outline,
                        4,
                        isTaper ? 1e-6 : (Math.Min(0.5, (outline.Average(a => a.ArcLength)) / 4.0)),
                        false
                    );
                    // Both offsets are applied to the points, but only dy is kept and exposed
                    // through Dy.
                    p.MoveBy(dx, dy, 0);
                    if (wantCW != p.HasClockwiseOrdering)
                    {
                        p.ReverseCorners();
                    }
                    return p;
                }
            }
        }

        public double Dy => dy;

        #region IShapePolygons
        public int Outlines => mPolyOutlines.Length;
        public int Holes => mPolyHoles.Length;

        public IPolygon3D OutlinePolygon(int partNumber)
        {
            return mPolyOutlines[partNumber];
        }

        public IPolygon3D HolePolygon(int partNumber)
        {
            return mPolyHoles[partNumber];
        }
        #endregion IShapePolygons
    }
}
