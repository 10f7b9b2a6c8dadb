namespace Encryption
{
    /// <summary>
    /// Encrypts data with a key bound to the OS account (Windows: DPAPI).
    /// </summary>
    public interface IOSCredentialCrypter
    {
        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] data);
    }
}
