/*
 * Kinds of load combination, including no design and a member for allowable plus deflections.
 */
namespace IXRARIX.Data.Load
{
    public enum CombinationType
    { NoDesign, Strength, Allowable, Deflections, AllowableAndDeflections }
}
