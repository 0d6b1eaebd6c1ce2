using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// Helper methods for IShapeXXX interfaces.
    /// </summary>
    public static class ShapeGeometryExtensions
    {
        /// <summary>
        /// Gets the maximum x and y values.
        /// </summary>
        public static IPoint3D MaxBoundary(this IShapePolygons shape)
        {
            // With no outlines, Max would throw on an empty sequence, so a zero point is returned
            // instead.
            if (shape.Outlines == 0) { return new Point3D(); }

            // FIND Maximum X point
            var maxX = Enumerable.Range(0, shape.Outlines)
                .Max(i => shape.OutlinePolygon(i).CornerPoints.Max(p => p.X));

            // FIND Maximum Y point
            var maxY = Enumerable.Range(0, shape.Outlines)
                .Max(i => shape.OutlinePolygon(i).CornerPoints.Max(p => p.Y));

            // Z is always zero because only X and Y are compared.
            return new Point3D(maxX, maxY, 0); 
               
        }


        /// <summary>
        /// Gets the minimum x and y values.
        /// </summary>
        public static IPoint3D MinBoundary(this IShapePolygons shape)
        {
            // Without this guard Min would throw on an empty sequence; a zero point also makes Min
            // and Max agree when no outlines exist.
            if (shape.Outlines == 0) { return new Point3D(); }

            // FIND Minimum X point
            var minX = Enumerable.Range(0, shape.Outlines)
                .Min(i => shape.OutlinePolygon(i).CornerPoints.Min(p => p.X));

            // FIND Minimum Y point
            var minY = Enumerable.Range(0, shape.Outlines)
                .Min(i => shape.OutlinePolygon(i).CornerPoints.Min(p => p.Y));

            return new Point3D(minX, minY, 0);
        }

        /// <summary>
        /// Gets the points along all boundary outlines.
        /// </summary>
        public static IEnumerable<IPoint3D> AllBoundaryPoints(this IShapePolygons shape)
        {
            Debugging.AssertObject(shape, "shape sent to AllBoundaryPoints");

            if (!shape.HasRealGeometry()) { return Enumerable.Empty<IPoint3D>(); }

            // ToList makes a single pass over the outlines now, so later changes to the shape do
            // not change the result.
            return Enumerable.Range(0, shape.Outlines)
                .Select(i => shape.OutlinePolygon(i))
                .SelectMany(b => b.CornerPoints)
                .ToList();

        }

        /// <summary>
        /// Does a shape define any outlines.
        /// </summary>
        public static bool HasRealGeometry(this IShapeOutline shape)
        {
            Debugging.AssertObject(shape, "shape sent to HasRealGeometry");
            return shape.Outlines > 0;
        }

        /// <summary>
        /// Converts the shape to mesh area for UI meshing.
        /// </summary>
        public static IReadOnlyList<MeshArea> ToMeshArea(this IShapePolygons section)
        {
            if (section == null) { throw new ArgumentNullException("section"); }

            var meshAreas = new List<MeshArea>();

            for (int i = 0; i < section.Outlines; i++)
            {
                // Each outline becomes its own mesh area, so one outline gives one area and no
                // outlines give an empty list.
                var meshArea = new MeshArea(section.OutlinePolygon(i));

                // Every hole is added to every outline's area; holes are not matched to the
                // outline that contains them.
                for (int j = 0; j < section.Holes; j++)
                {
                    meshArea.AddHole(section.HolePolygon(j));
                }

                meshAreas.Add(meshArea);
            }
            return meshAreas;
        }

        /// <summary>
        /// Gets the polygons that make up the shape.
        /// </summary>
        public static IEnumerable<IPolygon3D> AllPolygons(this IShapePolygons geometry)
        {
            if (geometry == null) { throw new ArgumentNullException(nameof(geometry)); }

            // Unlike AllBoundaryPoints, this is lazy: the polygons are fetched when enumerated,
            // with outlines first and holes after.
            var outlines = Enumerable.Range(0, geometry.Outlines)
                .Select(i => geometry.OutlinePolygon(i));

            var holes = Enumerable.Range(0, geometry.Holes)
                .Select(i => geometry.HolePolygon(i));

            return outlines.Concat(holes);
        }

        /// <summary>
        /// Gets the outlines from a shape on a per outline basis.
        /// </summary>
        public static IEnumerable<IEnumerable<IArc2D>> GetOutlines(this IShapeArcs shape)
        {
            // Each outline is fetched only when the outer sequence is enumerated.
            return Enumerable.Range(0, shape.Outlines).Select(i => shape.Outline(i));
        }

        /// <summary>
        /// Gets the holes from a shape on a per outline basis.
        /// </summary>
        public static IEnumerable<IEnumerable<IArc2D>> GetHoles(this IShapeArcs shape)
        {
            // Holes, like outlines, are read lazily and in index order.
            return Enumerable.Range(0, shape.Holes).Select(i => shape.Hole(i));
        }
    }
}
