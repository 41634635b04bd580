/*
 * Reads a transport.xml file whose AtrxReport elements each carry base64 encrypted data in a data
 * attribute. It decrypts each one through a temporary file in the file's folder and turns the
 * clear XML into forms with the inherited ReadForm. The constructor only checks the path, the file
 * name, the leading root tag and the key; nothing is read or decrypted until Load. Load decrypts
 * the reports first and then looks for a header file in the same folder, caching both so later
 * calls rebuild a Transport from the same forms and header. If SetHeader is called before the
 * first Load, the header search is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Bratalin.Crypto.External;

namespace Bratalin.Validator.TransportProviders
{
    public sealed class EncryptedCompundFileTransportProvider : XmlTransportProvider
    {
        private readonly DecryptionKey _decryptionKey;
        private XmlDocument _header;
        private readonly List<Form> _forms = new List<Form>();
        /// <summary>
        /// Guards Load so reports are decrypted and appended to _forms once; without it a second
        /// Load would add every form again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Folder holding transport.xml; both the header search and the temporary decryption file
        /// use it.
        /// </summary>
        public string WorkingDirectory
        {
            get;
        }

        /// <summary>
        /// Wraps the raw key string in a DecryptionKey and leaves all checks to the other
        /// constructor.
        /// </summary>
        public EncryptedCompundFileTransportProvider(string path, string ein, string aesKey)
                : this(path, ein, new DecryptionKey(aesKey))
        {
        }

        public EncryptedCompundFileTransportProvider(string path, string ein, DecryptionKey decryptionKey)
                : base(path, ein)
        {
            _decryptionKey = decryptionKey;

            // File.GetAttributes throws for a path that doesn't exist, so a missing path fails
            // here before the transport-specific checks.
            if (File.GetAttributes(path).HasFlag(FileAttributes.Directory))
            {
                throw new UnsupportedTransportException(Path, "Not a file");
            }

            FileInfo fileInfo = new FileInfo(Path);
            // The name match ignores case, so TRANSPORT.XML is accepted too.
            if (!fileInfo.Name.Equals("transport.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new UnsupportedTransportException(Path, "Not a transport.xml file");
            }

            // The count passed, 13, is the length of the "<AtrxReports>" text it is compared with.
            if (TransportProvider._getFileBytes(Path, 13) != "<AtrxReports>")
            {
                throw new UnsupportedTransportException(Path, "Invalid transport file header");
            }

            // The key is checked only after the file checks, so a wrong file is reported before a
            // bad key.
            decryptionKey.VerifyIsValid();
            WorkingDirectory = fileInfo.Directory.FullName;
        }
        /// <summary>
        /// Searches in a fixed order: any *.header.xml, then OriginalHeader.xml, then the first
        /// .xml file whose start matches "&lt;Batch". The first hit wins, and with no match _header
        /// stays null and is passed to Transport as null.
        /// </summary>
        private void _loadHeader()
        {
            // Keeps a header set through SetHeader or found by an earlier call.
            if (_header != null)
            {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(WorkingDirectory);
            FileInfo headerFile = dir.GetFiles("*.header.xml").FirstOrDefault();
            if (headerFile == null)
            {
                headerFile = dir.GetFiles("OriginalHeader.xml").FirstOrDefault();
            }

            if (headerFile == null)
            {
                headerFile = dir.GetFiles("*.xml").Where(f => _getFileBytes(f.FullName, 6) == "<Batch").FirstOrDefault();
            }

            if (headerFile == null)
            {
                return;
            }
            _header = new XmlDocument();
            _header.Load(headerFile.FullName);
        }

        /// <summary>
        /// Parses the whole transport file as a DOM, then decrypts each report in document order.
        /// If one report fails, the forms of earlier reports are already in _forms.
        /// </summary>
        private void _processMultiFiling()
        {
            XmlDocument multEzDoc = new XmlDocument();
            //Load the document
            multEzDoc.Load(Path);
            if (multEzDoc.DocumentElement == null)
            {
                throw new InvalidOperationException("Transport file " + Path + " has no root element.");
            }
            // Only AtrxReport elements that are direct children of the root are read.
            var allReports = multEzDoc.DocumentElement.SelectNodes("./AtrxReport");
            if (allReports == null || allReports.Count == 0)
            {
                throw new InvalidOperationException("Transport file " + Path + " contains no data.");
            }

            foreach (XmlElement atrxReportElem in allReports)
            {
                string data = atrxReportElem.GetAttribute("data");
                if (string.IsNullOrWhiteSpace(data))
                {
                    // Takes the line number from IXmlLineInfo when the element supports it;
                    // otherwise the message says UNKNOWN.
                    string dataLine = (atrxReportElem as IXmlLineInfo)?.LineNumber.ToString() ?? "UNKNOWN";
                    throw new InvalidOperationException("Transport file " + Path + ": Data is empty on line " + dataLine);
                }

                string clearText = _decrypt(data);
                XmlDocument secDoc = new XmlDocument();
                secDoc.LoadXml(clearText);
                // One decrypted report can yield several forms, one per RptPage.
                _forms.AddRange(ReadForm(secDoc));
            }
        }

        /// <summary>
        /// Decodes the base64 text and writes the bytes to a file named temp in WorkingDirectory.
        /// It gets the real key from that file and decrypts it, removes the file in the finally
        /// block, and checks the clear text before returning it.
        /// </summary>
        private string _decrypt(string encryptedData)
        {
            string clearText;
            //Convert the base64 string back to the raw bytes
            byte[] buffer = Convert.FromBase64String(encryptedData);
            // The name is fixed, so each call overwrites the previous temp file in this folder.
            string dataTempPath = System.IO.Path.Combine(WorkingDirectory, "temp");
            //Write these bytes to a temporary file to be decripted
            File.WriteAllBytes(dataTempPath, buffer);

            try
            {
                //Here's where we finally decrypt!
                string realKey = _decryptionKey.GetKey(dataTempPath);
                // GetKey receives the path of the encrypted bytes, not the bytes themselves, and
                // its result is used as the key for DecryptFile.
                clearText = CryptoEntry.DecryptFile(dataTempPath, realKey, null, false);
            }
            finally
            {
                //Now we can delete the temporary file, also when the key does not decrypt it
                X.Retry(() => File.Delete(dataTempPath), 5, false);
            }
            //Verify that we can read the form's xml
            if (!clearText.StartsWith("<AtrxReport", StringComparison.Ordinal))
            {
                // Clear text that doesn't begin with "<AtrxReport" (ordinal compare) is rejected
                // as a transport error before any XML parsing.
                throw new UnsupportedTransportException(Path, "Unencrypted transport data is invalid.");
            }
            return clearText;
        }

        /// <summary>
        /// Each call returns a new Transport with its own array of the same cached Form objects.
        /// </summary>
        public override Transport Load()
        {
            if (_loaded)
            {
                return new Transport(_forms, _header, this.Ein);
            }
            // Forms are decrypted before the header search. If decryption throws, _loaded stays
            // false.
            _processMultiFiling();
            _loadHeader();

            _loaded = true;
            return new Transport(_forms, _header, this.Ein);
        }

        /// <summary>
        /// Replaces the header at once; Transports already returned keep the old document, and only
        /// later Load calls see the new one.
        /// </summary>
        public override void SetHeader(string path)
        {
            _header = new XmlDocument();
            _header.Load(path);
        }
    }
}
