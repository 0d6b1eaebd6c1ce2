/*
 * Option enums for wind input: use of a value (ignore, calculate or override), enclosure, design
 * wind case, pressure coefficient source, direction and hill shape.
 */
namespace IXRARIX.Data.Load.ASCE7
{
    public enum UseOption
    {
        Ignore,
        Calculate,
        Override,
    }

    public enum Enclosure
    {
        Enclosed, PartiallyEnclosed, PartiallyOpen, Open,
    }

    public enum DesignWindLC
    { Case1, Case2, Case3, Case4, MinimumWind };

    public enum UsePressureCoefficients
    { Calculate_Pressure_Coefficient, Manual_Pressure_Coefficient }

    public enum CardinalDirection
    { North, South, East, West, }

    public enum TopoHillShape
    {
        Escarpment2D,
        Ridge2D,
        Asymmetric3D,
    }
}
