// Stand-in for the SoftwareKey licence client (com.softwarekey.Client.Licensing): the licence server always refuses and no licence file validates.
using System;
using System.Collections.Generic;
using com.softwarekey.Client.Utils;

namespace com.softwarekey.Client.Licensing
{
	public class LicenseError
	{
		/// <summary>The licence file could not be loaded or its contents could not be validated.</summary>
		public const int ERROR_LICENSE_NOT_LOADED = 9001;
		/// <summary>A network seat could not be opened.</summary>
		public const int ERROR_NETWORK_SEAT_NOT_OPENED = 9002;
		/// <summary>A call to the licence server failed (the stand-in's server always refuses).</summary>
		public const int ERROR_WEBSERVICE_CALL_FAILED = 9102;
		/// <summary>The licence's effective dates do not include today.</summary>
		public const int ERROR_LICENSE_EXPIRED = 9203;
		/// <summary>The licence is for another product.</summary>
		public const int ERROR_INVALID_PRODUCT = 9301;
		/// <summary>The system clock is set before the licence was signed.</summary>
		public const int ERROR_SYSTEM_CLOCK = 9302;
		/// <summary>This system's identifiers do not match the licence's.</summary>
		public const int ERROR_SYSTEM_IDENTIFIERS_MISMATCH = 9400;

		public LicenseError(int errorNumber)
			: this(errorNumber, null, 0)
		{
		}

		public LicenseError(int errorNumber, Exception exception)
			: this(errorNumber, exception?.Message, 0)
		{
		}

		public LicenseError(int errorNumber, string errorString, int extendedErrorNumber)
		{
			ErrorNumber = errorNumber;
			ErrorString = errorString ?? (errorNumber == 0 ? "" : "Licensing error " + errorNumber + ".");
			ExtendedErrorNumber = extendedErrorNumber;
		}

		public int ErrorNumber { get; }
		public int ExtendedErrorNumber { get; }
		public string ErrorString { get; }

		public static LicenseError ServerRefused()
		{
			return new LicenseError(ERROR_WEBSERVICE_CALL_FAILED, "The licensing server refused the request.", 0);
		}

		public static string GetWebServiceErrorMessage(LicenseError error)
		{
			return error.ErrorString;
		}
	}

	public enum SystemIdentifierAlgorithm
	{
		CpuProcessorId
	}

	public class SystemIdentifier
	{
		public SystemIdentifier(SystemIdentifierAlgorithm algorithm, string value)
		{
			Algorithm = algorithm;
			Value = value;
		}

		public SystemIdentifierAlgorithm Algorithm { get; }
		public string Value { get; }
	}

	public class LicenseCustomer
	{
		public string FirstName { get; set; } = "";
		public string LastName { get; set; } = "";
		public string Email { get; set; } = "";
		public string CompanyName { get; set; } = "";
	}

	public class LicenseProductOption
	{
		public int ProdOptionID { get; set; }
		public string OptionName { get; set; } = "";
		public string CustomData { get; set; } = "";
	}

	/// <summary>
	/// A licence file and its activation. The stand-in loads no licence file (there is no key to
	/// check one's signature) and every call to the licence server is refused.
	/// </summary>
	public class License
	{
		private readonly AuthorEncryptionKey mEncryptionKey;

		protected License()
		{
		}

		protected License(AuthorEncryptionKey encryptionKey, int thisProductId)
		{
			mEncryptionKey = encryptionKey;
			ThisProductID = thisProductId;
		}

		public LicenseError LastError { get; set; } = new LicenseError(0);

		public int ThisProductID { get; protected set; }
		public int ProductID { get; protected set; }
		public int LicenseID { get; protected set; }
		public string ActivationPassword { get; protected set; } = "";
		public string InstallationID { get; protected set; } = "";
		public string InstallationName { get; set; } = "";
		public int LicenseCounter { get; protected set; }
		public string LicenseeName { get; protected set; } = "";
		public string LicenseeEmail { get; protected set; } = "";
		public string LicenseCustomData { get; protected set; }
		public DateTime SignatureDate { get; protected set; }
		public DateTime EffectiveStartDate { get; protected set; }
		public DateTime EffectiveEndDate { get; protected set; }
		public LicenseCustomer Customer { get; protected set; } = new LicenseCustomer();
		public LicenseProductOption ProductOption { get; protected set; } = new LicenseProductOption();
		public List<SystemIdentifier> AuthorizedIdentifiers { get; protected set; } = new List<SystemIdentifier>();
		public List<SystemIdentifier> CurrentIdentifiers { get; protected set; } = new List<SystemIdentifier>();

