/*
 * A set that also keeps insertion order and index access: the list holds order and supports
 * indexing, while the hash set answers membership checks.
 */
namespace IXRARIX.Core.Utility
{
	using System.Collections;
	using System.Collections.Generic;

	public class FastSet<T> : IEnumerable<T>
	{
		private readonly List<T> mList;
		private readonly HashSet<T> mSet;
		public T this[int index] { get { return mList[index];} }
		public int Count { get { return mList.Count; } }

		public bool Contains(T item)
		{
			return mSet.Contains(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return mList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return mList.GetEnumerator();
		}

		/// <summary>
		/// Duplicates are rejected without changing the set, and false is returned. Otherwise the
		/// item is appended to the end of the list.
		/// </summary>
		public bool Add(T item)
		{
			if (!mSet.Add(item))
				return false;

			mList.Add(item);
			return true;
		}

		public void Clear()
		{
			mList.Clear();
			mSet.Clear();
		}

		public bool Remove(T item)
		{
			mSet.Remove(item);
			return mList.Remove(item);
		}

		public FastSet()
		{
			mList = new List<T>();
			mSet = new HashSet<T>();
		}
	}
}
