/*
 * Shows the current licence and offers deactivate, disconnect, refresh, check-out and check-in,
 * and engineer-name actions. Most labels are computed once in the constructor from
 * LicenseeInformation and the manager's Result, chosen by licence type. The CCNFL properties are
 * the exception: they read mManager.CCNFLDisplay live, and UpdateBindingProperties raises
 * PropertyChanged for them after each check-out or check-in so the bound controls re-read the
 * values. Every button handler calls into the LicenseManager and reports the outcome in a message
 * box.
 */
namespace IXRARIX.UI.Licensing
{
    using IXRARIX.Core.Licensing;
    using IXRARIX.Core.Utility;
    using IXRARIX.Licensing;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Navigation;

    /// <summary>
    /// LicenseInformationDialog - primary dialog for displaying information about license and letting user
    /// deactivate, refresh, disconnect, etc
    /// </summary>
    internal partial class LicenseInformationDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds Result, CCNFLDisplay and every licence action. The handlers read Result without a
        /// null check, relying on the constructor's assertion.
        /// </summary>
        private LicenseManager mManager;
        /// <summary>
        /// These label values are fixed at construction, so they do not change if the licence
        /// changes while the dialog is open. Only the CCNFL properties are live.
        /// </summary>
        private readonly string mCompany;
        private readonly string mLicenseType;
        private readonly string mLicenseLevel;
        private readonly string mLicenseId;
        private readonly string mExpiration;
        private readonly string mInstallation;
        private readonly string mShareFolder;
        /// <summary>
        /// Red when maintenance has passed SecureDate.Today, black otherwise.
        /// </summary>
        private readonly SolidColorBrush mExpirationBrush;

        internal LicenseInformationDialog(LicenseManager licenseManager)
        {
            // Precondition: Result must be present, because the expiry check below and
            // OnDeactivate, OnRefresh and OnOK all read it.
            Debugging.AssertObject(licenseManager.Result, "Result cannot be null");

            // base
            mManager = licenseManager;
            this.DataContext = this;
            this.Owner = Application.Current.MainWindow;

            // setup labels that don't change during lifetime of dialog
            this.mInstallation = mManager.InstallationID;
            this.mShareFolder = mManager.NetworkShareFolder;
            this.mLicenseType = LicenseeInformation.LicenseText(LicenseeInformation.License);
            this.mLicenseLevel = (Product.Information.P == IXRARIXProduct.VA) ? LicenseeInformation.LevelText(LicenseeInformation.VALevel) : "N/A";
            // The comparison uses SecureDate rather than the system clock. A null Result makes the
            // lifted comparison false, so the licence counts as not expired.
            bool isExpired = (mManager.Result?.MaintenanceExpires < SecureDate.Today);
            this.mExpirationBrush = (isExpired) ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Black);

            // Picks the company, ID and expiry wording for each licence type. Any LicenseType
            // value without a case reaches the default branch and throws, so the dialog cannot
            // open until the new type gets a case here.
            switch (LicenseeInformation.License)
            {
                case LicenseType.FreeTrial:
                    this.mCompany = LicenseeInformation.Company ?? "";
                    this.mLicenseId = "N/A";
                    this.mExpiration = LicenseeInformation.ExpirationLong ?? "";
                    this.mInstallation = "N/A";
                    break;
                case LicenseType.BetaTest:
                    this.mCompany = LicenseeInformation.Company ?? "";
                    this.mLicenseId = "N/A";
                    this.mExpiration = LicenseeInformation.ExpirationLong ?? "";
                    break;
                case LicenseType.Educational:
                    // Educational licences show a fixed notice instead of the company name.
                    this.mCompany = "FOR EDUCATIONAL USE ONLY";
                    this.mLicenseId = "N/A";
                    this.mExpiration = LicenseeInformation.ExpirationLong ?? "";
                    break;
                case LicenseType.SingleUser:
                case LicenseType.NetworkUser:
                case LicenseType.CCNFL:
                    this.mCompany = LicenseeInformation.Company ?? "";
                    this.mLicenseId = string.Format("#{0}", LicenseeInformation.LicenseID);
                    // Example: a subscription that has expired gives "Subscription expired "
                    // followed by ExpirationLong. A maintenance plan still in date gives
                    // "Maintenance valid through " followed by the date text.
                    this.mExpiration = string.Concat(((licenseManager.IsSubscription) ? "Subscription" : "Maintenance"), ' ', (isExpired) ? "expired" : "valid through", ' ', LicenseeInformation.ExpirationLong);
                    break;
                default:
                    throw new IXRARIXException("Added a new LicenseType");
            }

