using System.Security.Cryptography;

namespace Encryption.OS.Win
{
    /// <summary>
    /// OS credential crypter on DPAPI (ProtectedData) for the current user; Mono keeps its own
    /// per-user key store for it.
    /// </summary>
    public class DataProtectionApiCrypter : IOSCredentialCrypter
    {
        public byte[] Encrypt(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        public byte[] Decrypt(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }
    }
}
