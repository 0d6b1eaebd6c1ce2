/*
 * Classifies license errors from the licensing library by their error number and extended error
 * number, and turns them into user messages. TranslateSoloError sends error 9102 to
 * TranslateWebServiceError, which maps extended codes to fixed text. The other checks tell callers
 * whether to delete the license file, revoke the session or treat a failure specially.
 */
using com.softwarekey.Client.Licensing;

namespace IXRARIX.Licensing
{
	internal static class SoloErrorReporting
	{
		internal static bool IsWebServiceError(LicenseError licenseError)
		{
			// 9102 is the one error number that the web-service checks here look for; the extended
			// error number then carries the service's own code.
			return licenseError.ErrorNumber == 9102;
		}

		internal static bool IsSystemIDMismatch(LicenseError licenseError)
		{
			return licenseError.ErrorNumber == 9400;
		}

		internal static bool IsNetworkLicenseFull(LicenseError licenseError)
		{
			return licenseError.ErrorNumber == 9211;
		}

		internal static bool IsExpiredLicense(LicenseError licenseError)
		{
			return licenseError.ErrorNumber == 9203;
		}

		internal static string TranslateSoloError(LicenseError licenseError)
		{
			if (IsWebServiceError(licenseError))
			{
				return TranslateWebServiceError(licenseError);
			}
			if (IsSystemIDMismatch(licenseError))
			{
				return "License failure: The license file is incorrect or corrupt. Changes in hardware, networks or operating system might cause this failure. Please re-activate your license.";
			}
			// Zero or negative numbers get a generic message instead of the library's error
			// string.
			if (licenseError.ErrorNumber <= 0)
			{
				return "Unknown licensing error.";
			}
			// For example, error 9203 gives the library's ErrorString followed by " [9203]".
			return $"{licenseError.ErrorString} [{licenseError.ErrorNumber}]";
		}

		/// <summary>
		/// True for extended codes 5010, 5015, 5016 and 5017, which TranslateWebServiceError words
		/// as invalid product, invalid installation, deactivated installation and invalid license
		/// status. Only the extended number is checked, not whether the error number is 9102.
		/// </summary>
		internal static bool SoloMagicError(LicenseError licenseError)
		{
			switch (licenseError.ExtendedErrorNumber)
			{
			default:
				return false;
			case 5010:
			case 5015:
			case 5016:
			case 5017:
				return true;
			}
		}

		internal static bool IsDifferentProduct(LicenseError licenseError)
		{
			return licenseError.ExtendedErrorNumber == 5010;
		}

		internal static bool OutOfNetworkSeats(LicenseError licenseError)
		{
			return licenseError.ExtendedErrorNumber == 5028;
		}

		/// <summary>
		/// True for a system ID mismatch (9400), or for a web service error whose extended code is
		/// 5007 (invalid computer ID) or 5016 (deactivated installation); every other case keeps
		/// the file.
		/// </summary>
		internal static bool ShouldDeleteLicenseFile(LicenseError licenseError)
		{
			int errorNumber = licenseError.ErrorNumber;
			if (errorNumber == 9400)
			{
				return true;
			}
			if (errorNumber == 9102)
			{
				int extendedErrorNumber = licenseError.ExtendedErrorNumber;
				if (extendedErrorNumber == 5007 || extendedErrorNumber == 5016)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only web service errors qualify, and then only extended codes 5005, 5017, 5022 and 5027.
		/// </summary>
		internal static bool ShouldLastResponseRevokeSession(LicenseError licenseError)
		{
			bool result = false;
			if (IsWebServiceError(licenseError))
			{
				switch (licenseError.ExtendedErrorNumber)
				{
				case 5005:
				case 5017:
				case 5022:
				case 5027:
					result = true;
					break;
				}
			}
			return result;
		}

		internal static string TranslateWebServiceError(LicenseError licenseError)
		{
			switch (licenseError.ExtendedErrorNumber)
			{
			case 5005:
				return "License failure: Your session may have been terminated by a user with administrative access. Try restarting the program to regain access.";
			case 5007:
				return "License failure: Invalid Computer ID.";
			case 5008:
				return "Activation failure: Incorrect License ID or Password.";
			case 5009:
				return "License failure: Unable to validate your Customer Record.";
			case 5010:
				return "License failure: Invalid Product ID.";
			case 5011:
				return "License failure: Invalid Product Option ID.";
			case 5012:
				return "License failure: Invalid Product Version.";
			case 5013:
				return "License failure: No activations remain. Please try deactivating an old installation.";
			case 5015:
				return "License failure: Invalid Installation ID.";
			case 5016:
				return "License failure: This license installation has been deactivated.";
			case 5017:
				return "License failure: Invalid License Status.";
			case 5019:
				return "License failure: License ID has expired; Expired licenses cannot be activated.";
			case 5027:
				return "License failure: The Session has been closed or has expired.";
			case 5028:
				return "No Network Seats Remaining. Please check the usage log to view recent license activity.";
			default:
				// Unlisted codes, 5022 among them, fall back to the library's message with the
				// code appended.
				return $"Web Service Error: {LicenseError.GetWebServiceErrorMessage(licenseError)} ({licenseError.ExtendedErrorNumber}).";
			}
		}
	}
}
