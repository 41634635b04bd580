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
}
