/*
 * Preference item exposing a read-only integer value.
 */
namespace IXRARIX.Data.Preferences
{
	public interface IIntPreference : IPreferenceItem
	{
		int IntValue { get; }
	}
}
