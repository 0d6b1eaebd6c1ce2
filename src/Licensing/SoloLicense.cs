/*
 * Wraps the licensing library's License for one product or suite and keeps its license file at a
 * given path. Activate and RefreshLicense fetch license content from the web services and write it
 * with SaveLicenseFile. Validate refreshes when the signature is old, runs local validations in
 * turn, then checks installation status online. Failures set LastError and the static
 * IXRARIXLastError message, which every instance shares.
 */
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;
using IXRARIX.Core.Licensing;
using System;
using System.Collections.Generic;
using System.IO;

namespace IXRARIX.Licensing
{
	internal class SoloLicense : License
	{
		private readonly string mLicenseFilePath;

		private readonly IXRARIX.Core.Licensing.LicenseType mLicenseType;

		/// <summary>
		/// Set to true only by RefreshRequired when the license custom data contains "norefresh";
		/// Validate then passes without the online result.
		/// </summary>
		private bool mIsOffline;

		private static string mLastError;

		internal SoloLicense(IXRARIXProduct product, IXRARIX.Core.Licensing.LicenseType type, string licenseFilePath, int majorVersion)
			: base(SoloEncryptionData.EncryptionKey, SoloProducts.ProductID(product))
		{
			mLicenseType = type;
			mLicenseFilePath = licenseFilePath;
		}

		internal SoloLicense(SoloSuiteProduct suite, IXRARIX.Core.Licensing.LicenseType type, string licenseFilePath)
			: base(SoloEncryptionData.EncryptionKey, SoloProducts.SuiteID(suite))
		{
			mLicenseType = type;
			mLicenseFilePath = licenseFilePath;
		}

		internal IXRARIX.Core.Licensing.LicenseType LicenseType => mLicenseType;

		internal bool IsOffline
		{
			get
			{
				return mIsOffline;
			}
			private set
			{
				mIsOffline = value;
			}
		}

		internal static string IXRARIXLastError
		{
			get
			{
				return mLastError;
			}
			private set
			{
				mLastError = value;
			}
		}

		internal AuthorEncryptionKey GetMyAuthorEncryptionKey()
		{
			return GetEncryptionKey();
		}

		internal bool Activate(int licenseId, string password)
		{
			// The installation name is set before the call so that it goes out with the
			// activation.
			SetInstallationName();
			string lfContent = string.Empty;
			if (!ActivateInstallationLicenseFile(licenseId, password, "https://licensing.example/solo/webservices/XmlActivationService.asmx", ref lfContent))
			{
				return false;
			}
			if (!SaveLicenseFile(lfContent))
			{
				return false;
			}
			return true;
		}

		internal bool Deactivate()
		{
			if (DeactivateInstallation("https://licensing.example/solo/webservices/XmlActivationService.asmx"))
			{
				return true;
			}
			// Deactivation still counts as done when the error is one that SoloMagicError accepts,
			// such as an installation already deactivated (5016).
			return SoloErrorReporting.SoloMagicError(base.LastError);
		}

		internal bool RefreshLicense()
		{
			string lfContent = "";
			if (base.RefreshLicense("https://licensing.example/solo/webservices/XmlLicenseFileService.asmx", ref lfContent))
			{
				return SaveLicenseFile(lfContent);
			}
			// A failed refresh returns false only for SoloMagicError codes; any other failure
			// returns true and leaves the existing file in place.
			return !SoloErrorReporting.SoloMagicError(base.LastError);
		}

		private bool RefreshRequired
		{
			get
			{
				// Reading this property can set IsOffline, and Validate reads it first in its
				// condition.
				if (base.LicenseCustomData != null && base.LicenseCustomData.ToLower().Contains("norefresh"))
				{
					IsOffline = true;
					return false;
				}
				return true;
			}
		}

		internal bool IsSubscription
		{
			get
			{
				// Custom data wins over the option name; for example, an option named "Annual
				// Subscription" with empty custom data counts as a subscription.
				string obj = (string.IsNullOrEmpty(base.ProductOption.CustomData) ? base.ProductOption.OptionName.ToLower() : base.ProductOption.CustomData.ToLower());
				return obj.Contains("subscri");
			}
		}

		internal bool Validate()
		{
			TimeSpan timeSpan = DateTime.UtcNow - SignatureDate;
			// For example, a signature 10 days old is due, so a refresh is tried and a failure is
			// tolerated; at 50 days a failed refresh makes Validate return false.
			bool isOutsideRefreshWindow = timeSpan.TotalDays > 45.0;
			bool isRefreshDue = timeSpan.TotalDays > 5.0;
			if (RefreshRequired && ((isRefreshDue || isOutsideRefreshWindow) && !RefreshLicense() && isOutsideRefreshWindow))
			{
				IXRARIXLastError = "License failed to refresh from server.";
				return false;
			}
			// Stays -1 for NetworkUser licenses. Otherwise, 6 current identifiers give 4; with 4,
			// the result 2 is below 3, so it becomes 3.
			int num = -1;
			if (IXRARIX.Core.Licensing.LicenseType.NetworkUser != LicenseType)
			{
				num = base.CurrentIdentifiers.Count - 2;
				if (num < 3)
				{
					num = base.CurrentIdentifiers.Count - 1;
				}
			}
			List<SystemValidation> list = new List<SystemValidation>
			{
				new SystemClockValidation(),
				new LicenseProductValidation(this, base.ThisProductID),
				new SystemIdentifierValidation(base.AuthorizedIdentifiers, base.CurrentIdentifiers, num),
				new LicenseEffectiveDateValidation(this)
			};
			// Stops at the first failing check and copies its error into both LastError and
			// IXRARIXLastError.
			foreach (SystemValidation item in list)
			{
				if (!item.Validate())
				{
					LastError = item.LastError;
					IXRARIXLastError = LastError.ErrorString;
					return false;
				}
			}
			// With a connection, the server's installation status decides; without one, the
			// license passes only within 45 days of its signature date. IsOffline overrides either
			// result.
			bool flag = new CoreWebServiceHelper().CheckConnectionToSolo() ? CheckInstallationStatus("https://licensing.example/solo/webservices/XmlActivationService.asmx") : (!isOutsideRefreshWindow);
			return IsOffline || flag;
		}

		private void SetInstallationName()
		{
			string text = Environment.MachineName;
			if (IXRARIX.Core.Licensing.LicenseType.NetworkUser == LicenseType)
			{
				// For example, the path \\server\share\lic.xml becomes server\share. When no
				// backslash follows the first character, the whole remainder is used.
				string text2 = mLicenseFilePath.Substring(2);
				int num = text2.LastIndexOf("\\");
				text = ((num > 0) ? text2.Substring(0, num) : text2);
			}
			if (!string.IsNullOrEmpty(text))
			{
				// The name is cut to at most 49 characters; an empty name leaves InstallationName
				// unchanged.
				base.InstallationName = text.Substring(0, Math.Min(49, text.Length));
			}
		}

		private bool SaveLicenseFile(string lfContent)
		{
			try
			{
				// Missing folders are created first; any exception becomes error 9201 carrying the
				// exception message.
				Directory.CreateDirectory(Path.GetDirectoryName(mLicenseFilePath));
				File.WriteAllText(mLicenseFilePath, lfContent);
			}
			catch (Exception ex)
			{
				LastError = new LicenseError(9201, ex);
				IXRARIXLastError = "License did not save: " + ex.Message;
				return false;
			}
			return true;
		}
	}
}
