/*
 * Preference item holding a read-write color value of the project's color type.
 */
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Preferences
{
	public interface IColorPreference : IPreferenceItem
	{
		IXRARIXColor ColorValue { get; set; }
	}
}
