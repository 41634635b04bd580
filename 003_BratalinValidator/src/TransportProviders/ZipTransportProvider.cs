/*
 * Opens the archive only to confirm that it is a zip. On the first Load it extracts the archive to
 * a fresh temporary folder and hands that folder to TransportProviderBase.Load to find the
 * provider for its contents. It keeps the transport that provider returns and reuses it on later
 * calls. The folder is removed whether loading succeeds or throws, and a header set through
 * SetHeader replaces the transport's own on each Load.
 */
using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace Bratalin.Validator.TransportProviders
{
    /// <summary>
    /// A zip archive holding a transport's files: they are extracted to a temporary folder and read by
    /// the provider that recognises that folder.
    /// </summary>
    public sealed class ZipTransportProvider : TransportProvider
    {
        private XmlDocument _header;
        private Transport _transport;

        public ZipTransportProvider(string path, string ein, string aesKey)
                : base(path, ein, aesKey)
        {
            if (!File.Exists(path))
            {
                throw new UnsupportedTransportException(path, "Not a file");
            }
            try
            {
                // Opening and disposing the archive at once is the whole format check. A
                // ZipException becomes UnsupportedTransportException, so the caller moves on to
                // the next provider.
                using (new ZipFile(path))
                {
                }
            }
            catch (ZipException)
            {
                throw new UnsupportedTransportException(path, "Not a zip archive");
            }
        }

        public override Transport Load()
        {
            if (_transport == null)
            {
                // A new GUID for each extraction keeps separate loads from sharing a folder.
                string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                try
                {
                    new FastZip().ExtractZip(Path, folder, null);
                    // The cast yields null when the folder holds nothing a TransportProvider can
                    // read, and that case is reported against the archive's own path.
                    var provider = TransportProviderBase.Load(folder, Ein, AesKey) as TransportProvider;
                    if (provider == null)
                    {
                        throw new UnsupportedTransportException(Path, "The archive holds no transport.");
                    }
                    _transport = provider.Load();
                }
                finally
                {
                    if (Directory.Exists(folder))
                    {
                        X.Retry(() => Directory.Delete(folder, true), 5, false);
                    }
                }
            }
            // This runs outside the cached block, so a header set after the first Load still takes
            // effect. With no header set, the extracted transport keeps its own.
            _transport.Header = _header ?? _transport.Header;
            return _transport;
        }

        public override void SetHeader(string path)
        {
            _header = new XmlDocument();
            _header.Load(path);
        }
    }
}
