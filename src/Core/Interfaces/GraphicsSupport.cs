/*
 * Internal tag that says whether a graphic object is a point, a line or a polygon.
 */
namespace IXRARIX.Core.Interfaces
{
    internal enum GraphicObjectType { Point, Line, Polygon }

    internal interface IGraphicsObject
    {
        GraphicObjectType Type { get; }
    }
}
