/*
 * Drives the startup licensing window. The constructor maps the LicenseManager's license and
 * free-trial status to a DialogState, and every later change goes through SetState and
 * UpdateDialogFromState. Those set the message and trial-button values, then raise PropertyChanged
 * for all bound properties through UpdateBindings. The window is its own DataContext, and visible
 * panels are computed from mState and mCommercialAction rather than shown or hidden directly. The
 * trial buttons step between startup, registration and unlock, while the commercial panel
 * dispatches the selected action to a Do method that validates fields, calls the manager, and
 * closes with DialogResult true or shows LastLicenseError.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Mail;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Licensing;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace IXRARIX.UI.Licensing;

/// <summary>
///     This dialog is shown when the application starts up. Use it to configure the commercial
///     license usage.
/// </summary>
internal partial class WelcomeDialog : Window, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    ///     These are the user commercial options, in order shown in the combo box
    /// </summary>
    private enum CommercialAction
    {
        ActivateSU,
        ActivateNW,
        ConnectNW,
        ConnectCCNFL
    }

    /// <summary>
    ///     Determines which panels are visible and which navigation buttons are available
    /// </summary>
    private enum DialogState
    {
        NewInstall, // new setup, free trial not yet started
        ContinueTrial, // free trial already started
        SetupTrial, // prompt for email to start trial
        ExpiredTrial, // free trial is expired
        ActivateLicense, // display panel to enter commercial license info
        NoNetworkSeats, // free trial not available and licensed user is denied
        NetworkLicenseMissing // free trial has started and local network license is missing
    }

    /// <summary>
    /// Maps each combo-box display string to its action, with the placeholder mapping to null so
    /// CanActivateOrConnect stays false. The selection handler looks up the selected string here,
    /// so the shown text must match these keys exactly.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CommercialAction?> mLicenseActions;

    private LicenseManager mManager;
    /// <summary>
    /// Null until a real action is chosen; it decides which fields are visible, the
    /// Activate/Connect caption and which Do method runs.
    /// </summary>
    private CommercialAction? mCommercialAction;

    private DialogState mState;
    /// <summary>
    /// Counts unlock clicks for the life of this window; OnUnlockTrialClick ends the process once
    /// the count passes 3.
    /// </summary>
    private int mFreeTrialUnlockAttempts;

    internal WelcomeDialog(LicenseManager manager)
    {
        mLicenseActions = new Dictionary<string, CommercialAction?>
        {
            { "-- please select --", null },
            { "Activate a Single-User license", CommercialAction.ActivateSU },
            { "Activate a Local Network license", CommercialAction.ActivateNW },
            { "Connect to a Local Network license", CommercialAction.ConnectNW },
            { "Connect to a Cloud license", CommercialAction.ConnectCCNFL }
        };

        Debugging.AssertObject(manager, "LicenseManager cannot be null");
        DataContext = this;
        mManager = manager;
        // mManager must be set first because this reads its status; a HaveResult status throws
        // here, so the dialog cannot be built for an already licensed product.
        mState = MapFromLicenseStatus();
        mFreeTrialUnlockAttempts = 0;
        // Full-width bar by default; the ContinueTrial and ExpiredTrial states overwrite it in
        // UpdateDialogFromState.
        FreeTrialProgress = 100.0;
        FreeTrialButtonText = "Start a Free Trial";
        // Centres on the main window when one exists and is not this dialog; otherwise the dialog
        // stays above other windows, centred on screen.
        if (Application.Current != null && Application.Current.MainWindow != null &&
            Application.Current.MainWindow != this)
        {
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        Title = $"Welcome to {mManager.ProductName}";
        // Assigned before InitializeComponent because this property raises no change notification,
        // so bindings created there must find it already set.
        CommercialActionList = new ObservableCollection<string>(mLicenseActions.Keys);
        mCommercialAction = null;

        // Named controls such as mCommercialActionComboBox exist only after this call, so the
        // steps below must follow it.
        InitializeComponent();

        // Selects the placeholder, which maps to null; since mCommercialAction is already null,
        // the selection handler changes nothing.
        mCommercialActionComboBox.SelectedIndex = 0;
        mShareFolderPath.Text = HaveNetworkShareFolder
            ? mManager.NetworkShareFolder
            : mManager.DefaultNetworkShareFolder;
        mEngineerName.Text = TryGetFromRegistry();
        // Applies the starting state's message and raises all bindings now that the controls
        // exist.
        UpdateDialogFromState();
    }

    public bool ShowStartupButtons =>
        mState == DialogState.NewInstall || mState == DialogState.ContinueTrial ||
        mState == DialogState.ExpiredTrial;

    public string ProductName => $"{Product.Information.Name} {Product.Information.Major}";

    public string ProductUrl =>
        $"https://www.vendorsite.example/{Product.Information.P.ToString().ToLower()}/index.html";

    public string ProductUrlText => $"www.vendorsite.example/{Product.Information.P.ToString().ToLower()}";

    public string Copyright => $"Copyright © 1994-{DateTime.Today.Year}, IXRARIX, Inc. All rights reserved.";

    public string MessageText { get; private set; }

    public bool MessageVisibility => !string.IsNullOrEmpty(MessageText);

    public SolidColorBrush MessageBackgroundColor { get; private set; }

    public string FreeTrialButtonText { get; private set; }

    public bool ShowFreeTrial => mState == DialogState.SetupTrial;

    public bool FreeTrialIsRegistered => mManager.FreeTrialState == FreeTrialState.Registered;

    public double FreeTrialProgress { get; set; }

    /// <summary>
    /// Set only by OnRegisterTrialClick and reported through UpdateBindings, since its setter
    /// raises nothing.
    /// </summary>
    public bool ReadyForUnlock { get; private set; }

    public bool FreeTrialButtonEnabled =>
        mState == DialogState.NewInstall || mState == DialogState.ContinueTrial;

    public string ActivateButtonText =>
        mCommercialAction == CommercialAction.ConnectNW || mCommercialAction == CommercialAction.ConnectCCNFL
            ? "Connect"
            : "Activate";

    public ObservableCollection<string> CommercialActionList { get; }

    public string ShareFolderMessage => !HaveNetworkShareFolder
        ? "Unable to access the license. Please check your network and restart."
        : mManager.NetworkShareFolder;

    /// <summary>
    /// An empty value and the literal "xx" both count as having no folder.
    /// </summary>
    public bool HaveNetworkShareFolder =>
        !string.IsNullOrEmpty(mManager.NetworkShareFolder) && mManager.NetworkShareFolder != "xx";

    public bool CanActivateOrConnect => mCommercialAction != null;
    public bool ShowActivateOrConnect => mState == DialogState.ActivateLicense;
    public bool ShowNoAccessToNetworkLicense
        => mState == DialogState.NoNetworkSeats ||
           mState == DialogState.NetworkLicenseMissing;

    public bool LicenseIdAndPwVisibility =>
        mCommercialAction == CommercialAction.ActivateSU
        || mCommercialAction == CommercialAction.ActivateNW
        || mCommercialAction == CommercialAction.ConnectCCNFL;

    public bool LocalShareFolderVisibility =>
        mCommercialAction == CommercialAction.ActivateNW ||
        mCommercialAction == CommercialAction.ConnectNW;

    public bool EngineerLabelVisibility =>
        LocalShareFolderVisibility || mCommercialAction == CommercialAction.ConnectCCNFL;

    #region Events

    private void OnGoToWeb(object sender, RequestNavigateEventArgs e)
    {
        Internet.SafeWebSiteVisit(e.Uri.AbsoluteUri);
        e.Handled = true;
    }

    private void OnPurchaseClick(object sender, RoutedEventArgs e)
    {
        Internet.SafeWebSiteVisit(SoloProducts.CartBuilderUrl(mManager.Product));
        e.Handled = true;
    }

    private void FreeTrialClick(object sender, RoutedEventArgs e)
    {
        // An already unlocked trial just closes with success; any other trial state opens the
        // registration step.
        if (mManager.FreeTrialState == FreeTrialState.Unlocked)
        {
            DialogResult = true;
            Close();
        }
        else
        {
            SetState(DialogState.SetupTrial);
        }

        e.Handled = true;
    }

    private void OnRegisterTrialClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Lower-cased first, so the confirmation and the registration use the same text.
            var email = mFreeTrialEmail.Text.ToLower();
            // The MailAddress constructor throws on a malformed address, which lands in the catch
            // below; the object itself is discarded.
            var unused = new MailAddress(email);
            // Defaults to No, so pressing Enter returns without registering.
            var response =
                MessageBox.Show($"Please verify: {email}\r\n\r\nIs this accurately spelled?",
                    mManager.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No);
            if (response == MessageBoxResult.No)
            {
                return;
            }

            SetMessage("The unlock code will be sent after you complete the registration process through your web browser.",
                false);
            // Set before registering so controls bound to it update when SetState runs
            // UpdateBindings.
            ReadyForUnlock = true;
            mManager.RegisterFreeTrial(email);
            // isStartup false makes a Registered trial map to SetupTrial instead of NewInstall,
            // keeping the unlock step on screen.
            SetState(MapFromLicenseStatus(false));
        }
        catch
        {
            // Any exception in the try, including one from RegisterFreeTrial, ends up showing this
            // email message.
            SetMessage("Please enter a valid email address to use for registration.");
        }
    }

    private void OnUnlockTrialClick(object sender, RoutedEventArgs e)
    {
        // Counted before the length check, so malformed codes also use up attempts.
        mFreeTrialUnlockAttempts++;
        var code = mFreeUnlockCode.Text.Trim();
        // Only a code of exactly 9 characters after trimming reaches the manager; "ABC123" is
        // rejected without a call.
        if (code.Length == 9)
        {
            mManager.UnlockFreeTrial(code);
            // Success is judged by the manager's trial state afterwards, not by a return value.
            if (mManager.FreeTrialState == FreeTrialState.Unlocked)
            {
                DialogResult = true;
                Close();
                return;
            }
        }

        SetMessage(
            "Please type or paste the unlock code you received via email. This code is case-sensitive.");

        // Attempts 1 to 3 only show the message; the fourth unsuccessful click calls
        // RemoveHackedFreeTrial and exits with code -1. A successful unlock returns earlier and
        // never reaches this check.
        if (mFreeTrialUnlockAttempts > 3)
        {
            mManager.RemoveHackedFreeTrial();
            Environment.Exit(-1);
        }
    }

    private void UseYourLicenseClick(object sender, RoutedEventArgs e)
    {
        // The message already shown stays unless the manager has a LastLicenseError.
        SetState(DialogState.ActivateLicense);
        e.Handled = true;
    }

    private void OnBrowseFolderClick(object sender, RoutedEventArgs e)
    {
        // The chosen path goes through NativeMethods.GetUNCPath before display;
        // ValidateShareFolder later rejects any text containing a colon.
        var dlg = new System.Windows.Forms.FolderBrowserDialog();
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            mShareFolderPath.Text = NativeMethods.GetUNCPath(dlg.SelectedPath);
        }

        // Runs even when the picker is cancelled, re-applying the current state's message.
        UpdateDialogFromState();
    }

    private void OnDisconnectLicense(object sender, RoutedEventArgs e)
    {
        // Only the manager is called; the dialog's state and bindings are not refreshed here.
        mManager.DisconnectNetworkLicense();
        e.Handled = true;
    }

    private void mCommercialActionComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Acts only when the text maps to an action different from the current one, so reselecting
        // the same item keeps any message.
        if (mCommercialActionComboBox.SelectedItem is string s &&
            mLicenseActions.TryGetValue(s, out var action) &&
            mCommercialAction != action)
        {
            mCommercialAction = action;
            // Empty text makes MessageVisibility false.
            SetMessage(string.Empty, false); // clears error messages
            UpdateBindings();
        }
    }

    private void OnActivateOrConnectClick(object sender, RoutedEventArgs e)
    {
        switch (mCommercialAction)
        {
            case CommercialAction.ActivateSU:
                DoActivateSU();
                break;
            case CommercialAction.ActivateNW:
                DoActivateNW();
                break;
            case CommercialAction.ConnectNW:
                DoConnectNW();
                break;
            case CommercialAction.ConnectCCNFL:
                DoConnectCCNFL();
                break;
            case null:
                // Shown as an informational light-blue message rather than an error.
                SetMessage("Please select an item from the drop-down list.", false);
                e.Handled = true;
                return;
            default:
                // Reached only if the enum gains a value without a case here.
                throw new ArgumentOutOfRangeException(nameof(mCommercialAction), mCommercialAction,
                    IXRARIX.Core.Properties.Resources.AddedANewEnumValue);
        }
    }

    #endregion

    #region Private

    private void SetState(DialogState state)
    {
        // State changes go through here so the message and bindings follow mState.
        mState = state;
        UpdateDialogFromState();
    }

    private DialogState MapFromLicenseStatus(bool isStartup = true)
    {
        // NoLicense maps by trial state: NotStarted to NewInstall, Unlocked to ContinueTrial,
        // Expired or Disabled to ExpiredTrial. Out-of-seats and missing network license get their
        // own states.
        switch (mManager.LicenseStatus)
        {
            case SoloStatus.NoLicense:
                switch (mManager.FreeTrialState)
                {
                    case FreeTrialState.NotStarted:
                        return DialogState.NewInstall;
                    case FreeTrialState.Registered:
                        // At startup a registered but not unlocked trial shows the start buttons
                        // again; after registering in this window it goes straight to SetupTrial.
                        return isStartup ? DialogState.NewInstall : DialogState.SetupTrial;
                    case FreeTrialState.Unlocked:
                        return DialogState.ContinueTrial;
                    case FreeTrialState.Expired:
                    case FreeTrialState.Disabled:
                        return DialogState.ExpiredTrial;
                    default:
                        throw new ArgumentOutOfRangeException("FreeTrialState", mManager.FreeTrialState,
                            IXRARIX.Core.Properties.Resources.AddedANewEnumValue);
                }
            case SoloStatus.OutOfNetworkSeats:
                return DialogState.NoNetworkSeats;
            case SoloStatus.NetworkLicenseMissing:
                return DialogState.NetworkLicenseMissing;
            case SoloStatus.HaveResult:
                throw new IXRARIXException(
                    "Should not be showing the Welcome dialog with a valid license result status.");
            default:
                throw new ArgumentOutOfRangeException("LicenseStatus", mManager.LicenseStatus,
                    IXRARIX.Core.Properties.Resources.AddedANewEnumValue);
        }
    }

    private void UpdateDialogFromState()
    {
        switch (mState)
        {
            case DialogState.SetupTrial:
                SetMessage("Please enter your email to register for a Free Trail.", false);
                break;
            case DialogState.NewInstall:
            case DialogState.ActivateLicense:
                // Without a LastLicenseError the current message is left unchanged.
                if (!string.IsNullOrEmpty(mManager.LastLicenseError))
                {
                    SetMessage(mManager.LastLicenseError);
                }

                break;
            case DialogState.NoNetworkSeats:
                // A null or empty error falls back to the seats message.
                SetMessage(
                    string.IsNullOrEmpty(mManager.LastLicenseError)
                        ? "Access to the license is denied. All network seats are in use."
                        : mManager.LastLicenseError);
                break;
            case DialogState.NetworkLicenseMissing:
                // Only a null error falls back to the default text.
                SetMessage(mManager.LastLicenseError ??
                           "Unable to locate the network license. Please check your network connection.");
                break;
            case DialogState.ContinueTrial:
                var days = mManager.FreeTrialDaysRemaining;
                // Scales days remaining to the bar width; 7 days gives 7 / 0.14 = 50, and 14 gives
                // 100.
                FreeTrialProgress = days / 0.14; // scale to % width
                // 1 day reads "(1 day)" and 5 reads "(5 days)".
                FreeTrialButtonText = $"Continue Trial ({days} day{(days > 1 ? "s" : "")})";
                break;
            case DialogState.ExpiredTrial:
                FreeTrialProgress = 10; // some small width of progress bar
                // Only Expired and Disabled change the button text and message; the other trial
                // states leave them as set.
                switch (mManager.FreeTrialState)
                {
                    case FreeTrialState.NotStarted:
                        break;
                    case FreeTrialState.Registered:
                        break;
                    case FreeTrialState.Unlocked:
                        break;
                    case FreeTrialState.Expired:
                        FreeTrialButtonText = "Free Trial is Expired";
                        SetMessage(
                            "Your Free Trail has expired. Visit vendorsite.example to purchase with 30-day guarantee.");
                        break;
                    case FreeTrialState.Disabled:
                        FreeTrialButtonText = "Free Trial is Disabled";
                        SetMessage("The Free Trial for this product has been disabled.");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("FreeTrialState", mManager.FreeTrialState,
                            IXRARIX.Core.Properties.Resources.AddedANewEnumValue);
                }

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(mState), mState,
                    IXRARIX.Core.Properties.Resources.AddedANewEnumValue);
        }

        // Runs for every state, so bindings refresh even when no message was set above.
        UpdateBindings();
    }

    private void SetMessage(string msg, bool isError = true)
    {
        // Errors get a contact sentence appended and an orange background; informational text is
        // kept as given on light blue.
        MessageText = isError ? $"{msg} Contact sales@vendorsite.example for assistance." : msg;
        MessageBackgroundColor = isError ? new SolidColorBrush(Colors.Orange) : new SolidColorBrush(Colors.LightBlue);
        // Every call raises all bindings, so callers need not call UpdateBindings afterwards.
        UpdateBindings();
    }

    private void UpdateBindings()
    {
        // None of the computed properties notify on their own, so a newly bound property must be
        // added to this list or the view will not update.
        OnPropertyChanged("MessageVisibility");
        OnPropertyChanged("MessageText");
        OnPropertyChanged("MessageBackgroundColor");
        OnPropertyChanged("ShowStartupButtons");
        OnPropertyChanged("ShowFreeTrial");
        OnPropertyChanged("ShowActivateOrConnect");
        OnPropertyChanged("ShowNoAccessToNetworkLicense");
        OnPropertyChanged("FreeTrialButtonText");
        OnPropertyChanged("FreeTrialButtonEnabled");
        OnPropertyChanged("ActivateButtonText");
        OnPropertyChanged("ShareFolderMessage");
        OnPropertyChanged("HaveNetworkShareFolder");
        OnPropertyChanged("CanActivateOrConnect");
        OnPropertyChanged("FreeTrialIsRegistered");
        OnPropertyChanged("ReadyForUnlock");
        OnPropertyChanged("FreeTrialProgress");
        OnPropertyChanged("LicenseIdAndPwVisibility");
        OnPropertyChanged("LocalShareFolderVisibility");
        OnPropertyChanged("EngineerLabelVisibility");
    }

    private bool ValidateShareFolder()
    {
        // Any colon rejects the path, so "Z:\Licenses" fails while "\\server\licenses" goes on to
        // the write test.
        if (mShareFolderPath.Text.Contains(":"))
        {
            SetMessage("Please enter a path to a network folder, starting with \\\\.");
            return false;
        }

        if (!TestWriteShareFolder(mShareFolderPath.Text))
        {
            SetMessage("Please enter a network folder where you have read and write privileges.");
            return false;
        }

        return true;
    }

    private static bool TestWriteShareFolder(string location)
    {
        // Creates or opens a probe file in the folder and deletes it after closing; any exception,
        // such as a missing folder or denied access, leaves this false. An existing file with the
        // probe name is deleted too.
        var ok = false;
        try
        {
            var filePath = System.IO.Path.Combine(location, "OK2Delete.txt");
            var fs = System.IO.File.Open(filePath, System.IO.FileMode.OpenOrCreate,
                System.IO.FileAccess.ReadWrite);
            if (fs.CanWrite)
            {
                fs.Close();
                System.IO.File.Delete(filePath);
                ok = true;
            }
        }
        catch
        {
            // unable to write to folder
        }

        return ok;
    }

    private static string TryGetFromRegistry()
    {
        try
        {
            // Prefills the engineer name from NetworkCustomerName under the current user's key. A
            // missing key, an empty value or any failure, including a non-string value failing the
            // cast, gives an empty string.
            var key = Registry.CurrentUser.OpenSubKey(@"Software\IXRARIX\");
            if (key != null)
            {
                var value = (string)key.GetValue("NetworkCustomerName");
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
        }
        catch
        {
            // eat everything
        }

        return string.Empty;
    }

    #endregion

    #region INotifyPropertyChanged implementation

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        // Names come from UpdateBindings as plain strings, so renaming a bound property needs the
        // matching string changed there.
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Activate and Connect Methods

    /// <summary>
    ///     Perform the activation of a single-user license on this computer
    /// </summary>
    private void DoActivateSU()
    {
        // Each validator shows its own message, so each failure here only returns.
        var idResult = ValidateLicenseId();
        if (!string.IsNullOrEmpty(idResult.Error))
        {
            return;
        }

        if (!ValidateActivationPw())
        {
            return;
        }

        // The wait cursor covers the blocking activation call and is cleared before the result is
        // checked.
        Mouse.OverrideCursor = Cursors.Wait;
        var result = mManager.ActivateSingleUserLicense(idResult, mActivationPw.Text);
        Mouse.OverrideCursor = null;
        if (result)
        {
            DialogResult = true;
            Close();
            return;
        }

        // A null error falls back to the default text.
        SetMessage(mManager.LastLicenseError ??
                   "Unable to read license. Change Windows regional settings to 'English'.");
    }

    /// <summary>
    ///     Handle the activation of a network license.
    ///     The target computer is the local license server
    /// </summary>
    private void DoActivateNW()
    {
        // Validation order is ID, password, engineer name, then share folder; the first failure's
        // message is the one shown.
        var idResult = ValidateLicenseId();
        if (!string.IsNullOrEmpty(idResult.Error))
        {
            return;
        }

        if (!ValidateActivationPw())
        {
            return;
        }

        if (!ValidateEngineerName())
        {
            return;
        }

        if (!ValidateShareFolder())
        {
            return;
        }

        Mouse.OverrideCursor = Cursors.Wait;
        var result = mManager.ActivateNetworkLicense(mShareFolderPath.Text, idResult, mActivationPw.Text);
        Mouse.OverrideCursor = null;
        if (result)
        {
            // DoConnectNW validates the name and folder again, including a second write test, then
            // connects; its outcome decides whether the dialog closes.
            DoConnectNW(); // now finish connecting
            return;
        }

        SetMessage(mManager.LastLicenseError ??
                   "Unable to read license. Change Windows regional settings to 'English'.");
    }

    /// <summary>
    ///     Connects to a local network's license server.
    /// </summary>
    private void DoConnectNW()
    {
        // Needs only the engineer name and folder, with no license ID or password.
        if (!ValidateEngineerName())
        {
            return;
        }

        if (!ValidateShareFolder())
        {
            return;
        }

        if (mManager.ConnectToNetwork(mShareFolderPath.Text, mEngineerName.Text))
        {
            DialogResult = true;
            Close();
        }
        else
        {
            SetMessage(mManager.LastLicenseError ?? "Unable to connect to network share folder.");
        }
    }

    /// <summary>
    ///     Connect to a Cloud server for license check-out. Requires an CCN/FL license activation.
    /// </summary>
    private void DoConnectCCNFL()
    {
        var idResult = ValidateLicenseId();
        if (!string.IsNullOrEmpty(idResult.Error))
        {
            return;
        }

        if (!ValidateActivationPw())
        {
            return;
        }

        if (!ValidateEngineerName())
        {
            return;
        }

        // Unlike the activation paths, no wait cursor is set around this call.
        if (mManager.ConnectToCCNFL(idResult, mActivationPw.Text, mEngineerName.Text))
        {
            DialogResult = true;
            Close();
        }
        else
        {
            SetMessage(mManager.LastLicenseError ?? "Unable to connect to the Cloud license.");
        }
    }

    private Return<int> ValidateLicenseId()
    {
        // Accepts any integer of at least 60000000; "61234567" passes, while "59999999" and "abc"
        // fail.
        if (int.TryParse(mLicenseId.Text, out var id) && id >= 60000000)
        {
            return id;
        }

        // The same text is shown here and returned as the error result, which callers detect
        // through a non-empty Error.
        SetMessage(
            "Please correct the license ID for this product. It is an 8-digit number, typically starting with a 6.");
        return "Please correct the license ID for this product. It is an 8-digit number, typically starting with a 6.";
    }

    private bool ValidateActivationPw()
    {
        // Length 3 to 20 inclusive is accepted; "ab" or a 21-character entry fails.
        if (mActivationPw.Text.Length is < 3 or > 20)
        {
            SetMessage("Please enter a valid activation password.");
            return false;
        }

        return true;
    }

    private bool ValidateEngineerName()
    {
        // Empty and whitespace-only names fail.
        if (!string.IsNullOrWhiteSpace(mEngineerName.Text))
        {
            return true;
        }

        SetMessage("Please enter a name to use in reports.");
        return false;
    }

    #endregion
}
