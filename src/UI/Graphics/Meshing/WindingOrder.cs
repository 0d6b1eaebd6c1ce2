/*
 * Names the two directions in which a polygon's vertices can be ordered.
 */
namespace IXRARIX.UI.Graphics.Meshing
{
    public enum WindingOrder
    {
        Clockwise,
        CounterClockwise
    }
}
