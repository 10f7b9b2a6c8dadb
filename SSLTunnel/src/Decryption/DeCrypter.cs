/*
 * Decrypts a Base64 string into text with Rijndael in PKCS7 padding mode. The key and IV both come
 * from one password-derived byte stream supplied by this namespace's PasswordDeriveBytes subclass.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace SSLTunnel.Decryption
{
    static class DeCrypter
    {
        public static string decrypt(string cipherText, string Password)
        {

            // A null or empty input is returned as is, without decoding; input that is not valid
            // Base64 throws a FormatException.
            if (String.IsNullOrEmpty(cipherText)) { return cipherText; }
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            string retVal = null;

            using (RijndaelManaged RijndaelCipher = new RijndaelManaged())
            {


                var secretKeyBytes = new PasswordDeriveBytes(Password, null);
                // Key and IV are read in order from one continuous derived stream: the key takes
                // bytes 0–31 and the IV bytes 32–47, so swapping the two calls changes both
                // values.
                RijndaelCipher.Key = secretKeyBytes.GetBytes(32);
                RijndaelCipher.IV = secretKeyBytes.GetBytes(16);

                RijndaelCipher.Padding = PaddingMode.PKCS7;
                var decryptor = RijndaelCipher.CreateDecryptor(RijndaelCipher.Key, RijndaelCipher.IV);



                using (var memStream = new MemoryStream(cipherBytes))
                {
                    using (var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(cryptoStream))
                        {
                            // Reading to the end through the CryptoStream strips the PKCS7
                            // padding, and StreamReader then decodes the plaintext bytes as text.
                            retVal = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return retVal;
        }



    }
}
