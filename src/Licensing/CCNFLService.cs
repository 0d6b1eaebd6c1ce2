using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Licensing.Network;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.WebService;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Licensing;
using IXRARIX.UI.Dialogs;

namespace IXRARIX.Licensing
{
    // Used with Solo's NetworkSession architecture to open web requests to the licensing server, and check out certificates, for example.

    class CCNFLService
    {
        #region nested classes

        public class DisplayInfo
        {
            private readonly string mCheckOutStatus;
            private readonly string mSessionId;
            private readonly string mSessionExpiration;
            private readonly string mSeatsAvailable;
            private readonly string mSeatsTotal;
            private readonly bool mIsCheckedOut;

            public DisplayInfo(string sessionStatus, NetworkSessionCertificate certificate)
            {
                Debugging.AssertString(sessionStatus, "status is null or empty");
                Debugging.AssertObject(certificate, "NetworkSessionCertificate is null");

                mCheckOutStatus = sessionStatus;

                mSessionId = certificate.SessionID;

                // The expiry time is shown in local time and formatted with the user's culture.
                mSessionExpiration = certificate.AllocatedUntilDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);

                mSeatsAvailable = certificate.SeatsAvailable.ToString();

                mSeatsTotal = certificate.TotalSeats.ToString();

                mIsCheckedOut = certificate.CheckedOut;
            }

            public string CheckOutStatus => mCheckOutStatus;

            public string SessionId => mSessionId;

            public string SessionExpiration => mSessionExpiration;

            public string SeatsAvailable => mSeatsAvailable;

            public string SeatsTotal => mSeatsTotal;

            /// <summary>
            /// Determines whether or not this certificate is checked out.
            /// </summary>
            public bool IsCheckedOut => mIsCheckedOut;
        }

        #endregion

        internal DisplayInfo GetDisplayInfo() => mDisplayInfo;

        #region Fields

        private DisplayInfo mDisplayInfo;

        private readonly DispatcherTimer mPollTimer;
        private readonly DispatcherTimer mCheckoutExpiredTimer;

        private static readonly List<SystemIdentifierAlgorithm> m_IdentifierAlgorithms = new List<SystemIdentifierAlgorithm>
        {
            SystemIdentifierAlgorithm.CpuProcessorId
        };

        /// <summary>
        /// This helper is static and shared by every instance of the service.
        /// </summary>
        private static CoreWebServiceHelper m_WebServiceHelper = new CoreWebServiceHelper();

        private readonly AuthorEncryptionKey m_EncryptionKey;
        private NetworkSession m_NetworkSession;
        
        private int m_RetryCount;
        private string m_CertificatePath;
        private string m_LogUseagePath;

        private readonly Action<bool> mSoloManagerCallback;
        private readonly Func<bool> mCheckProductId;

        private readonly int mLicenseId;
        private readonly string mActivationPw;
        #endregion

        #region Constructors

        internal CCNFLService(Action<bool> soloManagerCallback, Func<bool> checkProduct, SoloLicense license, 
            string localUserLicenseFolder, IXRARIXProduct product, SoloSuiteProduct suite)
        {
            mLicenseId = license.LicenseID;
            mActivationPw = license.ActivationPassword;

            // don't append product for suite licenses
            var m_StandalonePrefixId = suite == SoloSuiteProduct.None ? 
                SoloProducts.Name(product) : $"{suite}Suite";

            // The session files are written to the user's local licensing folder.
            m_EncryptionKey = license.GetMyAuthorEncryptionKey();
            // Files are prefixed with the suite or product name, so each product keeps its own
            // session file and instance log.
            m_CertificatePath = Path.Combine(localUserLicenseFolder, $"{m_StandalonePrefixId}CloudSession.xml");
            m_LogUseagePath = Path.Combine(localUserLicenseFolder, $"{m_StandalonePrefixId}CloudLog.txt");
            
            mPollTimer = new DispatcherTimer();
            mPollTimer.Tick += PollTimer_Tick;
            mCheckoutExpiredTimer = new DispatcherTimer();
            mCheckoutExpiredTimer.Tick += CheckoutExpiredTimer_Tick;

            // The final false means a new session is created rather than loaded from the saved
            // file. LoadSession rebuilds it with true.
            m_NetworkSession = new NetworkSession(
                m_EncryptionKey, true, true, m_IdentifierAlgorithms, m_CertificatePath
                , false)
                { AlwaysSaveCertificate = true };

            // This allows read-only access to the current session, whether saved in a file or in memory, for general program use.
            // This should be called after the session has been opened (which call this automatically), or loaded.
            m_NetworkSession.UnlockCertificate();
            mSoloManagerCallback = soloManagerCallback;
            mCheckProductId = checkProduct;
        }
        #endregion

