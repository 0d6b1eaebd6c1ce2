/*
 * Forces for a design wind case: the primary force is always present, and the secondary force and
 * torsional moment are nullable.
 */
using IXRARIX.Core.Engineering;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public interface IWindDLCForces
    {
        double PrimaryForce { get; }
        double? SecondaryForce { get; }
        double? TorsionalMoment { get; }
    }
}
