/*
 * Runs a free trial. Startup honours a static kill switch and a version or stop-date check, then
 * reads an encrypted per-user trial file. When the file's stored unlock code verifies, it asks the
 * server to continue, which sets State to Unlocked when the reply checks out. RegisterTrial opens
 * a web page in the browser and writes a file that has no valid code yet. The user then enters the
 * code through UnlockTrial, which rewrites the file and continues. Email, machine, expiration and
 * unlock code are shared fields that feed every hash.
 */
using System;
using System.IO;
using System.Windows;
using System.Net;
using System.Security.Principal;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using System.Globalization;

namespace IXRARIX.Licensing
{
	class FreeTrialManager
	{
        internal FreeTrialManager(IXRARIXProduct product, int majorVersion, DateTime releaseDate)
        {
            mProduct = product;
            mProductID = SoloProducts.ProductID(product);
            mMajorVersion = majorVersion;
            State = FreeTrialState.Disabled;
            // Builds stop working 24 months after their release date when the version server
            // cannot answer.
            mStopDate = releaseDate.AddMonths(24);
            mMachine = SetupMachineName();
            mUnlockCode = "Garbage";
        }

        public static void DisableTrials()
        {
            // The flag is static, so it disables trials for every instance. Nothing shown clears
            // it.
            mDisabled = true;
        }

        internal void OnStartup()
		{
            // Every exception is swallowed, so a network failure leaves State wherever it had
            // reached, and no error text is kept.
            try
            {
                State = FreeTrialState.NotStarted;

                if (mDisabled)
                    State = FreeTrialState.Disabled;
                else if (!IsCurrentVersion())
                    State = FreeTrialState.Disabled;
                else if (LoadFreeTrialFile())
                {
                    // LoadFreeTrialFile already returns false while the initial code is stored, so
                    // a trial registered but not yet unlocked stays Registered.
                    if (VerifyUnlockCode(mUnlockCode))
                    {
                        ContinueFreeTrial();
                    }
                }
            }
			catch
			{
			}
		}

        internal void RegisterTrial(string email)
        {
            try
			{
                // A null email throws here and is silently swallowed.
                mEmail = email.ToLower();

				// RegisterFreeTrial always reports success. The file is therefore written with
				// whatever mExpirationDate holds, which is default(DateTime) on a fresh instance,
				// and with the initial unlock code.
				if (RegisterFreeTrial())
				{
                    State = FreeTrialState.Registered;
					CreateFreeTrialFile();
				};
			}
			catch
			{
			}
        }

        internal void UnlockTrial(string unlockCode)
        {
            // The code depends on mEmail, so RegisterTrial or a loaded file must have set it.
            // Unlike the other entry points this call has no try block, so write or network errors
            // reach the caller.
            if (VerifyUnlockCode(unlockCode))
            {
                mUnlockCode = unlockCode;
                CreateFreeTrialFile();
                ContinueFreeTrial();
            }
        }

        internal void RemoveHackedFreeTrial()
		{
			try
			{
				File.Delete(FreeTrialFile);
			}
			catch
			{
			}
		}
        #region Properties and Statics
        internal FreeTrialState State { get; private set; }
        internal LicenseeResult Result { get; private set; }
        internal int DaysRemaining { get; private set; }

        internal String CustomerEmail { get { return mEmail; }}

        internal static bool RunningUnitTests { get; set; }

        private string SetupMachineName()
        {
            string machine = Environment.MachineName;
            if (string.IsNullOrWhiteSpace(machine))
                machine = Environment.UserName;

            if (String.IsNullOrEmpty(machine))
                machine = "HACKED2DAY";

            // Unlike the education manager, the name is not truncated.
            return machine;
        }
        #endregion

        #region FREE TRIAL Methods

        private string FreeTrialPath
		{
			get
			{
                string path;

				// Unit tests use a fixed folder in place of the per-user one.
				if (RunningUnitTests)
                    path = @"C:\License-SOLO\Tests.License\LicenseFiles";
				else
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX\\License");

				return path;
			}
		}

		private string FreeTrialFile
		{
			get
			{
                string fileName = SoloProducts.Name(mProduct) + "FreeTrial.ok";
                return Path.Combine(FreeTrialPath, fileName);
            }
		}

		private void CreateFreeTrialFile()
		{
            // The layout is prefix, email, expiration, machine, unlock code, suffix, and
            // LoadFreeTrialFile reads indexes 1 to 4.
            string plain = $"TRIAL_FILE_PREFIX_PLACEHOLDER+{mEmail}+{mExpirationDate:yyyyMMdd}+{mMachine}+{mUnlockCode}+TRIAL_FILE_SUFFIX_PLACEHOLDER";
            var simple = new SimpleEncrypt("TRIAL_FILE_KEY_PLACEHOLDER");
			string encoded = simple.Encode(plain);
			Directory.CreateDirectory(FreeTrialPath);
			File.WriteAllText(FreeTrialFile, encoded);
		}

