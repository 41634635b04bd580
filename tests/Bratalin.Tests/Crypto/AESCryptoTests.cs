/*
 * Exercises the static AESCrypto wrapper in three ways: a line-by-line write and read round trip,
 * the mode each call needs, and reading an RSA-wrapped AES key block placed after a plain prefix.
 * Each test gets its own temporary folder. Dispose closes the wrapper and deletes the folder, so
 * no file or open session carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Bratalin.Crypto;
using Xunit;
using FileMode = Bratalin.Crypto.FileMode;

namespace Bratalin.Tests.Crypto
{
    /// <summary>
    /// Bratalin.Crypto.AESCrypto over the native library (under Mono the stand-in from stubs/aescrypto).
    /// One class, because the wrapper keeps its state in statics.
    /// </summary>
    public class AESCryptoTests : IDisposable
    {
        // public half of data/aescrypto/private_key.hex
        private const string PublicKey = "<RSAKeyValue><Modulus>nx91tzShqAz2UUYLCJHN5l98iVh6GwywwHw6d5b+4H5EK5SL4oRTq4a+JSAcP1wC0SIcoSkCRmPHSfnz8yvPZkyawdWL6MQ7JBWWY/SeHHtmblPadytHWc55zNi9ssaMW+XdQrrzLFOK2Jb6S1Pl1eN3po5AdbAJXwqTZNYGVN8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "aescrypto-" + Guid.NewGuid().ToString("N"));

        public AESCryptoTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Close runs first, even when a test failed midway, so a session the test left open
            // ends before the folder is removed.
            AESCrypto.Close();
            Directory.Delete(_dir, true);
        }

        private string WriteLines(string password, params string[] lines)
        {
            // Every call writes the same lines.aes in this test's folder. The wrapper is closed
            // before the path is returned, so the caller can Init again for reading.
            string file = Path.Combine(_dir, "lines.aes");
            AESCrypto.Init(file, password, FileMode.Write);
            foreach (string line in lines)
            {
                AESCrypto.Encrypt(line);
            }
            AESCrypto.Close();
            return file;
        }

        [Fact]
        public void LinesWrittenWithAPasswordReadBackUntilEof()
        {
            // An empty line and non-ASCII letters are included to show that both come back
            // unchanged.
            string[] lines = { "W-2 0001 Federal Wages 1000.00", "", "Jos\u00e9 M\u00fcller" };
            string file = WriteLines("secret", lines);
            Assert.DoesNotContain("Federal", File.ReadAllText(file));

            AESCrypto.Init(file, "secret", FileMode.Read);
            var read = new List<string>();
            // Reading stops at DecryptEOF. The equality check then proves the line count, the
            // order and the empty line were all kept.
            while (!AESCrypto.DecryptEOF())
            {
                read.Add(AESCrypto.Decrypt());
            }
            Assert.Equal(lines, read);
        }

        [Fact]
        public void EncryptNeedsWriteModeAndDecryptReadMode()
        {
            string file = WriteLines("secret", "line");

            // Each mismatched call must throw a plain Exception, and the wrapper is closed between
            // the two Init calls.
            AESCrypto.Init(file, "secret", FileMode.Read);
            Assert.Throws<Exception>(() => AESCrypto.Encrypt("other"));
            AESCrypto.Close();
            AESCrypto.Init(file, "secret", FileMode.Write);
            Assert.Throws<Exception>(() => AESCrypto.Decrypt());
        }

        [Fact]
        public void GetKeyAndDecryptFileToBufferReadTheKeyBlockAtTheOffset()
        {
            // Sixteen ASCII characters give a 16-byte, AES-128 key.
            const string key = "0123456789ABCDEF";
            const string text = "<AtrxReport><Form Name=\"W-2_SSA\" EName=\"Jos\u00e9\"/></AtrxReport>";
            byte[] prefix = Encoding.ASCII.GetBytes("plain header\r\n");
            string file = Path.Combine(_dir, "block.bin");
            using (var rsa = new RSACryptoServiceProvider())
            using (var aes = Aes.Create())
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                rsa.FromXmlString(PublicKey);
                aes.Key = Encoding.ASCII.GetBytes(key);
                byte[] encryptedKey = rsa.Encrypt(aes.Key, true);
                byte[] plain = Encoding.UTF8.GetBytes(text);
                // The file is laid out in this order: the prefix, the ASCII marker Bratalin05, the
                // lengths of the wrapped key and the IV as 4-byte little-endian ints, the
                // OAEP-wrapped key, the IV, and the CBC ciphertext of the UTF-8 text.
                writer.Write(prefix);
                writer.Write(Encoding.ASCII.GetBytes("Bratalin05"));
                writer.Write(encryptedKey.Length);
                writer.Write(aes.IV.Length);
                writer.Write(encryptedKey);
                writer.Write(aes.IV);
                writer.Write(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
            string privateKey = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "aescrypto", "private_key.hex");

            // The offset equals the prefix length, so reading starts exactly at the marker.
            Assert.Equal(key, AESCrypto.GetKey(file, prefix.Length, privateKey));
            Assert.Equal(text, AESCrypto.DecryptFileToBuffer(file, prefix.Length, privateKey));
            // At offset 0 the reader meets the plain header instead of the marker, so it must fail
            // with this message.
            Assert.Contains("no Bratalin05 key block", Assert.Throws<Exception>(() => AESCrypto.GetKey(file, 0, privateKey)).Message);
        }
    }
}
