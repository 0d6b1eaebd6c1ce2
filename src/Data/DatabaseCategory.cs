/*
 * Base for an enumerable collection of database items of one type, with a heading that defaults to
 * the item type's name. Add appends a batch and then enforces two rules on the whole list. First,
 * no item may appear twice, judged by the item's equality; second, no two items may share a Path.
 * If either rule fails, the exception message lists each offending path once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    public abstract class DatabaseCategory<T> : IEnumerable<T> where T : IDatabaseItem
    {
        protected string mHeading;
        protected readonly List<T> mItems;
        protected DatabaseCategory()
        {
            mHeading = typeof(T).Name;
            mItems = new List<T>();
        }
        /// <summary>
        /// The copy gets its own list holding the same items, so adding to one category does not
        /// change the other.
        /// </summary>
        public DatabaseCategory(DatabaseCategory<T> toCopy)
        {
            Debugging.AssertObject(toCopy, "toCopy sent to DatabaseCategory copy ctor");
            mHeading = toCopy.mHeading;
            mItems = new List<T>(toCopy.mItems);
        }
        /// <summary>
        /// New items are appended before the checks and removed again if an exception is thrown.
        /// </summary>
        public virtual void Add(IEnumerable<T> newItems)
        {
            Debugging.AssertObject(newItems, "items sent to DatabaseCategory.Add");
            int countBefore = mItems.Count;
            mItems.AddRange(newItems);
            // Grouping by the item itself uses the item's equality, and skipping the first member
            // of each group leaves only the extra copies. Example: items A, B, A yield one A. The
            // query is deferred and is evaluated by the Any and foreach below, before the
            // rollback.
            IEnumerable<T> a = from m in mItems
                group m by m into grp
                from x in grp.Skip<T>(1)
                select x;
            if (Enumerable.Any<T>(a))
            {
                List<string> list = new List<string>{ "Database contains duplicate objects", "Duplicate Object Paths:" };
                foreach( T current in a )
                {
                    if( !list.Contains( current.Path ) )
                    {
                        list.Add( current.Path );
                    }
                }
                // countBefore marks where the new batch starts, so only the appended items are
                // removed and the earlier contents stay as they were.
                mItems.RemoveRange(countBefore, mItems.Count - countBefore);
                throw new IXRARIXException(string.Join(Environment.NewLine, (IEnumerable<string>)list));
            }
            // This check runs only when no exact duplicates exist. Example: an existing X at path
            // P and a new, distinct Y at path P form a group with one extra member, so the batch
            // fails.
            a = from m in mItems
                group m by m.Path into grp
                from x in grp.Skip<T>(1)
                select x;
            // No shared paths, so the new items stay in the list.
            if (!Enumerable.Any<T>(a))
            {
                return;
            }
            List<string> list2 = new List<string>{ "Database contains items with the same path.", "Duplicate Paths:" };
            foreach( T current2 in a )
            {
                if( !list2.Contains( current2.Path ) )
                {
                    list2.Add( current2.Path );
                }
            }
            mItems.RemoveRange(countBefore, mItems.Count - countBefore);
            throw new IXRARIXException(string.Join(Environment.NewLine, (IEnumerable<string>)list2));
        }
        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