		private bool LoadFreeTrialFile()
		{
			if (File.Exists(FreeTrialFile))
			{
				string encoded = File.ReadAllText(FreeTrialFile);
				var simple = new SimpleEncrypt("TRIAL_FILE_KEY_PLACEHOLDER");
				var plain = simple.Decode(encoded);
				// There is no field-count check: a file with fewer than five fields throws
				// IndexOutOfRangeException, which OnStartup swallows.
				var fields = plain.Split('+');
				string email = fields[1];
				var expDate = DateTime.ParseExact(fields[2], "yyyyMMdd", CultureInfo.InvariantCulture);
				var savedMachine = fields[3];

				// A file from another machine is deleted.
				if (savedMachine == mMachine)
				{
					mEmail = email;
					State = FreeTrialState.Registered;
                    mExpirationDate = expDate;
					mUnlockCode = fields[4];
					return (mUnlockCode != "Garbage");
				}
				else
				{
					RemoveHackedFreeTrial();
				}
			}
			return false;
		}


        private string CreateUnlockToken()
        {
            string hash = IESMD5.Hash(mProductID.ToString() + "TRIAL_REGISTER_SALT_PLACEHOLDER" + mEmail + mMachine);
            return hash;
        }

        private string CreateUnlockResponseCode()
        {
            // The trial code is 9 characters from index 4 of the hash, shorter than the education
            // code.
            string hash = IESMD5.Hash(mProductID.ToString() + mEmail + "TRIAL_UNLOCK_SALT_PLACEHOLDER" + mMachine).Substring(4, 9);
            return hash;
        }

        private bool VerifyUnlockCode(string userEnteredCode)
        {
            string code = CreateUnlockResponseCode();
            return (userEnteredCode == code);
        }

        private string CreateContinueToken()
        {
            string hash = IESMD5.Hash(mEmail + mMachine + "TRIAL_CONTINUE_SALT_PLACEHOLDER" + mProductID.ToString());
            return hash;
        }

        private string CreateContinueResponseToken()
		{
            string hash = IESMD5.Hash("TRIAL_RESPONSE_SALT_PLACEHOLDER" + mExpirationDate.ToString("yyyyMMdd") + mEmail + mMachine);
            return hash;
        }

        private bool RegisterFreeTrial()
		{
            string token = CreateUnlockToken();
            string encodedEmail = Uri.EscapeDataString(mEmail ?? "");
            string url = $"{mFreeTrialRegPath}?soloProductId={mProductID}&email={encodedEmail}&machine={Uri.EscapeDataString(mMachine)}&token={token}";
            // The page opens in the browser and no reply is read, so the code must come back
            // through UnlockTrial.
            Internet.SafeWebSiteVisit(url);
            bool ok = true;
            return ok;
        }

        private void ContinueFreeTrial()
		{
			using (var wc = new WebClient())
			{
                // Expired is set first, so any failure or rejected reply below leaves the trial
                // Expired.
                State = FreeTrialState.Expired;
                string token = CreateContinueToken();
                string url = $"{mFreeTrialVerPath}?soloProductId={mProductID}&email={mEmail}&machine={mMachine}&token={token}";
				string resultText = wc.DownloadString(url);
				var fields = resultText.Split('-');

                mExpirationDate = DateTime.ParseExact(fields[1], "yyyyMMdd", CultureInfo.InvariantCulture);
                // Unlike the education check, zero passes here, so the trial still works on its
                // last day.
                DaysRemaining = mExpirationDate.Subtract(SecureDate.Today.Date).Days;

				string responseToken = CreateContinueResponseToken();

				if (fields[0] == responseToken && DaysRemaining >= 0)
				{
                    State = FreeTrialState.Unlocked;

                    // The email fills both the name and the email slots.
                    Result = new LicenseeResult(LicenseType.FreeTrial, "Courtesy of IXRARIX, Inc.", mEmail, mEmail, 
                        0, mExpirationDate, false, ProductLevel.Advanced);
				}
			}
        }

        /// <summary>
        /// A readable version decides the result by itself: a newer server version fails, and the
        /// same or an older one passes without the stop-date check. Only an unreadable reply or an
        /// exception falls back to mStopDate.
        /// </summary>
        private bool IsCurrentVersion()
        {
            try
            {
                using (var wc = new WebClient())
                {
                    string url = $"{mFreeTrialVersionApp}?soloProductId={mProductID}";
                    string versionText = wc.DownloadString(url);
                    if (int.TryParse(versionText, out int version))
                    {
                        // escape if less than lastest release
                        if (mMajorVersion < version)
                            return false;

                        return true;
                    }
                }
            }
            catch
            {
            }

            // go with internal exit date
            return (SecureDate.Today <= mStopDate);
        }
        #endregion

        int mProductID;
        int mMajorVersion;
        IXRARIXProduct mProduct;

        const string mFreeTrialRegPath = "https://www.license-portal.example/freetrial/lookup";
        const string mFreeTrialVerPath = "https://www.license-portal.example/freetrial/continue";
        const string mFreeTrialVersionApp = "https://www.license-portal.example/freetrial/version";

        static bool mDisabled;
        string mMachine;
        string mEmail;
        DateTime mStopDate;
        DateTime mExpirationDate;
        string mUnlockCode;
    }
}
