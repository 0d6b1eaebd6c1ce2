using System;
using System.Windows;
using IXRARIX.Core.Licensing;
using System.Windows.Media;
using System.Windows.Navigation;

namespace IXRARIX.UI.Licensing
{
    /// <summary>
    /// Interaction logic for EduLicenseInformationDialog.xaml
    /// </summary>
    internal partial class EduLicenseInformationDialog : Window
    {
        internal EduLicenseInformationDialog(DateTime expiration)
        {
            // Binding to the window itself lets the XAML read the getter-only properties below;
            // the fields are all filled before InitializeComponent runs, so the bindings find
            // their data already in place.
            DataContext = this;
            // The owner is the application's main window, so the dialog is tied to that window.
            Owner = Application.Current.MainWindow;

            mProductName = string.Format("{0} {1} Edu",Product.Information.Name, Product.Information.Major);
            mCopyright = string.Format("{0} is a trademark of IXRARIX, Inc. \nCopyright © 1994-{1}, IXRARIX, Inc. \nAll rights reserved.\n", Product.Information.Name, DateTime.Today.Year);
            mSchoolLabel = LicenseeInformation.Company;
            mStudentLabel = LicenseeInformation.Engineer;
            mLicenseExpiration = expiration.ToLongDateString();
            mLicenseLevelLabel = LicenseeInformation.LevelText(LicenseeInformation.VALevel);
            // The comparison uses SecureDate.Today rather than DateTime.Today; only an expiration
            // strictly earlier than today is drawn in red, so a license expiring today still shows
            // black.
            mExpirationBrush = expiration < SecureDate.Today ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Black);

            InitializeComponent();
        }

        public string ProductName
        {
            get { return mProductName; }
        }

        public string Copyright
        {
            get { return mCopyright; }
        }

        public string SchoolLabel
        {
            get { return mSchoolLabel; }
        }

        public string StudentLabel
        {
            get { return mStudentLabel; }
        }

        public string LicenseLevelLabel
        {
            get { return mLicenseLevelLabel; }
        }
        public string LicenseExpiration
        {
            get { return mLicenseExpiration; }
        }

        public SolidColorBrush ExpirationBrush
        {
            get { return mExpirationBrush; }
        }

        private void OnGoToWeb(object sender, RequestNavigateEventArgs e)
        {
            IXRARIX.Licensing.Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
            // Marking the event handled stops the default hyperlink navigation, so the link is
            // opened only through the helper above.
            e.Handled = true;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to its
            // caller.
            DialogResult = true;
        }

        private readonly string mProductName;
        private readonly string mCopyright;
        private readonly string mSchoolLabel;
        private readonly string mStudentLabel;
        private readonly string mLicenseLevelLabel;
        private readonly string mLicenseExpiration;
        private readonly SolidColorBrush mExpirationBrush;
    }
}
