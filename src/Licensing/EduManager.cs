/*
 * Runs an educational license lifecycle. On startup it downloads a school list and checks the
 * server's minimum major version and a local stop date. It then reads an encrypted license file
 * from the per-user folder and, when the stored unlock code matches one derived from name, machine
 * and email, asks the server to continue, giving Unlocked or Expired. Register sends the user's
 * details to the server and writes the file with a 90-day expiration, and Unlock checks a code and
 * rewrites the file. The hash methods all read the shared Email and mMachine fields, so these must
 * be set before any token is built.
 */
using System;
using System.IO;
using System.Windows;
using System.Net;
using System.Security.Principal;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using System.Globalization;
using System.Collections.Generic;
using IXRARIX.UI.Licensing;
using System.Linq;

namespace IXRARIX.Licensing
{
	class EduManager
	{
        /// <summary>
        /// State stays Disabled until OnStartup runs. The expiration date becomes mStopDate, which
        /// IsCurrentVersion compares with today. The initial unlock code can never equal the 11 hex
        /// characters from CreateUnlockResponseCode, so VerifyUnlockCode fails until a file or
        /// Unlock supplies a real code.
        /// </summary>
        internal EduManager(IXRARIXProduct product, int majorVersion, DateTime expirationDate)
        {
            mProduct = product;
            mProductID = (int)product;
            mMajorVersion = majorVersion;
            State = EduState.Disabled;
            mStopDate = expirationDate;
            mMachine = SetupMachineName();
            mUnlockCode = "Garbage";
        }

        public string LastError { get; private set; }

        /// <summary>
        /// The order matters: school list first, then version check, then the local file, then the
        /// online continue call. Any exception only sets LastError, so State keeps whatever value
        /// it had reached, for example Registered if ContinueEdu fails to connect.
        /// </summary>
        internal void OnStartup()
		{
            LastError = "";

            try
			{
                // A failed download leaves this empty list in place, not null, so the Any() check
                // below reads an unreachable server as no schools.
                SchoolList = new List<string>();
                State = EduState.NotStarted;
				FetchSchools();

				if (!SchoolList.Any())
				{
					State = EduState.Disabled;
					LastError = "Unable to connect to the www.license-portal.example server for licensing.";
					return;
				}

				if (!IsCurrentVersion())
				{
					State = EduState.Disabled;
					return;
				}

				// LoadEduFile returns true for any file with at least seven fields, even one saved
				// on another machine. In that case mUnlockCode keeps its initial value,
				// verification fails and State stays Registered.
				if (LoadEduFile())
				{
					State = EduState.Registered;
					if (VerifyUnlockCode(mUnlockCode))
					{
                        State = (ContinueEdu() ? EduState.Unlocked : EduState.Expired);
                    }
				}
				else if (!SchoolList.Any())
				{
					LastError = "Could not access school list from www.license-portal.example";
					State = EduState.Disabled;
				}
			}
			catch (Exception e)
			{
				LastError = "Exception on startup: " + e.Message;
			}
		}

        /// <summary>
        /// Returns true only when the server accepts the registration. On a server refusal the
        /// local file is deleted, and on an exception State drops to NotStarted.
        /// </summary>
        internal bool Register(string school, string fullName, string email)
        {
            LastError = "";

			try
			{
                School = school;
                FullName = fullName;
                // The email is lowercased before any hash uses it. A null email throws here and is
                // reported through the catch block.
                Email = email.ToLower();

				if (RegisterEdu())
				{
					// The trial runs 90 days from SecureDate.Today. For a faculty reply, Unlock
					// inside RegisterEdu has already written the file with the old date, and
					// CreateEduFile below rewrites it with this one.
					ExpirationDate = SecureDate.Today.AddDays(90);
					CreateEduFile();
					return true;
				}
				else
				{
                    RemoveEdu();
				}
			}
			catch (Exception ex)
			{
                CrashHandler.SilentCrashReport("Edu Register " + email, ex);
                State = EduState.NotStarted;
                var message = (ex.InnerException == null) ? ex.Message : ex.InnerException.Message;
                LastError = "Registration failed: " + message;
            }

			return false;
        }

