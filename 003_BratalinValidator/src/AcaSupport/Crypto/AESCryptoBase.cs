using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace AcaSupport.Crypto
{
    /// <summary>
    /// FILEPATH: AESCryptoBase.cs
    /// PURPOSE:  Provides methods to encrypt and decrypt data using AES 256 encryption and RSA keys.
    /// </summary>
    public static class AESCryptoBase
    {
        #region "Declarations"
        // Signature is used to determine whether or not this is a newer file which can be decrypted with the new decryption routine
        // Signature from old files is only used in determining the new offset to decrypt the data from
        private const string Signature05 = "Bratalin05";
        private const string Signature04 = "BRATALIN04";
        #endregion
        #region "Public Methods"

        //********************************************
        //* METHOD: DecryptFile(string filePath, string privKeyPath)
        //* PURPOSE: Returns a string that contains the decrypted data.
        //********************************************/
        public static string DecryptFile(string filePath, string privKeyPath)
        {
            // The key file holds the PKCS#8 private key as hexadecimal text, which
            // PKCS8BerDecoder.DecodePrivKey parses.
            StreamReader keyReader = new StreamReader(privKeyPath);
            string privateKey = keyReader.ReadToEnd();
            keyReader.Dispose();
            // The encrypted file is opened twice: first by GetKey to unwrap the AES key from the
            // header, then again to decrypt the data.
            return AESCrypto.DecryptFile(filePath, GetKey(filePath, privateKey), privateKey);
        }

        //********************************************
        //* METHOD: DecryptFile(string filePath, Uri privateKeyPath)
        //* PURPOSE: Returns a string that contains the decrypted data.
        //********************************************/
        public static string DecryptFile(string filePath, Uri privateKeyPath = null)
        {
            // With no Uri, GlobalPrivateKeyFile is used; if that is null too, StreamReader throws.
            StreamReader keyReader = new StreamReader(privateKeyPath == null ? AESCrypto.GlobalPrivateKeyFile : privateKeyPath.LocalPath);
            string privateKey = keyReader.ReadToEnd();
            keyReader.Dispose();
            return AESCrypto.DecryptFile(filePath, GetKey(filePath, privateKey), privateKey);
        }

        /// <summary>
        /// Gets the key from the rsa algorithm.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="privateKeyPath">The path to the private key.</param>
        /// <returns></returns>
        public static string GetKey(string filePath, Uri privateKeyPath = null)
        {
            StreamReader keyReader = new StreamReader(privateKeyPath == null ? AESCrypto.GlobalPrivateKeyFile : privateKeyPath.LocalPath);
            return _getKey(filePath, keyReader.ReadToEnd());
        }

        /// <summary>
        /// Gets the key from the rsa algorithm.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="privkey">The private key as text.</param>
        /// <returns></returns>
        public static string GetKey(string filePath, string privkey)
        {
            return _getKey(filePath, privkey);
        }

        #endregion
        #region "Private Methods"

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="privkey">The privkey file.</param>
        /// <returns></returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Private Key data is incorrect.</exception>
        private static string _getKey(string filePath, string privkey)
        {
            // Fixed at 128 bytes. A Bratalin05 key length over 128 makes Read throw. A shorter one
            // leaves trailing zeros, which are passed to Decrypt too.
            byte[] byteArray = new byte[128];

            // Open the encrypted file and extract the encrypted key
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] signature = new byte[Signature05.Length];
                stream.Read(signature, 0, signature.Length);
                int len = 128;

                // Both signatures are 10 ASCII bytes, so Encoding.Default gives the same text
                // here.
                if (Encoding.Default.GetString(signature) == Signature05)
                {
                    byte[] lenKey = new byte[4];
                    stream.Read(lenKey, 0, 4);
                    len = BitConverter.ToInt32(lenKey, 0);
                    // Skips the 4-byte IV length; the wrapped key follows at byte 18.
                    stream.Seek(4, SeekOrigin.Current);

                    stream.Read(byteArray, 0, len);
                }
                else if (Encoding.Default.GetString(signature) == Signature04)
                {
                    // The old method did not use the offset data.
                    stream.Seek(16, SeekOrigin.Current);
                    // In BRATALIN04 files the wrapped key is read as 128 bytes starting at byte
                    // 26.
                    stream.Read(byteArray, 0, len);
                }
                else
                {
                    // With no known signature, the wrapped key is taken as the first 128 bytes of
                    // the file.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(byteArray, 0, 128);
                }
            }

            // Get the RSA key and decrypt the encryption key
            PKCS8BerDecoder alg = new PKCS8BerDecoder();
            // Returns RSAKeyValue XML built from the decoded integers.
            string privateKey = alg.DecodePrivKey(privkey);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

            try
            {
                rsa.FromXmlString(privateKey);
            }
            catch (Exception ex)
            {
                // Any parse error is rethrown as one exception type for a bad key file.
                throw new CryptographicException("Private Key data is incorrect.", ex);
            }

            // The key is 128 bytes long
            byte[] realKey = rsa.Decrypt(byteArray, true);

            // Unwrapped with OAEP, matching Rsa.Encrypt(key1, true) in AESCrypto. The key passes
            // through Encoding.Default here and ASCII in AESCrypto, so only bytes below 0x80 come
            // back unchanged.
            return Encoding.Default.GetString(realKey);
        }
        #endregion

    }

    /// <summary>
    /// uses Abstract Syntax Notation One to decode the BER bytes  (X.690)
    /// </summary>
    public class PKCS8BerDecoder
    {
        /// <summary>
        /// Only the first two are tags. MIN_SIZE and MAX_SIZE are byte values compared in decode.
        /// </summary>
        enum BYTE_VALUES : byte { ASN = 0x30, OBJECT_IDENTIFIER = 0x06, MIN_SIZE = 0x00, MAX_SIZE = 0xFF }
        private List<byte> byteList = new List<byte>();
        /// <summary>
        /// Read position shared by all helpers. It is never reset, so one instance decodes one key.
        /// </summary>
        private int byteListPos;

        /// <summary>
        /// Decodes the priv key.
        /// </summary>
        /// <param name="hexEncodedString">The hexadecimal encoded string.</param>
        /// <returns></returns>
        public string DecodePrivKey(string hexEncodedString)
        {
            // convert the HEXADECIMAL PAYLOAD to binary.
            List<byte> byteArray = new List<byte>();
            // The input must be an even count of hex digits with no whitespace or line breaks;
            // otherwise Substring or Convert.ToByte throws.
            for (int start = 0; start < hexEncodedString.Length; start += 2)
            {
                byte val = Convert.ToByte(hexEncodedString.Substring(start, 2), 16); // Convert to byte from Hex
                byteArray.Add(val);
            }

            return DecodePrivKey(byteArray.ToArray());
        }

        /// <summary>
        /// Decodes the priv key.
        /// </summary>
        /// <param name="byteArray">The byte array.</param>
        /// <returns></returns>
        public string DecodePrivKey(byte[] byteArray)
        {
            byteList = byteArray.ToList();

            int len = 0;
            // Walks PKCS#8: outer SEQUENCE, version, algorithm SEQUENCE with its OID and optional
            // NULL, then the key container and the inner RSAPrivateKey SEQUENCE with its version.
            // This leaves the position at the modulus.
            berInit(ref len);       // should be the entire byte count
            berDecodeUnsigned();    // version

            // omoc starts as the algorithm SEQUENCE length and drops by each byte berDecode reads.
            // For example, length 13 with a 9-byte OID (11 bytes with tag and length) leaves 2, so
            // the 2-byte NULL is read.
            int omoc = 0; berInit(ref omoc);
            berDecode(ref omoc);    // OBJ ID
            if (omoc != 0) berDecodeNull();

            int keylen = 0;
            // Reads the container's tag and length; the length is not used afterwards.
            berInit(ref keylen);    // see RFC 3447, Section A.1.1 : Should be the entire remainder, but missing some bytes, apparently

            berInit(ref keylen);    // see RFC 3447, Section A.1.1
            berDecodeUnsigned();    // Unknown.

            return decodePrivKey();
        }

        /// <summary>
        /// BERs the initialize.
        /// </summary>
        /// <param name="len">The length.</param>
        private void berInit(ref int len)
        {
            byte b = 0;
            // Returns early only when no byte is left; any tag value is consumed as if it were a
            // SEQUENCE.
            if (!get(ref b) && b != (byte)BYTE_VALUES.ASN)
            {
                return;
            }

            berLengthDecode(ref len);
        }

        /// <summary>
        /// BERs the length decode.
        /// </summary>
        /// <param name="len">The length.</param>
        /// <returns></returns>
        private bool berLengthDecode(ref int len)
        {
            byte b = 0;
            if (!get(ref b))
                return false;

            // Short form: a byte below 0x80 is the length itself.
            if ((b & 0x80) == 0)
            {
                len = b;
                return true;
            }

            // Long form: the low 7 bits give the count of big-endian length bytes, so 0x82 0x01
            // 0x00 is 256. A count of zero (0x80, indefinite length) is rejected.
            uint lenbytes = (uint)(b ^ 0x80);
            if (lenbytes == 0)
                return false;

            len = 0;
            while (lenbytes-- > 0)
            {
                if (!get(ref b))
                    return false;
                len = (len << 8) | b;
            }

            return true;
        }

        /// <summary>
        /// BERs the length decode.
        /// </summary>
        /// <param name="len">The length.</param>
        /// <param name="len2">The length2.</param>
        /// <returns></returns>
        private bool berLengthDecode(ref int len, ref int len2)
        {
            byte b = 0;
            // Same as above, but the first byte read is also counted against len2.
            if (!get(ref b, ref len2))
                return false;

            if ((b & 0x80) == 0)
            {
                len = b;
                return true;
            }

            uint lenbytes = (uint)(b ^ 0x80);
            if (lenbytes == 0)
                return false;

            len = 0;
            while (lenbytes-- > 0)
            {
                if (!get(ref b))
                    return false;
                len = (len << 8) | b;
            }

            return true;
        }

        /// <summary>
        /// BERs the decode unsigned.
        /// </summary>
        private void berDecodeUnsigned()
        {
            // Reads the tag, length and content, then discards the value; it only moves the
            // position. Content past the end throws from the List indexer.
            byte b = 0;
            if (!get(ref b))
                return;

            int len = 0;
            berLengthDecode(ref len);

            byte[] val = new byte[len];
            for (int i = 0; i < len; ++i)
            {
                val[i] = byteList[byteListPos++];
            }
        }

        /// <summary>
        /// BERs the decode.
        /// </summary>
        /// <param name="secLen">Length of the sec.</param>
        private void berDecode(ref int secLen)
        {
            byte b = 0;
            if (!get(ref b, ref secLen))
                return;
            // Stops after the tag byte if it is not an OBJECT IDENTIFIER.
            if (b != (byte)BYTE_VALUES.OBJECT_IDENTIFIER)
                return;

            int len = 0;
            berLengthDecode(ref len, ref secLen);
            if (len < 1)
                return;

            if (!get(ref b, ref secLen))
                return;
            --len;

            List<int> toid = new List<int>();
            // The first OID byte packs the first two arcs as 40 * first + second, so 42 gives 1
            // and 2.
            toid.Add(b / 40);
            toid.Add(b % 40);

            while (len > 0)
            {
                int v = 0;
                // Each later arc is base-128; l is the number of bytes it took.
                int l = DecodeValue(ref v, ref secLen);
                if (l > len)
                {
                    return;
                }
                toid.Add(v);
                len -= l;
            }
        }

        /// <summary>
        /// Decodes the value.
        /// </summary>
        /// <param name="v">The .</param>
        /// <param name="len">The length.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        private int DecodeValue(ref int v, ref int len)
        {
            byte b = 0;
            int l = 0;
            v = 0;
            do
            {
                if (!get(ref b, ref len))
                {
                    throw new Exception(string.Format("BER encoding failed on byte position {0}.", byteListPos));
                }
                ++l;
                // Seven bits per byte, and a set high bit means more bytes follow: 0x86 0x48 gives
                // 6 * 128 + 72 = 840.
                v <<= 7;
                v += b & 0x7F;
            } while ((b & 0x80) != 0);

            return l;
        }

        /// <summary>
        /// BERs the decode null.
        /// </summary>
        private void berDecodeNull()
        {
            byte b = 0;
            if (!get(ref b))
                return;
            // The tag byte is consumed either way; the length is read only for NULL (tag 5).
            if (b != 5)
                return;

            int len = 0;
            if (berLengthDecode(ref len))
                len = 0;
        }

        /// <summary>
        /// BERs the decode priv key.
        /// </summary>
        /// <returns></returns>
        private List<byte> berDecodePrivKey()
        {
            int len = 0;
            // Each integer is read by consuming one tag byte and its length, then len content
            // bytes.
            berInit(ref len);
            return decode(len, 1);
        }

        /// <summary>
        /// Decodes the specified length.
        /// </summary>
        /// <param name="len">The length.</param>
        /// <param name="signedness">The signedness.</param>
        /// <returns></returns>
        private List<byte> decode(int len, int signedness = 1)
        {
            List<byte> intList = new List<byte>();

            byte b = 0;
            // peek does not move the position.
            peek(ref b);

            // If signed, we have to strip out the zeroes
            int isSigned = ((signedness == 1) && ((int)(b & 0x80) > 0)) ? 1 : 0;

            while ((len > 0) &&
                   ((isSigned == 1) ? (b == (int)BYTE_VALUES.MIN_SIZE) : (b == (int)BYTE_VALUES.MAX_SIZE)))
            {
                skip(1);
                --len;
                peek(ref b);
            }

            for (int i = len; i > 0; --i)
            {
                get(ref b);
                intList.Add(b);
            }

            return (intList);
        }

        /// <summary>
        /// Decodes the priv key.
        /// </summary>
        /// <returns></returns>
        private string decodePrivKey()
        {
            // Fields come in RSAPrivateKey order: modulus, public exponent, private exponent, p,
            // q, dp, dq, coefficient.
            List<byte> modulus = berDecodePrivKey();
            // A DER INTEGER with its top bit set carries a leading 0x00. Removing it when the
            // count is odd turns a 129-byte modulus into 128 bytes.
            if (modulus[0] == 0 && modulus.Count % 2 == 1)
            {
                modulus.RemoveAt(0); // Remove the first byte.
            }

            string modulusData = Convert.ToBase64String(modulus.ToArray());

            List<byte> exponent = berDecodePrivKey();
            // The Count > 1 test keeps a one-byte exponent from being emptied.
            if (exponent[0] == 0 && exponent.Count > 1 && exponent.Count % 2 == 1)
            {
                exponent.RemoveAt(0); // Remove the first byte.
            }

            string exponentData = Convert.ToBase64String(exponent.ToArray());

            List<byte> privExponent = berDecodePrivKey();
            if (privExponent[0] == 0 && privExponent.Count % 2 == 1)
            {
                privExponent.RemoveAt(0); // Remove the first byte.
            }

            string privExponentData = Convert.ToBase64String(privExponent.ToArray());

            List<byte> primeP = berDecodePrivKey();
            if (primeP[0] == 0 && primeP.Count % 2 == 1)
            {
                primeP.RemoveAt(0); // Remove the first byte.
            }

            string primePData = Convert.ToBase64String(primeP.ToArray());

            List<byte> primeQ = berDecodePrivKey();
            if (primeQ[0] == 0 && primeQ.Count % 2 == 1)
            {
                primeQ.RemoveAt(0); // Remove the first byte.
            }

            string primeQData = Convert.ToBase64String(primeQ.ToArray());

            List<byte> primeExponentP = berDecodePrivKey();
            if (primeExponentP[0] == 0 && primeExponentP.Count % 2 == 1)
            {
                primeExponentP.RemoveAt(0); // Remove the first byte.
            }

            string primeExponentPData = Convert.ToBase64String(primeExponentP.ToArray());

            List<byte> primeExponentQ = berDecodePrivKey();
            if (primeExponentQ[0] == 0 && primeExponentQ.Count % 2 == 1)
            {
                primeExponentQ.RemoveAt(0); // Remove the first byte.
            }

            string primeExponentQData = Convert.ToBase64String(primeExponentQ.ToArray());

            List<byte> coef = berDecodePrivKey();
            if (coef[0] == 0 && coef.Count % 2 == 1)
            {
                coef.RemoveAt(0); // Remove the first byte.
            }

            string coefData = Convert.ToBase64String(coef.ToArray());

            // Placeholders map by index, so D takes {7} although it was decoded third;
            // FromXmlString reads the elements by name.
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                modulusData, exponentData, primePData, primeQData, primeExponentPData, primeExponentQData, coefData, privExponentData);
        }

        /// <summary>
        /// Gets the specified b.
        /// </summary>
        /// <param name="b">The .</param>
        /// <returns></returns>
        private bool get(ref byte b)
        {
            // Returns false at the end of the data instead of throwing, and leaves b unchanged.
            if (byteListPos >= this.byteList.Count)
            {
                return false;
            }

            b = byteList[byteListPos++];
            return true;
        }

        /// <summary>
        /// Gets the specified b.
        /// </summary>
        /// <param name="b">The .</param>
        /// <param name="len">The length.</param>
        /// <returns></returns>
        private bool get(ref byte b, ref int len)
        {
            if (byteListPos >= this.byteList.Count)
            {
                return false;
            }

            b = byteList[byteListPos++];
            // len counts down the bytes left in the caller's section.
            --len;
            return true;
        }

        /// <summary>
        /// Peeks the specified b.
        /// </summary>
        /// <param name="b">The .</param>
        /// <returns></returns>
        private bool peek(ref byte b)
        {
            if (byteListPos >= this.byteList.Count)
                return false;

            b = byteList[byteListPos];
            return true;
        }

        /// <summary>
        /// Skips the specified amount.
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <returns></returns>
        private bool skip(int amount)
        {
            if ((byteListPos >= this.byteList.Count) && ((byteListPos + amount) >= this.byteList.Count))
                return false;

            byteListPos += amount;
            return true;
        }
    }
}
