using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data;

namespace IXRARIX.UI.Inspector
{
	/// <summary>
	/// The properties of the inspected objects, as an InspectorControl shows and edits them. With
	/// more than one object, a property is shown when every object has it, and an edit goes to
	/// all of them.
	/// </summary>
	public abstract class Inspector
	{
		private List<IXRARIXPropertyInfo> mItems;
		private readonly Dictionary<string, string> mErrors = new Dictionary<string, string>();

		/// <summary>
		/// Raised when the values may have changed; the control shows them anew.
		/// </summary>
		public event Action Refreshed;

		/// <summary>
		/// Raised when the properties or categories may have changed; the control lays itself out
		/// anew.
		/// </summary>
		public event Action CategoriesChanged;

		protected abstract IEnumerable<UIObject> Objects { get; }

		public string Heading
		{
			get
			{
				var objects = Objects.ToList();
				return objects.Count == 0 ? string.Empty : objects[0].Heading(objects.Count > 1);
			}
		}

		public IReadOnlyList<IXRARIXPropertyInfo> Items => mItems ?? (mItems = InspectorItems());

		/// <summary>
		/// The categories of the visible items, in the order they are shown.
		/// </summary>
		public IReadOnlyList<string> Categories =>
			CustomCategoryOrder(Items.Where(IsShown).Select(i => i.Category).Distinct());

		public bool IsShown(IXRARIXPropertyInfo item) => item.IsVisible;

		protected virtual List<IXRARIXPropertyInfo> InspectorItems()
		{
			var objects = Objects.ToList();
			foreach (var obj in objects)
				obj.CategoriesInvalid = OnCategoriesInvalid;

			var items = new List<IXRARIXPropertyInfo>();
			if (objects.Count == 0)
				return items;

			var perObject = objects.Select(o => o.BrowsableProperties().ToList()).ToList();
			foreach (var prop in perObject[0])
			{
				var same = perObject.Select(list => list.FirstOrDefault(p => p.IsSameProperty(prop))).ToList();
				if (same.Any(p => p == null))
					continue;
				items.Add(new IXRARIXPropertyInfoCollection(ShowDialog, OnObjectsModified, same));
			}
			return items;
		}

		/// <summary>
		/// Items of the inspector itself (such as totals) update their values here.
		/// </summary>
		protected virtual void RefreshInspectorLevelItems()
		{
		}

		protected virtual List<string> CustomCategoryOrder(IEnumerable<string> categoryNames)
		{
			return categoryNames.ToList();
		}

		protected virtual bool CategoryStartsExpanded(string categoryName)
		{
			return Objects.All(o => o.CategoryStartsExpanded(categoryName));
		}

		public bool StartsExpanded(string categoryName) => CategoryStartsExpanded(categoryName);

		/// <summary>
		/// Called after the user has set a value of the inspected objects.
		/// </summary>
		public virtual void OnObjectsModified()
		{
			Refresh();
		}

		/// <summary>
		/// Called when the user asks for the dialog of a dialog property.
		/// </summary>
		public virtual void ShowDialog(string propertyName)
		{
			Refresh();
		}

		public void Refresh()
		{
			RefreshInspectorLevelItems();
			Refreshed?.Invoke();
		}

		protected void OnCategoriesInvalid()
		{
			mItems = null;
			CategoriesChanged?.Invoke();
		}

		/// <summary>
		/// The entries that the user typed and that could not be taken, one message each.
		/// </summary>
		public IEnumerable<string> ErrorList() => mErrors.Values.ToList();

		internal void SetError(string id, string error)
		{
			if (string.IsNullOrEmpty(error))
				mErrors.Remove(id);
			else
				mErrors[id] = error;
		}
	}
}
