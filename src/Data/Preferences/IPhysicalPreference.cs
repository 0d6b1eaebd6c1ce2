/*
 * Preference item exposing a read-only numeric value together with its unit type.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Preferences
{
	public interface IPhysicalPreference : IPreferenceItem
	{
		double DoubleValue { get; }
		ETUnit UnitType { get; }
	}
}
