/*
 * Chooses and runs the licensing path for the process at startup, then serves license dialogs and
 * shutdown for the rest of the run. Each startup method (commercial, beta-test or educational)
 * fills the shared static license manager, and the educational path also fills the education
 * manager. A startup that fails or is refused ends the process. ShowLicensingInformation and
 * OnExit later read those shared fields, so one startup method is expected to have run before
 * them.
 */
using System;
using System.Windows;

using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;

namespace IXRARIX.Licensing
{
    using UI.Licensing;

    public static class LicensingServices
    {
        public static void CommercialStartup(bool betaTest = false)
        {
            // Guards against replacing a license manager already created by an earlier startup
            // call.
            Debugging.AssertCondition( mLicenseManager == null,
                "This should only be called once" );

            // The manager created below reads the product's version and release date, so product
            // information must already be set.
            Debugging.AssertString( Product.Information.Name,
                "Product.Construct() must have been called!" );

            mLicenseManager = new LicenseManager( Product.Information.P,
                                                  Product.Information.Major, Product.Information.ReleaseDate );

            // A failed startup always ends the process with exit code -1. The explanatory message
            // appears only for a beta-test run, because that run needs an active license on the
            // machine.
            if (!mLicenseManager.Startup( betaTest ))
            {
                if (betaTest)
                {
                    MessageBox.Show( "Sorry, this beta-test must be run on a machine with an ACTIVE license for " + Product.Information.Name,
                        Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Stop );
                }

                Environment.Exit( -1 );
            }

            // Reached only after the license manager has started successfully.
            PushCommunications.OnStartup();
        }

        public static void ShowStartupUI( Window owner )
        {
        }

        public static void ShowLicensingInformation()
        {
            // Educational licenses use the education manager that EduStartup sets. A missing
            // license only shows a contact message, and every other license type goes to the
            // license manager.
            switch (LicenseeInformation.License)
            {
                case IXRARIX.Core.Licensing.LicenseType.Educational:
                    mEduManager.ShowLicenseInformationDialog();
                    break;

                case IXRARIX.Core.Licensing.LicenseType.None:
                    MessageBox.Show( "License is unavailable. Please contact sales@vendor.example for assistance.",
                        Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Stop );

                    break;


                default:
                    mLicenseManager.ShowLicenseInformationDialog();
                    break;
            }

        }

        public static void OnExit()
        {
            // if there was no license really used, then lic mgr will be null since the user
            // would have exited the program before coming here!!!
            if (mLicenseManager != null)
                mLicenseManager.OnExit();
        }


        /// <summary>
        /// Unlike CommercialStartup, no license check is run. While the beta date has not passed,
        /// trials are disabled and the manager is put in test mode with a fixed licensee and the
        /// beta expiration date. Once it has passed, the process exits with code 0.
        /// </summary>
        public static void BetaTestStartup( int betaBuild, DateTime betaExpires )
        {
            if (NotExpired( betaExpires ))
            {
                FreeTrialManager.DisableTrials();

                mLicenseManager = new LicenseManager( Product.Information.P,
                                                      Product.Information.Major, Product.Information.ReleaseDate );

                mLicenseManager.Test( "Courtesy of Vendor, Inc.", "Beta Tester",
                    "support@vendor.example", betaExpires );

                MessageBox.Show(
                    string.Format( "Welcome to {0}, beta test #{1}.\r\n\r\n" +
                        "This test expires {2}, please report issues to 'support@vendor.example'.",
                        Product.Information.ProductNameAndVersion, betaBuild, betaExpires.ToShortDateString() ),

                        Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Information );
            }
            else
            {
                MessageBox.Show( "Sorry, this beta test release has expired. Please check at www.vendor.example for a new beta-test or released product to download.",
                    Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Stop );

                Environment.Exit( 0 );
            }
        }

        public static void EduStartup( DateTime eduExpiration )
        {
            mLicenseManager = new LicenseManager( Product.Information.P,
                                                  Product.Information.Major, Product.Information.ReleaseDate );

            mEduManager = new EduManager( Product.Information.P, Product.Information.Major, eduExpiration );

            mEduManager.OnStartup();

            // Cancelling or closing the dialog gives false or null, and both count as refusal. The
            // process also exits unless the education manager ended up unlocked.
            EduWelcomeDialog dialog = new EduWelcomeDialog( mEduManager );
            bool res = dialog.ShowDialog() ?? false;
            if (!res || mEduManager.State != EduState.Unlocked)
                Environment.Exit( 0 );
        }

        /// <summary>
        /// True while the secure date is on or before the expiration. For an expiration on day D,
        /// day D still passes and day D+1 fails.
        /// </summary>
        private static bool NotExpired( DateTime expirationDate )
        {
            return DateTime.Compare( SecureDate.Today, expirationDate ) <= 0;
        }


        /// <summary>
        /// Set by whichever startup method ran and null until then, which is the case OnExit checks
        /// for.
        /// </summary>
        private static LicenseManager mLicenseManager;
        private static EduManager mEduManager;
    }
}
