/*
 * Decrypts an encrypted stream once and then serves its plaintext line by line. On the first
 * ReadLine, the stream is copied to a uniquely named temporary file and decrypted with the key
 * given at construction. The result is wrapped in a StringReader, and the temporary file is then
 * deleted. Later calls ignore their stream and position arguments and just keep reading from that
 * reader.
 */
using Bratalin.Crypto.External;
using Bratalin.Forms;
using Bratalin.Forms.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Bratalin.Validator
{
    public class AesDecryptReader : IDecryptReader
    {
        /// <summary>
        /// Stays null until the first successful decryption; from then on it holds the whole
        /// plaintext in memory.
        /// </summary>
        TextReader _reader;

        string _key;

        public AesDecryptReader(string key)
        {
            _key = key;
        }

        public byte[] HexToByteArray(String hexString)
        {
            if (hexString.Length % 2 != 0)
            {
                throw new ApplicationException("Hex string must be multiple of 2 in length");
            }

            // For example, "0A1F" has length 4, which gives 2 bytes: 0x0A and 0x1F.
            int byteLength = hexString.Length / 2;

            byte[] ret = new byte[byteLength];

            for (int i = 0; i < byteLength; i++)
            {
                ret[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return ret;
        }

        public string ReadLine(Stream stream, ref int position)
        {
            if (_reader == null)
            {
                DoDecrypt(stream, _key);
            }

            return _reader.ReadLine();
        }

        private void DoDecrypt(Stream stream, string aesKey)
        {
            // A new GUID per call keeps concurrent readers from sharing a file.
            string baseFilePrefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string temp = baseFilePrefix + ".tmp";

            using (FileStream file = File.Create(temp))
            {
                stream.CopyTo(file);
                file.Flush();
            }

            try
            {
                var output = CryptoEntry.DecryptFile(temp, aesKey, null, false);

                _reader = new StringReader(output.ToString());
            }
            finally
            {
                // Deletion is retried with throwing off, so a locked file is left behind rather than
                // failing the read; it is done also when the key does not decrypt the file.
                X.Retry(() =>
                {
                    // The delete is attempted up to five times, with pauses of 0, 1, 2 and 3
                    // seconds between failed attempts.
                    File.Delete(temp);
                }, 5, false);
            }
        }
    }
}
