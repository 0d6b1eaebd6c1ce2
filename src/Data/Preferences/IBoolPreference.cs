/*
 * Preference item whose value is a read-write true or false flag.
 */
namespace IXRARIX.Data.Preferences
{
	public interface IBoolPreference : IPreferenceItem
	{
		bool BoolValue { get; set; }
	}
}
