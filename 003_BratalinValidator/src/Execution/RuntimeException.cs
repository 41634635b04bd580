using System;

namespace Bratalin.Validator.Execution
{
    /// <summary>
    /// An error while a plan runs; it stops the run and reaches the caller with the location of
    /// the action that failed. The message is formatted only when arguments are given.
    /// </summary>
    [Serializable]
    public class RuntimeException : Exception
    {
        public ScriptLocation Location { get; private set; }

        public RuntimeException(ScriptLocation location, string format, params object[] args)
            : base(args.Length == 0 ? format : string.Format(format, args))
        {
            Location = location;
        }
    }
}
