using System;
using System.IO;
using AcaSupport.Crypto;

namespace Bratalin.Crypto.External
{
    /// <summary>
    /// The key encrypted transports are read with: the AES key the user gives, or else the key held
    /// in each encrypted file, recovered with the RSA private key in <see cref="AcaSupport.Crypto.AESCrypto.GlobalPrivateKeyFile"/>.
    /// </summary>
    public class DecryptionKey
    {
        private readonly string _aesKey;

        public DecryptionKey(string aesKey)
        {
            _aesKey = aesKey;
        }

        /// <summary>
        /// Throws when there is neither an AES key nor a private key file to recover one with.
        /// </summary>
        public void VerifyIsValid()
        {
            if (string.IsNullOrEmpty(_aesKey) && !File.Exists(AcaSupport.Crypto.AESCrypto.GlobalPrivateKeyFile))
            {
                throw new InvalidOperationException("No AES key given to decrypt the transport.");
            }
        }

        /// <summary>
        /// The AES key that the file at encryptedFilePath (as AESCrypto writes it) is decrypted with.
        /// </summary>
        public string GetKey(string encryptedFilePath)
        {
            return string.IsNullOrEmpty(_aesKey) ? AESCryptoBase.GetKey(encryptedFilePath) : _aesKey;
        }
    }
}