        #region Properties

        internal bool HasOpenError => OpenError != null;

        internal string OpenError { get; private set; }

        internal LicenseError LastError => m_NetworkSession?.LastError;

        internal bool LastPollSuccessful { get; private set; }
        #endregion

        // Goes through the network session object and writes or reads from the local machine to determine which
        // certificate(s) should be opened. Opens a web service object to connect to the cloud if certificates need
        // to be checked for validity, and other web requests that need to be made.
        internal void LoadOrOpenSession(bool suppressMessaging = false)
        {
            // With no session file saved, a fresh session is opened. Otherwise the saved one is
            // loaded and validated.
            if (!File.Exists(m_CertificatePath))
            {
                OpenSession(suppressMessaging);
                LastPollSuccessful = !HasOpenError;
                return;
            }

            LoadSession();
            LastPollSuccessful = !HasOpenError;

            if (HasOpenError) return;

            // A loaded session is re-validated, and the application is told to close it if it is
            // no longer valid.
            CloseOnRefreshError();
        }

        // Creates a certificate object.
        private void OpenSession(bool suppressMessaging = false)
        {
            // Check Internet connection using InternetConnectionInformation.
            if (!m_WebServiceHelper.CheckConnectionToSolo())
            {
                OpenError = "An error occurred while trying to open the session: Unable to connect to the licensing server. Please check your internet connection.";

                if (!suppressMessaging)
                    MessageBoxLink.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error");

                return;
            }

            var xmlNetworkFloatingService = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
            if (xmlNetworkFloatingService == null)
            {
                OpenError = $"An error occurred while trying to open the session: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";

                if (!suppressMessaging)
                    MessageBoxLink.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error");

                return;
            }

            if (!m_NetworkSession.OpenSession(mLicenseId, mActivationPw, Environment.MachineName, xmlNetworkFloatingService))
            {
                OpenError = $"An error occurred while trying to open the session: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";

                if (!suppressMessaging) 
                    MessageBoxLink.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error");

                m_NetworkSession.ClearSession();
                return;
            }

            // The session opened, but the product check failed. The session is cleared so that no
            // seat stays held for the wrong product.
            if (!mCheckProductId())
            {
                OpenError = "The license ID is not valid for this product.";

                m_NetworkSession.ClearSession();
                return;
            }

            OpenError = RefreshSessionInformation();
            // The server may hand back an already checked-out session, and the user is told when
            // it expires.
            if (!HasOpenError && m_NetworkSession.Certificate.CheckedOut)
                MessageBoxLink.ShowInfo($"Cloud license is checked out. Session expires {GetCertificateAllocatedUntil()}", Product.Information.Name);
        }

