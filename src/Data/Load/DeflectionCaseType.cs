/*
 * Kinds of deflection case, with Other for the rest.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Load
{
    public enum DeflectionCaseType
    {
        LiveOnly,
        WindOrSnow,
        DeadPlusLive,
        Other
    }
}
