/*
 * Wraps the shared debugging assertions with fixed engine messages: one for null objects and one
 * for false conditions.
 */
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA
{
    public static class Check
    {
        public static void NullCheck(object o)
        {
            Debugging.AssertObject(o, "engine null check failed");
        }

        public static void ConditionCheck(bool condition)
        {
            Debugging.AssertCondition(condition, "engine condition check failed");
        }
    }

}
