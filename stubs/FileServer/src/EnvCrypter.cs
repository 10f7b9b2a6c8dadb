// Stand-in for the client's encrypter of SSLTunnel's environment variables (SyncProxyHost,
// SyncProxyMethod, ...), which is not in the tree: the counterpart of SSLTunnel's DeCrypter with the
// same key text (the placeholder SSLTunnel holds), so a run on this machine can set those variables.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FileServer
{
    public static class EnvCrypter
    {
        private const string Key = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string Encrypt(string value)
        {
            // SSLTunnel's PasswordDeriveBytes hands out key and IV from consecutive 20-byte blocks.
            var derive = new PasswordDeriveBytes(Key, null);
            var bytes = derive.GetBytes(20).Concat(derive.GetBytes(20)).Concat(derive.GetBytes(20)).ToArray();
            using (var rijndael = new RijndaelManaged { Padding = PaddingMode.PKCS7 })
            using (var mem = new MemoryStream())
            {
                using (var crypto = new CryptoStream(mem, rijndael.CreateEncryptor(bytes.Take(32).ToArray(), bytes.Skip(32).Take(16).ToArray()), CryptoStreamMode.Write))
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(mem.ToArray());
            }
        }
    }
}
