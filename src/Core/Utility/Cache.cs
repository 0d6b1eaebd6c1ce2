/*
 * Stores values by key, computing each one with the supplied getter on first request and returning
 * the stored value on later calls.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Core.Utility
{
	public class Cache<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> mCache;

		public Cache()
		{
			mCache = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// On a miss the getter runs once and its result is stored. On a hit the getter is ignored,
		/// even if it differs from the one used before.
		/// </summary>
		public TValue Get(TKey key, Func<TKey, TValue> getter)
		{
			if (!mCache.ContainsKey(key))
				mCache.Add(key, getter(key));
			return mCache[key];
		}
	}
}
