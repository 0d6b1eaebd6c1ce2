/*
 * Preference item whose value is a settable Action delegate rather than data.
 */
using System;

namespace IXRARIX.Data.Preferences
{
	public interface IDialogPreference : IPreferenceItem
	{
		Action DialogValue { get; set; }
	}
}
