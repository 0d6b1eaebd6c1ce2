/*
 * Shows a crash report with the product build, a failure summary and the diagnostics, all bound
 * from this window. The constructor also builds a message with an update link. SetUI registers
 * ShowCrashReport as CrashHandler.ShowErrorMessage, so once it has run, a crash opens this window
 * modally with the diagnostics string.
 */
namespace IXRARIX.UI.Dialogs
{
	using IXRARIX.Core.Utility;
	using IXRARIX.Core.Licensing;
	using IXRARIX.UI.Utilities;
	using IXRARIX.Licensing;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System;

	/// <summary>
	/// Interaction logic for CrashReportWindow.xaml
	/// </summary>
	public partial class CrashReportWindow
	{
		private readonly string mDiagnostics;

		public CrashReportWindow(string diagnostics)
		{
			InitializeComponent();
			// Blank or null diagnostics are replaced by a fixed notice, so the details area is
			// never empty.
			mDiagnostics = string.IsNullOrWhiteSpace(diagnostics) ? "No diagnostics are available." : diagnostics;
			// This must follow InitializeComponent, because it writes into mErrorSolution, which
			// is created from the XAML.
			SetErrorSolution();
			DataContext = this;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}
		public string Program => Product.Information.ProductBuild;

		public string ErrorSummary => "Sorry, " + Product.Information.Name + " has failed.";

		public string Diagnostics => mDiagnostics;

		private void SetErrorSolution()
		{
			mErrorSolution.Inlines.Add(new Run("Diagnostics will be sent to support@vendor.example"));
			mErrorSolution.Inlines.Add(new Run("\nPlease check "));
			// Setting TextDecorations to null removes the usual hyperlink underline.
			var link = new Hyperlink(new Run("vendor.example"))
			{
				NavigateUri = new System.Uri("https://www.vendor.example/downloads"),
				TextDecorations = null,
			};
			link.RequestNavigate += GoToIXRARIXWeb;
			mErrorSolution.Inlines.Add(link);
			mErrorSolution.Inlines.Add(new Run(" for an update."));
		}

		private void GoToIXRARIXWeb(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
			e.Handled = true;
		}

		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			mDetailedInfo.Visibility = Visibility.Visible;
			mExpander.Header = "Hide Details";
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			mDetailedInfo.Visibility = Visibility.Collapsed;
			mExpander.Header = "Show Details";
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		public static void SetUI()
		{
			// Until this runs, CrashHandler does not use this window to report failures.
			CrashHandler.ShowErrorMessage = ShowCrashReport;
		}

		internal static void ShowCrashReport(string diagnostics)
		{
			var cw = new CrashReportWindow(diagnostics);
			// ShowDialog blocks the caller until OK sets DialogResult and closes the window.
			cw.ShowDialog();
		}
	}
}
