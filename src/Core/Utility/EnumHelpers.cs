/*
 * Lists an enum type's values as a sequence or as a cached read-only list, parses names back to
 * values, and splits a value's name at camel-case boundaries. BuildLazyCollection waits until
 * Lazy.Value is first read. It then copies the values into the private ImmutableArray wrapper,
 * either in the order Enum.GetValues gives them or sorted by their ToString text. Callers
 * therefore get an IReadOnlyList that cannot be changed through that interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Utility
{
    public static class EnumHelpers
    {
        public static IEnumerable<T> EnumerateEnum<T>()
        {
            // T is unconstrained, so a non-enum T makes Enum.GetValues throw; because this is an
            // iterator, the throw happens on first enumeration rather than at the call.
            foreach(object v in Enum.GetValues(typeof(T)))
            {
                yield return (T)v;
            }
        }

        public static Lazy<IReadOnlyList<T>> BuildLazyCollection<T>()
        {
            return new Lazy<IReadOnlyList<T>>(() => new ImmutableArray<T>(EnumerateEnum<T>()));
        }

        public static Lazy<IReadOnlyList<T>> BuildLazyCollection<T>(bool orderByToString)
        {
            if(!orderByToString)
            {
                return BuildLazyCollection<T>();
            }
            return new Lazy<IReadOnlyList<T>>(() => new ImmutableArray<T>(EnumerateEnumAndOrderByString<T>()));
        }

        private static IEnumerable<T> EnumerateEnumAndOrderByString<T>()
        {
            List<T> list = new List<T>();
            foreach(object v in Enum.GetValues(typeof(T)))
            {
                list.Add((T)v);
            }

            return list.OrderBy(x => x.ToString());
        }

        public static T Parse<T>(string name)
        {
            // Matching is case-sensitive, and an unknown name throws.
            return (T)Enum.Parse(typeof(T), name);
        }

        /// <summary>
        /// Returns the enum name split at its camel-case boundaries.
        /// </summary>
        public static string GetNiceName(this Enum value)
        {
            var name = Enum.GetName(value.GetType(), value);

            return StringHelpers.SplitCamelCase(name);
        }

        private class ImmutableArray<T> : IReadOnlyList<T>
        {
            private readonly T[] mData;
            private readonly int mLength;

            public ImmutableArray(IEnumerable<T> data)
            {
                // ToArray copies the source once, so later changes to the source never reach the
                // wrapper, and the count is fixed at construction.
                mData = data.ToArray();
                mLength = mData.Length;
            }

            public T this[int index] => mData[index];

            public int Count => mLength;

            public IEnumerator<T> GetEnumerator()
            {
                return ((IEnumerable<T>)mData).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
