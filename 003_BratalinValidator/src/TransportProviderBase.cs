/*
 * Picks a transport reader for a path by trying each provider type in list order and returning the
 * first that both constructs and accepts the path, or null when none does. Providers are built by
 * reflection with (path, ein, aesKey); a constructor that throws UnsupportedTransportException
 * counts as not matching. The chosen provider keeps the three values, and its own Load(aesKey)
 * produces the Transport. The protected helpers let providers read the start of a file to check
 * its format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator
{
    public abstract class TransportProviderBase
    {
        /// <summary>
        /// Order matters: a path that several providers accept goes to the earliest one. Each type
        /// needs a public constructor taking three strings.
        /// </summary>
        internal static readonly List<Type> Providers = new List<Type>
        {
            typeof (XmlFolderTransportProvider),
            typeof (EncryptedCompundFileTransportProvider),
            typeof (FolderWithTransportXmlTransportProvider),
            typeof (AfhFileTransportProvider),
            typeof (ZipTransportProvider)
        };

        public abstract bool IsCorrectProvider(string path);

        public abstract Transport Load(string aesKey);

        public static TransportProviderBase Load(string path, string ein, string aesKey = "")
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            // Select is lazy, so providers after the first match are never constructed.
            var providers = Providers.Select(x => _create(x, path, ein, aesKey));
            foreach (var provider in providers)
            {
                // Null also covers a type that is not a TransportProviderBase, since the cast uses
                // as.
                if(provider != null && provider.IsCorrectProvider(path))
                    return provider;
            }

            return null;
        }

        /// <summary>
        /// Null when the provider's constructor throws UnsupportedTransportException: the path is not in
        /// its format. Anything else the constructor throws is thrown as it is.
        /// </summary>
        private static TransportProviderBase _create(Type type, string path, string ein, string aesKey)
        {
            try
            {
                // "" rather than null, which would match the DecryptionKey constructors as well
                return Activator.CreateInstance(type, path, ein, aesKey ?? "") as TransportProviderBase;
            }
            catch (TargetInvocationException ex) when (ex.InnerException is UnsupportedTransportException)
            {
                return null;
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the constructor's own exception with its original stack trace; the
                // throw after it is never reached.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        public string Path { get; private set; }
        public string Ein { get; private set; }
        public string AesKey { get; private set; }

        protected TransportProviderBase(string path, string ein, string aesKey)
        {
            if (path == null) { throw new ArgumentNullException("path"); }

            Path = path;
            Ein = ein;
            AesKey = aesKey;
        }

        /// <summary>
        /// Count is in decoded characters, not bytes, so multi-byte text reads more bytes than
        /// count. A file shorter than count characters throws.
        /// </summary>
        protected static String _getFileBytes(string filePath, int count)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open,
                    FileAccess.Read, FileShare.ReadWrite, count, FileOptions.SequentialScan))
            {
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    Char[] buffer = new char[count];
                    if (sr.Read(buffer, 0, buffer.Length) != buffer.Length)
                    {
                        throw new Exception(
                            string.Format("Malformed file - unable to read {0} chars from file", buffer.Length));
                    }
                    return new String(buffer);
                }
            }
        }

        /// <summary>
        /// The reader is left undisposed so the caller's stream stays open.
        /// </summary>
        protected static String _getFileBytesStream(FileStream stream, int count)
        {
            StreamReader sr = new StreamReader(stream);
            Char[] buffer = new char[count];
            if (stream.Position != 0)
            {
                stream.Position = 0;
            }
            if (sr.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new Exception(
                    string.Format("Malformed file - unable to read {0} chars from file", buffer.Length));
            }

            // The reader buffers ahead and moves the stream past count, so it is rewound for the
            // caller to read from the start.
            stream.Position = 0;
            return new String(buffer);
        }

        public abstract void SetHeader(string path);
    }
}
