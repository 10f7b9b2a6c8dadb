using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// Encryption helpers: strings protected with the OS credential crypter set at start-up,
    /// strings encrypted for a client certificate (RSA OAEP), and ShortMD5. Encrypted strings are Base64.
    /// </summary>
    public static class Crypter
    {
        private static readonly object syncRoot = new object();
        private static IOSCredentialCrypter osCredentialCrypter;

        /// <summary>
        /// Registers the crypter for the *WithOSCredential calls; returns the one it replaces (or null).
        /// </summary>
        public static IOSCredentialCrypter SetOSCredentialCrypter(IOSCredentialCrypter crypter)
        {
            lock (syncRoot)
            {
                var previous = osCredentialCrypter;
                osCredentialCrypter = crypter;
                return previous;
            }
        }

        private static IOSCredentialCrypter OSCredentialCrypter
            => osCredentialCrypter ?? throw new InvalidOperationException("No OS credential crypter set (Crypter.SetOSCredentialCrypter).");

        public static string encryptWithOSCredential(string data)
        {
            if (data == null) return null;
            return Convert.ToBase64String(OSCredentialCrypter.Encrypt(Encoding.UTF8.GetBytes(data)));
        }

        public static string decryptWithOSCredential(string data)
        {
            if (data == null) return null;
            return Encoding.UTF8.GetString(OSCredentialCrypter.Decrypt(Convert.FromBase64String(data)));
        }

        /// <summary>
        /// Encrypts for the certificate's public key.
        /// </summary>
        public static string encrypt(string data, X509Certificate2 certificate)
        {
            using (var rsa = certificate.GetRSAPublicKey())
            {
                if (rsa == null) throw new CryptographicException("The certificate has no RSA public key.");
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(data), RSAEncryptionPadding.OaepSHA1));
            }
        }

        /// <summary>
        /// Decrypts with the certificate's private key.
        /// </summary>
        public static string decrypt(string data, X509Certificate2 certificate)
        {
            using (var rsa = certificate.GetRSAPrivateKey())
            {
                if (rsa == null) throw new CryptographicException("The certificate has no RSA private key.");
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(data), RSAEncryptionPadding.OaepSHA1));
            }
        }

        /// <summary>
        /// The first 8 bytes of the MD5 of the UTF-8 text, as 16 lowercase hex digits.
        /// </summary>
        public static string ShortMD5(string data)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
                var sb = new StringBuilder(16);
                for (int i = 0; i < 8; i++) sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