		public AuthorEncryptionKey GetEncryptionKey()
		{
			return mEncryptionKey;
		}

		/// <summary>No licence file validates: it is never loaded.</summary>
		public bool LoadFile(string path)
		{
			LastError = new LicenseError(LicenseError.ERROR_LICENSE_NOT_LOADED,
				System.IO.File.Exists(path) ? "The license file could not be validated." : "The license file was not found.", 0);
			return false;
		}

		public bool ActivateInstallationLicenseFile(int licenseId, string password, string url, ref string licenseFileContent)
		{
			LastError = LicenseError.ServerRefused();
			return false;
		}

		public bool DeactivateInstallation(string url)
		{
			LastError = LicenseError.ServerRefused();
			return false;
		}

		public bool RefreshLicense(string url, ref string licenseFileContent)
		{
			LastError = LicenseError.ServerRefused();
			return false;
		}

		public bool CheckInstallationStatus(string url)
		{
			LastError = LicenseError.ServerRefused();
			return false;
		}
	}

	public abstract class SystemValidation
	{
		public LicenseError LastError { get; protected set; } = new LicenseError(0);

		public abstract bool Validate();

		protected bool Fail(int errorNumber, string message)
		{
			LastError = new LicenseError(errorNumber, message, 0);
			return false;
		}
	}

	/// <summary>Fails while the system clock is before the licence's signature date.</summary>
	public class SystemClockValidation : SystemValidation
	{
		private readonly License mLicense;

		public SystemClockValidation(License license = null)
		{
			mLicense = license;
		}

		public override bool Validate()
		{
			if (mLicense != null && DateTime.UtcNow < mLicense.SignatureDate)
				return Fail(LicenseError.ERROR_SYSTEM_CLOCK, "The system clock is set before the license was issued.");
			return true;
		}
	}

	/// <summary>Passes only for a loaded licence of the given product.</summary>
	public class LicenseProductValidation : SystemValidation
	{
		private readonly License mLicense;
		private readonly int mProductId;

		public LicenseProductValidation(License license, int productId)
		{
			mLicense = license;
			mProductId = productId;
		}

		public override bool Validate()
		{
			if (mLicense.ProductID != mProductId || mLicense.ProductID == 0)
				return Fail(LicenseError.ERROR_INVALID_PRODUCT, "The license is not valid for this product.");
			return true;
		}
	}

	/// <summary>Passes when at least minimumMatches of the current identifiers are among the authorized ones (all of them for a negative minimum).</summary>
	public class SystemIdentifierValidation : SystemValidation
	{
		private readonly List<SystemIdentifier> mAuthorized;
		private readonly List<SystemIdentifier> mCurrent;
		private readonly int mMinimumMatches;

		public SystemIdentifierValidation(List<SystemIdentifier> authorizedIdentifiers, List<SystemIdentifier> currentIdentifiers, int minimumMatches)
		{
			mAuthorized = authorizedIdentifiers ?? new List<SystemIdentifier>();
			mCurrent = currentIdentifiers ?? new List<SystemIdentifier>();
			mMinimumMatches = minimumMatches;
		}

		public override bool Validate()
		{
			int matches = 0;
			foreach (var current in mCurrent)
				if (mAuthorized.Exists(a => a.Algorithm == current.Algorithm && a.Value == current.Value))
					matches++;
			int needed = mMinimumMatches < 0 ? mCurrent.Count : mMinimumMatches;
			if (mCurrent.Count == 0 || matches < needed)
				return Fail(LicenseError.ERROR_SYSTEM_IDENTIFIERS_MISMATCH, "The license does not match this system.");
			return true;
		}
	}

	/// <summary>Passes while today lies between the licence's effective start and end dates.</summary>
	public class LicenseEffectiveDateValidation : SystemValidation
	{
		private readonly License mLicense;

		public LicenseEffectiveDateValidation(License license)
		{
			mLicense = license;
		}

		public override bool Validate()
		{
			var now = DateTime.UtcNow;
			if (now < mLicense.EffectiveStartDate || now > mLicense.EffectiveEndDate)
				return Fail(LicenseError.ERROR_LICENSE_EXPIRED, "The license has expired.");
			return true;
		}
	}
}
