/*
 * Builds lists of original and template pairs that describe pending edits. The non-generic
 * ModificationPair factory can take a template directly, apply an action to a supplied clone, or
 * clone the original itself and then apply the action. The original is left unchanged only to the
 * extent that Clone yields an independent copy. ModificationSet provides factory and extension
 * helpers, including one that turns a sequence of items plus a single action into a set of
 * cloned-and-modified pairs. The generic ModificationSet<T> stores the pairs in a list and exposes
 * the originals and the templates as projections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    public class ModificationPair
    {
        public static ModificationPair<T> Create<T>(T original, T template) where T : IBaseData
        {
            return new ModificationPair<T>(original, template);
        }
        public static ModificationPair<T> Create<T>(T original, T clone, Action<T> modify) where T : IBaseData
        {
            // The action runs on the clone before the pair is built, so the template already holds
            // the edits.
            modify( clone );
            return ModificationPair.Create<T>(original, clone);
        }
        public static ModificationPair<T> Create<T>(T original, Action<T> modify) where T : IBaseData, IClone<T>
        {
            return ModificationPair.Create<T>(original, original.Clone(), modify);
        }
    }
    public static class ModificationSet
    {
        public static ModificationSet<T> Create<T>(T original, T template) where T : IBaseData
        {
            // The collection initializer calls Add(ModificationPair<T>) on a new, empty set.
            return new ModificationSet<T>{ ModificationPair.Create<T>(original, template) };
        }
        public static ModificationSet<T> Create<T>(IEnumerable<ModificationPair<T>> pairs) where T : IBaseData
        {
            return new ModificationSet<T>(pairs);
        }
        public static ModificationSet<T> ToModificationSet<T>(this IEnumerable<ModificationPair<T>> pairs) where T : IBaseData
        {
            return ModificationSet.Create<T>(pairs);
        }
        public static ModificationSet<T> ToModificationSet<T>(this IEnumerable<T> data, Action<T> modify) where T : IClone<T>, IBaseData
        {
            // The ModificationSet constructor consumes this query with ToList, so each item is
            // cloned and modified exactly once, during this call.
            return (from d in data select ModificationPair.Create<T>( d, modify )).ToModificationSet<T>();
        }
    }
    public class ModificationSet<T> : IEnumerable<ModificationPair<T>> where T : IBaseData
    {
        private readonly List<ModificationPair<T>> mPairs;
        public ModificationSet()
        {
            mPairs = new List<ModificationPair<T>>();
        }
        public ModificationSet(IEnumerable<ModificationPair<T>> pairs)
        {
            // Copies the pairs into a new list, so later changes to the source sequence do not
            // affect the set.
            mPairs = pairs.ToList<ModificationPair<T>>();
        }
        public void Add(T original, T template)
        {
            Add(ModificationPair.Create<T>(original, template));
        }
        public void Add(ModificationPair<T> item)
        {
            mPairs.Add(item);
        }
        public void RemoveAll(Predicate<ModificationPair<T>> match)
        {
            mPairs.RemoveAll(match);
        }
        public int Count
        {
            get
            {
                return mPairs.Count;
            }
        }
        public IEnumerable<T> Originals
        {
            get
            {
                // This is a deferred projection over the live list, so pairs added or removed
                // later appear on the next enumeration.
                return from p in mPairs select p.Original;
            }
        }
        public IEnumerable<T> Templates
        {
            get
            {
                return from p in mPairs select p.Template;
            }
        }
        public IEnumerator<ModificationPair<T>> GetEnumerator()
        {
            return mPairs.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
