using System;
using System.Security.Cryptography;
using System.Text;

namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    /// MD5 digests of text, as the device registration and the auth token use them.
    /// </summary>
    public static class MD5Core
    {
        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes of the text as 32 lowercase hex characters.
        /// </summary>
        public static String GetHashString(String input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexStringLower(hash);
        }
    }
}
