using System;
using System.IO;

namespace Bratalin.Validator.TransportProviders
{
    /// <summary>
    /// Reads the forms of a transport at <see cref="Path"/> for the engine and the supplementary
    /// validators. A provider's constructor throws <see cref="UnsupportedTransportException"/> when
    /// the path is not in its format.
    /// </summary>
    public abstract class TransportProvider
    {
        protected TransportProvider(string path, string ein)
        {
            Path = path;
            Ein = ein;
        }

        public string Path { get; private set; }

        public string Ein { get; private set; }

        public abstract Transport Load();

        /// <summary>
        /// Uses the header file at path instead of the one the provider would find.
        /// </summary>
        public abstract void SetHeader(string path);

        /// <summary>
        /// The first charCount decoded characters of a file; a shorter file throws.
        /// </summary>
        protected static string _getFileBytes(string file, int charCount)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, charCount, FileOptions.SequentialScan)))
            {
                var buffer = new char[charCount];
                if (reader.Read(buffer, 0, buffer.Length) != buffer.Length)
                {
                    throw new Exception(string.Format("Malformed file - unable to read {0} chars from file", buffer.Length));
                }
                return new string(buffer);
            }
        }
    }
}