        private void LoadSession()
        {
            try
            {
                m_NetworkSession = new NetworkSession(
                    m_EncryptionKey, true, true, m_IdentifierAlgorithms, m_CertificatePath, true)
                    { AlwaysSaveCertificate = true };

                // This allows read-only access to the current session, whether saved in a file or in memory.
                m_NetworkSession.UnlockCertificate();

                // If the saved certificate is invalid, the session is released, the instance log
                // is reset, and a fresh session is opened silently from a new, unloaded
                // NetworkSession.
                if (!string.IsNullOrWhiteSpace(RefreshSessionInformation()))
                {
                    ClearSession();
                    File.Delete(m_LogUseagePath);
                    m_NetworkSession = new NetworkSession(
                        m_EncryptionKey, true, true, m_IdentifierAlgorithms, m_CertificatePath, false)
                        { AlwaysSaveCertificate = true };
                    m_NetworkSession.UnlockCertificate();
                    OpenSession(true);
                    return;
                }

                // Only a session that is not checked out needs a server poll at load time. A
                // checked-out certificate is valid offline until its allocation ends.
                if (m_NetworkSession.Certificate != null && !m_NetworkSession.Certificate.CheckedOut)
                {
                    // Check Internet connection using InternetConnectionInformation.
                    if (!m_WebServiceHelper.CheckConnectionToSolo())
                    {
                        OpenError = "Unable to connect to the licensing server. Please check your internet connection.";
                        return;
                    }
                    var xmlNetworkFloatingService = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
                    // A poll failure that does not revoke the session is ignored at load time, and
                    // the timer polls again later.
                    if (xmlNetworkFloatingService != null && 
                        // isn't closed since this poll is silent; do not show a message unless Solo is down.
                        !m_NetworkSession.PollSession(xmlNetworkFloatingService) && 
                        SoloErrorReporting.ShouldLastResponseRevokeSession(m_NetworkSession.LastError))
                    {
                        LastPollSuccessful = false;
                        OpenError = SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError) ?? "";
                        AutoClosingMessageBox.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Poll Session", 20);
                        CloseSession(true);
                    }
                }
            }
            catch (IOException)
            {
                m_NetworkSession.ClearSession();
                OpenError = "A session has been checked out, but appears to be in use by another process. The application will now close.";
                AutoClosingMessageBox.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error", 20);
                CloseSession(true);
            }
        }

        // Adds to the proper log/instance count if a valid cert is open.
        // If an error is encountered, closes out.
        internal void LogSession()
        {
            try
            { 
                // The first instance, or one finding an unreadable last line, starts the count at
                // 1 again.
                var count = 1;
                if (File.Exists(m_LogUseagePath))
                {
                    var logCount = GetLogFileCount();
                    if (logCount != null)
                        count = logCount.GetValueOrDefault() + 1;
                }

                var sw = File.AppendText(m_LogUseagePath);
                sw.WriteLine(count);
                sw.Close();
            }
            catch
            {
                OpenError = "Error accessing the Cloud Logging file.";
                AutoClosingMessageBox.ShowError(OpenError + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error", 20);
                // Failing to record this instance forces the application to close.
                mSoloManagerCallback(true);
            }
        }

        // Attempt to open after expiration if there is an instance of the program still running.
        private bool ReopenSession()
        {
            if (m_NetworkSession == null)
                return false;

            // The old session must be released before loading again. OpenError is cleared so that
            // HasOpenError reflects only the new attempt.
            ClearSession();
            OpenError = null;
            LoadOrOpenSession(true);
            return !HasOpenError;
        }

        // if the session is no longer valid, close the session
        private void CloseOnRefreshError()
        {
            var errMessage = RefreshSessionInformation();
            if (!string.IsNullOrWhiteSpace(errMessage))
                CloseSession(false);
        }

        // clears the session and notifies the callback, which may force close the program.
        internal void CloseSession(bool forceClose)
        {
            ClearSession();
            mSoloManagerCallback(forceClose);
        }

        internal void ClearSession()
        {
            if (mPollTimer.IsEnabled) 
                mPollTimer.Stop();

            var xmlNfs = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
            if (xmlNfs == null)
                return;

            // The local certificate is cleared only after the server confirms the close. If the
            // close fails, the local state is left as it is.
            var closed = m_NetworkSession.CloseSession(xmlNfs);

            if (!closed)
                return;

            m_NetworkSession.ClearSession();
        }

        // reads information from this object and updates the session timer and certificate near user license management.
        private string RefreshSessionInformation()
        {
            var certificate = m_NetworkSession.Certificate;
            if (certificate == null || string.IsNullOrEmpty(certificate.SessionID))
            {
                if (mPollTimer.IsEnabled) 
                    mPollTimer.Stop();
                
                return "Your session is no longer valid.";
            }

            var systemValidation = new NetworkSessionValidation(m_NetworkSession);

            if (!systemValidation.Validate())
                return $"Your session is no longer valid. Reason: {SoloErrorReporting.TranslateSoloError(systemValidation.LastError)}";

            var timeRemaining = GetTimeRemainingOnCertificate();
            // AllocatedUntilDate is compared against UTC now, so it must be in UTC.
            var isExpired = timeRemaining.TotalMilliseconds <= 0;

            // set label messaging and timer values

            var checkOutStatus = certificate.CheckedOut
                ? $"Cloud license is checked out. Session expires {GetCertificateAllocatedUntil()}"
                : isExpired ? $"Session expired at {GetCertificateAllocatedUntil()}" : "Not checked out";

            mDisplayInfo = new DisplayInfo(checkOutStatus, certificate);

            if (certificate.CheckedOut && !isExpired)
            {
                // there isn't enough time to set a longer poll retry frequency ( PollRetryFrequency is in seconds, not milliseconds)
                var reasonableTime = TimeSpan.FromMinutes(5);
                // Warn five minutes before expiry when more than five minutes remain; otherwise
                // fire at half the remaining time. For example, 65 minutes left gives an interval
                // of 60 minutes, and 4 minutes left gives 2 minutes.
                mCheckoutExpiredTimer.Interval = timeRemaining.TotalMinutes > reasonableTime.TotalMinutes
                    ? timeRemaining.Subtract(reasonableTime)
                    : TimeSpan.FromMilliseconds(timeRemaining.TotalMilliseconds / 2);
                mCheckoutExpiredTimer.Start();
            }
            else
            {
                if (mCheckoutExpiredTimer.IsEnabled)
                    mCheckoutExpiredTimer.Stop();

                if (timeRemaining.TotalMilliseconds < 0)
                {
                    // ClearSession on the session object drops the certificate, so the recursive
                    // RefreshSessionInformation call takes the null-certificate branch and returns
                    // at once instead of recursing again.
                    m_NetworkSession.ClearSession(); // ReopenSession calls Load, which returns this function. A loop could occur if this is not called.
                    RefreshSessionInformation();
                }
            }

            return SetupPollTimer();
        }

        // If the session isn't checked out, poll on the frequency indicated by the session object.
        // Otherwise, stop polling.
        private string SetupPollTimer()
        {
            if (m_NetworkSession.Certificate == null)
            {
                if (mPollTimer.IsEnabled) 
                    mPollTimer.Stop();
                
                return "Your session is no longer valid.";
            }

            // Only sessions that are not checked out are polled. A checked-out seat stops polling
            // until it is checked in or expires.
            if (!m_NetworkSession.Certificate.CheckedOut)
            {
                mPollTimer.Stop();
                if (LastPollSuccessful)
                {
                    m_RetryCount = 0;
                    // PollRetryFrequency is given in seconds.
                    mPollTimer.Interval = TimeSpan.FromSeconds(m_NetworkSession.Certificate.PollRetryFrequency);
                }
                else
                {
                    if (m_RetryCount >= m_NetworkSession.Certificate.PollRetryCount)
                        return "Your session is no longer valid.";
                    // After a failed poll, the next attempt comes in 10 seconds rather than at the
                    // server's frequency.
                    mPollTimer.Interval = TimeSpan.FromSeconds(10);
                }
                mPollTimer.Start();
            }
            else if (mPollTimer.IsEnabled) mPollTimer.Stop();

            return null;
        }

        // Checks for an internet connection and whether or not the program is eligible to check out the certificate
        // before calling the network session object's CheckoutSession function to the cloud.
        internal string CheckOutCertificate(decimal checkoutDuration)
        {
            var logFileCount = GetLogFileCount();
            if (logFileCount == null)
                return "Error accessing the Cloud Logging file.";

            // Check-out and check-in are refused while more than one instance shares the session
            // file.
            if (logFileCount > 1)
                return "Please close other instances of the program(s) before checking out a session certificate.";

            // Check Internet connection using InternetConnectionInformation.
            if (!m_WebServiceHelper.CheckConnectionToSolo())
                return "An error occurred while trying to check out a session certificate: Unable to connect to the licensing server. Please check your internet connection.\n\nIf the problem persists, contact support@vendor.example for assistance.";

            if (m_NetworkSession.Certificate.CheckedOut)
                return "Your network session has already been checked out.";

            // AlwaysSaveCertificate is set on every session built here, so this test never blocks.
            if (!m_NetworkSession.AlwaysSaveCertificate && File.Exists(m_CertificatePath))
                return "Another process has checked out a network session. You may only check out from one instance of this application at a time.";

            // Durations are compared against the certificate's limits, which the messages express
            // in hours.
            if ((checkoutDuration < m_NetworkSession.Certificate.CheckoutDurationMinimum) ||
                (checkoutDuration > m_NetworkSession.Certificate.CheckoutDurationMaximum))
            {
                if (m_NetworkSession.Certificate.CheckoutDurationMinimum ==
                    m_NetworkSession.Certificate.CheckoutDurationMaximum)
                    return
                        $"You may only request to check out the session for {m_NetworkSession.Certificate.CheckoutDurationMinimum} hours.";

                return
                    $"You may only request to check out the session for between {m_NetworkSession.Certificate.CheckoutDurationMinimum} and {m_NetworkSession.Certificate.CheckoutDurationMaximum} hours.";
            }

            var xmlNfs = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
            if (xmlNfs == null)
                return $"Checkout Failed: {m_WebServiceHelper.LastError.ErrorString}";

            if (!m_NetworkSession.CheckoutSession(checkoutDuration, xmlNfs))
            {
                if (SoloErrorReporting.ShouldLastResponseRevokeSession(m_NetworkSession.LastError))
                {
                    var message = $"The session will be closed. Reason: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";
                    AutoClosingMessageBox.ShowError(message, "Licensing Service: Error", 20);
                    CloseSession(true);
                    return message;
                }
                return $"The session could not be checked out. Reason: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";
            }

            // If the refreshed checked-out certificate fails validation, the session closes
            // without forcing the application shut.
            CloseOnRefreshError();

            // allow the new cert to resolve as valid
            m_NetworkSession.UnlockCertificate();

            MessageBoxLink.ShowInfo("Session was checked out successfully.", "Licensing Service: Success");
            return null;
        }

        // Checks for an internet connection and makes a call to the cloud to check in a certificate already in use by this machine.
        // If cloud cert pings, updates the local session info to match.
        internal string CheckInCertificate()
        {
            var logFileCount = GetLogFileCount();
            if (logFileCount == null)
                return "Error accessing the Cloud Logging file.";

            if (logFileCount > 1)
                return "Please close other instances of the program(s) before checking in a session certificate.";

            // Check Internet connection using InternetConnectionInformation.
            if (!m_WebServiceHelper.CheckConnectionToSolo())
                return
                    "An error occurred while trying to check in the session certificate: Unable to connect to the licensing server. Please check your internet connection.\n\nIf the problem persists, contact support@vendor.example for assistance.";

            if (!m_NetworkSession.Certificate.CheckedOut)
                return "Your network session must be checked out before you can check it back in.";

            var xmlNfs = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
            if (xmlNfs == null)
                return "Check in Failed. " + m_WebServiceHelper.LastError.ErrorString;

            if (!m_NetworkSession.CheckinSession(xmlNfs))
            {
                if (SoloErrorReporting.ShouldLastResponseRevokeSession(m_NetworkSession.LastError)) // if could not ping cloud anymore (maybe system is corrupt)
                {
                    // clear the cert
                    var message = $"The session will be closed. Reason: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";
                    AutoClosingMessageBox.ShowError(message, "Licensing Service: Error", 20);
                    CloseSession(true);
                    return message;
                }
                return $"The session could not be checked in. Reason: {SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError)}";
            }

            // A successful check-in turns the certificate back into a polled session. The refresh
            // restarts polling and returns any validation error.
            return RefreshSessionInformation();
        }

        // if the user does not have a checked out certificate, check against the cloud to ensure that this user:
        // a) still has an account
        // b) the account is activated
        private void PollTimer_Tick(object sender, EventArgs e)
        {
            // The retry count rises on every tick and is reset only when SetupPollTimer runs after
            // a successful poll. Once it reaches the certificate's PollRetryCount, SetupPollTimer
            // reports the session as invalid.
            m_RetryCount++;
            // Assume failure until the poll succeeds, so any early return leaves
            // LastPollSuccessful false and the next timer setup uses the 10 second retry path.
            LastPollSuccessful = false;
            if (m_NetworkSession.Certificate == null)
                return;

            // This is true while time remains on the certificate, so a reopen is attempted only
            // for a session that has not yet run out.
            var certExpired = GetTimeRemainingOnCertificate().TotalMilliseconds > 0;

            // Check Internet connection using InternetConnectionInformation. 
            // Check whether Solo Certificate Provider is available.
            if (!m_WebServiceHelper.CheckConnectionToSolo())
            {
                mPollTimer.Interval = TimeSpan.FromSeconds(10);
                mSoloManagerCallback(false);
                return;
            }

            var xmlNfs = m_WebServiceHelper.CreateXmlNetworkFloatingServiceObject();
            if (xmlNfs == null || !m_NetworkSession.PollSession(xmlNfs))
            {
                // A missing service object is treated the same as a revoking response, so the
                // application is told to force close.
                var gotNewInfo = xmlNfs == null || SoloErrorReporting.ShouldLastResponseRevokeSession(m_NetworkSession.LastError);

                if (gotNewInfo) // revoke
                {
                    AutoClosingMessageBox.ShowError(SoloErrorReporting.TranslateWebServiceError(m_NetworkSession.LastError) + "\n\nIf the problem persists, contact support@vendor.example for assistance.", "Licensing Service: Error", 20);
                    mSoloManagerCallback(gotNewInfo);
                    return;
                }
                else if (!certExpired || !ReopenSession())
                {
                    mPollTimer.Interval = TimeSpan.FromSeconds(10);
                    mSoloManagerCallback(false);
                    return;
                }
            }
            // This is reached either after a successful poll or after a successful reopen.
            LastPollSuccessful = true;
            mSoloManagerCallback(false);
            // Refreshing here re-arms the poll timer with the certificate's normal frequency,
            // because LastPollSuccessful is now true.
            CloseOnRefreshError();
        }

        // if the session expires, try to reopen a session if there is an instance of the program running;
        // otherwise, close out the session.
        private void CheckoutExpiredTimer_Tick(object sender, EventArgs e)
        {
            var timeRemaining = GetTimeRemainingOnCertificate();
            // The first tick fires ahead of expiry, which is the warning point, so the user is
            // warned and the timer is re-armed for the exact remaining time.
            if (timeRemaining.TotalMilliseconds > 0)
            {
                mCheckoutExpiredTimer.Stop();
                AutoClosingMessageBox.ShowWarning(
                    $"Your current session expires at {GetCertificateAllocatedUntil()}. \n\nThe program will shut down when "
                        + "the session expires if unable to access a new seat. Please save your work.", 
                    "Licensing Service: Session Expiration",
                    (int) timeRemaining.TotalSeconds);
                // Time is read again after the dialog, because the dialog may have stayed open for
                // most of the remaining time.
                timeRemaining = GetTimeRemainingOnCertificate();
                if (timeRemaining.TotalMilliseconds > 0)
                {
                    mCheckoutExpiredTimer.Interval = timeRemaining;
                    mCheckoutExpiredTimer.Start();
                    return; // abort timer reset for checkout
                }
            }

            mCheckoutExpiredTimer.Stop();
            ClearSession();
            // A recorded error forces a close, but execution still continues to the reopen attempt
            // below.
            if (m_NetworkSession.LastError.ErrorNumber > 0)
            {
                AutoClosingMessageBox.ShowError(SoloErrorReporting.TranslateSoloError(m_NetworkSession.LastError), "Licensing Service: Error", 20);
                mSoloManagerCallback(true);
            }

            // attempt to retake the expired session while exactly one instance of the program (with a log file) is open.
            var inUseCount = GetLogFileCount();
            // A missing or unreadable log gives null here, so no reopen happens.
            if (inUseCount != null && inUseCount == 1)
            {
                OpenSession(true);
                LastPollSuccessful = !HasOpenError;
                CloseOnRefreshError();
                return;
            }

            mSoloManagerCallback(true);
        }

        /// <summary>
        /// Appends the decremented count to the log. The last instance, or one whose log cannot be
        /// read, releases an unchecked-out session and deletes the log. A checked-out seat stays
        /// allocated for offline use.
        /// </summary>
        internal void Window_Closing()
        {
            try
            {
                var count = GetLogFileCount();

                if (count != null)
                {
                    var sw = File.AppendText(m_LogUseagePath);
                    sw.WriteLine($"{count - 1}");
                    sw.Close();
                    // Other instances still depend on the open session, so it is left in place.
                    if (count > 1) // not the last use
                        return;
                }
            }
            catch{ }
            // last (or first) use
            if (m_NetworkSession.Certificate != null && !m_NetworkSession.Certificate.CheckedOut)
                ClearSession();
            File.Delete(m_LogUseagePath);
        }

        internal int GetProductId() => m_NetworkSession?.Certificate?.ProductID ?? -1;

        private TimeSpan GetTimeRemainingOnCertificate()
        {
            return m_NetworkSession.Certificate.AllocatedUntilDate.Subtract(DateTime.UtcNow);
        }

        private string GetCertificateAllocatedUntil()
        {
            return m_NetworkSession.Certificate.AllocatedUntilDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);
        }

        // get the lastmost line of the Log File, which will hold the highest number of active instances of this program on this machine
        private int? GetLogFileCount()
        {
            // This throws if the log file is missing, so callers need the file to exist or must
            // handle the exception.
            var lastLine = File.ReadLines(m_LogUseagePath).LastOrDefault();

            // An empty file or a non-numeric last line returns null, which callers treat as a
            // logging error.
            if (lastLine != null && int.TryParse(lastLine, out var logCount))
                return logCount;

            return null;
        }
    }

    // This class wraps specifically around SessionKey's architecture for opening a session.
    class CoreWebServiceHelper
    {
        #region Fields

        private InternetConnectionInformation m_ConnectionInformation;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CoreWebServiceHelper class
        /// </summary>
        internal CoreWebServiceHelper()
        {
            LastError = new LicenseError(0);
            Initialize();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the connection information for the core web service.
        /// </summary>
        private void Initialize()
        {
            m_ConnectionInformation = new InternetConnectionInformation(
                "https://licensing.example", 5000);
        }
        #endregion

        #region Properties

        internal LicenseError LastError { get; }
        #endregion

        // Gets whether the machine can connect to its cloud.
        internal bool CheckConnectionToSolo()
        {
            if ( m_ConnectionInformation == null)
                m_ConnectionInformation = new InternetConnectionInformation("https://licensing.example", 5000);
            try
            {
                return m_ConnectionInformation.RunTestRequest();
            }
            catch { return false; }
        }

        // access to the web api.
        internal com.softwarekey.Client.WebService.XmlNetworkFloatingService.XmlNetworkFloatingService CreateXmlNetworkFloatingServiceObject()
        {
            return new com.softwarekey.Client.WebService.XmlNetworkFloatingService.XmlNetworkFloatingService
            {
                Url = "https://licensing.example/solo/webservices/XmlNetworkFloatingService.asmx"
            };
        }
    }
}
