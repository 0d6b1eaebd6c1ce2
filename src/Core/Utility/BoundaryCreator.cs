using System;
using System.Collections.Generic;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;


namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// Helper class that creates boundary polygons.
    /// </summary>
    public static class BoundaryCreator
    {
        /// <summary>
        /// Creates a rectangular polygon
        /// </summary>
        /// <param name="pos">The position of the rectangle</param>
        /// <param name="width">The width of the rectangle</param>
        /// <param name="depth">The depth of the rectangle</param>
        /// <param name="boundary">The resultant boundary for the rectangle</param>
        /// <param name="theta">The angle rotation of the points about the center of the rectangle</param>
        /// <returns>A boolean that indicates if the polygon was successfully created or not</returns>
        public static bool CreateRectangle(IPoint3D pos, double width, double depth,
                                             ref List<IPoint3D> boundary, double theta)
        {
            // A null list is replaced with a new one, which the ref parameter hands back to the
            // caller. A non-null list is reused and cleared, so any earlier points are discarded.
            if (boundary == null)
                boundary = new List<IPoint3D>();

            boundary.Clear();

            // Validation runs after the clear, so a thrown exception leaves the caller's list
            // empty.
            if (width <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");
            if (depth <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            // Corners run counterclockwise from the lower left, with Z forced to 0 and no repeated
            // closing point. For example, pos (0,0), width 4 and depth 2 give (-2,-1), (2,-1),
            // (2,1), (-2,1).
            boundary.Add(new Point3D(pos.X - width / 2, pos.Y - depth / 2, 0));
            boundary.Add(new Point3D(pos.X + width / 2, pos.Y - depth / 2, 0));
            boundary.Add(new Point3D(pos.X + width / 2, pos.Y + depth / 2, 0));
            boundary.Add(new Point3D(pos.X - width / 2, pos.Y + depth / 2, 0));

            double xr, yr, x, y;
            double cs = Math.Cos(theta);
            double sn = Math.Sin(theta);
            // This is a standard 2D rotation about pos: each vertex is shifted so pos is the
            // origin, rotated, then shifted back. For theta = π/2 (cs 0, sn 1), the corner offset
            // (2,-1) becomes (1,2). Points are changed in place, which the foreach allows only
            // because Point3D is a reference type.
            foreach (Point3D p in boundary)
            {
                x = p.X - pos.X;
                y = p.Y - pos.Y;
                xr = (cs * x) - (sn * y);
                yr = (sn * x) + (cs * y);
                p.X = xr + pos.X;
                p.Y = yr + pos.Y;
            }

            return true;
        }

        /// <summary>
        /// Builds a band of the given thickness around the segment from pt1 to pt2. The sides are
        /// offset horizontally, perpendicular to the segment, and the endpoints keep their own Z
        /// values.
        /// </summary>
        public static bool CreateRectangle(IPoint3D pt1, IPoint3D pt2, double thickness,
                ref List<IPoint3D> boundary)
        {
            if (boundary == null)
                boundary = new List<IPoint3D>();

            boundary.Clear();

            if (thickness <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            double length = thickness / 2;

            if (pt1 == null || pt2 == null)
                throw new ArgumentNullException("BoundaryCreator point in rectangle has a null reference");

            // Coordinates are narrowed to float here and in the corner vectors below, so the
            // results carry float precision.
            Vector3D main = new Vector3D((float)(pt2.X - pt1.X),
                                         (float)(pt2.Y - pt1.Y),
                                         (float)(pt2.Z - pt1.Z));
            main.Normalize();

            if (main.Length <= 0)
                throw new ArgumentException("BoundaryCreator vector length less than or equal to zero");

            Vector3D angleVector = new Vector3D(0, 0, 1);
            // The cross product of the direction with the Z axis is the horizontal perpendicular
            // (dy, -dx, 0). It has zero length when the segment runs straight along Z, so such a
            // segment is rejected below.
            Vector3D core = Vector3D.Cross(main, angleVector);

            if (core.Length <= 0)
                throw new ArgumentException("BoundaryCreator vector length less than or equal to zero");
            core.Normalize();

            Vector3D offset = core;
            offset.Scale((float)length);

            Vector3D pt1_1 = new Vector3D((float)pt1.X, (float)pt1.Y, (float)pt1.Z);
            pt1_1 += offset;

            Vector3D pt2_1 = new Vector3D((float)pt2.X, (float)pt2.Y, (float)pt2.Z);
            pt2_1 += offset;

            // offset and core are the same object, already scaled to the half thickness above, so
            // -1 puts the second side the same distance on the opposite side.
            offset = core;
            offset.Scale(-1.0);
            Vector3D pt1_2 = new Vector3D((float)pt1.X, (float)pt1.Y, (float)pt1.Z);
            pt1_2 += offset;

            Vector3D pt2_2 = new Vector3D((float)pt2.X, (float)pt2.Y, (float)pt2.Z);
            pt2_2 += offset;

            // Produces five points: side one at pt1, side two at pt1, side two at pt2, side one at
            // pt2, then the first corner repeated to close the outline. For example, pt1 (0,0,0),
            // pt2 (10,0,0) and thickness 2 give core (0,-1,0) and the points (0,-1), (0,1),
            // (10,1), (10,-1), (0,-1).
            boundary.Add(new Point3D(pt1_1.X, pt1_1.Y, pt1_1.Z)); //0
            boundary.Add(new Point3D(pt1_2.X, pt1_2.Y, pt1_2.Z)); //1
            boundary.Add(new Point3D(pt2_2.X, pt2_2.Y, pt2_2.Z)); //2
            boundary.Add(new Point3D(pt2_1.X, pt2_1.Y, pt2_1.Z)); //3
            boundary.Add(new Point3D(pt1_1.X, pt1_1.Y, pt1_1.Z)); //close boundary

            return true;
        }
        public static bool CreateSquare(IPoint3D pos, double width, 
                                        ref List<IPoint3D> boundary, double theta)
        {
            // A square is the rectangle with equal width and depth, so it gets the same
            // validation, corner order and rotation.
            return CreateRectangle(pos, width, width, ref boundary, theta);
        }
        public static bool CreateCircle(IPoint3D pos, double radius, 
                                        ref List<IPoint3D> boundary, int numPts = 25)
        {
            if (boundary == null)
                boundary = new List<IPoint3D>();

            boundary.Clear();

            if (radius <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            // Points start at the top (angle 0 gives sin 0 and cos 1) and step clockwise by
            // 2π/numPts. For example, numPts 4 and radius 1 give (0,1), (1,0), (0,-1), (-1,0)
            // around pos. The first point is not repeated and no rotation is applied. A numPts of
            // zero or less leaves the list empty but still returns true.
            for (int i = 0; i < numPts; i++)
            {
                boundary.Add(new Point3D(pos.X + (radius * Math.Sin(2 * Math.PI * i / numPts)),
                                         pos.Y + (radius * Math.Cos(2 * Math.PI * i / numPts)),
                                         0));
            }

            return true;
        }
        public static bool CreateISection(IPoint3D pos, double width, double depth, double bw, double bf, 
                                          ref List<IPoint3D> boundary, double theta)
        {
            if (boundary == null)
                boundary = new List<IPoint3D>();

            boundary.Clear();

            if (width <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");
            if (depth <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");
            if (bw <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");
            if (bf <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            boundary.Add(new Point3D(pos.X - (width / 2), pos.Y - (depth / 2), 0));
            boundary.Add(new Point3D(pos.X + (width / 2), pos.Y - (depth / 2), 0));
            boundary.Add(new Point3D(pos.X + (width / 2), pos.Y - (depth / 2) + bf, 0));
            boundary.Add(new Point3D(pos.X + (bw), pos.Y - (depth / 2) + bf, 0));
            boundary.Add(new Point3D(pos.X + (bw), pos.Y + (depth / 2) - bf, 0));
            boundary.Add(new Point3D(pos.X + (width / 2), pos.Y + (depth / 2) - bf, 0));
            boundary.Add(new Point3D(pos.X + (width / 2), pos.Y + (depth / 2), 0));
            boundary.Add(new Point3D(pos.X - (width / 2), pos.Y + (depth / 2), 0));
            boundary.Add(new Point3D(pos.X - (width / 2), pos.Y + (depth / 2) - bf, 0));
            boundary.Add(new Point3D(pos.X - (bw), pos.Y + (depth / 2) - bf, 0));
            boundary.Add(new Point3D(pos.X - (bw), pos.Y - (depth / 2) + bf, 0));
            boundary.Add(new Point3D(pos.X - (width / 2), pos.Y - (depth / 2) + bf, 0));

            // Applies the same in-place rotation about pos as the first CreateRectangle.
            double xr, yr, x, y;
            double cs = Math.Cos(theta);
            double sn = Math.Sin(theta);
            foreach (Point3D p in boundary)
            {
                x = p.X - pos.X;
                y = p.Y - pos.Y;
                xr = (cs * x) - (sn * y);
                yr = (sn * x) + (cs * y);
                p.X = xr + pos.X;
                p.Y = yr + pos.Y;
            }

            return true;
        }
        /// <summary>
        /// Draws an arrow pointing down with its tip at pos. The head fills the lower third of
        /// height and spans ±width. The part above it widens from ±width/2 to ±0.75*width at the
        /// top. For example, width 2 and height 3 give (0,0), (2,1), (1,1), (1.5,3), (-1.5,3),
        /// (-1,1), (-2,1).
        /// </summary>
        public static bool Create2DDownArrow(IPoint3D pos, double width, double height,
                                              ref List<IPoint3D> boundary)
        {
            if (width <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");
            if (height <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            float w2 = (float)width / 2;
            float h2 = (float)height * 2 / 3;
            float w = (float)width;
            float h = (float)height * 1 / 3;

            boundary.Add(new Point3D((float)pos.X, (float)pos.Y, 0));
            boundary.Add(new Point3D((float)pos.X + w, (float)pos.Y + h, 0));
            boundary.Add(new Point3D((float)pos.X + w2, (float)pos.Y + h, 0));
            boundary.Add(new Point3D((float)pos.X + 1.5 * w2, (float)pos.Y + h + h2, 0));
            boundary.Add(new Point3D((float)pos.X - 1.5 * w2, (float)pos.Y + h + h2, 0));
            boundary.Add(new Point3D((float)pos.X - w2, (float)pos.Y + h, 0));
            boundary.Add(new Point3D((float)pos.X - w, (float)pos.Y + h, 0));

            return true;
        }

        public static bool CreatePolygon(IPoint3D pos, double radius, int nSides,
                    ref List<IPoint3D> boundary, double theta)
        {
            if (boundary == null)
                boundary = new List<IPoint3D>();

            boundary.Clear();

            if (radius <= 0)
                throw new ArgumentException("BoundaryCreator parameter less than or equal to zero");

            // Vertices sit on a circle of the given radius about pos. The start angle is shifted
            // by half a step (π/nSides), so a side rather than a vertex faces up. For example,
            // nSides 4 and radius 1 give corners near (0.707,0.707), (0.707,-0.707),
            // (-0.707,-0.707), (-0.707,0.707). An nSides of zero or less leaves the list empty.
            for (int i = 0; i < nSides; i++)
            {
                boundary.Add(new Point3D(pos.X + radius * Math.Sin(2 * Math.PI * i / nSides + Math.PI / nSides),
                                         pos.Y + radius * Math.Cos(2 * Math.PI * i / nSides + Math.PI / nSides),
                                         0));
            }

            double cs = Math.Cos(theta);
            double sn = Math.Sin(theta);
            foreach (Point3D pt in boundary)
            {
                double x = pt.X - pos.X;
                double y = pt.Y - pos.Y;
                double xr = (cs * x) - (sn * y);
                double yr = (sn * x) + (cs * y);
                pt.X = xr + pos.X;
                pt.Y = yr + pos.Y;
            }
            return true;
        }
    }
}
