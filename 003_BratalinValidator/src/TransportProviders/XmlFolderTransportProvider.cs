/*
 * Reads unencrypted transport XML directly from a directory. The constructor chooses the input
 * once: the .xml files whose start matches "<AtrxReport ", or, if there are none, the
 * .transport.zip files starting with "<AtrxReports>", which marks the transport as Mac style. Load
 * parses the chosen files with the streaming readers of XmlTransportProvider, then looks for a
 * *.header.xml file. It caches the result so later calls reuse the same forms and header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Bratalin.Validator.TransportProviders
{
    public sealed class XmlFolderTransportProvider : XmlTransportProvider
    {
        private XmlDocument _header;
        private readonly List<Form> _forms = new List<Form>();
        private bool _loaded;
        private readonly bool _isMacTransport;
        private readonly IEnumerable<string> _transportPaths;
        /// <summary>
        /// aesKey is not used; this just forwards to the two-argument constructor.
        /// </summary>
        public XmlFolderTransportProvider(string path, string ein, string aesKey)
                : this(path, ein)
        {
        }

        public XmlFolderTransportProvider(string path, string ein)
                : base(path, ein)
        {
            FileAttributes attr = File.GetAttributes(Path);
            if (!attr.HasFlag(FileAttributes.Directory))
            {
                throw new UnsupportedTransportException(Path, "Not a directory");
            }

            // The trailing space in "<AtrxReport " keeps files that begin with "<AtrxReports" from
            // matching here.
            _transportPaths = Directory.GetFiles(Path, "*.xml").Where(file => _getFileBytes(file, 12) == "<AtrxReport ").ToArray();

            if (!_transportPaths.Any())
            {
                // ToArray fixes the file list at construction, so files added later are not seen.
                _transportPaths = Directory.GetFiles(Path, "*.transport.zip").Where(file => _getFileBytes(file, 13) == "<AtrxReports>").ToArray();

                if (_transportPaths.Any())
                {
                    // Only this branch sets the Mac flag. An empty list throws, so LoadForms never
                    // gets zero paths.
                    _isMacTransport = true;
                }
                else
                {
                    throw new UnsupportedTransportException(Path, "no transport.zip files in the correct format.");
                }
            }
        }

        private void LoadForms()
        {
            // A Mac transport reads only the first matched file; any other .transport.zip files
            // are left unread.
            if (_isMacTransport)
            {
                //Handle Mac Forms
                using (var reader = XmlReader.Create(_transportPaths.First()))
                {
                    _forms.AddRange(ReadMacForm(reader));
                }
            }
            else
            {
                foreach (var transportPath in _transportPaths)
                {
                    // FileShare.ReadWrite allows opening a file that another process holds open
                    // for writing; SequentialScan tells the OS the file is read front to back.
                    using (var fstream = new FileStream(transportPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 1024, options: FileOptions.SequentialScan))
                    {
                        using (var reader = XmlReader.Create(fstream))
                        {
                            // AddRange enumerates the lazy reader completely while both streams
                            // are still open; enumerating it after disposal would fail.
                            _forms.AddRange(ReadForm(reader));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only *.header.xml is searched here, and no match leaves the header null.
        /// </summary>
        private void LoadHeader()
        {
            if (_header != null)
            {
                return;
            }

            FileInfo headerFile = new DirectoryInfo(Path).GetFiles("*.header.xml").FirstOrDefault();
            if (headerFile == null)
            {
                return;
            }

            _header = new XmlDocument();
            _header.Load(headerFile.FullName);
        }

        public override Transport Load()
        {
            if (!_loaded)
            {
                LoadForms();
                LoadHeader();
                _loaded = true;
            }
            // Each call makes a new Transport over the cached forms.
            return new Transport(_forms, _header, this.Ein);
        }

        public override void SetHeader(string path)
        {
            _header = new XmlDocument();
            _header.Load(path);
        }
    }
}
