/*
 * Connects the hooks that Core and Data expose to WPF message boxes, the dialog windows and WMI
 * queries. The message box delegates turn the pressed button into a bool, or for the three-button
 * case a nullable bool, so callers never handle MessageBoxResult.
 */
using System.Linq;
using System.Management;
using System.Windows;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Dialogs;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// Joins the hooks that Core and Data call for messages, dialogs and machine information to
	/// their WPF implementations. Call once at startup, before anything can report.
	/// </summary>
	public static class UIAssignment
	{
		public static void SetUI()
		{
			CrashReportWindow.SetUI();
			DataErrorWindow.SetUI();
			FileDialogs.SetUI();
			IXRARIX.Data.Load.BuildingCodes.SetDialogFunction(Dialogs.Loads.ComboEditor.ShowCombinationEditor);

			// Both crash handler hooks call SystemInfo.GetInfo() each time they run; the first
			// returns its full ToString() text, the second only its System value.
			CrashHandler.GetSystemInfo = () => SystemInfo.GetInfo().ToString();
			CrashHandler.GetOSFriendlyName = () => SystemInfo.GetInfo().System;
			MachineID.HardwareIdentifier = ReadWmiProperty;

			MessageBoxLink.ShowError = (msg, caption) => MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
			MessageBoxLink.ShowWarning = (msg, caption) => MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
			MessageBoxLink.ShowInfo = (msg, caption) => MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Information);
			// True only when OK is pressed; Cancel or closing the box gives false.
			MessageBoxLink.ShowErrorWithCancel = (msg, caption) =>
				MessageBox.Show(msg, caption, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK;
			MessageBoxLink.ShowWarningWithCancel = (msg, caption) =>
				MessageBox.Show(msg, caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
			MessageBoxLink.AskYesOrNo = (msg, caption) =>
				MessageBox.Show(msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
			// Yes gives true, No gives false, and Cancel or closing the box falls to default and
			// gives null.
			MessageBoxLink.AskYesNoOrCancel = (msg, caption) =>
			{
				switch (MessageBox.Show(msg, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
				{
					case MessageBoxResult.Yes: return true;
					case MessageBoxResult.No: return false;
					default: return null;
				}
			};
		}

		/// <summary>
		/// The first value of a WMI class property, or empty when WMI has none.
		/// </summary>
		private static string ReadWmiProperty(string wmiClass, string wmiProperty)
		{
			try
			{
				using (var searcher = new ManagementObjectSearcher($"SELECT {wmiProperty} FROM {wmiClass}"))
				{
					foreach (ManagementBaseObject obj in searcher.Get())
					{
						// Instances whose property is null are skipped, so the first non-null
						// value found is returned.
						object value = obj[wmiProperty];
						if (value != null)
							return value.ToString();
					}
				}
			}
			catch
			{
			}
			// Reached when no instance has a non-null value, or when the query throws, since the
			// empty catch swallows any exception.
			return "";
		}
	}
}
