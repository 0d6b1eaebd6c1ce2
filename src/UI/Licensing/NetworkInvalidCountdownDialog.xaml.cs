/*
 * Countdown window shown when a license seat is lost. A one-second DispatcherTimer counts down
 * from 120, and every fifth second it asks the SoloManager whether the connection is back, using
 * TryNetworkReconnect for NetworkUser and IsCloudConnected for CCNFL. On reconnect it swaps in a
 * two-second timer that closes the window after showing "Good". At zero it calls OnExit and ends
 * the process. Closing is refused while either timer runs, and a close without a reconnect also
 * exits.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using IXRARIX.Core.Licensing;
using IXRARIX.Licensing;

namespace IXRARIX.UI.Licensing
{
	internal partial class NetworkInvalidCountdownDialog : Window, INotifyPropertyChanged
	{
		readonly SoloManager mManager;
		DispatcherTimer mTimer;
		int mSecondsRemaining;
		bool mReconnected;

		internal NetworkInvalidCountdownDialog(SoloManager manager, bool isCCNFL)
		{
			mReconnected = false;
			mManager = manager;
			// Ticks run on the application dispatcher, so the handlers update the window on the UI
			// thread.
			mTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, Timer_Tick, System.Windows.Application.Current.Dispatcher);
			mTimer.Start();

			mSecondsRemaining = 120;
			this.DataContext = this;

			mFootnote = isCCNFL ? "This can happen if your internet connection is lost. Please check your internet connection and restart the program to acquire another license seat. You may continue working during the countdown." : "This can happen if the server is shut down or network connectivity problems exist. Restart the program to acquire another license seat. You may continue working during the countdown.";
			InitializeComponent();
			UpdateBindings();
		}

		#region Binding support

		private void UpdateBindings()
		{
			OnPropertyChanged("CountdownBackgroundColor");
			OnPropertyChanged("CountdownSecondsRemaining");
		}
		public string ProductName
		{
			get
			{
				return string.Format("{0} {1}", Product.Information.Name, Product.Information.Major);
			}
		}

		private readonly string mFootnote;
		public string Footnote
		{
			get
			{
				return mFootnote;
			}
		}
		public string CountdownSecondsRemaining
		{
			get
			{
				// D3 pads the count to three digits: 120 shows "120" and 7 shows "007".
				return mReconnected ? "Good" : string.Format("{0:D3}", mSecondsRemaining);
			}
		}
		public SolidColorBrush CountdownBackgroundColor
		{
			get
			{
				if (!mReconnected)
				{
					// The background turns red once 30 or fewer seconds remain.
					return mSecondsRemaining > 30 ? new SolidColorBrush(Colors.Orange) : new SolidColorBrush(Colors.Red);
				}
				return new SolidColorBrush(Colors.ForestGreen);

			}
		}
		#endregion

		#region Local
		private void Timer_Tick(object sender, EventArgs e)
		{
			UpdateBindings();
			if (mSecondsRemaining <= 0)
			{
				mTimer.Stop();
				mManager.OnExit();
				Environment.Exit(-1);
			}

			// Runs when the count is a multiple of 5 (120, 115, …), starting with the first tick
			// at 120; any other license type never counts as connected.
			if (mSecondsRemaining % 5 == 0)
			{
				var isConnected = false;

				switch (mManager.Result.License)
				{
				case LicenseType.NetworkUser:
					isConnected = mManager.TryNetworkReconnect();
					break;
				case LicenseType.CCNFL:
					isConnected = mManager.IsCloudConnected;
					break;
				}

				if (isConnected)
				{
					mTimer.Stop();
					mReconnected = true;
					mTimer = new DispatcherTimer(new TimeSpan(0, 0, 2), DispatcherPriority.Normal, CloseTimer_Tick, System.Windows.Application.Current.Dispatcher);
					mTimer.Start();
				}
			}

			// The count is still decremented after a reconnect, but the display then shows "Good".
			mSecondsRemaining--;
			UpdateBindings();
		}

		private void CloseTimer_Tick(object sender, EventArgs e)
		{
			// The timer is stopped first because OnClosing cancels the close while it is enabled.
			mTimer.Stop();
			Close();
		}
		#endregion

		#region Window Handlers
		protected override void OnClosing(CancelEventArgs e)
		{
			// Blocks user and system closes during the countdown and during the two-second
			// confirmation.
			if (mTimer.IsEnabled)
			{
				e.Cancel = true;
			}
		}
		private void OnClosed(object sender, EventArgs e)
		{
			// A close that did not follow a reconnect terminates the application.
			if (!mReconnected)
			{
				mManager.OnExit();
				Environment.Exit(-1);
			}
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var workingArea = System.Windows.SystemParameters.WorkArea;
			// Places the window in the bottom-right corner of the work area, which excludes the
			// taskbar.
			this.Left = workingArea.Right - this.Width;
			this.Top = workingArea.Bottom - this.Height;
		}
		#endregion

		#region PropertyChanged support
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
