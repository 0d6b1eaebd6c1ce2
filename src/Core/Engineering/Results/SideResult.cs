/*
 * ISideResultLocation is a point that carries a displacement vector and the four SideUnitResult
 * values. ISideResult is a line that reports a resultant and an average for each of those values,
 * plus an overturning moment.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
    public enum SideUnitResult
    {
        InplaneShear,
        Axial,
        FlexuralShear,
        FlexuralMoment
    }

    public interface ISideResultLocation : IPoint3D
    {
        IVector3D Displacement { get; }
        double this[SideUnitResult type] { get; }
    }

    public interface ISideResult : IBasicSideResult, ILine3D
    {
        double OverturningMoment { get; }
        double Resultant(SideUnitResult type);
        double Average(SideUnitResult type);
    }
}
