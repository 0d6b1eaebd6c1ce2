using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// Low-level information about the shape geometry
    /// Suitable for 2D/Monochromatic and 3D colored vector drawings
    /// </summary>
    public interface IShapeOutline
    {
        /// <summary>
        /// Answers the number of outlines that this shape has.
        /// Partnumbers will go from 0 to {this value - 1}
        /// </summary>
        int Outlines { get; }

        /// <summary>
        /// Answers the number of holes that this shape has
        /// </summary>
        int Holes { get; }
    }


    /// <summary>
    /// Higher-level shape information
    /// </summary>
    public interface IShapePolygons : IShapeOutline
    {
        /// <summary>
        /// Answers an outline as a set of clean and connected polygons
        /// </summary>
        IPolygon3D OutlinePolygon(int partNumber);

        /// <summary>
        /// Answers a hole as a set of connected polygons
        /// </summary>
        IPolygon3D HolePolygon(int partNumber);
    }


    /// <summary>
    /// Returns shape information as 2D Arcs
    /// </summary>
    public interface IShapeArcs : IShapeOutline
    {
        /// <summary>
        /// Answers the outline of this shape as a continuum of connected 2D
        /// arcs for each part number (0-Outlines)
        /// </summary>
        IEnumerable<IArc2D> Outline(int partNumber);

        /// <summary>
        /// Answers the hole of this shape as a continuum of connected 2D
        /// arcs for each part number (0-Holes)
        /// </summary>
        IEnumerable<IArc2D> Hole(int partNumber);
    }
}
