/*
 * Holds an existing item together with a template that carries its intended new state; both are
 * asserted present and fixed once built.
 */
using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    public class ModificationPair<T> where T : IBaseData
    {
        public readonly T Original;
        public readonly T Template;
        public ModificationPair(T orig, T template)
        {
            Debugging.AssertObject(orig, "orig sent to ModPair");
            Debugging.AssertObject(template, "template sent to ModPair");
            Original = orig;
            Template = template;
        }
    }
}
