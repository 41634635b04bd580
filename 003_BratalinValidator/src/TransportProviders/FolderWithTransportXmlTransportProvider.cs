/*
 * Accepts a directory, finds the transport file in it and hands all work to an
 * EncryptedCompundFileTransportProvider built for that file, so Load and SetHeader act exactly as
 * they do on the file itself. The file is looked up as transport.xml first, then as an .xml file
 * whose start matches "<AtrxReports".
 */
using System.IO;
using System.Linq;
using Bratalin.Crypto.External;

namespace Bratalin.Validator.TransportProviders
{
    public sealed class FolderWithTransportXmlTransportProvider : XmlTransportProvider
    {
        public string TransportPath
        {
            get;
        }

        private readonly EncryptedCompundFileTransportProvider _cached;
        public FolderWithTransportXmlTransportProvider(string path, string ein, string aesKey)
                : this(path, ein, new DecryptionKey(aesKey))
        {
        }

        public FolderWithTransportXmlTransportProvider(string path, string ein, DecryptionKey decryptionKey)
                : base(path, ein)
        {
            // File.GetAttributes throws for a missing path; an existing plain file is rejected
            // below.
            var attr = File.GetAttributes(path);
            if (!attr.HasFlag(FileAttributes.Directory))
            {
                throw new UnsupportedTransportException(Path, "Not a directory");
            }

            // Runs after the directory check, since it lists files under Path.
            TransportPath = GetTransportFilePath();

            if (string.IsNullOrWhiteSpace(TransportPath))
            {
                throw new UnsupportedTransportException(path, "No transport file found");
            }

            decryptionKey.VerifyIsValid();
            // The key is verified here and again in the inner constructor, which also repeats its
            // own file checks on TransportPath.
            _cached = new EncryptedCompundFileTransportProvider(TransportPath, Ein, decryptionKey);
        }

        public override Transport Load()
        {
            return _cached.Load();
        }

        public override void SetHeader(string path)
        {
            _cached.SetHeader(path);
        }

        private string GetTransportFilePath()
        {
            // Directory.GetFiles returns full paths; FirstOrDefault gives null on no match, which
            // the caller's blank check catches.
            string transportPath = System.IO.Directory.GetFiles(Path, "transport.xml").FirstOrDefault();

            if (string.IsNullOrWhiteSpace(transportPath))
            {
                // 12 is the length of the compared text, which stops before the closing bracket of
                // the root tag.
                transportPath = System.IO.Directory.GetFiles(Path, "*.xml").Where(file => _getFileBytes(file, 12) == "<AtrxReports").FirstOrDefault();
            }

            return transportPath;
        }
    }
}
