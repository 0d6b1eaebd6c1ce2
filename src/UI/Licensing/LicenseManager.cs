/*
 * Decides at startup whether the program may run, and records the licensee result it runs under.
 * Startup first tries the stored licence through SoloManager. Failing that, and outside a beta
 * test, it warns if an upgrade is needed, readies the free trial and opens the welcome dialog,
 * which is given this manager. After the dialog, a solo licence result takes precedence over an
 * unlocked trial. Result changes only in SetResult, which also hands each result to
 * LicenseeInformation.
 */
using System;
using System.Windows;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Licensing;

namespace IXRARIX.UI.Licensing
{
	/// <summary>
	/// Runs the commercial licence at startup: an activated licence (single-user, network or cloud)
	/// through SoloManager, otherwise the welcome dialog, where the user activates or connects a
	/// licence or runs the free trial. The program runs only with a licensee result.
	/// </summary>
	internal class LicenseManager
	{
		private readonly SoloManager mSolo;
		private readonly FreeTrialManager mFreeTrial;
		private readonly int mMajorVersion;

		internal LicenseManager(IXRARIXProduct product, int majorVersion, DateTime releaseDate)
		{
			Product = product;
			mMajorVersion = majorVersion;
			mSolo = new SoloManager(product, majorVersion, releaseDate);
			mFreeTrial = new FreeTrialManager(product, majorVersion, releaseDate);
		}

		internal IXRARIXProduct Product { get; }
		internal string ProductName => IXRARIX.Core.Licensing.Product.Information.Name;
		/// <summary>
		/// Null until SetResult runs, and Startup's return value is read from it.
		/// </summary>
		internal LicenseeResult Result { get; private set; }

		internal SoloStatus LicenseStatus => mSolo.Status;
		internal string LastLicenseError => mSolo.LastError;
		internal bool IsSubscription => mSolo.IsSubscriptionLicense;
		internal bool IsCloudConnected => mSolo.IsCloudConnected;
		internal CCNFLService.DisplayInfo CCNFLDisplay => mSolo.CCNFLDisplay;
		internal string InstallationID => mSolo.InsstallationID;
		internal string NetworkShareFolder => mSolo.NetworkShare;
		internal string DefaultNetworkShareFolder => mSolo.DefaultNetworkShareFolder();

		internal FreeTrialState FreeTrialState => mFreeTrial.State;
		internal int FreeTrialDaysRemaining => mFreeTrial.DaysRemaining;

		/// <summary>
		/// True when a licence (or the free trial) is in force. A beta test needs an activated
		/// licence and shows no welcome dialog.
		/// </summary>
		internal bool Startup(bool betaTest)
		{
			// A stored, already activated licence ends startup here, so neither the welcome dialog
			// nor the trial is touched.
			if (mSolo.LoadLicense())
			{
				SetResult(mSolo.Result);
				return true;
			}

			if (betaTest)
				return false;

			// The stored licence's last error is shown before the welcome dialog opens.
			if (mSolo.NeedToUpgrade)
				MessageBox.Show(mSolo.LastError, ProductName, MessageBoxButton.OK, MessageBoxImage.Stop);

			mFreeTrial.OnStartup();

			var dialog = new WelcomeDialog(this);
			// A false or null dialog result ends startup with false, whatever the dialog did
			// meanwhile.
			if (!(dialog.ShowDialog() ?? false))
				return false;

			// If neither manager holds a result, Result keeps what was set during the dialog (by
			// ConnectToNetwork), or stays null.
			if (mSolo.Status == SoloStatus.HaveResult && mSolo.Result != null)
				SetResult(mSolo.Result);
			else if (mFreeTrial.State == FreeTrialState.Unlocked && mFreeTrial.Result != null)
				SetResult(mFreeTrial.Result);

			return Result != null;
		}

		/// <summary>
		/// A beta test runs under a test licence until its expiry date.
		/// </summary>
		internal void Test(string company, string engineer, string email, DateTime expires)
		{
			// The arguments follow the order that UpdateNetworkEngineerName copies, so the test
			// licence has ID 0, is not offline and runs at the advanced level.
			SetResult(new LicenseeResult(LicenseType.BetaTest, company, engineer, email, 0, expires, false, ProductLevel.Advanced));
		}

		internal void OnExit()
		{
			mSolo.OnExit();
		}

		internal void ShowLicenseInformationDialog()
		{
			var dialog = new LicenseInformationDialog(this);
			dialog.ShowDialog();
		}

		#region welcome dialog actions
		internal void RegisterFreeTrial(string email)
		{
			mFreeTrial.RegisterTrial(email);
		}

		internal void UnlockFreeTrial(string code)
		{
			mFreeTrial.UnlockTrial(code);
		}

		internal void RemoveHackedFreeTrial()
		{
			mFreeTrial.RemoveHackedFreeTrial();
		}

		internal bool ActivateSingleUserLicense(int licenseID, string password)
		{
			return mSolo.ActivateSingleUserLicense(licenseID, password);
		}

		internal bool ActivateNetworkLicense(string shareFolder, int licenseID, string password)
		{
			return mSolo.ActivateNetworkLicense(shareFolder, licenseID, password);
		}

		internal bool ConnectToNetwork(string shareFolder, string engineer)
		{
			bool connected = mSolo.ConnectToNetworkLicense(shareFolder, engineer);
			// Connecting sets the result at once, whereas activation leaves it to Startup's check
			// after the dialog.
			if (connected && mSolo.Result != null)
				SetResult(mSolo.Result);
			return connected;
		}

		internal bool ConnectToCCNFL(int licenseID, string password, string engineer)
		{
			return mSolo.ConnectToCCNFLFromWelcome(licenseID, password, engineer);
		}

		internal void DisconnectNetworkLicense()
		{
			mSolo.DisconnectNetwork();
		}
		#endregion

		#region licence information dialog actions
		internal bool DeactivateLicense()
		{
			return mSolo.DeactivateLicenseAtSoloServer();
		}

		internal void RefreshLicense()
		{
			// The result changes only when the forced refresh succeeds; otherwise the previous
			// result stays in force.
			if (mSolo.ForcedLicenseRefreshFromSoloServer())
				SetResult(mSolo.Result);
		}

		internal bool UpdateNetworkEngineerName(string engineer)
		{
			// Needs a current Result. Only after the registry write succeeds is Result replaced by
			// a copy that differs in the engineer name alone.
			if (!mSolo.WriteNetworkEngineerToRegistry(engineer))
				return false;
			SetResult(new LicenseeResult(Result.License, Result.Company, engineer, Result.Email, Result.LicenseID,
				Result.Expiration, Result.Offline, Result.Level));
			return true;
		}

		internal string CheckOutCCNFLCertificate(decimal hours)
		{
			return mSolo.CheckoutCCNFL(hours);
		}

		internal string CheckInCCNFLCertificate()
		{
			return mSolo.CheckinCCNFL();
		}
		#endregion

		private void SetResult(LicenseeResult result)
		{
			Result = result;
			LicenseeInformation.Set(result);
		}
	}
}
