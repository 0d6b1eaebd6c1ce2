namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// The geometry of a shape, both as arcs and as polygons, for drawing and meshing.
    /// </summary>
    public interface IShapeGeometry : IShapeArcs, IShapePolygons
    {
    }
}