        /// <summary>
        /// A wrong code changes nothing and leaves LastError empty. Only a matching code is stored
        /// and saved.
        /// </summary>
        internal void Unlock(string unlockCode)
		{
            LastError = "";

			try
			{
                if (VerifyUnlockCode(unlockCode))
				{
					mUnlockCode = unlockCode;
					State = EduState.Unlocked;
					CreateEduFile();
				}
			}
			catch (Exception ex)
			{
                CrashHandler.SilentCrashReport("Edu Unlock", ex);
                State = EduState.NotStarted;
                var message = (ex.InnerException == null) ? ex.Message : ex.InnerException.Message;
                LastError = "Unlock failed: " + message;
            }
        }
	
		internal void RemoveEdu()
		{
			try
			{
				// Errors are ignored, and deleting a file that does not exist does not throw.
				File.Delete(EduFilePath);
			}
			catch
			{
			}
		}

        internal bool ShowLicenseInformationDialog()
        {
            var dlg = new EduLicenseInformationDialog(ExpirationDate);
            // A dialog closed without a result counts as false.
            return dlg.ShowDialog().GetValueOrDefault();
        }

		#region Properties and Statics
		internal List<string> SchoolList { get; private set; }

		internal EduState State { get; private set; }
        internal LicenseeResult Result { get; private set; }
		internal int DaysRemaining { get; private set; }

		internal static bool RunningUnitTests { get; set; }

		internal string FullName { get; private set; }
		internal string School { get; private set; }
		internal string Email { get; private set; }
		internal DateTime ExpirationDate { get; private set; }

		/// <summary>
		/// The value feeds every token and is written into the license file, so if it changes,
		/// saved files and issued codes stop matching. It falls back to the user name and then to a
		/// fixed literal, and is cut to 15 characters.
		/// </summary>
		private string SetupMachineName()
		{
			string machine = Environment.MachineName;
			if (string.IsNullOrWhiteSpace(machine))
				machine = Environment.UserName;

			if (String.IsNullOrEmpty(machine))
				machine = "HACKED2DAY";

			return machine.Truncate(15);
		}
        /// <summary>
        /// True after the server answers with the faculty reply, or after a loaded file carries the
        /// faculty marker as its machine.
        /// </summary>
        internal bool IsFaculty { get { return (mMachine == "FACULTYMACHINE"); }}

