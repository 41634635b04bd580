using System;

namespace Bratalin.Validator.TransportProviders
{
    /// <summary>
    /// Thrown by a provider's constructor when the path is not a transport in its format.
    /// </summary>
    public class UnsupportedTransportException : Exception
    {
        public UnsupportedTransportException(string path, string message)
            : base(path + ": " + message)
        {
        }
    }
}
