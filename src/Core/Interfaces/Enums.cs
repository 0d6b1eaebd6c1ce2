/*
 * Shared enums for axes, coordinate systems and how lines, segments and vectors relate to each
 * other. InfiniteLineRelation tells Parallel apart from Collinear. SegmentRelation tells Identical
 * apart from Reversed, and TouchChain apart from TouchInterior. VectorDirection adds Skewed beside
 * the six signed axes.
 */
namespace IXRARIX.Core.Interfaces
{
    public enum Cartesian { X, Y, Z }

    public enum DefaultCoordinateSystem
    {
        Cartesian,
        PolarX,
        PolarY,
        PolarZ,
        Spherical,
    }

    public enum InfiniteLineRelation
    {
        Separate,
        Parallel,
        Intersect,
        Collinear,
    }

    public enum SegmentRelation
    {
        Separate,
        TouchChain,
        TouchInterior,
        Overlap,
        Intersect,
        Identical,
        Reversed,
    }

    public enum VectorDirection
    {
        PlusX,
        PlusY,
        PlusZ,
        MinusX,
        MinusY,
        MinusZ,
        Skewed,
    }
}
