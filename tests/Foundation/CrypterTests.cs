/*
 * Sends a non-ASCII password through the OS credential crypter backed by the Windows Data
 * Protection API, expecting different encrypted text that decrypts back to the input.
 */
using Encryption;
using Encryption.OS.Win;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class CrypterTests
    {
        [Fact]
        public void OSCredentialRoundTrip()
        {
            Crypter.SetOSCredentialCrypter(new DataProtectionApiCrypter());

            var encrypted = Crypter.encryptWithOSCredential("pässwörd");

            Assert.NotEqual("pässwörd", encrypted);
            Assert.Equal("pässwörd", Crypter.decryptWithOSCredential(encrypted));
        }
    }
}
