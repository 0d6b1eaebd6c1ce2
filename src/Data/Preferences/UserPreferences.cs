using IXRARIX.Core.Utility;
using IXRARIX.Data.UI;
using System.Collections.Generic;
using System.Linq;
using System;

namespace IXRARIX.Data.Preferences
{
	public class UserPreferences
	{
        #region Static members for reading from anywhere
        /// <summary>
        /// These are shared across the whole process, so resetting or changing them affects every
        /// reader.
        /// </summary>
        public static readonly PhysicalPreference GraphicPrintResolution = new PhysicalPreference("Print Resolution",300,Core.Units.ETUnit.UNITLESS_UNIT,96,600,-1);
        public static readonly OptionPreference ShapeDialogSorting = new OptionPreference("Shape Dialog Sorting", 0, UIEnums.ShapeDialogSortDisplay);
        #endregion

        public UserPreferences(string productName, string majorVersion, string section)
		{
			Debugging.AssertString(productName, "productName is required");
			Debugging.AssertString(majorVersion, "majorVersion must be defined");
			Debugging.AssertString(section, "section must be defined");

			ProductName = productName;
			MajorVersion = majorVersion;
			Section = section;
			mCategories = new List<PreferenceCategory>();
			// The storage is fixed when the object is built. MajorVersion is passed to it, but the
			// file name is made from the product and section only.
			Storage = new XMLStorage(ProductName, MajorVersion, Section);
		}

		/// <summary>
		/// Returns a string, the name of the product
		/// </summary>
		public string ProductName { get; private set; }

		/// <summary>
		/// Returns a string, the major version of the product (changes here imply
		/// changes to the settings data format)
		/// </summary>
		public string MajorVersion { get; private set; }

		/// <summary>
		/// Returns a string, the section for the stored preferences
		/// </summary>
		public string Section { get; private set; }

		/// <summary>
		/// Returns the storage instance (e.g. used to save data)
		/// </summary>
		public IPreferenceStorage Storage { get; protected set; }

		#region Category Management

		/// <summary>
		/// Returns an enumerable list of preference categories in the order added
		/// </summary>
		public IEnumerable<IPreferenceCategory> Categories { get { return mCategories; } }

		/// <summary>
		/// Adds a new category of preferences to the preference manager
		/// </summary>
		/// <param name="categoryName">category name</param>
		/// <returns>preference category instance</returns>
		public IPreferenceCategory AddCategory(string categoryName)
		{
			// Names must be unique because on save and load each category maps to an element found
			// by its name. Two categories with the same name would collide.
			Debugging.AssertCondition(mCategories.FirstOrDefault(c => c.Name == categoryName) == null, "category names must be unique");
			var category = new PreferenceCategory(categoryName);
			mCategories.Add(category);
			return category;
		}

		/// <summary>
		/// Adds the dialog to the preference of the given name
		/// </summary>
		/// <param name="dialogName">name of the dialog preference</param>
		/// <param name="dialog">the call action()</param>
		public void AddDialogControl(string dialogName,Action dialog)
		{
			// This selects one entry for each category, null where that category has no preference
			// with the given name, and drops the nulls. The count is therefore the number
			// of matches.
			IEnumerable<IPreferenceItem> DlgPreferences = mCategories.Select(cat => cat.Preferences.FirstOrDefault(pr => pr.Name == dialogName)).Where(pr => pr != null);
			if (DlgPreferences?.Count() == 1 && DlgPreferences.First() is IDialogPreference)
				((IDialogPreference)DlgPreferences.First()).DialogValue = dialog;
		}
		#endregion Category Management
		#region Persistancy

		/// <summary>
		/// Save preference values to storage
		/// </summary>
		/// <returns>true if save was successful</returns>
		public virtual bool Save()
		{
			Debugging.AssertObject(Storage, "No backing storage defined!");
			// Categories are saved in the order they were added. If the storage cannot open,
			// nothing is written and false is returned.
			if (Storage != null && Storage.Open(false))
			{
				foreach (var category in Categories)
					category.Save(Storage);
				Storage.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Load preferences from storage
		/// </summary>
		/// <returns>true if load was successful</returns>
		public virtual bool Load()
		{
			Debugging.AssertObject(Storage, "No backing storage defined!");
			// A missing or unreadable file makes Open fail. The load then returns false and every
			// preference keeps its current value.
			if (Storage != null && Storage.Open(true))
			{
				foreach (var category in Categories)
					category.Load(Storage);
				Storage.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resets all preferences to their Default values
		/// </summary>
		public virtual void ResetDefaults()
		{
			foreach (var category in Categories)
				category.ResetDefaults();
		}
		#endregion Persistancy

		private List<PreferenceCategory> mCategories;
	}
}
