/*
 * Builds one token from characters fed in one at a time. Start makes a fresh token of the stored
 * type, Read asks it whether each character belongs, and End writes the collected text and the
 * consumed count onto it. Start must run before each token, because the token types keep per-token
 * state such as whether they have already read a character.
 */
using System;
using System.Text;

namespace Bratalin.Validator.Parser
{
    [Serializable]
    class TokenReader
    {
        TokenBase _token;
        Type _tokenType;
        protected StringBuilder TokenBuilder { get; private set; }
        public int TotalReadChars { get; private set; }

        public static TokenReader Create<T>() where T : TokenBase
        {
            return new TokenReader()
            {
                _tokenType = typeof(T),
                _token = Activator.CreateInstance<T>(),
            };
        }

        public TokenReader()
        {
            TokenBuilder = new StringBuilder();
        }

        public void Start()
        {
            TotalReadChars = 0;
            _token = Activator.CreateInstance(_tokenType) as TokenBase;
            TokenBuilder = new StringBuilder();
        }

        public bool IsMatch(TokenBase prev, char c)
        {
            return _token.IsMatch(prev, c);
        }

        public bool Read(TokenBase previous, char c)
        {
            var skip = false;
            // A character can be consumed without being kept, as StringToken does with its quotes;
            // it still counts toward TotalReadChars, so Length can exceed the text length.
            if (_token.OnReaderRead(previous, c, ref skip))
            {
                if (!skip)
                {
                    TokenBuilder.Append(c);
                }
                TotalReadChars++;
                return true;
            }
            return false;
        }



        public TokenBase End()
        {
            _token.Token = TokenBuilder.ToString();
            _token.Length = TotalReadChars;
            return _token;
        }
    }
}
