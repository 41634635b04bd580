/*
 * Turns tokenized script lines into parser objects by trying a matcher from each known
 * ParserObject kind on every line. The kinds are found once by reflection, and each one supplies a
 * matcher through GetMatcher. The first matcher that yields any object for a line wins. A line
 * that no matcher accepts raises ParserException, and because Parse is lazy this happens during
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Bratalin.Validator.Parser
{
    public class Parser
    {
        /// <summary>
        /// One prototype instance of each concrete ParserObject subclass in this assembly, built
        /// with its parameterless constructor; a subclass without one makes the type initializer
        /// fail.
        /// </summary>
        private static readonly ParserObject[] ObjectTypes = Assembly.GetAssembly(typeof(ParserObject))
            .GetModules()
            .SelectMany(x => x.GetTypes())
            .Where(x => x.IsSubclassOf(typeof(ParserObject)))
            .Where(x => !x.IsAbstract)
            .Select(Activator.CreateInstance)
            .Cast<ParserObject>()
            .ToArray();

        private readonly TokenizerBase _tokenizer;

        public Parser(TokenizerBase tokenizer)
        {
            _tokenizer = tokenizer;
        }

        [DebuggerStepThrough]
        public IEnumerable<ParserObject> Parse()
        {
            return _tokenizer.ReadLines().SelectMany(line => Parse(line.Location, line));
        }

        public IEnumerable<ParserObject> Parse(ScriptLocation location, IEnumerable<TokenBase> tokens)
        {
            var pLine = tokens as TokenLine ?? new TokenLine(tokens, location);
            var matchers = ObjectTypes.ToDictionary(x => x, x => x.GetMatcher(this));

            var done = false;
            foreach (var matcher in matchers.ToArray())
            {
                // Every matcher starts from a fresh walker over the whole line, so one attempt's
                // position is not carried into the next.
                var walker = new TokenWalker(pLine);
                using (var tran = new TokenWalkerTransaction(walker))
                {
                    foreach (var ret in matcher.Value.Read(this, walker))
                    {
                        yield return ret;
                        done = true;
                        // Commit runs only when the consumer asks for the item after a yielded
                        // one, so stopping right after a yield disposes the transaction
                        // uncommitted.
                        tran.Commit();
                    }
                    if (!done)
                        continue;
                }
                // Reached only after a matcher has produced something, so later matchers are not
                // tried.
                break;
            }
            if (!done)
                throw new ParserException(location, "Can't parse `{0}`", pLine);
        }
    }

    #region Base Parser Object

    public abstract class ParserObject
    {
        protected ParserObject()
        {
        }

        internal abstract IMatcher GetMatcher(Parser parser);

        public ScriptLocation Location { get; set; }
    }

    #endregion Base Parser Object

    public class ParserObject_VariableAssignment : ParserObject
    {
        internal VariableToken Variable { get; set; }
        internal ParserObject[] Value { get; set; }

        internal sealed override IMatcher GetMatcher(Parser parser)
        {
            // Each call builds a fresh target object for the matcher; the prototype itself is not
            // handed to it.
            var obj = new ParserObject_VariableAssignment();
            var match = new Matcher<ParserObject_VariableAssignment>(parser, obj);
            match.IgnoreAll<WhitespaceToken>();
            match.Match<OperatorToken>(x => x.Token == "=", true);
            return match;
        }
    }
}
