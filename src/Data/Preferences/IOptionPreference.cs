/*
 * Preference item offering a list of option strings with the current index and text.
 */
using System.Collections.Generic;

namespace IXRARIX.Data.Preferences
{
	public interface IOptionPreference : IPreferenceItem
	{
		List<string> Options { get; }
		int CurrentOption { get; }
		string CurrentText { get; }
	}
}