            // Uses the skin's gray brush if one is found; otherwise the background is left as it
            // is.
            SetDialogBackground();
            InitializeComponent();
            // The engineer box can only be filled after InitializeComponent creates it. OnOK
            // compares its text with Result.Engineer to detect an edit.
            this.mEngineerTextBox.Text = LicenseeInformation.Engineer;
            // Raises the live CCNFL notifications once so the bindings match the manager's current
            // state.
            this.UpdateBindingProperties();
        }

        public string ProductName
        {
            get { return string.Format("{0} {1}", Product.Information.Name, Product.Information.Major); }
        }

        public string Copyright
        {
            get { return string.Format("{0} is a trademark of IXRARIX, Inc. \nCopyright © 1994-{1}, IXRARIX, Inc. \nAll rights reserved. \n", Product.Information.Name, DateTime.Today.Year); }
        }

        public string CompanyLabel
        {
            get { return this.mCompany; }
        }

        public string LicenseTypeLabel
        {
            get { return this.mLicenseType; }
        }

        public string LicenseLevelLabel
        {
            get { return this.mLicenseLevel; }
        }

        public string LicenseIdLabel
        {
            get { return this.mLicenseId; }
        }

        public string LicenseExpiration
        {
            get { return this.mExpiration; }
        }

        public string InstallationInformation
        {
            get { return this.mInstallation; }
        }

        public string ShareFolder
        {
            get  { return this.mShareFolder; }
        }

        public string CCNFLStatus
        {
            // Each CCNFL property returns null when CCNFLDisplay is null, so its bound text is
            // empty.
            get { return mManager.CCNFLDisplay?.CheckOutStatus; }
        }

        public string CCNFLSessionId
        {
            get { return mManager.CCNFLDisplay?.SessionId; }
        }

        public string CCNFLSessionExp
        {
            get {  return mManager.CCNFLDisplay?.SessionExpiration; }
        }

        public string CCNFLSeatsAvailable
        {
            get { return mManager.CCNFLDisplay?.SeatsAvailable; }
        }

        public string CCNFLSeatsTotal
        {
            get { return mManager.CCNFLDisplay?.SeatsTotal; }
        }

        public bool IsSingleUser
        {
            get { return LicenseeInformation.License == LicenseType.SingleUser; }
        }

        public bool IsNetwork
        {
            get { return LicenseeInformation.License == LicenseType.NetworkUser; }
        }

        public bool IsCCNFL
        {
            get { return LicenseeInformation.License == LicenseType.CCNFL; }
        }

        public bool IsCommercial
        {
            get { return (this.IsSingleUser || this.IsNetwork || this.IsCCNFL); }
        }

        public bool IsShared
        {
            get { return (this.IsNetwork || this.IsCCNFL); }
        }

        public bool CanCheckOut
        {
            // When there is no display, the ?? fallbacks make both CanCheckOut and CanCheckIn
            // false, so neither button is offered.
            get { return this.IsCCNFL && !(mManager.CCNFLDisplay?.IsCheckedOut ?? true); }
        }

        public bool CanCheckIn
        {
            get { return this.IsCCNFL && (mManager.CCNFLDisplay?.IsCheckedOut ?? false); }
        }

        public SolidColorBrush ExpirationBrush
        {
            get { return this.mExpirationBrush; }
        }

        private void SetDialogBackground()
        {
            // Takes the first merged dictionary whose Source path contains "DefaultSkin".
            ResourceDictionary skin = Application.Current.Resources.MergedDictionaries.FirstOrDefault(d => d.Source.OriginalString.Contains("DefaultSkin"));

            if (skin?.Contains("ixrarixPrimaryGray") == true)
            {
                this.Background = (SolidColorBrush)skin["ixrarixPrimaryGray"];
            }
        }

        private void UpdateBindingProperties()
        {
            // for when the checkin/checkout updates the values on the back end
            this.OnPropertyChanged("CCNFLStatus");
            this.OnPropertyChanged("CCNFLSessionId");
            this.OnPropertyChanged("CCNFLSessionExp");
            this.OnPropertyChanged("CCNFLSeatsAvailable");
            this.OnPropertyChanged("CCNFLSeatsTotal");
            this.OnPropertyChanged("CanCheckOut");
            this.OnPropertyChanged("CanCheckIn");
        }

        private void RestartMessage()
        {
            MessageBox.Show("Please exit and restart " + mManager.ProductName + " for all changes to take effect.", mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void OnGoToIXRARIXWeb(object sender, RequestNavigateEventArgs e)
        {
            Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void OnDeactivate(object sender, RoutedEventArgs e)
        {
            // Network licences get a stronger warning because deactivation affects every user. No
            // is the default button.
            MessageBoxResult isUse = MessageBox.Show((LicenseType.NetworkUser == this.mManager.Result.License) ? "Deactivating removes the license for everyone on the network. Continue anyway?" : "Are you sure you wish to remove the license from this machine?",
                    this.mManager.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            if (MessageBoxResult.No == isUse)
            {
                return;
            }

            // On success nothing is shown and the dialog stays open.
            if (!this.mManager.DeactivateLicense())
            {
                // Shows the manager's last error if there is one, otherwise generic text, and adds
                // a contact line either way.
                MessageBox.Show((string.IsNullOrEmpty(mManager.LastLicenseError)) ? "Unable to deactivate. You can try to deactivate through the Customer Portal. Contact sales@vendor.example for assistance." : this.mManager.LastLicenseError + " Contact sales@vendor.example for assistance.",
                    this.mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnDisconnect(object sender, RoutedEventArgs e)
        {
            // The notice is shown before DisconnectNetworkLicense, so the user acknowledges it
            // first.
            MessageBox.Show(this.mManager.ProductName + " will now disconnect and exit. Please restart to enter a license or re-connect.",
                this.mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
            this.mManager.DisconnectNetworkLicense();
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            // all we need to do is call refresh and then we can wait for the main window to activate and call
            // if the license info has changed
            if (this.mManager.Result.Offline)
            {
                MessageBox.Show("Offline licenses must be refreshed using Secure ManageIT. Please contact Support for assistance.",
                this.mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The restart notice comes first, then the refresh starts, then the dialog closes.
            this.RestartMessage();
            this.mManager.RefreshLicense();
            this.Close();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // For a network licence, an edited engineer name means reconnecting to the same share
            // folder under the new name. An empty name or a failed connection keeps the dialog
            // open so the user can correct it.
            if ((LicenseType.NetworkUser == this.mManager.Result.License) && (this.mEngineerTextBox.Text != this.mManager.Result.Engineer))
            {
                if (string.IsNullOrEmpty(this.mEngineerTextBox.Text))
                {
                    MessageBox.Show("Please enter an engineer name to use in reports.",
                        this.mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!this.mManager.ConnectToNetwork(this.mManager.NetworkShareFolder, this.mEngineerTextBox.Text))
                {
                    MessageBox.Show("Unable to connect to network license",
                        this.mManager.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                this.RestartMessage();
            }

            // special case for ccnfl to where we don't want to kick of manager refresh and restart
            // but let's us update engineer name so that if they try and checkout while connected
            // we will send the correct name to rest server
            if (this.mManager.Result.License == LicenseType.CCNFL &&
                !string.IsNullOrEmpty(this.mEngineerTextBox.Text) &&
                (this.mManager.Result.Engineer != this.mEngineerTextBox.Text) &&
                this.mManager.UpdateNetworkEngineerName(this.mEngineerTextBox.Text))
            {
                this.RestartMessage();
            }

            this.Close();
        }

        private void OnCCNFLCheckOut(object sender, RoutedEventArgs e)
        {
            string error;
            decimal hours;

            // TryParse uses the current culture, so with en-US settings "2.5" gives 2.5 hours. Bad
            // input refocuses the box and leaves state unchanged.
            if (string.IsNullOrEmpty(this.mCheckoutText.Text) || !decimal.TryParse(this.mCheckoutText.Text, out hours))
            {
                MessageBox.Show(this, "Please enter a properly-formatted number of hours for which you would like to have this session checked out.",
                    "Invalid Input", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.mCheckoutText.Focus();
                return;
            }

            // A null or empty string from the manager means success. Any other string is an error
            // message to show.
            if (!string.IsNullOrEmpty(error = mManager.CheckOutCCNFLCertificate(hours)))
            {
                MessageBox.Show(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Runs even after an error, so the status and button states always reflect the
            // manager's current values.
            this.UpdateBindingProperties();
        }

        private void OnCCNFLCheckIn(object sender, RoutedEventArgs e)
        {
            string error;
            // Same convention as check-out: a non-empty return is an error message.
            if (!string.IsNullOrEmpty(error = mManager.CheckInCCNFLCertificate()))
            {
                MessageBox.Show(error, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            this.UpdateBindingProperties();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no binding has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
