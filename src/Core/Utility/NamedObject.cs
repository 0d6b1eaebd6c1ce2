/*
 * Immutable pairing of a name with an item. The constructor throws via Debugging when the name is
 * null or empty or the item is null.
 */
namespace IXRARIX.Core.Utility
{
	public class NamedObject<T>
	{
		readonly string mName;
		readonly T mItem;

		public string Name { get { return mName; } }
		public T Item { get { return mItem; } }

		public NamedObject(string name, T item) {
			Debugging.AssertString(name, "name sent to NamedObject");
			Debugging.AssertObject(item, "shape sent to NamedObject");
			mName = name;
			mItem = item;
		}
	}
}
