using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Preferences
{
	/// <summary>
	/// When FileExtensions is set, the text is treated as a file or directory path.
	/// </summary>
	public class StringPreference : IStringPreference
	{
		/// <summary>
		/// Creates an instance of the prefernce with a default text
		/// </summary>
		/// <param name="name">name of the preference</param>
		/// <param name="defaultValue">text to display</param>
		/// <param name="fileExtensions">file filter for file name dialog, e.g.: to get a location search ".aps"</param>
		public StringPreference(string name, string defaultValue, string fileExtensions = null)
		{

			Debugging.AssertString(name, "name is required");
			Debugging.AssertCondition(defaultValue != null, "defaultValue is required");

			Name = name;
			DefaultText = mText = defaultValue;
			FileExtensions = fileExtensions;
		}

		/// <summary>
		/// Returns the string value of this preference
		/// </summary>
		public string Text { get { return mText; } }

		/// <summary>
		/// Value of the preference to reset too
		/// </summary>
		public string DefaultText { get; private set; }

		/// <summary>
		/// flag to indicate a true file name or directory
		/// </summary>
		public bool IsFile { get { return !string.IsNullOrEmpty(FileExtensions); } }

		/// <summary>
		/// file extension filter (semi-colon separated), requires IsFile be true
		/// </summary>
		public string FileExtensions { get; private set; }

		/// <summary>
		/// Name of the preference item
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Reset the value back to the default
		/// </summary>
		public void ResetDefault()
		{
			mText = DefaultText;
		}

		#region IPreferenceItem Members

		/// <summary>
		/// Display value of the preference
		/// </summary>
		public string ValueText { get { return mText; } }

		/// <summary>
		/// Set the string value of the preference
		/// </summary>
		/// <param name="text">new text to use</param>
		/// <returns>true if the value changed</returns>
		public bool SetValue(string text)
		{
			Debugging.AssertCondition(text != null, "text is null?");
			if (text != mText)
			{
				mText = text;
				return true;
			}
			return false;
		}
		public string ToolTip { get; set; }
		#endregion

		private string mText;
	}
}
