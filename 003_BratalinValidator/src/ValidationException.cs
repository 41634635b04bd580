/*
 * Carries a validation failure together with its script location, the caller's message and an
 * optional help URL. Every constructor builds Exception.Message the same way, as "Validation
 * Error[location] text", and adds the help URL after a dash when it isn't blank. OriginalMessage
 * keeps only the text, without the prefix or the URL.
 */
using System;

namespace Bratalin.Validator
{
    public class ValidationException : Exception
    {
        public ScriptLocation Location
        {
            get;
            private set;
        }

        public string OriginalMessage
        {
            get;
            private set;
        }
        public string HelpUrl
        {
            get;
            private set;
        }

        /// <summary>
        /// No format arguments are passed, so _formatMessage uses the message as written and braces
        /// in it are not treated as format items.
        /// </summary>
        public ValidationException(ScriptLocation line, string message) : base(_formatMessage(line, null, message))
        {
            Location = line;
            OriginalMessage = message;
            HelpUrl = string.Empty;
        }

        /// <summary>
        /// Formats OriginalMessage separately with the same arguments, so it matches the text after
        /// the prefix.
        /// </summary>
        public ValidationException(ScriptLocation line, string format, params object[] args) : base(_formatMessage(line, null, format, args))
        {
            Location = line;
            OriginalMessage = string.Format(format, args);
            HelpUrl = string.Empty;
        }

        public ValidationException(ScriptLocation line, string helpUrl, string message) : base(_formatMessage(line, helpUrl, message))
        {
            Location = line;
            OriginalMessage = message;
            HelpUrl = helpUrl;
        }

        public ValidationException(ScriptLocation line, string helpUrl, string format, params object[] args) : base(_formatMessage(line, helpUrl, format, args))
        {
            Location = line;
            OriginalMessage = string.Format(format, args);
            HelpUrl = helpUrl;
        }

        /// <summary>
        /// With location L, text "x" and help URL "h", the result is "Validation Error[L] x - h"; a
        /// null or whitespace-only URL adds nothing.
        /// </summary>
        private static string _formatMessage(ScriptLocation line, string helpUrl, string format, params object[] args)
        {
            var msg = string.Format("Validation Error[{0}] {1}", line, args.Length == 0 ? format : string.Format(format, args));
            if (!string.IsNullOrEmpty((helpUrl ?? "").Trim()))
            {
                msg += " - " + helpUrl;
            }
            return msg;
        }
    }
}
