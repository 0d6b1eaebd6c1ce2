/*
 * Maps targets to values in insertion order, kept as two parallel lists matched by index. Lookups
 * use List.IndexOf, so each one is a linear scan that compares keys with Equals. Every mutating
 * method must touch both lists together to keep them aligned.
 */
namespace IXRARIX.Data.Annotations
{
    using IXRARIX.Core.Utility;
    using System;
    using System.Collections.Generic;

    public class TargetDictionary<T>
    {
        private readonly List<IXRARIX.Data.Annotations.DimensionTarget> mKeys;
        private readonly List<T> mValues;

        public TargetDictionary()
        {
            this.mKeys = new List<IXRARIX.Data.Annotations.DimensionTarget>();
            this.mValues = new List<T>();
        }

        /// <summary>
        /// Rejects null and duplicate keys by assertion. The key and value are appended at the same
        /// index.
        /// </summary>
        public void Add(IXRARIX.Data.Annotations.DimensionTarget key, T value)
        {
            Debugging.AssertObject(key, "can't add a null key");
            Debugging.AssertCondition(!this.mKeys.Contains(key), "can't add a key if we already contain it");
            this.mKeys.Add(key);
            this.mValues.Add(value);
        }

        public IEnumerable<IXRARIX.Data.Annotations.DimensionTarget> Keys =>
            this.mKeys;

        public IEnumerable<T> Values =>
            this.mValues;

        /// <summary>
        /// Returns the key of the first matching value in insertion order, since values may repeat.
        /// Returns null when the value is absent.
        /// </summary>
        public IXRARIX.Data.Annotations.DimensionTarget FirstKeyForValue(T value)
        {
            IXRARIX.Data.Annotations.DimensionTarget target = null;
            int index = this.mValues.IndexOf(value);
            if (index >= 0)
            {
                Debugging.AssertCondition(this.mKeys.Count > index, "TargetDictionary, got out of synch");
                target = this.mKeys[index];
            }
            return target;
        }

        public int Count =>
            this.mKeys.Count;

        public bool ContainsKey(IXRARIX.Data.Annotations.DimensionTarget target) => 
            this.mKeys.Contains(target);

        /// <summary>
        /// The setter only replaces an existing entry and never adds one. For a missing key,
        /// IndexOf gives -1, and if the assertion does not stop execution, List throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[IXRARIX.Data.Annotations.DimensionTarget key]
        {
            get
            {
                int index = this.mKeys.IndexOf(key);
                Debugging.AssertCondition(index >= 0, "index out of range, I don't have that key");
                return this.mValues[index];
            }
            set
            {
                int index = this.mKeys.IndexOf(key);
                Debugging.AssertCondition(index >= 0, "index out of range, I don't have that key");
                this.mValues[index] = value;
            }
        }

        /// <summary>
        /// Clears both lists so the index pairing stays intact.
        /// </summary>
        public void Clear()
        {
            this.mKeys.Clear();
            this.mValues.Clear();
        }
    }
}
