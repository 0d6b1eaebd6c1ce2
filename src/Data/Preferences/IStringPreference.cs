/*
 * Text preference item that may denote a file, with its accepted file extensions.
 */
namespace IXRARIX.Data.Preferences
{
	public interface IStringPreference : IPreferenceItem
	{
		bool IsFile { get; }
		string FileExtensions { get; }
	}
}
