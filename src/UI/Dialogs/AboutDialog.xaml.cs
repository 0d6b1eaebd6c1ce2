/*
 * Builds the about window: the constructor fills the build and licence lines from the licence
 * type, sets the background from the skin, and fills the system tabs, all while a wait cursor is
 * shown. XAML binds to the read-only properties through DataContext set to the window itself. The
 * handlers open the web link, start the update path chosen by licence type, or close the dialog.
 */
namespace IXRARIX.UI.Dialogs
{
	using System;
	using IXRARIX.Core.Utility;
	using IXRARIX.Core.Licensing;
	using IXRARIX.UI.Utilities;
	using IXRARIX.Licensing;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.Windows.Controls;
	using System.Linq;

	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog
	{
		private readonly string mBuildNumber;
		private readonly string mTypeAndOwner;

		public AboutDialog()
		{
			// The wait cursor spans the whole constructor, including system info gathering, and is
			// cleared as its last step.
			Mouse.OverrideCursor = Cursors.Wait;
			InitializeComponent();
			DataContext = this;
			Owner = Application.Current.MainWindow;
			Title = "About " + Product.Information.Name;

			// Beta, educational and trial licences show their expiry in place of the build number;
			// other types show the build number.
			switch (LicenseeInformation.License)
			{
				case LicenseType.BetaTest:
					mBuildNumber = "Beta Test, Expires " + LicenseeInformation.Expiration;
					mTypeAndOwner = "Tester: " + LicenseeInformation.Engineer;
					break;
				case LicenseType.Educational:
					mBuildNumber = "FOR EDUCATIONAL USE ONLY, Expires " + LicenseeInformation.Expiration;
					mTypeAndOwner = "Licensed To: " + LicenseeInformation.Company + ", " + LicenseeInformation.Engineer;
					break;
				case LicenseType.FreeTrial:
					mBuildNumber = "Free Trial, Expires " + LicenseeInformation.Expiration;
					mTypeAndOwner = "Registered To: " + LicenseeInformation.Email;
					break;
				default:
					mBuildNumber = "Build Number: " + Product.Information.BuildNumber;
					mTypeAndOwner = "Licensed To: " + LicenseeInformation.Company + ", " + LicenseeInformation.Engineer;
					break;

			}
			SetDialogBackground();
			SetSystemInfo();
			Mouse.OverrideCursor = null;
		}

		private void SetDialogBackground()
		{
			// Takes the first merged dictionary whose source path contains "DefaultSkin", or null
			// when there is none.
			var found = Application.Current.Resources.MergedDictionaries.FirstOrDefault(d => d.Source.OriginalString.Contains("DefaultSkin"));
			// The `is true` test treats a missing dictionary or missing key as false, so the XAML
			// background is kept.
			if (found?.Contains("ixrarixPrimaryGray") is true)
			{
				Background = (SolidColorBrush) found["ixrarixPrimaryGray"];
			}
		}

		private void SetSystemInfo()
		{
			// The tabs are made visible only after all four text blocks are filled.
			var info = SystemInfo.GetInfo();
			mSystemText.Text = info.System;
			mDrivesText.Text = info.Drives;
			mCPUText.Text = info.CPU;
			mVideoText.Text = info.Video;
			mInfoTabs.Visibility = Visibility.Visible;
		}

		public string ProductName => Product.Information.Name;

		public string Copyright
		{
			get
			{
				return String.Format("{0} is a trademark of IXRARIX, Inc. \n" +
				                     "Copyright © 1994-{1}, IXRARIX, Inc. \n" +
				                     "All rights reserved. \n", ProductName, DateTime.Today.Year);
			}
		}

		public string BuildNumber => mBuildNumber;

		public string TypeAndOwner => mTypeAndOwner;

		private void OnGoToIXRARIXWeb(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Marking the event handled stops the default navigation, so the page opens only
			// through Internet.SafeWebSiteVisit.
			Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		private void OnCheckUpdates(object sender, RoutedEventArgs e)
		{
			// The dialog closes first; educational licences then open the download page and other
			// types start the updater.
			Close();
			if (LicenseeInformation.License == LicenseType.Educational)
			{
				Internet.SafeWebSiteVisit("https://www.vendor.example/edu/index.html#download");
			}
			else
			{
				UpdateManager.LaunchIXRARIXUpdater();
			}
		}

		private void OnOkay(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
