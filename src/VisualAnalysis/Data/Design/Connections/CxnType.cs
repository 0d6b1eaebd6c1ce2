/*
 * Lists the connection kinds: base plates, shear tabs, flange plates, end plates and the bolted or
 * welded double-angle combinations.
 */
namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    public enum CxnType
    {
        BasePlate,
        ShearTab,
        WeldedFlangePlate,
        BoltedFlangePlate,
        BoltedEndPlate,
        DoubleAngleBolted,
        DoubleAngleWeldedBolted,
        DoubleAngleWelded,
        DoubleAngleBoltedWelded
    }
}
