/*
 * Preference item exposing a read-only font and whether its size is fixed.
 */
using IXRARIX.Data.Annotations;

namespace IXRARIX.Data.Preferences
{
	public interface IFontPreference : IPreferenceItem
	{
		IXRARIXFont FontValue { get; }
		bool FixedSize { get; }
	}
}
