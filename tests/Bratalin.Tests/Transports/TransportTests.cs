/*
 * Runs the validator start against each kind of transport and checks which provider
 * TransportProviderBase.Load picks and what the run prints and returns. Make turns a kind name
 * into a path, either in the shared sample folders or as a file written into a temp folder owned
 * by the test instance. Start then runs the w2.vs script on that path with the fixed EIN and any
 * options. The crypto tests call AESCrypto and CryptoEntry directly. Dispose clears the static
 * private key file and removes the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AcaSupport.Crypto;
using Bratalin.Crypto.External;
using Bratalin.Tests.Validator;
using Bratalin.Validator;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Bratalin.Tests.Transports
{
    /// <summary>
    /// Every kind of transport through the provider factory and the start, made from the Windows-layout
    /// sample (encrypted ones with AcaSupport.Crypto.AESCrypto), and the crypto entry points as library
    /// calls. One class, because AESCrypto keeps the private key file in a static.
    /// </summary>
    public class TransportTests : IDisposable
    {
        /// <summary>
        /// The same key encrypts every sample in Make and is passed as --aes-key; the wrong-key
        /// cases change only its last character.
        /// </summary>
        private const string Key = "0123456789ABCDEF";
        /// <summary>
        /// Passed both to TransportProviderBase.Load and as the third argument in Start.
        /// </summary>
        private const string Ein = "12-3456789";

        /// <summary>
        /// The transports folder sits beside the validator data folder, not inside it.
        /// </summary>
        private static readonly string Data = Path.Combine(Path.GetDirectoryName(ValidatorRun.Data), "transports");
        private static readonly string SampleWin = Path.Combine(ValidatorRun.Data, "sample_win");

        /// <summary>
        /// A new Guid per test instance keeps tests from sharing or overwriting each other's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "transports-" + Guid.NewGuid().ToString("N"));

        public TransportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Cleared before the delete, so it is reset even if deleting the folder throws.
            AESCrypto.GlobalPrivateKeyFile = null;
            // The recursive delete also removes the zip, key and .aes files the tests write here.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Overwrites any file of the same name, which the crypto test relies on when it rewrites
        /// text.aes.
        /// </summary>
        private string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private string EncryptedTransport(string data)
        {
            // The base64 ciphertext goes into the data attribute of a single AtrxReport; the
            // empty-data case passes an empty string to reach the empty-data error.
            return Write("transport.xml", Encoding.UTF8.GetBytes("<AtrxReports>\n  <AtrxReport data=\"" + data + "\"/>\n</AtrxReports>\n"));
        }

        private string Make(string kind)
        {
            // Read for every kind, even the ones that do not use it, so a missing w2.afh fails
            // every case.
            var afh = File.ReadAllBytes(Path.Combine(Data, "w2.afh"));
            switch (kind)
            {
                case "transport.xml": return EncryptedTransport(AESCrypto.Encrypt(File.ReadAllText(Path.Combine(SampleWin, "payroll.xml")), Key));
                // Writes transport.xml into the temp folder but returns the folder, so the
                // provider has to find the file inside it.
                case "folder": EncryptedTransport(AESCrypto.Encrypt(File.ReadAllText(Path.Combine(SampleWin, "payroll.xml")), Key)); return _dir;
                case "afh": return Path.Combine(Data, "w2.afh");
                // the header stays plain, the body after it is encrypted
                case "afh-aes": return Write("w2.afh", afh.Take(24).Concat(Convert.FromBase64String(AESCrypto.Encrypt(Encoding.UTF8.GetString(afh, 24, afh.Length - 24), Key))).ToArray());
                // Zips the Windows sample folder without recursion or a file filter into the temp
                // folder, then returns that zip.
                case "zip": new FastZip().CreateZip(Path.Combine(_dir, "w2.zip"), SampleWin, false, null); return Path.Combine(_dir, "w2.zip");
                case "sample_enc": return Path.Combine(Data, "sample_enc");
                case "empty-data": return EncryptedTransport("");
                // Keeps the first 24 bytes but replaces the body with a version line of 1.50,
                // which the reader rejects as older than 1.72.
                case "old.afh": return Write("old.afh", afh.Take(24).Concat(Encoding.ASCII.GetBytes("S\tAtrxReport\t1.50\n")).ToArray());
                // The folder is still empty here because nothing has been written to it yet in
                // this test.
                case "empty-folder": return _dir;
                // Any other kind names a path that does not exist in the temp folder, such as
                // "missing".
                default: return Path.Combine(_dir, kind);
            }
        }

        private static ValidatorRun Start(string path, params string[] options)
        {
            // The run is built with an empty script; Run gets the w2.vs path, the transport path
            // and the EIN, followed by the options.
            using (var run = new ValidatorRun(""))
            {
                return run.Run(new[] { Path.Combine(ValidatorRun.Data, "w2.vs"), path, Ein }.Concat(options).ToArray());
            }
        }

        [Theory]
        [InlineData("transport.xml", Key, "EncryptedCompundFileTransportProvider")]
        [InlineData("folder", Key, "FolderWithTransportXmlTransportProvider")]
        [InlineData("afh", null, "AfhFileTransportProvider")]
        [InlineData("afh-aes", Key, "AfhFileTransportProvider")]
        [InlineData("zip", null, "ZipTransportProvider")]
        public void EveryKindGivesTheSameErrorsForTheSameData(string kind, string key, string provider)
        {
            var path = Make(kind);
            // Provider choice is checked directly first, so a wrong provider fails before the
            // output comparison.
            Assert.Equal(provider, TransportProviderBase.Load(path, Ein, key).GetType().Name);

            // the key given as text, or (for the folder) in a key file
            var keyArg = kind == "folder" ? Write("aes.key", Encoding.ASCII.GetBytes(Key + "\n")) : key;
            // Plain kinds get no --aes-key option at all, not an empty one.
            var run = Start(path, key == null ? new string[0] : new[] { "--aes-key", keyArg });
            // Exit code 1 comes from the error line, not the warning, and stderr stays empty.
            Assert.Equal((1, "W-2 rows: 2\nW-2 state wages: 1000.00\n"
                             + "Error[w2.vs:19] Withheld 1200.00 exceeds wages 1000.00 - https://example.com/help/withheld\n"
                             + "Warn[w2.vs:28] W-3 state wages differ from the W-2 total - https://example.com/help/w3\n", ""),
                         (run.Code, run.Out, run.Err));
        }

        [Fact]
        public void MacFolderFormNamesLoseTheTopPaySuffix()
        {
            // A plain-XML file named .transport.zip in the folder; loading the folder without a
            // key must strip the _Top_Pay suffix and leave W-2.
            Write("acme.transport.zip", Encoding.UTF8.GetBytes("<AtrxReports>\n  <AtrxReport>\n    <Form Name=\"W-2_Top_Pay\"/>\n    <RptPage>\n"
                + "      <RptField Name=\"SSN\" ItemNum=\"1\" Value=\"123-45-6789\"/>\n    </RptPage>\n  </AtrxReport>\n</AtrxReports>\n"));
            Assert.Equal(new[] { "W-2" }, TransportProviderBase.Load(_dir, Ein, null).Load(null).Forms.Select(x => x.Name));
        }

        [Theory]
        [InlineData("sample_enc", "0123456789ABCDEX", "sample_enc: the AES key does not decrypt it")]
        [InlineData("sample_enc", null, "sample_enc: No AES key given to decrypt the transport.")]
        [InlineData("afh-aes", "0123456789ABCDEX", "w2.afh: ")]
        [InlineData("empty-data", Key, "Data is empty on line UNKNOWN")]
        [InlineData("old.afh", null, "old.afh: Unable to read versions previous to 1.72")]
        [InlineData("empty-folder", null, ": not a transport folder, transport.xml, folder holding transport.xml, AFH history file or zip archive")]
        [InlineData("missing", null, "missing")]
        public void UnreadableTransportsExitWithATransportError(string kind, string key, string message)
        {
            // Every unreadable kind goes through the same start and must give exit code 3 with
            // nothing on stdout.
            var run = Start(Make(kind), key == null ? new string[0] : new[] { "--aes-key", key });
            Assert.Equal((3, ""), (run.Code, run.Out));
            Assert.StartsWith("Transport error: ", run.Err);
            Assert.Contains(message, run.Err);
            // Decrypting sample_enc must leave no temp file in the shared data folder, even when
            // it fails.
            Assert.False(File.Exists(Path.Combine(Data, "sample_enc", "temp")));
        }

        [Fact]
        public void AesCryptoEncryptsAStringOrFileThatDecryptsWithTheSameKey()
        {
            const string text = "<AtrxReport Version=\"1\">Jos\u00e9</AtrxReport>";
            // Encrypt returns base64, so the decoded bytes written here are the raw form
            // DecryptFile reads.
            var file = Write("text.aes", Convert.FromBase64String(AESCrypto.Encrypt(text, Key)));
            Assert.Equal(text, AESCrypto.DecryptFile(file, Key));

            // EncryptToFile writes the file itself, and CryptoEntry reads it back with the text
            // key and no private key.
            AESCrypto.EncryptToFile(text, file, Key);
            Assert.Equal(text, CryptoEntry.DecryptFile(file, Key, null, false));

            // the fixed-IV string is what the old-file decryption reads after its 130-byte header
            Write("text.aes", new byte[130].Concat(AESCrypto.EncryptString(text, Key + Key)).ToArray());
            Assert.Equal(text, AESCrypto.DecryptFile(file, Key + Key));

            // a key of a length AES does not take (20) is padded to 32
            Write("text.aes", Convert.FromBase64String(AESCrypto.Encrypt(text, Key + "GHIJ")));
            Assert.Equal(text, AESCrypto.DecryptFile(file, Key + "GHIJ"));
        }

        [Fact]
        public void WithoutAnAesKeyTheKeyIsRecoveredWithThePrivateKeyFile()
        {
            var privateKey = Path.Combine(Path.GetDirectoryName(ValidatorRun.Data), "aescrypto", "private_key.hex");
            var file = Path.Combine(_dir, "text.aes");
            // Written with the plain key; the wrapped-key bytes are then overwritten below.
            AESCrypto.EncryptToFile("text", file, Key);
            // the AES key wrapped for the test's key pair in place of the built-in public key
            var bytes = File.ReadAllBytes(file);
            using (var rsa = new RSACryptoServiceProvider())
            {
                // PKCS8BerDecoder turns the hex private key into the XML form that
                // RSACryptoServiceProvider loads.
                rsa.FromXmlString(new PKCS8BerDecoder().DecodePrivKey(File.ReadAllText(privateKey)));
                // Encrypts the ASCII key with OAEP padding and copies the result over the file
                // bytes from offset 18.
                rsa.Encrypt(Encoding.ASCII.GetBytes(Key), true).CopyTo(bytes, 18);
            }
            File.WriteAllBytes(file, bytes);

            // Must be set before DecryptionKey is built with no key, so it falls back to the
            // private key file.
            AESCrypto.GlobalPrivateKeyFile = privateKey;
            var key = new DecryptionKey(null);
            key.VerifyIsValid();
            Assert.Equal(Key, key.GetKey(file));
            // CryptoEntry gets the private key as text rather than a path, and must still recover
            // the same plain text.
            Assert.Equal("text", CryptoEntry.DecryptFile(file, null, File.ReadAllText(privateKey), false));
        }
    }
}
