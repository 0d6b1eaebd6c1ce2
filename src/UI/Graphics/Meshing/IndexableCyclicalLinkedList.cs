/*
 * Provides a LinkedList that can be indexed by position with the same wrapping rule as
 * CyclicalList. It returns nodes rather than values, so callers can use them with the LinkedList
 * node operations.
 */
using System.Collections.Generic;

namespace IXRARIX.UI.Graphics.Meshing
{
    class IndexableCyclicalLinkedList<T> : LinkedList<T>
    {
        public LinkedListNode<T> this[int index]
        {
            get
            {
                while (index < 0) index = Count + index;
                if (index >= Count)
                    index = index % Count;
                // Each lookup walks from First, costing time proportional to the wrapped index.
                LinkedListNode<T> node = First;
                for (int i = 0; i < index; i++)
                {
                    node = node.Next;
                }

                return node;
            }
        }

        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }

        public int IndexOf(T item)
        {
            // Calls the walking indexer for each position, so a search costs time quadratic in
            // Count.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Value.Equals(item)) return i;
            }

            return -1;
        }
    }
}