        /// <summary>
        /// Writing the shared all-users copy needs this role.
        /// </summary>
        public static bool IsAdministrator 
		{
			get
			{
				var identity = WindowsIdentity.GetCurrent();
				var principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
		#endregion

		#region Edu File

		private string EduPath
		{
			get
			{
				// Per-user local application data folder.
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX\\License");

				return path;
			}
		}

		private string LicenseFile
		{
            get { return SoloProducts.Name(mProduct) + "Edu.ok"; }
		}

		private string EduFilePath
		{
			get
			{
				return Path.Combine(EduPath, LicenseFile);
			}
		}

		private string AllUserPath
		{
			get
			{
				// Machine-wide common application data folder, shared by every account on the
				// computer.
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXRARIX\\License");

				return path;
			}
		}

		private string AllUserEduFile
		{
			get
			{
				return Path.Combine(AllUserPath, LicenseFile);
			}
		}



		private void CreateEduFile()
		{
            // The fields are joined with '+' in a fixed order: prefix, email, expiration date,
            // machine, unlock code, name, school, suffix. LoadEduFile reads them back by position,
            // indexes 1 to 6.
            string plain = $"EDU_FILE_PREFIX_PLACEHOLDER+{Email}+{ExpirationDate:yyyyMMdd}+{mMachine}+{mUnlockCode}+{FullName}+{School}+EDU_FILE_SUFFIX_PLACEHOLDER";
			var simple = new SimpleEncrypt("EDU_FILE_KEY_PLACEHOLDER");
			string encoded = simple.Encode(plain);
			Directory.CreateDirectory(EduPath);
			File.WriteAllText(EduFilePath, encoded);

			// A faculty install run with admin rights also drops a shared copy, which
			// CheckForLabSetup later gives to each user.
			if (IsFaculty && IsAdministrator)
			{
				Directory.CreateDirectory(AllUserPath);
				File.WriteAllText(AllUserEduFile, encoded);
			}
		}

		private bool LoadEduFile()
		{
			// Seeds the per-user file from the shared copy first, so lab machines pick up a
			// faculty license.
			CheckForLabSetup();

			if (File.Exists(EduFilePath))
			{
				string encoded = File.ReadAllText(EduFilePath);
				var simple = new SimpleEncrypt("EDU_FILE_KEY_PLACEHOLDER");
				string[] fields = simple.Decode(encoded).Split('+');
				// A file that decodes to fewer than seven fields is deleted. A bad date in field 2
				// throws a FormatException, which OnStartup catches.
				if (fields.Count() >= 7)
				{
					Email = fields[1];
                    FullName = fields[5];
                    School = fields[6];

                    DateTime expDate = DateTime.ParseExact(fields[2], "yyyyMMdd", CultureInfo.InvariantCulture);
					string savedMachine = fields[3];
					bool isFaculty = (savedMachine == "FACULTYMACHINE");

					// Expiration and unlock code are taken only from a file for this machine or a
					// faculty file. Name, email and school are taken regardless.
					if (savedMachine == mMachine || isFaculty)
					{
                        ExpirationDate = expDate;
                        mUnlockCode = fields[4];

						if (isFaculty)
						{
							// Later hashes must use the marker, because the faculty unlock code
							// was computed with it.
							mMachine = "FACULTYMACHINE";
						}
					}
					return true;
				}
				else
				{
					RemoveEdu();
				}
			}
			return false;
		}

		private void CheckForLabSetup()
		{
			try
			{
				// The shared copy is used only when no per-user file exists yet, so it never
				// overwrites a personal license.
				if (!File.Exists(EduFilePath) &&
					File.Exists(AllUserEduFile))
				{
					Directory.CreateDirectory(EduPath);
					File.Copy(AllUserEduFile, EduFilePath);
				}
			}
			catch
			{
			}
		}
		#endregion

		#region Edu methods
		private void FetchSchools()
		{
			try
			{
                using (var wc = new WebClient())
                {
					wc.Encoding = System.Text.Encoding.UTF8;
                    string url = string.Format("https://www.license-portal.example/edu/schools");
                    string text = wc.DownloadString(url);
                    // Splitting on both CR and LF and dropping empty entries means CRLF line
                    // endings produce no blank schools.
                    SchoolList = text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
			}
			catch
			{
			}
		}

        private string CreateRegisterToken()
        {
            string hash = IESMD5.Hash(Email + mProductID.ToString() + FullName + "EDU_REGISTER_SALT_PLACEHOLDER" + mMachine);
            return hash;
        }

        private string CreateUnlockResponseCode()
        {
            // The unlock code is 11 characters starting at index 4 of the 32-character hash, so it
            // is lowercase hex.
            string hash = IESMD5.Hash(FullName + "EDU_UNLOCK_SALT_PLACEHOLDER" + mMachine + Email).Substring(4, 11);
            return hash;
        }

        private bool VerifyUnlockCode(string userEnteredCode)
        {
            string code = CreateUnlockResponseCode();
            // The comparison is exact and case-sensitive, so an uppercase entry of a valid code
            // fails.
            return (userEnteredCode == code);
        }

        private string CreateContinueToken()
		{
            string hash = IESMD5.Hash(Email + "EDU_CONTINUE_SALT_PLACEHOLDER" + mProductID.ToString() + mMachine);
            return hash;
        }

        private string CreateContinueResponseToken()
		{
            // The token covers the expiration date, so a reply whose date was changed no longer
            // matches its token.
            string hash = IESMD5.Hash(mMachine + "EDU_RESPONSE_SALT_PLACEHOLDER" + ExpirationDate.ToString("yyyyMMdd") + Email);
            return hash;
        }

		private bool RegisterEdu()
		{
			using (var wc = new WebClient())
			{
                string token = CreateRegisterToken();
				// School is not null-checked. A null school throws here, and Register catches it.
				string encodedSchool = Uri.EscapeDataString(School);
				string encodedName = Uri.EscapeDataString(FullName ?? "");
				string encodedEmail = Uri.EscapeDataString(Email ?? "");
				var url = $"{mEduPath}{mRegStudent}?productId={mProductID}&school={encodedSchool}&name={encodedName}&email={encodedEmail}&machine={mMachine}&token={token}";
				// The raw server reply is kept in LastError and is cleared only on success, so any
				// other reply becomes the message shown and the method returns false.
				LastError = wc.DownloadString(url);

				if (LastError == "OK")
				{
					State = EduState.Registered;
					LastError = "";

					return true;
				}
				else if (LastError == "OK-Faculty")
				{
					State = EduState.Unlocked;
					// The machine switches to the faculty marker before the code is computed, so
					// Unlock accepts it and the saved file records the marker.
					mMachine = "FACULTYMACHINE";

					string code = CreateUnlockResponseCode();
					Unlock(code);
					return true;
				}
			}

			return false;
		}

        private bool ContinueEdu()
		{
			using (var wc = new WebClient())
			{
                string token = CreateContinueToken();
				var url = $"{mEduPath}{mContinueApp}?productID={mProductID}&email={Email}&build={Product.Information.BuildNumber}&machine={mMachine}&token={token}";

				string resultText = wc.DownloadString(url);
				// The reply is expected as "token-yyyyMMdd". Anything that does not split into
				// exactly two parts is shown verbatim as the error.
				var fields = resultText.Split('-');

				if (fields.Count() == 2)
				{
                    ExpirationDate = DateTime.ParseExact(fields[1], "yyyyMMdd", CultureInfo.InvariantCulture);
                    // Whole days from today to expiration. Expiring five days ahead gives 5 and
                    // succeeds, while expiring today gives 0 and fails the > 0 test.
                    DaysRemaining = ExpirationDate.Subtract(SecureDate.Today).Days;

					string responseToken = CreateContinueResponseToken();

					if (fields[0] == responseToken)
					{
						if (DaysRemaining > 0)
						{
                            Result = new LicenseeResult(LicenseType.Educational, School, FullName, Email, 0, ExpirationDate, false, ProductLevel.Advanced);
                            return true;
                        }
						else
                            LastError = $"Your license expired {ExpirationDate.ToShortDateString()}. Please email '{mCustSupport}' to confirm student status.";
					}
					else
					{
						LastError = "Licensing issue. Please restart to reset this system.";
                        // A token mismatch deletes the local file, so the next start finds no
                        // registration.
                        RemoveEdu();
                    }
				}
				else
				{
					LastError = resultText;
				}
			}

            return false;
        }

        /// <summary>
        /// If the server's version is higher than this build's, for example server "4" against
        /// major 3, the check fails at once. A parse failure or an exception only sets a message,
        /// and the stop-date check below still decides the result and can overwrite that message.
        /// </summary>
        private bool IsCurrentVersion()
        {
            try
            {
                using (var wc = new WebClient())
                {
					string url = $"{mEduPath}{mVerCheckApp}?soloProductId={mProductID}";
					string versionText = wc.DownloadString(url);
                    if (int.TryParse(versionText, out int version))
                    {
                        if (mMajorVersion < version)
						{
                            LastError = $"Version '{mMajorVersion}' is obsolete, please visit edu.vendor-site.example";
                            return false;
						}
					}
                    else
                    {
                        LastError = $"Error parsing version number, please get latest update: edu.vendor-site.example";
                    }
                }
            }
			catch
			{
                LastError = $"Exception getting current version, please get the latest from edu.vendor-site.example";
			}

            bool result = (SecureDate.Today <= mStopDate);
            if (!result)
                LastError = $"This version expired {mStopDate.ToShortDateString()}, get the latest from edu.vendor-site.example";

            return result;

        }

        int mProductID;
        int mMajorVersion;
        IXRARIXProduct mProduct;

        const string mEduPath = "https://www.license-portal.example/edu/";
        const string mRegStudent = "registerstudent";
        const string mContinueApp = "continue";
        const string mVerCheckApp = "version";
		const string mCustSupport = "edu-support@vendor-site.example";
        #endregion

        string mMachine;
		/// <summary>
		/// Last day this build runs, checked in IsCurrentVersion.
		/// </summary>
		DateTime mStopDate;
		string mUnlockCode;
    }
}
