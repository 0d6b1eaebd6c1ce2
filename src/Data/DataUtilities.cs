/*
 * Extension methods that run a caller-supplied action on one data item or many, with the item's ID
 * check suppressed while the action runs. Some overloads then report the modified items to a
 * change tracker. Every overload ends up in the single-item version without a tracker.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Data.Management;

namespace IXRARIX.Data
{
    public static class DataUtilities
    {
        public static void ModifyData<T>(this IEnumerable<T> data, Action<T> modify, ITrackingChange change) where T : BaseData
        {
            data.ModifyData(modify);
            // The tracker is notified only after every item in the sequence has been modified.
            change.ModifyRange(data);
        }
        public static void ModifyData<T>(this IEnumerable<T> data, Action<T> modify) where T : BaseData
        {
            foreach( T d in data )
            {
                d.ModifyData(modify);
            }
        }
        public static void ModifyData<T>(this T item, Action<T> modify, ITrackingChange change) where T : BaseData
        {
            item.ModifyData(modify);
            change.Modify(item);
        }
        public static void ModifyData<T>(this T item, Action<T> modify) where T : BaseData
        {
            // The ID-check suppression is switched on just for the duration of the caller's
            // action.
            item.PrivateProjectSuppressIDCheck(true);
            modify(item);
            item.PrivateProjectSuppressIDCheck(false);
        }
    }
}
