/*
 * Groups preference items under one category name and persists them through an IPreferenceStorage:
 * Save and Load push the name, write each item's ValueText or read text back by its Name, then
 * pop. The list order, set by AddPreference and Sort, is the save order.
 */
using IXRARIX.Core.Utility;
using System.Collections.Generic;

namespace IXRARIX.Data.Preferences
{
	class PreferenceCategory : IPreferenceCategory
	{
		public PreferenceCategory(string name)
		{
			Debugging.AssertString(name, "a name is required");
            Name = name;
            mItems = new List<IPreferenceItem>();
        }

		/// <summary>
		/// Returns the category name
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// If this property is true, then property 'Preferences' is not null
		/// </summary>
		public bool HasPreferences { get { return mItems != null; } }

		public IEnumerable<IPreferenceItem> Preferences { get { return mItems; } }

        public void AddPreference(IPreferenceItem item, string toolTip)
        {
            Debugging.AssertObject(item, "item must be defined");

            item.ToolTip = toolTip;
            mItems.Add(item);
        }
        public void AddPreference(IPreferenceItem item, bool atBeginning)
        {
            Debugging.AssertObject(item, "item must be defined");

            // Inserting at 0 puts the item ahead of all earlier ones.
            if (atBeginning)
                mItems.Insert(0, item);
            else
                mItems.Add(item);
        }

        public void Sort()
        {
            mItems.Sort(new PreferenceComparer());
        }

        public void Save(IPreferenceStorage Storage)
		{
			// Pushing first makes the writes below nest under this category; the pop after them
			// closes it.
			Storage.PushCategory(Name);
            foreach (IPreferenceItem item in mItems)
            {
                Storage.SavePreference(item.Name, item.ValueText);
            }
			Storage.PopCategory();
		}

		public void Load(IPreferenceStorage Storage)
		{
			Storage.PushCategory(Name);
            foreach (IPreferenceItem item in mItems)
            {
                string value = Storage.LoadPreference(item.Name);
                // A missing stored value leaves the item at its current value; SetValue's result
                // is ignored, so rejected text does too.
                if (value != null)
                    item.SetValue(value);
            }
			Storage.PopCategory();
		}

		public void ResetDefaults()
		{
            foreach (IPreferenceItem item in mItems)
                item.ResetDefault();
		}
		private List<IPreferenceItem> mItems;
	}
}
