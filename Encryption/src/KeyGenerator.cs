/*
 * Makes random keys from a cryptographic generator, Base64 encoded, so each 32-byte key becomes 44
 * characters.
 */
using System;
using System.Security.Cryptography;

namespace Encryption
{
    public static class KeyGenerator
    {
        /// <summary>
        /// A new random 256-bit key, Base64.
        /// </summary>
        public static string getKey()
        {
            // 32 bytes give the 256-bit size.
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return Convert.ToBase64String(key);
        }
    }
}
