/*
 * Finds, activates and validates this product's license in three forms: a single-user file in the
 * local user's license folder, a cloud (CCNFL) file in that same folder, and a network file in a
 * share folder remembered in the current user's registry. For each form it tries the Total suite,
 * then the product's other suite, then a product-only license. Each attempt sets the suite, which
 * fixes the file name, creates a SoloLicense into mLicense, and ValidateLicense loads and checks
 * it; network licenses also need a NetworkSemaphore seat and cloud licenses open a CCNFLService
 * session. mLicense, mSoloSuite and mLicenseFileName are overwritten by every attempt, so
 * SetupSuite or SetCCNFLFileName must run before CreateLicense, and OnExit releases what a
 * successful load holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using IXRARIX.UI.Licensing;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Licensing.Network;

namespace IXRARIX.Licensing
{
	internal class SoloManager
	{
		private IXRARIXProduct mIXRARIXProduct;
		/// <summary>
		/// Suite whose license is being tried or was found; None means a product-only license.
		/// </summary>
		private SoloSuiteProduct mSoloSuite;

		private string mProductName;        // e.g. ConcreteBending
		private int mMajorVersion;
		private DateTime mReleaseDate;
		private string mLastError;
		private SoloLicense mLicense;
		/// <summary>
		/// Non-null only while a network seat is held; ValidateLicense uses it as the success flag
		/// for network licenses.
		/// </summary>
		private NetworkSemaphore mSemaphore;
		/// <summary>
		/// Created by ValidateCCNFL; its presence also makes DeactivateLicenseAtSoloServer skip the
		/// server deactivation call.
		/// </summary>
		private CCNFLService mCCNFLService;
		/// <summary>
		/// Kept so CheckonCCNFLSession opens at most one countdown dialog and can close it when the
		/// cloud reconnects.
		/// </summary>
		private NetworkInvalidCountdownDialog countdownDialog;

		/// <summary>
		/// Set by SetupSuite or SetCCNFLFileName and joined to the local or share folder to form
		/// every license path.
		/// </summary>
		private string mLicenseFileName;
		private string mLocalUserLicenseFolder;
		/// <summary>
		/// Null means no share was ever set; "xx" marks a disconnected share, which
		/// ReadNetworkShareFolder and DeleteLicenseFile treat as no share.
		/// </summary>
		private string mNetworkLicenseShareFolder;
		private string mNetworkCustomerName;

		#region constructor, destructor, and accessors
		/// <summary>
		/// Nothing is loaded here; Status stays NoLicense until LoadLicense runs.
		/// SetupLicenseFolder throws when both unit-test flags are set, so those static flags must
		/// be set before construction.
		/// </summary>
		internal SoloManager(IXRARIXProduct ixrarixProduct, int majorVersion, DateTime releaseDate)
		{
			mIXRARIXProduct = ixrarixProduct;
			mSoloSuite = SoloSuiteProduct.None;
			mProductName = SoloProducts.Name(mIXRARIXProduct);
			mMajorVersion = majorVersion;
			mReleaseDate = releaseDate;

			Status = SoloStatus.NoLicense;
			SetupLicenseFolder();
		}
		
		~SoloManager()
		{
        }
		
		/// <summary>
		/// Releases the seat first, which also appends the release to the usage log, then closes
		/// the cloud session; each step does nothing when nothing is held.
		/// </summary>
		internal void OnExit()
		{
            ReleaseNetworkSemaphore();
            CloseCCNFLSession();
		}

		internal string LocalUserLicenseFilePath
		{
			// Depends on the file name chosen by the most recent SetupSuite or SetCCNFLFileName
			// call.
			get { return Path.Combine(mLocalUserLicenseFolder, mLicenseFileName); }
		}
		private string NetworkLicenseFilePath
		{
			get { return Path.Combine(mNetworkLicenseShareFolder, mLicenseFileName); }
		}
		private string SemaphoreFileName
		{
			// For example, a product name "Beam" with product ID 7 gives "Beam7-sema";
			// CleanOldSemaphores appends a three-digit index and ".net" to this base.
			get { return string.Format("{0}{1}-sema", mProductName, SoloProducts.ProductID(mIXRARIXProduct)); }
		}

		/// <summary>
		/// For saving and restoring information regarding the currently installed product.
		/// </summary>
		private string ProductRegistryPath
		{
			// The base path ends in a backslash, so this yields a per-product subkey such as
			// Software\IXRARIX\ConcreteBending.
			get { return IXRARIXRegistryPath + mProductName; }
		}

		/// <summary>
		/// For saving and restoring information persistent to all installed products.
		/// </summary>
		private static string IXRARIXRegistryPath
		{
			get {
                // Under unit tests, registry reads and writes go to a separate TestLicensing
                // branch, leaving the normal keys untouched.
                if (RunningUnitTests) {
                    return @"Software\IXRARIX\TestLicensing\";
                }
                return @"Software\IXRARIX\";
			}
		}
		
		private bool IsDifferentProduct {
			// Reads mLicense.LastError, so a license must have been created; Activate and
			// ConnectToCCNFLFromWelcome use it after a failed activation to decide whether to
			// retry with another suite.
			get { return SoloErrorReporting.IsDifferentProduct(mLicense.LastError); }
		}

		private SoloStatus mStatus;
		internal SoloStatus Status
		{
			get { return mStatus; }
			private set { mStatus = value; }
		}

		private LicenseeResult mResult;
		internal LicenseeResult Result
		{
			get { return mResult; }
			private set { mResult = value; }
		}

		#region static boolean properties
		/// <summary>
		/// Static, so the flag applies to every instance, including their registry paths and
		/// license folders.
		/// </summary>
		private static bool sRunningUnitTests;
		internal static bool RunningUnitTests {
			get { return sRunningUnitTests; }
			set { sRunningUnitTests = value; }
		}

		private static bool sNetworkUnitTests;
		internal static bool NetworkUnitTests {
			get { return sNetworkUnitTests; }
			set { sNetworkUnitTests = value; }
		}
		#endregion

		internal string LastError
		{
			// Precedence is the license's own error, then mLastError, then the static
			// SoloLicense.IXRARIXLastError, with null when all are empty. Reading this property
			// can delete the license file when the license error calls for it.
			get {
				if (mLicense != null && mLicense.LastError.ErrorNumber > 0) {
					if (SoloErrorReporting.ShouldDeleteLicenseFile(mLicense.LastError)) {
						DeleteLicenseFile();
					}
					return SoloErrorReporting.TranslateSoloError(mLicense.LastError);
				}
				if (string.IsNullOrEmpty(mLastError)) {
					return string.IsNullOrEmpty(SoloLicense.IXRARIXLastError) ? null : SoloLicense.IXRARIXLastError;
				}
				return mLastError;
			}
		}

		private bool mNeedToUpgrade;
		internal bool NeedToUpgrade
		{
			get { return mNeedToUpgrade; }
			private set { mNeedToUpgrade = value; }
		}

        internal string NetworkShare {
            // Returns an empty string rather than null when no share is known.
            get { return mNetworkLicenseShareFolder ?? ""; }
        }

        internal string InsstallationID {
            get { return mLicense?.InstallationID ?? ""; }
        }

		internal bool IsSubscriptionLicense
		{
			// Reads mLicense directly, so a license must have been created before this is called.
			get { return mLicense.IsSubscription; }
		}

		internal bool IsCloudConnected {
			// False when no cloud service has been created yet.
			get { return mCCNFLService != null && mCCNFLService.LastPollSuccessful; }
		}

		internal CCNFLService.DisplayInfo CCNFLDisplay
		{
			get { return mCCNFLService?.GetDisplayInfo(); }
		}

		#endregion

		/// <summary>
		/// Loads or validates a license which has already been activated. The Status and Result are modified to
		/// provide the necessary information to the caller.
		/// </summary>
		/// <returns>true if the license is found and valid.</returns>
		internal bool LoadLicense()
		{
			// Clears every result of an earlier search so a failed search cannot leave a stale
			// license, result or message behind.
			mLicense = null;
			Result = null;
			mLastError = null;
			Status = SoloStatus.NoLicense;
			mSoloSuite = SoloSuiteProduct.None;

			return ValidateSuiteOrProductLicense();
		}

		/// <summary>
		/// User can have multiple licenses, suites then product, or just product
		/// </summary>
		bool ValidateSuiteOrProductLicense() {
			// Order sets priority: the Total suite, then the product's other suite, then a
			// product-only license. Distinct drops repeats, e.g. when OtherSuite returns None the
			// list is just Total and None, so no file is tried twice.
			var suites = new List<SoloSuiteProduct> {
							SoloSuiteProduct.Total,
							SoloProducts.OtherSuite(mIXRARIXProduct), 
							SoloSuiteProduct.None
			}.Distinct().ToList();
			// Any stops at the first suite whose file exists and validates, leaving mLicense,
			// mSoloSuite and mLicenseFileName set for that suite.
			if (suites.Any(o => CreateSingleUserLicense(o) && ValidateLicense())) {
				return true;
			}
			// Cloud license files live in the same local folder as single-user files but use the
			// names from SetCCNFLFileName.
			if (suites.Any(o => LoadCCNFLLicenseFromXML(o) && ValidateLicense())) {
				return true;
			}

			// only for network license,or if no local license was found
			if (!ReadNetworkShareFolder()) {
				// No stored share, or the share is marked "xx", so network licenses are not tried.
				return false;
			}
			if (suites.Any(o => CreateNetworkLicense(o) && ValidateLicense())) {
				return true;
			}

			// This pass only checks whether any network license file exists. If one exists but
			// failed validation, the Status and message from that failure stand.
			if (!suites.Any(CreateNetworkLicense)) {
				Status = SoloStatus.NetworkLicenseMissing;
				if (string.IsNullOrEmpty(mLastError)) {
					mLastError = "There is no license in '" + mNetworkLicenseShareFolder + "'. Was it moved or deactivated?";
				}
				// Only the field changes here; the registry keeps the old share until
				// WriteNetworkShareFolder runs.
				mNetworkLicenseShareFolder = "xx"; // so user can reconnect
			}

			return false;
		}

		/// <summary>
		/// fromRefresh is true only from ForcedLicenseRefreshFromSoloServer; it skips the automatic
		/// refresh retry and the cloud session log.
		/// </summary>
		private bool ValidateLicense(bool fromRefresh = false)
		{
			if (mLicense != null) {
				bool valid = LoadAndValidateLicense();
				// An online license that reports expiry gets one server refresh and reload;
				// offline licenses and refresh calls skip this.
				if (!valid && !mLicense.IsOffline && !fromRefresh && SoloErrorReporting.IsExpiredLicense(mLicense.LastError)) {
					// maybe it just needs to be updated (but not cloud)
					valid = mLicense.RefreshLicense() && LoadAndValidateLicense();
				}
				if (!valid) {
					// Falls back to the maintenance rules, which can still accept a license whose
					// maintenance has expired.
					valid = ValidateExpiredMaintenance();
				}
				if (valid) {
					switch (mLicense.LicenseType) {
						case LicenseType.SingleUser:
							SetupLicenseeResult();
							return true;
						case LicenseType.NetworkUser:
							// A network license counts only with a seat: the result is built only
							// when a seat is obtained, and the usage log records either the grant
							// or the denial.
							if (SetupNetworkSemaphore()) {
								SetupLicenseeResult();
							}
							LogNetworkLicenseUsage(false);
							return mSemaphore != null;
						case LicenseType.CCNFL:
							if(!fromRefresh) mCCNFLService.LogSession();
							SetupLicenseeResult();
							return true;
					}
				}
				// delete the license if info is suspect
				if (SoloErrorReporting.ShouldDeleteLicenseFile(mLicense.LastError)) {
					DeleteLicenseFile();
				}
			}
			// Every failure releases any seat and closes any cloud session, so a failed attempt
			// never keeps resources from an earlier one.
			ReleaseNetworkSemaphore();
			CloseCCNFLSession();
			return false;
		}

		private bool LoadAndValidateLicense()
		{
			// Single-user and cloud licenses are read from the local folder, network licenses from
			// the share; cloud validation also opens a session.
			switch (mLicense.LicenseType) {
				case LicenseType.SingleUser:
					return mLicense.LoadFile(LocalUserLicenseFilePath) && mLicense.Validate();

				case LicenseType.NetworkUser:
					return mLicense.LoadFile(NetworkLicenseFilePath) && mLicense.Validate();

				case LicenseType.CCNFL:
					return ValidateCCNFL();

				default:
					return false;
			}
		}

		/// <summary>
		/// Acts only on expiry errors. A subscription is never accepted and sets NeedToUpgrade. A
		/// perpetual license is accepted when this version's release date falls on or before the
		/// maintenance end date; e.g. maintenance ending a month after release is accepted, while
		/// maintenance ending a month before release sets NeedToUpgrade.
		/// </summary>
		private bool ValidateExpiredMaintenance()
		{
			if (SoloErrorReporting.IsExpiredLicense(mLicense.LastError)) {
				if (mLicense.IsSubscription) {
					// Resetting the license error to 0 makes LastError skip it and return the
					// message set below.
					mLicense.LastError = new LicenseError(0);
					NeedToUpgrade = true;
					mLastError = "Your subscription expired " + mLicense.EffectiveEndDate.ToShortDateString() + ". " +
								 "Please renew your subscription to use this product.";
				} else if (mReleaseDate <= mLicense.EffectiveEndDate) {
					// allow use after expired maintenance for single-user and network-user types
					if (mLicense.LicenseType == LicenseType.SingleUser || mLicense.LicenseType == LicenseType.NetworkUser 
						|| mLicense.LicenseType == LicenseType.CCNFL) {
						mLicense.LastError = new LicenseError(0);
						return true;
					}
				} else {
					NeedToUpgrade = true;
					mLicense.LastError = new LicenseError(0);
					mLastError = "Your maintenance expired " + mLicense.EffectiveEndDate.ToShortDateString() + ", " +
								 "before this product-version was released. " +
								 "Please upgrade to use this product.";
				}
			}
			return false;
		}

		private void SetupLicenseeResult()
		{
			// The product level comes from the license's product option ID.
			ProductLevel level = SoloProducts.FindProductLevel(mIXRARIXProduct, mLicense.ProductOption.ProdOptionID);
			LicenseCustomer customer = mLicense.Customer;
			string name = customer.FirstName + " " + customer.LastName;
			// For network and cloud licenses a non-empty engineer name stored in the registry
			// replaces the customer name; for single-user licenses a non-empty licensee name does.
			if (mLicense.LicenseType == LicenseType.NetworkUser || mLicense.LicenseType == LicenseType.CCNFL) {
				string networkCustomerName = ReadNetworkEngineerFromRegistry();
				if (!string.IsNullOrEmpty(networkCustomerName)) {
					name = networkCustomerName;
				}
			} else if (!string.IsNullOrEmpty(mLicense.LicenseeName)) {
				name = mLicense.LicenseeName;
			}
			string email = string.IsNullOrEmpty(mLicense.LicenseeEmail) ? customer.Email : mLicense.LicenseeEmail;
			// A missing company name becomes an empty string.
			string company = customer.CompanyName ?? "";

			Result = new LicenseeResult(mLicense.LicenseType, company, name, email, mLicense.LicenseID, mLicense.EffectiveEndDate, mLicense.IsOffline, level);
			Status = SoloStatus.HaveResult;
		}

		internal bool DeactivateLicenseAtSoloServer()
		{
			// With no license there is nothing to deactivate, so the method reports success.
			if (mLicense != null) {
				// A license whose end date is before today is refused, and the message below
				// explains why.
				if (mLicense.EffectiveEndDate >= DateTime.Today) {
                    // For a cloud license no server deactivation call is made; only the local file
                    // is deleted.
                    if (mCCNFLService != null || mLicense.Deactivate()){
						DeleteLicenseFile();
						Status = SoloStatus.NoLicense;
						Result = null;
						return true;
					}
					return false;
				}
				mLastError =
					"Licenses with expired maintenance should not be deactivated--you cannot reactivate it! " +
					"Please renew maintenance to manage licenses.";
				return false;
			}
			return true;
		}

		internal bool ForcedLicenseRefreshFromSoloServer()
		{
			// Refreshes from the server, then validates with fromRefresh set, so no second refresh
			// is attempted.
			return (mLicense == null) ? false : mLicense.RefreshLicense() && ValidateLicense(true);
		}

		/// <summary>
		/// Wrapper around SoloLicense.Activate where the license is created and Load is called.
		/// </summary>
		/// <returns>true if the license activated and is valid</returns> 
		private bool Activate(int licenseID, string password, LicenseType state)
		{
			// Tries a product-only license first, then the Total suite, then the other suite,
			// moving on only when the error says the credentials belong to a different product.
			// Each try rewrites the file name and replaces mLicense.
			SetupSuite(SoloSuiteProduct.None);
			CreateLicense(state);
			bool activated = mLicense.Activate(licenseID, password);
			if (!activated && IsDifferentProduct) {
				SetupSuite(SoloSuiteProduct.Total);
				CreateLicense(state);
				activated = mLicense.Activate(licenseID, password);
				if (!activated && IsDifferentProduct) {
					// ExpertSteel or EngineRights
					SetupSuite(SoloProducts.OtherSuite(mIXRARIXProduct));
					// OtherSuite can return None, in which case the third try is skipped and the
					// earlier failure is returned.
					if (mSoloSuite != SoloSuiteProduct.None) {
						CreateLicense(state);
						activated = mLicense.Activate(licenseID, password);
					}
				}
			}
			return activated;
		}

		private void SetupSuite(SoloSuiteProduct suite)
		{
			mSoloSuite = suite;
			// For example, product "ConcreteBending" gives "ConcreteBendingLicenseFile.xml" and
			// suite Total gives "TotalSuiteLicenseFile.xml" from the enum's name.
			mLicenseFileName = mSoloSuite == SoloSuiteProduct.None
				? mProductName + "LicenseFile.xml"
				: mSoloSuite + "SuiteLicenseFile.xml";
		}

		/// <summary>
		/// Wrapper around SoloLicense constructor that sets up the license file name and IXRARIX specifc data.
		/// </summary>
		private void CreateLicense(LicenseType type)
		{
			// If the constructor throws, mLicense keeps its earlier value and callers treat a
			// non-empty mLastError as the failure signal.
			try {
				string path = GetLicenseFilePath(type);
				// Suite licenses are created without the major version; product licenses carry it.
				mLicense = (mSoloSuite == SoloSuiteProduct.None)
					? new SoloLicense(mIXRARIXProduct, type, path, mMajorVersion)
					: new SoloLicense(mSoloSuite, type, path);
			} catch (Exception e) {
				mLastError = "Failed to create license: " + e.Message;
			}
		}

		private void SetupLicenseFolder()
		{
			if (RunningUnitTests) {
				// ProgramData\IXRARIX is valid SOLO UserAppDataPath for user apps
				mLocalUserLicenseFolder = @"C:\License-SOLO\Tests.License\LicenseFiles";
				if (NetworkUnitTests) {
					throw new IXRARIXException("Work needed.");
				}
			} else {
				// Normal runs use IXRARIX\License under the user's local application data folder.
				mLocalUserLicenseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"IXRARIX\License");
			}
		}

		/// <summary>
		/// Get full license filename (w.r.t. local ApplicationData or network LICENSE folders).
		/// Note: CCNFL uses the same local path
		/// </summary>
		private string GetLicenseFilePath(LicenseType type)
		{
			// Only NetworkUser uses the share folder; SingleUser and CCNFL both resolve to the
			// local folder.
			var shareFolder = type == LicenseType.NetworkUser ? mNetworkLicenseShareFolder : mLocalUserLicenseFolder;
			var licenseName = mLicenseFileName;
			return Path.Combine(shareFolder, licenseName);
		}

		internal bool ActivateSingleUserLicense(int licenseID, string password)
		{
			// The license type is checked against the credentials before any activation attempt.
			string mismatch = SoloProducts.CheckLicenseTypeMatchesProductOptionId(licenseID, password, LicenseType.SingleUser);
			if (!string.IsNullOrEmpty(mismatch)) {
				mLastError = mismatch;
				return false;
			}
			if (Activate(licenseID, password, LicenseType.SingleUser)) {
				// Reruns the full search so Status and Result describe the license that was just
				// activated.
				return LoadLicense();
			}
			return false;
		}

		private bool CreateSingleUserLicense(SoloSuiteProduct suite)
		{
			SetupSuite(suite);
			if (File.Exists(LocalUserLicenseFilePath)) {
				CreateLicense(LicenseType.SingleUser);
				if (string.IsNullOrEmpty(mLastError)) {
					return true;
				}
				// A file whose license object could not be created is deleted.
				DeleteLicenseFile();
			}
			return false;
		}

		private void DeleteLicenseFile()
		{
			try {
				// The share file is chosen whenever a share is set and not "xx", otherwise the
				// local file; the name comes from the current mLicenseFileName and any delete
				// error is ignored.
				string licenseFile = !String.IsNullOrEmpty(mNetworkLicenseShareFolder) && mNetworkLicenseShareFolder != "xx"
					? NetworkLicenseFilePath
					: LocalUserLicenseFilePath;
				File.Delete(licenseFile);
			} catch {
			}
		}

		internal bool ActivateNetworkLicense(string shareFolder, int licenseID, string password)
		{
			// The share is stored before the type check, so it remains set even when the check
			// fails.
			mNetworkLicenseShareFolder = shareFolder;
			string mismatch = SoloProducts.CheckLicenseTypeMatchesProductOptionId(licenseID, password, LicenseType.NetworkUser);
			if (!string.IsNullOrEmpty(mismatch)) {
				mLastError = mismatch;
				return false;
			}
			if (Activate(licenseID, password, LicenseType.NetworkUser)) {
                // The share is saved to the registry, then the local single-user file for the same
                // suite is deleted, because LoadLicense tries local files first and would
                // otherwise find it before the network license.
                WriteNetworkShareFolder();
                try {
					var localsingleuserlicense = GetLicenseFilePath(LicenseType.SingleUser);
					File.Delete(localsingleuserlicense);
				} catch {
				}
				return LoadLicense();
			}
			return false;
		}

		internal bool ConnectToNetworkLicense(string shareFolder, string engineer)
		{
			// Saves the trimmed share and engineer name to the registry before searching, so later
			// starts use them too.
			mNetworkLicenseShareFolder = shareFolder.Trim();
			WriteNetworkShareFolder();
			WriteNetworkEngineerToRegistry(engineer);
			return LoadLicense();
		}

		internal void DisconnectNetwork()
		{
			// Releases the seat and cloud session, deletes the cloud file, writes "xx" to the
			// registry and ends the process with exit code -1.
			OnExit();
			DisconnectCloud();
			// tell it to re-prompt when restarted
			mNetworkLicenseShareFolder = "xx";
			WriteNetworkShareFolder();
			Environment.Exit(-1);
		}

		internal bool TryNetworkReconnect()
		{
			// Reopens the existing seat; fails when no semaphore was set up.
			return mSemaphore != null && mSemaphore.Open();
		}
		
		internal string DefaultNetworkShareFolder()
		{
			// Reads the common key, which WriteNetworkShareFolder updates with the last working
			// share of any product.
			return ReadNetworkShare(IXRARIXRegistryPath) ?? "";
		}

		private bool CreateNetworkLicense(SoloSuiteProduct suite)
		{
			SetupSuite(suite);
			if (!string.IsNullOrEmpty(mNetworkLicenseShareFolder) && File.Exists(NetworkLicenseFilePath)) {
				CreateLicense(LicenseType.NetworkUser);
				if (string.IsNullOrEmpty(mLastError)) {
					return true;
				}
			}
			return false;
		}

		private bool ReadNetworkShareFolder()
		{
			// Under unit tests the share already held in the field is kept.
			if (!RunningUnitTests) {
				mNetworkLicenseShareFolder = ReadNetworkShare(ProductRegistryPath);
			}
			return mNetworkLicenseShareFolder != null && mNetworkLicenseShareFolder != "xx";
		}

		private static string ReadNetworkShare(string key)
		{
			try {
				RegistryKey k = Registry.CurrentUser.OpenSubKey(key);
				if (k != null) {
					// A value that is not a string throws in the cast; the catch turns that into
					// null.
					string s = (string)(k.GetValue("NetworkLicenseShare"));
					if (!string.IsNullOrEmpty(s)) {
						return s.Trim();
					}
				}
			} catch {
			}
			return null;
		}

		private string ReadNetworkEngineerFromRegistry()
		{
			try {
				RegistryKey k = Registry.CurrentUser.OpenSubKey(IXRARIXRegistryPath);
				if (k != null) {
					string s = (string)(k.GetValue("NetworkCustomerName"));
					if (!string.IsNullOrEmpty(s)) {
						// Cached so usage log lines can name the engineer.
						mNetworkCustomerName = s;
						return s;
					}
				}
			} catch {
			}
			return null;
		}

		internal bool WriteNetworkEngineerToRegistry(string engineer)
		{
			// Set in memory even when the registry write fails.
			mNetworkCustomerName = engineer;
			try {
				RegistryKey k = Registry.CurrentUser.CreateSubKey(IXRARIXRegistryPath);
				if (k != null) {
					k.SetValue("NetworkCustomerName", mNetworkCustomerName);
					return true;
				}
			} catch {
			}
			return false;
		}

		private void WriteNetworkShareFolder()
		{
			try {
				RegistryKey k = Registry.CurrentUser.CreateSubKey(ProductRegistryPath);
				if (k != null) {
					k.SetValue("NetworkLicenseShare", mNetworkLicenseShareFolder);
				}
				// leave the local one pointing to the last working share folder in case the 
				// next product only has CCNFL so that we don't need to ask again the share folder 
				if (mNetworkLicenseShareFolder.Length > 2) {
					k = Registry.CurrentUser.CreateSubKey(IXRARIXRegistryPath);
					if (k != null) {
						k.SetValue("NetworkLicenseShare", mNetworkLicenseShareFolder);
					}
				}
			} catch {
			}
		}

		private void LogNetworkLicenseUsage(bool exit)
		{
			if (string.IsNullOrEmpty(mNetworkLicenseShareFolder)) {
				return;
			}
			try {
				// Appends a tab-separated line: local time, machine name, product name, major
				// version with ".0" appended (5 is written as 5.0) and the usage message. Any
				// write error is ignored.
				StreamWriter sw = File.AppendText(Path.Combine(mNetworkLicenseShareFolder, "LicenseUsageLog.txt"));
				string usage = exit
					? "Released seat on exit"
					: mSemaphore != null
						  ? string.Format("Granted seat {0} of {1} to {2}", mSemaphore.SeatsActive, mSemaphore.SeatsTotal, (mNetworkCustomerName ?? Environment.UserName))
						  : "Access denied, no seats available";
				string record = string.Format("{0}\t{1}\t{2}\t{3}.0\t{4}", DateTime.Now, Environment.MachineName, mProductName, mMajorVersion, usage);
				sw.WriteLine(record);
				sw.Close();
			} catch {
			}
		}

		private bool SetupNetworkSemaphore()
		{
			if (mSemaphore != null) {
				return true;
			}
			string path = Path.GetDirectoryName(NetworkLicenseFilePath);
			// Deletes leftover seat files for indices 0 to LicenseCounter - 1 before opening;
			// files that cannot be deleted are skipped.
			CleanOldSemaphores(path, SemaphoreFileName, mLicense.LicenseCounter);
			mSemaphore = new NetworkSemaphore(path, SemaphoreFileName, mLicense.LicenseCounter, true, 30, true);
			// When the seat is reported invalid, InvalidSemaphoreHandler tries to reopen it.
			mSemaphore.Invalid += InvalidSemaphoreHandler;
			if (mSemaphore.Open()) {
				return true;
			}
			if (mSemaphore.LastError.ErrorNumber > 0) {
				if (SoloErrorReporting.IsNetworkLicenseFull(mSemaphore.LastError)) {
					Status = SoloStatus.OutOfNetworkSeats;
					mLastError = "Sorry, no seats are available for this license. Please try again later.";
				} else {
					mLastError = string.Format("{0} ({1}).", mSemaphore.LastError.ErrorString, mSemaphore.LastError.ErrorNumber);
				}
			}
			// Cleared so ValidateLicense reports failure and a later call builds a fresh
			// semaphore.
			mSemaphore = null;
			return false;
		}

		private void CleanOldSemaphores(string share, string name, int max)
		{
			for (int i = 0; i < max; i++) {
				// For example, name "Beam7-sema" with max 3 gives Beam7-sema000.net,
				// Beam7-sema001.net and Beam7-sema002.net.
				string x = string.Format(@"{0}{1:D3}.net", name, i);
				string xfile = Path.Combine(share, x);
				try {
					File.Delete(xfile);
				} catch {
				}
			}
		}

		private void InvalidSemaphoreHandler(object sender, EventArgs e)
		{
			// Reopening succeeded; otherwise the countdown dialog is shown, created with false
			// where the cloud path passes true.
			if (mSemaphore != null && mSemaphore.Open()) {
				return;
			}
			var licDlg = new NetworkInvalidCountdownDialog(this, false);
			licDlg.Show();
		}

        private void ReleaseNetworkSemaphore()
        {
            if (mSemaphore == null) {
                return;
            }
            // The release is logged while the seat is still held, then the seat is closed and
            // cleared.
            LogNetworkLicenseUsage(true);
            mSemaphore.Close();
            mSemaphore = null;
        }

        /// <summary>
        /// Passed to CCNFLService as a callback: the session's product ID must equal this product's
        /// ID, or the suite's ID for Building, Quick and Total. A missing service or ID, or any
        /// other suite, gives false.
        /// </summary>
        private bool ProductIsApprovedForLicense()
        {
            int? id;
			switch (mSoloSuite) {
				case SoloSuiteProduct.None:
					id = mCCNFLService?.GetProductId();
					return id == SoloProducts.ProductID(mIXRARIXProduct) && id != null;

				case SoloSuiteProduct.Building:
				case SoloSuiteProduct.Quick:
				case SoloSuiteProduct.Total:
                    id = mCCNFLService?.GetProductId();
					return id == SoloProducts.SuiteID(mSoloSuite) && id != null;
            }
            return false;
        }

        internal bool ConnectToCCNFLFromWelcome(int licenseID, string password, string engineer)
        {
            string mismatch = SoloProducts.CheckLicenseTypeMatchesProductOptionId(licenseID, password, LicenseType.CCNFL);
            if (!string.IsNullOrEmpty(mismatch)) {
                mLastError = mismatch;
                return false;
            }
            // The engineer name must be stored before anything else; a failed registry write ends
            // the attempt.
            if (!WriteNetworkEngineerToRegistry(engineer)) {
                return false;
            }
			// An existing license found by the normal search makes activation unnecessary.
			if(LoadLicense()) {
				return true; // already have a suite or product CCNFL
			}
			SetCCNFLFileName(SoloSuiteProduct.None);
            CreateLicense(LicenseType.CCNFL);
            // After activation, LoadLicense reruns the search, which finds the new cloud file in
            // the local folder.
            if (mLicense.Activate(licenseID, password)) {
                return LoadLicense();
            }
            if (!IsDifferentProduct){
                return false;
            }
            SetCCNFLFileName(SoloSuiteProduct.Total);
            CreateLicense(LicenseType.CCNFL);
            if (mLicense.Activate(licenseID, password)) {
                return LoadLicense();
            }
            if (!IsDifferentProduct){
                return false;
            }
            // The other suite is tried only when one exists for this product.
            SetCCNFLFileName(SoloProducts.OtherSuite(mIXRARIXProduct));
            if (mSoloSuite == SoloSuiteProduct.None) {
                return false;
            }
            CreateLicense(LicenseType.CCNFL);
            if (mLicense.Activate(licenseID, password)) {
                return LoadLicense();
            }
            if (!IsDifferentProduct) {
				return false;
			}
            // Reached only when all three attempts report a different product.
            MessageBoxLink.ShowInfo.Invoke(
                "Failed to activate the license. Try downloading the license file from your customer portal, " + 
                "save to your user folder, and restart the program", "IXRARIX");

            return false;
        }

		private void SetCCNFLFileName(SoloSuiteProduct suite)
        {
            mSoloSuite = suite;
            // For example, "ConcreteBendingCloudLicenseFile.xml" or
            // "TotalSuiteCloudLicenseFile.xml".
            string name = (mSoloSuite == SoloSuiteProduct.None) ? mProductName : mSoloSuite + "Suite";
            mLicenseFileName = name + "CloudLicenseFile.xml";
        }

        private bool LoadCCNFLLicenseFromXML(SoloSuiteProduct suite)
        {
			SetCCNFLFileName(suite);
            if (File.Exists(LocalUserLicenseFilePath)) {
                CreateLicense(LicenseType.CCNFL);
                return string.IsNullOrEmpty(mLastError);
            }
            return false;
        }

        private bool ValidateCCNFL()
        {
            // Needs the local cloud file, loads it, then opens a session through a new
            // CCNFLService that receives this class's session and product-approval callbacks.
            if (!File.Exists(LocalUserLicenseFilePath)) {
                mLastError = "Unable to locate the Cloud License Information.";
                Status = SoloStatus.NoLicense;
                return false;
            }
            if (!mLicense.LoadFile(LocalUserLicenseFilePath)) {
                mLastError = "Unable to load the Cloud License.";
                Status = SoloStatus.NoLicense;
                return false;
            }
            mCCNFLService = new CCNFLService(CheckonCCNFLSession, ProductIsApprovedForLicense, 
					mLicense, mLocalUserLicenseFolder, mIXRARIXProduct, mSoloSuite);
            mCCNFLService.LoadOrOpenSession(true);
            if (!mCCNFLService.HasOpenError) {
                if (mLicense.Validate()) {
                    var disp = mCCNFLService.GetDisplayInfo();
                    // A checked-out session is reported to the user but still counts as valid.
                    if (disp.IsCheckedOut) {
                        MessageBoxLink.ShowInfo.Invoke(disp.CheckOutStatus, "Licensing Service: Cloud Session");
                    }
                    return true;
                }
                // An expired subscription clears the session and reports the license missing.
                // Perpetual maintenance still covering the release date returns false without
                // clearing the session, so ValidateExpiredMaintenance can accept it.
                if (SoloErrorReporting.IsExpiredLicense(mLicense.LastError)) {
                    if (mLicense.IsSubscription) { 
                        Status = SoloStatus.NetworkLicenseMissing;
                        mCCNFLService.ClearSession();
                        return false;
                    }
                    if (mReleaseDate <= mLicense.EffectiveEndDate) {
						return false;
					}                    
                }
                Status = SoloStatus.NetworkLicenseMissing;
                mCCNFLService.ClearSession();
                return false;
            }
            // Opening failed: the service's message becomes mLastError, and a service error
            // replaces the license error, with seat-full errors giving OutOfNetworkSeats and
            // others HaveResult.
            mLastError = mCCNFLService.OpenError;
			if(mCCNFLService.LastError != null) {
				mLicense.LastError = mCCNFLService.LastError;
				Status = SoloErrorReporting.OutOfNetworkSeats(mCCNFLService.LastError)
						 ? SoloStatus.OutOfNetworkSeats
						 : SoloStatus.HaveResult;
			}
			mCCNFLService.ClearSession();
			return false;
        }
        internal string CheckoutCCNFL(decimal duration)
        {
            // Requires a cloud service, which exists only after a cloud license was validated.
            return mCCNFLService.CheckOutCertificate(duration);
        }

        internal string CheckinCCNFL()
        {
            return mCCNFLService.CheckInCertificate();
        }

        private void CloseCCNFLSession()
        {
            mCCNFLService?.Window_Closing();
        }

        private void CheckonCCNFLSession(bool forceClose)
        {
			// A forced close shuts the session and ends the process with exit code -1.
			if(forceClose) {
				CloseCCNFLSession();
				Environment.Exit(-1);
			}
			// Reconnecting closes and drops the countdown dialog; losing the connection opens one
			// only when none is already running.
			if (IsCloudConnected){
                if (countdownDialog?.IsVisible ?? false) {
                    countdownDialog.Close();
                }
                countdownDialog = null;
            }
            else if (!IsCloudConnected && countdownDialog == null){ // don't create a new one if it is already going
                countdownDialog = new NetworkInvalidCountdownDialog(this, true);
                countdownDialog.Show();
            }
        }

		private void DisconnectCloud()
		{
			try {
				// The suite is worked out from the license credentials to name the cloud file to
				// delete; any exception is ignored, including when no license is loaded.
				var suite = SoloProducts.SoloSuiteProductFromLicenseId(mLicense.LicenseID, mLicense.ActivationPassword);
				SetCCNFLFileName(suite);
				DeleteLicenseFile();
			}
			catch { }
		}
	}
}
