/*
 * Building-code data that can produce a UIObject through ToBuilder.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.Data.Load.ASCE7.Wind;

namespace IXRARIX.Data.Load.Building_Codes.ASCE7
{
    public interface IASCE7Data
    {
        UIObject ToBuilder();
    }
}
