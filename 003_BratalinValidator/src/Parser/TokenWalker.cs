/*
 * Walks a fixed array of tokens with a cursor, hiding tokens whose exact type was registered
 * through IgnoreAll. Peek moves the cursor past ignored tokens and returns the next visible one,
 * or null at the end. The take and skip methods are built on Peek and TakeAny, which returns that
 * token and advances one place. The enumerating methods are lazy and consume tokens only as they
 * are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;

namespace Bratalin.Validator.Parser
{
    class TokenWalker
    {
        readonly TokenBase[] _tokens;
        public int StartCount { get; private set; }
        public int Position { get; internal set; }
        readonly List<Type> _ignoreTypes = new List<Type>();

        public TokenWalker(IEnumerable<TokenBase> tokens)
        {
            _tokens = tokens.ToArray();
            StartCount = _tokens.Length;
        }

        /// <summary>
        /// Matched by exact type, so subclasses of T are not ignored; the registration takes effect
        /// at the next Peek.
        /// </summary>
        public TokenWalker IgnoreAll<T>() where T : TokenBase
        {
            _ignoreTypes.Add(typeof(T));
            return this;
        }

        public TokenWalker IgnoreAll(Type t)
        {
            _ignoreTypes.Add(t);
            return this;
        }


        [SuppressMessage("ReSharper", "HeapView.ClosureAllocation")]
        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation")]
        public TokenWalker Skip<T>() where T : TokenBase
        {
            for(var next = Peek();next is T;next = Peek())
            {
                TakeAny();
            }
            return this;
        }

        [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
        [SuppressMessage("ReSharper", "HeapView.ClosureAllocation")]
        public TokenWalker SkipUntil<T>() where T : TokenBase
        {
            for (var next = Peek(); next.Not<T>() && next != null; next = Peek())
            {
                TakeAny();
            }
            return this;
        }

        public TokenWalker SkipCount(int num)
        {
            for(var i = 0;i < num;i++)
            {
                TakeAny();
            }
            return this;
        }


        [CanBeNull]
        public T Take<T>() where T : TokenBase
        {
            // The token is consumed even when it is not a T, in which case null is returned.
            return TakeAny() as T;
        }

        [CanBeNull]
        public TokenBase TakeAny()
        {
            // Peek has already skipped ignored tokens, so the loop advances exactly one place and
            // stops. At the end it returns null without moving.
            var next = Peek();
            while (next != null)
            {
                if (Position < StartCount)
                {
                    Position++;
                }

                if (!_ignoreTypes.Contains(next.GetType()))
                {
                    break;
                }
                next = Peek();
            }
            return next;
        }

        public IEnumerable<TokenBase> TakeRest()
        {
            var next = Peek();
            while (next != null)
            {
                yield return next;
                TakeAny();
                next = Peek();
            }
        }

        public IEnumerable<TokenBase> TakeWhile(Func<TokenBase, bool> w)
        {
            var next = Peek();
            while (next != null)
            {
                if (w(next))
                {
                    yield return next;
                    TakeAny();

                    next = Peek();
                    continue;
                }
                // The token that fails the test is left unconsumed.
                next = null;
            }
        }

        public IEnumerable<TokenBase> TakeCount(int num)
        {
            var i = 0;
            while (i < num)
            {
                // Past the end, this yields null for each remaining count.
                yield return TakeAny();
                i++;
            }
        }

        /// <summary>
        /// Enumerating TakeRest consumes tokens, and All stops at the first token that is not a T.
        /// The cursor is left on that token, or at the end.
        /// </summary>
        public bool RestAre<T>() where T : TokenBase
        {
            return TakeRest().All(x => x is T);
        }

        /// <summary>
        /// This is not a pure read: it advances Position over ignored tokens and can leave it at
        /// StartCount.
        /// </summary>
        [CanBeNull]
        public TokenBase Peek()
        {
            if (Position >= StartCount)
            {
                return null;
            }

            var t = _tokens[Position];
            while (_ignoreTypes.Contains(t.GetType()))
            {
                Position++;
                if (Position < StartCount)
                {
                    t = _tokens[Position];
                    continue;
                }
                return null;
            }
            return t;
        }

        public IEnumerable<TokenBase> TakeUntil<T>() where T : TokenBase
        {
            var next = Peek();
            while (next != null && next.Not<T>())
            {
                yield return next;
                TakeAny();
                next = Peek();
            }
        }


        public override string ToString()
        {
            if (Peek() == null)
            {
                return base.ToString();
            }
            var pos = Position;
            // Reading the rest consumes tokens, so Position is restored afterwards; with nothing
            // left, the base type name is returned instead.
            var str = string.Join("", TakeRest().Select(x => x == null ? "" : x.ToString()).ToArray());
            Position = pos;
            return str;
        }
    }
}
