using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;


namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// Dimensions of a length-preserving section, both what it's nomially used for (physical section)
    /// and what it means to analyze (composite/analyzable sections)
    /// </summary>
    /// <remarks>
    /// Sections are basically a way to purely describe shapes
    /// </remarks>
    public interface ISection : IAnalysisBlob, IShapeGeometry, IShapeArcs, IShapePolygons
    {
        /// <summary>
        /// Some sections come from Csx strings and some come from Paths.
        /// Saying, which one could be helpful
        /// </summary>
        ShapeSource Source { get; }

        /// <summary>
        /// The geometry used when drawing this section
        /// </summary>
        IShapeGeometry DrawingGeometry { get; }

        /// <summary>
        /// The name of this section type
        /// </summary>
        string SectionName { get; }

        /// <summary>
        /// See if this shape has the same shape as another shape
        /// </summary>
        bool IsSameShape(ISection shape);

        /// <summary>
        /// If this shape is mutable, answers a clone of itself,
        /// mutable to edit
        /// </summary>
        /// <returns></returns>
        ISection CloneIfMutable();
    }
}
