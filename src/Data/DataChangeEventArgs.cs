/*
 * Describes a data change as a tree. Each node records one item and the state it moved to, and
 * CascadingEffects holds the changes that followed from it. The observer properties walk the whole
 * tree depth-first through the recursive FindItems, collect the items whose node state matches a
 * filter, and drop duplicates. The modified and broken lists leave out any item that also appears
 * anywhere in the tree as NeedsDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data
{
    public class DataChangeEventArgs : EventArgs
    {
        public readonly BaseData Item;
        public readonly DataState State;
        /// <summary>
        /// Starts empty, so a change with no follow-on effects is a one-node tree. Callers add
        /// child reports to this list after construction.
        /// </summary>
        public readonly List<DataChangeEventArgs> CascadingEffects;
        public DataChangeEventArgs(BaseData item, DataState state)
        {
            Item = item;
            State = state;
            CascadingEffects = new List<DataChangeEventArgs>();
        }
        public IEnumerable<BaseData> AllObservers
        {
            get
            {
                // A null filter matches every node, so the root item is included along with all
                // cascaded items.
                return FindItems(default(DataState?));
            }
        }
        public IEnumerable<BaseData> ObserversToRemove
        {
            get
            {
                return FindItems(new DataState?(DataState.NeedsDelete));
            }
        }
        public IEnumerable<BaseData> ModifiedObservers
        {
            get
            {
                // Example: if item A appears once as Modified and once as NeedsDelete, Except
                // removes it. Only items that changed without also being deleted are returned.
                return Enumerable.ToList<BaseData>(Enumerable.Except<BaseData>(FindItems(new DataState?(DataState.Modified)), FindItems(new DataState?(DataState.NeedsDelete))));
            }
        }
        public IEnumerable<BaseData> BrokenObservers
        {
            get
            {
                return Enumerable.ToList<BaseData>(Enumerable.Except<BaseData>(FindItems(new DataState?(DataState.Invalid)), FindItems(new DataState?(DataState.NeedsDelete))));
            }
        }
        private List<BaseData> FindItems(DataState? state)
        {
            List<BaseData> list = new List<BaseData>();
            FindItems(state, this, list);
            // An item reached through several branches, or recorded at several nodes, is collapsed
            // to a single entry.
            return list.Distinct<BaseData>().ToList<BaseData>();
        }
        private void FindItems(DataState? state, DataChangeEventArgs report, List<BaseData> items)
        {
            // With no filter every node is taken; otherwise only nodes whose state equals the
            // filter value are taken.
            if( !state.HasValue || ( report.State == state.GetValueOrDefault() && state.HasValue ) )
            {
                items.Add(report.Item);
            }
            foreach (DataChangeEventArgs current in report.CascadingEffects)
            {
                FindItems(state, current, items);
            }
        }
    }
}
