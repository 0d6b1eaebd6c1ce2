// Stand-in for the SoftwareKey licence client (com.softwarekey.Client.Licensing.Network): network seats and cloud sessions that the server always refuses.
using System;
using System.Collections.Generic;
using com.softwarekey.Client.Utils;

namespace com.softwarekey.Client.Licensing.Network
{
	/// <summary>A seat of a network licence in a shared folder. The stand-in opens none.</summary>
	public class NetworkSemaphore
	{
		public NetworkSemaphore(string path, string name, int seats, bool stealthMode, int pollingIntervalSeconds, bool startPolling)
		{
			Path = path;
			Name = name;
		}

		public string Path { get; }
		public string Name { get; }
		public int SeatsTotal => 0;
		public int SeatsActive => 0;
		public LicenseError LastError { get; private set; } = new LicenseError(0);

#pragma warning disable CS0067
		public event EventHandler Invalid;
#pragma warning restore CS0067

		public bool Open()
		{
			LastError = new LicenseError(LicenseError.ERROR_NETWORK_SEAT_NOT_OPENED, "The network license seat could not be opened.", 0);
			return false;
		}

		public void Close()
		{
		}
	}

	/// <summary>The session's certificate as the server granted it.</summary>
	public class NetworkSessionCertificate
	{
		public string SessionID { get; set; }
		public int ProductID { get; set; }
		public bool CheckedOut { get; set; }
		public DateTime AllocatedUntilDate { get; set; }
		public decimal CheckoutDurationMinimum { get; set; }
		public decimal CheckoutDurationMaximum { get; set; }
		public int PollRetryFrequency { get; set; }
		public int PollRetryCount { get; set; }
		public int TotalSeats { get; set; }
		public int SeatsAvailable { get; set; }
	}

	/// <summary>A cloud licence session. The server refuses every request, so no certificate is ever granted or loaded.</summary>
	public class NetworkSession
	{
		public NetworkSession(AuthorEncryptionKey encryptionKey, bool verifySignature, bool validateIdentifiers,
			List<SystemIdentifierAlgorithm> identifierAlgorithms, string certificatePath, bool loadCertificate)
		{
			CertificatePath = certificatePath;
			if (loadCertificate)
				LastError = new LicenseError(LicenseError.ERROR_LICENSE_NOT_LOADED, "The session certificate could not be validated.", 0);
		}

		public string CertificatePath { get; }
		public bool AlwaysSaveCertificate { get; set; }
		public NetworkSessionCertificate Certificate { get; private set; }
		public LicenseError LastError { get; private set; } = new LicenseError(0);

		public void UnlockCertificate()
		{
		}

		public void ClearSession()
		{
			Certificate = null;
		}

		private bool Refused()
		{
			LastError = LicenseError.ServerRefused();
			return false;
		}

		public bool OpenSession(int licenseId, string password, string installationName, WebService.XmlNetworkFloatingService.XmlNetworkFloatingService service) => Refused();
		public bool PollSession(WebService.XmlNetworkFloatingService.XmlNetworkFloatingService service) => Refused();
		public bool CheckoutSession(decimal hours, WebService.XmlNetworkFloatingService.XmlNetworkFloatingService service) => Refused();
		public bool CheckinSession(WebService.XmlNetworkFloatingService.XmlNetworkFloatingService service) => Refused();
		public bool CloseSession(WebService.XmlNetworkFloatingService.XmlNetworkFloatingService service) => Refused();
	}

	/// <summary>Passes only for a session with a certificate whose allocation has not run out.</summary>
	public class NetworkSessionValidation : SystemValidation
	{
		private readonly NetworkSession mSession;

		public NetworkSessionValidation(NetworkSession session)
		{
			mSession = session;
		}

		public override bool Validate()
		{
			var certificate = mSession?.Certificate;
			if (certificate == null || string.IsNullOrEmpty(certificate.SessionID))
				return Fail(LicenseError.ERROR_LICENSE_NOT_LOADED, "There is no valid session.");
			if (certificate.AllocatedUntilDate < DateTime.UtcNow)
				return Fail(LicenseError.ERROR_LICENSE_EXPIRED, "The session has expired.");
			return true;
		}
	}
}
