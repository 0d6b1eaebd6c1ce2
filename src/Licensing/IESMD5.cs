/*
 * Hashes a string as UTF-8 with SHA-256 and returns the first 32 lowercase hex characters, the
 * first 16 bytes of the digest. Every token and unlock code in both licensing managers is built
 * from this result.
 */
using System.Security.Cryptography;
using System.Text;

namespace IXRARIX.Licensing
{
    internal static class IESMD5
    {
        internal static string Hash(string s)
        {
            using (var hash = SHA256.Create())
            {
                byte[] sourceBytes = Encoding.UTF8.GetBytes(s);
                var hashBytes = hash.ComputeHash(sourceBytes);
                var builder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    builder.Append(hashBytes[i].ToString("x2"));
                }

                return builder.ToString(0, 32).ToLower();
            }
        }
    }
}
