/*
 * Base contract for every preference: name, tooltip, value as text, a bool-returning text setter
 * and default reset.
 */
namespace IXRARIX.Data.Preferences
{
	public interface IPreferenceItem
	{
		string Name { get; }

		void ResetDefault();
		bool SetValue(string text);
		string ValueText { get; }
		string ToolTip { get; set; }
	}
}
