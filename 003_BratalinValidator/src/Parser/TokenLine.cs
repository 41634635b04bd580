/*
 * Wraps one line's tokens with its script location. The tokens are copied to an array once, so the
 * line can be enumerated repeatedly, and its text, total length and token count are computed in
 * the constructor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.Validator.Parser
{
    public class TokenLine : IEnumerable<TokenBase>
    {
        public readonly ScriptLocation Location;
        readonly IEnumerable<TokenBase> _tokens;
        readonly string _toString;
        public readonly int Length;
        public readonly int TokenCount;

        public TokenLine(IEnumerable<TokenBase> tokens, ScriptLocation location)
        {
            var arr = tokens.ToArray();
            _tokens = arr;
            foreach (var token in _tokens)
            {
                // With no tokens, _toString is never assigned and ToString returns null.
                _toString += token.Token;
            }
            // Sums the characters each token consumed, which can exceed the text length: a quoted
            // string "ab" has text ab but a length of 4.
            Length = _tokens.Sum(x => x.Length);
            Location = location;
            TokenCount = arr.Length;
        }

        public IEnumerator<TokenBase> GetEnumerator()
        {
            return _tokens.GetEnumerator();
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return _toString;
        }
    }
}
