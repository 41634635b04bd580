using AcaSupport.Crypto;

namespace Bratalin.Crypto.External
{
    /// <summary>
    /// Decryption of the files that <see cref="AcaSupport.Crypto.AESCrypto"/> writes.
    /// </summary>
    public static class CryptoEntry
    {
        /// <summary>
        /// The text of the encrypted file, decrypted with key; with a null key, with the key recovered from
        /// the file by privateKey (hex PKCS#8 text). forceKeyLengthUpperLimit pads the key to 32 characters.
        /// </summary>
        public static string DecryptFile(string filePath, string key, string privateKey, bool forceKeyLengthUpperLimit)
        {
            key = key ?? AESCryptoBase.GetKey(filePath, privateKey);
            if (forceKeyLengthUpperLimit)
            {
                key = AcaSupport.Crypto.AESCrypto.GeneratePaddedKey(key, true);
            }
            return AcaSupport.Crypto.AESCrypto.DecryptFile(filePath, key, privateKey);
        }
    }
}
