/*
 * Provides a List whose indexer wraps out-of-range indices: negative values count back from the
 * end and large values wrap modulo Count. For example, on five items -1 maps to 4 and 7 maps to 2.
 * Because the indexer and RemoveAt are declared with new, calls made through a List<T> reference
 * bypass the wrapping.
 */
using System.Collections.Generic;

namespace IXRARIX.UI.Graphics.Meshing
{
    class CyclicalList<T> : List<T>
    {
        public new T this[int index]
        {
            get
            {
                while (index < 0) index = Count + index;
                if (index >= Count)
                    index = index % Count;
                return base[index];
            }
            set
            {
                while (index < 0) index = Count + index;
                if (index >= Count)
                    index = index % Count;
                base[index] = value;
            }
        }

        public CyclicalList()
        { }

        public CyclicalList(IEnumerable<T> collection) : base(collection)
        { }

        public new void RemoveAt(int index)
        {
            // Removes by value, so the first element equal to the wrapped item is removed, which
            // may sit before the given position.
            Remove(this[index]);
        }
    }
}
