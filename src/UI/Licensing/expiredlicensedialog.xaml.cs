/*
 * Shows a read-only window of licensee details with a fixed maintenance-expiry message. The window
 * is its own DataContext, so the XAML binds to the getter properties. Each getter reads the shared
 * static LicenseeInformation and Product.Information when the binding evaluates, not when the
 * window is built. OK closes the window, and a hyperlink click opens its target outside the
 * window.
 */
namespace IXRARIX.UI.Licensing
{
    using IXRARIX.Core.Licensing;
    using IXRARIX.Licensing;
    using System;
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// ExpiredLicenseDialog - for where a license has expired and been accepted by user so that it will not
    /// appear immediately, above an open document...
    /// </summary>
    public partial class ExpiredLicenseDialog : Window
    {
        /// <summary>
        /// DataContext and Owner are set before InitializeComponent so that the XAML bindings
        /// resolve against this window as soon as they load. The owner is the application's main
        /// window, so the dialog stays above it.
        /// </summary>
        internal ExpiredLicenseDialog()
        {
            // base
            this.DataContext = this;
            this.Owner = Application.Current.MainWindow;

            InitializeComponent();
        }

        public string ProductName
        {
            get { return string.Format("{0} {1}", Product.Information.Name, Product.Information.Major); }
        }

        public string Copyright
        {
            get { return string.Format("{0} is a trademark of IXRARIX, Inc. \nCopyright © 1994-{1}, IXRARIX, Inc. \nAll rights reserved. \n", Product.Information.Name, DateTime.Today.Year); }
        }

        public string EngineerName
        {
            get { return LicenseeInformation.Engineer; }
        }

        public string CompanyLabel
        {
            get { return LicenseeInformation.Company; }
        }

        public string LicenseTypeLabel
        {
            get { return LicenseeInformation.LicenseText(LicenseeInformation.License); }
        }

        public string LicenseLevelLabel
        {
            // A licence level exists only for the VA product; any other product shows "N/A".
            get { return (Product.Information.P == IXRARIXProduct.VA) ? LicenseeInformation.LevelText(LicenseeInformation.VALevel) : "N/A"; }
        }

        public string LicenseIdLabel
        {
            get { return string.Format("#{0}", LicenseeInformation.LicenseID); }
        }

        public string LicenseExpiration
        {
            get { return LicenseeInformation.ExpirationLong; }
        }

        public string MessageText
        {
            get { return "Your software maintenance plan has expired. You may continue to use this version, where installed. Upgrades, activations, and transfers are disabled. Contact sales@vendor.example for assistance."; }
        }

        private void OnGoToIXRARIXWeb(object sender, RequestNavigateEventArgs e)
        {
            Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
            // Marking the event handled stops it routing further once the URI has been passed to
            // the Internet helper.
            e.Handled = true;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
