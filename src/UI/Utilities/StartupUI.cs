using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Preferences;
using IXRARIX.UI.Dialogs;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// The small window shown while the program starts, and the controller's UI until the main
	/// window exists. A project opened at startup hands its window layout to ReadUI; Reader keeps
	/// it for the main window.
	/// </summary>
	public class StartupUI<TChange> : IMessageBroadcaster<TChange>
	{
		private readonly string mProductName;
		private Window mWindow;
		private byte[] mLayout;

		public StartupUI(string productName)
		{
			mProductName = productName;
			mWindow = new Window
			{
				Title = productName,
				WindowStyle = WindowStyle.None,
				ResizeMode = ResizeMode.NoResize,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				ShowInTaskbar = false,
				Content = new TextBlock { Text = "Starting " + productName + "...", Margin = new Thickness(40, 24, 40, 24), FontSize = 16 }
			};
			mWindow.Show();
		}

		/// <summary>
		/// The window layout read from a project opened at startup, or null.
		/// </summary>
		public BinaryReader Reader => mLayout == null ? null : new BinaryReader(new MemoryStream(mLayout));

		public void Close()
		{
			mWindow?.Close();
			mWindow = null;
		}

		#region IMessageBroadcaster
		public void BroadcastMessage(string format, params object[] args)
		{
			MessageBox.Show(string.Format(format, args), mProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		public bool AskQuestion(string format, params object[] args)
		{
			return MessageBox.Show(string.Format(format, args), mProductName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		public int? AskMultipleChoice(string question, string[] options)
		{
			var dialog = new MultipleChoice(null, mProductName, question, options);
			return dialog.ShowDialog() == true ? dialog.Choice : null;
		}

		public void BroadcastChangeMessage(TChange change)
		{
		}

		public void BroadcastFailure(string message)
		{
			BroadcastReady();
			MessageBox.Show(message, mProductName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		public void BroadcastBusy(bool expectLong)
		{
			if (expectLong)
				Mouse.OverrideCursor = Cursors.Wait;
		}

		public void BroadcastReady()
		{
			Mouse.OverrideCursor = null;
		}

		public bool IsControlKeyDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;
		public bool IsShiftKeyDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

		public bool IsVisibleForDelete(BaseData dataItem)
		{
			return true;
		}

		/// <summary>
		/// The layout is the rest of the project file; it is kept whole for the main window.
		/// </summary>
		public void ReadUI(BinaryReader stream)
		{
			using (var copy = new MemoryStream())
			{
				stream.BaseStream.CopyTo(copy);
				mLayout = copy.ToArray();
			}
		}

		public void WriteUI(BinaryWriter stream)
		{
			if (mLayout != null)
				stream.Write(mLayout);
		}

		public void ShowPreferencesUI(UserPreferences prefs, UserPreferences settings)
		{
		}
		#endregion
	}
}
