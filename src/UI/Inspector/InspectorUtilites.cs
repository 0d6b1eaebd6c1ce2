/*
 * Gathers modification pairs from UI objects into a set and hands a non-empty set to a
 * caller-supplied modify step. CollectModifiedObjects calls getPair once per object and drops null
 * results, and ModifyObjects builds on it.
 */
using IXRARIX.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.UI.Inspector
{
    public static class InspectorUtilites
    {
        public static ModificationSet<T> CollectModifiedObjects<T, T2>(IEnumerable<T2> objs, Func<T2, ModificationPair<T>> getPair) where T : BaseData where T2 : UIObject
        {
            ModificationSet<T> set = new ModificationSet<T>();
            foreach (T2 obj in objs)
            {
                ModificationPair<T> pair = getPair(obj);

                if (pair != null)
                    set.Add(pair);
            }
            return set;
        }

        public static bool? ModifyObjects<T, T2>(
            IEnumerable<T2> objs,
            Func<T2, ModificationPair<T>> getPair,
            Func<ModificationSet<T>, bool> modify
        ) where T : BaseData where T2 : UIObject
        {
            ModificationSet<T> set = CollectModifiedObjects<T, T2>(objs, getPair);
            if (set.Any())
            {
                return modify(set);
            }
            // Returning null when nothing was collected lets callers tell "nothing to change"
            // apart from modify's own true or false result, and modify is never called with an
            // empty set.
            return null;
        }
    }
}
