using System;

namespace Bratalin.Validator.Parser
{
    [Serializable]
    class WhitespaceToken : TokenBase
    {
        readonly char[] _matchChars = {' ', '\t'};

        protected override char[] MatchChars { get { return _matchChars; } }

        /// <summary>
        /// Consumes any run of spaces and tabs as one token.
        /// </summary>
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            return c == ' ' || c == '\t';
        }
    }

    [Serializable]
    class ParenthasisToken : TokenBase
    {
        readonly char[] _matchChars = { '(', ')' };

        protected override char[] MatchChars { get { return _matchChars; } }
        

        /// <summary>
        /// Accepts exactly one character: the first read sets the flag, the second read resets it
        /// and ends the token.
        /// </summary>
        bool _gotIt;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if(_gotIt)
            {
                _gotIt = false;
                return false;
            }

            _gotIt = true;
            return true;
        }
    }

    [Serializable]
    class CommaToken : TokenBase
    {
        readonly char[] _matchChars = { ',' };

        protected override char[] MatchChars { get { return _matchChars; } }
        

        bool _gotIt;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (_gotIt)
            {
                _gotIt = false;
                return false;
            }

            _gotIt = true;
            return true;
        }
    }

    [Serializable]
    class AtSymbolToken : TokenBase
    {
        readonly char[] _matchChars = { '@' };

        protected override char[] MatchChars { get { return _matchChars; } }
        
        bool _gotIt;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (_gotIt)
            {
                _gotIt = false;
                return false;
            }

            _gotIt = true;
            return true;
        }
    }

    /// <summary>
    /// A variable: <c>$</c> followed by letters, digits and underscores. The text keeps the
    /// <c>$</c>, which Variable strips.
    /// </summary>
    [Serializable]
    class VariableToken : TokenBase
    {
        readonly char[] _matchChars = { '$' };

        protected override char[] MatchChars { get { return _matchChars; } }

        bool _started;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (!_started)
            {
                _started = true;
                return true;
            }
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }

    /// <summary>
    /// One of <c>= + - * /</c>, one character each.
    /// </summary>
    [Serializable]
    class OperatorToken : TokenBase
    {
        readonly char[] _matchChars = { '=', '+', '-', '*', '/' };

        protected override char[] MatchChars { get { return _matchChars; } }

        bool _gotIt;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (_gotIt)
            {
                return false;
            }

            _gotIt = true;
            return true;
        }
    }

    /// <summary>
    /// Text between double quotes; the quotes are consumed but not kept. A string ends at its
    /// closing quote, or unterminated at the end of the line.
    /// </summary>
    [Serializable]
    class StringToken : TokenBase
    {
        readonly char[] _matchChars = { '"' };

        protected override char[] MatchChars { get { return _matchChars; } }

        bool _opened;
        bool _closed;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (_closed || c == '\n' || c == '\r' || c == '\uffff')
            {
                return false;
            }

            if (c == '"')
            {
                _closed = _opened;
                _opened = true;
                skip = true;
            }
            return true;
        }
    }

    /// <summary>
    /// A keyword or a function, modifier or type name: a letter or underscore, then letters,
    /// digits, underscores and hyphens.
    /// </summary>
    [Serializable]
    class WordToken : TokenBase
    {
        protected override char[] MatchChars { get { return new char[0]; } }

        public override bool IsMatch(TokenBase prev, char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-';
        }
    }

    /// <summary>
    /// Digits with at most one decimal point.
    /// </summary>
    [Serializable]
    class NumberToken : TokenBase
    {
        readonly char[] _matchChars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        protected override char[] MatchChars { get { return _matchChars; } }

        public bool IsDecimal { get { return Token.Contains("."); } }

        bool _point;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (c == '.' && !_point)
            {
                _point = true;
                return true;
            }
            return char.IsDigit(c);
        }
    }

    /// <summary>
    /// The end of a line: "\n", "\r\n" or a lone "\r".
    /// </summary>
    [Serializable]
    class NewLineToken : TokenBase
    {
        readonly char[] _matchChars = { '\r', '\n' };

        protected override char[] MatchChars { get { return _matchChars; } }

        char _first;
        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            if (_first == '\0')
            {
                _first = c;
                return true;
            }
            // Only the \n of a \r\n pair joins the token.
            if (_first == '\r' && c == '\n')
            {
                _first = c;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A comment: <c>#</c> up to the end of the line, not including the line break.
    /// </summary>
    [Serializable]
    class LineCommentToken : TokenBase
    {
        readonly char[] _matchChars = { '#' };

        protected override char[] MatchChars { get { return _matchChars; } }

        public override bool OnReaderRead(TokenBase prev, char c, ref bool skip)
        {
            return c != '\n' && c != '\r' && c != '\uffff';
        }
    }
}
