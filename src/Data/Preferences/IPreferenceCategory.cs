/*
 * Named group of preference items that can be added with a tooltip or at the front, then sorted,
 * saved to or loaded from storage, and reset to defaults.
 */
using System.Collections.Generic;



namespace IXRARIX.Data.Preferences
{
	public interface IPreferenceCategory
	{
		string Name { get; }
		bool HasPreferences { get; }
		IEnumerable<IPreferenceItem> Preferences { get; }
		void AddPreference(IPreferenceItem item, string toolTip = null);
		void AddPreference(IPreferenceItem item, bool atBeginning);
		void Sort();

		void Save(IPreferenceStorage Storage);
		void Load(IPreferenceStorage Storage);
		void ResetDefaults();
	}
}
