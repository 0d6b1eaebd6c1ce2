/*
 * Read-only plate results, looked up first by a PlanarLocation and then by quantity. Displacements
 * and forces take a single enum key. Each of the local, global and principal stress kinds is also
 * keyed by a PlatePlane, so it can be read at the mid, top or bottom plane. The local force set
 * lacks the MomentZ and ShearZ members that the global set has, and local stress has only SigmaX,
 * SigmaY and TauXY.
 */
using IXRARIX.Core.Engineering.Plate;

namespace IXRARIX.Core.Engineering.Results
{
    public interface IPlateResult
    {
        IPlate Plate { get; }
        IPlateResultLocation this[PlanarLocation location] { get; }
    }

    public interface IPlateResultLocation : IBasicPlateResultLocation
    {
        double this[PlateDisplacement type] { get; }
        double this[PlateLocalForce type] { get; }
        double this[PlateGlobalForce type] { get; }
        double this[PlateLocalStress type, PlatePlane plane] { get; }
        double this[PlateGlobalStress type, PlatePlane plane] { get; }
        double this[PlatePrincipalStress type, PlatePlane plane] { get; }
        /// <summary>
        /// BearingPressure is the only value here that takes no key: one number per location.
        /// </summary>
        double BearingPressure { get; }
    }

    public enum PlateDisplacement
    {
        GlobalX, GlobalY, GlobalZ, LocalZ
        //Dis
    }

    public enum PlateGlobalForce
    {
        MomentX, MomentY, MomentZ, MomentXY, ShearX, ShearY, ShearZ
    }

    public enum PlateGlobalStress
    {
        SigmaX, SigmaY, SigmaZ, TauXY, TauYZ, TauZX,
    }

    public enum PlateLocalForce
    {
        MomentX, MomentY, MomentXY, ShearX, ShearY
    }

    public enum PlateLocalStress
    {
        SigmaX, SigmaY, TauXY,
    }

    public enum PlatePlane
    {
        MidPlane, TopPlane, BottomPlane
    }

    public enum PlatePrincipalStress
    {
        MaxPrincipal, MinPrincipal, TauPrincipal, VonMises
    }
}
