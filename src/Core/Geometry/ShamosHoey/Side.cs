/*
 * Side indicator with two values, Left and Right, for the ShamosHoey geometry code.
 */
namespace IXRARIX.Core.Geometry.ShamosHoey
{
    public enum Side
    {
        Left,
        Right
    }
}
