/*
 * Load categories for common building components, plus a Custom member.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Data.Load
{
    public enum Categories
    {
        Ceilings,
        CoveringsRoofAndWall,
        FloorFill,
        FloorsFinish,
        WoodFloor,
        FramePartition,
        FrameWall,
        MasonryWall,
        Custom
    }
}
