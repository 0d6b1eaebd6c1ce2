using System;
using IXRARIX.Core.Licensing;

namespace IXRARIX.Licensing
{
	/// <summary>
	/// How the products and suites are named and numbered at the licence server.
	/// </summary>
	internal static class SoloProducts
	{
		internal static string Name(IXRARIXProduct product)
		{
			return product == Product.Information.P && !string.IsNullOrEmpty(Product.Information.Name)
				? Product.Information.Name
				: product.ToString();
		}

		internal static int ProductID(IXRARIXProduct product)
		{
			return (int)product;
		}

		internal static int SuiteID(SoloSuiteProduct suite)
		{
			return (int)suite;
		}

		/// <summary>
		/// The suite, besides the total suite, that holds the product; None when there is none.
		/// </summary>
		internal static SoloSuiteProduct OtherSuite(IXRARIXProduct product)
		{
			return SoloSuiteProduct.None;
		}

		/// <summary>
		/// A product licence grants the full product; only VisualAnalysis is sold by level.
		/// </summary>
		internal static ProductLevel FindProductLevel(IXRARIXProduct product, int productOptionID)
		{
			if (product != IXRARIXProduct.VA)
				return ProductLevel.Advanced;
			return Enum.IsDefined(typeof(ProductLevel), productOptionID) ? (ProductLevel)productOptionID : ProductLevel.AnalysisOnly;
		}

		/// <summary>
		/// Returns a message when the licence cannot be of the given type, else null; the licence
		/// server decides on activation.
		/// </summary>
		internal static string CheckLicenseTypeMatchesProductOptionId(int licenseID, string password, LicenseType type)
		{
			return null;
		}

		internal static SoloSuiteProduct SoloSuiteProductFromLicenseId(int licenseID, string password)
		{
			return SoloSuiteProduct.None;
		}

		internal static string CartBuilderUrl(IXRARIXProduct product)
		{
			return $"https://www.vendorsite.example/{product.ToString().ToLower()}/purchase.html";
		}
	}

	/// <summary>
	/// Symmetric encryption of small licence files, keyed by a text key.
	/// </summary>
	internal class SimpleEncrypt
	{
		private readonly byte[] mKey;

		internal SimpleEncrypt(string key)
		{
			mKey = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key));
		}

		internal string Encode(string plain)
		{
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.Key = mKey;
				aes.GenerateIV();
				byte[] data = aes.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(plain), aes.IV);
				byte[] all = new byte[aes.IV.Length + data.Length];
				aes.IV.CopyTo(all, 0);
				data.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		internal string Decode(string encoded)
		{
			byte[] all = Convert.FromBase64String(encoded.Trim());
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.Key = mKey;
				byte[] iv = new byte[16];
				Array.Copy(all, iv, iv.Length);
				byte[] data = new byte[all.Length - iv.Length];
				Array.Copy(all, iv.Length, data, 0, data.Length);
				return System.Text.Encoding.UTF8.GetString(aes.DecryptCbc(data, iv));
			}
		}
	}

	internal static class NativeMethods
	{
		[System.Runtime.InteropServices.DllImport("mpr.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern int WNetGetConnection(string localName, System.Text.StringBuilder remoteName, ref int length);

		/// <summary>
		/// The UNC form (\\server\share\...) of a path on a mapped network drive; other paths are
		/// returned unchanged.
		/// </summary>
		internal static string GetUNCPath(string path)
		{
			if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || path.Length < 2 || path[1] != ':')
				return path;
			try
			{
				var remote = new System.Text.StringBuilder(512);
				int length = remote.Capacity;
				if (WNetGetConnection(path.Substring(0, 2), remote, ref length) == 0)
					return remote.ToString().TrimEnd('\\') + path.Substring(2);
			}
			catch
			{
			}
			return path;
		}
	}
}
