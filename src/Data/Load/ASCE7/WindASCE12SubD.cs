/*
 * Exposure categories, roof types and wall roles for wind.
 */
namespace IXRARIX.Data.Load.ASCE7
{
    public enum Exposure { B, C, D, }

    public enum RoofType
    {
        Flat, Mono, Gable_Hip, Mansard
    }

    public enum WindWallType
    { Windward, Leeward, Side };
}
