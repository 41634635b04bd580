namespace Bratalin.Validator.TransportProviders
{
    /// <summary>
    /// Reads the forms of a transport at <see cref="TransportProviderBase.Path"/> for the engine and the
    /// supplementary validators. A provider's constructor throws <see cref="UnsupportedTransportException"/>
    /// when the path is not in its format, so <see cref="TransportProviderBase.Load(string, string, string)"/>
    /// picks the first provider that can be made for the path.
    /// </summary>
    public abstract class TransportProvider : TransportProviderBase
    {
        protected TransportProvider(string path, string ein, string aesKey = null)
            : base(path, ein, aesKey)
        {
        }

        public abstract Transport Load();

        /// <summary>
        /// The constructor has already accepted the path.
        /// </summary>
        public override bool IsCorrectProvider(string path)
        {
            return path == Path;
        }

        /// <summary>
        /// The key, if any, was handed to the constructor.
        /// </summary>
        public override Transport Load(string aesKey)
        {
            return Load();
        }
    }
}
