/*
 * Supplies the author encryption key and initialization vector, building a new AuthorEncryptionKey
 * on every read.
 */
using com.softwarekey.Client.Utils;

namespace IXRARIX.Licensing
{
	internal static class SoloEncryptionData
	{
		internal static AuthorEncryptionKey EncryptionKey
		{
			get
			{
				string key = "ENCRYPTION_KEY_PLACEHOLDER";
				string iV = "ENCRYPTION_IV_PLACEHOLDER";
				return new AuthorEncryptionKey(key, iV, true);
			}
		}
	}
}
