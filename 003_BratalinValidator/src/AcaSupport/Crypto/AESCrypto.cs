using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace AcaSupport.Crypto
{
    /// <summary>
    /// FILEPATH: AESCrypto.cs
    /// PURPOSE:  Provides methods to encrypt and decrypt data using AES 256 encryption
    /// </summary>
    public static class AESCrypto
    {
        #region "Declarations"

        // Signature is used to determine whether or not this is a newer file which can be decrypted with the new decryption routine
        private const string Signature05 = "Bratalin05";
        // Signature from old files is only used in determining the new offset to decrypt the data from
        private const string Signature04 = "BRATALIN04";
        // Name of the key used to generate the encryption key.
        private const string KeyName = "Key01";

        // RSA value used to encrypt and decrypt the encryption key
        private const string RsaXml =
            @"<RSAKeyValue><Modulus>l0EG8ftSrAOg8/I9ssJVcuwJc534XdMmNm9aLvHvp8qP1KahzO48UD7O1nHGJfoBlKkxQJGTMyjvKUQhQqx59yb5n7SWIRoIa4M+637vBO4UUxFGeKTOKflwbi7yehx4FqD4Lbg8M/vj0Kow2qj7oubGNHqvf087KPrmvPftPkE=</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>";

        /// <summary>
        /// AES takes 16, 24 or 32 byte keys; these two limits bound the '*' padding in
        /// _generatePaddedKey.
        /// </summary>
        public const int KeyLengthLowerLimit = 16;
        public const int KeyLengthUpperLimit = 32;

        /// <summary>
        /// When true, the internal encrypt and decrypt paths use keys exactly as given, so their
        /// length must already be 16, 24 or 32 bytes. The public GeneratePaddedKey ignores this
        /// flag.
        /// </summary>
        public static bool AllowKeyLengthExceptions { get; set; } = false;
        /// <summary>
        /// Must have the same value when a file is written and when it is read, since both sides
        /// pad the key with it; otherwise the AES keys differ.
        /// </summary>
        public static bool ForceKeyLengthUpperLimit { get; set; } = false;
        public static string GlobalPrivateKeyFile { get; set; }

        // These properties identify the location of the different pieces of the encrypted data
        public static int SignatureOffset { get; private set; }
        /// <summary>
        /// Every call to FillEncryptionOffsetValues sets these, and all callers share them. With
        /// the 10-byte signature, KeyLenOffset is 10, IVLenOffset 14 and KeyOffset 18. For a
        /// 128-byte wrapped key and a 16-byte IV, IVOffset is 146 and DataOffset is 162.
        /// </summary>
        public static int KeyLenOffset { get; private set; }
        public static int IVLenOffset { get; private set; }
        public static int KeyOffset { get; private set; }
        public static int IVOffset { get; private set; }
        public static int DataOffset { get; private set; }

        private static RSACryptoServiceProvider _rsa;
        /// <summary>
        /// Holds only the public key from RsaXml, so it can wrap keys but not unwrap them. It is
        /// created on first access and then reused.
        /// </summary>
        public static RSACryptoServiceProvider Rsa
        {
            get
            {
                if (_rsa == null)
                {
                    _rsa = new RSACryptoServiceProvider();
                    _rsa.FromXmlString(RsaXml);
                }
                
                return _rsa;
            }
        }
        #endregion

        #region "Public Methods"
        //********************************************
        //* METHOD: Encrypt(string data, string key)
        //* PURPOSE: Returns a string that contains the encrypted data.
        //********************************************/
        public static string Encrypt(string data, string key)
        {
            // The key text is converted with ASCII, so any non-ASCII character becomes '?' before
            // padding.
            return Encrypt(data, GetBytes(key));
        }

        /// <summary>
        /// Returns the encrypted data, as EncryptToFile writes it, in base64.
        /// </summary>
        public static string Encrypt(string data, byte[] key)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                _encrypt(data, key, stream);
                // Base64 of the complete file layout: signature, lengths, wrapped key, IV and
                // ciphertext.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Encrypts the specified data and saves it to a file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The key.</param>
        public static void EncryptToFile(string data, string filePath, string key)
        {
            EncryptToFile(data, filePath, GetBytes(key));
        }

        /// <summary>
        /// Encrypts the specified data and saves it to a file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The key.</param>
        public static void EncryptToFile(string data, string filePath, byte[] key)
        {
            // FileMode.Create truncates an existing file.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                _encrypt(data, key, stream);
            }
        }

        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="key">The key.</param>
        /// <returns>Encrypted Value.</returns>
        /// <remarks>    Recommendation: You should always use a random initialization vector (IV) for msEncryption. 
        /// Deterministic encryption - Always generates the same encrypted output for a given piece of plain text.   
        /// Since it is deterministic, it allows a user to issue lookup queries over encrypted data.However, 
        /// pattern of encrypted data may be susceptible to frequency analysis attacks.
        /// Random encryption - uses a random initialization vector, which makes the encryption non-deterministic. 
        /// Since encryption is non-deterministic, it prevents a user from executing any operation on encrypted data.
        /// For example, you cannot compare two cipher texts for equality or apply operators such as Like on the encrypted data.
        /// Use a random initialization vector for maximum security.</remarks>
        public static byte[] EncryptString(string data, string key)
        {
            // Uses the fixed IV, so the same data and key always give the same bytes. The result
            // has no header, so DecryptFile cannot read it.
            return EncryptStringFixedIV(data, GetBytes(key));
        }

        /// <summary>
        /// Encrypt the string using a fixed IV.
        /// </summary>
        /// <param name="data">The data to encrypt;</param>
        /// <param name="key">The encryption key.</param>
        /// <returns>Encrypted bytes.</returns>
        public static byte[] EncryptStringFixedIV(string data, byte[] key)
        {
            // The text is 18 ASCII bytes and only the first 16 form the IV, so the appended "\0"
            // never reaches it.
            return _encryptAesString(data, key, GetBytes("BRATALIN SOFTWARE" + "\0").Take(16).ToArray());
        }

        /// <summary>
        /// Encrypts the string using the given IV and saves it to a file.
        /// </summary>
        /// <param name="data">The data to encrypt;</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="iv">The encryption IV.</param>
        public static void EncryptStringWithGivenIV(string data, string filePath, byte[] key, byte[] iv)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // _encrypt alters the given IV (each zero byte becomes 49), and the file stores
                // the altered IV.
                _encrypt(data, key, stream, iv);
            }
        }

        /// <summary>
        /// Fills the encryption offset values.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="keyEncrypted">The key encrypted.</param>
        /// <param name="stream">The stream to write to.Write to the stream only if one was passed.</param>
        /// <param name="myAes">My aes.</param>
        public static void FillEncryptionOffsetValues(string data = null, byte[] keyEncrypted = null, Stream stream = null, AesCryptoServiceProvider myAes = null)
        {
            // Layout written: 10-byte signature, 4-byte key length, 4-byte IV length (both in
            // BitConverter byte order), wrapped key, IV, then ciphertext. _decrypt reads the
            // fields in this same order.
            byte[] signature = GetBytes(Signature05);
            // With no key or AES object both lengths are 0, so KeyOffset, IVOffset and DataOffset
            // all equal 18.
            int lKey = keyEncrypted == null ? 0 : keyEncrypted.Length;
            byte[] lenKey = BitConverter.GetBytes(lKey);
            int lIv = myAes == null ? 0 : myAes.IV.Length;
            byte[] lenIv = BitConverter.GetBytes(lIv);

            SignatureOffset = 0;
            KeyLenOffset = signature.Length;
            IVLenOffset = KeyLenOffset + 4;
            KeyOffset = IVLenOffset + 4;
            IVOffset = KeyOffset + lKey;
            DataOffset = IVOffset + lIv;

            // Only write to the stream if one was passed.
            if (stream != null)
            {
                // The offsets are set before this write, so they describe this layout even if
                // writing fails.
                _writeToStream(data, stream, myAes, keyEncrypted, signature, lKey, lenKey, lIv, lenIv);
            }
        }

        /// <summary>
        /// Decrypts the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string DecryptFile(string filePath, string key, string privateKey = null)
        {
            return DecryptFile(filePath, GetBytes(key), privateKey);
        }

        /// <summary>
        /// Decrypts the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string DecryptFile(string filePath, byte[] key, string privateKey)
        {
            return _decrypt(filePath, key);
        }

        /// <summary>
        /// Decrypts the old file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string DecryptOldFile(string filePath, byte[] key)
        {
            return _decryptOldFile(filePath, key);
        }

        /// <summary>
        /// Gets the bytest of a string.
        /// </summary>
        /// <param name="toBytes">string to convert.</param>
        /// <returns></returns>
        public static byte[] GetBytes(string toBytes)
        {
            return Encoding.ASCII.GetBytes(toBytes);
        }

        /// <summary>
        /// Gets the string from bytes.
        /// </summary>
        /// <param name="toString">The bytes to convert.</param>
        /// <returns></returns>
        public static string GetString(byte[] toString)
        {
            return Encoding.ASCII.GetString(toString);
        }
        #endregion

        #region "Private Methods"

        //***************************************************
        //* METHOD: encrypt
        //* PURPOSE: Encrypts the data using a specified key
        //* RETURNS: n/a
        //***************************************************
        private static void _encrypt(string data, byte[] key, Stream stream, byte[] iv = null)
        {
            if (stream == null)
            {
                throw new Exception("Encryption stream cannot be null.");
            }

            // Padding here must match _decrypt, which pads with the same flags.
            byte[] key1 = _generatePaddedKey(false, key, ForceKeyLengthUpperLimit);

            // Do this step for recovery key generation.
            if (iv != null)
            {
                using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider
                {
                    Key = key1,
                    IV = iv
                })
                {
                    // Every zero byte of the IV becomes 49, so the stored IV never contains 0x00.
                    myAes.IV = myAes.IV.Select((t, i) => t == 0 ? (byte)49 : t).ToArray();

                    // Encrypt the key
                    Rsa.FromXmlString(RsaXml); // Get RSA key
                    // The true flag selects OAEP padding; _getKey unwraps with OAEP as well. The
                    // output length equals the RSA modulus size.
                    byte[] keyEncrypted = Rsa.Encrypt(key1, true); // Generate encryption key

                    FillEncryptionOffsetValues(data, keyEncrypted, stream, myAes);

                }
            }
            else
            {
                using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider
                {
                    Key = key1,
                })
                {
                    // The provider supplies a random IV here; zero bytes are replaced as in the
                    // branch above.
                    myAes.IV = myAes.IV.Select((t, i) => t == 0 ? (byte)49 : t).ToArray();

                    // Encrypt the key
                    Rsa.FromXmlString(RsaXml); // Get RSA key
                    byte[] keyEncrypted = Rsa.Encrypt(key1, true); // Generate encryption key

                    FillEncryptionOffsetValues(data, keyEncrypted, stream, myAes);

                }
            }
        }

        /// <summary>
        /// Encrypts the data using AES.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="key">The encryption key.</param>
        /// <returns>Encrypted bytes.</returns>
        private static byte[] _encryptAesString(string data, byte[] key, byte[] iv)
        {
            // Unlike _generatePaddedKey, this always yields 32 bytes: a 16- or 24-byte key is
            // padded with '*', so it encrypts differently here than in _encrypt.
            byte[] realKey = new byte[KeyLengthUpperLimit];

            if (key.Length < KeyLengthUpperLimit)
            {
                // The key is too short - pad it.
                for (int i = 0; i < KeyLengthUpperLimit; i++)
                {
                    if (i < key.Length)
                    {
                        realKey[i] = key[i];
                    }
                    else
                    {
                        // For a 20-byte key, bytes 20 to 31 become '*'.
                        realKey[i] = (byte)'*';
                    }
                }
            }
            else if (key.Length > KeyLengthUpperLimit)
            {
                // The key is too long - get first KeyLengthUpperLimit chars
                realKey = key.Take(KeyLengthUpperLimit).ToArray();
            }
            else
            {
                // Exactly 32 bytes, so the caller's own array is used.
                realKey = key;
            }

            // Create an AES Crypto object.
            using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
            {
                // Create an encryption object.
                ICryptoTransform transform = aesProvider.CreateEncryptor(realKey, iv);

                // Create a memory stream.
                using (MemoryStream memStream = new MemoryStream())
                {
                    // Open the cyrpto stream in write mode, and create a 
                    // stream writer on top of the crypto stream.
                    using (CryptoStream cryptoStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
                    {
                        // Disposing the writer closes the crypto stream, which writes the final
                        // padded block. ToArray must come after that; a closed MemoryStream still
                        // allows it.
                        using (StreamWriter writer = new StreamWriter (cryptoStream))
                        {
                            writer.Write(data);
                        }

                        // Retrieve the encrypted bytes.
                        return memStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts the file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The encryption key.</param>
        /// <returns>Decrypted value.</returns>
        private static string _decrypt(string filePath, byte[] key)
        {
            // Signature05 is 10 ASCII bytes. The header is read field by field in the order
            // _writeToStream wrote it.
            int lSignature = GetBytes(Signature05).Length;

            // Signature is used to determine the length of the encryption key
            byte[] signature = new byte[lSignature];

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Seek to the beginning of the stream.
                stream.Seek(0, SeekOrigin.Begin);

                // Read the first bytes; they should contain the file's signature.
                stream.Read(signature, 0, lSignature);
                // The match is exact and case-sensitive, so any file not starting with Bratalin05
                // goes to the old routine, including an empty one. That routine reopens the file.
                if (!signature.SequenceEqual(GetBytes(Signature05)))
                {
                    // This is an old file - user the old decryption method on it with the signature determined offset.
                    return DecryptOldFile(filePath, key);
                }

                // The next 4 bytes contain the length of the encrypted key
                byte[] lenKey = new byte[4];
                stream.Read(lenKey, 0, 4);
                var lKey = BitConverter.ToInt32(lenKey, 0);

                // The next 4 bytes contain the length of the encrypted iv
                byte[] lenIv = new byte[4];
                stream.Read(lenIv, 0, 4);
                var lIv = BitConverter.ToInt32(lenIv, 0);

                // Read the two buffers
                byte[] encKey = new byte[lKey];
                byte[] iv = new byte[lIv];
                // The wrapped key is read only to move past it; the AES key comes from the
                // caller's key.
                stream.Read(encKey, 0, lKey);
                stream.Read(iv, 0, lIv);

                // Padded with the same flags as in _encrypt so the AES key matches.
                byte[] key1 = _generatePaddedKey(false, key, ForceKeyLengthUpperLimit);

                using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider
                {
                    Key = key1,
                    IV = iv,
                })
                {
                    // The decryptor reads from the current position, which is DataOffset after the
                    // header reads above.
                    using (CryptoStream cryptoStream = new CryptoStream(stream, myAes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                } // MyAes
            }
        }

        /// <summary>
        /// Decrypts the old file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="key">The encryption key.</param>
        /// <returns>Decrypted value.</returns>
        private static string _decryptOldFile(string filePath, byte[] key)
        {
            // Old files always use this fixed IV, the same one EncryptStringFixedIV uses.
            byte[] iv = GetBytes("BRATALIN SOFTWARE" + "\0").Take(16).ToArray();

            int lSignature = GetBytes(Signature04).Length;

            // Signature is used to determine the length of the encryption key
            byte[] signature = new byte[lSignature];

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Seek to the beginning of the stream.
                stream.Seek(0, SeekOrigin.Begin);

                // Read the first bytes; they should contain the file's signature.
                stream.Read(signature, 0, lSignature);
                // Both signatures are 10 bytes. After them the data begins at byte 154 for
                // BRATALIN04 (10 + 144) and at byte 130 otherwise (10 + 120).
                if (signature.SequenceEqual(GetBytes(Signature04)))
                {
                    stream.Seek((8 + 128 + 8), SeekOrigin.Current);
                }
                else
                {
                    stream.Seek((16 + 96 + 8), SeekOrigin.Current);
                }

                // The key is not padded here, so it must already be 16, 24 or 32 bytes, or setting
                // Key throws.
                using (AesCryptoServiceProvider myAes = new AesCryptoServiceProvider
                {
                    Key = key,
                    IV = iv
                })

                {
                    // Decrypt the file
                    using (CryptoStream cryptoStream = new CryptoStream(stream, myAes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the encryption literally.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="stream">The file stream.</param>
        /// <param name="myAes">My aes.</param>
        /// <param name="keyEncrypted">The key encrypted.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="lKey">The l key.</param>
        /// <param name="lenKey">The len key.</param>
        /// <param name="lIv">The l iv.</param>
        /// <param name="lenIv">The len iv.</param>
        private static void _writeToStream(string data, Stream stream, AesCryptoServiceProvider myAes, byte[] keyEncrypted,
            byte[] signature, int lKey, byte[] lenKey,
            int lIv, byte[] lenIv)
        {
            // Write the offset data
            stream.Write(signature, 0, signature.Length);
            // lenKey and lenIv are always 4 bytes, from BitConverter.GetBytes(int).
            stream.Write(lenKey, 0, 4);
            stream.Write(lenIv, 0, 4);
            stream.Write(keyEncrypted, 0, lKey);
            // The IV is stored in clear; only the AES key is wrapped.
            stream.Write(myAes.IV, 0, lIv);

            // Write the data
            using (CryptoStream cryptoStream = new CryptoStream(stream, myAes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                // The text is written as UTF-8. Disposing the writer closes cryptoStream and,
                // through it, the caller's stream, after the final block is written.
                using (StreamWriter writer = new StreamWriter(cryptoStream))
                {
                    writer.Write(data);
                }
            }
        }
        #endregion

        #region padded key stuff

        /// <summary>
        /// force is true here, so padding applies even when AllowKeyLengthExceptions is set. The
        /// key goes through ASCII in both directions.
        /// </summary>
        public static string GeneratePaddedKey(string key, bool forceLengthUpperLimit = false)
        {
            return GetString(_generatePaddedKey(true, GetBytes(key), forceLengthUpperLimit));
        }

        public static byte[] GeneratePaddedKey(byte[] key, bool forceLengthUpperLimit = false)
        {
            return _generatePaddedKey(true, key, forceLengthUpperLimit);
        }

        private static byte[] _generatePaddedKey(bool force, byte[] key, bool forceLengthUpperLimit = false)
        {
            // Stays null when no branch applies: lengths 16, 24 and 32 unforced, exactly 32 when
            // forced, or modifications disabled. The caller's own array is then returned, not a
            // copy.
            byte[] key1 = null;

            // force comes only from the public GeneratePaddedKey. The internal paths pad only
            // while AllowKeyLengthExceptions is false.
            bool disableKeyLengthModifications = force || !AllowKeyLengthExceptions;

            if (disableKeyLengthModifications)
            {
                // Below 16 pads to 16, unless forceLengthUpperLimit sends it to the 32-byte
                // branch. For example, "abc" gets 13 or 29 '*' appended. Above 32 is cut to the
                // first 32 bytes.
                if (key.Length < KeyLengthLowerLimit && !forceLengthUpperLimit)
                {
                    // Just pad the key to 16 characters.
                    key1 = key.Concat(Encoding.ASCII.GetBytes(new string('*', KeyLengthLowerLimit - key.Length))).ToArray();
                }
                else if (key.Length < KeyLengthUpperLimit & (forceLengthUpperLimit || key.Length > KeyLengthLowerLimit && key.Length != 24))
                {
                    // Pad the key to 32 characters; unforced, only a length that AES does not take (17 to 31, but 24).
                    key1 = key.Concat(Encoding.ASCII.GetBytes(new string('*', KeyLengthUpperLimit - key.Length))).ToArray();
                }
                else if (key.Length > KeyLengthUpperLimit)
                {
                    // The key is too long - get first 32 chars
                    key1 = key.Take(KeyLengthUpperLimit).ToArray();
                }
            }

            // Use provided key.
            return key1 ?? key;
        }

        #endregion
    }
}
