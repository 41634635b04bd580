using System;

namespace Bratalin.Validator.Parser
{
    /// <summary>
    /// A script line that can't be tokenized or parsed. The message is formatted only when
    /// arguments are given.
    /// </summary>
    [Serializable]
    public class ParserException : Exception
    {
        public ScriptLocation Location { get; private set; }

        public ParserException(ScriptLocation location, string format, params object[] args)
            : base(args.Length == 0 ? format : string.Format(format, args))
        {
            Location = location;
        }
    }
}
