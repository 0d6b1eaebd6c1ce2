// Stand-in for the SoftwareKey licence client (com.softwarekey.Client.Utils): key holder and connection check; it reaches no server.
namespace com.softwarekey.Client.Utils
{
	/// <summary>Holds the author's key and initialization vector as given; it makes and checks nothing.</summary>
	public class AuthorEncryptionKey
	{
		public AuthorEncryptionKey(string key, string initializationVector, bool isBase64)
		{
			Key = key;
			InitializationVector = initializationVector;
			IsBase64 = isBase64;
		}

		public string Key { get; }
		public string InitializationVector { get; }
		public bool IsBase64 { get; }
	}

	public class InternetConnectionInformation
	{
		public InternetConnectionInformation(string testUrl, int timeoutMilliseconds)
		{
			TestUrl = testUrl;
			TimeoutMilliseconds = timeoutMilliseconds;
		}

		public string TestUrl { get; }
		public int TimeoutMilliseconds { get; }

		/// <summary>The stand-in has no licence server: the test request never gets an answer.</summary>
		public bool RunTestRequest()
		{
			return false;
		}
	}
}

namespace com.softwarekey.Client.WebService.XmlNetworkFloatingService
{
	/// <summary>The address of the network floating licence service; the stand-in sends it nothing.</summary>
	public class XmlNetworkFloatingService
	{
		public string Url { get; set; }
	}
}
