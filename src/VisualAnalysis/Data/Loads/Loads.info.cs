/*
 * Defines the enumerations that classify loads: member load kinds and their local or global
 * directions, and node load types covering forces, moments, settlements and rotations along X, Y
 * and Z.
 */
namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public enum MemberLoadType
    {
        SinglePoint,
        Uniform,
        Linear,
        TempChange,
        TempGradient,
        WindOnIce,
        IceWeight
    }

    public enum MemberLoadDirection
    {
        AxialForce,
        ShearLocalY,
        ShearLocalZ,
        Torsion,
        MomentLocalY,
        MomentLocalZ,
        ForceGlobalX,
        ForceGlobalY,
        ForceGlobalZ,
        MomentGlobalX,
        MomentGlobalY,
        MomentGlobalZ
    }

    public enum NodeLoadType
    {
        ForceX,
        ForceY,
        ForceZ,

        MomentX,
        MomentY,
        MomentZ,

        SettlementX,
        SettlementY,
        SettlementZ,

        RotationX,
        RotationY,
        RotationZ,
    }
    /// <summary>
    /// CQC and SRSS name the complete quadratic combination and the square root of the sum of
    /// squares rules for combining modal responses.
    /// </summary>
    public enum ResponseAnalysisMethod { CQC_Method, SRSS_Method }
}
