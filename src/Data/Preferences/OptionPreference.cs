using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data.Preferences
{
	/// <summary>
	/// An option preference stores the index of the selected entry, not its text, so the index must
	/// always be valid for Options.
	/// </summary>
	public class OptionPreference : IOptionPreference
	{
		private readonly int mDefaultOption;

		/// <summary>
		/// Creates an instance of an option preference with a default value and a list of options.
		/// </summary>
		/// <param name="name">name of the preference</param>
		/// <param name="defaultValue">index value of the default</param>
		/// <param name="options">list of the strings to be displayed</param>
		public OptionPreference(string name, int defaultValue, IEnumerable<string> options)
		{

			Debugging.AssertString(name, "name is required");
			Debugging.AssertObject(options, "a list of options is required");
			Debugging.AssertRangeCondition(defaultValue >= 0, defaultValue < options.Count(), "defaultValue is out of range");

			Name = name;
			// The default index is kept so that ResetDefault can restore it. It was range-checked
			// above against the options passed in.
			mDefaultOption = CurrentOption = defaultValue;
			// The options are copied into a list here, so the caller's sequence is enumerated only
			// once more.
			Options = options.ToList();
		}

		/// <summary>
		/// Index value of the currently selected value
		/// </summary>
		public int CurrentOption { get; private set; }

		/// <summary>
		/// Text of currently selected option
		/// </summary>
		public string CurrentText { get { return Options[CurrentOption]; } }

		/// <summary>
		/// List of available options
		/// </summary>
		public List<string> Options { get; private set; }

		/// <summary>
		/// Name of the preference item
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Reset the value back to default
		/// </summary>
		public void ResetDefault()
		{
			CurrentOption = mDefaultOption;
		}

		#region IPreferenceItem Members

		/// <summary>
		/// Display value of the preference
		/// </summary>
		public string ValueText { get { return Options[CurrentOption]; } }

		/// <summary>
		/// Set a value from a string.  This can be either a number, which is an index value to the option, or the string.
		/// The string match is case sensitive
		/// </summary>
		/// <param name="text">a number or a string</param>
		/// <returns>true if value is set, false if invalid</returns>
		public bool SetValue(string text)
		{
			Debugging.AssertString(text, "text is null?");
			// An exact text match is tried first. An option whose text is itself a number, such as
			// "2", is therefore taken as text before being read as an index.
			int match = Options.FindIndex((string s) => s == text);
			if (match >= 0)
			{
				CurrentOption = match;
				return true;
			}

			// If no text matches, the value is read as an index. For example, "1" with three
			// options selects the second one. A value below zero or at the count or above is
			// refused.
			int val;
			if (int.TryParse(text, out val) && val >= 0 && val < Options.Count())
			{
				CurrentOption = val;
				return true;
			}
			return false;
		}

		public string ToolTip { get; set; }
		#endregion
	}
}
